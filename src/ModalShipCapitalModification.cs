/*
 * Shows one capital ship's rarity, level, damage, plating, power and tier progress, and lets the
 * user equip, upgrade or remove modules across four tabs. The constructor builds the visual, then
 * calls fill. Fill looks up UI elements and wires buttons only on its first run; later runs, after
 * a rarity modal closes, just recompute the shown values. A nested MultiTray rebuilds the
 * chicklets for the selected tab: equipped items, then empty slots, then slots that higher
 * rarities unlock. Chicklets call the modal's updatePower and refreshTab after each change, and
 * read-only mode hides every action button.
 */
using System;
using UnityEngine;

public class ModalShipCapitalModification : Modal
{
    /// <summary>
    /// Selected tab. Its default is Weaponry, the first enum member, so Weaponry is the first tray
    /// shown.
    /// </summary>
    private MultiMode _tab;

    private TabCommander _tabCommander;
    private int _level;
    private int _maxLevel;
    private ParadigmRow _capitalShip;

    private MultiTray _tray;
    private TypeRow<string, object> _rarity;
    /// <summary>
    /// Lets fill run its one-time lookup and button wiring only once, because fill runs again each
    /// time a rarity modal closes.
    /// </summary>
    private bool _firstFill = true;

    private bool _capShipMaxed;
    private GameObject _tierUpButton;
    private GameObject _levelUpButton;
    private GameObject _removeButton;
    private UIProgressBar _tierProgressBar;
    private UILabel _tierBarText;
    /// <summary>
    /// Fraction from 0 to 1 for the tier bar. Fill overwrites it from the ship's fuse count.
    /// </summary>
    private float _capShipProgress = .1f;

    private bool _readOnly;
    private User _me;

    /// <summary>
    /// Builds the visual before fill, because fill finds its elements with first() on that visual.
    /// </summary>
    public ModalShipCapitalModification(ParadigmRow capitalShip, bool readOnly = false)
    {
        _readOnly = readOnly;
        _capitalShip = capitalShip;
        createVisual();
        fill();
    }

