/*
 * Drives a side panel for one capital ship, with two pages that slide between each other. Page one
 * shows the ship's level, XP progress, hull fuse progress, computed DPS, plating and speed, and
 * dot rows of equipped, open and locked slots for each equipment category. Page two lists one
 * category's items as cards. The constructor builds the visual and calls fill, which looks up
 * widgets and wires handlers on its first run, then refreshes every readout from the ship row on
 * each run. Category buttons go through openPage2 to fill Page2Tray and slide left; the back
 * button refills page one before sliding right. Cards send add, remove and upgrade requests and
 * refill the tray in their callbacks, while the inventory modal opened for adding is kept in _m so
 * the panel can close it.
 */
using UnityEngine;
using System;
using System.Linq;

/// <summary>
/// Widget references below are found once in fill and reused on every later refresh.
/// </summary>
public class ModalSidePanelCs : Modal
{
    /// <summary>
    /// Ship row read by every refresh; the nested trays and cards also reach it through the
    /// enclosing panel.
    /// </summary>
    private ParadigmRow _ship;

    private PageSwapper _pageSwapper;

    private GameObject _weaponButton;
    private GameObject _platingButton;
    private GameObject _passiveButton;
    private GameObject _activeButton;

    private GameObject _page1;
    private GameObject _page2;

    private GameObject _backButton;
    private GameObject _levelUpButton;
    private GameObject _rarityUpButton;

    private UILabel _page2Title;
    private UILabel _platingValue;
    private UILabel _dpsValue;
    private UILabel _speedValue;
    private UILabel _shipLevel;
    private UILabel _shipName;
    private UILabel _hullText;

    private UIProgressBar _xpBar;

    private UISlider _platingBar;
    private UISlider _dpsBar;
    private UISlider _speedBar;
    private UISlider _rarityUpgradeBar;

    private Page2Tray _p2Tray;

    private EquipmentDotTray _weaponDots;
    private EquipmentDotTray _platingDots;
    private EquipmentDotTray _abilityDots;
    private EquipmentDotTray _passiveDots;
    private UISprite _icon;

    private GameObject _shipArrow;
    private GameObject _hullArrow;
    private GameObject _weaponArrow;
    private GameObject _platingArrow;
    private GameObject _passiveArrow;
    private GameObject _activeArrow;

    /// <summary>
    /// Fixed at construction; card constructors also read it through their tray's modal to destroy
    /// their own buttons.
    /// </summary>
    private bool _readOnly = false;
    /// <summary>
    /// Set by applyFlashingToItems when the active table shows the shared active arrow, so fill can
    /// skip the defense pass that would otherwise hide it again.
    /// </summary>
    private bool _activeArrowActivated = false;

    /// <summary>
    /// Guards the one-time lookup and handler wiring in fill; without it each refill would stack
    /// another copy of every click handler.
    /// </summary>
    private bool _firstFill = true;
    /// <summary>
    /// Inventory modal opened by a card's tapAdd; null until the first add tap.
    /// </summary>
    private ModalInventory _m;

    public ModalSidePanelCs(FleetHubBaySlot slot, bool readOnly)
    {
        _ship = slot.craftRow;
        _readOnly = readOnly;
        _windowMode = WindowMode.SidePanelFixedSize;

        // createVisual has to run before fill, because every lookup in fill starts from _visual.
        createVisual();
        fill();
    }

