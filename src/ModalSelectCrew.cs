/*
 * A modal that lists the player's crew so one member can be picked for a fleet. The constructor
 * stores the options, then fill() rebuilds the crew list from Game.ME["crew"] and shows either a
 * tray of chicklets or the no-crew panel. On the first fill it builds the tray, wires both recruit
 * buttons, sets the title and subscribes to crew updates so later changes refill it; close()
 * removes that subscription. Tapping a chicklet sends a swap or add request and, once the server
 * replies, runs the selection callback and closes; the AUTOBURN call skips the server and does
 * this at once.
 */
using UnityEngine;

public class ModalSelectCrew : Modal {

    private bool _isCaptain;
    private bool _isSwapping;
    /// <summary>
    /// These two flags are read by setCrewList on every fill, so they decide which rows the tray
    /// can show.
    /// </summary>
    private bool _showMaxLevelCrew;
    private bool _showCrewInFleet;

    private CallToMake _call;
    private CrewTray _tray;
    private ParadigmRowSet _crewList;
    private ParadigmRow _fleet;
    /// <summary>
    /// Called with the chosen row through runCallback, which skips it when either the callback or
    /// the row is null.
    /// </summary>
    private System.Action<ParadigmRow> _selectedCallback;

    private GameObject _topLeftRecruit;
    private GameObject _noCrewRecruit;

    /// <summary>
    /// chooseButtonTapped uses this value to pick the server call, unless the modal was opened for
    /// swapping.
    /// </summary>
    public enum CallToMake { CAPTAIN, CREW, AUTOBURN };

    private bool _firstFill = true;

    /// <summary>
    /// The fields are set before createVisual and fill, because fill reads them at once through
    /// setCrewList and setModalTitle.
    /// </summary>
    public ModalSelectCrew(ParadigmRow fleet, CallToMake call, bool isSwapping, bool showCrewInFleet = false, bool showMaxLevelCrew = true, System.Action<ParadigmRow> selectedCallback = null) {
        _isCaptain = isCaptain;
        _isSwapping = isSwapping;
        _selectedCallback = selectedCallback;
        _showMaxLevelCrew = showMaxLevelCrew;
        _showCrewInFleet = showCrewInFleet;

        _fleet = fleet;
        _call = call;

        createVisual();
        fill();
    }

    private bool isSwapping {
        get { return _isSwapping; }
    }

    private bool isCaptain {
        get { return _isCaptain; }
    }

    private bool showMaxLevelCrew {
        get { return _showMaxLevelCrew; }
    }

    private ParadigmRow fleet {
        get { return _fleet; }
    }

    private ParadigmRowSet crewList {
        get { return _crewList; }
    }

    private CallToMake serverCallType {
        get { return _call; }
    }

    /// <summary>
    /// Any crew change rebuilds the whole list and tray, so a recruit made while the modal is open
    /// appears without reopening it.
    /// </summary>
    private void onCrewUpdate(object sender, ParadigmEventArgs e) {
        fill();
    }

    private void fill() {
        setCrewList();

        if(_firstFill) {
            _tray = new CrewTray(first("sharedTrayH"), this);
            _topLeftRecruit = first("recruitNow");
            _noCrewRecruit = first("recruitNoCrew");

            setButton(tapRecruit, _visual, "recruitNow");
            setButton(tapRecruit, _visual, "recruitNoCrew");

            setModalTitle();

            // Subscribed only on the first fill, so refills never add a second handler.
            Game.ME["crew"].UPDATE += onCrewUpdate;
        }

        // An empty filtered list shows the no-crew text and buttons instead of the tray.
        if(_crewList.count > 0) {
            hideNoCrewUi();
            fillCrew();
        } else {
            fillNoCrewUi();
        }

        _firstFill = false;
    }

    private void tapRecruit() {
		ModalRecruitCrewMember m = Game.CONTROLLER.modalLauncher.recruitNewCrewMember();
    }

    private void setCrewList() {
        ParadigmRowSet crew = Game.ME["crew"];

        // Unless crew already in fleets are wanted, only rows whose fleet is 0 are kept.
        if(!_showCrewInFleet) {
            crew = crew.where("fleet", 0, "=");
        }

        if(!_showMaxLevelCrew) {
            // Deleted from a copy, so the player's own crew set keeps every row.
            crew = new ParadigmRowSet(crew.paradigmObject, crew.name, new System.Collections.Generic.Dictionary<string, ParadigmRow>(crew.rows));
            var rowsToDelete = new System.Collections.Generic.List<System.Collections.Generic.Dictionary<string, object>>();

            foreach(var row in crew) {
                var dict = new System.Collections.Generic.Dictionary<string, object>();
                int rarity = row.getInt("rarity");
                int level = row.getInt("level");

                // A member is dropped once its level reaches the max_level of the captain_badges
                // row for its rarity; with a max_level of 20, level 20 is removed and level 19
                // stays.
                if(level >= TypeSelect.select("captain_badges", rarity).getInt("max_level")) {
                    dict.Add("key", row.getString("id"));
                    rowsToDelete.Add(dict);
                }
            }

            // Deletion runs after the loop so the set is not changed while it is being enumerated.
            foreach(System.Collections.Generic.Dictionary<string, object> dict in rowsToDelete) {
                crew.delete(dict);
            }
        }

        _crewList = crew;
    }

    private void hideNoCrewUi() {
        first("textModalNoCrew").GetComponent<UIWidget>().alpha = 0;
        first("NoCrewButtons").GetComponent<UIWidget>().alpha = 0;
        // The top-left recruit button is shown only when there is crew; fillNoCrewUi hides it
        // again.
        _topLeftRecruit.GetComponent<UIWidget>().alpha = 1;
    }