    private void fill()
    {
        _rarity = TypeSelect.select("capital_ship_rarities", _capitalShip.getInt("rarity"));
        _level = _capitalShip.getInt("level");
        _maxLevel = TypeSelect.select("level_functions")
                              .where("type", "cap_ship_max_lvl", "=")
                              .first()
                              .getInt("level_func");
        // The ship counts as maxed when its rarity reaches the highest id in the capital ship
        // rarity table. This hides the tier-up button and fills the bar.
        _capShipMaxed = _rarity.getInt("rarity") >= (int) TypeSelect.select("capital_ship_rarities")
                                                             .max("id");
        // Six fuses fill the bar. For example, 3 fuses give 0.5.
        _capShipProgress = _capitalShip.getInt("fuses") / 6f;

        if(_firstFill) {
            // Read once. The tray constructor below copies it through the me property, so it must
            // be set before MultiTray is created.
            _me = _capitalShip.rowSet.paradigmObject as User;
            _tierUpButton = first("tierUpButton");
            _tierProgressBar = first("lowerProgressBar").GetComponentInChildren<UIProgressBar>();
            _tierBarText = first("lowerProgressBar").GetComponentInChildren<UILabel>();
            _levelUpButton = first("levelUpButton");
            _removeButton = first("removeButton");

            // The tray lives inside the tab box, and the modal passes itself so the chicklets can
            // reach ship, readOnly and me.
            _tray = new MultiTray(first("multiTray", first("tabBox")), this);
            setButton(tapRemove, null, "removeButton");

            // Each tab button only records its mode and refills the tray. Tab order follows the
            // enum, except Defense_Active, which has no tab of its own.
            _tabCommander = new TabCommander(false);
            _tabCommander.addTab(first("sharedTabButtonWeaponry"), () => tapTab(MultiMode.Weaponry));
            _tabCommander.addTab(first("sharedTabButtonPlating"), () => tapTab(MultiMode.Plating));
            _tabCommander.addTab(first("sharedTabButtonPassive"), () => tapTab(MultiMode.Passive));
            _tabCommander.addTab(first("sharedTabButtonAbility"), () => tapTab(MultiMode.Active));
            first("leftButton")
                .SetActive(false);
            first("rightButton")
                .SetActive(false);

            // Both buttons are searched inside bottomLeftBox and wired to their child called
            // button.
            setButton(tapLevelUp, first("levelUpButton", first("bottomLeftBox")), "button");
            setButton(tapTierUp, first("tierUpButton", first("bottomLeftBox")), "button");
        }

        // On the first fill _tab still has its default value, so the first tray shown is Weaponry.
        refreshTab();

        //set the pretty shit
        var template = first("sharedMedBlueFrameEmblemTitle");
        // The emblem icon uses the alliance atlas from the scene's Socket object, so a GameObject
        // named Socket must exist when fill runs.
        setAtlasAndSprite(GameObject.Find("Socket")
                                    .GetComponent<Socket>()
                                    .AtlasAlliance, _rarity.getString("flat", false), first("icon", template));
        setRarity("background", _rarity.getInt("rarity"), template);
        setText("textChickletTitle", _rarity.getString("name", true), template);

        updatePower();
        // Level reads as current over max, for example 4 and 20 formatted through the localized
        // level string.
        setText("textModalLevel", Stringuistics.get("ModalShipCapitalModification", "level", _level.ToString(), _maxLevel.ToString()));
        // Damage and plating come from the rarity's formula strings, evaluated at the current
        // level, so both values change with level and with rarity.
        setText("textModalDamageValue", Functions.run(_rarity.getString("base_damage", false), _level));
        setText("textModalPlatingValue", Functions.run(_rarity.getString("base_plating", false), _level));

        //set next rarity stuff
        setActive(_tierUpButton, !_capShipMaxed);
        // When not maxed, the label names the next tier by looking up rarity plus one in the
        // rarities table.
        _tierBarText.text = _capShipMaxed
                                ? Stringuistics.get("ModalShipCapitalModification", "rarity_maxed")
                                : Stringuistics.get("ModalShipCapitalModification", "next_tier", TypeSelect.select("rarities", _rarity.getInt("rarity") + 1)
                                                                              .getString("name", true));
        // Mathf.Max keeps a sliver visible at zero fuses: 0 fuses give 0.01 rather than an empty
        // bar.
        _tierProgressBar.value = _capShipMaxed
                                     ? 1
                                     : Mathf.Max(.01f, _capShipProgress);

        // Runs after the tier-up button's state is set, so read-only always hides it, even for a
        // ship that is not maxed.
        if(_readOnly) {
            setActive(_tierUpButton, false);
            setActive(_removeButton, false);
            setActive(_levelUpButton, false);
        }

        _firstFill = false;
    }

    public void refreshTab()
    {
        // Rebuilds the whole tray for the current tab. Chicklets call this after add or remove so
        // the slot counts shown stay current.
        _tray.fill(_tab);
    }

    private void tapTab(MultiMode mode)
    {
        _tab = mode;
        refreshTab();
    }

    private void tapLevelUp()
    {
        Game.CONTROLLER.modalLauncher.inventoryUpgrade(_capitalShip);
    }

    private void tapTierUp()
    {
        // The maximum here comes from the rarity column. Under it a rarity modal opens, and its
        // CLOSE handler refills the whole modal so level, rarity and bar update.
        if(_capitalShip.getInt("rarity") >= (int) TypeSelect.select("capital_ship_rarities")
                                                            .max("rarity")) {
            Game.CONTROLLER.modalLauncher.basicMessage(Stringuistics.get("ModalShipCapitalModification", "maxed_capital_ship"));
        }
        else {
            Game.CONTROLLER.modalLauncher.capitalShipRarity(_capitalShip)
                .CLOSE += (o, e) => fill();
        }
    }

    private void tapRemove()
    {
        // The modal closes only from the server callback, so it stays open until the request
        // returns.
        Game.CONTROLLER.server.CapitalShipRemoveFromFleet(_capitalShip, removeCallback);
    }

