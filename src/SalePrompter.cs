/*
 * Decides whether to pop up a sale, a ratings request, a pack sale or an IAP sale, and shows at
 * most one per call. show() is gated by finished tutorials and a shared cooldown. It then asks
 * SaleThing.getAllActive, which syncs global sales with the server and calls back with the active
 * list, so displayed and LAST change only after that callback runs. SaleThing wraps one global or
 * assigned sale and derives its timing, buy limits and active state.
 */
using System;
using UnityEngine;
using System.Collections.Generic;


public class SalePrompter
{
	private bool _displayed;
	private int _delay;
	/// <summary>
	/// Server time of the last popup, static so every SalePrompter shares one cooldown; at 0 the
	/// first call passes.
	/// </summary>
	public static int LAST = 0;

	public SalePrompter()
	{
		_delay = TypeSelect.select("level_functions", 74).getInt("level_func"); //74 - sale popup delay
	}
	public void show()
	{
		//populating the sales list is async. Any thing relying on show() will break when double tapped if not done in this block
		if (!Game.CONTROLLER.tutorialManager.doneTutorials())
		{
			return;
		}
		// With a delay of 300 and LAST at 1000, nothing can pop until server time reaches 1300.
		if(ServerTime.get() < LAST + _delay)
		{
			return;
		}


		List<SaleContainer> all = null;
		// Sources are tried in order: sales, ratings, packs, then IAP. Each return ends only this
		// callback, so the first eligible item is the only one shown.
		SaleThing.getAllActive( delegate(List<SaleContainer> sales)
		{
			all = sales;
			foreach (SaleContainer sale in all)
			{
				//pop sale
				int pops = Convert.ToInt32(sale.pops);
				if (pops > 0)
				{
					string pref = "popTime" + ((sale.isGlobal) ? "g" : "a") + sale.id;
					int last = PlayerPrefs.GetInt(pref, 0);

					// Each sale keeps its own last-pop time in PlayerPrefs; with pops 3600 and a
					// last pop at 1000, it shows again only once server time passes 4600. The time
					// is saved before the modal opens, so a launch that returns null still
					// restarts that sale's wait.
					if (last < ServerTime.get() - pops)
					{
						PlayerPrefs.SetInt(pref, ServerTime.get());
						// A null launch ends the callback without setting displayed or LAST, and
						// later sources are not tried this time.
						if (Game.CONTROLLER.modalLauncher.sales(sale, true) == null)
						{
							return;
						}
						_displayed = true;
						LAST = ServerTime.get();
						return;
					}
				}
			}

			// request tactical charge rating from appstore/googleplay
			if (Game.ME["sectors"].max("type") >= 6 && PublishingRatings.getRatings())
			{
				_displayed = true;
				LAST = ServerTime.get();
				return;
			}

			//sale via pack
			TypeTable timeTable = TypeSelect.select("packs").where("sale_start", ServerTime.get(), "<").where("sale_end", ServerTime.get(), ">").where("sale_pops", 0, "!=");
			foreach (Dictionary<string, object> packType in timeTable)
			{
				int pops = Convert.ToInt32(packType["sale_pops"]);
				if (pops > 0)
				{
					string pref = "popTimePack_" + packType["id"];
					int last = PlayerPrefs.GetInt(pref, 0);

					if (last < ServerTime.get() - pops)
					{
						PlayerPrefs.SetInt(pref, ServerTime.get());
						if (Game.CONTROLLER.modalLauncher.packSale(packType) == null)
						{
							return;
						}
						_displayed = true;
						LAST = ServerTime.get();
						return;
					}
				}
			}

			//sale from IAP
			List<TypeRow<string, object>> timeTable2 = TypeSelect.select("iap").where("sale_start", ServerTime.get(), "<").where("sale_end", ServerTime.get(), ">").where("sale_pops", 0, "!=").sort("usd", true);
			foreach (Dictionary<string, object> iap in timeTable2)
			{
				//pop sale
				int pops = Convert.ToInt32(iap["sale_pops"]);
				if (pops > 0)
				{
					string pref = "popTimeCredit_" + iap["id"];
					int last = PlayerPrefs.GetInt(pref, 0);

					if (last < ServerTime.get() - pops)
					{
						PlayerPrefs.SetInt(pref, ServerTime.get());
						if (Game.CONTROLLER.modalLauncher.salePop(Convert.ToInt32(iap["id"])) == null)
						{
							return;
						}
						_displayed = true;
						LAST = ServerTime.get();
						return;
					}
				}
			}
		} );
	}
	public bool displayed { get { return _displayed; } }
}
/// <summary>
/// Wraps either an assigned sale row or a global sale type row; _isGlobal picks which fields timing
/// and buy counts come from.
/// </summary>
internal class SaleThing
{
	private bool _isGlobal;
	private TypeRow<string, object> _type;
	private ParadigmRow _row;
	private List<SaleContainer> _sales;

