/*
 * Shows one of the alliance's lab placements of a single module type at a time and moves it
 * between three layouts: home (pick a rarity and start a decode), decoding (countdown, cancel,
 * rush) and claim (reroll or accept the result). fill wires the buttons once, writes the title and
 * calls determineState, which reads the placement's decode record and picks the layout. Each
 * server request (decode, cancel, skip, reroll, claim) returns to a callback that refills the
 * modal or re-runs determineState. The _processing flag blocks repeat rush, reroll and accept taps
 * while a request is pending. The static SharedFillChicklet draws an item card onto any Modal
 * passed to it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class ModalAllianceLab : Modal
{

    /// <summary>
    /// Module type row whose impact1_func and impact2_func formulas give decode durations in
    /// fillHome and determineState.
    /// </summary>
    private TypeRow<string, object> _labType;
    /// <summary>
    /// Placement shown now, set from _labs[_currentLabIndex] in determineState and passed to every
    /// server request.
    /// </summary>
    private ParadigmRow _modulePlacement;
    /// <summary>
    /// Decode record for the current placement's type, or null when there is none; its busy,
    /// rarity, start, skipped and item fields decide the layout and contents.
    /// </summary>
    private ParadigmRow _currentDecode;
    /// <summary>
    /// Stays 0 until a rarity label is tapped, and tapDecode refuses to send while it is 0.
    /// </summary>
    private int _selectedRarity;
    /// <summary>
    /// Index into _labs, wrapped at both ends by tapRight and tapLeft.
    /// </summary>
    private int _currentLabIndex;
    private List<ParadigmRow> _labs = new List<ParadigmRow>();
    private TickingTimer _timer;
    /// <summary>
    /// Total decode length in seconds; _timePassed is the seconds elapsed since the decode's start,
    /// advanced once per timer tick.
    /// </summary>
    private int _decodeTime;
    private int _timePassed;
    /// <summary>
    /// True until the first fill finishes, so the lookups and button wiring happen once and later
    /// fills only refresh the title and state.
    /// </summary>
    private bool _firstFill = true;
    /// <summary>
    /// Placement to open on; if it is not among the loaded placements the index stays at 0.
    /// </summary>
    private ParadigmRow _initialPlacement;

    private GameObject _homeLayout;
    private GameObject _decodeLayout;
    private GameObject _claimLayout;
    private GameObject _claimTray;

    /// <summary>
    /// Set while a skip, reroll or claim request is pending, so a second tap is ignored.
    /// </summary>
    private bool _processing;

    /// <summary>
    /// createVisual must run before fill because fill looks up child objects by name.
    /// </summary>
    public ModalAllianceLab(ParadigmRow initialPlacement)
    {
        _initialPlacement = initialPlacement;
        createVisual();
        fill();
    }

    public override void close()
    {
        // Disposing the timer stops updateDecodeProgress from touching the layouts after the modal
        // closes.
        if (_timer != null)
        {
            _timer.dispose();
            _timer = null;
        }
        base.close();
    }

    #region fill

    private void updateCache()
    {
        // Only the first fill does the lookups, so _labs is not filled twice when fill runs again.
        if (_firstFill)
        {
            _homeLayout = first("home");
            _decodeLayout = first("decoding");
            _claimLayout = first("claim");
            _claimTray = first("sharedTrayH", _claimLayout);

            _labType = TypeSelect.select("alliance_modules", 4);
            // Keeps only the alliance's placements whose type_id matches the lab type's id.
            ParadigmRowSet placements = Game.ME.alliance["alliance_module_placements"].where("type_id", _labType.getInt("id"), WhereClauseType.EQUAL);
            foreach (ParadigmRow r in placements)
            {
                _labs.Add(r);
            }
            // Contains and IndexOf use the list's equality check on rows, so the passed placement
            // must match an entry in _labs for the index to move.
            if (_initialPlacement != null && _labs.Contains(_initialPlacement))
            {
                _currentLabIndex = _labs.IndexOf(_initialPlacement);
            }
        }
    }

    private void fill()
    {
        updateCache();
        if (_firstFill)
        {
            setButton(tapRight, null, "rightButton");
            setButton(tapLeft, null, "leftButton");
            setButton(tapDecode, _homeLayout, "decodeButton");
            setButton(() => { selectRarity(1); }, _homeLayout, "label1");
            setButton(() => { selectRarity(2); }, _homeLayout, "label2");
            setButton(() => { selectRarity(3); }, _homeLayout, "label3");
            setButton(() => { selectRarity(4); }, _homeLayout, "label4");
            setButton(() => { selectRarity(5); }, _homeLayout, "label5");
            setButton(tapCancel, _decodeLayout, "cancelButton");
            setButton(tapRush, _decodeLayout, "rushButton");
            setButton(tapReroll, _claimLayout, "rerollButton");
            setButton(tapAccept, _claimLayout, "acceptButton");
            // With one placement or none there is nothing to page through, so both arrows are
            // hidden.
            if (_labs.Count <= 1)
            {
                first("rightButton").SetActive(false);
                first("leftButton").SetActive(false);
            }
        }
        
        // The title is 1-based; for example, index 0 of 3 placements passes "1" and "3".
        int current = _currentLabIndex + 1;
        setText("textModalTitle", Stringuistics.get("ModalAllianceLab", "schematic_lab_count", new string[] { current.ToString(), _labs.Count.ToString() }));
        // The title is written before determineState so it also refreshes after paging and after
        // callbacks.
        determineState();
        _firstFill = false;
    }

    private void fillHome()
    {
        string func1 = _labType.getString("impact1_func");
        string func2 = _labType.getString("impact2_func");
        // The first formula depends only on the placement's upgrade level, so it is evaluated once
        // outside the loop and converted to an int.
        float val1 = Convert.ToInt32(Functions.run(func1, _modulePlacement.getInt("upgrade")));
        foreach (TypeRow<string, object> r in TypeSelect.select("schematics"))
        {
            // The schematic row's id doubles as the rarity and picks the matching "label" child,
            // for example label3 for id 3.
            int rarity = r.getInt("id");
            GameObject currentLayout = first("label" + rarity, _homeLayout);
            setText("textLabelAmount", Stringuistics.get("ModalAllianceLab", "currency_amount", new string[] { Game.ME.currency(r.getInt("currency")).ToString() }), currentLayout);
            // Duration is the floor of the upgrade value times the rarity formula; for example, 60
            // and a factor of 2.5 give 150 seconds.
            int seconds = Mathf.FloorToInt((float)val1 * Functions.run(func2, rarity));
            // Rarity 1 ignores both formulas and uses the level_functions row 64 formula, as
            // determineState does for a running decode.
            if (rarity == 1)
            {
                string extraFunc = TypeSelect.select("level_functions", 64).getString("level_func");
                seconds = (int)(Functions.run(extraFunc));
            }
            setText("textLabelDecodeValue", Helpers.TimeToHuman(seconds, 2, false), currentLayout);
        }
    }

    private void fillDecode()
    {
        // Called once straight away so the bar shows the current progress before the first tick.
        updateDecodeProgress();
        // Any earlier timer was disposed in determineState before this new one starts calling
        // updateDecodeProgress on each tick.
        _timer = new TickingTimer(1, 0, null, updateDecodeProgress);

        int rarity = _currentDecode.getInt("rarity");
        // The first schematic row of the decode's rarity supplies the currency icon on label1;
        // label2 shows the rarity's mystery image for the result not yet known.
        TypeRow<string, object> chosenSchema = TypeSelect.select("schematics").where("rarity", rarity, WhereClauseType.EQUAL).first();
        TypeRow<string, object> rarityRow = TypeSelect.select("rarities", rarity);
        setImage("label1", rarityRow.getString("frame"), _decodeLayout, false);
        setImage("titleBackground", rarityRow.getString("title"), first("label1", _decodeLayout), false);
        setText("textLabelRarity", rarityRow.getString("name"), first("label1", _decodeLayout));
        first("textLabelRarity", first("label1", _decodeLayout)).GetComponent<UILabel>().color = Helpers.stringToColor(rarityRow["text_color"] as string);
        setImage("schematicsIcon", TypeSelect.select("currencies", chosenSchema.getInt("currency")).getString("icon"), first("schematic", _decodeLayout), false);

        setImage("label2", rarityRow.getString("frame"), _decodeLayout, false);
        setImage("titleBackground", rarityRow.getString("title"), first("label2", _decodeLayout), false);
        setImage("schematicsIcon", rarityRow.getString("mystery"), first("label2", _decodeLayout), false);
        setText("textLabelRarity", rarityRow.getString("name"), first("label2", _decodeLayout));
        first("textLabelRarity", first("label2", _decodeLayout)).GetComponent<UILabel>().color = Helpers.stringToColor(rarityRow["text_color"] as string);
    }

    /// <summary>
    /// Clears the tray and builds a single chicklet from the decode's item; reroll chooses the fill
    /// that also plays the reroll animation.
    /// </summary>
    private void fillClaim(bool reroll = false)
    {
        trayClear(_claimTray, true);
        Dictionary<string, object> thisItem = _currentDecode["item"] as Dictionary<string, object>;
        if (reroll)
        {
            tray2CreateChicklet(thisItem, "chickletSchematicsOpen", fillReroll, _claimTray);
        }
        else
        {
            tray2CreateChicklet(thisItem, "chickletSchematicsOpen", fillChicklet, _claimTray);
        }
        // The reroll cost depends on the current decode record and is shown beside the reroll
        // button.
        int cost = RerollManager.getRerollCost(RerollManager.RerollType.Schematic, _currentDecode);
        setText("rerollAmount", cost);
    }

    private void fillChicklet(GameObject chicklet, Dictionary<string, object> o)
    {
        // Claim cards always show upgrade level 1.
        SharedFillChicklet(this, chicklet, o, 1);
    }

    private void fillReroll(GameObject chicklet, Dictionary<string, object> o)
    {
        new RerollAnimation(chicklet, o);
        SharedFillChicklet(this, chicklet, o, 1);
    }

    /// <summary>
    /// Converts a stored item row into the dictionary shape the other overload reads: the table
    /// comes from the row set's name, typeId from "type", and the level from the row's upgrade.
    /// </summary>
    public static void SharedFillChicklet(Modal m, GameObject chicklet, ParadigmRow row, Action buttonCallback)
    {
        Dictionary<string, object> x = new Dictionary<string, object>();
        x["table"] = row.rowSet.name;
        x["typeId"] = row.getInt("type");
        x["damage"] = row.getFloat("damage");
        x["ability"] = row.getInt("ability");
        x["plating"] = row.getFloat("plating");
        SharedFillChicklet(m, chicklet, x, row.getInt("upgrade"), buttonCallback);
    }

    /// <summary>
    /// Branches on the item's table name. Weapons and plating use Atlas2 with the type row's flat
    /// sprite, while the three ability tables draw the ability icon from the default atlas.
    /// newDescription becomes the card's title label (category plus "[upgrade/max]"), newTitle its
    /// body text and newAbility the name. An unrecognised table leaves all three strings empty.
    /// </summary>
    public static void SharedFillChicklet(Modal m, GameObject chicklet, Dictionary<string, object> item, int upgrade, Action buttonCallback = null)
    {
        string table = item["table"].ToString();
        TypeRow<string, object> row = TypeSelect.select(table, item["typeId"]);
        UIAtlas atlas = GameObject.Find("Socket").GetComponent<Socket>().AtlasAbilityIcons;
        string sprite = string.Empty;
        string newTitle = string.Empty;
        string newDescription = string.Empty;
        string newAbility = string.Empty;
        if (table == "capital_ship_weapons")
        {
            atlas = GameObject.Find("Socket").GetComponent<Socket>().Atlas2;
            sprite = row.getString("flat");
            newAbility = row.getString("name");
            newDescription = Stringuistics.get("ModalAllianceLab", "weapon_name");
            newTitle = row.getString("description");
            TypeRow<string, object> row2 = TypeSelect.select("capital_ship_weapons", item["typeId"]);
            string func1 = row2.getString("freq_func");
            string func2 = row2.getString("range_func");
            // Damage is parsed from the value's string form, so both integer and float values
            // stored in the dictionary parse.
            float dmg = SubVitals.CapitalShipDamageTrueAmount(float.Parse(item["damage"].ToString()), upgrade);
            float freq = Functions.run(func1, upgrade);
            int rng = Mathf.FloorToInt(Functions.run(func2, upgrade));
            // Shots per second rounded to two decimals; for example, freq 0.3 gives 100/0.3 =
            // 333.33, rounded to 333, then 3.33.
            float rate = Mathf.Round(100.0f / freq) / 100.0f;
            float dps = SubVitals.CapitalShipDPSTrueAmount(float.Parse(item["damage"].ToString()), upgrade, freq);
            newTitle = newTitle + "\n" + Stringuistics.get("ModalAllianceLab", "dps", new string[] { dps.ToString() }) + "\n";
            newTitle = newTitle + Stringuistics.get("ModalAllianceLab", "range", new string[] { rng.ToString() }) + "\n";
            newTitle = newTitle + Stringuistics.get("ModalAllianceLab", "damage", new string[] { dmg.ToString() }) + "\n";
            newTitle += Stringuistics.get("ModalAllianceLab", "rate_per_second", new string[] { rate.ToString() });
            int ability = Convert.ToInt32(item["ability"]);
            // An ability id of 0 or less means the item has no ability, so no description is
            // appended.
            if (ability > 0)
            {
                newTitle = newTitle + "\n\n" + Functions.abilityDescription(ability, upgrade);
            }
        }
        else if (table == "capital_ship_plating")
        {
            atlas = GameObject.Find("Socket").GetComponent<Socket>().Atlas2;
            sprite = row.getString("flat");
            newAbility = row.getString("name");
            newDescription = Stringuistics.get("ModalAllianceLab", "capital_ship_plating");
            float platingAmount = SubVitals.CapitalShipPlatingTrueAmount(Convert.ToInt32(item["plating"]), upgrade);
            newTitle = Stringuistics.get("ModalAllianceLab", "capital_ship_plating_description", new string[] { platingAmount.ToString() });
            int ability = Convert.ToInt32(item["ability"]);
            if (ability > 0)
            {
                newTitle = newTitle + "\n\n" + Functions.abilityDescription(ability, upgrade);
            }
        }
        else if (table == "capital_ship_defense")
        {
            // These three branches index the abilities table with the type row's ability, not the
            // item's ability field.
            TypeRow<string, object> abilityRow = TypeSelect.select("abilities")[row.getInt("ability")];
            sprite = abilityRow.getString("image");
            newDescription = Stringuistics.get("ModalAllianceLab", "defensive_ability");
            newAbility = abilityRow.getString("name");
            newTitle = Functions.abilityDescription(abilityRow.getInt("id"), upgrade);
        }
        else if (table == "capital_ship_passives")
        {
            TypeRow<string, object> abilityRow = TypeSelect.select("abilities")[row.getInt("ability")];
            sprite = abilityRow.getString("image");
            newDescription = Stringuistics.get("ModalAllianceLab", "passive_ability");
            newAbility = abilityRow.getString("name");
            newTitle = Functions.abilityDescription(abilityRow.getInt("id"), upgrade);
        }
        else if (table == "capital_ship_active")
        {
            TypeRow<string, object> abilityRow = TypeSelect.select("abilities")[row.getInt("ability")];
            sprite = abilityRow.getString("image");
            newDescription = Stringuistics.get("ModalAllianceLab", "active_ability");
            newAbility = abilityRow.getString("name");
            newTitle = Functions.abilityDescription(abilityRow.getInt("id"), upgrade);
        }
        m.setAtlasAndSprite(atlas, sprite, m.first("icon", chicklet), false);
        m.setRarity("background", row.getInt("rarity"), chicklet);
        // For example, a category text, upgrade 1 and max_upgrade 5 give "... [1/5]".
        m.setText("textChickletTitle", newDescription + " [" + upgrade + "/" + row.getInt("max_upgrade") + "]", chicklet);
        m.setText("textChickletDescription", newTitle, chicklet);
        m.setText("textChickletAbility", newAbility, chicklet);
        // The select button is wired only when a callback is passed; claim cards pass none.
        if (buttonCallback != null)
        {
            m.setButton(buttonCallback, chicklet, "selectButton");
        }
    }

    #endregion

    #region state

    /// <summary>
    /// Each state method activates exactly one of the three layouts and then fills it.
    /// </summary>
    private void toHome()
    {
        _homeLayout.SetActive(true);
        _decodeLayout.SetActive(false);
        _claimLayout.SetActive(false);
        fillHome();
    }

    private void toDecoding()
    {
        _decodeLayout.SetActive(true);
        _homeLayout.SetActive(false);
        _claimLayout.SetActive(false);
        fillDecode();
    }

    private void toClaim()
    {
        _homeLayout.SetActive(false);
        _decodeLayout.SetActive(false);
        _claimLayout.SetActive(true);
        fillClaim();
    }

    #endregion

    #region taps

    private void tapRight()
    {
        int count = _labs.Count;
        // Wraps forward; index 2 of 3 becomes 0.
        _currentLabIndex = (_currentLabIndex + 1) % count;
        fill();
    }

    private void tapLeft()
    {
        int count = _labs.Count;
        _currentLabIndex = _currentLabIndex - 1;
        // Wraps backward, so stepping left from 0 lands on the last placement.
        if (_currentLabIndex < 0)
        {
            _currentLabIndex = count - 1;
        }
        fill();
    }

    private void selectRarity(int rarity)
    {
        _selectedRarity = rarity;
        // Only the chosen label's "selected" sprite is made visible (alpha 1); the other four are
        // hidden with alpha 0.
        for (int i = 1; i <= 5; i++)
        {
            if (i == _selectedRarity)
            {
                first("selected", first("label" + _selectedRarity, _homeLayout)).GetComponent<UISprite>().alpha = 1.0f;
            }
            else
            {
                first("selected", first("label" + i, _homeLayout)).GetComponent<UISprite>().alpha = 0.0f;
            }
        }
    }

    private void tapDecode()
    {
        ParadigmRow c = Game.ME["schematics"][_selectedRarity];
        TypeRow<string, object> r = TypeSelect.select("schematics").where("rarity", _selectedRarity, WhereClauseType.EQUAL).first();
        // Rarity 0 means nothing was picked yet, so a prompt is shown instead of a request.
        if (_selectedRarity == 0)
        {
            Game.CONTROLLER.modalLauncher.basicMessage(
                Stringuistics.get("ModalAllianceLab", "select_rarity"),
                Stringuistics.get("ModalAllianceLab", "okay"));
        }
        else
        {
            Game.CONTROLLER.server.SchematicsDecode(_selectedRarity, _modulePlacement, tapDecodeCallback);
        }
    }

    private void tapDecodeCallback(ServerRequest r)
    {
        SoundPlayer.PlaySound("buttonDecode", 1.0f);
        // determineState re-reads the placement's decode record after the request and picks the
        // layout from it.
        determineState();
    }

    private void updateDecodeProgress()
    {
        // Fill fraction is elapsed over total; for example, 100 of 300 seconds gives about 0.33.
        setProgress("progressBarBackground", (float)_timePassed / (float)_decodeTime, _decodeLayout);
        setText("progressBarText", Stringuistics.get("ModalAllianceLab", "time_left", new string[] { Helpers.TimeToHuman(_decodeTime - _timePassed, 2, false) }), _decodeLayout);
        // Once no time remains the timer stops and the claim layout replaces the countdown.
        if (_decodeTime - _timePassed <= 0)
        {
            _timer.dispose();
            toClaim();
        }
        // Incremented after drawing, so the immediate call from fillDecode shows the elapsed time
        // computed in determineState.
        _timePassed++;
    }

    private void tapCancel()
    {
        // Runs only when the orange confirm button is pressed; the grey button closes the dialog
        // without a request.
        Action yes = () =>
        {
            Game.CONTROLLER.server.SchematicsCancel(_modulePlacement, tapCancelCallback);
        };
        List<ModalGeneralButton> buttons = new List<ModalGeneralButton>();
        buttons.Add(new ModalGeneralButton(Stringuistics.get("ModalAllianceLab", "no_cancel"), () => { }, "grey"));
        buttons.Add(new ModalGeneralButton(Stringuistics.get("ModalAllianceLab", "yes_cancel"), yes, "orange"));
        Game.CONTROLLER.modalLauncher.general(
            Stringuistics.get("ModalAllianceLab", "question_cancel"), 
            buttons, 
            null, null, null);
    }

    private void tapCancelCallback(ServerRequest r)
    {
        fill();
    }

    private void tapRush()
    {
        if (_processing)
        {
            return;
        }
        // Set before the request so a second tap during the round trip returns early.
        _processing = true; ;
        Game.CONTROLLER.server.SchematicsSkip(_modulePlacement, tapRushCallback);
    }

    private void tapRushCallback(ServerRequest r)
    {
        string code = r.parsed["code"].ToString();
        // Code "1" re-runs determineState; fill then runs it again in every case and clears the
        // flag first.
        if (code.Equals("1"))
        {
            determineState();
        }
        _processing = false;
        fill();
    }

    private void tapReroll()
    {
        if (_processing)
        {
            return;
        }
        _processing = true;
        // The extra callback also clears _processing, so the reroll button is usable again on that
        // path.
        Game.CONTROLLER.server.SchematicsReroll(_modulePlacement, tapRerollCallback, () => { _processing = false; });
    }

    private void tapRerollCallback(ServerRequest r)
    {
        _processing = false;
        // Rebuilds the card with the reroll animation.
        fillClaim(true);
    }

    private void tapAccept()
    {
        if (_processing)
        {
            return;
        }
        _processing = true;
        Game.CONTROLLER.server.SchematicsClaim(_modulePlacement, tapAcceptCallback);
    }

    private void tapAcceptCallback(ServerRequest r)
    {
        string code = r.parsed["code"].ToString();
        if (code.Equals("1"))
        {
            Game.CONTROLLER.modalLauncher.basicMessage(
                Stringuistics.get("ModalAllianceLab", "attach_item_message"),
                Stringuistics.get("ModalAllianceLab", "okay"));
            // On success _processing stays set until the received-items flow finishes its
            // callback.
            new ItemsReceivedSyncronous(r, () => { _processing = false; });
        }
        else
        {
            _processing = false;
            Game.CONTROLLER.modalLauncher.basicMessage(
                Stringuistics.get("ModalAllianceLab", "error_message", new string[] { code }),
                Stringuistics.get("ModalAllianceLab", "okay"));
        }
        // Refills in both cases so the layout matches the current decode record.
        fill();
    }

    #endregion

    private void determineState()
    {
        // Pages through the placements and chooses the layout: home when there is no record or it
        // is not busy, claim when the time has run out or the decode was skipped, decoding
        // otherwise. The previous timer is disposed first so only one ticks at a time.
        NGUITools.NormalizePanelDepths();

        if (_timer != null)
        {
            _timer.dispose();
        }
        _modulePlacement = _labs[_currentLabIndex];
        _currentDecode = Game.ME["schematics_decode"].get(_modulePlacement.getString("type"));
        if (_currentDecode != null)
        {
            int busy = _currentDecode.getInt("busy");
            if (busy == 1)
            {
                int rarity = _currentDecode.getInt("rarity");
                string func1 = _labType.getString("impact1_func");
                string func2 = _labType.getString("impact2_func");
                int start = _currentDecode.getInt("start");
                // Same formulas as fillHome; for example, start 1000, server time 1100 and
                // _decodeTime 300 leave _timePassed 100 and 200 seconds of countdown.
                _decodeTime = Mathf.FloorToInt((float)Functions.run(func1, _modulePlacement.getInt("upgrade")) * (float)Functions.run(func2, rarity));
                if (rarity == 1)
                {
                    string extraFunc = TypeSelect.select("level_functions", 64).getString("level_func");
                    _decodeTime = (int)(Functions.run(extraFunc));
                }
                _timePassed = ServerTime.get() - start;
                bool skipped = _currentDecode.getInt("skipped") == 1;
                // A skipped decode goes straight to claim even if time is left.
                if (_timePassed >= _decodeTime || skipped)
                {
                    toClaim();
                }
                else
                {
                    toDecoding();
                }
            }
            else
            {
                toHome();
            }
        }
        else
        {
            toHome();
        }
    }

    /// <summary>
    /// Plays the reroll effect on a chicklet: after a 0.25 s delay a rarity effect is attached and
    /// the card grows to 1.25 over 0.25 s, then it shrinks back to its starting scale.
    /// </summary>
    protected class RerollAnimation
    {
        public RerollAnimation(GameObject chicklet, Dictionary<string, object> item)
        {
            animate(chicklet, item);
        }

        private void animate(GameObject chicklet, Dictionary<string, object> item)
        {
            float duration = 0.25f;
            float growth = 1.25f;
            TweenScale tween = null;
            Vector3 old = Vector3.zero;
            TypeRow<string, object> row = TypeSelect.select(item["table"].ToString(), item["typeId"]);
            Action grow = () =>
            {
                // The effect prefab is chosen by the rarity's name under "etc/decode".
                GameObject resource = Helpers.resourceLoad("etc/decode" + TypeSelect.select("rarities", row["rarity"]).getString("name"));
                GameObject effect = NGUITools.AddChild(chicklet, resource);
                // Panel depth -1 puts the effect behind the chicklet's own panel.
                effect.GetComponent<UIPanel>().depth = -1;
                Helpers.fixUIParticles(effect);
                tween = UITweener.Begin<TweenScale>(chicklet, duration);
                tween.from = tween.value;
                tween.to = new Vector3(growth, growth, growth);
                // Read right after the tween begins, so it holds the starting scale that shrink
                // returns to.
                old = tween.value;
            };
            Action shrink = () =>
            {
                // The chicklet can be destroyed before this delay ends, for example when the tray
                // is cleared again.
                if (chicklet != null)
                {
                    TweenScale normalTween = UITweener.Begin<TweenScale>(chicklet, duration);
                    normalTween.from = new Vector3(growth, growth, growth);
                    normalTween.to = old;
                }
            };
            float speed = 0.25f;
            Helpers.Socket.DelayedCallback(grow, speed);
            // Scheduled at delay plus duration so shrinking starts when growing ends.
            Helpers.Socket.DelayedCallback(shrink, speed + duration);
        }
    }
}
