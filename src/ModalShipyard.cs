/// <summary>
/// Runs a two-tab shipyard window. One tab tracks the current user's timed capital-ship build and
/// lets the user boost alliance members' builds. The other tab combines two ships into a timed
/// prestige upgrade. The constructor builds the visuals, caches the running prestige in the static
/// prestigingShip, and calls fill. On its first run, fill looks up both pages and wires them, then
/// refills the active page and the tab counters. Each build row reads "cs_start" and "cs_boosts"
/// from its user and gets its remaining time from the static capTimeLeft. Server replies come back
/// through callbacks that refill the view. Once-a-second timers keep the user's own row and the
/// prestige bar current until close disposes them.
/// </summary>
public class ModalShipyard : Modal {
	
	/// <summary>
	/// Lists the current user's own row first, then one row for each alliance member whose build is
	/// running and not yet finished.
	/// </summary>
	private class TraySources : Tray {
		public TraySources(UnityEngine.GameObject tray, Modal m) : base(tray, m) {}
		
		public override void fill() {
			base.fill();
			clear();
			
			addChicklet(new ChickletSources(Game.ME, this));
			// Skips the current user, who was added above. Also skips members with "cs_start" 0
			// (no build started) and members whose time left is 0. boostsAvailable uses the same
			// three conditions.
			foreach(ParadigmRow u in Game.ME.alliance["members"]) {
				User member = Game.MODEL.get(u.getString("userid"), "user") as User;
				if (member == Game.ME)
					continue;
				if (System.Convert.ToInt32(member.val("cs_start")) == 0) 
					continue;
				if(capTimeLeft(member) == 0) 
					continue;
				
				addChicklet(new ChickletSources(member, this));
			}
			
			afterFill();
		}
	}

	/// <summary>
	/// One build row for a user. The current user's row shows the "new" panel with the begin cost
	/// when no build exists, and otherwise shows progress with rush or claim. A member's row shows
	/// progress with boost.
	/// </summary>
	private class ChickletSources : Chicklet {
		/// <summary>
		/// These codes wrap the substituted text in NGUI label colour markup: green on, then back
		/// to the previous colour.
		/// </summary>
		private string _colorCode = "[00ff00]";
		private string _othCode = "[-]";
		private User _u;
		
		private UnityEngine.GameObject _sInProgress;
		private UnityEngine.GameObject _sNew;
		
		/// <summary>
		/// Read only in fill, so tick sees a change of "cs_start" only after the next fill.
		/// </summary>
		private int _csStart;
		
		TrayCost _trayCost;
		private UnityEngine.GameObject _buttonRush;
		private UnityEngine.GameObject _buttonBoost;
		private UnityEngine.GameObject _buttonClaim;
		
		private TickingTimer _timer;
		
		public ChickletSources(User u, Tray t) : base("chickletShipyard", t) {
			_sNew = first("new");
			_sInProgress = first("inProgress");
			_u = u;
			
			_trayCost = new TrayCost(first("costTray"), _tray.modal);
			
			_buttonRush = first("buttonRush");
			_buttonBoost = first("buttonBoost");
			_buttonClaim = first("buttonClaim");
			
			setButton(tapRush, null, "buttonRush");
			setButton(tapBoost, null, "buttonBoost");
			setButton(tapClaim, null, "buttonClaim");
			
			setButton(tapBegin, null, "buttonBegin");
			
			// Only the current user's row ticks every second. Members' rows change only when the
			// tray is filled again.
			if(_u == Game.ME)
				_timer = new TickingTimer(1, 0, null, tick);
			
			fill();
		}
		
		public override void dispose() {
			base.dispose();
			if(_timer != null) {
				_timer.dispose();
				_timer = null;
			}
		}
		
		private void fill() {
			// "cs_start" is a start time in server-time units, since capTimeLeft adds the build
			// duration to it and subtracts ServerTime.get(). A value of 0 means no build.
			_csStart = System.Convert.ToInt32(_u.val("cs_start"));
			if (_u == Game.ME) 
				fillMe();
			else
				fillThem();
		}
		
		private void fillMe() {
			setText("title", Stringuistics.get("ModalShipyard","production_line",new string[]{_colorCode,_othCode}));
			// With no build running, show the platinum cost of starting one and skip all progress
			// updates.
			if (_csStart == 0) {
				_sInProgress.SetActive(false);
				_sNew.SetActive(true);
				
				_trayCost.fill();
				return;
			}

			_sInProgress.SetActive(true);
			_sNew.SetActive(false);
			
			// The three updates share the timeLeft property, which re-reads server time on each
			// access.
			updateTimeLeft();
			updateProgressBar();
			updateActionButton();
			
		}
		
		private void tick() {
			// Stops per-second updates once a refill sets _csStart back to 0 after a claim.
			if(_csStart == 0) {
				return;
			}
			
			updateTimeLeft();
			updateProgressBar();
			updateActionButton();
		}
		
		private void fillThem() {
			_sInProgress.SetActive(true);
			_sNew.SetActive(false);
			
			string colorCode = "[00ff00]";
			string othCode = "[-]";
			
			setText("title", Stringuistics.get("ModalShipyard","production_line_not_you",new string[]{colorCode,_u.name,othCode}));

			updateTimeLeft();
			updateProgressBar();
			updateActionButton();
		}
		
