/*
 * Runs the capital ship source screen. A tray lists the alliance's committed ore sources, each
 * with its boosted drop amounts and boost slots. A harvest button pays the sources out one by one,
 * and a lower panel shows either progress collecting currency 49 toward a construction or that
 * construction's countdown. open subscribes to currency updates and starts a one-second ticker;
 * both refresh the harvest text and the construction panel, and close undoes them. While
 * _harvesting is set, most taps return early and close is ignored, so the step-by-step payout runs
 * to its end.
 */
using Holoville.HOTween;
using System;
using System.Collections.Generic;
using MiniJSON;
using UnityEngine;

public class ModalCapitalShipSource : Modal
{
	private UILabel _textModalTitle;
	private UILabel _textModalDescription;
	private UILabel _harvestsAvail;
	private UILabel _progressText;
	private UILabel _progressTimeLeft;
	private UILabel _gatheringText;
	private UILabel _progressBarText;
	private UILabel _noSources;
	private TraySources _traySources;
	private GameObject _harvestButton;
	private bool _harvesting;
	private bool _currencySync;
	private GameObject _csInProgress;
	private GameObject _csGathering;
	
	/// <summary>
	/// Created in open and disposed in close.
	/// </summary>
	private TickingTimer _ticker;
	
	private bool _firstFill = true;

	public ModalCapitalShipSource ()
	{
		createVisual ();
		fill();
	}

	private void fill()
	{
		// Labels, buttons and trays are looked up and wired only on the first fill; later fills,
		// such as after a boost, just redraw their content.
		if(_firstFill)
		{
			_textModalTitle = first("textModalTitle").GetComponent<UILabel>();
			_textModalDescription = first("textModalDescription").GetComponent<UILabel>();
			_harvestsAvail = first("harvestsAvail").GetComponent<UILabel>();
			_progressText = first("progressText").GetComponent<UILabel>();
			_progressTimeLeft = first("progressTimeLeft").GetComponent<UILabel>();
			_gatheringText = first("gatheringText").GetComponent<UILabel>();
			_progressBarText = first("progressBarText").GetComponent<UILabel>();
			_noSources = first("noSources").GetComponent<UILabel>();

			setButton(tapButtonAdd, null, "buttonAdd");
			setButton(tapHavestButton, null, "havestButton");
			setButton(tapProgressSkip, null, "progressSkip");
			setButton(tapGatheringBegin, null, "gatheringBegin");
			_traySources = new TraySources(first("traySources"), tapBoost, this);
			_harvestButton = first("havestButton");
			_csGathering = first("gathering");
			_csInProgress = first("inProgress");
			
			_gatheringText.text = Stringuistics.get("ModalCapitalShipSource", "collect_for_construction", TypeSelect.select(Table.CURRENCIES, 49).getString("name"));			
		}

		_traySources.fill(_noSources);
		updateHaverst();
		updateCSArea();
		fixSubPanels();
		_firstFill = false;
	}
	
	public override void open ()
	{
		base.open();
		Game.ME[Table.CURRENCIES].UPDATE += currencyChange;
		
		_ticker = new TickingTimer(1f, 0, null, tick);
	}
	
	public override void close ()
	{
		// Ignored during a harvest: the ticker and subscription stay alive, and close must be
		// requested again after afterHarvest clears the flag.
		if(_harvesting)
		{
			return;
		}
		
		base.close();
		Game.ME[Table.CURRENCIES].UPDATE -= currencyChange;
		_ticker.dispose();
		_ticker = null;
	}
	
	void tapButtonAdd ()
	{
		if(_harvesting)
		{
			return;
		}
	}
	
	void tapHavestButton ()
	{
		if(!_harvesting)
		{
			// Set before Harvest starts so updateHaverst hides the harvest button for the whole
			// payout.
			_harvesting = true;
			new Harvest(afterHarvest, _traySources);
			updateHaverst();
		}
	}
	
