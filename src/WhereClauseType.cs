/// <summary>
/// Operators of the where queries on type tables and row sets.
/// </summary>
public static class WhereClauseType
{
	public const string EQUAL = "=";
}