		/// <summary>
		/// The confirmation text shows the full build duration formatted with two units. The dialog
		/// shows the platinum begin cost beside the buttons, and "no" does nothing.
		/// </summary>
		private void tapBegin() {
			string message = Stringuistics.get("ModalShipyard","to_begin_construction_of_other_cs",
			                                   new string[]{Helpers.TimeToHuman(TypeSelect.select("level_functions",(int)LevelFunction.CAP_SHIP_BUILD).getInt("level_func"),2)});
				
			System.Collections.Generic.List<ModalGeneralButton> buttons = new System.Collections.Generic.List<ModalGeneralButton>();

			buttons.Add(new ModalGeneralButton(Stringuistics.get("ModalShipyard","no"), () => {;}, "grey"));
			buttons.Add(new ModalGeneralButton(Stringuistics.get("ModalShipyard","yes"), begin, "orange"));
			
			CurrencyAmount amount = new CurrencyAmount((int)Currency.PLATINUM,TypeSelect.select("level_functions",(int)LevelFunction.CAP_SHIP_BUILD_BEGIN_COST).getInt("level_func"));
			
			Game.CONTROLLER.modalLauncher.general(message, buttons, amount);
		}
		
		private void begin() {
			// The cost is read again at confirmation time rather than taken from the dialog.
			int cost = TypeSelect.select("level_functions",(int)LevelFunction.CAP_SHIP_BUILD_BEGIN_COST).getInt("level_func");
			if(Game.ME.currency((int)Currency.PLATINUM) < cost) {
				// ResolveCurrency gets the cost minus the balance, the shortfall. On success it re-runs
				// tapBegin, so the confirmation is shown again with a fresh price.
				new ResolveCurrency((int)Currency.PLATINUM, cost - Game.ME.currency((int)Currency.PLATINUM), tapBegin, ()=> {
					;
				}, ResolveCurrency.PromptMode.Prompt);
			} else {
				Game.CONTROLLER.server.CapitalShipBuildStart(afterBegin);
			}
		}
		
		/// <summary>
		/// Refills this row so it switches to the in-progress panel, then refreshes the tab badge.
		/// </summary>
		private void afterBegin(ServerRequest s) {
			fill();
			
			(_tray.modal as ModalShipyard).updateCounters();
		}
		
		private void tapRush() {
			// The price comes from Functions.skipCost on the seconds left at tap time. confirmRush
			// recomputes it, so the charge follows the later remaining time.
			int cost = Functions.skipCost(timeLeft);
			
			System.Collections.Generic.List<ModalGeneralButton> buttons = new System.Collections.Generic.List<ModalGeneralButton>();
			buttons.Add(new ModalGeneralButton(Stringuistics.get("ModalShipyard","cancel"), () => {;}, "grey"));
			buttons.Add(new ModalGeneralButton(Stringuistics.get("ModalShipyard","okay"), confirmRush, "orange"));
			Game.CONTROLLER.modalLauncher.general(Stringuistics.get("ModalShipyard","complete_cs_construction_immediately"), buttons, new CurrencyAmount((int)Currency.TIBANNA,cost));
		}
		
		private void confirmRush() {
			int cost = Functions.skipCost(timeLeft);
			
			if(Game.ME.currency((int)Currency.TIBANNA) < cost) {
				// Passes only the shortfall: a cost of 50 against a balance of 30 asks for 20. On
				// success this method runs again and recomputes the cost.
				new ResolveCurrency((int)Currency.TIBANNA, cost - Game.ME.currency((int)Currency.TIBANNA), confirmRush, ()=> {;}, ResolveCurrency.PromptMode.Prompt);
			} else {
				Game.CONTROLLER.server.CapitalShipBuildSkip(csComplete);
			}
		}
		
		/// <summary>
		/// Shared by rush and claim. It shows the first capital ship after sorting by id, then
		/// refills the row and the counters.
		/// </summary>
		private void csComplete(ServerRequest s) {
			Game.CONTROLLER.modalLauncher.oohLala(Game.ME["capital_ships"].sort("id",true)[0], ModalOohLala.ShowType.Standard);
			updateActionButton();
			fill();
			(_tray.modal as ModalShipyard).updateCounters();
		}
		
		private void tapClaim() {
			// The claim button is shown only when the current user's time left is 0.
			Game.CONTROLLER.server.CapitalShipBuildFinish(csComplete);
		}
		
		private void tapBoost() {
			// The boosted user is passed along, because boosts are only offered on other members'
			// rows.
			Game.CONTROLLER.server.CapitalShipBuildBoost(_u, afterBoost);
		}
		
		private void afterBoost(ServerRequest s) {
			// The server response goes to ItemsReceivedSyncronous before the row and counters
			// refresh.
			new ItemsReceivedSyncronous (s);
			fill();
			(_tray.modal as ModalShipyard).updateCounters();
		}
		
