/*
 * Builds and runs the alliance operations modal, which has three tabs: the player's and allies'
 * fleets, the operations that can be attacked, and member and tier activation. The constructor
 * creates the visual; fill then finds child objects by name, wires the buttons and tabs,
 * subscribes to fleet and currency updates, and refreshes the labels and tab badges. Each tab
 * shows its own container and asks its nested tray to fill, in most cases from a server reply.
 * Chicklets inside the trays call back into the modal to refresh the badges and the boost-all
 * button. BoostAll locks the modal and boosts allied fleets one reply at a time. close refuses
 * while the modal is locked or a request is busy; otherwise it unsubscribes and disposes the
 * trays.
 */
using System.Collections.Generic;
using System;
using UnityEngine;

public class ModalAllianceOperations : Modal 
{
	/// <summary>
	/// Switches between the three containers; its lock flag is set together with _locked so that
	/// tabs cannot change during a boost-all run.
	/// </summary>
	private TabCommander _tabs;
	private GameObject _contFleets;
	private GameObject _contOperations;
	private GameObject _contUpgrades;

	private GameObject _activateButton;
	private GameObject _activateTitle;
	private GameObject _activateCounter;
	private GameObject _activateMyStatus;
	private GameObject _counterFleet;
	private GameObject _counterOperations;
	private GameObject _counterUpgrades;
	private GameObject _boostReceivedBar;
	private GameObject _boostReceviedButton;
	private GameObject _opsCommon;
	private GameObject _opsRare;
	private GameObject _opsEpic;
	private GameObject _opsLegendary;
	private GameObject _opsImmortal;
	private GameObject _boostAllButton;
	/// <summary>
	/// Sprite inside the fast-mode toggle; its alpha of 1 or 0 is the only visual sign of the
	/// _fastMode state.
	/// </summary>
	private UISprite _fastModeCheck;
	private bool _fastMode;
	private GameObject _opsCurrent;
	/// <summary>
	/// True until the first fill finishes; it gates the one-time lookup and wiring block so that
	/// handlers are not subscribed twice.
	/// </summary>
	private bool _firstFill = true;
	/// <summary>
	/// Default only; fill replaces it with the value read from the level_functions table before the
	/// received-boosts bar is first drawn.
	/// </summary>
	private int _boostsToPrize = 30;
	/// <summary>
	/// Rarity filter sent with every operations request, from 1 to 5, matching the position of the
	/// selected button in setFilter's list.
	/// </summary>
	private int _opsFilter = 1;
	private TrayFleets _trayFleets;
	private TrayOperations _trayOperations;
	private TrayActivation _trayActivation;
	private TrayTierActivation _trayTierActivation;
	/// <summary>
	/// Guards tapActivate so that repeated taps send only one activation request until postActivate
	/// clears it.
	/// </summary>
	private bool _activating;
	/// <summary>
	/// Set through setLock; while true, close returns without doing anything.
	/// </summary>
	private bool _locked;


	public ModalAllianceOperations() : base()
	{
		// createVisual must run first because fill finds every child object by name inside the
		// created visual.
		createVisual();
		fill();
	}

	
	public override void open() 
	{
		base.open();
		// Hides the operations indicator while the modal is open; close restores it with
		// update(null, null).
		Game.CONTROLLER.context.getModule<UIManagerAllianceNew>().bottomRight.operationsIndicator.hide();
	}
	
	
	public override void close()
	{
		// Closing in the middle of a request or a boost-all run would dispose trays whose
		// callbacks are still pending, so both cases return early and leave the modal open.
		if (ServerRequest.BUSY) return;
		if (_locked) return;
		ServerBackedPlayerPrefs.Save();
		// Removes the same three handlers that fill added on the first pass, so the disposed modal
		// no longer receives fleet or currency events.
		Game.ME["fleets"].UPDATE -= fleetsUpdated; 
		Game.ME["currencies"].UPDATE -= currencyUpdate; 
		Game.ME["currencies"].ADD -= currencyUpdate; 
		_trayFleets.dispose();
		_trayOperations.dispose();
		_trayActivation.dispose();
		_trayTierActivation.dispose();
		Game.CONTROLLER.context.getModule<UIManagerAllianceNew>().bottomRight.operationsIndicator.update(null, null);
		// Pending boosts are fetched again through updateCounterFleets the next time the modal is
		// built.
		OpertionBoostsCounter.SINGLETON.pendingBoostsReset();
		base.close();
	}


	private void fill()
	{
		// One-time setup: looks up containers and labels, creates the four trays and wires every
		// button. The refresh calls after this block run on every fill.
		if (_firstFill)
		{
			_contFleets = first("cont_fleets");
			_contOperations = first("cont_operations");
			_contUpgrades = first("cont_upgrades");
			_trayFleets = new TrayFleets(first("trayFleets"), this);
			_trayOperations = new TrayOperations(first("trayOps"), this);
			_trayActivation = new TrayActivation(first("activatedTray"), this);
			_trayTierActivation = new TrayTierActivation(first("tierActivatedTray"), this);


			_activateButton = first("activateButton");
			_activateTitle = first("textModalOperations");
			_activateCounter = first("textModalActivated");
			_activateMyStatus = first("textModalSelf");

			// The activate button lives in the upgrades container; tapActivate sends the alliance
			// activation request.
			setButton(tapActivate, null, "activateButton");

			// Tabs are added in the order fleets, operations, upgrades, and each one shows its
			// container and fills its tray when tapped.
			_tabs = new TabCommander(true);
			_tabs.addTab(first("tab_fleets"), tapFleets);
			_tabs.addTab(first("tab_operations"), tapOperations);
			_tabs.addTab(first("tab_upgrades"), tapUpgrades);
			_counterFleet = first("fleets_counter");
			_counterOperations = first("opers_counter");
			_counterUpgrades = first("ups_counter");

			_boostReceivedBar = first("boostReceivedBar");

			_boostReceviedButton = first("boostReceivedButton");
			// The number of received boosts needed before the bonus can be claimed comes from this
			// table row, replacing the default of 30.
			_boostsToPrize = TypeSelect.select("level_functions", 59).getInt("level_func");
			setButton(tapClaimBoostReceivedBonus, null, "boostReceivedButton");

			_opsCommon = first("opsCommonButton");
			// Each rarity button passes itself to tapOpsFilter, which compares it with _opsCurrent
			// to decide whether the list must be reloaded.
			setButton(() => { tapOpsFilter(_opsCommon); }, null, "opsCommonButton");
			_opsRare = first("opsRareButton");
			setButton(() => { tapOpsFilter(_opsRare); }, null, "opsRareButton");
			_opsEpic = first("opsEpicButton");
			setButton(() => { tapOpsFilter(_opsEpic); }, null, "opsEpicButton");
			_opsLegendary = first("opsLegendaryButton");
			setButton(() => { tapOpsFilter(_opsLegendary); }, null, "opsLegendaryButton");
			_opsImmortal = first("opsImmortalButton");
			setButton(() => { tapOpsFilter(_opsImmortal); }, null, "opsImmortalButton");
			// Called with no argument, so it selects the highest rarity the alliance allows,
			// before any tray fill reads opsFilter.
			setFilter();

			_fastModeCheck = first("check", first("fastMode")).GetComponentInChildren<UISprite>();
			// Fast mode is kept in server-backed prefs as 0 or 1; close calls Save so that a
			// toggle persists.
			_fastMode = ServerBackedPlayerPrefs.GetInt("opFastMode", 0) == 1;
			_fastModeCheck.alpha = _fastMode ? 1 : 0;
			setButton(tapFastMode, null, "fastMode");

			// Opens the fleets tab one frame later, after the tray objects created above exist in
			// the scene.
			Game.SINGLETON.WaitOneFrame(tapFleets);

			Game.ME["fleets"].UPDATE += fleetsUpdated; 
			Game.ME["currencies"].UPDATE += currencyUpdate; 
			Game.ME["currencies"].ADD += currencyUpdate; 

			_boostAllButton = first("boostAllButton");
			setButton(tapBoostAll, null, "boostAllButton");
		}
		// These refreshes run on every fill and read straight from Game.ME, so they show the
		// current model state.
		updateActive();
		updateAP();
		updateCounters();
		updateBoostAllVisibility();
		_firstFill = false;
	}

