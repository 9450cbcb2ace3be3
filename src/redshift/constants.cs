/*
 * Holds the string identifiers for achievements and leaderboards as compile-time constants. Each
 * value is the member name in upper case with "ID" inserted after the achievement_ or leaderboard_
 * prefix. The class has no state and no methods, so nothing depends on the order of the
 * declarations.
 */
namespace redshift
{
	/// <summary>
	/// Being static with only const members, it cannot be instantiated. Const values are copied
	/// into each assembly that reads them when it is compiled, so changing a value here takes
	/// effect there only after that assembly is rebuilt.
	/// </summary>
	public static class constants
	{
		/// <summary>
		/// Achievement and leaderboard entries are interleaved rather than grouped, so the prefix
		/// of the name or value, not the position, tells which kind an entry is.
		/// </summary>
		public const string achievement_centidiurnal = "ACHIEVEMENT_ID_CENTIDIURNAL";
		public const string achievement_famous = "ACHIEVEMENT_ID_FAMOUS";
		/// <summary>
		/// One of four leaderboard constants, with sector stars and base power further down and a
		/// doubled-underscore variant near the end.
		/// </summary>
		public const string leaderboard_fleet_power = "LEADERBOARD_ID_FLEET_POWER";
		public const string achievement_year_round = "ACHIEVEMENT_ID_YEAR_ROUND";
		public const string achievement_astral_shifter = "ACHIEVEMENT_ID_ASTRAL_SHIFTER";
		public const string achievement_legen_wait_for_it_dary = "ACHIEVEMENT_ID_LEGEN_WAIT_FOR_IT_DARY";
		public const string achievement_notable = "ACHIEVEMENT_ID_NOTABLE";
		public const string achievement_the_giver_of_gifts = "ACHIEVEMENT_ID_THE_GIVER_OF_GIFTS";
		public const string achievement_local_hero = "ACHIEVEMENT_ID_LOCAL_HERO";
		public const string achievement_unrecognized = "ACHIEVEMENT_ID_UNRECOGNIZED";
		public const string leaderboard_sector_stars = "LEADERBOARD_ID_SECTOR_STARS";
		public const string achievement_merciless = "ACHIEVEMENT_ID_MERCILESS";
		public const string achievement_deathless = "ACHIEVEMENT_ID_DEATHLESS";
		public const string achievement_month_long = "ACHIEVEMENT_ID_MONTH_LONG";
		public const string achievement_an_upgrade = "ACHIEVEMENT_ID_AN_UPGRADE";
		public const string achievement_picnic_master = "ACHIEVEMENT_ID_PICNIC_MASTER";
		public const string achievement_liked = "ACHIEVEMENT_ID_LIKED";
		/// <summary>
		/// The digit after the prefix is legal in the identifier because the name itself starts
		/// with letters.
		/// </summary>
		public const string achievement_3_days = "ACHIEVEMENT_ID_3_DAYS";
		public const string achievement_victorious = "ACHIEVEMENT_ID_VICTORIOUS";
		public const string achievement_now_were_talking = "ACHIEVEMENT_ID_NOW_WERE_TALKING";
		public const string leaderboard_base_power = "LEADERBOARD_ID_BASE_POWER";
		public const string achievement_mountain_of_credits = "ACHIEVEMENT_ID_MOUNTAIN_OF_CREDITS";
		public const string achievement_familiar = "ACHIEVEMENT_ID_FAMILIAR";
		public const string achievement_first_win = "ACHIEVEMENT_ID_FIRST_WIN";
		public const string achievement_epic = "ACHIEVEMENT_ID_EPIC";
		public const string achievement_distinguished = "ACHIEVEMENT_ID_DISTINGUISHED";
		public const string achievement_prestigious = "ACHIEVEMENT_ID_PRESTIGIOUS";
		public const string achievement_charitable = "ACHIEVEMENT_ID_CHARITABLE";
		public const string achievement_one_week = "ACHIEVEMENT_ID_ONE_WEEK";
		public const string achievement_a_handful_credits = "ACHIEVEMENT_ID_A_HANDFUL_CREDITS";
		public const string achievement_remarkable = "ACHIEVEMENT_ID_REMARKABLE";
		public const string achievement_in_your_face = "ACHIEVEMENT_ID_IN_YOUR_FACE";
		public const string achievement_unremarkable = "ACHIEVEMENT_ID_UNREMARKABLE";
		public const string achievement_a_pile_credits = "ACHIEVEMENT_ID_A_PILE_CREDITS";
		public const string achievement_just_getting_started = "ACHIEVEMENT_ID_JUST_GETTING_STARTED";
		public const string achievement_rampage = "ACHIEVEMENT_ID_RAMPAGE";
		public const string achievement_the_pathfinder = "ACHIEVEMENT_ID_THE_PATHFINDER";
		public const string achievement_a_few_credits = "ACHIEVEMENT_ID_A_FEW_CREDITS";
		public const string achievement_hunter = "ACHIEVEMENT_ID_HUNTER";
		public const string achievement_the_incombustible = "ACHIEVEMENT_ID_THE_INCOMBUSTIBLE";
		public const string achievement_how_do_you_like_me_now = "ACHIEVEMENT_ID_HOW_DO_YOU_LIKE_ME_NOW";
		public const string achievement_big_spender = "ACHIEVEMENT_ID_BIG_SPENDER";
		public const string achievement_soldier = "ACHIEVEMENT_ID_SOLDIER";
		public const string achievement_chests_of_credits = "ACHIEVEMENT_ID_CHESTS_OF_CREDITS";
		public const string achievement_a_fortnight = "ACHIEVEMENT_ID_A_FORTNIGHT";
		public const string achievement_stellar_repeller = "ACHIEVEMENT_ID_STELLAR_REPELLER";
		public const string achievement_expert = "ACHIEVEMENT_ID_EXPERT";
		/// <summary>
		/// Differs from leaderboard_fleet_power only by a second underscore in both name and value.
		/// The two strings therefore never compare equal, and each has to be referenced by its
		/// exact member.
		/// </summary>
		public const string leaderboard__fleet_power = "LEADERBOARD_ID__FLEET_POWER";
		/// <summary>
		/// Adding an entry means keeping the same name-to-value pattern, since nothing here checks
		/// it.
		/// </summary>
		public const string achievement_assassin = "ACHIEVEMENT_ID_ASSASSIN";
	}
}