		private void updateTimeLeft() {
			if (timeLeft == 0) {
				setText("timeLeft",Stringuistics.get("ModalShipyard","ready"));
			} else {
				// The current user's row shows up to four time units and members' rows show two.
				// The second value is the number of boosts already applied.
				setText ("timeLeft", Stringuistics.get("ModalShipyard","time_left",new string[]{Helpers.TimeToHuman(timeLeft,_u == Game.ME ? 4 : 2),System.Convert.ToString(boosts)}));
			}
			
		}
		
		private void updateProgressBar() {
			// amt is the fraction elapsed. With a 3600 s build and 900 s left, amt is 0.75 and the
			// label reads "75%". Boosts lower timeLeft, so they raise amt.
			float amt = 1f - ((float)timeLeft / (float)capTimeNeeded);
			
			setText ("progress", UnityEngine.Mathf.RoundToInt(amt*100) + "%");
			first("progressBar").GetComponentInChildren<UIProgressBar>().value = amt;
			
			// With 14 flavor strings the index is floor(13 × amt). At 0.75 that gives floor(9.75)
			// = 9, and at 1.0 it gives the last string.
			int t = UnityEngine.Mathf.FloorToInt((FlavorText.Count-1)*amt);
			
			setText("textProgress", FlavorText[t]);
		}
		
		private void updateActionButton() {
			// At most one button per row is wanted: boost on a member's row the current user has
			// not boosted yet, rush on the user's own row while time remains, and claim on it at
			// zero.
			bool boost = _u != Game.ME && !iBoosted;
			bool rush = _u == Game.ME && timeLeft > 0;
			bool claim = _u == Game.ME && timeLeft == 0;
			
			// Compares current visibility with the wanted state. A button is changed and brought
			// forward a frame later only when the two differ, so the per-second tick does nothing
			// while the state holds.
			if (_buttonBoost.GetComponent<UIPanel>().alpha == 1 != boost) {
				_buttonBoost.GetComponent<UIPanel>().alpha = boost ? 1 : 0;
				Game.SINGLETON.WaitOneFrame(()=> {NGUITools.BringForward(_buttonBoost);});
			}
			
			if (_buttonClaim.GetComponent<UIPanel>().alpha == 1 != claim) {
				_buttonClaim.GetComponent<UIPanel>().alpha = claim ? 1 : 0;
				Game.SINGLETON.WaitOneFrame(()=> {NGUITools.BringForward(_buttonClaim);});
			}
			
			if (_buttonRush.GetComponent<UIPanel>().alpha == 1 != rush) {
				_buttonRush.GetComponent<UIPanel>().alpha = rush ? 1 : 0;
				Game.SINGLETON.WaitOneFrame(()=> {NGUITools.BringForward(_buttonRush);});
			}
		}
		
		private bool iBoosted {
			get {
				
				// "cs_boosts" holds the ids of boosting users separated by commas. An empty string
				// or "0" means nobody has boosted.
				string boosts = System.Convert.ToString(_u.val("cs_boosts"));
				if (boosts == string.Empty || boosts == "0")
					return false;
				
				string[] arr = boosts.Split(',');
				foreach(string userid in arr) {	
					if(userid == Game.ME.id)
						return true;
				}
				
				return false;
			}
		}
		
		private int timeLeft {
			get {
				return capTimeLeft(_u);
			}
		}
		
		private int boosts {
			get {
				return ModalShipyard.boosts(_u);
			}
		}
	}
	
	/// <summary>
	/// Holds a single chicklet that shows the platinum cost of beginning a build.
	/// </summary>
	private class TrayCost : Tray {
		public TrayCost(UnityEngine.GameObject tray, Modal m) : base(tray, m) {}
		
		public override void fill() {
			base.fill();
			clear();
			
			addChicklet(new ChickletCost((int)Currency.PLATINUM,TypeSelect.select("level_functions",(int)LevelFunction.CAP_SHIP_BUILD_BEGIN_COST).getInt("level_func"), this));
			
			afterFill();
		}
	}
	
	private class ChickletCost : Chicklet {
		public ChickletCost(int currency, int amount, Tray t) : base("chickletShipyardCost", t) {
			// The icon sprite comes from the currencies table, and the amount reads as "x" plus
			// the number.
			setImage("icon",TypeSelect.select("currencies",currency).getString("icon"),null,false);
			setText("textChickletIconValue","x"+System.Convert.ToString(amount));
			
		}
		
		private void fill() {
			;
		}
	}
	
	/// <summary>
	/// end = start + build duration − reducer × boosts. With start 1000, duration 3600, reducer 300
	/// and 2 boosts, end is 4000. At server time 3500 the result is 500, and it is clamped to 0
	/// once server time reaches end.
	/// </summary>
	public static int capTimeLeft(User u) {
		int end = System.Convert.ToInt32(u.val("cs_start")) + TypeSelect.select("level_functions",(int)LevelFunction.CAP_SHIP_BUILD).getInt("level_func");
		int reducer = TypeSelect.select("level_functions",(int)LevelFunction.CAP_SHIP_BUILD_BOOST_TIME_REDUCE).getInt("level_func");
		end -= (reducer) * boosts(u);
		return System.Math.Max(0,(end - ServerTime.get()));
	}
	