	private bool _allianceGifts;

	public SaleThing(ParadigmRow row)
	{
		_isGlobal = false;
		_type = row.type();
		_row = row;
	}

	public SaleThing(Dictionary<string, object> saleGlobal)
	{
		_isGlobal = true;
		_type = saleGlobal as TypeRow<string, object>;
		_row = Game.ME["sales_global"][Convert.ToInt32(_type["id"])];
		_allianceGifts = _type.getString("alliance_payout", false) != string.Empty;
	}

	
	////////////////////////////////////////////////////////////////////////////////////
	//populate global and assigned into list
	public static void getAllActive(Action<List<SaleContainer>> callback)
	{
		// Once the sync calls back, stored_sales is read from PlayerPrefs and those global sales
		// are added with no active check. Assigned rows of type "6" are skipped when the player
		// has the tactical charge, and the remaining rows must be active.
		Game.CONTROLLER.server.SyncGlobalSales(delegate(ServerRequest r)
		{
			List<SaleContainer> _sales = new List<SaleContainer>();
			JSONContainer root = new JSONContainer(PlayerPrefs.GetString("stored_sales"));
			int stored_sale_length = root.numberOfElements;
			for (int i = 0; i < stored_sale_length; i++)
			{
				SaleContainer newSale = new SaleContainer(
					Convert.ToInt32(root[i].getValue<string>("id")),
					root[i].getValue<string>("title"),
					root[i].getValue<string>("banner"),
					Convert.ToInt32(root[i].getValue<string>("start_time")),
					Convert.ToInt32(root[i].getValue<string>("end_time")),
					Convert.ToInt32(root[i].getValue<string>("cost")),
					Convert.ToInt32(root[i].getValue<string>("max_buys")),
					Convert.ToInt32(root[i].getValue<string>("iap")),
					root[i].getValue<string>("payout_ml"),
					root[i].getValue<string>("alliance_payout"),
					Convert.ToInt32(root[i].getValue<string>("pops"))
					);

				_sales.Add(newSale);
			}
			ParadigmRowSet assigned = Game.ME["sales_assigned"];
			foreach (ParadigmRow row in assigned)
			{
				if (row["type"].ToString() == "6" && Game.ME.hasTarcticalCharge)
				{
					continue;
				}
				SaleContainer newSale = new SaleContainer(row);
				if (newSale.isActive)
				{
					_sales.Add(newSale);
				}
			}

			if (callback != null)
			{
				callback.Invoke(_sales);
			}
		} );
	}



	public int totalGlobalSales()
	{
		int num = 0;
		TypeTable globalSales = TypeSelect.select("sales_global");
		foreach (Dictionary<string, object> type in globalSales)
		{
			num++;
		}
		return num;
	}
	public int totalAssignedSales()
	{
		int num = 0;
		ParadigmRowSet assignedSales = Game.ME["sales_assigned"];
		foreach (ParadigmRow sale in assignedSales)
		{
			num++;
		}
		return num;
	}
	public static int totalActiveAssignedSales()
	{
		int num = 0;
		ParadigmRowSet assignedSales = Game.ME["sales_assigned"];
		foreach (ParadigmRow sale in assignedSales)
		{
			if (new SaleThing(sale).isActive) { num++; }
		}
		return num;
	}
	public int totalSales()
	{
		return totalAssignedSales() + totalGlobalSales();
	}