    private void fill()
    {
        // Runs once: caches widgets, builds the trays and attaches click handlers.
        if (_firstFill)
        {
            // The swapper works on the container that holds both pages; showPage1 and showPage2
            // slide between them.
            _pageSwapper = new PageSwapper(_visual.transform.Find("background/trayMaster/container").gameObject);

            _page1 = _visual.transform.Find("background/trayMaster/container/page1").gameObject;
            _page2 = _visual.transform.Find("background/trayMaster/container/page2").gameObject;

            _weaponButton = _page1.transform.Find("modWeapon/buttonAdd").gameObject;
            _platingButton = _page1.transform.Find("modPlating/buttonAdd").gameObject;
            _passiveButton = _page1.transform.Find("modPassive/buttonAdd").gameObject;
            _activeButton = _page1.transform.Find("modActive/buttonAdd").gameObject;

            _backButton = _page2.transform.Find("buttonBack").gameObject;
            _levelUpButton = _page1.transform.Find("ship/buttonUpgrade").gameObject;
            _rarityUpButton = _page1.transform.Find("hull/buttonUpgrade").gameObject;

            _shipArrow = _levelUpButton.transform.Find("arrow").gameObject;
            _hullArrow = _rarityUpButton.transform.Find("arrow").gameObject;
            _weaponArrow = _weaponButton.transform.Find("arrow").gameObject;
            _platingArrow = _platingButton.transform.Find("arrow").gameObject;
            _passiveArrow = _passiveButton.transform.Find("arrow").gameObject;
            _activeArrow = _activeButton.transform.Find("arrow").gameObject;

            _page2Title = _page2.transform.Find("textItemType").GetComponent<UILabel>();
            _shipLevel = _page1.transform.Find("ship/textShipLevel").GetComponent<UILabel>();
            _shipName = _page1.transform.Find("ship/textShipName").GetComponent<UILabel>();

            _platingValue = _page1.transform.Find("ship/platingReadOut/textLabelPlatingValue").GetComponent<UILabel>();
            _dpsValue = _page1.transform.Find("ship/dpsReadOut/textLabelDamageValue").GetComponent<UILabel>();
            _speedValue = _page1.transform.Find("ship/speedReadOut/textLabelSpeedValue").GetComponent<UILabel>();

            _hullText = _page1.transform.Find("hull/hullReadOut/textHullUpgrade").GetComponent<UILabel>();

            _platingBar = _page1.transform.Find("ship/platingReadOut/bar").GetComponent<UISlider>();
            _dpsBar = _page1.transform.Find("ship/dpsReadOut/bar").GetComponent<UISlider>();
            _speedBar = _page1.transform.Find("ship/speedReadOut/bar").GetComponent<UISlider>();
            _rarityUpgradeBar = _page1.transform.Find("hull/hullReadOut/bar").GetComponent<UISlider>();

            _xpBar = _page1.transform.Find("ship/shipXP/barXP").GetComponent<UIProgressBar>();

            _icon = first("iconShip", null).GetComponent<UISprite>();

            // One page-two tray is built here and refilled for whichever category is opened.
            _p2Tray = new Page2Tray(_page2.transform.Find("tray").gameObject, this);
            // Each column-based dot tray takes the table of items hosted by the ship and the
            // rarity column holding its slot count, and fills itself in its constructor.
            _weaponDots = new EquipmentDotTray(_page1.transform.Find("modWeapon/trayCount").gameObject,
                                               this,
                                               "capital_ship_weapons",
                                               "weapon_slots");

            _platingDots = new EquipmentDotTray(_page1.transform.Find("modPlating/trayCount").gameObject,
                                               this,
                                                "capital_ship_plating",
                                                "plating_slots");

            _passiveDots = new EquipmentDotTray(_page1.transform.Find("modPassive/trayCount").gameObject,
                                                this,
                                                "capital_ship_passives",
                                                 "passive_slots");

            // Ability dots use a fixed total of 2 with no rarity column, and count active and
            // defense items together, so equipping either kind fills the same two dots.
            _abilityDots = new EquipmentDotTray(_page1.transform.Find("modActive/trayCount").gameObject,
                                                this,
                                                2,
                                                "capital_ship_active",
                                                "capital_ship_defense");

            // Each add button opens page two for its category with a localized title; the Active
            // button also lists defense items, since fillType sends both to fillActives.
            UIEventListener.Get(_weaponButton).onClick += (GameObject o) => { openPage2(Page2Type.Weapon, Stringuistics.get("ModalSidePanelCs", "weapons_tab")); };
            UIEventListener.Get(_platingButton).onClick += (GameObject o) => { openPage2(Page2Type.Plating, Stringuistics.get("ModalSidePanelCs", "plating_tab")); };
            UIEventListener.Get(_passiveButton).onClick += (GameObject o) => { openPage2(Page2Type.Passive, Stringuistics.get("ModalSidePanelCs", "passive_tab")); };
            UIEventListener.Get(_activeButton).onClick += (GameObject o) => { openPage2(Page2Type.Active, Stringuistics.get("ModalSidePanelCs", "abilities_tab")); };

            // showPage1 calls fill first, so page one shows changes made on page two.
            UIEventListener.Get(_backButton).onClick += (GameObject o) => { showPage1(); };

            UIEventListener.Get(_levelUpButton).onClick += tapLevelUp;

            UIEventListener.Get(_rarityUpButton).onClick += tapRarityUp;

            UIButton iconShipButton = first("iconShip", null).GetComponent<UIButton>();

            // Only editable ships at rarity 5 or above get a tappable icon: with a skin set or
            // skins owned it closes this panel and opens the skinner context, otherwise it shows a
            // message.
            if (_ship.getInt("rarity") >= 5 && !_readOnly)
            {
                if (_ship.getInt("skin") > 0 || Game.ME.skinsInInventory > 0)
                {
                    iconShipButton.onClick.Add(new EventDelegate(() => 
                    {
                        this.close();
                        new ContextLoader(Context.CONTEXT_MODE.SHIP_SKINNER, _ship); 
                    }));
                }
                else
                {
                    iconShipButton.onClick.Add(new EventDelegate(() => { Game.CONTROLLER.modalLauncher.basicMessage(Stringuistics.get("ModalSidePanelCs", "no_skins"), null, null); }));
                }
            }
            else
            {
                // Below that rarity, or read-only, the skin button and the icon's collider are
                // removed, so the icon can't be tapped.
                NGUITools.Destroy(first("skinButton", null));
                NGUITools.Destroy(iconShipButton.GetComponent<BoxCollider>());
            }
        }

        // From here on the code runs on every fill, refreshing text and bars from the current ship
        // row.
        _hullText.text = "Hull Upgrade (" + TypeSelect.select("rarities", _ship.getInt("rarity")).getString("name", true) + ")";

        _shipName.text = TypeSelect.select("capital_ship_rarities", _ship.getInt("rarity")).getString("name", true);
        _shipName.color = Helpers.stringToColor(TypeSelect.select("rarities", _ship.getInt("rarity")).getString("text_color"));

        // Shown as current level over the level_functions row-60 value, which the rest of this
        // class uses as the level cap.
        _shipLevel.text = "Lv. " + _ship.getString("level") + "/" + TypeSelect.select("level_functions", 60).getString("level_func");
        // Fuse count over 6 as a bar fraction; for example 3 fuses gives 0.5.
        _rarityUpgradeBar.value = (float)(_ship.getInt("fuses")) / 6.0f;

        _icon.spriteName = IconFetcher.getAtlasAndImage(_ship).spriteName;


        if (!_readOnly)
        {
            // The ship and hull arrows are touched only here, so read-only mode never reaches them
            // after their buttons are destroyed below.
            applyFlashingToHost();
            applyFlashingToHull();
            applyFlashingToItems(_weaponArrow, "capital_ship_weapons", 16);
            applyFlashingToItems(_platingArrow, "capital_ship_plating", 16);
            applyFlashingToItems(_passiveArrow, "capital_ship_passives", 15);
            // Reset before the active pass: if that pass finds an upgradable active item the flag
            // turns true and the defense pass is skipped, since both share one arrow and a defense
            // pass with nothing to upgrade would hide it.
            _activeArrowActivated = false;
            applyFlashingToItems(_activeArrow, "capital_ship_active", 15);
            if (!_activeArrowActivated){
                applyFlashingToItems(_activeArrow, "capital_ship_defense", 15);
            }
        }
        else
        {
            // The ship and hull arrows need no hiding here because their buttons are destroyed
            // below in this mode.
            NGUITools.SetActive(_weaponArrow, false);
            NGUITools.SetActive(_platingArrow, false);
            NGUITools.SetActive(_passiveArrow, false);
            NGUITools.SetActive(_activeArrow, false);
        }

        fillXpBar();

        fillLevelBars();
        // Dot trays are refilled each time so equip and rarity changes made elsewhere show up.
        _weaponDots.fill();
        _platingDots.fill();
        _abilityDots.fill();
        _passiveDots.fill();


        if (_readOnly)
        {
            // Removed after the handlers were wired, so read-only ships show no level or hull
            // upgrade buttons.
            UnityEngine.Object.Destroy(_levelUpButton);
            UnityEngine.Object.Destroy(_rarityUpButton);
        }

        _firstFill = false;
    }