	void afterHarvest()
	{
		_harvesting = false;
		updateHaverst();
	}
	
	void tapProgressSkip ()
	{
		if(_harvesting)
		{
			return;
		}
		
		// Seconds left: cs_start plus the quickInt(83) offset minus server time, floored at 0.
		// With cs_start 1000, offset 600 and server time 1300, 300 remain and a priced skip is
		// offered; from 1600 on the finish request is sent instead.
		int time = Math.Max(0, Convert.ToInt32(Game.ME.val(P.cs_start)) + quickInt(83) - ServerTime.get());
		
		if(time <= 0)
		{
			Game.CONTROLLER.server.CapitalShipBuildFinish(csComplete);
		}
		else
		{
			int cost = Functions.skipCost(time);
			
			List<ModalGeneralButton> b = new List<ModalGeneralButton>();
			// Cancel does nothing; only the orange button goes on to confirmSkip.
			b.Add(new ModalGeneralButton(Stringuistics.get("ModalCapitalShipSource", "cancel_button"), delegate{}, "grey"));
			b.Add(new ModalGeneralButton(Stringuistics.get("ModalCapitalShipSource", "okay_button"), confirmSkip, "orange"));
			
			
			Game.CONTROLLER.modalLauncher.general(Stringuistics.get("ModalCapitalShipSource", "rush_construction"), b, new CurrencyAmount(1, cost), null, null);
		}
	}
	
	void confirmSkip ()
	{
		// Time and price are worked out again, since confirmation can come after the prompt or
		// after buying currency, when less time remains.
		int time = Math.Max(0, Convert.ToInt32(Game.ME.val(P.cs_start)) - ServerTime.get() + quickInt(83));
		int price = Functions.skipCost(time);
		
		if(Game.ME.currency(1) < price)
		{
			// Passes the shortfall to ResolveCurrency and retries confirmSkip once that
			// resolves.
			new ResolveCurrency(1, price - Game.ME.currency(1), confirmSkip, delegate{}, ResolveCurrency.PromptMode.Prompt);
		}
		else
		{
			Game.CONTROLLER.server.CapitalShipBuildSkip(csComplete);
		}			
	}
	
	void tapGatheringBegin ()
	{
		if(_harvesting)
		{
			return;
		}
		
		// Starting needs at least quickInt(82) of currency 49, the same target the gathering bar
		// fills toward.
		if(Game.ME.currency(49) < quickInt(82))
		{
			Game.CONTROLLER.modalLauncher.basicMessage(Stringuistics.get("ModalCapitalShipSource", "not_enough_currency", TypeSelect.select(Table.CURRENCIES, 49).getString("name")));
		}
		else
		{
			Game.CONTROLLER.server.CapitalShipBuildStart((s) =>
			{
				updateCSArea();
			});
		}		
	}
	
	void tapBoost (ParadigmRow source, int currency)
	{
		if(_harvesting)
		{
			return;
		}
		
		Game.CONTROLLER.server.CapitalOreSourceBoost(source, currency, (s) =>
		{
			fill();
			fixSubPanels();
		});
	}

	/// <summary>
	/// Pays out the tray's sources one per step. Each step scrolls to a source, plays its payout
	/// animation and schedules the next step after a delay of 1. The callback fires after the last
	/// source, or at once when the tray is empty. CapitalSalvage is sent up front with no callback,
	/// so the animation does not wait for a reply.
	/// </summary>
	private class Harvest
	{
		private Action _callback;
		private TraySources _traySources;
		/// <summary>
		/// Source being paid out; starts at 0 and only moves forward.
		/// </summary>
		private int _index;

		public Harvest (Action callback, TraySources traySources)
		{
			_callback = callback;
			_traySources = traySources;
			
			Game.CONTROLLER.server.CapitalSalvage(null);
			
			_traySources.resetScroll();
			
			doNext();
		}	
		
