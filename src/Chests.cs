/// <summary>
/// Lazily created singleton answering chest timing queries. A chest is a currency row with chest =
/// 1; it is opening when the user's chests row for it has start &gt; 0. Time left is the
/// chests-table duration minus server time since start, floored at 0. For example, duration 3600
/// started 4000 seconds ago gives 0. canStart counts held chests not opening; ready counts opening
/// chests with no time left.
/// </summary>
public class Chests
{
	static Chests _SINGLETON;

	public Chests()
	{
	}

	public static Chests SINGLETON
	{
		get
		{
			// this will ensure singleton.
			if (_SINGLETON == null)
				_SINGLETON = new Chests();
			return _SINGLETON;
		}
	}

	public int canStart {
		get {
			int ret = 0;

			TypeTable table = TypeSelect.select("currencies").where("chest", 1);
			foreach (TypeRow<string,object> row in table) {
				int currencyId = row.getInt("id");

				if (Game.ME.currency(currencyId) > 0 && !isOpening(currencyId)) {
					ret ++;
				}
			}

			return ret;
		}
	}

	public int ready {
		get {
			int ret = 0;

			TypeTable table = TypeSelect.select("currencies").where("chest", 1);
			foreach (TypeRow<string,object> row in table) {
				int currencyId = row.getInt("id");
				
				if (isOpening(currencyId) && timeLeft(currencyId) <= 0) {
					ret ++;
				}
			}

			return ret;
		}
	}

	public int duration(int currencyId) {
		return TypeSelect.select("chests").where("currency_id", currencyId).first().getInt("duration");
	}
	
	public bool isOpening(int currencyId) {
		ParadigmRow row = Game.ME["chests"][currencyId];
		if (row == null)
			return false;
		
		return row.getInt("start") > 0;
	}
	
	public int timeLeft(int currencyId) {
		ParadigmRow row = Game.ME["chests"][currencyId];
		if (row == null)
			return 0;
		
		int elapsed = ServerTime.get() - row.getInt("start");
		return System.Math.Max(0, duration(currencyId) - elapsed);
	}
}
