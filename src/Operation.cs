/*
 * Reads a single operation row through val, which yields 0 for a missing row or column, and
 * derives its display name, timing, health and location from it. extraTime adds travel time scaled
 * by the wrapped distance from the player's alliance location.
 */
using System;
using UnityEngine;

public class Operation : ParadigmObject {
    public Operation(string id, string type, Paradigm paradigm) : base(id, type, paradigm) {}

	public object val(string column) {
		if (this ["operations"] [""] == null) {
			return 0;
		}
		object value = base ["operations"] [""] [column];
		if (value == null) {
			return 0;
		}
		return value;
	}

	public string fullName {
		get {
			// The displayed number is the id reduced modulo 1337.
			return Stringuistics.get ("Operation", "outpost_name", new string[]{ rarity.getString("name", true), (Convert.ToInt32(id) % 1337).ToString() });
		}
	}

	public TypeRow<string, object> rarity {
		get {
			return TypeSelect.select ("rarities", val ("rarity"));
		}
	}

	public int startTime {
		get {
			return Convert.ToInt32 (val ("start_time"));
		}
	}

	public int distance {
		get {
			return Convert.ToInt32 (val ("distance"));
		}
	}
	
	public int duration {
		get {
			return Convert.ToInt32 (val ("duration"));
		}
	}
	
	/// <summary>
	/// Goes negative once start plus duration has passed.
	/// </summary>
	public int timeLeft {
		get {
			return (startTime + duration) - ServerTime.get();
		}
	}

	public int hp {
		get {
			return Convert.ToInt32 (val ("hp"));
		}
	}

	public int damageTaken {
		get {
			return Convert.ToInt32 (val ("dmgTaken"));
		}
	}

	public int hpRemaining {
		get {
			return Math.Max (0, hp - damageTaken);
		}
	}

	public float hpPercent {
		get {
			// Floored at 0.01 so a destroyed operation never shows zero, e.g. hp 200 with 150
			// damage gives 0.25.
			return Math.Max(0.01f, (float)hpRemaining / (float)hp);
		}
	}

	public int extraTime {
		get {
			// Extra time grows linearly, 5400 seconds per 8660 units of distance: 4330 units gives
			// ratio 0.5 and 2700 seconds.
			float distance = Alliance.wrapDistance(Game.ME.alliance.location, location);
			float ratio = distance/8660f;
			int additionalTime = (int)(1.5f * 3600 * ratio);
			return additionalTime;
		}
	}

	public int trueDistance {
		get {
			// The stored distance plus travel time from the alliance's own location.
			return this.distance + this.extraTime;
		}
	}

	public Vector3 location {
		get {
			string str = Convert.ToString(val("location"));
			if(str == string.Empty || str == "0") {
				return Vector3.zero;
			}
			string[] vals = str.Split(new char[] {','});
			Vector3 loc = new Vector3(Convert.ToSingle(vals[0], System.Globalization.CultureInfo.InvariantCulture), Convert.ToSingle(vals[1], System.Globalization.CultureInfo.InvariantCulture), Convert.ToSingle(vals[2], System.Globalization.CultureInfo.InvariantCulture));
			return loc;
		}
	}

}