    private void removeCallback(ServerRequest r)
    {
        close();
    }

    public void updatePower()
    {
        // Reads power from the ship row as it stands, so it shows whatever the last server
        // response wrote into that row.
        setText("powerText", _capitalShip.getInt("power"));
    }

    /// <summary>
    /// Defense_Active has no tab. The Active tab fills it as a second section under the offensive
    /// actives.
    /// </summary>
    public enum MultiMode
    {
        Weaponry,
        Plating,
        Passive,
        Active,
        Defense_Active
    }

    public ParadigmRow ship
    {
        get { return _capitalShip; }
    }

    public bool readOnly
    {
        get { return _readOnly; }
    }

    public User me
    {
        get { return _me; }
    }


    #region ChickletsAndTrays

    /// <summary>
    /// Clears and rebuilds its chicklets per tab. Slot counts for each mode come from the ship's
    /// rarity row in capital_ship_rarities.
    /// </summary>
    private class MultiTray : Tray
    {
        private int _totalSlots;
        private int _usedSlots;
        private User _me;

        /// <summary>
        /// Copied from the ship on every subFill, so the tray follows rarity changes without being
        /// rebuilt.
        /// </summary>
        private int _rarity = 1;

        public MultiTray(GameObject tray, ModalShipCapitalModification modal) : base(tray, modal)
        {
            _me = modal.me;
        }


        public void fill(MultiMode mode)
        {
            clear();
            subFill(mode);
            // Active shows two sections. The tray is cleared once, then offensive and defensive
            // chicklets are appended one after another, and afterFill runs once at the end.
            if(mode == MultiMode.Active) {
                subFill(MultiMode.Defense_Active);
            }
            afterFill();
        }

        private void subFill(MultiMode mode)
        {
            // Reset per section, so counts from the Active pass don't carry into the
            // Defense_Active pass.
            _totalSlots = 0;
            _usedSlots = 0;
            var ship = ((ModalShipCapitalModification) ans).ship;
            _rarity = ship.getInt("rarity");

            // //------------SET MODE SPECIFIC CHICKLETS
            string fieldName = string.Empty;
            // Each branch sets fieldName, which the locked-slot loop below reuses to read the same
            // slot column for higher rarities.
            if(mode == MultiMode.Weaponry) {
                fieldName = "weapon_slots";
                _totalSlots = TypeSelect.select("capital_ship_rarities")
                                        .where("rarity", _rarity, "=")
                                        .first()
                                        .getInt(fieldName);

                // Only items whose host column equals this ship's id are shown. Each one fills a
                // slot.
                foreach(var weapon in _me["capital_ship_weapons"].where("host", ship.getInt("id"), "=")) {
                    _usedSlots++;
                    addChicklet(new ChickletWeapon(weapon, this));
                }
            }
            else if(mode == MultiMode.Plating) {
                fieldName = "plating_slots";
                _totalSlots = TypeSelect.select("capital_ship_rarities")
                                        .where("rarity", _rarity, "=")
                                        .first()
                                        .getInt(fieldName);
                foreach(var plating in _me["capital_ship_plating"].where("host", ship.getInt("id"), "=")) {
                    _usedSlots++;
                    addChicklet(new ChickletPlating(plating, this));
                }
            }
            else if(mode == MultiMode.Passive) {
                fieldName = "passive_slots";
                _totalSlots = TypeSelect.select("capital_ship_rarities")
                                        .where("rarity", _rarity, "=")
                                        .first()
                                        .getInt(fieldName);
                foreach(var passive in _me["capital_ship_passives"].where("host", ship.getInt("id"), "=")) {
                    _usedSlots++;
                    addChicklet(new ChickletPassive(passive, this));
                }
            }
            else if(mode == MultiMode.Active) {
                fieldName = "active_slots";
                _totalSlots = TypeSelect.select("capital_ship_rarities")
                                        .where("rarity", _rarity, "=")
                                        .first()
                                        .getInt(fieldName);
                foreach(var active in _me["capital_ship_active"].where("host", ship.getInt("id"), "=")) {
                    _usedSlots++;
                    addChicklet(new ChickletActive(active, this));
                }
            }
            else if(mode == MultiMode.Defense_Active) {
                fieldName = "defense_slots";
                _totalSlots = TypeSelect.select("capital_ship_rarities")
                                        .where("rarity", _rarity, "=")
                                        .first()
                                        .getInt(fieldName);
                foreach(var active in _me["capital_ship_defense"].where("host", ship.getInt("id"), "=")) {
                    _usedSlots++;
                    addChicklet(new ChickletActiveDefense(active, this));
                }
            }

            // // -------------------SET EMPTY SLOTS
            for(int i = 0; i < _totalSlots - _usedSlots; i++) {
                // Adds total minus used empty slots. If used is at least total, the loop adds
                // none.
                addChicklet(new ChickletEmptySlot(mode, this));
            }

            // // -------------------SET REMAINING SLOTS
            int tsTemp = _totalSlots;
            // tsTemp carries the slot count reached so far, so each higher rarity adds only its
            // extra slots. For example, with 2 slots now and 3, 3 and 5 at rarities 3, 4 and 5,
            // this adds one slot locked at 3 and two locked at 5. A rarity with no more slots than
            // the count so far adds none.
            for(int i = _rarity + 1; i <= 5; i++) {

                //how many slots will this rarity open?
                int slotCount = TypeSelect.select("capital_ship_rarities")
                                          .where("rarity", i, "=")
                                          .first()
                                          .getInt(fieldName);

                for(; slotCount > tsTemp; tsTemp++) {
                    addChicklet(new ChickletLockedSlot(mode, i, this));
                }
            }
        }
    }