	public static int capTimeNeeded {
		get {
			return TypeSelect.select("level_functions",(int)LevelFunction.CAP_SHIP_BUILD).getInt("level_func");
		}
	}
	/// <summary>
	/// If no prestige is cached, looks again first. It returns 0 when no ship is prestiging,
	/// otherwise the seconds until "prestige_time", clamped at 0.
	/// </summary>
	public static int presTimeLeft() {
		if(prestigingShip == null) {
			prestigeShipUpdate();
			if(prestigingShip == null) {
				return 0;
			}
		}
		
		return System.Math.Max(0,(prestigingShip.getInt("prestige_time") - ServerTime.get()));
	}
	
	public static int presTimeNeeded {
		get {
			return TypeSelect.select("level_functions",(int)LevelFunction.DALTELIX_PRESTIGE).getInt("level_func");
		}
	}

	
	/// <summary>
	/// Ordered from the start of construction to its end. updateProgressBar scales its index across
	/// all entries, so adding or removing entries changes the pacing, not the code.
	/// </summary>
	private static System.Collections.Generic.List<string> FlavorText = new System.Collections.Generic.List<string>{
		Stringuistics.get("ModalShipyard","delivering_materials"),
		Stringuistics.get("ModalShipyard","prefabricating_small"),
		Stringuistics.get("ModalShipyard","prefabricating_large"),
		Stringuistics.get("ModalShipyard","constructing_cs_frame"),
		Stringuistics.get("ModalShipyard","assembling_hull"),
		Stringuistics.get("ModalShipyard","welding_armor_plating"),
		Stringuistics.get("ModalShipyard","module_installation"),
		Stringuistics.get("ModalShipyard","testing_weapon_systems"),
		Stringuistics.get("ModalShipyard","testing_sensor_systems"),
		Stringuistics.get("ModalShipyard","testing_life_support"),
		Stringuistics.get("ModalShipyard","testing_engine"),
		Stringuistics.get("ModalShipyard","testing_navigation"),
		Stringuistics.get("ModalShipyard","space_trials"),
		Stringuistics.get("ModalShipyard","cs_construction_complete")
		};

	/// <summary>
	/// Shared by every instance. prestigeShipUpdate and combineCallback set it, and collectCallback
	/// clears it.
	/// </summary>
	public static ParadigmRow prestigingShip;
	
	/// <summary>
	/// The two chosen combine inputs. _leftShip limits what the right picker offers, and choosing a
	/// new left ship clears the right.
	/// </summary>
	private ParadigmRow _rightShip;
	private ParadigmRow _leftShip;
	private Tab _currentTab;
	
	private enum Tab {Capital, Prestige};
	private UnityEngine.GameObject _counterCapital;
	
	private UnityEngine.GameObject _counterPrestige;
	
	private UnityEngine.GameObject _tabCapital;
	private UnityEngine.GameObject _tabPrestige;
	
	private UnityEngine.GameObject _contCapital;
	private UnityEngine.GameObject _contPrestige;
	
	private UILabel _number;
	private UILabel _textEmpty;
	private UILabel _textModalTitle;
	private UILabel _textModalDescription;
	private TraySources _traySources;

	private UnityEngine.GameObject _shipOne;
	private UnityEngine.GameObject _shipTwo;
	private UnityEngine.GameObject _plusOne;
	private UnityEngine.GameObject _plusTwo;
	private UnityEngine.GameObject _upgradeIcon;
	private UnityEngine.GameObject _upgradeToken;
	private UnityEngine.GameObject _upgradeOutput;
	private UnityEngine.GameObject _combineButton;
	private UnityEngine.GameObject _rushButton;
	private UnityEngine.GameObject _progressbar;
	private UILabel _upgradeCost;
	private UILabel _upgradeLevel;
	private UILabel _upgradeStats;
	private UILabel _totalTokens;
	private UILabel _description;
	private UILabel _progressPercent;
	private UILabel _progressTime;
	private UILabel _textAwaiting;
	
	private TickingTimer _presTimer;
	
	private string _colorCode = "[00ff00]";
	private string _othCode = "[-]";
	
	/// <summary>
	/// fill, fillCapital and fillPrestige look up scene objects only while this is true. fill
	/// clears it at its end, after both pages have run once.
	/// </summary>
	private bool _firstFill = true;
	
	public ModalShipyard() : base () {
		createVisual();
		
		prestigeShipUpdate();
		
		fill();
	}

	private static void prestigeShipUpdate() {
		// Takes the first ship with a positive "prestige_time" after sorting on that field, or
		// null when there is none.
		System.Collections.Generic.List<ParadigmRow> prestigingShips = Game.ME["ships"].where("prestige_time",0,">").sort("prestige_time", false);
		
		if(prestigingShips.Count == 0)
			prestigingShip = null;
		else
			prestigingShip = prestigingShips[0];
	}
	
	/// <summary>
	/// Counts the ids separated by commas: "a,b,c" gives 3. An empty string or "0" gives 0.
	/// </summary>
	public static int boosts(User u) {
		string boosters = System.Convert.ToString(u.val("cs_boosts"));
		if (boosters == string.Empty || boosters == "0")
			return 0;
		
		return boosters.Split(',').Length;
	}
	
