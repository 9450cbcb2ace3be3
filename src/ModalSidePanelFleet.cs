/*
 * Shows the context player's default fleet in a fixed-size side panel with two sliding pages. Page
 * one has the fleet name and power, two dot trays comparing ships and crew with the captain's
 * limits, and a tray of crew cards. Page two shows one crew member's level, active ability and
 * passive, with upgrade buttons and left/right paging. The first fill() call finds the UI parts
 * and wires handlers; every call rebuilds _sortedRows (captain first, then other crew) and refills
 * the trays, and most actions end by calling fill() again. In viewing mode the editing buttons are
 * destroyed and upgrade arrows are not flashed.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
public class ModalSidePanelFleet : Modal
{
    /// <summary>
    /// Slot states shared by the trays: FULL is an occupied slot or the selected page dot, EMPTY is
    /// an open slot or an unselected dot, LOCKED is a slot between current capacity and the
    /// maximum.
    /// </summary>
    public enum CrewState {FULL, EMPTY, LOCKED};

    private PageSwapper _pageSwapper;
    private UILabel _fleetName;
    private UILabel _fleetPower;
    private UILabel _crewName;
    private UILabel _crewLevel;
    private UILabel _fleetCount;
    private UILabel _crewCount;
    private UILabel _abilityName;
    private UILabel _abilityLevel;
    private UILabel _abilityDescription;
    private UILabel _passiveName;
    private UILabel _passiveDescription;
    private GameObject _page1;
    private GameObject _page2;
    private GameObject _editNameButton;
    private GameObject _rollCrewButton;
    private GameObject _currentPage;
    private GameObject _xpUpButton;
    private GameObject _abilityUpButton;
    private GameObject _page2Left;
    private GameObject _page2Right;
    private UISprite _page2Image;
    private UISprite _abilityIcon;
    private UISprite _passiveIcon;
    private DotTray _fleetDots;
    private DotTray _crewDots;
    private CrewTray _tray;
    private CrewPageDotTray _pageDots;
    /// <summary>
    /// One list instance for the panel's lifetime; getSortedRows clears and refills it in place,
    /// and the crew tray, page dots and left/right paging all read it through sortedRows.
    /// </summary>
    private List<ParadigmRow> _sortedRows;
    /// <summary>
    /// Guards the one-time child lookup and onClick wiring in fill(); without it, each refill would
    /// add another copy of every button handler.
    /// </summary>
    private bool _firstFill = true;
    /// <summary>
    /// Only the first page-dot fill is deferred by 0.15 seconds; CrewPageDotTray clears this flag
    /// after its first fill.
    /// </summary>
    private bool _crewFirstFill = true;
    private GameObject _crewArrow;
    private GameObject _abilityArrow;
    /// <summary>
    /// Copied once from contextFleet.isViewing; when true, fill() and every crew card destroy the
    /// editing buttons and skip arrow flashing.
    /// </summary>
    private bool _readOnly;
    /// <summary>
    /// Inventory modal opened by a crew card's swap or add button; it is kept here so close() and
    /// the selection callbacks can close it if it is still open.
    /// </summary>
    private ModalInventory _m;

    public ModalSidePanelFleet()
    {
        // captain is read before fill() runs, because fill passes it to the dot counts and the
        // crew tray, and null means the fleet has no captain yet.
        captain = Game.CONTROLLER.contextFleet.who.getCaptainOfCurrentFleet();
        // The list must exist before fill(), since getSortedRows clears it first.
        _sortedRows = new List<ParadigmRow>();
        _readOnly = Game.CONTROLLER.contextFleet.isViewing;
        _windowMode = WindowMode.SidePanelFixedSize;
        // fill() looks up children of _visual, so createVisual must run first.
        createVisual();
        fill();
    }

    /// <summary>
    /// Null when the default fleet has no captain; then both dot trays show no dots, the crew tray
    /// shows a single EMPTY card, and the next crew added from inventory is sent as captain.
    /// </summary>
    public ParadigmRow captain { get; set; }
    /// <summary>
    /// The crew member shown on page two. showCrewInfoPage and the left/right buttons set it before
    /// fillExamineCrew reads it, so it must be non-null whenever page two is filled.
    /// </summary>
    public ParadigmRow selectedCrew { get; set; }
    public List<ParadigmRow> sortedRows { get { return _sortedRows; } }

    private void fill()
    {
        // The paths below must match the prefab hierarchy; Transform.Find returns null for a
        // missing child, and the following .gameObject or GetComponent call would then throw.
        if (_firstFill)
        {
            _pageSwapper = new PageSwapper(_visual.transform.Find("background/trayMaster/container").gameObject);
            _page1 = _visual.transform.Find("background/trayMaster/container/page1").gameObject;
            _page2 = _visual.transform.Find("background/trayMaster/container/page2").gameObject;
            _currentPage = _page1;
            _editNameButton = first("buttonEditName");
            _rollCrewButton = first("buttonUpgradeLevel");
            _fleetName = _page1.transform.Find("fleet/textShipName").GetComponent<UILabel>();
            _fleetPower = _page1.transform.Find("fleet/textFleetPower").GetComponent<UILabel>();
            _fleetDots = new DotTray(_page1.transform.Find("fleet/trayFleet/tray").gameObject, this);
            _crewDots = new DotTray(_page1.transform.Find("fleet/trayCrew/tray").gameObject, this);
            _tray = new CrewTray(_page1.transform.Find("trayCrew").gameObject, this);
            _pageDots = new CrewPageDotTray(_page2.transform.Find("trayPage").gameObject, this);
            _crewName = _page2.transform.Find("crew/textCrewName").GetComponent<UILabel>();
            _crewLevel = _page2.transform.Find("crew/textCrewLevel").GetComponent<UILabel>();
            _fleetCount = _page2.transform.Find("crew/textLabelFleet/textLabelFleetCount").GetComponent<UILabel>();
            _crewCount = _page2.transform.Find("crew/textLabelCrew/textLabelFleetCount").GetComponent<UILabel>();
            _page2Image = _page2.transform.Find("crew/iconCrew").GetComponent<UISprite>();
            _abilityName = _page2.transform.Find("ability/textAbilityName").GetComponent<UILabel>();
            _abilityLevel = _page2.transform.Find("ability/abilityLevel").GetComponent<UILabel>();
            _abilityDescription = _page2.transform.Find("ability/textAbilityDescription").GetComponent<UILabel>();
            _passiveName = _page2.transform.Find("passive/textPassive").GetComponent<UILabel>();
            _passiveDescription = _page2.transform.Find("passive/textPassiveDescription").GetComponent<UILabel>();
            _abilityIcon = _page2.transform.Find("ability/abilityIcon").GetComponent<UISprite>();
            _passiveIcon = _page2.transform.Find("passive/abilityIcon").GetComponent<UISprite>();
            _xpUpButton = _page2.transform.Find("crew/buttonUpgrade").gameObject;
            _crewArrow = first("arrow", _xpUpButton);
            _abilityUpButton = _page2.transform.Find("ability/buttonUpgrade").gameObject;
            _abilityArrow = first("arrow", _abilityUpButton);
            _page2Left = _page2.transform.Find("buttonLeft").gameObject;
            _page2Right = _page2.transform.Find("buttonRight").gameObject;
            // The back button goes through showMainPage, which refills page one before sliding it
            // in.
            UIEventListener.Get(_page2.transform.Find("buttonBack").gameObject).onClick += (GameObject g) => { showMainPage(); };
            UIEventListener.Get(_editNameButton).onClick += tapEditName;
            UIEventListener.Get(_rollCrewButton).onClick += tapRollCrew;
            UIEventListener.Get(_xpUpButton).onClick += tapLevelUpCrew;
            UIEventListener.Get(_abilityUpButton).onClick += tapUpgradeAbility;
            UIEventListener.Get(_page2Left).onClick += tapLeftButton;
            UIEventListener.Get(_page2Right).onClick += tapRightButton;
        }
        // The sorted rows are rebuilt before _tray.fill() because CrewTray creates one FULL card
        // per row in this list.
        getSortedRows();
        _tray.fill();
        _fleetName.text = Game.CONTROLLER.contextFleet.who.defaultFleet.getString("name");
        _fleetPower.text = Game.CONTROLLER.contextFleet.who.defaultFleet.getString("power");
        // Without a captain there are no limits to compare against, so both dot trays are filled
        // with zero dots.
        bool hasCaptain = false;
        if (captain != null) { hasCaptain = true; }
        fillFleetCount(hasCaptain);
        fillCrewCount(hasCaptain);
        // Runs on every fill; the four buttons that change fleet data are removed in viewing mode
        // after their handlers were wired above.
        if (_readOnly)
        {
            UnityEngine.Object.Destroy(_editNameButton);
            UnityEngine.Object.Destroy(_rollCrewButton);
            UnityEngine.Object.Destroy(_xpUpButton);
            UnityEngine.Object.Destroy(_abilityUpButton);
        }
        _firstFill = false;
    }

    /// <summary>
    /// Fills page two from selectedCrew and the "abilities", "rarities", "captain_badges" and
    /// "captain_images" type tables, then refreshes the page dots so the selected crew is
    /// highlighted.
    /// </summary>
    private void fillExamineCrew()
    {
        // Arrow flashing shows an affordable upgrade, so it is only applied when the panel can be
        // edited.
        if (!_readOnly)
        {
            applyFlashingToCrew();
            applyFlashingToAbility();
        }
        TypeRow<string, object> abilityRow = TypeSelect.select("abilities", selectedCrew.getInt("active_ability"));
        TypeRow<string, object> passiveRow = TypeSelect.select("abilities", selectedCrew.getInt("passive_ability"));
        _crewName.text = selectedCrew.getString("name");
        string color = TypeSelect.select("rarities", selectedCrew.getInt("rarity")).getString("text_color", false);
        _crewName.color = Helpers.stringToColor(color);
        // Shows current level over the badge cap for this rarity; for example, level "3" with
        // max_level "10" gives "3/10".
        _crewLevel.text = selectedCrew.getString("level") + "/" + TypeSelect.select("captain_badges", selectedCrew.getInt("rarity")).getString("max_level", false);
        // Both counts are shown as current size over the crew member's own maximum, for example
        // "4/6".
        _fleetCount.text = Game.CONTROLLER.contextFleet.who.captainFleetSize(selectedCrew, -1) + "/" + selectedCrew.getString("fleet_size_max");
        _crewCount.text = Game.CONTROLLER.contextFleet.who.captainCrewSize(selectedCrew, -1) + "/" + selectedCrew.getString("crew_size_max");
        _page2Image.spriteName = TypeSelect.select("captain_images", selectedCrew.getInt("image")).getString("image", false);
        _abilityName.text = abilityRow.getString("name", true);
        _abilityLevel.text = selectedCrew.getString("active_ability_upgrade") + "/" + abilityRow.getString("max_upgrade", false);
        // The active ability description uses the ability's upgrade level, while the passive below
        // uses the crew member's level.
        _abilityDescription.text = Functions.abilityDescription(abilityRow.getInt("id"), selectedCrew.getInt("active_ability_upgrade"));
        _passiveName.text = passiveRow.getString("name", true);
        _passiveDescription.text = Functions.abilityDescription(passiveRow.getInt("id"), selectedCrew.getInt("level"));
        _abilityIcon.spriteName = abilityRow.getString("image", false);
        _passiveIcon.spriteName = passiveRow.getString("image", false);
        _pageDots.fill();
    }

    private void tapEditName(GameObject tappedObject)
    {
        // fill is passed as the callback so the new fleet name shows once it is set.
        Game.CONTROLLER.modalLauncher.setFleetName(fill);
    }

    private void tapRollCrew(GameObject tappedObject)
    {
        ModalRecruitCrewMember modal = Game.CONTROLLER.modalLauncher.recruitNewCrewMember();
        // The whole panel is refilled when the recruit modal closes, so a newly recruited crew
        // member can appear.
        modal.CLOSE += new System.EventHandler<System.EventArgs>(fillCallback);
    }

    private void tapLevelUpCrew(GameObject tappedObject)
    {   
        // At or above the badge's max_level, a one-button message is shown instead of the upgrade
        // screen.
        if (selectedCrew.getInt("level") >= TypeSelect.select("captain_badges", selectedCrew.getInt("rarity")).getInt("max_level"))
        {
            ModalGeneralButton button = new ModalGeneralButton("Okay", null, "grey");
            List<ModalGeneralButton> buttonArray = new List<ModalGeneralButton> ();
            buttonArray.Add(button);
            Game.CONTROLLER.modalLauncher.general(
                Stringuistics.get("ModalSidePanelFleet", "crew_max_level"), 
                buttonArray, 
                null, 
                null, 
                null
            );
        }
        else
        {
            // fillExamineCrew is the callback, so page two shows the new level and arrow state
            // after upgrading.
            Game.CONTROLLER.modalLauncher.inventoryUpgrade(selectedCrew, fillExamineCrew, false);
        }
    }

    private void tapUpgradeAbility(GameObject tappedObject)
    {
        // At or above the ability's max_upgrade, a message is shown instead of the upgrade screen.
        if (selectedCrew.getInt("active_ability_upgrade") >= TypeSelect.select("abilities", selectedCrew.getInt("active_ability")).getInt("max_upgrade"))
        {
            ModalGeneralButton button = new ModalGeneralButton("Okay", null, "grey");
            List<ModalGeneralButton> buttonArray = new List<ModalGeneralButton> ();
            buttonArray.Add(button);
            Game.CONTROLLER.modalLauncher.general(
                Stringuistics.get("ModalSidePanelFleet", "crew_max_ability_level"), 
                buttonArray, 
                null, 
                null, 
                null
            );
        }
        else
        {
            Game.CONTROLLER.modalLauncher.upgradeGeneral(selectedCrew, fillExamineCrew);
        }
    }

    /// <summary>
    /// The scale and alpha tweens on the ability arrow are switched on or off together, according
    /// to canAbilityLevelUp.
    /// </summary>
    private void applyFlashingToAbility()
    {
        TweenScale bounce = _abilityArrow.GetComponent<TweenScale>();
        TweenAlpha alpha = first("iconArrow", _abilityArrow).GetComponent<TweenAlpha>();
        if (!canAbilityLevelUp())
        {
            bounce.enabled = false;
            alpha.enabled = false;
        }
        else
        {
            bounce.enabled = true;
            alpha.enabled = true;
        }
    }

    /// <summary>
    /// True when the active ability is not at max_upgrade and the next upgrade's cost is within the
    /// player's amount of currency 3. For example, upgrade 2 of max 5, a cost function giving 120.7
    /// at level 3 floors to 120, and 150 held returns true.
    /// </summary>
    private bool canAbilityLevelUp()
    {
        TypeRow<string, object> abilityRow = TypeSelect.select("abilities", selectedCrew.getInt("active_ability"));
        int currentLevel = selectedCrew.getInt("active_ability_upgrade");
        int maxLevel = abilityRow.getInt("max_upgrade");
        // At the cap, the method returns before the cost function is evaluated.
        if (currentLevel == maxLevel) { return false; }
        string upgradeCurrencyCostEquation = abilityRow.getString("upgrade_cost_func", false);
        int currencyAmount = Game.CONTROLLER.contextFleet.who.currency(3);
        // The cost function is evaluated for the next upgrade level, and the result is floored to
        // a whole amount.
        int upgradeCost = Mathf.FloorToInt(Functions.run(upgradeCurrencyCostEquation, currentLevel + 1));
        if (upgradeCost <= currencyAmount) { return true; }
        return false;
    }

    /// <summary>
    /// Finds selectedCrew by reference in _sortedRows. If it is not there, 0 is returned, so paging
    /// moves from the first row.
    /// </summary>
    private int getCurrentIndex()
    {
        for (int i = 0; i < _sortedRows.Count; i++)
        {
            if (_sortedRows[i] == selectedCrew) { return i; }
        }
        return 0;
    }

    private void tapLeftButton(GameObject tappedObject)
    {
        int currentIndex = getCurrentIndex();
        currentIndex--;
        // Wraps to the last row; with 3 rows, index 0 becomes -1 and then 2.
        if (currentIndex < 0) { currentIndex = _sortedRows.Count - 1; }
        selectedCrew = _sortedRows[currentIndex];
        fillExamineCrew();
    }

    private void tapRightButton(GameObject tappedObject)
    {
        int currentIndex = getCurrentIndex();
        currentIndex++;
        // Wraps to the first row; with 3 rows, index 2 becomes 3 and then 0.
        if (currentIndex > _sortedRows.Count - 1) { currentIndex = 0; }
        selectedCrew = _sortedRows[currentIndex];
        fillExamineCrew();
    }

    /// <summary>
    /// Adapts the recruit modal's CLOSE event signature to a plain refill.
    /// </summary>
    private void fillCallback(object sender, EventArgs e)
    {
        fill();
    }

    /// <summary>
    /// selectedCrew and _currentPage are set before filling, so page two is populated before it
    /// slides in over page one.
    /// </summary>
    protected void showCrewInfoPage(ParadigmRow crew)
    {
        selectedCrew = crew;
        _currentPage = _page2;
        fillExamineCrew();
        _pageSwapper.transitionSlideLeft(_page1, _page2, 800);
    }

    /// <summary>
    /// Does nothing when page one is already current. Otherwise it refills page one first, so
    /// upgrades made on page two show in the crew cards and dots.
    /// </summary>
    protected void showMainPage()
    {
        if (_currentPage != _page1)
        {
            _currentPage = _page1;
            fill();
            _pageSwapper.transitionSlideRight(_page2, _page1, 800);
        }
    }

    /// <summary>
    /// The same on/off tween switch as the ability arrow, driven by canCrewLevelUp.
    /// </summary>
    private void applyFlashingToCrew()
    {
        TweenScale bounce = _crewArrow.GetComponent<TweenScale>();
        TweenAlpha alpha = first("iconArrow", _crewArrow).GetComponent<TweenAlpha>();
        if (!canCrewLevelUp())
        {
            bounce.enabled = false;
            alpha.enabled = false;
        }
        else
        {
            bounce.enabled = true;
            alpha.enabled = true;
        }
    }

    /// <summary>
    /// True when the crew member is below the badge cap and stored XP plus pending crew XP meets
    /// the XP needed for the next level. For example, xp 80 plus pending 30 against a requirement
    /// of 100 returns true.
    /// </summary>
    private bool canCrewLevelUp()
    {
        if (selectedCrew.getInt("level") >= TypeSelect.select("captain_badges", selectedCrew.getInt("rarity")).getInt("max_level"))
        {
            return false;
        }
        // The level formula always comes from row 3 of "level_functions", whatever the crew
        // member's rarity.
        string levelEquation = TypeSelect.select("level_functions", 3).getString("level_func", false);
        XPCalculator xp = Game.CONTROLLER.contextFleet.getModule<XPCalculator>();
        int currentXP = selectedCrew.getInt("xp");
        // The target level is capped at the badge max_level before the level formula is evaluated,
        // and the result is floored.
        int xpForNextLevel = Mathf.FloorToInt(
            Functions.run(levelEquation, Math.Min(
                selectedCrew.getInt("level") + 1,
                TypeSelect.select("captain_badges", selectedCrew.getInt("rarity")).getInt("max_level"))
        ));
        int localXP = 0;
        // Pending XP is taken from the XPCalculator module's "crew" entry; a missing entry counts
        // as zero.
        if (xp.inventory.ContainsKey("crew"))
        {
            localXP = xp.inventory["crew"];
        }
        if (currentXP + localXP >= xpForNextLevel)
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Full dots count ships in the default fleet with host_ship 0, plus capital ship joins. Open
    /// dots are the captain's current fleet size minus that count, and locked dots are the gap up
    /// to fleet_size_max. For example, max 6, current 4 and 3 real ships give 3 full, 1 open and 2
    /// locked.
    /// </summary>
    private void fillFleetCount(bool hasCaptain = true)
    {
        if (hasCaptain)
        {
            int maxFleet = captain.getInt("fleet_size_max");
            int curFleet = Game.CONTROLLER.contextFleet.who.captainFleetSize(captain, -1);
            int realCount = Game.CONTROLLER.contextFleet.who["ships"].where("host_ship", 0, "=").where("fleet", Game.CONTROLLER.contextFleet.who.defaultFleet.getInt("id"), "=").count;
            realCount += Game.CONTROLLER.contextFleet.who["capital_ship_joins"].where("fleet", Game.CONTROLLER.contextFleet.who.defaultFleet.getInt("id"), "=").count;
            _fleetDots.fillTray(realCount, curFleet - realCount, maxFleet - curFleet);
        }
        else
        {
            _fleetDots.fillTray(0, 0, 0);
        }
    }

    /// <summary>
    /// Uses the same split for crew. For example, crew_size_max 5, current crew size 3 and 2 crew
    /// in the default fleet give 2 full, 1 open and 2 locked dots. A negative difference adds no
    /// dots, because the DotTray loops do not run.
    /// </summary>
    private void fillCrewCount(bool hasCaptain = true)
    {
        if (hasCaptain)
        {
            int maxCrew = captain.getInt("crew_size_max");
            int curCrew = Game.CONTROLLER.contextFleet.who.captainCrewSize(captain, -1);
            int realCount = Game.CONTROLLER.contextFleet.who.getCrewCountOfDefaultFleet();
            _crewDots.fillTray(realCount, curCrew - realCount, maxCrew - curCrew);
        }
        else
        {
            _crewDots.fillTray(0, 0, 0);
        }
    }

    /// <summary>
    /// Keeps the captain at index 0 so paging and the crew tray start with the captain, followed by
    /// the non-captain crew as returned by sort on "level".
    /// </summary>
    private void getSortedRows()
    {
        _sortedRows.Clear();
        ParadigmRowSet set = Game.CONTROLLER.contextFleet.who["crew"].where("fleet", Game.CONTROLLER.contextFleet.who.defaultFleet.getInt("id"), "=");
        ParadigmRowSet captainSet = set.where("is_captain", 1, "=");
        ParadigmRowSet crewSet = set.where("is_captain", 0, "=");
        // Only the first captain row is added, even if more than one crew row has is_captain set.
        if (captainSet != null && captainSet.count > 0)
        {
            _sortedRows.Add(set.where("is_captain", 1, "=").first());
        }
        if (crewSet != null && crewSet.count > 0)
        {
            _sortedRows.AddRange(crewSet.sort("level", true));
        }
    }

    /// <summary>
    /// Closes an inventory opened from a crew card before the panel itself, so it is not left open
    /// on its own.
    /// </summary>
    public override void close()
    {
        if (_m != null && !_m.closed) { _m.close(); }
        base.close();
    }

    /// <summary>
    /// Builds the crew cards. There is one FULL card per sorted row, then EMPTY cards for
    /// captainCrewSize minus all crew in the fleet, then LOCKED cards up to the captain's max_crew.
    /// For example, 3 crew, 4 slots and max_crew 6 give 3 full, 1 empty and 2 locked.
    /// </summary>
    private class CrewTray : Tray
    {
        public CrewTray(GameObject tray, ModalSidePanelFleet m) : base(tray, m) {}

        public override void fill()
        {
            base.fill();
            List<ParadigmRow> sortedRows = (ans as ModalSidePanelFleet).sortedRows;
            clear();
            if ((ans as ModalSidePanelFleet).captain != null)
            {
                ParadigmRowSet fleetSet = Game.CONTROLLER.contextFleet.who["crew"].where("fleet", Game.CONTROLLER.contextFleet.who.defaultFleet.getInt("id"), "=");
                // This count includes the captain, just as the FULL cards above do.
                int fleetCount = fleetSet.count;
                int crewSlots = Game.CONTROLLER.contextFleet.who.captainCrewSize((ans as ModalSidePanelFleet).captain, -1);
                int maxCrewSlots = (ans as ModalSidePanelFleet).captain.getInt("max_crew");
                foreach (ParadigmRow crewRow in sortedRows)
                {
                    addChicklet(new ChickletCrew(this, crewRow, CrewState.FULL));
                }
                for (int i = 0; i < crewSlots - fleetCount; i++)
                {
                    addChicklet(new ChickletCrew(this, null, CrewState.EMPTY));
                }
                for (int i = 0; i < maxCrewSlots - crewSlots; i++)
                {
                    addChicklet(new ChickletCrew(this, null, CrewState.LOCKED));
                }
            }
            else
            {
                // With no captain, a single EMPTY card is shown, and its add button recruits the
                // first crew member as captain.
                addChicklet(new ChickletCrew(this, null, CrewState.EMPTY));
            }
        }
    }
    
    /// <summary>
    /// Row of small dots: fillTray stores three counts and fill() rebuilds them in order full,
    /// open, locked. A count of zero or less adds no dots of that kind.
    /// </summary>
    private class DotTray : Tray
    {
        private int _numFull;
        private int _numOpen;
        private int _numLocked;
        private ModalSidePanelFleet _fleetModal;

        public DotTray(GameObject tray, ModalSidePanelFleet m) : base(tray, m)
        {
            _fleetModal = m;
        }

        public void fillTray(int numFull, int numOpen, int numLocked)
        {
            _numFull = numFull;
            _numOpen = numOpen;
            _numLocked = numLocked;
            fill();
        }

        public override void fill()
        {
            clear();
            for (int i = 0; i < _numFull; i++)
            {
                addChicklet(new ChickletDot(this, CrewState.FULL));
            }
            for (int i = 0; i < _numOpen; i++)
            {
                addChicklet(new ChickletDot(this, CrewState.EMPTY));
            }
            for (int i = 0; i < _numLocked; i++)
            {
                addChicklet(new ChickletDot(this, CrewState.LOCKED));
            }
        }
    }

    /// <summary>
    /// Page indicator for page two, with one dot per sorted row; the dot whose row is the
    /// selectedCrew reference is FULL.
    /// </summary>
    private class CrewPageDotTray : Tray
    {
        private ModalSidePanelFleet _fleetModal;

        public CrewPageDotTray(GameObject tray, ModalSidePanelFleet m) : base(tray, m)
        {
            _fleetModal = m;
        }

        public override void fill()
        {
            base.fill();
            clear();
            Action fillPostDelay = () => {
                for (int i = 0; i < _fleetModal.sortedRows.Count; i++)
                {
                    if (_fleetModal.sortedRows[i] == _fleetModal.selectedCrew)
                    {
                        addChicklet(new ChickletPageDot(this, CrewState.FULL));
                    }
                    else
                    {
                        addChicklet(new ChickletPageDot(this, CrewState.EMPTY));
                    }
                }
            };
            // The first fill is scheduled 0.15 seconds later through
            // Game.SINGLETON.DelayedCallback, while later fills add the dots at once.
            if (_fleetModal._crewFirstFill)
            {
                Game.SINGLETON.DelayedCallback(fillPostDelay, 0.15f);
            }
            else
            {
                fillPostDelay();
            }
            _fleetModal._crewFirstFill = false;
        }
    }

    /// <summary>
    /// Only the "focus" child is shown for FULL and only the "normal" child for EMPTY.
    /// </summary>
    private class ChickletPageDot : Chicklet
    {
        public ChickletPageDot(Tray t, CrewState state) : base("chickletSidePanelPage", t)
        {
            _visual.transform.Find("focus").gameObject.SetActive(state == CrewState.FULL);
            _visual.transform.Find("normal").gameObject.SetActive(state == CrewState.EMPTY);
        }
    }

    /// <summary>
    /// Exactly one of the "filled", "empty" or "locked" children is active, matching the state.
    /// </summary>
    private class ChickletDot : Chicklet
    {
        public ChickletDot(Tray t, CrewState state) : base("chickletSidePanelCsDot", t)
        {
            _visual.transform.Find("filled").gameObject.SetActive(state == CrewState.FULL);
            _visual.transform.Find("empty").gameObject.SetActive(state == CrewState.EMPTY);
            _visual.transform.Find("locked").gameObject.SetActive(state == CrewState.LOCKED);
        }
    }

    /// <summary>
    /// A card in the crew tray for one slot. FULL cards show a crew member with upgrade, remove or
    /// swap buttons; EMPTY cards offer an add button; LOCKED cards only show the lock.
    /// </summary>
    private class ChickletCrew : Chicklet
    {
        private ParadigmRow _crew;
        private GameObject _remove;
        private GameObject _upgrade;
        private GameObject _swap;
        private GameObject _add;
        private GameObject _full;
        private GameObject _empty;
        private GameObject _locked;
        private GameObject _crewArrow;
        private UILabel _name;
        private UILabel _level;
        private UISprite _sprite;
        private UISprite _frame;
        private UISprite _upgradeSprite;
        private CrewState _state;
        private bool _isCaptain;

        /// <summary>
        /// The crew row and state are stored before fill() runs, since fill uses both. crew is null
        /// for EMPTY and LOCKED cards.
        /// </summary>
        public ChickletCrew(Tray t, ParadigmRow crew, CrewState state) : base("chickletSidePanelFleet", t)
        {
            _crew = crew;
            _state = state;
            _remove = first("buttonRemove");
            _upgrade = first("buttonUpgrade");
            _swap = first("buttonSwap");
            _full = first("full");
            _empty = first("empty");
            _locked = first("lock");
            // The add button lives under the "empty" child, so it is only visible on EMPTY cards.
            _add = _empty.transform.Find("buttonUpgrade").gameObject;
            _crewArrow = first("arrow", _full);
            _name = _visual.transform.Find("full/stats/textLabel").GetComponent<UILabel>();
            _level = _visual.transform.Find("full/stats/textCrewLevel").GetComponent<UILabel>();
            _frame = _visual.transform.Find("full/frame").GetComponent<UISprite>();
            _sprite = _visual.transform.Find("full/icon/icon").GetComponent<UISprite>();
            _upgradeSprite = _visual.transform.Find("full/buttonUpgrade/arrow/iconCurrency").GetComponent<UISprite>(); 
            fill();
        }

        public void fill()
        {
            _full.SetActive(_state == CrewState.FULL);
            _empty.SetActive(_state == CrewState.EMPTY);
            _locked.SetActive(_state == CrewState.LOCKED);
            // Crew details and button handlers are only set up when the card holds a crew row.
            if (_crew != null)
            {
                if (!(_tray.modal as ModalSidePanelFleet)._readOnly)
                {
                    applyFlashingToCrew();
                }
                else
                {
                    NGUITools.SetActive(_crewArrow, false);
                }
                _isCaptain = (_crew.getInt("is_captain") == 1);
                // The label shows "Captain" for rows with is_captain equal to 1, and "Crew"
                // otherwise.
                _name.text  =  _isCaptain ? "Captain" : "Crew";
                _level.text = "Lv. " + _crew.getString("level") + "/" + TypeSelect.select("captain_badges", _crew.getInt("rarity")).getString("max_level", false);
                _sprite.spriteName = TypeSelect.select("captain_images", _crew.getInt("image")).getString("image", false);
                // The frame sprite name is "item" followed by the rarity's name, for example
                // "item" plus "Rare".
                _frame.spriteName = "item" + TypeSelect.select("rarities", _crew.getInt("rarity")).getString("name", true);
                // Swap is hidden by default and is only shown again below for a captain whose
                // fleet is not empty.
                _swap.SetActive(false);
                UIEventListener.Get(_remove).onClick += tapRemoveButton;
                UIEventListener.Get(_upgrade).onClick += tapUpgradeButton;
                UIEventListener.Get(_swap).onClick += tapSwapButton;
                if (_isCaptain)
                {
                    int f = _crew.getInt("fleet");
                    // The fleet counts as empty when this captain is its only crew row and it has
                    // no ships and no capital ship joins. In that case the captain may be removed;
                    // otherwise only a swap is offered.
                    bool fleetIsEmpty = Game.CONTROLLER.contextFleet.who["crew"].where("fleet", f, "=").count == 1
                        && Game.CONTROLLER.contextFleet.who["ships"].where("fleet", f, "=").count == 0
                        && Game.CONTROLLER.contextFleet.who["capital_ship_joins"].where("fleet", f, "=").count == 0;
                    _remove.SetActive(fleetIsEmpty);
                    _swap.SetActive(!fleetIsEmpty);
                }
            }
            // In viewing mode the swap, remove and add buttons are destroyed, whatever the card's
            // state.
            if ((_tray.modal as ModalSidePanelFleet)._readOnly)
            {
                UnityEngine.Object.Destroy(_swap);
                UnityEngine.Object.Destroy(_remove);
                UnityEngine.Object.Destroy(_add);
            }
            UIEventListener.Get(_add).onClick += tapAddCrew;
        }

        /// <summary>
        /// Picks one arrow for the card. If a level-up is possible it shows the "xp" icon; if only
        /// an ability upgrade is affordable it shows the icon of currency 3; if neither is possible
        /// the arrow is hidden entirely.
        /// </summary>
        private void applyFlashingToCrew()
        {
            TweenAlpha alpha = first("iconArrow", _crewArrow).GetComponent<TweenAlpha>();
            TweenAlpha currencyAlpha = first("iconCurrency", _crewArrow).GetComponent<TweenAlpha>();
            if (!canCrewLevelUp())
            {
                if (canCrewAbilityLevelUp())
                {
                    alpha.enabled = true;
                    currencyAlpha.enabled = true;
                    _upgradeSprite.spriteName = TypeSelect.select("currencies", 3).getString("icon", false);
                }
                else
                {
                    NGUITools.SetActive(_crewArrow, false);
                }
            }
            else
            {
                alpha.enabled = true;
                currencyAlpha.enabled = true;
                _upgradeSprite.spriteName = "xp";
            }
        }

        /// <summary>
        /// Same XP test as the panel's canCrewLevelUp, applied to this card's crew row.
        /// </summary>
        private bool canCrewLevelUp()
        {
            if (_crew.getInt("level") >= TypeSelect.select("captain_badges", _crew.getInt("rarity")).getInt("max_level"))
            {
                return false;
            }
            string levelEquation = TypeSelect.select("level_functions", 3).getString("level_func", false);
            XPCalculator xp = Game.CONTROLLER.contextFleet.getModule<XPCalculator>();
            int currentXP = _crew.getInt("xp");
            int xpForNextLevel = Mathf.FloorToInt(
                Functions.run(levelEquation, Math.Min(
                    _crew.getInt("level") + 1,
                    TypeSelect.select("captain_badges", _crew.getInt("rarity")).getInt("max_level"))
            ));
            int localXP = 0;
            if (xp.inventory.ContainsKey("crew"))
            {
                localXP = xp.inventory["crew"];
            }
            if (currentXP + localXP >= xpForNextLevel)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Same affordability test as the panel's canAbilityLevelUp, applied to this card's crew
        /// row.
        /// </summary>
        private bool canCrewAbilityLevelUp()
        {
            TypeRow<string, object> abilityRow = TypeSelect.select("abilities", _crew.getInt("active_ability"));
            int currentLevel = _crew.getInt("active_ability_upgrade");
            int maxLevel = abilityRow.getInt("max_upgrade");
            if (currentLevel == maxLevel) { return false; }
            string upgradeCurrencyCostEquation = abilityRow.getString("upgrade_cost_func", false);
            int currencyAmount = Game.CONTROLLER.contextFleet.who.currency(3);
            int upgradeCost = Mathf.FloorToInt(Functions.run(upgradeCurrencyCostEquation, currentLevel + 1));
            if (upgradeCost <= currencyAmount) { return true; }
            return false;
        }

        /// <summary>
        /// Closes the inventory that the panel stores in _m, if it exists and is still open.
        /// </summary>
        private void closeInventory()
        {
            if ((_tray.modal as ModalSidePanelFleet)._m != null && !(_tray.modal as ModalSidePanelFleet)._m.closed)
            {
                (_tray.modal as ModalSidePanelFleet)._m.close();
            }
        }

        private void tapRemoveButton(GameObject tappedObject)
        {
            // The server response goes to fillCallback, which clears the card on success or shows
            // a message for code -5.
            Game.CONTROLLER.server.FleetCrewRemove(_crew, fillCallback);
        }

        private void tapSwapButton(GameObject tappedObject)
        {
            // Opens the inventory filtered to unequipped crew, with instant selection that
            // replaces the captain through captainChosenFromInventory. Pages have 3 columns and 15
            // items on big screens, 9 otherwise.
            ModalInventory.InventoryConfig.ItemFilter filter = ModalInventory.InventoryConfig.ItemFilter.UnequipedCrew;
            ModalInventory.InventoryConfig config = new ModalInventory.InventoryConfig()
                .setItemFilter(filter)
                .setInteractionMode(ModalInventory.InventoryConfig.InteractionMode.InstantSelection)
                .setShowableSidePanelButton(ModalInventory.InventoryConfig.ShowableSidePanelButton.Recruit)
                .setSelectionCallback(captainChosenFromInventory)
                .setWindowMode(WindowMode.SidePanel)
                .setNumColumnsPerPage(3)
                .setNumItemsPerPage(Config.isBigScreen ? 15 : 9);
            (_tray.modal as ModalSidePanelFleet)._m = Game.CONTROLLER.modalLauncher.myItems(config);
        }

        /// <summary>
        /// Opens page two for this card's crew member.
        /// </summary>
        private void tapUpgradeButton(GameObject tappedObject)
        {
            (_tray.modal as ModalSidePanelFleet).showCrewInfoPage(_crew);
        }

        private void tapAddCrew(GameObject tappedObject)
        {
            // Same inventory setup as the swap button, but a pick goes to crewChosenFromInventory.
            ModalInventory.InventoryConfig.ItemFilter filter = ModalInventory.InventoryConfig.ItemFilter.UnequipedCrew;
            ModalInventory.InventoryConfig config = new ModalInventory.InventoryConfig()
                .setItemFilter(filter)
                .setInteractionMode(ModalInventory.InventoryConfig.InteractionMode.InstantSelection)
                .setShowableSidePanelButton(ModalInventory.InventoryConfig.ShowableSidePanelButton.Recruit)
                .setSelectionCallback(crewChosenFromInventory)
                .setWindowMode(WindowMode.SidePanel)
                .setNumColumnsPerPage(3)
                .setNumItemsPerPage(Config.isBigScreen ? 15 : 9);
            (_tray.modal as ModalSidePanelFleet)._m = Game.CONTROLLER.modalLauncher.myItems(config);
        }

        private void captainChosenFromInventory(ParadigmRow crew)
        {
            // The lambda captures crew, so the callback knows which row became captain.
            Game.CONTROLLER.server.CaptainSwap(Game.CONTROLLER.contextFleet.who.defaultFleet, crew, (ServerRequest r) => { swapCaptainCallback(r, crew); }, null);
        }

        /// <summary>
        /// Closes the inventory, records the new captain and refills the whole panel.
        /// </summary>
        private void swapCaptainCallback(ServerRequest r, ParadigmRow crew)
        {
            closeInventory();
            (_tray.modal as ModalSidePanelFleet).captain = crew;
            (_tray.modal as ModalSidePanelFleet).fill();
        }

        private void crewChosenFromInventory(ParadigmRow crew)
        {
            // When the panel has no captain, the chosen crew member is added to the fleet as its
            // captain.
            bool captain = false;
            if ((_tray.modal as ModalSidePanelFleet).captain == null) { captain = true; }
            Game.CONTROLLER.server.FleetCrewAdd(Game.CONTROLLER.contextFleet.who.defaultFleet, crew, captain, (ServerRequest r) => { crewAddedCallback(r, crew); });
        }

        /// <summary>
        /// Closes the inventory and, in either branch, refills the whole panel.
        /// </summary>
        private void crewAddedCallback(ServerRequest r, ParadigmRow crew)
        {
            closeInventory();
            // If there wasn't already a captain, update the whole tray
            if ((_tray.modal as ModalSidePanelFleet).captain == null)
            {
                (_tray.modal as ModalSidePanelFleet).captain = crew;
                (_tray.modal as ModalSidePanelFleet).fill();
            }
            else
            {
                // This card's row and state are updated before the panel refill.
                _crew = crew;
                _state = CrewState.FULL;
                (_tray.modal as ModalSidePanelFleet).fill();
            }
        }

        /// <summary>
        /// On code "1" the removal succeeded: the card is cleared, the captain is cleared if the
        /// fleet data no longer has one, and the panel refills. On "-5" a message explains the
        /// captain can't be removed. Other codes change nothing.
        /// </summary>
        private void fillCallback(ServerRequest req)
        {
            if (req.parsed["code"].ToString() == "1")
            {
                _state = CrewState.EMPTY;
                ParadigmRow captainRow = Game.CONTROLLER.contextFleet.who.getCaptainOfCurrentFleet();
                if (captainRow == null)
                {
                    (_tray.modal as ModalSidePanelFleet).captain = null;
                }
                _crew = null;
                (_tray.modal as ModalSidePanelFleet).fill();
            }
            else if (req.parsed["code"].ToString() == "-5")
            {
                Game.CONTROLLER.modalLauncher.basicMessage(Stringuistics.get("ModalSidePanelFleet", "cannot_remove_captain"), null, null);
            }
        }

    }
}