    /// <summary>
    /// Base for equipped items. It holds the item row, its type row and the type's rarity, and
    /// wires the remove and upgrade buttons. Subclasses call fill from their own constructors.
    /// </summary>
    private class ChickletItemShared : Chicklet
    {
        protected ParadigmRow _item;
        protected int _upgrade;
        protected int _maxUpgrade;
        protected TypeRow<string, object> _type;
        protected int _rarity;

        public ChickletItemShared(ParadigmRow item, string chickletName, Tray tray) : base(chickletName, tray)
        {
            _item = item;
            _type = item.type();
            _rarity = _type.getInt("rarity");

            setButton(tapRemove, null, "sharedGreyButton");
            setButton(tapUpgrade, null, "sharedUpButton");
        }

        protected void tapRemove()
        {
            var modal = (ModalShipCapitalModification) _tray.modal;
            // The item's row set name is sent so the server knows which kind of module is being
            // removed.
            Game.CONTROLLER.server.CapitalItemRemove(modal.ship, _item.rowSet.name, _item, callbackRemove);
        }
        /// <summary>
        /// After the server responds, power and the whole tab are refreshed, so the removed item's
        /// chicklet is replaced by an empty slot.
        /// </summary>
        protected void callbackRemove(ServerRequest s)
        {
            ((ModalShipCapitalModification) _tray.modal).updatePower();
            ((ModalShipCapitalModification) _tray.modal).refreshTab();
        }

        protected void tapUpgrade()
        {
            Game.CONTROLLER.server.CapitalItemUpgrade(_item.rowSet.name, _item, upgradeCallback);
        }

        /// <summary>
        /// Refills this chicklet from the updated row. When repeat is set, it starts another
        /// upgrade, so upgrades chain one request at a time until the server stops asking.
        /// </summary>
        private void upgradeCallback(ServerRequest s, bool repeat)
        {
            fill();
            if(repeat) {
                tapUpgrade();
            }
            ((ModalShipCapitalModification) _tray.modal).updatePower();
        }

