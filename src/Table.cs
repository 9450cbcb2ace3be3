/// <summary>
/// Names of type tables and of the player's row sets.
/// </summary>
public static class Table
{
	public const string CAPITAL_ORE_SOURCES = "capital_ore_sources";
	public const string CAPITAL_SHIP_RARITIES = "capital_ship_rarities";
	public const string CURRENCIES = "currencies";
	public const string CURRENCY_SYNCS = "currency_syncs";
	public const string LEVEL_FUNCTIONS = "level_functions";
	public const string RARITIES = "rarities";
	public const string SERVER_MESSAGES = "server_messages";
	/// <summary>The model type of players (Game.MODEL.get(id, USER)).</summary>
	public const string USER = "user";
}