		void doNext()
		{
			if(_traySources.count == 0)
			{
				_callback();
				return;
			}
			
			_traySources.scrollTo(_index);
	
			(_traySources.getChicklet(_index) as ChickletSources).payday();
	
			Game.SINGLETON.DelayedCallback  (endNext, 1);
		}	
		
		void endNext()
		{
			// There is at least one source here: doNext calls back at once on an empty tray.
			if(_index +1 == _traySources.count)
			{
				_callback();
			}
			else
			{
				_index++;
				doNext();
			}
		}
	}

	void currencyChange (object sender, EventArgs args)
	{
		updateHaverst();
		updateCSArea();
	}
	
	/// <summary>
	/// Currency 55 is shown against currency 56; the harvest button is shown only while currency 55
	/// is above 0 and no harvest runs.
	/// </summary>
	void updateHaverst()
	{
		int paradigm = Game.ME.currency(55);
		int harvestAmount = Game.ME.currency(56);
		string text = Stringuistics.get("ModalCapitalShipSource", "harvests_available", paradigm.ToString(), harvestAmount.ToString());

		// Below that amount, the wait until the next sync is appended. It is the CURRENCY_SYNCS
		// row 1 frequency minus seconds since last_sync, floored at 0. With freq 3600 and a sync
		// 3500 seconds ago, 100 remain; a missing row counts as just synced.
		if(paradigm < harvestAmount)
		{
			ParadigmRow curRow = Game.ME[Table.CURRENCIES][55];
			
			int lastSync = curRow!=null? curRow.getInt("last_sync"):ServerTime.get();
			
			int timeSinceSync = ServerTime.get() - lastSync;
			int timeNextSync = Math.Max(0, TypeSelect.select(Table.CURRENCY_SYNCS, 1).getInt("freq") - timeSinceSync);
			
			text += Stringuistics.get("ModalCapitalShipSource", "next_harvest", Helpers.TimeToHuman(timeNextSync, 2, false, true));
			
			// Only one sync request is sent when the wait hits 0; the flag blocks repeats from the
			// ticker until the reply clears it.
			if(timeNextSync == 0 && !_currencySync)
			{
				_currencySync = true;
				Game.CONTROLLER.server.CurrencySyncs((s) => _currencySync = false);
			}
		}
		
		_harvestsAvail.text = text;
		
		_harvestButton.SetActive(Game.ME.currency(55) > 0 && !_harvesting);
	}
	
	void tick ()
	{
		updateHaverst();
		updateCSArea();
	}
	
	void updateCSArea ()
	{
		// A cs_start of 0 means no construction runs; panels are swapped only on a change, and the
		// newly shown one is brought forward a frame later.
		if(Convert.ToInt32(Game.ME.val(P.cs_start)) == 0)
		{
			if(_csInProgress.GetActive())
			{
				_csInProgress.SetActive(false);
				_csGathering.SetActive(true);
				Game.SINGLETON.WaitOneFrame(() => NGUITools.BringForward(_csGathering));
			}
			
			_progressBarText.text = Game.ME.currency(49) +"/"+ quickStr(82);
			// The bar is capped at 1, so 150 of a 100 target shows full while the text reads
			// 150/100.
			first("gatheringProgressBar").GetComponentInChildren<UIProgressBar>().value = Mathf.Min(1, Game.ME.currency(49) / (float)quickInt(82));
		}
		else
		{
			if(_csGathering.GetActive())
			{
				_csInProgress.SetActive(true);
				_csGathering.SetActive(false);
				Game.SINGLETON.WaitOneFrame(() => NGUITools.BringForward(_csInProgress));
			}
			
			int timeLeft = Math.Max(0, Convert.ToInt32(Game.ME.val(P.cs_start)) + quickInt(83) - ServerTime.get());
			
			if(timeLeft > 0)
			{
				_progressTimeLeft.text = Helpers.TimeToHuman(timeLeft, 4, false, true);
				first("progressSkip").GetComponentInChildren<UILabel>().text = Stringuistics.get("ModalCapitalShipSource", "progress_skip_finish");
			}
			else
			{
				_progressTimeLeft.text = Stringuistics.get("ModalCapitalShipSource", "time_left");
				first("progressSkip").GetComponentInChildren<UILabel>().text = Stringuistics.get("ModalCapitalShipSource", "progress_skip_claim");
			}
		}
	}
	