	/// <summary>
	/// True only when a build has started and its time has run out.
	/// </summary>
	public static bool isCapShipComplete {
		get {
			// This and isCapShipReadyToStart need opposite "cs_start" states, so at most one of
			// them adds to the badge.
			return (System.Convert.ToInt32(Game.ME.val("cs_start")) > 0 && capTimeLeft(Game.ME) <= 0);
		}
	}
	
	/// <summary>
	/// True when no build exists and the platinum balance covers the begin cost.
	/// </summary>
	public static bool isCapShipReadyToStart {
		get {
			int cost = TypeSelect.select("level_functions",(int)LevelFunction.CAP_SHIP_BUILD_BEGIN_COST).getInt("level_func");
			return (System.Convert.ToInt32(Game.ME.val("cs_start")) == 0 && Game.ME.currency((int)Currency.PLATINUM) >= cost);
		}
	}
	
	public static int boostsAvailable {
		get {
			int boosters = 0;
			// An "alliance" value of "0" means no alliance, so there is nothing to boost.
			if (Game.ME.val("alliance").ToString() == "0") {
				return boosters;
			}
			foreach(ParadigmRow u in Game.ME.alliance["members"]) {
				
				User member = Game.MODEL.get(u.getString("userid"), "user") as User;
				
				if (member == Game.ME)
					continue;
				if (System.Convert.ToInt32(member.val("cs_start")) == 0) 
					continue;
				if(capTimeLeft(member) == 0) 
					continue;
				
				// Counts each member with a running build that the current user has not boosted.
				// With three such members, one of them already boosted by the user, the result is
				// 2.
				string cs_boosts = System.Convert.ToString(member.val("cs_boosts"));
				
				if (cs_boosts == string.Empty || cs_boosts == "0") {
					boosters++;
					continue;
				}
				bool theiBoosted = false;
				
				string[] arr = cs_boosts.Split(',');
				foreach(string userid in arr) {	
					if(userid == Game.ME.id)
						theiBoosted = true;
				}
				
				if(theiBoosted)
					continue;
				
				boosters += 1;
			}
			
			return boosters;
		}
	}
	
	/// <summary>
	/// Badge total for the capital tab. A finished build (1) plus 2 boostable members gives 3.
	/// </summary>
	public static int capitalActionsAvailable {
		get {
			return (isCapShipComplete?1:0) + (isCapShipReadyToStart?1:0) + boostsAvailable;
		}
	}
	
	public static int prestigeActionsAvailable {
		get {
			return (Game.ME.prestigeFinished?1:0);
		}
	}
	
	/// <summary>
	/// Disposes the prestige timer and the row tray before the base close.
	/// </summary>
	public override void close() {
		if(_presTimer != null) _presTimer.dispose();
		_traySources.dispose();
		base.close();
	}
	
	private void fill() {
		
		if(_firstFill) {
			_counterCapital = 	first("counter",first("tabCapitalShip"));
			_counterPrestige = 	first("counter",first("tabPrestige"));
			
			_tabCapital = first("tabCapitalShip");
			_tabPrestige = first("tabPrestige");
		
			_contCapital = first("pageCapitalShip");
			_contPrestige = first("pagePrestige");
			
			setButton(tapTabCapital, null, "tabCapitalShip");
			setButton(tapTabPrestige, null, "tabPrestige");
			
			// Sets _currentTab to Capital before the branch below. fillPrestige is called here so
			// the prestige page is also wired on the first pass, even though its tab is hidden.
			tapTabCapital();
			
			fillPrestige();
		}
		
		// On later calls only the visible page is refilled.
		if(_currentTab == Tab.Capital) {
			fillCapital();
		} else if (_currentTab == Tab.Prestige) {
			fillPrestige();
		}
		
		updateCounters();
		
		_firstFill = false;
	}

	private void fillCapital() {
		
		if(_firstFill) {
			_number = 					first("number").GetComponent<UILabel>();
			_textEmpty = 				first("textEmpty").GetComponent<UILabel>();
			
			_textModalTitle = 			first("textModalTitle").GetComponent<UILabel>();
			_textModalDescription = 	first("textModalDescription").GetComponent<UILabel>();
			
			// The tray is created once. Every later call only refills it.
			_traySources = 				new TraySources(first("traySources"), this);
			
			_textEmpty.text = string.Empty;
		}
		
			
		_traySources.fill();
	}
	