	public void setLock(bool locked)
	{
		// Locks both tab switching and closing. BoostAll sets this to true for the whole run and
		// back to false when no boostable fleet is left.
		_tabs.locked = locked;
		_locked = locked;
	}

	private void tapBoostAll()
	{
		new BoostAll(this, _trayFleets);
	}

	public void updateBoostAllVisibility()
	{
		// The button shows only when three things hold: the player's VIP level reaches the
		// required level from the vip_benefits row, VIP time remains, and the fleets tray has
		// flagged at least one allied fleet as boostable.
		bool show = Game.ME.vip >= TypeSelect.select("vip_benefits", 9).getInt("vip_level") && _trayFleets.hasBoostable && Game.ME.vipTimeLeft > 0;
		// Acts only when visibility changes, so a repeat call does not bring the button forward
		// again.
		if (_boostAllButton.GetActive() != show)
		{
			_boostAllButton.SetActive(show);
			if (show)
				Game.SINGLETON.WaitOneFrame(delegate { NGUITools.BringForward(_boostAllButton); });
		}
	}
	

	private void tapFastMode()
	{
		_fastMode = !_fastMode;
		_fastModeCheck.alpha = _fastMode ? 1 : 0;
		// Stored at once; ChickletOperation reads fastMode on each attack tap to choose between
		// auto-picking a fleet and opening the fleet selector.
		ServerBackedPlayerPrefs.SetInt("opFastMode", _fastMode ? 1 : 0);
	}

	private void tapOpsFilter(GameObject button)
	{
		// Tapping the filter that is already selected does nothing, which avoids a needless server
		// reload.
		if (button != _opsCurrent)
		{
			setFilter(button);
			_trayOperations.fill();
		}
	}

	private void setFilter(GameObject button = null)
	{
		// The order of this list defines the rarity numbers: common is 1 and immortal is 5.
		List<GameObject> buttons = new List<GameObject>() {_opsCommon, _opsRare, _opsEpic, _opsLegendary, _opsImmortal};
		if (button == null)
		{
			int best = 1;
			// Scans from 5 downward and stops at the first rarity above 1 that the alliance
			// allows. If none is allowed, best stays 1; for example, if rarities 1 to 3 are
			// allowed, best becomes 3 and the rare-plus-one button is selected.
			for (int i = 5; i >= 1; i--)
			{
				if (Game.ME.alliance.allowsOperationRarity(i) && i > best)
				{
					best = i;
					break;
				}
			}
			button = buttons[best - 1];
		}
		_opsCurrent = button;
		foreach (GameObject b in buttons)
			first("indicator", b).GetComponent<UISprite>().alpha = b == _opsCurrent ? 1 : 0;
		// Turns the button back into its 1-based rarity, for example the epic button at index 2
		// gives 3.
		_opsFilter = buttons.IndexOf(_opsCurrent) + 1;
	}

	private void tapClaimBoostReceivedBonus()
	{
		Game.CONTROLLER.server.BoostReceivedBonusClaim(callbackBoostReceviedBonus);
	}

	private void callbackBoostReceviedBonus(ServerRequest s)
	{
		// Shows the claimed items, then redraws the bar and the fleets badge, because claiming
		// changes the counted currency.
		Game.CONTROLLER.modalLauncher.itemsReceived(s, false);
		updateReceivedBar();
		updateCounterFleets();
	}

	private void tapFleets()
	{
		_contFleets.SetActive(true);
		_contOperations.SetActive(false);
		_contUpgrades.SetActive(false);
		// Each tab handler activates one container and deactivates the other two before filling,
		// so only one container is visible at a time.
		NGUITools.BringForward(_contFleets);
		_trayFleets.fill();
		updateReceivedBar();
	}


	private void tapOperations()
	{
		_contOperations.SetActive(true);
		_contFleets.SetActive(false);
		_contUpgrades.SetActive(false);
		NGUITools.BringForward(_contOperations);
		// Fill is deferred one frame so the newly activated container is live before the tray
		// clears and rebuilds its chicklets.
		Game.SINGLETON.WaitOneFrame(_trayOperations.fill);
	}


	private void tapUpgrades()
	{
		_contOperations.SetActive(false);
		_contFleets.SetActive(false);
		_contUpgrades.SetActive(true);

		_activateTitle.GetComponent<UILabel>().text = Stringuistics.get("ModalAllianceOperations", "max_active_operations", Convert.ToString(Game.ME.alliance.maxOperations));
		_activateCounter.GetComponent<UILabel>().text = Stringuistics.get("ModalAllianceOperations", "members", Convert.ToString(Game.ME.alliance.activatedMembers), Convert.ToString(Game.ME.alliance["members"].count));
		int inFor = Game.ME.alliance.selfActivatedTimeLeft;
		_activateMyStatus.GetComponent<UILabel>().text = inFor == 0 ? Stringuistics.get("ModalAllianceOperations", "status_not_activated") : Stringuistics.get("ModalAllianceOperations", "status_activated", Helpers.TimeToHuman(inFor, compactTime:true));
		// The activate or renew button appears only when the player's own activation has 23 hours
		// (82800 seconds) or less left. Zero gives an orange Activate button and any other allowed
		// value gives a grey Renew button.
		_activateButton.SetActive(inFor <= 3600 * 23);
		if (inFor <= 3600 * 23)
		{
			if (inFor == 0)
				Helpers.buttonStyleChanger(Helpers.ButtonStyle.Orange, Stringuistics.get("ModalAllianceOperations", "activate_btn"), _activateButton);
			else
                Helpers.buttonStyleChanger(Helpers.ButtonStyle.Grey, Stringuistics.get("ModalAllianceOperations", "renew_btn"), _activateButton);
		}


		// The member and tier trays read alliance data, so they fill only after GetAlliance
		// returns with fresh member activation and contribution values.
		System.Action<ServerRequest> cb = delegate(ServerRequest s)
		{
			_trayActivation.fill();
			_trayTierActivation.fill();
		};

		Game.CONTROLLER.server.GetAlliance(cb);
		NGUITools.BringForward(_contUpgrades);
	}