    /// <summary>
    /// Page one slides out to the left while page two slides in.
    /// </summary>
    private void showPage2()
    {
        _pageSwapper.transitionSlideLeft(_page1, _page2, 810);
    }

    /// <summary>
    /// Refill first so the stat readouts and dot counts match any equip changes made on page two
    /// before the page returns.
    /// </summary>
    private void showPage1()
    {
        fill();
        _pageSwapper.transitionSlideRight(_page2, _page1, 810);
    }

    /// <summary>
    /// The arrow stays visible either way; only its scale and alpha tweens start or stop depending
    /// on canHostLevelUp.
    /// </summary>
    private void applyFlashingToHost()
    {
        TweenScale scale = _shipArrow.GetComponent<TweenScale>();
        TweenAlpha alpha = first("iconArrow", _shipArrow).GetComponent<TweenAlpha>();

        if (!canHostLevelUp())
        {
            scale.enabled = false;
            alpha.enabled = false;
        }
        else
        {
            scale.enabled = true;
            alpha.enabled = true;
        }
    }

    /// <summary>
    /// True when the ship is below the cap and its XP plus the count of "capital_ships" in the
    /// XPCalculator inventory strictly exceeds the floored row-56 function at the next level; for
    /// example xp 100 plus 20 ships against 110 gives true, while exactly 110 gives false.
    /// </summary>
    private bool canHostLevelUp()
    {
        string levelPowerString = TypeSelect.select("level_functions", 56).getString("level_func");
        XPCalculator myShipCheck = Game.CONTROLLER.contextFleet.getModule<XPCalculator>();

        // At the cap there is no next level to reach, so the arrow stays still.
        if (_ship.getInt("level") == TypeSelect.select("level_functions", 60).getInt("level_func"))
        {
            return false;
        }

        int playerShipXp = _ship.getInt("xp");
        // The next level is clamped to the cap before the cost function runs.
        int nextLevelRequired = Mathf.FloorToInt(Functions.run(levelPowerString, Math.Min(_ship.getInt("level") + 1, TypeSelect.select("level_functions", 60).getInt("level_func"))));
        int numShipsToConsume = 0;

        // A missing key counts as zero ships.
        if (myShipCheck.inventory.ContainsKey("capital_ships"))
        {
            numShipsToConsume = myShipCheck.inventory["capital_ships"]; 
        }

        if (playerShipXp + numShipsToConsume > nextLevelRequired)
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Shows the arrow if any item of this table hosted by the ship can be upgraded with the given
    /// currency id, stopping at the first match, and hides it otherwise.
    /// </summary>
    private void applyFlashingToItems(GameObject arrow, string tableName, int currency = 15)
    {
        bool hideArrow = true;
        TweenAlpha alpha = first("iconArrow", arrow).GetComponent<TweenAlpha>();
        TweenAlpha alpha2 = first("iconCurrency", arrow).GetComponent<TweenAlpha>();

        // Rows whose host column equals this ship's id.
        var slots = Game.CONTROLLER.contextFleet.who[tableName].where("host", _ship.getInt("id"), "=");

        foreach (var capitalItem in slots)
        {
            if (canItemLevelUp(capitalItem, currency))
            {
                NGUITools.SetActive(arrow, true);

                hideArrow = false;

                break;
            }
        }

        if (hideArrow)
        {
            NGUITools.SetActive(arrow, false);
        }
        else
        {
            // Records the hit so fill skips the defense pass that shares this arrow.
            if (tableName == "capital_ship_active")
            {
                _activeArrowActivated = true;
            }
        }
    }

    /// <summary>
    /// False at max_upgrade; otherwise the cost function at the next upgrade level, floored, is
    /// compared with the currency balance, so upgrade 3 costing 250.7 at level 4 needs a balance of
    /// at least 250.
    /// </summary>
    private bool canItemLevelUp(ParadigmRow item, int currency)
    {
        int currentLevel = item.getInt("upgrade");
        int maxLevel = item.type().getInt("max_upgrade");

        string costFunc = item.type().getString("upgrade_cost_func");

        if (currentLevel == maxLevel)
        {
            return false;
        }

        int currencyAmount = Game.CONTROLLER.contextFleet.who.currency(currency);

        int costNeeded = Mathf.FloorToInt(Functions.run(costFunc, currentLevel + 1));

        if (costNeeded <= currencyAmount)
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// The hull arrow's tweens are always switched off, whatever the ship's state.
    /// </summary>
    private void applyFlashingToHull()
    {
        TweenScale scale = _hullArrow.GetComponent<TweenScale>();
        TweenAlpha alpha = first("iconArrow", _hullArrow).GetComponent<TweenAlpha>();

        scale.enabled = false;
        alpha.enabled = false;
    }

    /// <summary>
    /// The title is set and the tray filled before the slide starts, so page two arrives already
    /// populated.
    /// </summary>
    private void openPage2(Page2Type type, string title)
    {
        _page2Title.text = title;
        _p2Tray.fillType(type);

        showPage2();
    }

    /// <summary>
    /// At or above the cap only a message is shown; otherwise the upgrade modal gets fill as its
    /// callback so the panel refreshes after it.
    /// </summary>
    private void tapLevelUp(GameObject tappedObject)
    {

        if (_ship.getInt("level") >= TypeSelect.select("level_functions", 60).getInt("level_func"))
        {
            Game.CONTROLLER.modalLauncher.basicMessage(Stringuistics.get("ModalSidePanelCs", "cs_level_limit"), null, null);
        }
        else
        {
            Game.CONTROLLER.modalLauncher.inventoryUpgrade(_ship, fill, false);
        }
    }

    /// <summary>
    /// Rarity 5 is the top here, so further hull upgrades only show a message; otherwise the rarity
    /// modal's callback refills the panel whatever bool it passes.
    /// </summary>
    private void tapRarityUp(GameObject tappedObject)
    {
        if (_ship.getInt("rarity") >= 5)
        {
            Game.CONTROLLER.modalLauncher.basicMessage(Stringuistics.get("ModalSidePanelCs", "cs_upgrade_rarity_limit"), null, null);
        }

        else
            Game.CONTROLLER.modalLauncher.capitalShipRarity(_ship, (bool b) => { fill(); });
        
    }

    /// <summary>
    /// The bar shows progress between the current level's threshold and the next, using the row-56
    /// function; for example level 3 with thresholds 200 and 500 and xp 350 gives (350 - 200) / 300
    /// = 0.5.
    /// </summary>
    private void fillXpBar()
    {
        string potpower = TypeSelect.select("level_functions", 56).getString("level_func");
        int max_level = TypeSelect.select("level_functions", 60).getInt("level_func");

        int xp = _ship.getInt("xp");
        int myCurrentLevel = _ship.getInt("level");

        float baseLevel = Mathf.Floor(Functions.run(potpower, myCurrentLevel));
        float nextMyLevel = Mathf.Floor(Functions.run(potpower, Math.Min(myCurrentLevel + 1, max_level)));

        // Level 1 starts from zero XP instead of the function's value at level 1.
        if (myCurrentLevel == 1)
        {
            baseLevel = 0;
        }

        float percent = (xp - baseLevel) / (nextMyLevel - baseLevel);
        // The lower clamp keeps a sliver of bar visible even at zero progress, and the upper clamp
        // stops overflow past full.
        percent = Mathf.Clamp(percent, 0.01f, 1f);

        _xpBar.value = percent;
    }

    /// <summary>
    /// Base DPS, plating and speed come from the ship's rarity row functions at its level; hosted
    /// weapons add DPS and hosted plating adds plating, while speed gets no item bonus.
    /// </summary>
    private void fillLevelBars()
    {
        int level = _ship.getInt("level");

        TypeRow<string, object> rank = TypeSelect.select("capital_ship_rarities", _ship.getInt("rarity"));
        // The cap row is the first max_craft_stats row for type CAPITAL at the ship's rarity, and
        // it scales all three bars.
        TypeRow<string, object> cap = TypeSelect.select("max_craft_stats").where("type", "CAPITAL", "=")
                                                                           .where("rarity", _ship.getInt("rarity"), "=")
                                                                           .first();

        float totalDps = Functions.run(rank.getString("base_damage"), level);
        float totalPlating = Functions.run(rank.getString("base_plating"), level);
        float totalSpeed = Functions.run(rank.getString("speed_func"), level);

        // Each weapon's fire rate comes from its own freq_func at its upgrade level before
        // SubVitals turns damage, upgrade and rate into DPS.
        foreach (ParadigmRow weapon in Game.CONTROLLER.contextFleet.who["capital_ship_weapons"].where("host", _ship.getInt("id"), "="))
        {
            float freq = Functions.run(weapon.getString("freq_func"), weapon.getInt("upgrade"));
            totalDps += SubVitals.CapitalShipDPSTrueAmount(Convert.ToSingle(weapon.getString("damage")),
                                                             weapon.getInt("upgrade"),
                                                             freq);
        }

        foreach (ParadigmRow plate in Game.CONTROLLER.contextFleet.who["capital_ship_plating"].where("host", _ship.getInt("id"), "="))
        {
            totalPlating += SubVitals.CapitalShipPlatingTrueAmount(plate.getInt("plating"), plate.getInt("upgrade"));
        }
        // DPS is shown with two decimals; plating and speed use default formatting.
        _dpsValue.text = totalDps.ToString("f2");
        _platingValue.text = totalPlating.ToString();
        _speedValue.text = totalSpeed.ToString();

        // Each bar is the total over its cap, so a total of 45 against a max_dps of 90 fills half
        // the bar.
        _dpsBar.value = totalDps / cap.getInt("max_dps");
        _platingBar.value = totalPlating / cap.getInt("max_plating");
        _speedBar.value = totalSpeed / cap.getInt("max_speed");
    }

    /// <summary>
    /// Closes the inventory only if one was opened and isn't closed yet, so repeat calls do
    /// nothing.
    /// </summary>
    private void closeInventory()
    {
        if (_m != null && !_m.closed)
        {
            _m.close();
        }
    }

    /// <summary>
    /// The inventory closes first, then the tray is disposed, which also stops its jiggle timer,
    /// then the base modal closes.
    /// </summary>
    public override void close()
    {
        closeInventory();

        _p2Tray.dispose();

        base.close();
    }

    /// <summary>
    /// Full marks a filled slot, Empty an unlocked open slot, Locked a slot that needs a higher
    /// rarity; both the dot and card chicklets use it.
    /// </summary>
    public enum LockState { Full, Empty, Locked }

    /// <summary>
    /// No button opens Defense directly; it is set on defense cards built by fillActives.
    /// </summary>
    public enum Page2Type { Weapon, Plating, Passive, Active, Defense }

    /// <summary>
    /// Page-two list of item cards for one category, rebuilt on each fillType call.
    /// </summary>
    public class Page2Tray : Tray
    {
        private ModalSidePanelCs _m;

        private ParadigmRow _capShip;
        private TypeTable _rarities;

        private TickingTimer _jiggleTimer;

        public Page2Tray(GameObject tray, ModalSidePanelCs m) : base(tray, m)
        {
            _m = m;
            _capShip = _m._ship;
            // The whole rarity table is kept so fillUnlockColumn can read slot columns for the
            // current and every higher rarity.
            _rarities = TypeSelect.select("capital_ship_rarities");
        }

        public ParadigmRow capShip
        {
            get { return _capShip; }
        }

        /// <summary>
        /// Active and Defense both go to fillActives, so a defense card's refresh rebuilds both
        /// columns.
        /// </summary>
        public void fillType(Page2Type type)
        {
            if (type == Page2Type.Weapon)
                fillWeapons();
            else if (type == Page2Type.Plating)
                fillPlating();
            else if (type == Page2Type.Active || type == Page2Type.Defense) 
                fillActives();
            else if (type == Page2Type.Passive)
                fillPassives();

            // The panel is marked dirty after the cards change so it redraws them.
            visual.GetComponent<UIPanel>().SetDirty();

            // The timer runs ghostJiggle and killTimer as its callbacks; killTimer disposes it and
            // clears the field.
            _jiggleTimer = new TickingTimer(0.1f, 20, killTimer, ghostJiggle);
        }

        private void killTimer()
        {
            if (_jiggleTimer != null)
            {
                _jiggleTimer.dispose();
                _jiggleTimer = null;
            }
        }

        /// <summary>
        /// Moves the scroll view one unit and straight back, so its net position is unchanged.
        /// </summary>
        private void ghostJiggle()
        {
            visual.transform.Find("touch").gameObject.GetComponent<UIDragScrollView>().scrollView.MoveRelative(Vector3.one);
            visual.transform.Find("touch").gameObject.GetComponent<UIDragScrollView>().scrollView.MoveRelative(Vector3.one * -1);
        }

        private void fillWeapons()
        {
            clear();
            fillUnlockColumn("capital_ship_weapons", "weapon_slots", Page2Type.Weapon);
        }

        /// <summary>
        /// One clear, then the active column followed by the defense column, so both share the
        /// tray.
        /// </summary>
        private void fillActives()
        {
            clear();
            fillUnlockColumn("capital_ship_active", "active_slots", Page2Type.Active);
            fillUnlockColumn("capital_ship_defense", "defense_slots", Page2Type.Defense);
        }

        private void fillPlating()
        {
            clear();
            fillUnlockColumn("capital_ship_plating", "plating_slots", Page2Type.Plating);
        }

        private void fillPassives()
        {
            clear();
            fillUnlockColumn("capital_ship_passives", "passive_slots", Page2Type.Passive);
        }

        /// <summary>
        /// Adds Full cards for hosted items, Empty cards for the remaining unlocked slots, then
        /// Locked cards for the slots each higher rarity adds over the one before.
        /// </summary>
        private void fillUnlockColumn(string tableName, string columnName, Page2Type type)
        {
            int rarity = _capShip.getInt("rarity");

            var ship_items = Game.CONTROLLER.contextFleet.who[tableName].where("host", _capShip.getInt("id"), "=");
            int slotsAvailible = _rarities[rarity].getInt(columnName);
            int childCount = 0;

            foreach (ParadigmRow item in ship_items)
            {
                addChicklet(new ChickletCapitalItem(this, item, type, LockState.Full));
                childCount++;
            }

            // With more items than slots the bound is zero or negative, so no empty cards appear.
            for (int i = 0; i < (slotsAvailible - childCount); i++)
            {
                addChicklet(new ChickletCapitalItem(this, null, type, LockState.Empty));
            }

            // For example at rarity 2 with 2 slots and 1 item, where rarities 3, 4 and 5 allow 3,
            // 3 and 4, this yields one Full, one Empty, one Locked tagged rarity 3 and one tagged
            // rarity 5.
            for (int i = rarity + 1; i <= 5; i++)
            {
                int slots = _rarities[i.ToString()].getInt(columnName);

                for (int j = 0; j < slots - slotsAvailible; j++)
                {
                    addChicklet(new ChickletCapitalItem(this, null, type, LockState.Locked, i));
                }

                // Carried forward so the next rarity only adds its own extra slots.
                slotsAvailible = slots;
            }
        }

        /// <summary>
        /// Base cleanup runs first, then the jiggle timer is stopped.
        /// </summary>
        public override void dispose()
        {
            base.dispose();
            killTimer();
        }
    }

    /// <summary>
    /// Row of dots on page one: one per slot, shown as filled, open or locked.
    /// </summary>
    public class EquipmentDotTray : Tray
    {
        private ModalSidePanelCs _csModal;
        /// <summary>
        /// Unlocked and max counts are either fixed by the forced-total constructor or reread from
        /// the rarity table on each fill.
        /// </summary>
        private int _numUnlocked = 0;
        private int _numMax = 0;
        private int _numEquipped = 0;
        private string[] _tableNames;
        private string _colName;

        /// <summary>
        /// Single-table tray whose slot counts come from the named rarity column, and which fills
        /// itself right away.
        /// </summary>
        public EquipmentDotTray(GameObject tray, ModalSidePanelCs csModal, string tableName, string slotAmountColName) : base(tray, csModal)
        {
            _csModal = csModal;
            _colName = slotAmountColName;

            _tableNames = new string[1];
            _tableNames[0] = tableName;

            fill();
        }

        /// <summary>
        /// Fixed-count tray over several tables; _colName stays null, so fill never overwrites the
        /// forced counts.
        /// </summary>
        public EquipmentDotTray(GameObject tray, ModalSidePanelCs csModal, int forceTotal, params string[] tableNames) : base(tray, csModal)
        {
            _csModal = csModal;
            _numUnlocked = forceTotal;
            _numMax = forceTotal;
            _tableNames = tableNames;
            fill();
        }

        /// <summary>
        /// For example rarity column 2, top-rarity column 4 and 1 equipped gives 1 filled, 1 open
        /// and 2 locked dots; if equipped exceeds unlocked, no open dots appear.
        /// </summary>
        public override void fill()
        {
            clear();

            base.fill();

            _numEquipped = 0;

            // Rereading on every fill lets a rarity upgrade unlock dots without rebuilding the
            // tray.
            if (_colName != null)
            {
                // The current rarity sets how many slots are unlocked, and rarity 5 sets the most
                // the ship can ever have.
                _numUnlocked = TypeSelect.select("capital_ship_rarities", _csModal._ship.getInt("rarity")).getInt(_colName);
                _numMax = TypeSelect.select("capital_ship_rarities", 5).getInt(_colName);
            }

            // Equipped items are summed across every table, which is how the ability tray counts
            // active and defense together.
            foreach (string table in _tableNames)
            {
                _numEquipped += Game.CONTROLLER.contextFleet.who[table].where("host", _csModal._ship.getInt("id"), "=").count;
            }

            for (int i = 0; i < _numEquipped; i++)
            {
                addChicklet(new ChickletEquipmentDots(this, LockState.Full));
            }

            for (int i = 0; i < (_numUnlocked - _numEquipped); i++)
            {
                addChicklet(new ChickletEquipmentDots(this, LockState.Empty));
            }

            for (int i = 0; i < (_numMax - _numUnlocked); i++)
            {
                addChicklet(new ChickletEquipmentDots(this, LockState.Locked));
            }
        }
    }

    /// <summary>
    /// Turns on exactly one of the three child sprites, matching the state.
    /// </summary>
    public class ChickletEquipmentDots : Chicklet
    {
        public ChickletEquipmentDots(Tray tray, LockState state) : base("chickletSidePanelCsDot", tray)
        {
            first("locked", null).SetActive(state == LockState.Locked);
            first("empty", null).SetActive(state == LockState.Empty);
            first("filled", null).SetActive(state == LockState.Full);
        }
    }

    /// <summary>
    /// One card on page two; item is null for Empty and Locked cards.
    /// </summary>
    public class ChickletCapitalItem : Chicklet
    {
        private LockState _state;
        private Page2Type _chickletType;
        private ParadigmRow _item;

        private GameObject _full;
        private GameObject _empty;
        private GameObject _lock;
        private GameObject _buttonUpgrade;
        private GameObject _buttonRemove;
        private GameObject _buttonAdd;

        private UILabel _title;
        private UILabel _dps;
        private UILabel _range;
        private UILabel _passiveName;
        private UILabel _bonuseffect;
        private UILabel _plating;

        private UISprite _icon;
        private UISprite _frame;

        private UIProgressBar _abilityLevelBar;

        private GameObject _arrow;
        private TweenScale _tweenScale;
        private TweenAlpha _tweenAlpha;

        /// <summary>
        /// rarityOverride above zero styles a Locked card with the rarity that unlocks it; Full
        /// cards take rarity styling from their item.
        /// </summary>
        public ChickletCapitalItem(Tray tray, ParadigmRow item, Page2Type t, LockState state, int rarityOverride = 0) : base("chickletSidePanelCsItem", tray)
        {
            _chickletType = t;
            _state = state;
            _item = item;

            _full = _visual.transform.Find("full").gameObject;
            _empty = _visual.transform.Find("empty").gameObject;
            _lock = _visual.transform.Find("lock").gameObject;
            _buttonUpgrade = first("buttonUpgrade", _full);
            _buttonRemove = first("buttonRemove", _full);
            _buttonAdd = first("buttonUpgrade", _empty);

            // Title and frame are looked up under the child group that matches the state, while
            // the stat labels are looked up with a null root.
            GameObject root = getActiveRoot();

            _title = first("itemName", root).GetComponent<UILabel>();
            _frame = first("frame", root).GetComponent<UISprite>();
            _dps = first("textLabelDamageValue", null).GetComponent<UILabel>();
            _range = first("textLabelRangeValue", null).GetComponent<UILabel>();
            _plating = first("textLabelPlatingValue", null).GetComponent<UILabel>();
            _passiveName = first("textAbilityType", null).GetComponent<UILabel>();
            _bonuseffect = first("itemAbilityDescription", null).GetComponent<UILabel>();
            _icon = first("iconItem", null).GetComponent<UISprite>();
            _abilityLevelBar = first("barLevel", null).GetComponent<UIProgressBar>();

            // Only the group for this state stays active.
            _full.SetActive(state == LockState.Full);
            _empty.SetActive(state == LockState.Empty);
            _lock.SetActive(state == LockState.Locked);

            // The arrow is found under the full group's upgrade button, and its tweens are what
            // applyFlashingToAbility can turn off.
            _arrow = _buttonUpgrade.transform.Find("arrow").gameObject;
            _tweenScale = _arrow.GetComponent<TweenScale>();
            _tweenAlpha = first("iconArrow", _arrow).GetComponent<TweenAlpha>();

            // Handlers are attached to all three buttons whatever the state; read-only mode
            // destroys the buttons afterwards.
            UIEventListener.Get(_buttonRemove).onClick += tapRemove;
            UIEventListener.Get(_buttonUpgrade).onClick += tapUpgrade;
            UIEventListener.Get(_buttonAdd).onClick += tapAdd;

            if (rarityOverride > 0)
            {
                fillRaritySpecific(rarityOverride);
            }

            // Full cards take the item's icon and rarity styling first, then the readouts for
            // their category.
            if (state == LockState.Full)
            {
                fillCommon();

                if (_chickletType == Page2Type.Weapon)
                {
                    fillWeapon();
                }

                else if (_chickletType == Page2Type.Active)
                {
                    fillActive();
                }
                else if (_chickletType == Page2Type.Defense)
                {
                    fillDefensive();
                }

                else if (_chickletType == Page2Type.Passive)
                {
                    fillPassive();
                }

                else if (_chickletType == Page2Type.Plating)
                {
                    fillPlating();
                }
            }
            else if (state == LockState.Empty)
            {
                // Open slots get a specific title only for the two ability kinds.
                if (_chickletType == Page2Type.Active)
                {
                    _title.text = Stringuistics.get("ModalSidePanelCs", "active_ability_open_slot");
                }
                else if (_chickletType == Page2Type.Defense)
                {
                    _title.text = Stringuistics.get("ModalSidePanelCs", "defensive_ability_open_slot");
                }
            }

            // In read-only mode the card keeps its readouts but loses every action button.
            if (((_tray.modal as ModalSidePanelCs))._readOnly)
            {
                UnityEngine.Object.Destroy(_buttonUpgrade);
                UnityEngine.Object.Destroy(_buttonRemove);
                UnityEngine.Object.Destroy(_buttonAdd);
            }
        }

        /// <summary>
        /// Maps the state to its child group; null only if the state matches none of the three.
        /// </summary>
        private GameObject getActiveRoot()
        {
            if (_state == LockState.Full)
            {
                return _full;
            }

            if (_state == LockState.Empty)
            {
                return _empty;
            }

            if (_state == LockState.Locked)
            {
                return _lock;
            }

            return null;
        }

        /// <summary>
        /// Only ever turns the tweens off, so they stay in whatever state the prefab set when an
        /// upgrade is affordable.
        /// </summary>
        private void applyFlashingToAbility(int currency = 15)
        {
            if (!abilityCanLevelUp(currency))
            {
                _tweenScale.enabled = false;
                _tweenAlpha.enabled = false;
            }
        }

        /// <summary>
        /// Same check as the panel's canItemLevelUp: false at max_upgrade, else the floored
        /// next-level cost against the balance of the given currency id.
        /// </summary>
        private bool abilityCanLevelUp(int currency = 15)
        {
            int currentLevel = _item.getInt("upgrade");
            int maxLevel = _item.type().getInt("max_upgrade");

            string costFunc = _item.type().getString("upgrade_cost_func");

            if (currentLevel == maxLevel)
            {
                return false;
            }

            int currencyAmount = Game.CONTROLLER.contextFleet.who.currency(currency);

            int costNeeded = Mathf.FloorToInt(Functions.run(costFunc, currentLevel + 1));

            if (costNeeded <= currencyAmount)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// The frame sprite is "item" followed by the rarity name; Locked cards also get unlock
        /// text built from that name.
        /// </summary>
        private void fillRaritySpecific(int rarity)
        {
            string raritySpriteName = TypeSelect.select("rarities", rarity).getString("name", true);

            _frame.spriteName = "item" + raritySpriteName;
            _title.color = Helpers.stringToColor(TypeSelect.select("rarities", rarity).getString("text_color"));

            if (_state == LockState.Locked)
            {
                GameObject unlockText = _lock.transform.Find("textUnlock").gameObject;
                unlockText.GetComponent<UILabel>().text = Stringuistics.get("ModalSidePanelCs", "unlock_rarity", raritySpriteName);
            }
        }

        /// <summary>
        /// The icon's atlas and sprite both come from the item row.
        /// </summary>
        private void fillCommon()
        {
            IconFetcher.AtlasAndImage stay = IconFetcher.getAtlasAndImage(_item);
            _icon.atlas = stay.atlas;
            _icon.spriteName = stay.spriteName;

            fillRaritySpecific(_item.getInt("rarity"));
        }

        /// <summary>
        /// Range and fire rate use the item's upgrade level; the bonus line is filled only when the
        /// item has a nonzero ability.
        /// </summary>
        private void fillWeapon()
        {
            applyFlashingToAbility(16);

            TypeRow<string, object> weapon = TypeSelect.select("capital_ship_weapons", _item.getInt("type"));

            float range = Functions.run(weapon.getString("range_func"), _item.getInt("upgrade"));
            float freq = Functions.run(weapon.getString("freq_func"), _item.getInt("upgrade"));
            float damage = Convert.ToSingle(_item.getString("damage"));

            _range.text = range.ToString("F2");
            _dps.text = SubVitals.CapitalShipDPSTrueAmount(damage, _item.getInt("upgrade"), freq).ToString("F2");
            _bonuseffect.text = _item.getInt("ability") > 0 ? Functions.abilityDescription(_item.getInt("ability"), _item.getInt("upgrade")) : string.Empty;

            // Weapons hide the plating readout and ability-type label, leaving DPS and range.
            first("platingReadOut", null).SetActive(false);
            _passiveName.gameObject.SetActive(false);

            setCurrencyIcon(98);
            setLevelAndTitle(weapon);
        }

        /// <summary>
        /// Plating cards hide DPS and range and show the upgraded plating value from SubVitals.
        /// </summary>
        private void fillPlating()
        {
            applyFlashingToAbility(16);

            TypeRow<string, object> weapon = TypeSelect.select("capital_ship_plating", _item.getInt("type"));
            first("dpsReadOut", null).SetActive(false);
            first("rangeReadOut", null).SetActive(false);
            _passiveName.gameObject.SetActive(false);

            _bonuseffect.text = _item.getInt("ability") > 0 ? Functions.abilityDescription(_item.getInt("ability"), _item.getInt("upgrade")) : string.Empty;
            _plating.text = SubVitals.CapitalShipPlatingTrueAmount(_item.getInt("plating"), _item.getInt("upgrade")).ToString();

            setCurrencyIcon(99);
            setLevelAndTitle(weapon);
        }

        /// <summary>
        /// The ability row is found through the capital_ship_active type's ability column, and its
        /// id drives the description at the current upgrade.
        /// </summary>
        private void fillActive()
        {
            applyFlashingToAbility();

            TypeRow<string, object> active = TypeSelect.select("abilities", TypeSelect.select("capital_ship_active", _item.getInt("type")).getInt("ability"));

            first("dpsReadOut", null).SetActive(false);
            first("rangeReadOut", null).SetActive(false);
            first("platingReadOut", null).SetActive(false);

            _passiveName.text = Stringuistics.get("ModalSidePanelCs", "active_ability_name");
            _bonuseffect.text = Functions.abilityDescription(active.getInt("id"), _item.getInt("upgrade"));

            setCurrencyIcon(95);
            setLevelAndTitle(active);
        }

        /// <summary>
        /// Same layout as actives, reading the capital_ship_defense type with its own label and
        /// currency row.
        /// </summary>
        private void fillDefensive()
        {
            applyFlashingToAbility(15);

            TypeRow<string, object> active = TypeSelect.select("abilities", TypeSelect.select("capital_ship_defense", _item.getInt("type")).getInt("ability"));

            first("dpsReadOut", null).SetActive(false);
            first("rangeReadOut", null).SetActive(false);
            first("platingReadOut", null).SetActive(false);

            _passiveName.text = Stringuistics.get("ModalSidePanelCs", "defensive_ability_name");
            _bonuseffect.text = Functions.abilityDescription(active.getInt("id"), _item.getInt("upgrade"));

            setCurrencyIcon(97);
            setLevelAndTitle(active);
        }

        /// <summary>
        /// Same layout as actives, reading the capital_ship_passives type with its own label and
        /// currency row.
        /// </summary>
        private void fillPassive()
        {
            applyFlashingToAbility();

            TypeRow<string, object> passive = TypeSelect.select("abilities", TypeSelect.select("capital_ship_passives", _item.getInt("type")).getInt("ability"));

            first("dpsReadOut", null).SetActive(false);
            first("rangeReadOut", null).SetActive(false);
            first("platingReadOut", null).SetActive(false);

            _passiveName.text = Stringuistics.get("ModalSidePanelCs","passive_ability_name");
            _bonuseffect.text = Functions.abilityDescription(passive.getInt("id"), _item.getInt("upgrade"));

            setCurrencyIcon(96);
            setLevelAndTitle(passive);
        }

        /// <summary>
        /// Two-step lookup: the level_functions row's value is a currency id, and that currency's
        /// icon is shown on the upgrade button.
        /// </summary>
        private void setCurrencyIcon(int levelFuncId)
        {
            UISprite currancyIcon = _buttonUpgrade.transform.Find("iconCurrency").GetComponent<UISprite>();
            currancyIcon.spriteName = TypeSelect.select("currencies", TypeSelect.select("level_functions", levelFuncId).getInt("level_func")).getString("icon");
        }

        /// <summary>
        /// Bar is upgrade over max_upgrade, so 3 of 10 gives 0.3 and a title like name(3); the
        /// float casts keep any level below max from becoming 0.
        /// </summary>
        private void setLevelAndTitle(TypeRow<string, object> typeRow)
        {
            int current_level = _item.getInt("upgrade");
            int max_level = _item.type().getInt("max_upgrade");

            float xp_subtotal = (float)current_level / (float)max_level;

            _abilityLevelBar.value = xp_subtotal;
            _title.text = typeRow.getString("name", true) + "(" + current_level + ")";
        }

        /// <summary>
        /// Rebuilds the whole tray for this card's type; for a defense card that rebuilds both
        /// ability columns.
        /// </summary>
        private void fillCallback()
        {
            (_tray as Page2Tray).fillType(_chickletType);
        }

        /// <summary>
        /// The item's row set name is sent with it; when the server answers, the inventory closes
        /// and the tray is rebuilt.
        /// </summary>
        private void equipChosenFromInventory(ParadigmRow equip)
        {
            Game.CONTROLLER.server.CapitalItemAdd((_tray as Page2Tray).capShip, 
                                                  equip.rowSet.name, 
                                                  equip, 
                                                  (ServerRequest s) => 
            { 
                (((_tray as Page2Tray).modal as ModalSidePanelCs)).closeInventory(); 
                fillCallback();
            });
        }

        /// <summary>
        /// The tray is rebuilt from fleet data when the server answers, turning this card into an
        /// open slot if the removal went through.
        /// </summary>
        private void tapRemove(GameObject tappedObject)
        { 
            Game.CONTROLLER.server.CapitalItemRemove((_tray as Page2Tray).capShip, _item.rowSet.name, _item, (ServerRequest r) => { fillCallback(); });
        }

        /// <summary>
        /// Maps the card type to an inventory mode, with Weaponry as the default when no type
        /// matches.
        /// </summary>
        private void tapAdd(GameObject tappedObject)
        {
            ModalShipCapitalModification.MultiMode mode = ModalShipCapitalModification.MultiMode.Weaponry;
            if (_chickletType == Page2Type.Weapon)
            {
                mode = ModalShipCapitalModification.MultiMode.Weaponry;
            }
            else if (_chickletType == Page2Type.Active)
            {
                mode = ModalShipCapitalModification.MultiMode.Active;
            }
            else if (_chickletType == Page2Type.Defense)
            {
                mode = ModalShipCapitalModification.MultiMode.Defense_Active;
            }
            else if (_chickletType == Page2Type.Passive)
            {
                mode = ModalShipCapitalModification.MultiMode.Passive;
            }
            else if (_chickletType == Page2Type.Plating)
            {
                mode = ModalShipCapitalModification.MultiMode.Plating;
            }

            var filter = ModalInventory.InventoryConfig.ItemFilter.equipToCs;

            // Instant selection sends the chosen row to equipChosenFromInventory; pages are 3
            // columns by 5 rows on big screens and 3 by 3 otherwise, and the modal is stored in
            // the panel's _m so close can shut it.
            ModalInventory.InventoryConfig config = new ModalInventory.InventoryConfig().setItemFilter(filter)
                                                                                         .setInteractionMode(ModalInventory.InventoryConfig.InteractionMode.InstantSelection)
                                                                                         .setCsMultiMode(mode)
                                                                                         .setSelectionCallback(equipChosenFromInventory)
                                                                                         .setWindowMode(WindowMode.SidePanel)
                                                                                         .setNumColumnsPerPage(3)
                                                                                         .setNumItemsPerPage(Config.isBigScreen? 15 : 9);
            (_tray.modal as ModalSidePanelCs)._m = Game.CONTROLLER.modalLauncher.myItems(config);
        }

        /// <summary>
        /// The general upgrade modal gets fillCallback, so the card's tray is rebuilt after the
        /// upgrade.
        /// </summary>
        private void tapUpgrade(GameObject tappedObject)
        {
            Game.CONTROLLER.modalLauncher.upgradeGeneral(_item, fillCallback);
        }
    }
}
