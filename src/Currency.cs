/// <summary>
/// Ids of the currencies rows (Game.ME.currency(id), TypeSelect.select("currencies", id)).
/// </summary>
public static class Currency
{
	/// <summary>The premium currency that pays for skipping time.</summary>
	public const int CREDITS = 1;
	public const int TIBANNA = CREDITS;
	public const int CARBON = 2;
	public const int COLD_MATTER = 3;
	public const int IMMORTALIS = 11;
	public const int CREDIT_FE = 12;
	public const int FREE_PACK = 13;
	public const int ENERGY = 42;
	public const int PACK = 43;
	public const int PRESTIGE_TOKEN = 44;
	public const int PLATINUM = 49;

	public static class CURRENCY_ID
	{
		public const int RESEARCH_PROGRAM = 14;
		public const int WORKFORCE = 15;
		public const int STEEL = 16;
	}

	public static class Type
	{
		public const int PLAYER_XP = 9;
	}
}