	private void tapActivate()
	{
		if (_activating) return;
		_activating = true;
		// Half alpha marks the button as waiting until postActivate restores it.
		_activateButton.GetComponent<UIWidget>().alpha = .5f;
		Game.CONTROLLER.server.AllianceActivate(postActivate);
	}


	private void postActivate(ServerRequest s)
	{
		_activating = false;
		_activateButton.GetComponent<UIWidget>().alpha = 1;
		Game.CONTROLLER.modalLauncher.itemsReceived(s, true);
		// Rebuilds the upgrades view so the status label and button reflect the new activation
		// time, then updates the two badges that depend on activation.
		tapUpgrades();
		updateCounterUpgrades();
		updateCounterOperations();
	}


	public void toFleets()
	{
		// Taps the tab's collider object through TabCommander so that its own selection state and
		// the tapFleets handler run the same way as a real tap.
		_tabs.tabTapped(first("tab_fleets").GetComponentInChildren<BoxCollider>().gameObject);
	}


	/// <summary>
	/// Fleet changes alter the active operation count shown in the header.
	/// </summary>
	private void fleetsUpdated(object sender, ParadigmEventArgs e)
	{
		updateActive();
	}


	/// <summary>
	/// Currency events refresh the value shown in the apValue label.
	/// </summary>
	private void currencyUpdate(object sender, ParadigmEventArgs e)
	{
		updateAP();
	}


	/// <summary>
	/// Read by TrayOperations on each fill to choose which rarity to request.
	/// </summary>
	public int opsFilter
	{
		get
		{
			return _opsFilter;
		}
	}

	public bool fastMode
	{
		get
		{
			return _fastMode;
		}
	}


	private void updateReceivedBar()
	{
		// Caps the counted currency at _boostsToPrize so the bar never passes full. For example,
		// 42 against a prize of 30 shows 30/30 and a ratio of 1.
		int boosts = Math.Min(Game.ME.currency(26), _boostsToPrize);
		float ratio = (float)boosts / (float)_boostsToPrize;
		_boostReceivedBar.GetComponentInChildren<UIProgressBar>().value = ratio;
		_boostReceivedBar.GetComponentInChildren<UILabel>().text = Stringuistics.get("ModalAllianceOperations", "boosts_received", System.Convert.ToString(boosts), System.Convert.ToString(_boostsToPrize));
		// The claim button appears only when the cap is reached, and it is brought forward a frame
		// after it is activated.
		bool show = boosts >= _boostsToPrize;
		if (show && !_boostReceviedButton.GetActive())
		{
			_boostReceviedButton.SetActive(true);
			Game.SINGLETON.WaitOneFrame(delegate
			{
				NGUITools.BringForward(_boostReceviedButton);
			});
		}
		else if (!show)
		{
			_boostReceviedButton.SetActive(false);
		}
	}

	private void updateActive()
	{
		// Shows the player's active operations against the alliance maximum.
		setText("textModalActive", Stringuistics.get("ModalAllianceOperations", "active_operations", Convert.ToString(Game.ME.activeOperations),
		                                             Convert.ToString(Game.ME.alliance.maxOperations)));
	}

	private void updateAP()
	{
		setText("apValue", "x" + Game.ME.currency(25));
	}

	private void updateCounters()
	{
		updateCounterFleets();
		updateCounterOperations();
		updateCounterUpgrades();
	}


	public void updateCounterFleets()
	{
		// Hidden first because the pending-boost count arrives later through gotBoosts, which
		// shows the badge again if the count is above zero.
		_counterFleet.SetActive(false);
		OpertionBoostsCounter.SINGLETON.pendingBoosts(gotBoosts);
	}

	private void gotBoosts(int i)
	{
		// Badge total is the pending boosts plus the player's unloadable operations, plus one for
		// a pending alliance gift. For example, 2 boosts, 1 unloadable fleet and a gift give 3.
		int count = i + Game.ME.unloadableOperations;
		if (Game.ME.pendingAllianceGift)
			count++;
		if (count == 0)
		{
			_counterFleet.SetActive(false);
		}
		else if (!_counterFleet.GetActive())
		{
			// When the badge turns on, setting its label and bringing it forward wait one frame.
			// When it is already visible, only the label changes.
			_counterFleet.SetActive(true);
			Game.SINGLETON.WaitOneFrame(delegate
			{
				_counterFleet.GetComponentInChildren<UILabel>().text = "" + count;
				NGUITools.BringForward(_counterFleet);
			});
		}
		else
		{
			_counterFleet.GetComponentInChildren<UILabel>().text = "" + count;
		}
	}


	public void updateCounterOperations()
	{
		// Free slots are the smaller of the idle fleets and the alliance's remaining operation
		// slots, and never below zero. For example, 5 fleets, 2 active and a maximum of 4 give
		// min(3, 2) = 2.
		int count = Math.Max(0, Math.Min(Game.ME["fleets"].count - Game.ME.activeOperations, Game.ME.alliance.maxOperations - Game.ME.activeOperations));
		if (count == 0)
		{
			_counterOperations.SetActive(false);
		}
		else if (!_counterOperations.GetActive())
		{
			_counterOperations.SetActive(true);
			Game.SINGLETON.WaitOneFrame(delegate
			{
				_counterOperations.GetComponentInChildren<UILabel>().text = "" + count;
				NGUITools.BringForward(_counterOperations);
			});
		}
		else
		{
			_counterOperations.GetComponentInChildren<UILabel>().text = "" + count;
		}
	}


	public void updateCounterUpgrades()
	{
		int count = 0;
		// The badge shows 1 only when the player is not activated and holds more of currency 25
		// than the threshold in the level_functions row; otherwise it stays hidden.
		if (Game.ME.alliance.selfActivatedTimeLeft == 0 &&
		    Game.ME.currency(25) > TypeSelect.select("level_functions", 58).getInt("level_func"))
			count++;
		if (count == 0)
		{
			_counterUpgrades.SetActive(false);
		}
		else if (!_counterUpgrades.GetActive())
		{
			_counterUpgrades.SetActive(true);
			Game.SINGLETON.WaitOneFrame(delegate
			{                                     
				NGUITools.BringForward(_counterUpgrades);
				_counterUpgrades.GetComponentInChildren<UILabel>().text = "" + count;
			});
		}
		else
		{
			_counterUpgrades.GetComponentInChildren<UILabel>().text = "" + count;
		}
	}



	/// <summary>
	/// Lists the attackable operations for the current rarity filter, rebuilt from each server
	/// reply.
	/// </summary>
	private class TrayOperations : Tray
	{
		private bool _busy;

		public TrayOperations(GameObject tray, ModalAllianceOperations modal) : base(tray, modal)
		{
		}