	private void fillPrestige() {
		
		if(_firstFill) {
			
			//left side
			_shipOne = first("icon", first("inputOneButton", _contPrestige)); //fill with ship where applicable
			_shipTwo = first("icon", first("inputTwoButton", _contPrestige)); //fill with ship where applicable
			_plusOne = first("addIcon", first("inputOneButton", _contPrestige));
			_plusTwo = first("addIcon", first("inputTwoButton", _contPrestige));
			
			_progressbar = first("progressBar", _contPrestige);
			_combineButton = first("combineButton", _contPrestige);
			_rushButton = first("rushButton", _contPrestige);
			
			//right side
			_upgradeToken = first("upgradeContainer",first("token", _contPrestige));
			_upgradeCost = _upgradeToken.GetComponent<UILabel>();
			_upgradeIcon = first("craft",first("token", _contPrestige));

			_upgradeLevel = first("textPrestigeLevel",first("outputOneButton")).GetComponent<UILabel>();
			_upgradeStats = first("textBonusStats",first("outputOneButton")).GetComponent<UILabel>();
			_upgradeOutput = first("icon",first("outputOneButton"));
			
			_totalTokens = first("textTotalTokens",_contPrestige).GetComponent<UILabel>();
			
			_description = first("textDescription",_contPrestige).GetComponent<UILabel>();
			_textAwaiting = first("textAwaiting",_contPrestige).GetComponent<UILabel>();
			
			setButton(()=> {addShip(true);}, _contPrestige, "inputOneButton");
			setButton(()=> {addShip(false);}, _contPrestige, "inputTwoButton");
			setButton(clickCombine, first("combineButton",_contPrestige), "button");	
			setButton(clickPrestigeRush, first("rushButton",_contPrestige), "button");	
			
			_progressPercent = first("progress",_progressbar).GetComponentInChildren<UILabel>();
			_progressTime = first("textUpgrading",_progressbar).GetComponentInChildren<UILabel>();
			
			// When a prestige is already running, both input slots show that ship.
			if (prestigingShip != null) {
				_leftShip = prestigingShip;
				_rightShip = prestigingShip;
			}
			
			// The timer is created only once. Calling presTick right away fills the labels without
			// waiting for the first tick.
			_presTimer = new TickingTimer(1, 0, null, presTick);
			presTick();
			
		}
		
		
		// With no left ship, only the left "add" slot can be tapped and the right slot's collider
		// is off.
		if(_leftShip == null) {
			_shipOne.GetComponent<UISprite>().alpha = 0;
			_shipTwo.GetComponent<UISprite>().alpha = 0;
			_plusOne.GetComponent<UISprite>().alpha = 1;
			
			_plusOne.GetComponentInParent<UIButton>().SetState(UIButtonColor.State.Normal, true);
			_plusOne.GetComponentInParent<UnityEngine.BoxCollider>().enabled = true;
			
			_plusTwo.GetComponentInParent<UnityEngine.BoxCollider>().enabled = false;
			_plusTwo.GetComponent<UISprite>().alpha = 0.2f;
			
			if (_rightShip == null) {
				_plusTwo.GetComponent<UISprite>().alpha = 0.2f;
			} else {
				_plusTwo.GetComponent<UISprite>().alpha = 1;
			}
		} else {
			_shipOne.GetComponent<UISprite>().alpha = 1;
			_shipOne.GetComponent<UISprite>().spriteName = TypeSelect.select("ships",_leftShip.getInt("type")).getString("flat");
			_plusOne.GetComponent<UISprite>().alpha = 0;
			
			_plusTwo.GetComponent<UISprite>().alpha = 1;
			_plusTwo.GetComponentInParent<UnityEngine.BoxCollider>().enabled = true;
			
			_plusTwo.GetComponentInParent<UIButton>().SetState(UIButtonColor.State.Normal, true);
		}
		
		// With no right ship, the output side shows the upgrade icon and description instead of
		// the result.
		if (_rightShip == null) {
			_shipTwo.GetComponent<UISprite>().alpha = 0;
			
			_upgradeToken.GetComponent<UIPanel>().alpha = 0;
			_upgradeOutput.GetComponent<UISprite>().alpha = 0;
			_upgradeIcon.GetComponent<UISprite>().alpha = 1;
			
			_upgradeLevel.alpha = 0;
			_upgradeStats.alpha = 0;
			_description.alpha = 1;
			_textAwaiting.alpha = 0;
			
			_progressbar.GetComponent<UIWidget>().alpha = 0;
			
		} else {
			
			// Shows the level the ship will reach: a stored "prestige_level" of 2 reads "Prestige
			// 3". The bonus percentage comes from the level function formula run with that level.
			int level = _rightShip.getInt("prestige_level") + 1;
			
			_shipTwo.GetComponent<UISprite>().spriteName = TypeSelect.select("ships",_rightShip.getInt("type")).getString("flat");
			_shipTwo.GetComponent<UISprite>().alpha = 1;
			_plusTwo.GetComponent<UISprite>().alpha = 0;

			_upgradeToken.GetComponent<UIPanel>().alpha = 1;
			
			_upgradeIcon.GetComponent<UISprite>().alpha = 0;
			_upgradeOutput.GetComponent<UISprite>().alpha = 1;
			first("icon",_upgradeToken).GetComponent<UISprite>().spriteName = TypeSelect.select("ships",_rightShip.getInt("type")).getString("flat");
			_upgradeOutput.GetComponent<UISprite>().spriteName = TypeSelect.select("ships",_rightShip.getInt("type")).getString("flat");

			
			
			_upgradeLevel.alpha = 1;
			_upgradeStats.alpha = 1;
			_description.alpha = 0;
			_textAwaiting.alpha = 1;
			
			_upgradeLevel.text = Stringuistics.get("ModalShipyard","prestige") + " " + level;
			_upgradeStats.text = "+ " + Functions.run(TypeSelect.select("level_functions",(int)LevelFunction.PRESTIGE_BASE_STATS_BONUS_PERCENT).getString("level_func"),new object[]{level}) + "% " + Stringuistics.get("ModalShipyard","base_stats");
		}
		
		// Runs after the slot setup so that a running prestige can lock the inputs and hide the
		// awaiting text.
		setButtons();
		
		_totalTokens.text = "x " + Game.ME.currency((int)Currency.PRESTIGE_TOKEN);
	}
	
