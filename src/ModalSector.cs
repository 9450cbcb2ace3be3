using UnityEngine;
using System;
using System.Collections.Generic;

/// <summary>
/// Popup with two tabs: a sector grid to attack or claim prizes from, and a records list of the
/// lowest fleet power per sector. CURRENT points at the open instance and is cleared again on
/// close.
/// </summary>
public class ModalSector : Modal {

	private enum Mode {
		Sector,
		Records
	}
	
	public static ModalSector CURRENT;
	
	// statics
	public static bool SHOW_CHANGE_FLEET_BUTTON = true;
	
	// composition
	private GameObject _tray;
	private GameObject _currentChicklet;
	private ParadigmRow _chosenFleet;
	private UILabel _upperText;
	

	
	// state
	private Dictionary<Mode,GameObject> _tabs = new Dictionary<Mode, GameObject>();
	private Mode _mode;
	private bool _firstFill = true;

	/// <summary>
	/// The visual must exist before fill, because fill looks up children by name.
	/// </summary>
	public ModalSector() {
		createVisual();
		fill();
	}
	
	public override void open() {
		base.open();
		CURRENT = this;
	}

	public override void close() {
		base.close();
		CURRENT = null;
	}

	// ------
	// INTERNAL black-box
	// ------
	
	private void updateCache() {
		// Child lookups and the fast tray flag are set once; later fills reuse the cached objects.
		if(_firstFill) {
			_fastTray = true;
			_tray = first("sharedTrayV");
			_tabs[Mode.Sector] = first("tab_sector");
			_tabs[Mode.Records] = first("tab_records");
			_upperText = first("textModalDescription").GetComponent<UILabel>();
		}
	}
	
	private void fill() {
		
		// sets basic modal state and fills caches
		updateCache();
		
		// init the UI state
		if(_firstFill) {
			setButton(tapSectorTab,_tabs[Mode.Sector],"button");
			setButton(tapRecordsTab,_tabs[Mode.Records],"button");
			if(SHOW_CHANGE_FLEET_BUTTON) {
				setButton(tapSelectFleetButton,first("lowerBanner"),"button");
			}
			else {
				// The banner is only made invisible, not removed, so its layout space stays.
				first("lowerBanner").GetComponent<UIWidget>().alpha = 0f;
			}
		}

		// fill the modal depending on mode
		if(_mode == Mode.Sector) fillTraySector();
		else if(_mode == Mode.Records) fillTrayRecords();

		// default fleet is your first fleet, not last, use your strongest!
		_chosenFleet = Game.ME.defaultFleet;
		// _chosenFleet is reset to the default fleet on every fill, so switching tabs or claiming
		// a prize drops a fleet picked through the lower banner.
		setText("textModalName",Stringuistics.get("ModalSector","using",new string[]{_chosenFleet["name"].ToString()}));

		// Cleared last so that the first-fill branches above can still see true.
		_firstFill = false;
	}

	// process an appropriate message based on state
	private void fillUpperText() {
		// The final else branch is only reached for a mode other than Sector or Records.
		if(_mode == Mode.Sector) {
			_upperText.color = new Color(1,1,1);
			_upperText.text = Stringuistics.get("ModalSalvageProcessor","full_sector");
		}
		else if(_mode == Mode.Records) {
			_upperText.color = new Color(1,1,1);
			_upperText.text = Stringuistics.get("ModalSalvageProcessor","beat_sector_with_lowest_fp");
		}
		else {
			int cooldown = Game.ME.defenseCooldownLeft;
			if(cooldown == 0) {
				_upperText.color = new Color(1,1,1);
				_upperText.text = Stringuistics.get("ModalSalvageProcessor","simulate_battle_against_own_base");
			}
			else {
				_upperText.color = new Color(1,0,0);
				_upperText.text = Stringuistics.get("ModalSalvageProcessor","base_defense_overrun",new string[]{Helpers.TimeToHuman(cooldown,2,false,true)});
			}
		}
	}
	
	// ------
	// INTERNAL modal records tray
	// ------

	private void fillTrayRecords() {
		
		// sets tab effects
		setTab(Mode.Records);
		
		// cleanup
		trayClear(_tray,true);
		
		// skeleton - fill upper text
		fillUpperText();
		
		// grid config
		UIGrid grid = _tray.GetComponentInChildren<UIGrid>();
		// One item per line gives a single-column list, unlike the five-wide sector grid.
		grid.cellHeight = 1;
		grid.cellWidth = 1;
		grid.maxPerLine = 1;
		
		// fetch data from the server
		Game.CONTROLLER.server.SectorRecords(fillTrayRecords2);
	}
	