	public int buyCount
	{
		get
		{
			if (_isGlobal)
				return _row == null ? 0 : Convert.ToInt32(_row["buys"]);
			return _row.getInt("buys");
		}
	}
	public int maxBuys
	{
		get
		{
			return Convert.ToInt32(_type["max_buys"]);
		}
	}
	private bool isBuysMaxed
	{
		get
		{
			return buyCount >= maxBuys;
		}
	}
	public string payout
	{
		get
		{
			return _type["payout_ml"] as string;
		}
	}
	public string banner
	{
		get
		{
			return _type["banner"] as string;
		}
	}



	/// <summary>
	/// begins at the assigned start time plus the assign delay
	/// </summary>
	public int saleBeginTime
	{
		get
		{
			// Example for an assigned sale: row start 1000 with assign_delay 600 begins at 1600,
			// and a duration of 3600 ends it at 5200.
			if (_isGlobal)
			{
				return Convert.ToInt32(_type["start_time"]);
			}
			else
			{
				return Convert.ToInt32(_row["start_time"]) + Convert.ToInt32(_type["assign_delay"]);
			}
		}
	}
	/// <summary>
	/// ends at the begin time + duration
	/// </summary>
	public int saleEndTime
	{
		get
		{
			if (_isGlobal)
			{
				return Convert.ToInt32(_type["end_time"]);
			}
			else
			{
				return Convert.ToInt32(_row["start_time"]) + Convert.ToInt32(_type["assign_delay"]) + Convert.ToInt32(_type["duration"]);
			}
		}
	}
	public int saleTimeLeft
	{
		get
		{
			if (_isGlobal)
			{
				return Convert.ToInt32(_type["end_time"]) - ServerTime.get();
			}
			else
			{
				return saleEndTime - ServerTime.get();
			}
		}
	}
	public bool isTimeRight
	{
		get
		{
			if (_isGlobal)
			{
				if (saleBeginTime < ServerTime.get() && saleEndTime >= ServerTime.get())
				{
					return true;
				}
				return false;
			}
			else
			{
				// The window excludes the begin second and includes the end second, the same as
				// the global branch.
				if (ServerTime.get() - saleBeginTime > 0 && saleEndTime - ServerTime.get() >= 0)
				{
					return true;
				}
				return false;
			}
		}
	}
	public bool isPending
	{
		get
		{
			if (_isGlobal)
			{
				return false;
			}
			else
			{
				// Covers the wait before an assigned sale begins, from just after the row start up
				// to start plus assign_delay.
				if (ServerTime.get() > Convert.ToInt32(_row["start_time"]) && ServerTime.get() <= Convert.ToInt32(_row["start_time"]) + Convert.ToInt32(_type["assign_delay"]))
				{
					return true;
				}
				return false;
			}
		}
	}
	public bool isActive
	{
		get
		{
			if (_isGlobal)
			{
				if (!isBuysMaxed && isTimeRight)
				{
					return true;
				}
				return false;
			}
			else
			{
				if (!isBuysMaxed && isTimeRight)
				{
					return true;
				}
				return false;
			}
		}
	}
	public Dictionary<string, object> getTypeRow
	{
		get
		{
			return _type;
		}
	}
	public bool isIAP
	{
		get
		{
			return !(Convert.ToInt32(_type["iap"]) == 0);
		}
	}
	public bool isGlobal
	{
		get
		{
			return _isGlobal;
		}
	}
	public bool hasAllianceGifts
	{
		get
		{
			return _allianceGifts;
		}
	}
	public string allianceGifts
	{
		get
		{
			return _type.getString("alliance_payout", false);
		}
	}
}