		public override void fill()
		{
			// Clears at once only when no load is in progress, but still sends a request each
			// call. The reply clears again, so the last reply that arrives decides what is shown.
			if (!_busy)
			{
				_busy = true;
				base.fill();
				clear();
			}
			Game.CONTROLLER.server.OperationsGet(((ModalAllianceOperations)ans).opsFilter, callbackOperations);
		}


		private void callbackOperations(ServerRequest s)
		{
			// The reply can arrive after the modal has gone, in which case ans is null and nothing
			// is built.
			if (ans == null) return;
			clear();
			// The reply holds operation ids, and each one is looked up in the model as an
			// Operation before its chicklet is made.
			List<object> list = s.parsed["ids"] as List<object>;
			foreach (object o in list)
			{
				int id = Convert.ToInt32(o);
				addChicklet(new ChickletOperation(Game.MODEL.get(id + "", "operation") as Operation, this));
			}
			afterFill();
			_busy = false;
		}


		public bool busy
		{
			get
			{
				return _busy;
			}
		}

	}



	/// <summary>
	/// One attackable operation: its health, distance and time, reward trays, and an attack button
	/// that sends one of the player's fleets.
	/// </summary>
	private class ChickletOperation : Chicklet
	{
		private Operation _o;
		private TrayCargo _attackRewards;
		private TrayCargo _allianceRewards;
		/// <summary>
		/// Cache for the incoming property; -1 means it has not been counted yet.
		/// </summary>
		private int _incoming = -1;
		/// <summary>
		/// Shared by every operation chicklet, so only one fast-mode attack can be pending at a
		/// time. It is set only in fast mode and cleared when any attack reply arrives.
		/// </summary>
		public static bool IN_PROGRESS = false;


		public ChickletOperation(Operation o, Tray tray) : base("chickletAllianceOperationsOperation", tray)
		{
			_o = o;
			setButton(tapAttack, null, "button");
			_attackRewards = new TrayCargo(first("attackRewardsTray"), _tray.modal as ModalAllianceOperations);
			// The reward trays sit inside the scrolling tray, so they are declared collidable with
			// the parent tray.
			_tray.declareCollidable(_attackRewards.visual);
			_allianceRewards = new TrayCargo(first("allianceRewardsTray"), _tray.modal as ModalAllianceOperations);
			_tray.declareCollidable(_allianceRewards.visual);
			_attackRewards.fill(_o["rewards"]);
			_allianceRewards.fill(_o["win_rewards"]);
			fill();
		}


		private void fill()
		{
			_visual.name = _o.rarity.getInt("id").ToString().PadLeft(5, '0');
			setText("title", _o.fullName);
			setImage("background", _o.rarity.getString("frame", false));
			setText("label", Stringuistics.get("ModalAllianceOperations", "health", string.Format("{0:n0}", _o.hpRemaining), string.Format("{0:n0}", _o.hp), System.Convert.ToString(Math.Round((double)(_o.hpPercent * 100)))),
			        first("hpBar"));
			first("hpBar").GetComponent<UIProgressBar>().value = _o.hpPercent;
			updateTime();
			// This name sets the chicklet's sort key. Three digits of 100 minus the incoming
			// allied fleets come first, then the remaining HP padded to seven digits. For example,
			// 3 incoming fleets and 12345 HP give "097_0012345".
			_visual.name = (100 - incoming).ToString().PadLeft(3, '0') + "_" + _o.hpRemaining.ToString().PadLeft(7, '0');
		}


		private void updateTime()
		{
			setText("time", Stringuistics.get("ModalAllianceOperations", "distance_and_time_remaining", Helpers.TimeToHuman(_o.trueDistance, compactTime:true), Helpers.TimeToHuman(_o.timeLeft, compactTime:true)));
		}


		private void tapAttack()
		{
			if (IN_PROGRESS) return;

			// Check whether the user has at least one available loadout
			List<ParadigmRow> fleets = new List<ParadigmRow>();
			// A fleet qualifies only if it holds at least one ship or capital ship join and its
			// status is idle or "0". The list keeps the order returned by the power sort.
			List<ParadigmRow> allFleets = Game.ME["fleets"].sort("power", true);
			foreach (ParadigmRow fleet in allFleets)
			{
				string status = fleet.getString("status");
				int inside = Game.ME["ships"].where("fleet", fleet.getInt("id"), "=").count + Game.ME["capital_ship_joins"].where("fleet", fleet.getInt("id"), "=").count;
				if (inside > 0)
				{
					if (status == "idle" || status == "0")
						fleets.Add(fleet);
				}
			}

			// In fast mode the first qualifying fleet is sent with no selector. With none, only a
			// message is shown and IN_PROGRESS stays false.
			if ((_tray.modal as ModalAllianceOperations).fastMode)
			{
				if (fleets.Count == 0)
				{
					Game.CONTROLLER.modalLauncher.basicMessage(Stringuistics.get("ModalAllianceOperations", "no_available_fleets"));
				}
				else
				{
					IN_PROGRESS = true;
					pickedFleet(fleets[0]);
				}
			}
			else
			{
				Game.CONTROLLER.modalLauncher.selectFleet(pickedFleet, true, fleets);
			}
		}


		private void pickedFleet(ParadigmRow fleet)
		{
			Game.CONTROLLER.server.Operations2Attack(fleet.getInt("id"), System.Convert.ToInt32(_o.id), callbackAttack);
		}


		private void callbackAttack(ServerRequest s)
		{
			// Cleared before the null check so a failed request does not block later fast-mode
			// attacks.
			IN_PROGRESS = false;
			if (s != null)
			{
				int code = Convert.ToInt32(s.parsed["code"]);
				// Any code other than 1 shows the outpost-destroyed message and reloads the whole
				// list.
				if (code != 1)
				{
					Game.CONTROLLER.modalLauncher.basicMessage(Stringuistics.get("ModalAllianceOperations", "outpost_destroyed"));
					_tray.fill();
				}
				else
				{
					((ModalAllianceOperations)_tray.modal).updateCounterOperations();
					((ModalAllianceOperations)_tray.modal).updateCounterFleets();
					Game.CONTROLLER.modalLauncher.operationsSummary(s, ((ModalAllianceOperations)_tray.modal).fastMode);
					// A target left with no HP is reloaded through the tray; otherwise only this
					// chicklet redraws with the new health.
					if (_o.hpRemaining == 0)
						_tray.fill();
					else
						fill();
				}
			}
		}


		private int incoming
		{
			get
			{
				// Counted once and then cached for the chicklet's lifetime; later changes to
				// allied fleets are not picked up.
				if (_incoming != -1)
					return _incoming;
				int count = 0;
				foreach (ParadigmRow member in Game.ME.alliance["members"])
					count += incomingFromMember(Game.MODEL.get(member.getString("userid"), "user") as User);
				_incoming = count;
				return count;
			}
		}


		private int incomingFromMember(User u)
		{
			int count = 0;
			// A member's fleet counts only when it is out and its operation_id matches this
			// operation's id.
			foreach (ParadigmRow fleet in u["fleets"])
				if (fleet.getString("status") == "out" && fleet.getString("operation_id") == _o.id)
					count++;
			return count;
		}


