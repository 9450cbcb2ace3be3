/*
 * Tracks currency that a raided base, planet or fleet holds and how much of it the player takes
 * during a battle, and feeds those totals to the battle screen. start() runs prep(), which fills
 * _available and the per-module or per-ship stock tables for the context mode. It then runs
 * display(), which creates one ItemDropInfo per currency with something to take. Battle code then
 * calls reportDamageModule and reportShipDestroyed, which move amounts into the matching *Stolen
 * tables and _stolen and refresh the screen. moduleWinnings and shipWinnings serialize what was
 * taken.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using MiniJSON;
using System.Linq;


public class ResourceRaider : IModule
{
	private ContextArea _context;

	/// <summary>
	/// available currency
	/// </summary>
	private Dictionary<int, int> _available = new Dictionary<int, int>();

	/// <summary>
	/// stolen currency
	/// </summary>
	private Dictionary<int, int> _stolen = new Dictionary<int, int>();

	/// <summary>
	/// modules with hidden credits
	/// </summary>
	private Dictionary<ParadigmRow, Dictionary<int, int>> _modules = new Dictionary<ParadigmRow, Dictionary<int, int>>();
	private Dictionary<ParadigmRow, Dictionary<int, int>> _modulesStolen = new Dictionary<ParadigmRow, Dictionary<int, int>>();

	/// <summary>
	/// capital ships destroyed.. don't double pay
	/// </summary>
	private List<ParadigmRow> _processed = new List<ParadigmRow>();

	/// <summary>
	/// ships with hidden phantasm and orichalac
	/// </summary>
	private Dictionary<ParadigmRow, Dictionary<int, int>> _ships = new Dictionary<ParadigmRow, Dictionary<int, int>>();
	private Dictionary<ParadigmRow, Dictionary<int, int>> _shipsStolen = new Dictionary<ParadigmRow, Dictionary<int, int>>();
	/// <summary>
	/// Capital ships use their own pair of tables, filled from the "csres" data and paid out by
	/// reportShipDestroyed; their takings are not part of shipWinnings.
	/// </summary>
	private Dictionary<ParadigmRow, Dictionary<int, int>> _capShips = new Dictionary<ParadigmRow, Dictionary<int, int>>();
	private Dictionary<ParadigmRow, Dictionary<int, int>> _capShipsStolen = new Dictionary<ParadigmRow, Dictionary<int, int>>();

	/// <summary>
	/// for all things that show on the winning screen
	/// </summary>
	private Dictionary<int, ItemDropInfo> _itemDropInfos = new Dictionary<int, ItemDropInfo>();


	public ResourceRaider(ContextArea context)
	{
		_context = context;
	}


	/// <summary>
	/// Order matters: display() creates drop entries only for currencies that prep() gave a
	/// positive amount, and the report methods index _stolen and _itemDropInfos by currency id, so
	/// they rely on those entries.
	/// </summary>
	public void start ()
	{
		prep();
		display();
	}
	/// <summary>
	/// Pays out a damaged module in proportion to its damage, so repeated reports as damage grows
	/// only pay the difference. Example: 100 hidden, 20 already taken and damage 0.35 give
	/// stealAmount 35, so 15 more is taken and 35 is recorded as the module's total.
	/// </summary>
	public void reportDamageModule(BaseModule moduleItem)
	{
		if ((moduleItem != null) && (moduleItem.row != null) && (_modules.ContainsKey(moduleItem.row)))
		{
			float percent = moduleItem.vitals.percentDamaged;
			foreach (KeyValuePair<int, int> p in _modules[moduleItem.row])
			{
				int stealAmount = (int)(Mathf.Floor(p.Value * percent));
				int alreadyStole = _modulesStolen[moduleItem.row][p.Key];
				int totalModuleWealth = _modules[moduleItem.row][p.Key] - _modulesStolen[moduleItem.row][p.Key];
				int stealThisMuch = Math.Min(totalModuleWealth, stealAmount - alreadyStole);// need both of these: don't steal more than exists. don't steal more than percentage dead
				if (stealThisMuch > 0)
				{
					_modulesStolen[moduleItem.row][p.Key] = stealAmount;// stealAmount is total stolen from this module
					_stolen[p.Key] += stealThisMuch;
					int currencyId = p.Key;
					_itemDropInfos[currencyId].amount = _stolen[currencyId];
					// During base and planet raids the currency counter shows what is left to take
					// (available minus stolen); in other modes the loot display shows the running
					// total.
					if (Game.CONTROLLER.context.mode != Context.CONTEXT_MODE.BASERAID && Game.CONTROLLER.context.mode != Context.CONTEXT_MODE.PLANETRAID)
					{
						((UIScreenBattleNew)_context.getModule<UIScreenBattleNew>()).lootDisplay.addDrop(_itemDropInfos[currencyId]);
					}
					else
					{
						((UIScreenBattleNew)_context.getModule<UIScreenBattleNew>()).currencyCounter.updateCurrency(currencyId, (_available[p.Key] - _stolen[p.Key]));
					}
					ModelOneUp.Create(moduleItem.gameObject, p.Key);
				}
			}
		}
	}
	/// <summary>
	/// Pays out everything still hidden in a destroyed ship or capital ship in one go. A row added
	/// to _processed is never paid again, which absorbs repeated destroy reports; ships absent from
	/// the hidden tables are ignored and not marked.
	/// </summary>
	public void reportShipDestroyed(BaseItem item)
	{
		if (item is BaseShip)
		{
			BaseShip ship = item as BaseShip;
			if (_processed.Contains(ship.row))
			{
				return;
			}
			if (_ships.ContainsKey(ship.row))
			{
				_processed.Add(ship.row);
				foreach (KeyValuePair<int, int> p in _ships[ship.row])//p.Key is the currency_id
				{
					int currencyId = p.Key;
					int totalWealth = p.Value;
					int stealThisMuch = totalWealth - _shipsStolen[ship.row][currencyId];
					if (stealThisMuch > 0)
					{
						_shipsStolen[ship.row][currencyId] += stealThisMuch;
						_stolen[currencyId] += stealThisMuch;
						_itemDropInfos[currencyId].amount = _stolen[currencyId];
						// Here the loot display is preferred and the counter gets only this
						// payment, unlike reportDamageModule, which picks by mode and sends the
						// remaining total.
						if (((UIScreenBattleNew)_context.getModule<UIScreenBattleNew>()).lootDisplay != null)
						{
							((UIScreenBattleNew)_context.getModule<UIScreenBattleNew>()).lootDisplay.addDrop(_itemDropInfos[currencyId]);
						}
						else if (((UIScreenBattleNew)_context.getModule<UIScreenBattleNew>()).currencyCounter != null)
						{
							((UIScreenBattleNew)_context.getModule<UIScreenBattleNew>()).currencyCounter.updateCurrency(currencyId, stealThisMuch);
						}
					}
				}
			}
		}
		else if (item is BaseCapitalShip)
		{
			Debug.Log("base CS destroyed");
			BaseCapitalShip ship = item as BaseCapitalShip;
			if (_processed.Contains(ship.row))
			{
				return;
			}
			if (_capShips.ContainsKey(ship.row))
			{
				_processed.Add(ship.row);
				foreach (KeyValuePair<int, int> p in _capShips[ship.row])//p.Key is the currency_id
				{
					int currencyId = p.Key;
					int totalWealth = p.Value;
					int stealThisMuch = totalWealth - _capShipsStolen[ship.row][currencyId];
					if (stealThisMuch > 0)
					{
						_capShipsStolen[ship.row][currencyId] += stealThisMuch;
						_stolen[currencyId] += stealThisMuch;
						_itemDropInfos[currencyId].amount = _stolen[currencyId];
						if (((UIScreenBattleNew)_context.getModule<UIScreenBattleNew>()).lootDisplay != null)
						{
							((UIScreenBattleNew)_context.getModule<UIScreenBattleNew>()).lootDisplay.addDrop(_itemDropInfos[currencyId]);
						}
						else if (((UIScreenBattleNew)_context.getModule<UIScreenBattleNew>()).currencyCounter != null)
						{
							((UIScreenBattleNew)_context.getModule<UIScreenBattleNew>()).currencyCounter.updateCurrency(currencyId, stealThisMuch);
						}
					}
				}
			}
		}
	}
	/// <summary>
	/// Each currency with a positive amount gets a drop entry whose amount starts at 0 and counts
	/// up as currency is taken, while the screen learns the total available. Currencies with
	/// nothing available get no entry.
	/// </summary>
	private void display()
	{
		foreach (KeyValuePair<int, int> p in _available)
		{
			if (p.Value > 0)
			{
				_itemDropInfos[p.Key] = new ItemDropInfo("currency", p.Key, 0, _available[p.Key]);
				if (((UIScreenBattleNew)_context.getModule<UIScreenBattleNew>()).lootDisplay != null)
				{
					((UIScreenBattleNew)_context.getModule<UIScreenBattleNew>()).lootDisplay.addDrop(_itemDropInfos[p.Key]);
				}
				else if (((UIScreenBattleNew)_context.getModule<UIScreenBattleNew>()).currencyCounter != null)
				{
					((UIScreenBattleNew)_context.getModule<UIScreenBattleNew>()).currencyCounter.addCurrency(p.Key, p.Value);
				}
			}
		}
	}
	/// <summary>
	/// Base raids hide currency 2 in modules, fleet raids and advanced battles read per-ship
	/// amounts from the context, and planet raids read a packed JSON map. Any other mode leaves
	/// every table empty.
	/// </summary>
	private void prep()
	{
		if (_context.mode == Context.CONTEXT_MODE.BASERAID)
		{
			prepCurrency(2);
		}
		else if (_context.mode == Context.CONTEXT_MODE.FLEETRAID || _context.mode == Context.CONTEXT_MODE.ADVANCED_BATTLE)
		{
			if (Game.CONTROLLER.contextBattle.sector > 0)
			{
				return; // already did res hiding in fleetraid mode
			}
			hideResInShips();
		}
		else if (_context.mode == Context.CONTEXT_MODE.PLANETRAID)
		{
			prepPlanet();
		}
	}
	private void prepPlanet()
	{
		// The planet's "res" field is a JSON object of currency id to amount. No module or ship
		// tables are filled, so only the totals exist in this mode.
		string packed = Game.ME["planetary"][ContextLoader.PLANETARY_INDEX]["res"] as string;
		Dictionary<string, object> deserial = Json.Deserialize(packed) as Dictionary<string, object>;
		foreach (KeyValuePair<string, object> p in deserial)
		{
			_available[Convert.ToInt32(p.Key)] = Convert.ToInt32(p.Value);
		}
	}
	private void hideResInShips()
	{
		// Both currencies start at zero so the += below works even when no ship carries any.
		// Phantasm is kept under id 6 and orichalac under id 5.
		_available[6] = 0;
		_available[5] = 0;
		_stolen[6] = 0;
		_stolen[5] = 0;

		if (_context.moreData.ContainsKey("res") && (_context.moreData["res"] is Dictionary<string, object>))
		{
			var deserial = _context.moreData["res"] as Dictionary<string, object>;
			foreach (KeyValuePair<string, object> p in deserial)// p.key is ship Id p.value is ro/phant values
			{
				int shipId = Convert.ToInt32(p.Key);
				ParadigmRow ship = null;
				ship = _context.host["ships"][shipId];
				// A listed ship gets tables even when both amounts are zero; only positive amounts
				// get a currency entry, so reportShipDestroyed loops over just those.
				_ships[ship] = new Dictionary<int, int>();
				_shipsStolen[ship] = new Dictionary<int, int>();
				var dict = p.Value as Dictionary<string, object>;
				int orichalac = Convert.ToInt32(dict["o"]);
				int phantasm = Convert.ToInt32(dict["p"]);
				if (phantasm > 0)
				{
					_ships[ship][6] = phantasm;
					_shipsStolen[ship][6] = 0;
					_available[6] += phantasm;
				}
				if (orichalac > 0)
				{
					_ships[ship][5] = orichalac;
					_shipsStolen[ship][5] = 0;
					_available[5] += orichalac;
				}
			}
		}
		if (_context.moreData.ContainsKey("csres") && (_context.moreData["csres"] is Dictionary<string, object>))
		{
			Dictionary<string, object> deserial = null;
			if (_context.moreData.ContainsKey("csres"))	{ deserial = _context.moreData["csres"] as Dictionary<string, object>; }
			else						{ return; }

			foreach (KeyValuePair<string, object> p in deserial)// p.key is CS row Id, p.value is currs
			{
				int shipId = Convert.ToInt32(p.Key);
				ParadigmRow ship = null;
				ship = _context.host["capital_ships"][shipId];
				_capShips[ship] = new Dictionary<int, int>();
				_capShipsStolen[ship] = new Dictionary<int, int>();
				var dict = p.Value as Dictionary<string, object>;
				int orichalac = Convert.ToInt32(dict["o"]);
				int phantasm = Convert.ToInt32(dict["p"]);
				if (phantasm > 0)
				{
					_capShips[ship][6] = phantasm;
					_capShipsStolen[ship][6] = 0;
					_available[6] += phantasm;
				}
				if (orichalac > 0)
				{
					_capShips[ship][5] = orichalac;
					_capShipsStolen[ship][5] = 0;
					_available[5] += orichalac;
				}
			}
		}
	}
	/// <summary>
	/// Hides part of what modules hold of currency typeId, taken from types that store it and types
	/// that produce it; a module matched by both queries adds both shares. For id 2 the hidden
	/// total is then raised to a level-based minimum.
	/// </summary>
	private void prepCurrency(int typeId)
	{
		_available[typeId] = 0;
		_stolen[typeId] = 0;

		prepCurrency2(TypeSelect.select("modules").where("stores", typeId, "="), typeId);
		prepCurrency2(TypeSelect.select("modules").where("produces", typeId, "="), typeId);

		if (typeId == 2)
		{
			topUpCarbonToMin();
		}
	}
	private void prepCurrency2(TypeTable types, int typeId)
	{
		foreach (Dictionary<string, object> type in types)
		{
			ParadigmRowSet modules = _context.host["modules"].where("type", Convert.ToInt32(type["id"]), "=");
			foreach (ParadigmRow module in modules)
			{
				int stored = Convert.ToInt32(module["currency_stored"]);
				// One fifth of the stored amount is exposed, and Convert.ToInt32 rounds to
				// nearest. So 57 stored gives 11.4, which becomes 11, while anything under 3
				// stored gives 0 and is skipped.
				int steal = Convert.ToInt32( (float)stored * 0.2f );

				if (steal > 0)
				{
					_available[typeId] += steal;

					if (!_modules.ContainsKey(module))
					{
						_modules[module] = new Dictionary<int, int>();
						_modulesStolen[module] = new Dictionary<int, int>();
					}
					if (!_modules[module].ContainsKey(typeId))
					{
						_modules[module][typeId] = 0;
						_modulesStolen[module][typeId] = 0;
					}
					_modules[module][typeId] += steal;
				}
			}
		}
	}
	private void topUpCarbonToMin()
	{
		int haveCarbon = hiddenCarbon;
		// The floor is 100 times level function 86, evaluated at the highest upgrade among the
		// player's type-1 modules; a result of 2.5 means at least 250 must be hidden.
		int minCarbon = Mathf.FloorToInt(100f * Functions.run(TypeSelect.select("level_functions", 86).getString("level_func"), Game.ME["modules"].where("type", 1, "=").max("upgrade")));
		if (haveCarbon < minCarbon)
		{
			hideMoreCarbon(minCarbon - haveCarbon);
		}
	}
	/// <summary>
	/// Spreads the shortfall with integer division over the modules already holding currency 2, so
	/// 70 over 3 modules adds 23 each and the remaining 1 is dropped. With no such modules the
	/// divisor becomes 1, but the loop adds nothing.
	/// </summary>
	private void hideMoreCarbon(int amount)
	{
		int num = modulesWithCarbon;
		int divisibleAmount = amount / Math.Max(1, num);

		foreach (KeyValuePair<ParadigmRow, Dictionary<int, int>> p in _modules)
		{
			if (p.Value.ContainsKey(2))
			{
				p.Value[2] += divisibleAmount;
				_available[2] += divisibleAmount;
			}
		}
	}
	private int modulesWithCarbon
	{
		get
		{
			int num = 0;
			foreach(KeyValuePair<ParadigmRow, Dictionary<int, int>> pair in _modules)
				if (pair.Value.ContainsKey(2)) 
					num++;
			return num;
		}
	}
	private int hiddenCarbon
	{
		get
		{
			int ret = 0;
			foreach (KeyValuePair<ParadigmRow, Dictionary<int, int>> pair in _modules)
				if (pair.Value.ContainsKey(2)) 
					ret += pair.Value[2];
			return ret;
		}
	}
	/// <summary>
	/// JSON of module id to the per-currency amounts taken from it, including entries still at 0.
	/// </summary>
	public string moduleWinnings()
	{
		Dictionary<string, Dictionary<int,int>> serialMods = new Dictionary<string, Dictionary<int, int>>();
		foreach(KeyValuePair<ParadigmRow, Dictionary<int, int>> pair in _modulesStolen)
		{
			serialMods[Convert.ToString(pair.Key["id"])] = pair.Value;
		}
		return Json.Serialize(serialMods);
	}
	/// <summary>
	/// Sums, per currency, what was taken from all regular ships; capital-ship takings are not
	/// included.
	/// </summary>
	public string shipWinnings()
	{
		Dictionary<int, int> shipMods = new Dictionary<int, int>();
		foreach (KeyValuePair<ParadigmRow, Dictionary<int, int>> pair in _shipsStolen)
		{
			foreach(KeyValuePair<int, int> kv in pair.Value)
			{
				int key = kv.Key;
				int value = kv.Value;
				if(!shipMods.ContainsKey(key)) {	shipMods[key] = 0;}
				shipMods[key] += value;
			}
		}
		return Json.Serialize(shipMods);
	}
	public void dispose()
	{

	}
}