	// crunch server response data
	private void fillTrayRecords2(ServerRequest s) {
		
		// Server records are keyed by sector id as a string; sectors with no record are missing
		// from the dictionary.
		var dict = s.parsed["data"] as Dictionary<string,object>;
		
		// Sorted by id with the second argument false; prize sectors have no records and are
		// skipped.
		foreach(var row in TypeSelect.select("sectors2").sort("id", false)) {
			
			if(row.getString ("type") == "prize") continue;
			
			// Stays null when the server has no record, which fillSectorRecord shows as not set
			// with fleet power 0.
			Dictionary<string,object> data = null;
			if(dict.ContainsKey(row.getString ("id"))) {
				data = dict[row.getString ("id")] as Dictionary<string,object>;
			}
			
			var payload = new Dictionary<string,object>();
			payload["sector"] = row;
			payload["data"] = data;
			
			tray2CreateChickletAbstract(
				payload, "chickletSectorRecord", 
				fillSectorRecord, 
				_tray
			); 
		}
		
		// Waits one frame so the new chicklets are laid out before the scroll view resets.
		Game.SINGLETON.WaitOneFrame(_tray.GetComponentInChildren<UIScrollView>().ResetPosition);
	}
	
	// create each element of the lsit
	private void fillSectorRecord(GameObject c, object payload) {

		var package = payload as Dictionary<string,object>;
		var row = package["sector"] as TypeRow<string,object>;

		int fp = 0;
		string whoName = Stringuistics.get("ModalSalvageProcessor","not_set");
		string whoAlliance = Stringuistics.get("ModalSalvageProcessor","none");
		// -1 means no personal best; a stored fp_best of 0 is treated the same way.
		int personalBest = -1;
		
		ParadigmRow sectorData = Game.ME["sectors"][row.getInt("id")];
		
		if(sectorData != null && sectorData.getInt("fp_best") != 0) personalBest = sectorData.getInt("fp_best");

		if(package["data"] != null) {
			var data = package["data"] as Dictionary<string,object>;
			
			// Concatenating with an empty string turns a null value into "" rather than throwing.
			whoName = data["who"] + string.Empty;
			whoAlliance = data["alliance"] + string.Empty;
			fp = Convert.ToInt32(data["fp"]);
			
		}
		
		string personalBestText = string.Empty;
		if(personalBest != -1) personalBestText = Stringuistics.get("ModalSalvageProcessor","personal_best",new string[]{Convert.ToString(personalBest)});
		
		// The personal best text is appended to the id inside one argument, e.g. id 12 with best
		// 340 fills the slot with "12" plus the personal best text for 340.
		setText("textChickletSector", Stringuistics.get("ModalSalvageProcessor","sector",new string[]{Convert.ToString(row.getInt ("id")) + personalBestText}),c);
		setText("textChickletName",whoName + " [" + whoAlliance + "]",c);
		setText("fleetPowerText",string.Empty + fp,c);

	}
	
	// ------
	// INTERNAL modal sector tray
	// ------
	
	private void fillTraySector() {
		
		// sets tab effects
		setTab(Mode.Sector);
		
		// cleanup
		trayClear(_tray,true);

		// grid config
		UIGrid grid = _tray.GetComponentInChildren<UIGrid>();
		grid.cellHeight = 1;
		grid.cellWidth = 1;
		// Five sectors per row.
		grid.maxPerLine = 5;

		// skeleton - fill upper text
		fillUpperText();
		
		// Only the first sector without stars becomes the current one; every later one falls
		// through to future or completed.
		bool currentFound = false;

		// local metadata (has remote too)
		var sectors = TypeSelect.select("sectors2");
		foreach(var sector in sectors) {
			
			// remote metadata
			ParadigmRow sectorData = Game.ME["sectors"][Convert.ToInt32(sector["id"])];
			
			// condense logic
			bool isPrize = Convert.ToString(sector["type"]) == "prize";

			// current sector if not completed
			if((sectorData == null || Convert.ToInt32(sectorData["most_stars"]) <= 0) && !currentFound) {
				currentFound = true;
				tray2CreateChicklet(
					sector, "chickletSectorLarge",
					fillSectorCurrent,
					_tray
				); 
				continue;
			}

			// future sector
			if(sectorData == null) {
				tray2CreateChicklet(
					sector, (isPrize ? "chickletSectorLarge" : "chickletSectorSmall"),
					fillSectorFuture,
					_tray
				);
				continue;
			}

			// completed sector
			tray2CreateChicklet(
				sector, "chickletSectorSmall",
				fillSectorComplete,
				_tray
			); 
		}

		// Runs after every chicklet exists so _currentChicklet is set; the scroll itself is
		// deferred a frame.
		scrollToCurrent();
	}