	void csComplete (ServerRequest s)
	{
		Game.CONTROLLER.modalLauncher.basicMessage(Stringuistics.get("ModalCapitalShipSource", "new_cs_ready"));
	}

	/// <summary>
	/// Each fill clears and rebuilds the chicklets from the alliance sources whose state is
	/// "commited"; the no-sources label is hidden once any source is added.
	/// </summary>
	private class TraySources:Tray
	{
		private Action<ParadigmRow, int> _tapBoost;

		public TraySources(GameObject tray, Action<ParadigmRow, int> tapBoost, Modal m):base(tray, m)
		{
			_tapBoost = tapBoost;
		}

		public void fill(UILabel noSources)
		{
			base.fill();

			clear();

			bool empty = false;
			foreach (ParadigmRow source in Game.ME.alliance[P.capital_ore_sources].where("state", "commited"))
			{
				empty = true;
				addChicklet(new ChickletSources(source, _tapBoost, this));
			}
			
			noSources.alpha = empty? 0 : 1;

			afterFill();
		}
	}

	/// <summary>
	/// Each source chicklet owns a drop tray and a boost tray, both filled from the same source
	/// row.
	/// </summary>
	private class ChickletSources:Chicklet
	{
		private ParadigmRow _source;
		private TypeRow<string, object> _rarity;
		private BodyDropsTray _bodyDropsTray;
		private BoostsTray _boostsTray;
		private Action<ParadigmRow, int> _tapBoost;

		private bool _firstFill = true;

		public ChickletSources(ParadigmRow source, Action<ParadigmRow, int> tapBoost, Tray t):base("chickletCapitalShipSource", t)
		{
			_source = source;
			_tapBoost = tapBoost;
			_rarity = TypeSelect.select(Table.RARITIES, _source.type().getInt("rarity"));
			_bodyDropsTray = new BodyDropsTray(first("payoutTray"), tray.modal);
			_boostsTray = new BoostsTray(first("boostTray"), _tapBoost, _source, tray.modal);

			fill();
		}

		void fill()
		{
			if(_firstFill)
			{
				setButton(tapExtend, null, "buttonExtend");
			}

			setImage("background", _rarity.getString("frame"));
			setText("title", TypeSelect.select(Table.CURRENCIES, _source.type().getInt("currency")).getString("name"));
			setText("timeLeft", Stringuistics.get("ModalCapitalShipSource", "source_time_left", Helpers.TimeToHuman(timeLeft, 2, false, true)));
			setText("creator", Stringuistics.get("ModalCapitalShipSource", "source_created_by", (Game.MODEL.get(_source.getString(P.userid), Table.USER) as User).nameOnly));
			_bodyDropsTray.fill(_source);
			_boostsTray.fill(_source);

			_firstFill = false;
		}
		
		void tapExtend()
		{
			// fill is passed both inside the reply callback and as the third argument.
			Game.CONTROLLER.server.CapitalOreSourceExtend(_source, (s) =>
			{
				fill();
			}, fill);
		}

		int timeLeft
		{
			get
			{
				// End time is commit_time plus duration: committed at 1000 for 3600 seconds, at
				// server time 4000 there are 600 left, and it stays 0 past 4600.
				return Math.Max(0, _source.getInt("commit_time") + _source.getInt("duration") - ServerTime.get());
			}
		}
		
