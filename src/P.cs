/// <summary>
/// Names of columns, row sets and reply keys.
/// </summary>
public static class P
{
	public const string amount = "amount";
	public const string boosts = "boosts";
	public const string capital_ore_sources = "capital_ore_sources";
	public const string code = "code";
	public const string cs_start = "cs_start";
	public const string currency = "currency";
	public const string drops = "drops";
	public const string message = "message";
	public const string upgraded = "upgraded";
	public const string userid = "userid";
}