	private void setButtons() {
		// While a prestige runs, both inputs are locked and the bar is shown. At zero time left,
		// combine reads "ready" in place of rush.
		if(prestigingShip != null) {
			
			_textAwaiting.alpha = 0;
			
			_plusOne.GetComponentInParent<UnityEngine.BoxCollider>().enabled = false;
			_plusTwo.GetComponentInParent<UnityEngine.BoxCollider>().enabled = false;

			
			_progressbar.GetComponent<UIWidget>().alpha = 1;
			
			if(presTimeLeft() == 0) {
				_combineButton.GetComponent<UIWidget>().alpha = 1;
				_rushButton.GetComponent<UIWidget>().alpha = 0;
				
				_combineButton.GetComponentInChildren<UILabel>().text = Stringuistics.get("ModalShipyard","ready");
				
			} else {
				_combineButton.GetComponent<UIWidget>().alpha = 0;
				_rushButton.GetComponent<UIWidget>().alpha = 1;
			}
			
		} else {
			// With nothing running, only the combine button is visible, labelled "combine".
			_rushButton.GetComponent<UIWidget>().alpha = 0;
			_combineButton.GetComponent<UIWidget>().alpha = 1;
			
			_combineButton.GetComponentInChildren<UILabel>().text = Stringuistics.get("ModalShipyard","combine");
		}
	}
	
	private void tapTabCapital() {
		setTab(Tab.Capital);
	}
	
	private void tapTabPrestige() {
		setTab(Tab.Prestige);
	}
	
	private void addShip(bool left) {
		
		ModalInventory modal = null;
		
		// The left picker uses the MaxImmortals filter. The right picker uses
		// ShipToPrestigeFilter, restricted through shipType to match the left ship.
		ModalInventory.InventoryConfig.ItemFilter f = left ? ModalInventory.InventoryConfig.ItemFilter.MaxImmortals : ModalInventory.InventoryConfig.ItemFilter.ShipToPrestigeFilter;
		
		ModalInventory.InventoryConfig config = new ModalInventory.InventoryConfig 
			()
				.setItemFilter(f)
				.setInteractionMode(ModalInventory.InventoryConfig.InteractionMode.InstantSelection)
				.setSelectionCallback((ParadigmRow r)=> {addShipCallback(r, left); modal.close();} )
				.setWindowMode(WindowMode.Standard)
				.setNumColumnsPerPage(6)
				.setNumItemsPerPage(18)
				.setEmptyMessage(left ? ModalInventory.InventoryConfig.EmptyMessage.PrestigeFirst : ModalInventory.InventoryConfig.EmptyMessage.PrestigeSecond)
		;
		
		if(!left) {
			config.shipType = _leftShip;
		}
		
		modal = Game.CONTROLLER.modalLauncher.myItems(config);
	}
	
	/// <summary>
	/// Picking a new left ship clears the right, since the right choice depends on the left.
	/// </summary>
	private void addShipCallback(ParadigmRow ship, bool left) {
		if(left) {
			_leftShip = ship; 
			_rightShip = null;
		} else {
			_rightShip = ship;
		}
		fill();
	} 
	
	private void clickCombine() {
		// Reloads the running prestige first, so the choice between claim and start uses current
		// ship data.
		prestigeShipUpdate();
		
		if(_rightShip != null && _leftShip != null) {
			if(prestigingShip != null && presTimeLeft() == 0) {
				Game.CONTROLLER.server.ClaimPrestige(prestigingShip.getInt("id"), collectCallback);
			} else {
				// Starting needs one prestige token. On a shortfall ResolveCurrency asks for
				// exactly one, and on success this method runs again.
				if(Game.ME.currency((int)Currency.PRESTIGE_TOKEN) < 1) {
					new ResolveCurrency((int)Currency.PRESTIGE_TOKEN, 1, clickCombine, ()=> {;}, ResolveCurrency.PromptMode.Prompt);
				} else {
					// The ids are read when "okay" is pressed, not when the dialog opens.
					System.Action yesAction = () => { Game.CONTROLLER.server.StartPrestige(_leftShip.getInt("id"),_rightShip.getInt("id"), combineCallback); };
					
					System.Collections.Generic.List<ModalGeneralButton> buttons = new System.Collections.Generic.List<ModalGeneralButton>();
					buttons.Add(new ModalGeneralButton(Stringuistics.get("Server","cancel"), () => {;}, "grey"));
					buttons.Add(new ModalGeneralButton(Stringuistics.get("Server","okay"), yesAction, "orange"));
					
					CurrencyAmount cost = new CurrencyAmount((int)Currency.PRESTIGE_TOKEN, 1);
					
					Game.CONTROLLER.modalLauncher.general(Stringuistics.get("ModalShipyard","confirm_prestige"), buttons, cost);
				}
			}
		} else {
			Game.CONTROLLER.modalLauncher.basicMessage(Stringuistics.get("ModalShipyard","cannot_combine"));
		}
	}
	
