/// <summary>
/// A row of the vital_profiles type table: the stats that a spawned item is given instead of its own (RushSpawner's
/// "profile"). Columns: level ("min-max" or a number), and for each stat (plating, speed, damage, range, frequency,
/// dodge, critical_hit) the value column of that name and its kind in "&lt;stat&gt;_type": "none" (kept), "func" (a
/// formula of the level), "range" ("min-max" or a number) or "static" (a number).
/// </summary>
public class VitalProfile
{
	public class TypeValuePair
	{
		public string type;
		public string value;
	}

	public string level;
	public TypeValuePair plating;
	public TypeValuePair speed;
	public TypeValuePair damage;
	public TypeValuePair range;
	public TypeValuePair frequency;
	public TypeValuePair dodge;
	public TypeValuePair critical_hit;

	public static VitalProfile GetProfile(int typeId)
	{
		TypeRow<string, object> row = TypeSelect.select("vital_profiles", typeId);
		VitalProfile p = new VitalProfile();
		p.level = row.getString("level", false);
		p.plating = pair(row, "plating");
		p.speed = pair(row, "speed");
		p.damage = pair(row, "damage");
		p.range = pair(row, "range");
		p.frequency = pair(row, "frequency");
		p.dodge = pair(row, "dodge");
		p.critical_hit = pair(row, "critical_hit");
		return p;
	}

	private static TypeValuePair pair(TypeRow<string, object> row, string stat)
	{
		TypeValuePair pair = new TypeValuePair();
		pair.type = row.getString(stat + "_type", false);
		pair.value = row.getString(stat, false);
		return pair;
	}
}
