/*
 * Shows a ladder (ranked season) modal. The constructor builds the visual, caches its widgets and
 * asks the server for the active ladders; the callback fills the selection tray and loads the
 * first ladder. loadLadder resets the per-ladder state and decides from Game.ME's ladder records
 * whether the player has joined. For a joined ladder it requests the top scores plus the player's
 * own rank, bucket and score; otherwise it fills at once. fill shows the overview or rewards tray
 * for the current tab, and a TickingTimer drives a countdown to the ladder's end that reloads the
 * seasons at zero. Nested tray and chicklet classes draw the ladder list, the ranking rows and the
 * reward tiers, reading the modal's _curLadder, _myRank and _myBucket.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class ModalLadder : Modal
{
    public int seasonsToShow;
    public int curSeason;
    private int _curLadderIndex;
    public LadderParser activeLadders;
    public LadderContents _curLadder;
    private List<LadderRank> _topPlayers;
    private TraySelection _traySelection;
    private TrayRankRewards _trayRewards;
    private TrayOverview _trayOverview;
    /// <summary>
    /// Number of top scores requested from LadderGetScore for the overview tray.
    /// </summary>
    private int NUM_OF_TOP_SHOWN = 25;
    private UILabel _textJoin;
    private UILabel _textTimer;
    private UILabel _textDescription;
    private UILabel _textLoading;
    private GameObject _fixedChicklet;
    private GameObject _battleButton;
    private GameObject _joinButton;
    private TickingTimer _timer;
    /// <summary>
    /// Set when the countdown reaches zero and seasons are being reloaded, so tickTime asks for
    /// them only once until it sees a positive time again.
    /// </summary>
    private bool _busy;
    private bool _joined;
    /// <summary>
    /// True until the first fill(); it guards the one-time widget lookups in updateCache and the
    /// button and timer wiring in fill.
    /// </summary>
    private bool _firstFill = true;
    /// <summary>
    /// Name of the selected tab GameObject, which fill compares with "tabOverview" and
    /// "tabRewards"; any other value makes fill show neither tray.
    /// </summary>
    private string _curTab;
    private List<GameObject> _tabs = new List<GameObject>();
    public int _myRank;
    public int _myScore;
    /// <summary>
    /// One-based reward tier from the server's rankInfo; 0 means none, so no prize row is
    /// highlighted (a row highlights when bucket - 1 equals its index).
    /// </summary>
    public int _myBucket;

    public ModalLadder() : base()
    {
        // updateCache must run after createVisual because it looks up widgets in the visual, and
        // before loadSeasons because the callback uses the cached trays.
        createVisual();
        updateCache();
        loadSeasons();
    }

    public override void close()
    {
        base.close();
    }

    private void loadSeasons()
    {
        Game.CONTROLLER.server.LadderGet(loadSeasonsCallback);
    }

    /// <summary>
    /// With an empty "ladders" list the tabs and both sides are removed and a message is shown.
    /// Otherwise the first ladder becomes current and is loaded with canReload true;
    /// _curLadderIndex starts at 0, so a plain loadLadder(0) would return early.
    /// </summary>
    private void loadSeasonsCallback(ServerRequest r)
    {
        Dictionary<string, object> response = r.parsed;
        List<object> ladders = response["ladders"] as List<object>;
        
        if(ladders.Count <= 0) 
        { 
            showNoLadders();
            return; 
        }
        
        activeLadders = new LadderParser(r); 
        _curLadder = activeLadders[0];
        _traySelection.fill();
        loadLadder(0, true);
    }

    /// <summary>
    /// Switches to the ladder at index: clears the old ranks and trays, moves to the overview tab
    /// without filling and refreshes the chicklet header. It then either requests scores (joined)
    /// or fills at once; fillEntered and tickTime then update the join/battle widgets and the
    /// countdown for the new ladder.
    /// </summary>
    public void loadLadder(int index, bool canReload = false) //Fires on each ladder change.
    {
        //We don't wanna reload if the ladder was already opened by default,
        //or if this was triggered by clicking a tab. 
        if (!canReload && _curLadderIndex.Equals(index))
        {
            return;
        }
        
        _curLadder = activeLadders[index];
        _curLadderIndex = index;
        // Joined means the player's local ladder records hold one with this id; no server call is
        // made here.
        _joined = Game.ME["ladders"].where("id", _curLadder.id, "=").count > 0;
        // Reset so the previous ladder's reward row is not highlighted while the new scores load.
        _myBucket = 0;
        _topPlayers = null;
        _trayOverview.clear();
        _trayRewards.clear();
        
        // Join widgets are hidden first; fill shows them again for unjoined players on the
        // overview tab, and fillEntered sets their final state.
        hideEntered(true);
        // fillAfter is false so the tab changes without filling; the single fill happens below or
        // in the score callback.
        setTab(_tabs[0], false);
        fillLadderInfo();
        
        if(_joined)
		{
            // The loading text stays visible until fill hides it at the end of the score callback.
            _textLoading.alpha = 1.0f;
            Game.CONTROLLER.server.LadderGetScore(_curLadder.id, NUM_OF_TOP_SHOWN, Game.ME.id, loadTopPlayersCallback);
        }
        else
        {
            fill();
        }
        
        fillEntered();
        tickTime();
    }

    /// <summary>
    /// Builds the rank list from "scores", where isMe counts only when it equals the boolean true.
    /// It reads the player's score, rank and bucket from "rankInfo", then refreshes the header and
    /// fills, which also hides the loading text.
    /// </summary>
    private void loadTopPlayersCallback(ServerRequest r)
    {
        Dictionary<string, object> response = r.parsed;
        List<object> ranks = response["scores"] as List<object>;
        _topPlayers = new List<LadderRank>();
        
        foreach (Dictionary<string, object> rank in ranks)
        {
            _topPlayers.Add(new LadderRank(Convert.ToInt32(rank["rank"]), Convert.ToInt32(rank["score"]), rank["name"].ToString(),
                                        rank["title"].ToString(), rank["isMe"].Equals(true)));
        }
        Dictionary<string, object> personalRank = (Dictionary<string, object>)response["rankInfo"];
        _myScore = Convert.ToInt32(personalRank["score"]);
        _myRank = Convert.ToInt32(personalRank["rank"]);
        _myBucket = Convert.ToInt32(personalRank["bucket"]);
        
        fillLadderInfo();
        fill();
    }

    /// <summary>
    /// Runs when LadderJoin answers: it reloads the current ladder with canReload so _joined is
    /// recomputed, then refills each selection chicklet so the joined ladder hides its counter.
    /// </summary>
    private void enteredCallback()
    {
        loadLadder(_curLadderIndex, true);
        _traySelection.update();
    }

    private void fillEntered()
    {
        if (_joined) //Hide the join button, replace it with the chicklet and the battle button (updated elsewhere).
        {
            // Battle button alpha is the ladder type's "battle" integer, so types with 0 there
            // keep it invisible.
            _battleButton.GetComponent<UIWidget>().alpha = TypeSelect.select("ladder_names", _curLadder.typeId).getInt("battle");
            _textJoin.text = Stringuistics.get("ModalLadder", "join");
            _joinButton.GetComponent<UIWidget>().alpha = 0;
            _fixedChicklet.GetComponent<UIWidget>().alpha = 1;
            _textJoin.GetComponent<UIWidget>().alpha = 0;
        }
        else //Only reveal the join button.
        {
            _battleButton.GetComponent<UIWidget>().alpha = 0;
            _joinButton.GetComponent<UIWidget>().alpha = 1;
            _fixedChicklet.GetComponent<UIWidget>().alpha = 0;
            _textJoin.GetComponent<UIWidget>().alpha = 1;
        }
    }

    
    /// <summary>
    /// Toggles only the join button and its label; the battle button and the fixed chicklet are
    /// left as they are.
    /// </summary>
    private void hideEntered(bool hide)
    {
        if (hide)
        {
            _joinButton.GetComponent<UIWidget>().alpha = 0;
            _textJoin.GetComponent<UIWidget>().alpha = 0;
        }
        else
        {
            _joinButton.GetComponent<UIWidget>().alpha = 1;
            _textJoin.GetComponent<UIWidget>().alpha = 1;
        }
    
    }

    /// <summary>
    /// Each tab button calls setTab with its default fillAfter, so a tab click highlights the tab
    /// and then fills.
    /// </summary>
    private void updateCache()
    {
        if (_firstFill)
        {
            _tabs.Add(first("tabOverview"));
            _tabs.Add(first("tabRewards"));
            setButton(() => setTab(_tabs[0]), _tabs[0]);
            setButton(() => setTab(_tabs[1]), _tabs[1]);
            _traySelection = new TraySelection(first("traySelection"), this);
            _trayOverview = new TrayOverview(first("trayOverview"), this);
            _trayRewards = new TrayRankRewards(first("trayRewards"), this);
            _textJoin = first("textJoin").GetComponent<UILabel>();
            _textTimer = first("textModalTimer").GetComponent<UILabel>();
            _textDescription = first("textModalDescription").GetComponent<UILabel>();
            _fixedChicklet = first("fixedChicklet");
			_textLoading = first("textLoading").GetComponent<UILabel>();
            _battleButton = first("buttonBattle");
            _joinButton = first("buttonJoin");
        }
    }

    /// <summary>
    /// The first call wires the battle and join buttons and starts the countdown timer; later calls
    /// only redraw. The join lambda reads _curLadder when clicked, so it joins whichever ladder is
    /// current at that moment.
    /// </summary>
    private void fill()
    {
        if (_firstFill)
        {
            setButton(startBattle, _battleButton);
            setButton(() =>
                        Game.CONTROLLER.server.LadderJoin(_curLadder.id, s => enteredCallback()), _joinButton);
            _timer = new TickingTimer(1.0f, 0, null, tickTime);
            tickTime();
            _firstFill = false;
        }
        
        // On the overview tab unjoined players see the join widgets and the rank panel is hidden;
        // on the rewards tab the join widgets are hidden.
        if (_curTab == "tabOverview")
        {
            showOverview();
            if (!_joined)
            {
                hideEntered(false);
                _trayOverview.show = false;
            }
        }
        else if (_curTab == "tabRewards")
        {
            showRewards();
            if (!_joined)
            {
                hideEntered(true);
            }
        }
        // Both the direct path and the score callback end here, so this is where loading ends.
        _textLoading.alpha = 0.0f;
    }

    /// <summary>
    /// Writes "[#" + _myRank + "] " plus the player's name and the score into the fixed chicklet;
    /// rank 3 gives "[#3] " followed by the name.
    /// </summary>
    private void fillLadderInfo()
    {
        first("playerInfo", _fixedChicklet).GetComponent<UILabel>().text = "[#" + _myRank + "] " + Game.ME.nameOnly;
        first("playerScore", _fixedChicklet).GetComponent<UILabel>().text = _myScore.ToString();
    }
    
    /// <summary>
    /// The rewards tray is rebuilt from the current ladder each time the tab is shown, and its
    /// scroll is reset.
    /// </summary>
    private void showRewards()
    {
        _trayRewards.show = true;
        _trayOverview.show = false;
        _textDescription.GetComponent<UILabel>().text = Stringuistics.get("ModalLadder", "rewards");
        _trayRewards.updateLadder(_curLadder);
        _trayRewards.resetScroll();
    }

    private void showOverview()
    {
        _trayRewards.show = false;
        _trayOverview.show = true;
        _textDescription.GetComponent<UILabel>().text =
            TypeSelect.select("ladder_names", _curLadder.typeId).getString("description");
        // Rank rows are rebuilt only after scores have arrived for a joined ladder; otherwise the
        // tray stays as loadLadder cleared it.
        if (_joined && _topPlayers != null)
        {
            _trayOverview.updateLadder(_topPlayers);
        }
    }

    /// <summary>
    /// Removes the tabs and both sides and puts the no-ladders message in the loading label; that
    /// label stays visible because fill is never reached.
    /// </summary>
    private void showNoLadders()
    {
        NGUITools.Destroy(first("tabOverview"));
        NGUITools.Destroy(first("tabRewards"));
        NGUITools.Destroy(first("leftSide"));
        NGUITools.Destroy(first("rightSide"));
        _textLoading.text = Stringuistics.get("ModalLadder", "no_ladders");
    }

    /// <summary>
    /// Seconds left are clamped at 0. At zero the seasons are reloaded once, guarded by _busy, and
    /// the label keeps its last text; _busy clears when a positive time is seen again. Example:
    /// endTime 1000 and server time 940 give 60, passed to Helpers.TimeToHuman with 4.
    /// </summary>
    private void tickTime() //Countdown timer
    {
        int secondsLeft = Math.Max(0, _curLadder.endTime - ServerTime.get());
        if (secondsLeft == 0)
        {
            if (!_busy)
            {
                _busy = true;
                loadSeasons();
            }
        }
        else
        {
            _busy = false;
            _textTimer.text = Helpers.TimeToHuman(secondsLeft, 4);
        }
    }

    /// <summary>
    /// The action depends on the ladder type's "type" string. "fleetraid" launches a fleet raid
    /// with the default fleet, passing close and startBattleFail as callbacks. "rift" opens rifts
    /// and closes only when the strongest fleet's power reaches the required value, and otherwise
    /// shows the locked prompt with that value.
    /// </summary>
    private void startBattle()
    {
        string battleFunction = TypeSelect.select("ladder_names", _curLadder.typeId).getString("type");
        if (battleFunction.Equals("fleetraid"))
        {
            new BattleLauncher(Context.CONTEXT_MODE.FLEETRAID, 
                                Game.ME.defaultFleet, 
                                close, 
                                startBattleFail);
        }
        else if (battleFunction.Equals("rift"))
        {
            int powerNeeded = TypeSelect.select("level_functions", 73).getInt("level_func");
            if (Game.ME["fleets"].max("power") < powerNeeded)
            {
                Game.CONTROLLER.modalLauncher.unlock(
                    Stringuistics.get("UIBottomRightButtons", "rift_locked_title"), 
                    Stringuistics.get("UIBottomRightButtons", "rifts_warning") + 
                    Stringuistics.get("UIBottomRightButtons", "rifts_friends"), 
                    powerNeeded); 
            }
            else
            {
                Game.CONTROLLER.modalLauncher.rift();
                close();
            }
        }
        else if (battleFunction.Equals("operations_collected"))
        {
            //This doesn't exist yet.
        }
    }

    /// <summary>
    /// Failure callback for BattleLauncher; the modal stays open.
    /// </summary>
    private void startBattleFail()
    {
        //Do nothing
    }

    /// <summary>
    /// Every tab gets the light sprite and the chosen one the dark sprite; _curTab takes the chosen
    /// GameObject's name.
    /// </summary>
    private void setTab(GameObject chosenTab, bool fillAfter = true)
    {
        foreach (GameObject t in _tabs)
        {
            t.GetComponentInChildren<UIButton>().normalSprite = "tabMedBlue";
        }
        chosenTab.GetComponentInChildren<UIButton>().normalSprite = "tabDarkBlue";
        _curTab = chosenTab.name;
		if(fillAfter)
        {
           fill();
        }
	}

    /// <summary>
    /// Lists one clickable chicklet per active ladder; a click loads that ladder and re-marks each
    /// chicklet's background.
    /// </summary>
    class TraySelection : Tray
    {
        private List<LadderRank> _ranks;
        private ModalLadder _modal;

        public TraySelection(GameObject tray, 
                            ModalLadder m) : base(tray, m)
        {
            _modal = m;
        }

        public override void fill()
        {
            clear();
            int panelDepth = _tray.GetComponent<UIPanel>().depth;
            int i = 0;
            foreach (LadderContents l in _modal.activeLadders.list)
            {
                // The lambda captures variables, not values, and i is declared outside the loop,
                // so without the per-iteration copy every click would see i's final value.
                var temp = i; //If we don't do this, the onClick event will not fire correctly.
                ChickletSelection chickletSelect = new ChickletSelection(this, l);
                addChicklet(chickletSelect);
                GameObject choice = chickletSelect.visual.GetComponentInChildren<BoxCollider>().gameObject;
                UIEventListener.Get(choice).onClick += (GameObject _) => setLadder(temp);
                choice.GetComponent<UIWidget>().depth = panelDepth;
                var dsv = visual.AddComponent<UIDragScrollView>();
                dsv.mSnapTray = choice;
                i++;    
            }
        }

        /// <summary>
        /// loadLadder runs without canReload, so clicking the ladder that is already open does not
        /// reload it; highlights refresh either way.
        /// </summary>
        private void setLadder(int index)
        {
            _modal.loadLadder(index);
            setSelected();
        }
        private void setSelected()
        {
            foreach (ChickletSelection chicklet in _chicklets)
            {
                chicklet.fillSelected();
            }
        }

        /// <summary>
        /// Re-runs each chicklet's full fill, which re-reads the name, icon, joined state and
        /// highlight.
        /// </summary>
        public void update()
        {
            foreach (ChickletSelection chicklet in _chicklets)
            {
                chicklet.fill();
            }
        }
    }

    /// <summary>
    /// Shows a ladder's name and icon from its ladder_names row, with a blue background when it is
    /// the modal's current ladder and grey otherwise.
    /// </summary>
    class ChickletSelection : Chicklet
    {
        private LadderContents _ladder;
        UISprite _background;

        public ChickletSelection(TraySelection t, LadderContents ladder) : base("chickletLadderSelection", t)
        {
            _ladder = ladder;
            _background = first("background").GetComponent<UISprite>();
            fill();
        }

        public void fill()
        {
            var select = TypeSelect.select("ladder_names", _ladder.typeId);
            setText("ladderTitle", select.getString("name"));
            var icon = first("typeIcon").GetComponent<UISprite>();
            icon.spriteName = select.getString("icon");
            // Only "uiAtlas" and "atlas2" replace the atlas, taken from the Socket object; any
            // other value leaves the prefab's atlas.
            if (select.getString("atlas").Equals("uiAtlas"))
            {
                icon.atlas = UnityEngine.GameObject.Find("Socket").GetComponent<Socket>().AtlasUI;
            }
            else if (select.getString("atlas").Equals("atlas2"))
            {
                icon.atlas = UnityEngine.GameObject.Find("Socket").GetComponent<Socket>().Atlas2;
            }
            //Counter thing, don't bother showing if joined already. Also hide counter.
            if (Game.ME.ladderJoined(_ladder.id))
            {
                first("counter").GetComponent<UIWidget>().alpha = 0;
            }
            fillSelected();
        }

        public void fillSelected()
        {
            if (_ladder.id.Equals(((ModalLadder)_tray.modal)._curLadder.id))
            { 
                _background.spriteName = "FRAME_THIN_BLUE";
            }
            else
            {
                _background.spriteName = "GREY_30";
            }
        }
    }

    /// <summary>
    /// Holds one ChickletLadderRank per entry of the list given to updateLadder; show makes its
    /// panel fully visible or invisible through alpha.
    /// </summary>
    class TrayOverview : Tray
    {
        private UIPanel _panel;
        private List<LadderRank> _ranks;

        public TrayOverview(GameObject tray, Modal m) : base(tray, m)
        {
            _panel = visual.GetComponent<UIPanel>();
        }

        public void updateLadder(List<LadderRank> ranks)
        {
            _ranks = ranks;
            fill();
        }

        public override void fill()
        {
            clear();
            foreach (LadderRank r in _ranks)
            {
                addChicklet(new ChickletLadderRank(this, r));
            }
        }

        public bool show
        {
            set
            {
                if (value)
                {
                    _panel.alpha = 1;
                }
                else
                {
                    _panel.alpha = 0;
                }
            }
        }
    }

    class ChickletLadderRank : Chicklet
    {
        public string name;
        private LadderRank _rank;

        public ChickletLadderRank(Tray t, LadderRank r) : base("chickletLadderRank", t)
        {
            _rank = r;
            fill();
        }

        private void fill()
        {
            setText("playerInfo1", "[#" + _rank.rank + "] " + _rank.name);
            setText("playerScore", _rank.score);

            //Show the title for people who have one.
            if (_rank.title != null && _rank.title != "0")
            {
                // The bracketed title name replaces {0} in the row's format string, so the name
                // "Admiral" with the format "{0} of the Fleet" gives "[Admiral] of the Fleet".
                var select = TypeSelect.select("titles", _rank.title);
                string titleName = "[" + select.getString("name") + "]";
                string formatted = select.getString("format").Replace("{0}", titleName);
                setText("playerInfo2", formatted);
            }

            // Only the player's own row, flagged isMe by the server, gets the highlight sprite.
            if (_rank.isMe) //If this is your rank, make the score highlighted.
            {
                setImage("background", "FRAME_THIN_BLUE");
            }
        }
    }


    /// <summary>
    /// Builds one prize row per reward tier of the ladder passed to updateLadder; show works as in
    /// TrayOverview.
    /// </summary>
    class TrayRankRewards : Tray
    {
        private int _ladderSeason;
        private LadderContents _ladder;
        private int _order = 1;
        private int _allianceSize = 20;
        private UIPanel _panel;

        public TrayRankRewards(GameObject tray, Modal m) : base(tray, m)
        {
            _panel = visual.GetComponent<UIPanel>();
        }

        public void updateLadder(LadderContents info)
        {
            _ladder = info;
            fill();
        }

        public override void fill()
        {
            clear();

            int i = 0;
            //The lowest ranking people aren't guaranteed to get anything, so we ignore that drop here.
            for(int n = _ladder.dropMls.Count - 1; i < n; i++)
            {
                if (_ladder.rankEnds[i] != 0) //If this rank end is set to 0, it means the season is disabled.
                {
                    addChicklet(new ChickletLadderPrizeCategory(this, _ladder, i));
                }
            }
            addChicklet(new ChickletLadderPrizeCategory(this, _ladder, i));
            declareCollidable(_tray);
        }

        public bool show
        {
            set
            {
                if (value)
                {
                    _panel.alpha = 1;
                }
                else
                {
                    _panel.alpha = 0;
                }
            }
        }
    }

    /// <summary>
    /// One reward tier: an inner tray of the tier's drops, the required points (or the
    /// no-requirement text when the rank end is 0) and a highlight when the player's bucket
    /// matches.
    /// </summary>
    class ChickletLadderPrizeCategory : Chicklet
    {
        private int _index;
        private int _rank;
        private LadderContents _ladder;
        private TrayInnerRewards _innerTray;

        public ChickletLadderPrizeCategory(Tray t, LadderContents ladder, int index) : base("chickletLadderReward", t)
        {
            _index = index;
            _ladder = ladder;
            _rank = ((ModalLadder)t.modal)._myRank;
            fill();
        }

        private void fill()
        {
            Dropper d = new Dropper(_ladder.dropMls[_index]);
            _innerTray = new TrayInnerRewards(first("sharedTrayRewards"), tray.modal, d);
            _tray.declareCollidable(_innerTray.visual);
            int score = 0;
            if (_ladder.rankEnds[_index] == 0)
            {
                first("scoreIcon").GetComponent<UISprite>().alpha = 0.0f;
                first("textRank").GetComponent<UILabel>().text = Stringuistics.get("ModalLadder", "no_req");
            }
            else
            {
                score = _ladder.rankEnds[_index];
                first("textRank").GetComponent<UILabel>().text = Stringuistics.get("ModalLadder", "points", score.ToString());
            }

            // Bucket 2 highlights the row at index 1; bucket 0 matches no row.
            if (((ModalLadder)_tray.modal)._myBucket - 1 == _index) //Highlight the row your score puts you in.
            {
                first("background").GetComponent<UISprite>().spriteName = "FRAME_THIN_BLUE";
            }
        }

        /// <summary>
        /// Adds one ChickletReward per drop, then after one frame raises its panel depth by one so
        /// it draws above the surrounding rows.
        /// </summary>
        class TrayInnerRewards : Tray
        {
            private Dropper _drops;
            public TrayInnerRewards(GameObject tray, Modal m, Dropper d) : base(tray, m)
            {
                _drops = d;
                fill();
            }

            public override void fill()
            {
                for (int i = 0; i < _drops.list.Count; i++)
                {
                    ChickletReward reward = new ChickletReward(this, _drops, i);
                    addChicklet(reward);
                }
                Action toFront = delegate
                {
                    _tray.GetComponent<UIPanel>().depth++;  //This should fix the depth issue with the rewards tray and ladder rank trays.
                };
                UnityEngine.GameObject.Find("Socket").GetComponent<Socket>().WaitOneFrame(toFront);
            }
        }

        /// <summary>
        /// Shows "x" plus the amount. Skins hide the icon and load a texture from a bundle using
        /// the skins row's name and version; other drops hide the texture and use the atlas and
        /// sprite that the Dropper picks.
        /// </summary>
        class ChickletReward : Chicklet
        {
            private Dropper _drop;
            private UITexture _tex;
            private int _index;

            public ChickletReward(Tray t, Dropper d, int index) : base("chickletLadderRewardIcon", t)
            {
                _drop = d;
                _index = index;
                fill();
            }


            private void fill()
            {
                _tex = _visual.transform.Find("texture").gameObject.GetComponent<UITexture>();

                setText("textChickletIconValue", "x" + _drop.getAmount(_index), _visual);
                //is skin?
                if (_drop.getType(_index) == "skin")
                {
                    _visual.transform.Find("icon").gameObject.SetActive(false);
                    var skin = TypeSelect.select("skins", _drop.getSubtype(_index));
                    SkinLoader.LoadTextureFromBundle(skin.getString("skin"), skin.getInt("version"), _tex);
                }
                else
                {
                    _tex.gameObject.SetActive(false);
                    setAtlasAndSprite(_drop.selectAtlasAndSprite(_index), first("icon", _visual));
                }
            }

        }
    }
}