		public override void dispose()
		{
			base.dispose();
			_o = null;
			_attackRewards = null;
			_allianceRewards = null;
		}
	}



	/// <summary>
	/// Small tray of reward icons nested inside a chicklet; it fills either from a rowset or from a
	/// JSON list of type, subtype and amount.
	/// </summary>
	private class TrayCargo : Tray
	{
		public TrayCargo(GameObject tray, ModalAllianceOperations modal) : base(tray, modal)
		{
			// Runs now and again one frame later, once the tray sits under its final parents. The
			// tray's own panel is set two above the deepest parent panel, for example parents at
			// depths 3 and 7 give 9.
			depthFix();
			Game.SINGLETON.WaitOneFrame(depthFix);
		}


		private void depthFix()
		{
			int depth = 0;
			UIPanel[] panels = visual.GetComponentsInParent<UIPanel>();
			foreach (UIPanel panel in panels)
				depth  = Math.Max(depth, panel.depth);
			if (_tray != null && _tray.GetComponentInChildren<UIPanel>() != null)
				_tray.GetComponentInChildren<UIPanel>().depth = depth + 2;
		}
		

		public void fill(ParadigmRowSet rewards)
		{
			base.fill();
			foreach (ParadigmRow reward in rewards)
				addChicklet(new ChickletCargo(reward.getString("type"), reward.getInt("subtype"), reward.getInt("amount"), this));
			afterFill();
		}


		public void fill(string ml)
		{
			base.fill();
			// Expects a JSON array of objects that each carry type, subtype and amount, the same
			// shape ChickletCargo builds.
			List<object> l = MiniJSON.Json.Deserialize(ml) as List<object>;
			foreach (object o in l)
			{
				var r = o as Dictionary<string, object>;
				addChicklet(new ChickletCargo(Convert.ToString(r["type"]), Convert.ToInt32(r["subtype"]), Convert.ToInt32(r["amount"]), this));
			}
			afterFill();
		}
	}



	private class ChickletCargo : Chicklet
	{
		public ChickletCargo(string type, int subtype, int amount, Tray tray) : base("chickletSpecialSaleAlliance", tray)
		{
			// Wraps the single reward in a one-element JSON array so that Dropper can resolve its
			// atlas and sprite.
			string ml = "[{\"type\":\"" + type + "\",\"subtype\":" + subtype + ",\"amount\":" + amount + "}]";
			setText("textChickletIconValue", "x" + amount);
			Dropper drop = new Dropper(ml);
			setAtlasAndSprite(drop.atlasAndSprite, first("icon"));
		}
	}



	/// <summary>
	/// The player's fleets and then allied fleets, loaded together after OperationsGetMine returns.
	/// </summary>
	private class TrayFleets : Tray
	{
		private bool _busy;
		/// <summary>
		/// Cleared at the start of each load and set by any ChickletFleet whose boost button is
		/// ready. BoostAll and updateBoostAllVisibility read it.
		/// </summary>
		public bool hasBoostable;

		public TrayFleets(GameObject tray, ModalAllianceOperations modal) : base(tray, modal)
		{
		}


		public override void fill()
		{
			// A fill while a load is pending is ignored, unlike TrayOperations, so only one
			// request is in flight.
			if (!_busy)
			{
				hasBoostable = false;
				_busy = true;
				base.fill();
				clear();
				Game.CONTROLLER.server.OperationsGetMine(got);
			}
		}


		private void got(ServerRequest s)
		{
			// The reply is dropped if the modal has been closed, because the trays have already
			// been disposed.
			if (ans == null || ans.closed) return;

			// Dividers are named "0" and "2", and in string order they fall just before the fleet
			// chicklet names, which start with "1_" and "3_".
			addChicklet(new ChickletDivider("0", Stringuistics.get("ModalAllianceOperations", "your_fleets_chicklet_name"), this));
			List<ParadigmRow> fleets = Game.ME["fleets"].sort("power", true);
			foreach (ParadigmRow fleet in fleets)
				addChicklet(new ChickletFleet(fleet, this));

			addChicklet(new ChickletDivider("2", Stringuistics.get("ModalAllianceOperations", "alliance_fleets_chicklet_name"), this));

			if (s.parsed.ContainsKey("a_list"))
			{
				List<object> l = s.parsed["a_list"] as List<object>;
				foreach (object o in l)
				{
					List<object> p = o as List<object>;
					string uid = Convert.ToString(p[0]);
					int fid = Convert.ToInt32(p[1]);
					// Each a_list entry is a pair of user id and fleet index, and it is resolved
					// through that user's fleets rowset.
					addChicklet(new ChickletFleet(Game.MODEL.get(uid, "user")["fleets"][fid], this, false));
				}
			}

			afterFill();
			(ans as ModalAllianceOperations).updateBoostAllVisibility();

			// Cleared only after a successful build; an early return on a closed modal leaves it
			// set.
			_busy = false;
		}
	}



	private class ChickletDivider : Chicklet
	{
		public ChickletDivider(string name, string text, Tray tray) : base("chickletAllianceDivider", tray)
		{
			_visual.name = name;
			setText("text", text);
		}
	}


	/// <summary>
	/// One fleet row, either the player's or an ally's. It shows the fleet's status and offers
	/// rush, unload, reset or boost based on ownership and timing.
	/// </summary>
	private class ChickletFleet : Chicklet
	{
		private ParadigmRow _fleet;
		private bool _isMine;
		private GameObject _cargo;
		private GameObject _button;
		private UIButton _buttonButton;
		private GameObject _background;
		private UILabel _status;
		private UILabel _target;
		private UILabel _time;
		private UILabel _subStatus;
		private UILabel _buttonLabel;
		private TrayCargo _trayCargo;
		private TickingTimer _timer;
		private bool arrived;
		private string _currentCargo = string.Empty;
		private Color _gray = new Color(36, 36, 36);
		/// <summary>
		/// True when this allied fleet shows a Boost button. BoostAll uses it to choose the next
		/// fleet to boost.
		/// </summary>
		public bool boostReady;

		
		public ChickletFleet(ParadigmRow fleet, Tray tray, bool isMine=true) : base("chickletAllianceOperationsFleet", tray)
		{
			_fleet = fleet;
			_isMine = isMine;
			_cargo = first("textChickletCargo");
			_time = first("textChickletTime").GetComponentInChildren<UILabel>();
			_button = first("actionButton");
			_buttonButton = _button.GetComponentInChildren<UIButton>();
			_buttonLabel = _button.GetComponentInChildren<UILabel>();
			setButton(tapButton, null, "actionButton");
			_trayCargo = new TrayCargo(first("cargoTray"), _tray.modal as ModalAllianceOperations);
			string name = _fleet.getString("name");
			if (!_isMine)
				name = _fleet.rowSet.paradigmObject["users"].get("")["name"].ToString().Trim() + " - " + name;
			setText("textChickletName", name);
			setText("textChickletFPValue", _fleet.getInt("power") + "");

			_status = first("textChickletStatus").GetComponentInChildren<UILabel>();
			_subStatus = first("textChickletSubStatus").GetComponentInChildren<UILabel>();
			_target = first("textChickletTarget").GetComponentInChildren<UILabel>();
			_background = first("background");

			fill();
		}