		public void payday()
		{
			SoundPlayer.PlaySound(Sounds.REGENERATION);
			for(int i = 0; i < _bodyDropsTray.count; ++i)
			{
				// Drop pulses start 0.1 apart, so the third drop pulses at 0.2.
				Game.SINGLETON.DelayedCallback((_bodyDropsTray.getChicklet(i) as BodyDropsChicklet).payday, i* .1f);
			}			
		}		
	}

	private class BodyDropsTray:Tray
	{
		public BodyDropsTray(GameObject tray, Modal m):base(tray, m)
		{}

		public void fill(ParadigmRow source)
		{
			base.fill();

			clear();
			
			int numBoosts = 0;
			
			// boosts is a comma-separated id list, empty or "0" meaning none. With row 78 at 0.1
			// and two boosters, boost is 1.2, so a drop amount of 50 shows 60.
			if(source.getString(P.boosts) != string.Empty && source.getString(P.boosts) != "0")
			{
				numBoosts = source.getString(P.boosts).Split(new char[]{','}).Length;
			}	
			
			float boost = TypeSelect.select(Table.LEVEL_FUNCTIONS, 78).getFloat("level_func") * numBoosts + 1f;

			List<object> a = Json.Deserialize(source.getString(P.drops)) as List<object>;

			foreach (object o in a)
			{
				Dictionary<string, object> tt = o as Dictionary<string, object>;
				// The float product is converted back with Convert.ToInt32, which rounds to
				// nearest with halves to even.
				addChicklet(new BodyDropsChicklet(Convert.ToInt32(tt[P.currency]), Convert.ToInt32(Convert.ToSingle(tt[P.amount]) * boost), this));
			}
			
			afterFill();
		}
	}

	private class BodyDropsChicklet:Chicklet
	{
		public BodyDropsChicklet(int currency, int amount, Tray tray):base(Prefabs.CHICKLET_SPECIAL_SALE_ALLIANCE, tray)
		{
			// A one-drop list is built so Dropper can supply this currency's icon.
			string jason = "[{\"type\":\"currency\",\"subtype\":"+ currency +",\"amount\":"+ amount + "}]";
			
			setText("textChickletIconValue", "x" + amount);

			Dropper dipper = new Dropper(jason);
			
			setAtlasAndSprite(dipper.atlasAndSprite, first("icon"));
		}
		
		public void payday()
		{
			first("textChickletIconValue").GetComponentInChildren<UILabel>().overflowMethod = UILabel.Overflow.ResizeFreely;
			// Green and size 78 over 0.4 s, then the delayed pair eases back to white and 48;
			// ResizeFreely lets the label grow meanwhile.
			HOTween.To(first("textChickletIconValue").GetComponentInChildren<UILabel>(), .4f, "color", Color.green);
			HOTween.To(first("textChickletIconValue").GetComponentInChildren<UILabel>(), .4f, "color", Color.white, false, EaseType.EaseInCirc, .4f);
			HOTween.To(first("textChickletIconValue").GetComponentInChildren<UILabel>(), .4f, "fontSize", 78);
			HOTween.To(first("textChickletIconValue").GetComponentInChildren<UILabel>(), .4f, "fontSize", 48, false, EaseType.EaseInCirc, .4f);
		}
	}
	
	private class BoostsTray:Tray
	{
		private Action<ParadigmRow, int> _tapBoost;
		private ParadigmRow _source;
		
		public BoostsTray(GameObject tray, Action<ParadigmRow, int> tapBoost, ParadigmRow source, Modal m):base(tray, m)
		{
			_tapBoost = tapBoost;
			_source = source;
		}
		