	// create COMPLETED sectors
	private void fillSectorComplete(GameObject chicklet, Dictionary<string,object> sector) {
		
		// remote metadata
		bool isPrize = Convert.ToString(sector["type"]) == "prize";
		ParadigmRow sectorData = Game.ME["sectors"][Convert.ToInt32(sector["id"])];
		// Looked up by the string id, while the line above uses the int id.
		string type = Game.ME["sectors"][sector["id"].ToString()].getString("first_time_prize");
		bool firstTimePrize = type == "1" ? true : false;

		// completed prize sector
		if(isPrize) {

			// replace tap on background of the chicklet
			chicklet.transform.Find("background").GetComponent<BoxCollider>().enabled = false;

			// add 'Claimed' Text
			setText("textChickletTitle", Stringuistics.get("ModalSalvageProcessor", "claimed"), chicklet);
			// Claimed prizes show a title and drop icon instead of a number and stars.
			UnityEngine.Object.Destroy(first("numberText", chicklet));
			UnityEngine.Object.Destroy(first("starGrid", chicklet));
			
			var dropSet = TypeSelect.select("drop_sets",sector["target_id"]);
			setImage("icon",Convert.ToString(dropSet["image"]),chicklet,false);

		}
		// completed regular sector
		else {
		
			// add chicklet tapping for completed sectors
			tray2DeclareCollidable(_tray, chicklet.transform.Find("background").gameObject);
			// The handler goes on a fresh chicklet each fill, so it is added only once per object.
			UIEventListener.Get(chicklet.transform.Find("background").gameObject).onClick += (g) => { 
				tapAttackSector(sector);
			};
			
			// remove unused
			UnityEngine.Object.Destroy(first("textChickletTitle",chicklet));
			UnityEngine.Object.Destroy(first("icon",chicklet));

			// set text, add stars
			setText("numberText",sector["id"],chicklet);
			starCountSet(chicklet,Convert.ToInt32(sectorData["most_stars"]));
			
		}
	
		// first time prize or prize sector, remove boost icon
		if(firstTimePrize || isPrize) {
			first("iconChest",chicklet).GetComponent<UISprite>().alpha = 0f;
		}
	
	}

	// create CURRENT sector
	private void fillSectorCurrent(GameObject chicklet,Dictionary<string,object> sector) {
		
		// Kept for scrollToCurrent; it stays from the last fill where a current sector was found.
		_currentChicklet = chicklet;
		var isPrize = Convert.ToString(sector["type"]) == "prize";

		// current prize sector
		if(isPrize) {
			
			// sort out displays
			UnityEngine.Object.Destroy(first("numberText",chicklet));
			var dropSet = TypeSelect.select("drop_sets",sector["target_id"]);
			setImage("icon",Convert.ToString(dropSet["image"]),chicklet,false);
			setButton(() => { tapClaimPrizeSector(sector); }, chicklet,"button");
			setText("textButtonAttack",Stringuistics.get("ModalSalvageProcessor","claim"),chicklet);
			
			// remove boost icon
			first("iconChest",chicklet).GetComponent<UISprite>().alpha = 0f;

		}
		// current regular sector
		else {
			
			// sort out displays
			UnityEngine.Object.Destroy(first("icon",chicklet));
			setText("numberText",sector["id"],chicklet);
			setButton(() => { tapAttackSector(sector); }, chicklet,"button");
			
		}

		// current sector always needs destroying
		UnityEngine.Object.Destroy(first("textChickletTitle",chicklet));
	}

	// create FUTURE sector
	private void fillSectorFuture(GameObject chicklet,Dictionary<string,object> sector) {

		bool isPrize = Convert.ToString(sector["type"]) == "prize";

		// future prize sector
		if(isPrize) {
			
			// sort out displays
			setText("textChickletTitle", Stringuistics.get("ModalSalvageProcessor", "prize"), chicklet);
			UnityEngine.Object.Destroy(first("numberText",chicklet));
			UnityEngine.Object.Destroy(first("sharedOrangeButton",chicklet));
			
			// set icon
			var dropSet = TypeSelect.select("drop_sets",sector["target_id"]);
			setImage("icon",Convert.ToString(dropSet["image"]),chicklet,false);
			setImage("background","ICON_BG_DARK",chicklet,false);

			// remove boost icon
			first("iconChest",chicklet).GetComponent<UISprite>().alpha = 0f;
			// A null parent searches the whole modal, so this hides the first iconChest found
			// anywhere, not just this chicklet's.
			first("iconChest",null).GetComponent<UISprite>().alpha = 0f;

		}
		// future regular sector
		else {
			
			// disable whole 'tap' area of the chicklet and make text+number grey
			chicklet.transform.Find("background").GetComponent<BoxCollider>().enabled = false;
			// The grey used for locked sectors.
			first("numberText",chicklet).GetComponent<UILabel>().color = new Color(.56f,.56f,.56f);
			first("textChickletTitle",chicklet).GetComponent<UILabel>().color = new Color(.56f,.56f,.56f);
			setImage("background","FRAME_THIN_GREY",chicklet,true);

			// destroy unused items
			UnityEngine.Object.Destroy(first("icon",chicklet));
			UnityEngine.Object.Destroy(first("starGrid",chicklet));
			
			// set text
			setText("numberText",sector["id"],chicklet);
			
		}

	}