		private void fill()
		{
			bool show = false;
			bool rush = false;
			string status = _fleet.getString("status");
			int numBoosts = boosts();
			string boostsString = "" + numBoosts + " Boost" + (numBoosts == 1 ? string.Empty : "s") + " - ";
			// A status of "0" is handled the same as idle.
			if (status == "0")
				status = "idle";
			if (status == "idle")
			{
				_cargo.SetActive(false);
				_status.text = Stringuistics.get("ModalAllianceOperations", "idle_status");
				_status.color = new Color(1, 0, 0);
				_target.text = string.Empty;
				_time.text = string.Empty;
				timerOff();
				_buttonLabel.color = _gray;
				int haveShips = Game.ME["ships"].where("fleet", _fleet.getInt("id"), "=").count + Game.ME["capital_ship_joins"].where("fleet", _fleet.getInt("id"), "=").count;
				if (Game.ME["ships"].where("fleet", _fleet.getInt("id"), "=").count > 0)
					_subStatus.text = Stringuistics.get("ModalAllianceOperations", "deploy_in_operations_tabs");
				else
					_subStatus.text = Stringuistics.get("ModalAllianceOperations", "equip_ship_to_deploy");
			}
			else if (status == "out")
			{
				Operation operation = Game.MODEL.get(_fleet.getString("operation_id"), "operation") as Operation;
				// The arrival time is the operation time plus the return time minus the server
				// time, shown after the boost count.
				_time.text = boostsString + Stringuistics.get("ModalAllianceOperations", "operation_arrive_time", Helpers.TimeToHuman(_fleet.getInt("operation_time") + _fleet.getInt("operation_r_time") - ServerTime.get(), compactTime:true));
				_status.text = Stringuistics.get("ModalAllianceOperations", "en_route");
				_target.text = operation.fullName;
				_subStatus.text = string.Empty;
				_status.color = new Color(1, 1, 0);
				_cargo.SetActive(false);
				timerOn();
				if (_isMine)
				{
					show = true;
					_buttonLabel.text = Stringuistics.get("ModalAllianceOperations", "rush");
					rush = true;
				}
			}
			else if (status == "in")
			{
				// A fleet that is in has arrived once the server time passes the operation time
				// plus the return time.
				arrived = ServerTime.get() > _fleet.getInt("operation_time") + _fleet.getInt("operation_r_time");
				string subStatus = _fleet.getString("sub_status");
				Operation operation = Game.MODEL.get(_fleet.getString("operation_id"), "operation") as Operation;
				_status.text = arrived ? Stringuistics.get("ModalAllianceOperations", "returned") : Stringuistics.get("ModalAllianceOperations", "returning");
				_status.color = new Color(arrived ? 0 : 1, 1, 0);
				// An arrived fleet left uncollected for more than a day shows as expired in red,
				// which overrides the returned or returning status.
				if (expired())
				{
					_status.text = Stringuistics.get("ModalAllianceOperations", "expired");
					_status.color = new Color(1, 0, 0);
				}
				string material = boostsString;
				if (arrived)
				{
					if (expired())
						material += Stringuistics.get("ModalAllianceOperations", "returned");
					else
						material += Stringuistics.get("ModalAllianceOperations", "cargo_is_expiring", Helpers.TimeToHuman(expiresIn(), compactTime:true));
				}
				else
				{
					material += Stringuistics.get("ModalAllianceOperations", "operation_arrive_time", Helpers.TimeToHuman(_fleet.getInt("operation_time") + _fleet.getInt("operation_r_time") - ServerTime.get(), compactTime:true));
				}
				_time.text = material;
				_target.text = operation.fullName;
				if (subStatus == "missed")
				{
					_subStatus.text = Stringuistics.get("ModalAllianceOperations", "destroyed_before_arrival");
					_cargo.SetActive(false);
				}
				else if (subStatus == "attacked")
				{
					_subStatus.text = Stringuistics.get("ModalAllianceOperations", "damage_dealt", Convert.ToString(_fleet.getInt("operation_damage")));
					// Attacked and destroyed outcomes both show cargo. A missed outcome hides it.
					setCargo(_fleet.getString("cargo"));
				}
				else if (subStatus == "destroyed")
				{
					_subStatus.text = Stringuistics.get("ModalAllianceOperations", "target_destroyed");
					_background.GetComponentInChildren<UISprite>().spriteName = "FRAME_MAIN_GREEN";
					setCargo(_fleet.getString("cargo"));
				}
				if (arrived)
				{
					// An arrived fleet shows Unload, or Reset when expired, and only for its
					// owner. The per-second refresh stops because nothing counts down after that.
					show = _isMine;
					_buttonLabel.text = expired() ? Stringuistics.get("ModalAllianceOperations", "reset_btn") : Stringuistics.get("ModalAllianceOperations", "unload_btn");
					timerOff();
				}
				else
				{
					timerOn();
				}
				// A fleet still returning gets a rush button for its owner, styled grey through
				// the rush flag.
				if (!arrived && _isMine)
				{
					show = true;
					_buttonLabel.text = Stringuistics.get("ModalAllianceOperations", "rush");
					_buttonLabel.color = Color.white;
					rush = true;
				}
			}
			bool canBoost = this.canBoost();

			// For allied fleets the only reason to show the button is a possible boost, and that
			// also marks the fleet ready for BoostAll.
			if (!_isMine && canBoost)
			{
				show = true;
				if (_button != null && _button.GetComponentInChildren<UILabel>() != null)
				{
					boostReady = true;
					_button.GetComponentInChildren<UILabel>().text = Stringuistics.get("ModalAllianceOperations", "boost");
				}
			}

			// A hidden button also clears boostReady, so a fleet this player has already boosted
			// drops out of BoostAll's search after a redraw.
			if (!show)
			{
				boostReady = false;
				_button.SetActive(false);
			}
			else if (!_button.GetActive())
			{
				_button.SetActive(true);
				NGUITools.BringForward(_button);
			}

			if (boostReady)
				((TrayFleets)_tray).hasBoostable = true;

			_buttonButton.normalSprite = rush ? "greyLongButtonUp" : "orangeLongButtonUp";

			// set chicklet name which is used to sort the chicklet
			string name = string.Empty;
			if (_isMine)
				name = "1_" + (show ? "0" : "1") + "_" + _fleet.rowSet.paradigmObject.id.PadLeft(10, '0') + "_" + _fleet.getInt("id") + string.Empty;
			else
				name = "3_" + (canBoost ? "0" : "1") + "_" + _fleet.rowSet.paradigmObject.id.PadLeft(10, '0') + "_" + _fleet.getInt("id") + string.Empty;
			_visual.name = name;
		}

		
		private int boosts()
		{
			string boosts = _fleet.getString("boosts");
			// The boosts field is a comma-separated list of user ids; empty or "0" means none. For
			// example, "12,40,7" counts as 3.
			if (boosts == string.Empty || boosts == "0") return 0;
			char[] sep = new char[1] {','};
			string[] ids = boosts.Split(sep);
			return ids.Length;
		}


