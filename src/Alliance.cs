/*
 * Wraps an alliance's rows from the paradigm data: reads its single "alliances" row through val,
 * its "members" and "operations" row sets and its "currencies" by type, and works out season, war
 * and member activation timing from ServerTime. The two sync methods compare this local data with
 * server time and call the server only when a season or war has run out, invoking the callback in
 * either case once the data is current.
 */
using System;
using UnityEngine;

public class Alliance : ParadigmObject {
    public Alliance(string id, string type, Paradigm paradigm) : base(id, type, paradigm) {}

    public int currency(int type) {
		// Looks up the currency row by its type; a missing row counts as zero.
		ParadigmRow row = this["currencies"][type];
		if (row != null) {
			return Convert.ToInt32(row["amount"]);
		}
		return 0;
	}

	/// <summary>
	/// Distance with each axis wrapping at 10000, so the shorter way round is used, e.g. x of 9900
	/// and 100 differ by 200 rather than 9800; the result is floored to a whole number.
	/// </summary>
	public static float wrapDistance(Vector3 a, Vector3 b) {
		float diffX = Math.Abs (a.x - b.x);
		float diffY = Math.Abs (a.y - b.y);
		float diffZ = Math.Abs (a.z - b.z);

		diffX = Math.Min (diffX, 10000f - diffX);
		diffY = Math.Min (diffY, 10000f - diffY);
		diffZ = Math.Min (diffZ, 10000f - diffZ);

		return (float)Math.Floor(Math.Sqrt((double)(diffX * diffX + diffY * diffY + diffZ * diffZ)));
	}

	/// <summary>
	/// Returns 0 both when the alliance row is missing and when the column is null, so callers can
	/// convert without null checks.
	/// </summary>
	public object val(string column) {
		if (this ["alliances"] [""] == null) {
			return 0;
		}
		object value = base ["alliances"] [""] [column];
		if (value == null) {
			return 0;
		}
		return value;
	}

	public bool atWar {
		get {
			return Convert.ToInt32(val("war_active")) == 1;
		}
	}

	public int warEnds {
		get {
			return Convert.ToInt32(val("war_ends"));
		}
	}

	public static int seasonLength {		
		get {
			return TypeSelect.select("level_functions", (int)LevelFunction.ALLIANCE_SEASON_LENGTH).getInt("level_func");
		}
	}

	/// <summary>
	/// Seconds until the current season ends, e.g. length 100 at time 250 gives 100 - 50 = 50.
	/// </summary>
	public static int seasonTimeLeft {
		get {
			return seasonLength - (ServerTime.get() % seasonLength);
		}
	}

	public static int trueSeason {
		get {
			return (int)((float)ServerTime.get() / (float)seasonLength);
		}
	}

	/// <summary>
	/// When the stored season already matches the season computed from server time, the callback
	/// runs at once; otherwise it runs only after the server answers the season-end request.
	/// </summary>
	public void seasonSync(Action callback) {
		int season = Convert.ToInt32(val("season"));
		if(season == trueSeason) {
			callback();
		}
		else {
			Game.CONTROLLER.server.AllianceSeasonEnd(delegate(ServerRequest s) {
				callback();
			});
		}
	}

	/// <summary>
	/// Asks the server to end a war only once its end time has passed, then calls back.
	/// </summary>
	public void warEndSync(Action callback) {
		if(atWar && warEnds <= ServerTime.get()) {
			Game.CONTROLLER.server.AllianceWarEnd(delegate(ServerRequest s) {
				callback();
			});
		}
		else {
			callback();
		}
	}


	/// <summary>
	/// One operation plus one per four activated members, e.g. 9 activated gives 1 + 2 = 3.
	/// </summary>
	public int maxOperations {
		get {
			return 1 + (int)Math.Floor((float)activatedMembers/4.0f);
		}
	}

	public int maxOperationRarity {
		get {
			return 1;
		}
	}

	public int selfActivatedTimeLeft {
		get {
			return Math.Max(this["members"].where("userid", Game.ME.id, "=").first().getInt("activated") - ServerTime.get(), 0);
		}
	}

	/// <summary>
	/// A member counts as activated while its "activated" timestamp is not yet in the past.
	/// </summary>
	public int activatedMembers {
		get {
			ParadigmRowSet members = base["members"];
			int active = 0;
			foreach(ParadigmRow member in members) {
				int activateTime = member.getInt("activated");
				if(activateTime >= ServerTime.get()) {
					active++;
				}
			}
			return active;
		}
	}
	
	
	/// <summary>
	/// Rarity 1 needs no activation; higher tiers need time left on their operations row.
	/// </summary>
	public bool allowsOperationRarity(int rarity) {
		if(rarity == 1) {
			return true;
		}
		return tierActivationTimeLeft(rarity) > 0;
	}
	
	
	public int tierActivationTimeLeft(int tier) {
		ParadigmRow alliancTier = base["operations"][tier];
		if(alliancTier == null) {
			return 0;
		}
		return Math.Max(0, alliancTier.getInt("active_until") - ServerTime.get());
	}
	
	
	public int tierContributions(int tier) {
		ParadigmRow alliancTier = base["operations"][tier];
		if(alliancTier == null) {
			return 0;
		}
		return alliancTier.getInt("amount");
	}
	
	
	public Vector3 location {
		get {
			string str = Convert.ToString(val("location"));
			// An empty string or "0", which val returns for a missing value, means no location.
			if(str == string.Empty || str == "0") {
				return Vector3.zero;
			}
			// Expects "x,y,z" parsed with invariant culture, so the decimal point does not depend
			// on locale.
			string[] vals = str.Split(new char[] {','});
			Vector3 loc = new Vector3(Convert.ToSingle(vals[0], System.Globalization.CultureInfo.InvariantCulture), Convert.ToSingle(vals[1], System.Globalization.CultureInfo.InvariantCulture), Convert.ToSingle(vals[2], System.Globalization.CultureInfo.InvariantCulture));
			return loc;
		}
	}
	
	public void adminCheck() {
		if(!hasAdmin) {
			Game.CONTROLLER.server.AllianceAssignAdmin(null);
		}
	}
	
	public void adminInactivityValidate() {
		Game.CONTROLLER.server.AllianceValidateAdmin(null);
	}
	
	/// <summary>
	/// Write-only: setting true posts a highlighted gift notice to the chat channel named after the
	/// alliance, skipped when val gives "0" for a missing name.
	/// </summary>
	public bool userPostedGift {
		set {
			if(value) {
				string color = "00ff00";
				string channelName = val("name").ToString();
				if(channelName != "0") {
					Game.CONTROLLER.worldChatDisplay.sendToChannel(channelName, "\n[b][" + color + "]" + Stringuistics.get("Alliance", "gift_posted", new string[]{Game.ME.val("name").ToString()}) + "[-][/b]\n");
				}
			}
		}
	}
	
	/// <summary>
	/// True when any member has rank 2.
	/// </summary>
	bool hasAdmin {
		get {
			return this["members"].where("rank", 2, "=").count > 0;
		}
	}
}
