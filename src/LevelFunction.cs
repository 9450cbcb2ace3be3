/// <summary>
/// Ids of the level_functions rows that the code reads by name (TypeSelect.select("level_functions", (int)id)).
/// </summary>
public enum LevelFunction
{
	/// <summary>Credits to skip time, a formula of the seconds left.</summary>
	SKIP_COST = 2,
	/// <summary>Seconds in an alliance season.</summary>
	ALLIANCE_SEASON_LENGTH = 62,
	/// <summary>Platinum to begin building a capital ship.</summary>
	CAP_SHIP_BUILD_BEGIN_COST = 82,
	/// <summary>Seconds to build a capital ship.</summary>
	CAP_SHIP_BUILD = 83,
	/// <summary>Seconds each boost takes off a capital ship build.</summary>
	CAP_SHIP_BUILD_BOOST_TIME_REDUCE = 84,
	/// <summary>Seconds a prestige takes.</summary>
	DALTELIX_PRESTIGE = 85,
	ESCORT_DAMAGE_REDUCTION = 87,
	ESCORT_PLATING_REDUCTION = 88,
	/// <summary>Percent bonus to base stats, a formula of the prestige level.</summary>
	PRESTIGE_STAT_BONUS = 108,
	PRESTIGE_BASE_STATS_BONUS_PERCENT = 108,
	CRIT_CHANCE_CAP = 109,
	DODGE_CHANCE_CAP = 110,
}