		private bool canBoost()
		{
			if (_isMine)
				return false;

			// Only allied fleets that are out, or in but not yet arrived, can be boosted.
			if (_fleet.getString("status") != "out" && _fleet.getString("status") != "in")
				return false;

            if (_fleet.getString("status") == "in" && _fleet.getInt("operation_time") + _fleet.getInt("operation_r_time") < ServerTime.get())
				return false;

			if (!_isMine)
			{
				string boosts = _fleet.getString("boosts");
				// The player can boost a fleet only once, so the fleet is refused when the
				// player's id is already in its boosts list.
				if (boosts == string.Empty || boosts == "0") return true;
				char[] sep = new char[1] {','};
				string[] ids = boosts.Split(sep);
				foreach (string id in ids)
				{
					if (id == Game.ME.id)
						return false;
				}
			}
			return true;
		}


		private void setCargo(string c)
		{
			if (!_cargo.GetActive())
				_cargo.SetActive(true);
			// The cargo tray is refilled only when the cargo string changes, and the refill waits
			// one frame. _currentCargo is updated inside that deferred action.
			if (_currentCargo != c)
			{
				System.Action a = delegate
				{
					_currentCargo = c;
					_trayCargo.fill(c);
					_tray.declareCollidable(_trayCargo.visual);
				};
				Game.SINGLETON.WaitOneFrame(a);
			}
		}


		private string subStatus(string code)
		{
			if (code == "missed")
				return Stringuistics.get("ModalAllianceOperations", "target_destroyed_before_arrival");
			else if (code == "attacked")
				return Stringuistics.get("ModalAllianceOperations", "target_attacked");
			else
				return Stringuistics.get("ModalAllianceOperations", "target_destroyed");
		}


		public void tapButton()
		{
			tapButtonWithCallback(null);
		}


		public void tapButtonWithCallback(System.Action boostCallback)
		{
			// Own fleets that have arrived are collected; own fleets that are out or still
			// returning are rushed. Allied fleets are boosted, and boostCallback runs after the
			// reply so that BoostAll can continue.
			if (_isMine)
			{
				string status = _fleet.getString("status");
				bool arrived = false;
				if (status == "in")
					arrived = ServerTime.get() > _fleet.getInt("operation_time") + _fleet.getInt("operation_r_time");
				if (arrived)
				{
					// The chicklet is dimmed while the request is in flight, and postButton or
					// doneBoost restores full alpha.
					_visual.GetComponent<UIWidget>().alpha = .25f;
					Game.CONTROLLER.server.OperationsCollect(_fleet.getInt("id"), postButton);
				}
				else
				{
					Game.CONTROLLER.server.OperationsRush(_fleet.getInt("id"), (ServerRequest s) => { doneRush(s); });
				}
			}
			else
			{
				_visual.GetComponent<UIWidget>().alpha = .25f;
				Game.CONTROLLER.server.OperationsBoost(_fleet.rowSet.paradigmObject.id, _fleet.getInt("id"), (ServerRequest s) => { doneBoost(s); if (boostCallback != null) boostCallback();});
			}
		}


		private void doneRush(ServerRequest s)
		{
			fill();
			((ModalAllianceOperations)_tray.modal).updateCounterFleets();
			((ModalAllianceOperations)_tray.modal).updateCounterOperations();
		}


		private void doneBoost(ServerRequest s)
		{
			int code = Convert.ToInt32(s.parsed["code"]);
			// Only a successful boost lowers the shared pending-boost count.
			if (code == 1)
				OpertionBoostsCounter.SINGLETON.decrement();

			new ItemsReceivedSyncronous(s);
			fill();
			((ModalAllianceOperations)_tray.modal).updateCounterFleets();
			_visual.GetComponent<UIWidget>().alpha = 1;
			// The grid is repositioned after the redraw because fill may have hidden or shown the
			// button.
			_tray.visual.GetComponentInChildren<UIGrid>().Reposition();
		}


		private void postButton(ServerRequest s)
		{
			// Resets the background, which the destroyed outcome had switched to the green frame.
			_background.GetComponentInChildren<UISprite>().spriteName = "barBg";
			// When the collect reply contains drops, the received items are shown, with a
			// ladder-point entry added if the reply includes ladder_points.
			if (s.parsed.ContainsKey("drops"))
			{
				ItemsReceivedSyncronous r = new ItemsReceivedSyncronous(s);
				if (s.parsed.ContainsKey("ladder_points"))
				{
					Dictionary<string, object> points = s.parsed["ladder_points"] as Dictionary<string, object>;
					Dictionary<string, object> row = new Dictionary<string, object>();
					row.Add("amount", points["amount"]);
					row.Add("typeId", 1);
					row.Add("subtype", 1);
					row.Add("icon", new List<object>() {"atlas2", "ladderPoint"});
					r.addItem(row);
				}
			}
			((ModalAllianceOperations)_tray.modal).updateCounterOperations();
			((ModalAllianceOperations)_tray.modal).updateCounterFleets();
			fill();
			_visual.GetComponent<UIWidget>().alpha = 1;
			_tray.visual.GetComponentInChildren<UIGrid>().Reposition();
		}


		private void tick()
		{
			fill();
		}


		private void timerOn()
		{
			// At most one timer per chicklet; each tick redraws the whole chicklet so the
			// countdowns update.
			if (_timer == null)
				_timer = new TickingTimer(1, 0, null, tick);
		}


		private void timerOff()
		{
			if (_timer != null)
			{
				_timer.dispose();
				_timer = null;
			}
		}


		private bool expired()
		{
			// Expired means the fleet is in and more than 86400 seconds have passed since it
			// returned.
			return _fleet.getString("status") == "in" && _fleet.getInt("operation_time") + _fleet.getInt("operation_r_time") < ServerTime.get() - 86400;
		}


		private int expiresIn()
		{
			// Seconds until expiry: the return time plus 86400 minus now. For example, a fleet
			// that returned 3600 seconds ago has 82800 left.
			int expired = _fleet.getInt("operation_time") + _fleet.getInt("operation_r_time") + 86400;
			return expired - ServerTime.get();
		}
		
		public override void dispose()
		{
			// Stops the timer before the base dispose so that tick does not redraw a disposed
			// chicklet.
			timerOff();
			base.dispose();
		}
	}



	/// <summary>
	/// One chicklet per alliance member showing that member's activation state.
	/// </summary>
	private class TrayActivation : Tray
	{
		public TrayActivation(GameObject tray, ModalAllianceOperations modal) : base(tray, modal)
		{
		}
		
		
		public override void fill()
		{
			base.fill();
			clear();
			foreach(ParadigmRow join in Game.ME.alliance["members"])
			{
				addChicklet(new ChickletActivation(join, this));
			}
			afterFill();
		}
	}
	
	
	