        protected virtual void fill()
        {
            // Cached so subclasses can use the same upgrade numbers in titles, descriptions and
            // sort names.
            _upgrade = _item.getInt("upgrade");
            _maxUpgrade = _item.getInt("max_upgrade");

            // Hides the item's buttons, although tapRemove and tapUpgrade stay wired.
            if(((ModalShipCapitalModification) _tray.modal).readOnly) {
                first("sharedGreyButton")
                    .SetActive(false);
                first("sharedUpButton")
                    .SetActive(false);
            }
        }
    }

    /// <summary>
    /// Same layout as a passive, with its type label set to active and made fully opaque.
    /// </summary>
    private class ChickletActive : ChickletPassive
    {
        public ChickletActive(ParadigmRow active, Tray tray) : base(active, tray) {}

        protected override void fill()
        {
            base.fill();
            setText("textChickletType", Stringuistics.get("ModalShipCapitalModification", "active"));
            first("textChickletType")
                .GetComponentInChildren<UILabel>()
                .alpha = 1;
        }
    }

    /// <summary>
    /// Same layout as a passive, with its type label set to defense and made fully opaque.
    /// </summary>
    private class ChickletActiveDefense : ChickletPassive
    {
        public ChickletActiveDefense(ParadigmRow activeDefense, Tray tray) : base(activeDefense, tray) {}

        protected override void fill()
        {
            base.fill();
            setText("textChickletType", Stringuistics.get("ModalShipCapitalModification", "defense"));
            first("textChickletType")
                .GetComponentInChildren<UILabel>()
                .alpha = 1;
        }
    }

    /// <summary>
    /// Shows the ability from the type's ability id. Its description is computed at the item's
    /// upgrade level.
    /// </summary>
    private class ChickletPassive : ChickletItemShared
    {
        public ChickletPassive(ParadigmRow passive, Tray tray) : base(passive, "chickletCapitalShipModificationAbility", tray)
        {
            fill();
        }

        protected override void fill()
        {
            base.fill();

            // Ability id from the type row, whereas plating and weapons read an optional ability
            // from the item row itself.
            var ability = TypeSelect.select("abilities", _type.getInt("ability"));

            setRarity("background", _rarity);
            setText("textChickletTitle", ability.getString("name", true) + " [" + _upgrade + "/" + _maxUpgrade + "]");
            setImage("Sprite", ability.getString("image", false));
            var desc = Functions.abilityDescription(ability.getInt("id"), _upgrade);
            setText("textChickletDescription", desc);

            // Name from rarity and upgrade. For example, rarity 3 and upgrade 7 give 1_097_0993.
            // Under plain string order, higher rarity and then higher upgrade come first, and the
            // 1_ prefix puts items before empty slots (2) and locked slots (3_).
            visual.name = "1_" + (100 - _rarity).ToString()
                                                .PadLeft(3, '0') + "_" + (1000 - _upgrade).ToString()
                                                                                          .PadLeft(4, '0');
        }
    }

    private class ChickletPlating : ChickletItemShared
    {
        public ChickletPlating(ParadigmRow plating, Tray tray) : base(plating, "chickletCapitalShipModificationPlating", tray)
        {
            fill();
        }

        protected override void fill()
        {
            base.fill();

            setRarity("background", _rarity);
            setText("textChickletTitle", _type.getString("name", true) + " [" + _upgrade + "/" + _maxUpgrade + "]");
            setImage("Sprite", _type.getString("flat", false));

            var desc = string.Empty;

            // Zero or less means no ability, so the description stays empty.
            int ability = _item.getInt("ability");

            if(ability > 0) {
                desc = Functions.abilityDescription(ability, _upgrade);
            }
            setText("textChickletDescription", desc);

            // Plating shown is the item's base plating scaled by its upgrade level.
            var plating = SubVitals.CapitalShipPlatingTrueAmount(_item.getInt("plating"), _upgrade);

            setText("textChickletPlatingValue", plating.ToString());

            visual.name = "1_" + (100 - _rarity).ToString()
                                                .PadLeft(3, '0') + "_" + (1000 - _upgrade).ToString()
                                                                                          .PadLeft(4, '0');
        }
    }