	private void clickPrestigeRush() {
		// The rush price comes from skipCost on the prestige time remaining. The "okay" button
		// calls this class's confirmRush, not the row's method of the same name.
		int cost = Functions.skipCost(presTimeLeft());
		System.Collections.Generic.List<ModalGeneralButton> buttons = new System.Collections.Generic.List<ModalGeneralButton>();
		buttons.Add(new ModalGeneralButton(Stringuistics.get("ModalShipyard","cancel"), () => {;}, "grey"));
		buttons.Add(new ModalGeneralButton(Stringuistics.get("ModalShipyard","okay"), confirmRush, "orange"));
		Game.CONTROLLER.modalLauncher.general(Stringuistics.get("ModalShipyard","rush_prestige"), buttons, new CurrencyAmount((int)Currency.TIBANNA,cost));
	}
	
	/// <summary>
	/// Recomputes the price at confirmation and buys any shortfall, then retries. When funds cover
	/// it, a skip is chained straight into a claim.
	/// </summary>
	private void confirmRush() {
		int rushCost = Functions.skipCost(presTimeLeft());
		UnityEngine.Debug.Log(prestigingShip.getInt("id"));
		if(Game.ME.currency((int)Currency.TIBANNA) < rushCost) {
			new ResolveCurrency((int)Currency.TIBANNA, rushCost - Game.ME.currency((int)Currency.TIBANNA), confirmRush, ()=> {;}, ResolveCurrency.PromptMode.Prompt);
		} else {
			Game.CONTROLLER.server.SkipPrestige(prestigingShip.getInt("id"), (ServerRequest s)=> {Game.CONTROLLER.server.ClaimPrestige(prestigingShip.getInt("id"), collectCallback);});
		}
	}
	
	private void combineCallback(ServerRequest r) {
		// The response's "prestige_ship" id indexes the user's ships to set the shared running
		// prestige. The bar starts before the refill.
		int id = System.Convert.ToInt32(r.parsed["prestige_ship"]);
		prestigingShip = Game.ME["ships"][id];
		presTick();
		fill();
	}
	
	/// <summary>
	/// Plays the upgrade sound and shows the finished ship, then clears both slots and the shared
	/// running prestige before refilling.
	/// </summary>
	private void collectCallback(ServerRequest r) {
		SoundPlayer.PlaySound("upgradeShip");

		Game.CONTROLLER.modalLauncher.oohLala(prestigingShip,ModalOohLala.ShowType.Prestige);
		_leftShip = null;
		_rightShip = null;
		prestigingShip = null;
		fill();
	}
	
	private void updateCounters() {
		int count = capitalActionsAvailable;
		
		
		_counterCapital.GetComponent<UIWidget>().alpha = (count == 0 ? 0 : 1);
		_counterCapital.GetComponentInChildren<UILabel>().text = count.ToString();
		
		// Matches prestigeActionsAvailable: the badge shows 1 when a prestige is finished, and is
		// hidden at 0.
		count = Game.ME.prestigeFinished ? 1 : 0;
		
		_counterPrestige.GetComponent<UIWidget>().alpha = (count == 0 ? 0 : 1);
		_counterPrestige.GetComponentInChildren<UILabel>().text = count.ToString();
	}

	/// <summary>
	/// Marks the active tab with the dark sprite and hides the other page. The chosen page is
	/// brought forward one frame later, after fixSubPanels.
	/// </summary>
	private void setTab(Tab t) {
		
		_currentTab = t;
		
		_tabCapital.GetComponentInChildren<UIButton>().normalSprite = _currentTab == Tab.Capital ? "tabDarkBlue" : "tabMedBlue";
		_tabPrestige.GetComponentInChildren<UIButton>().normalSprite = _currentTab == Tab.Prestige ? "tabDarkBlue" : "tabMedBlue";
		
		_contCapital.GetComponent<UISprite>().alpha = _currentTab == Tab.Capital ? 1 : 0;
		_contPrestige.GetComponent<UISprite>().alpha = _currentTab == Tab.Prestige ? 1 : 0;
	
		UnityEngine.GameObject cont = null;
		if(_currentTab == Tab.Capital) {
			cont = _contCapital;
		} else if (_currentTab == Tab.Prestige) {
			cont = _contPrestige;
		}

		fixSubPanels();
		Game.SINGLETON.WaitOneFrame(()=> {NGUITools.BringForward(cont);});
	}
	
	/// <summary>
	/// Does nothing while no prestige runs. With a 7200 s prestige and 1800 s left, amt is 0.75 and
	/// the label reads "75%". At zero it calls setButtons so the "ready" button replaces rush.
	/// </summary>
	private void presTick() {
		if(prestigingShip != null) {
			int dt = presTimeLeft();
			
			if(dt == 0) {
				_progressTime.text = Stringuistics.get("ModalShipyard","ready");
				setButtons();
			} else {
				_progressTime.text = Stringuistics.get("ModalShipyard","upgrading") + " " + Helpers.TimeToHuman(dt, 4);
			}
			
			float amt = 1f - ((float)dt / (float)presTimeNeeded);
			_progressPercent.text = UnityEngine.Mathf.RoundToInt(amt*100) + "%";
			_progressbar.GetComponentInChildren<UIProgressBar>().value = amt;
		}
	}
}