	private class ChickletActivation : Chicklet
	{
		public ChickletActivation(ParadigmRow join, Tray tray) : base("chickletAllianceOperationActivation", tray)
		{
			User user = Game.MODEL.get(join.getString("userid"), "user") as User;
			setText("textChickletName", Convert.ToString(user.val("name")));
			// The activated value is an expiry timestamp; a value before the server time means the
			// member is not active, otherwise the time left is shown.
			int exp = join.getInt("activated");
			if (exp < ServerTime.get())
			{
				setText("textChickletStatus", Stringuistics.get("ModalAllianceOperations", "not_active_chiclet"));
			}
			else
			{
				setText("textChickletStatus", Stringuistics.get("ModalAllianceOperations", "active_chicklet", Helpers.TimeToHuman(exp - ServerTime.get(), compactTime:true)));
			}
		}
	}



	/// <summary>
	/// One chicklet per operation type from the operations table, followed by a single forge entry.
	/// </summary>
	private class TrayTierActivation : Tray
	{
		public TrayTierActivation(GameObject tray, ModalAllianceOperations modal) : base(tray, modal)
		{
		}
		
		
		public override void fill()
		{
			clear();
			base.fill();
			TypeTable operationTypes = TypeSelect.select("operations");
			foreach (TypeRow<string, object> operationType in operationTypes)
			{
				addChicklet(new ChickletTierActivation(operationType, this));
			}

			// Added after the loop so the forge entry is built last.
			addChicklet(new ChickletTierForge(this));

			afterFill();
		}
	}



	private class ChickletTierForge : Chicklet
	{
		public ChickletTierForge(Tray tray) : base("chickletAllianceOperationTierForge", tray)
		{
			setButton(tapEnter, null, "button");
		}

		private void tapEnter()
		{
			Game.CONTROLLER.modalLauncher.apForge();
		}
	}

	private class ChickletTierActivation : Chicklet
	{
		private TypeRow<string, object> _operationType;
		private GameObject _status;
		private GameObject _progress;
		private UIProgressBar _progressBar;
		private UILabel _progressText;
		
		public ChickletTierActivation(TypeRow<string, object> operationType, Tray tray) : base("chickletAllianceOperationTierActivation", tray)
		{
			_operationType = operationType;
			_status = first("textChickletStatus");
			_progress = first("progress");
			_progressBar = first("progress").GetComponentInChildren<UIProgressBar>();
			_progressText = first("progress").GetComponentInChildren<UILabel>();
			setButton(tapContribute, null, "addButton");
			fill();
		}


		private void fill()
		{
			TypeRow<string, object> rarity = TypeSelect.select("rarities", _operationType.getInt("rarity"));
			int timeLeft = Game.ME.alliance.tierActivationTimeLeft(_operationType.getInt("id"));
			// Rarity 1 is always active and shows the forever text. Other tiers are active only
			// while the alliance has activation time left for that type.
			bool active = rarity.getInt("id") == 1 || timeLeft > 0;
			setImage("background", rarity.getString("thin", false), null, false);
			setText("textChickletName", Stringuistics.get("ModalAllianceOperations", "name_plus_operations", rarity.getString("name", true)));
			setText("textChickletState", active ? Stringuistics.get("ModalAllianceOperations", "active_chicklet_tier") : Stringuistics.get("ModalAllianceOperations", "not_active_chicklet_tier"));

			if (active)
			{
				NGUITools.SetActive(_progress, false);
				NGUITools.SetActive(_status, true);
				// Both bring-forward calls wait one frame so they run after the activation toggles
				// above take effect.
				Game.SINGLETON.WaitOneFrame(delegate{NGUITools.BringForward(first("progressBarForeground"));});
				Game.SINGLETON.WaitOneFrame(delegate{NGUITools.BringForward(_status);});
				string text = Stringuistics.get("ModalAllianceOperations", "time_left_chicklet_tier", Helpers.TimeToHuman(timeLeft, compactTime:true));
				if (rarity.getInt("id") == 1)
					text = Stringuistics.get("ModalAllianceOperations", "time_left_forever");
				_status.GetComponent<UILabel>().text = text;
			}
			else
			{
				NGUITools.SetActive(_progress, true);
				NGUITools.SetActive(_status, false);
				NGUITools.BringForward(_progress);
				int have = Game.ME.alliance.tierContributions(_operationType.getInt("id"));
				int need = _operationType.getInt("activation_req");
				// Progress is capped at 1, so contributions above the requirement still show a
				// full bar; the label shows the raw have/need.
				float prog = Math.Min(1, (float)have / (float)need);
				_progressBar.value = prog;
				_progressText.text = have + "/" + need;
			}
		}


		private void tapContribute()
		{
			int have = Game.ME.alliance.tierContributions(_operationType.getInt("id"));
			int need = _operationType.getInt("activation_req");
			int left = need - have;
			// The suggested amount is 20 percent of the requirement, at least 100, and never more
			// than what is still missing. For example, need 1000 and have 850 give max(200, 100) =
			// 200, then min(200, 150) = 150.
			int recommended = (int)Math.Max((float)need * 0.2, 100);
			recommended = Math.Min(recommended, left);

			Game.CONTROLLER.modalLauncher.contributeAPGeneral(_operationType.getInt("id"), recommended, ModalContributeAPGeneral.TargetType.OperationContribute, left, false, callbackContribute);
		}


		private void callbackContribute(ServerRequest s)
		{
			// Redraws after the contribution so the bar or active state reflects the new total.
			fill();
		}
	}



	/// <summary>
	/// Boosts every ready allied fleet in sequence, one server reply at a time. The modal stays
	/// locked until no unhandled ready fleet remains.
	/// </summary>
	private class BoostAll
	{
		private TrayFleets _fleets;
		private ModalAllianceOperations _modal;
		/// <summary>
		/// Chicklets already tried. Each one is boosted at most once, even if it still reports
		/// boostReady after its reply.
		/// </summary>
		private List<Chicklet> _handled = new List<Chicklet>();

		public BoostAll(ModalAllianceOperations modal, TrayFleets fleets)
		{
			_modal = modal;
			_fleets = fleets;
			_modal.setLock(true);
			doNext();
		}

		private void doNext()
		{
			bool found = false;
			// Takes the first unhandled ready fleet in tray order, scrolls to it and boosts it.
			// afterBoost then calls this method again for the next one.
			for (int i = 0; i < _fleets.count; i++)
			{
				Chicklet c = _fleets.getChicklet(i);
				if (c is ChickletFleet && (c as ChickletFleet).boostReady && _handled.Contains(c) == false)
				{
					_handled.Add(c);
					_fleets.scrollTo(c);
					found = true;
					(c as ChickletFleet).tapButtonWithCallback(afterBoost);

					break;
				}
			}
			if (found == false)
			{
				// Once nothing is left, the tray flag is cleared, the modal is unlocked and the
				// button's visibility is recomputed, which hides it.
				_modal._trayFleets.hasBoostable = false;
				_modal.setLock(false);
				_modal.updateBoostAllVisibility();
			}
		}

		private void afterBoost()
		{
			doNext();
		}
	}
}