    private void fillNoCrewUi() {
        first("textModalNoCrew").GetComponent<UIWidget>().alpha = 1;
        first("NoCrewButtons").GetComponent<UIWidget>().alpha = 1;
        _topLeftRecruit.GetComponent<UIWidget>().alpha = 0;

    }

    private void fillCrew() {
        _tray.fill();
    }

    private void runCallback(ParadigmRow row) {
        if(_selectedCallback != null && row != null) {
            _selectedCallback(row);
        }
    }

    /// <summary>
    /// The title joins two localized words, swap or select and captain or crew, with one space.
    /// </summary>
    private void setModalTitle() {
        UILabel modalTitle = first("textModalTitle").GetComponent<UILabel>();
        string swapMsg = _isSwapping ? Stringuistics.get("ModalSelectCrew", "swap") : Stringuistics.get("ModalSelectCrew", "select");
        string captainMsg = _isCaptain ? Stringuistics.get("ModalSelectCrew", "captain") : Stringuistics.get("ModalSelectCrew", "crew");

        string msg = swapMsg + " " + captainMsg;
        modalTitle.text = msg;
    }

    public override void close() {
        base.close();
        // Unsubscribing here keeps a closed modal from refilling on later crew updates.
        Game.ME["crew"].UPDATE -= onCrewUpdate;
    }

    private class CrewTray : Tray {
        public CrewTray(GameObject tray, Modal m) : base(tray, m) {}

        /// <summary>
        /// Clears the old chicklets and adds one per row of the modal's crewList, so setCrewList
        /// must run before this.
        /// </summary>
        public override void fill() {
            base.fill();
            clear();

            foreach(ParadigmRow crewRow in (modal as ModalSelectCrew).crewList) {
                addChicklet(new CrewChicklet(crewRow, "chickletSelectCaptain", this));
            }

            _tray.transform.Find("touch").GetComponent<BoxCollider>().enabled = true;
        }

    }

    private class CrewChicklet : Chicklet {
		private ParadigmRow _crewRow;

        public CrewChicklet(ParadigmRow crewRow, string chickletName, Tray t) : base(chickletName, t) {
			_crewRow = crewRow;

			var received = TypeSelect.select("captain_badges",crewRow.getInt("rarity"));
			// The max level is shown as text next to the current level in the title.
			string maxLevel = received.getString("max_level",false);
			string name = crewRow.getString("name");
			int activeAbility = crewRow.getInt("active_ability");
			int activeAbilityUpgrade = crewRow.getInt("active_ability_upgrade");
			int passiveAbility = crewRow.getInt("passive_ability");
			int rarity = crewRow.getInt("rarity");
			// Rarity and level also build the chicklet's object name; rarity 3 at level 12 gives
			// "96_9987", so higher rarity, then higher level, comes first when names sort
			// ascending.
			int level = crewRow.getInt("level");

            // used to sort the chicklets out
            // rarity desc | level desc
            _visual.name = (99 - rarity).ToString() + "_" + (9999 - level).ToString();

			GameObject background = first("background",_visual);

            // captain name, level, maxlevel
			setText("textChickletTitle", name + " [" + level.ToString() + "/" + maxLevel + "]",background);
            
            // ability descriptions
			setText("textChickletActiveDescription", Functions.abilityDescription(activeAbility,activeAbilityUpgrade), background);
			// The passive description gets the crew level where the active one gets its upgrade
			// value.
			setText("textChickletPassiveDescription", Functions.abilityDescription(passiveAbility,level), background);

            // power data
			setText("textChickletCrewValue",Game.ME.captainCrewSize(crewRow),background);
			setText("textChickletFleetValue",Game.ME.captainFleetSize(crewRow),background);
            
            // image and background
			setImage("captain",System.Convert.ToString(TypeSelect.select("captain_images",crewRow["image"])["image"]),_visual,false);
			_tray.modal.setRarity("background",rarity,_visual);

            // set callbacks
			setButton(chooseButtonTapped, _visual, "sharedGreyButton");
			NGUITools.BringForward(first("sharedGreyButton",null));            
        }

        /// <summary>
        /// Swapping is checked first, so a swap sends CaptainSwap whatever call type was given.
        /// </summary>
        private void chooseButtonTapped() {
            var crewModal = _tray.modal as ModalSelectCrew;

			if(crewModal.isSwapping) {
				Game.CONTROLLER.server.CaptainSwap(crewModal.fleet,_crewRow,
                    (r) => { crewChooseCallback(r, crewModal); });
			} else if(crewModal.serverCallType == CallToMake.CAPTAIN) {
				Game.CONTROLLER.server.FleetCrewAdd(crewModal.fleet,_crewRow,true,
                    (r) => { crewChooseCallback(r, crewModal); });
			} else if(crewModal.serverCallType == CallToMake.CREW) {
				Game.CONTROLLER.server.FleetCrewAdd(crewModal.fleet,_crewRow,false,
                    (r) => { crewChooseCallback(r, crewModal); });
			} else {
                crewModal.runCallback(_crewRow);
                crewModal.close();
            }
		}

        /// <summary>
        /// Runs once the server responds; the response is not inspected before the callback and
        /// close.
        /// </summary>
        private void crewChooseCallback(ServerRequest r, ModalSelectCrew modal) {
            modal.runCallback(_crewRow);
            modal.close();
        }
    }
}