    private class ChickletWeapon : ChickletItemShared
    {
        public ChickletWeapon(ParadigmRow weapon, Tray tray) : base(weapon, "chickletCapitalShipModificationWeapon", tray)
        {
            fill();
        }

        protected override void fill()
        {
            base.fill();

            setRarity("background", _rarity);
            setText("textChickletTitle", _type.getString("name", true) + " [" + _upgrade + "/" + _maxUpgrade + "]");
            setImage("Sprite", _type.getString("flat", false));

            var desc = string.Empty;

            var ability = _item.getInt("ability");
            if(ability > 0) {
                desc = Functions.abilityDescription(ability, _item.getInt("upgrade"));
            }
            setText("textChickletDescription", desc);

            // Damage is scaled by upgrade, and frequency is the type's formula at the same
            // upgrade.
            var damage = SubVitals.CapitalShipDamageTrueAmount(_item.getFloat("damage"), _item.getInt("upgrade"));
            var freq = Functions.run(_type.getString("freq_func", false), _upgrade);
            // Damage per frequency unit, rounded to two decimals. For example, damage 10 with freq
            // 3 gives 333.33, rounded to 333, then 3.33.
            var dps = Mathf.Round(100 * damage / freq) / 100;

            var range = Functions.run(_type.getString("range_func", false), _upgrade);

            setText("textChickletDamageValue", dps.ToString());
            setText("textChickletRangeValue", range.ToString());

            visual.name = "1_" + (100 - _rarity).ToString()
                                                .PadLeft(3, '0') + "_" + (1000 - _upgrade).ToString()
                                                                                          .PadLeft(4, '0');
        }
    }

    /// <summary>
    /// Placeholder for a slot that opens at a higher rarity. Its text and image come from the
    /// rarities and drop_sets rows tied to that rarity.
    /// </summary>
    private class ChickletLockedSlot : Chicklet
    {
        private MultiMode _mode;
        private int _level;

        public ChickletLockedSlot(MultiMode mode, int level, MultiTray tray) : base("chickletCapitalShipModificationLocked", tray)
        {
            _mode = mode;
            _level = level;

            setText("textChickletDescription", Stringuistics.get("ModalShipCapitalModification", "slot_will_unlock", TypeSelect.select("rarities", level)
                                                                                        .getString("name", true)));
            // The image is read from the drop set whose id is the rarity plus 10.
            setImage("Sprite", TypeSelect.select("drop_sets", level + 10)
                                         .getString("image", false));
            // The 3_ prefix with a padded rarity puts locked slots after items and empty slots,
            // and orders them by the rarity that unlocks them.
            visual.name = "3_" + level.ToString()
                                      .PadLeft(3, '0');
        }
    }

    private class ChickletEmptySlot : Chicklet
    {
        private MultiMode _mode;

        /// <summary>
        /// Only Active and Defense_Active get a custom title, so the two sections on the Active tab
        /// can be told apart.
        /// </summary>
        public ChickletEmptySlot(MultiMode mode, MultiTray tray) : base("chickletCapitalShipModificationEmpty", tray)
        {
            _mode = mode;

            setButton(tap, null, "button");
            visual.name = "2";

            if(_mode == MultiMode.Active) {
                setText("textChickletTitle", Stringuistics.get("ModalShipCapitalModification", "offensive_active_ability"));
            }
            else if(_mode == MultiMode.Defense_Active) {
                setText("textChickletTitle", Stringuistics.get("ModalShipCapitalModification", "defensive_active_ability"));
            }
        }

        private void tap()
        {
            // Opens the equip modal for this slot's mode. Its CLOSE handler refreshes power and
            // the tab whether or not anything was equipped.
            var modal = Game.CONTROLLER.modalLauncher.equipToCapitalShip(((ModalShipCapitalModification) _tray.modal).ship, _mode);
            modal.CLOSE += postAdd;
        }

        private void postAdd(object sender, EventArgs e)
        {
            ((ModalShipCapitalModification) _tray.modal).updatePower();
            ((ModalShipCapitalModification) _tray.modal).refreshTab();
        }
    }

    #endregion
}