		public void fill(ParadigmRow source)
		{
			string boosts = source.getString(P.boosts);
			
			string[] bs;
			bool meBoosted = false;
			
			if(boosts == string.Empty || boosts == "0")
			{
				bs = new string[0];
			}
			else
			{
				bs = boosts.Split(new char[]{','});
			}
			
			int maxBoosts = TypeSelect.select(Table.LEVEL_FUNCTIONS, 81).getInt("level_func"); // is the max number of boosters
			// With a maximum of 3 and boosts "12,40" there is one open slot, added before the two
			// filled ones.
			int numOpen = Math.Max(0, maxBoosts - bs.Length);
			
			foreach(string id in bs)
			{
				if(id == Game.ME.id)
				{
					meBoosted = true;
				}
			}

			base.fill();
			clear();

			for(int i = 0; i < numOpen; ++i)
			{
				addChicklet(new BoostsChicklet(null, meBoosted, source.getString(P.userid) == Game.ME.id, _tapBoost, _source, this));
			}
			
			foreach(string id in bs)
			{
				addChicklet(new BoostsChicklet(Game.MODEL.get(id, Table.USER) as User, meBoosted, source.getString(P.userid) == Game.ME.id, _tapBoost, _source, this));
			}

			afterFill();
		}
	}
	
	private class BoostsChicklet:Chicklet
	{
		private Action<ParadigmRow, int> _tapBoost;
		private ParadigmRow _source;
		
		public BoostsChicklet(User who, bool meBoosted, bool isMine, Action<ParadigmRow, int> tapBoost, ParadigmRow source, Tray tray):base("chickletCapitalShipSourceBoost", tray)
		{
			_tapBoost = tapBoost;
			_source = source;
			
			// A null user marks an open slot, which can be boosted only by a player who neither
			// boosted nor created this source.
			if(who == null)
			{
				first("filled").SetActive(false);
				
				if(meBoosted || isMine)
				{
					first("buttonBoost").SetActive(false);
				}
				else
				{
					first("openText").SetActive(false);
					_tray.declareCollidable(first("buttonBoost"));
					setButton(this.tapBoost, null, "buttonBoost");
				}
			}
			else
			{
				first("open").SetActive(false);
				setText("boostedBy", who.name);
			}
		}
		
		void tapBoost()
		{
			// Sums the player's balances over the CAPITAL_ORE_SOURCES currencies and keeps the
			// first one with a positive balance as the currency to spend.
			int totalCurrency = 0;
			int worst = -1;
			
			foreach(TypeRow<string, object> curRow in TypeSelect.select(Table.CAPITAL_ORE_SOURCES))
			{
				int curVal = Game.ME.currency(curRow.getInt("currency"));
				totalCurrency += curVal;
				
				if(worst == -1 && curVal > 0)
				{
					worst = curRow.getInt("currency");
				}
			}
			
			// A nonzero total guarantees worst was set in the loop above.
			if(totalCurrency == 0)
			{
				Game.CONTROLLER.modalLauncher.basicMessage(Stringuistics.get("ModalCapitalShipSource", "boost_requirement_not_met"));
			}
			else
			{
				// Shown as a whole percent: 0.15 becomes 15, with a cost of one unit of the chosen
				// currency.
				int dropPercentage = Mathf.FloorToInt(TypeSelect.select(Table.LEVEL_FUNCTIONS, 78).getFloat("level_func") * 100);
				List<ModalGeneralButton> b = new List<ModalGeneralButton>();
				b.Add(new ModalGeneralButton(Stringuistics.get("ModalCapitalShipSource", "cancel_button"), delegate{}, "grey"));
				b.Add(new ModalGeneralButton(Stringuistics.get("ModalCapitalShipSource", "okay_button"), () => confirmBoost(worst), "orange"));
				
				Game.CONTROLLER.modalLauncher.general(Stringuistics.get("ModalCapitalShipSource", "boost_ore_source", dropPercentage.ToString(), TypeSelect.select(Table.CURRENCIES, worst).getString("name")), b, new CurrencyAmount(worst, 1), null, null);
			}
		}
		
		void confirmBoost (int currency)
		{
			_tapBoost(_source, currency);
		}
	}
}