	// ------
	// INTERNAL eventful
	// ------

	// change modal mode
	private void tapRecordsTab() {
		_mode = Mode.Records;
		fill();
	}
	
	// change modal mode
	private void tapSectorTab() {
		_mode = Mode.Sector;
		fill();
	}
	
	// change fleet - a bit rough edges...
	private void tapSelectFleetButton() {
		Game.CONTROLLER.modalLauncher.selectFleet(fleetChanged);
	}
	
	// fleet changed, refresh header
	private void fleetChanged(ParadigmRow fleet) {
		_chosenFleet = fleet;
		setText("textModalName",Stringuistics.get("ModalSalvageProcessor","using",new string[]{Convert.ToString(_chosenFleet["name"])}));
	}
	
	// attack a sector
	private void tapAttackSector(Dictionary<string,object> sector,bool force = false) {
		// force is never read. The failure callback does nothing, so the modal stays open if the
		// battle does not start.
		new BattleLauncher(Convert.ToInt32(sector["id"]),_chosenFleet,battleStarted,() => {});
	}
	
	// claim a prize sector
	private void tapClaimPrizeSector(Dictionary<string,object> sector) {
		
		int sectorID = Convert.ToInt32(sector["id"]);
		Game.CONTROLLER.server.SectorPrizeClaim(sectorID,tapClaimPrizeSectorCallback);
		// The event records the sector id and the highest power among the player's fleets when the
		// claim is sent, before the server responds.
		PublishingAnalyticsEvent
			.withName(Stringuistics.get("ModalSalvageProcessor","sector_prize_claimed"))
			.withAttribute("type",sectorID)
			.withMetric("max_fleet_power",Game.ME["fleets"].max("power"))
			.submit();
	}
	
	// server responded, quick refresh
	private void tapClaimPrizeSectorCallback(ServerRequest r) {
		Game.CONTROLLER.modalLauncher.itemsReceived(r,true);
		// A full fill redraws the tray in the current mode so the claimed prize shows its new
		// state.
		fill();
	}

	// claim a prize defense
	private void tapClaimPrizeDefense(Dictionary<string,object> defense) {
		int defenseID = Convert.ToInt32(defense["id"]);
		Game.CONTROLLER.server.DefenseNodePrizeClaim(defenseID,tapClaimDefensePrizeCallback);
	}
	
	// server responded, quick refresh
	private void tapClaimDefensePrizeCallback(ServerRequest r) {
		Game.CONTROLLER.modalLauncher.itemsReceived(r,true);
		fill();
	}

	// start battle successful, death to the modal
	private void battleStarted() {
		close();
	}
	
	// attempt light munging based on rough stars calculation
	private void starCountSet(GameObject chicklet,int stars) {
		// Removes stars from the right, e.g. 1 star keeps only starLeft; 3 or more keeps all
		// three.
		if(stars < 3) UnityEngine.Object.Destroy(first("starRight",chicklet));
		if(stars < 2) UnityEngine.Object.Destroy(first("starMid",chicklet));
		if(stars < 1) UnityEngine.Object.Destroy(first("starLeft",chicklet));		
	}
	
	// heavy hack to scroll to current sector much like a snap mechanism
	private void scrollToCurrent() {

		System.Action a = () => {
			if(_currentChicklet != null) {
				Bounds b = NGUIMath.CalculateRelativeWidgetBounds(_tray.transform.parent,_currentChicklet.transform);
				// Only moves when the chicklet's centre is below the origin (negative y); its
				// distance down becomes an upward scroll, e.g. a centre at -240 scrolls by 240.
				float pos = Math.Min(0,b.center.y);
				pos *= -1;
				_tray.GetComponent<UIScrollView>().MoveRelative(new Vector3(0,pos,0));
			}
		};

		// Deferred one frame so the grid has placed the chicklets before their bounds are
		// measured.
		GameObject.Find("Socket").GetComponent<Socket>().WaitOneFrame(a);
		
	}
	
	// highlights the active tab
	private void setTab(Mode mode) {
		// Every tab is reset to dark first, so exactly one tab stays highlighted.
		foreach(var entry in _tabs) {
			entry.Value.GetComponentInChildren<UIButton>().normalSprite = "tabDarkBlue";
		}
		_tabs[mode].GetComponentInChildren<UIButton>().normalSprite = "tabMedBlue";
	}

}
