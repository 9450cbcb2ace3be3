/*
 * Shows leaderboards in a modal with five tabs: four player boards from PELeaderboardsTop and one
 * alliance board from AllianceLeaderboardFP. A tab handler returns while _busy is set; otherwise
 * setTab highlights the tab and sets _busy, and the fill method clears the shared tray and sends a
 * request. Each callback writes the player's fixed row, creates a chicklet per entry numbered by
 * _order and clears _busy. _fillMode, set before each request, decides what a row's button does.
 * The constructor opens the first tab through fill.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class ModalLeaderboard : Modal
{
    GameObject _tray;
    UILabel _fixedLeft;
    UILabel _fixedRight;
    /// <summary>
    /// True from setTab until a callback finishes, so tab clicks during a request are ignored.
    /// </summary>
    bool _busy = false;
    bool _firstFill = true;
    Dictionary<string, GameObject> _tabs = new Dictionary<string, GameObject>();
    /// <summary>
    /// One-based position written into each row; each callback resets it to 1 and each chicklet
    /// increments it.
    /// </summary>
    int _order = 1;
	/// <summary>
	/// Shown beside each alliance's member count; fill replaces it with the level_functions value.
	/// </summary>
	int _allianceSize = 20;
    string _fillMode = string.Empty;

    public ModalLeaderboard() : base()
    {
        createVisual();
        _tabs["sumFleet"] = first("tab_sum_fleet");
        _tabs["fleet"] = first("tab_fleet");
        _tabs["base"] = first("tab_base");
        _tabs["sector"] = first("tab_sector");
        _tabs["alliance"] = first("tab_alliance");
        _tray = first("sharedTrayV");
        _fixedLeft = first("textModalPlayer").GetComponent<UILabel>();
        _fixedRight = first("textModalScore").GetComponent<UILabel>();
        fill();
    }

    override public void close()
    {
        base.close();
    }

    /// <summary>
    /// One-time setup: reads the member cap, wires the five tab buttons and opens the sum-fleet
    /// tab; afterwards _firstFill stays false and later calls do nothing.
    /// </summary>
    private void fill()
    {
        if (_firstFill)
        {
            _allianceSize = TypeSelect.select("level_functions", 47).getInt("level_func");
            setButton(toTabSumFleet, _tabs["sumFleet"]);
            setButton(toTabFleet, _tabs["fleet"]);
            setButton(toTabBase, _tabs["base"]);
            setButton(toTabSector, _tabs["sector"]);
            setButton(toTabAlliance, _tabs["alliance"]);
            toTabSumFleet();
        }
        _firstFill = false;
    }

    /// <summary>
    /// Empties the tray, sets the grid cells to 1 by 1 and shows the loading text in the fixed row
    /// until a callback replaces it.
    /// </summary>
    private void fillReset()
    {
        trayClear(_tray);
        UIGrid gridW = _tray.transform.Find("grid").GetComponent<UIGrid>();
        gridW.cellWidth = 1;
        gridW.cellHeight = 1;
        _fixedLeft.text = Stringuistics.get("ModalLeaderboard", "loading");
        _fixedRight.text = string.Empty;
    }
    private void fillSumFleet()
    {
        fillReset();
        // Shares "fleet" mode with the fleet tab, so its rows also get the view-fleet button.
        _fillMode = "fleet";
        Game.CONTROLLER.server.PELeaderboardsTop(4, 100, fillScoreCallback);
    }
    private void fillFleet()
    {
        fillReset();
        _fillMode = "fleet";
        Game.CONTROLLER.server.PELeaderboardsTop(1, 100, fillScoreCallback);
    }
    private void fillBase()
    {
        fillReset();
        _fillMode = "base";
        Game.CONTROLLER.server.PELeaderboardsTop(2, 100, fillScoreCallback);
    }
    private void fillSector()
    {
        fillReset();
        _fillMode = "sector";
        Game.CONTROLLER.server.PELeaderboardsTop(3, 100, fillScoreCallback);
    }
    private void fillAlliance()
    {
        fillReset();
        _fillMode = "alliance";
        Game.CONTROLLER.server.AllianceLeaderboardFP(string.Empty, fillAllianceCallback);
    }

	/// <summary>
	/// The fixed row shows "rank) name" and the summed points from myRow when myRank is present,
	/// and the not-in-alliance text otherwise.
	/// </summary>
	private void fillAllianceCallback(ServerRequest r)
	{ 
		List<object> list = r.parsed["data"] as List<object>;
		string myRank = string.Empty;
		if (r.parsed.ContainsKey("myRank"))
		{
			myRank = r.parsed["myRank"].ToString();
			Dictionary<string, object> myScore = r.parsed["myRow"] as Dictionary<string, object>;
			_fixedLeft.text = myRank + ") " + myScore["name"].ToString();
			_fixedRight.text = myScore["sum_fp"].ToString();
		}
		else
		{
            _fixedLeft.text = Stringuistics.get("ModalLeaderboard", "not_part_of_alliance");
			_fixedRight.text = string.Empty;
		}
        _order = 1;
        foreach (object o in list)
        {
            Dictionary<string, object> score = o as Dictionary<string, object>;
            tray2CreateChickletAbstract(score, "chickletAllianceLeadboardFP", fillAllianceChicklet, _tray);
        }
		_busy = false;
	}

	/// <summary>
	/// The row whose id equals the player's alliance value gets a blue background and the
	/// your_alliance text. In "alliance" mode it also shows members against _allianceSize, the
	/// summed points and a button that opens that alliance.
	/// </summary>
	private void fillAllianceChicklet(GameObject c, object o)
	{ 
		Dictionary<string, object> score = o as Dictionary<string, object>;
		setText("allianceName", _order + ") " + score["name"], c);
		int allianceId = Convert.ToInt32(score["id"]);
        if (allianceId == Convert.ToInt32(Game.ME.val("alliance")))
        {
    		setImage("background", "ICON_BG_BLUE", c);
			setText("allianceName", Stringuistics.get("ModalLeaderboard", "your_alliance", Convert.ToString(_order), Convert.ToString(score["name"])), c);
        }
		if (_fillMode == "alliance")
		{
			setText("members", Stringuistics.get("ModalLeaderboard", "members", Convert.ToString(score["members"]), Convert.ToString(_allianceSize)), c);
			setText("allianceFPText", score["sum_fp"], c);
			setButton(delegate{viewAlliance(allianceId);}, c, "viewButton");
		}
        _order++;
	}
    
    /// <summary>
    /// Calls fillReset again before drawing; the fixed row then shows "myRank) " plus the player's
    /// name, with myScore on the right.
    /// </summary>
    private void fillScoreCallback(ServerRequest r)
    {
        fillReset();
        _fixedLeft.text = r.parsed["myRank"] + ") " + Game.ME.val("name");
        _fixedRight.text = r.parsed["myScore"] + string.Empty;
        _order = 1;
        List<object> scoreList = r.parsed["scores"] as List<object>;
        foreach (object o in scoreList)
        {
            Dictionary<string, object> score = o as Dictionary<string, object>;
            tray2CreateChickletAbstract(score, "chickletLeaderboard", fillChicklet, _tray);
        }
        _busy = false;
    }
    /// <summary>
    /// The player's own row, matched by userid against Config.USER_ID, is blue. The action button
    /// reads view and opens the fleet in "fleet" mode, reads visit and visits the base in "base"
    /// mode, and is destroyed in any other mode.
    /// </summary>
    private void fillChicklet(GameObject c, object o)
    {
        Dictionary<string, object> score = o as Dictionary<string, object>;
        setText("playerName", _order + ") " + score["name"], c);
        setText("playerScore", string.Empty + score["score"], c);
        if (Convert.ToString(score["userid"]) == Config.USER_ID)
        {
            setImage("background", "ICON_BG_BLUE", c);
            setText("playerName", Stringuistics.get("ModalLeaderboard", "this_is_you", Convert.ToString(_order), Convert.ToString(score["name"])), c);
        }
        GameObject button = first("actionButton", c);
        if (_fillMode == "fleet")
        {
            button.GetComponentInChildren<UILabel>().text = Stringuistics.get("ModalLeaderboard", "view");
            setButton(delegate { viewFleet(string.Empty + score["userid"]); }, c, "actionButton");
        }
        else if (_fillMode == "base")
        {
            button.GetComponentInChildren<UILabel>().text = Stringuistics.get("ModalLeaderboard", "visit");
            setButton(delegate { viewBase(string.Empty + score["userid"]); }, c, "actionButton");
        }
        else
        {
            NGUITools.Destroy(button);
        }
        _order++;
    }

	private void viewAlliance(int allianceId)
	{
		Game.CONTROLLER.modalLauncher.allianceManageNew(allianceId, close, true);
	}

    private void viewBase(string userid)
    {
        // Switches to VISIT context for that user id, then closes the modal.
        Game.CONTROLLER.toContext(Context.CONTEXT_MODE.VISIT, null, 0, userid, 0, null);
        close();
    }

    private void viewFleet(string userid)
    {
        Game.CONTROLLER.viewFleet(userid, close);
    }

    private void toTabSumFleet()
    {
        if (_busy) return;
        setTab(_tabs["sumFleet"]);
        fillSumFleet();
    }
    private void toTabFleet()
    {
        if (_busy) return;
        setTab(_tabs["fleet"]);
        fillFleet();
    }
    private void toTabBase()
    {
        if (_busy) return;
        setTab(_tabs["base"]);
        fillBase();
    }
    private void toTabSector()
    {
        if (_busy) return;
        setTab(_tabs["sector"]);
        fillSector();
    }
    private void toTabAlliance()
    {
        if (_busy) return;
        setTab(_tabs["alliance"]);
        fillAlliance();
    }

    /// <summary>
    /// Sets _busy first, and only a callback clears it again; all tabs get the light sprite and the
    /// chosen one the dark sprite.
    /// </summary>
    private void setTab(GameObject setTab)
    {
        _busy = true;
        foreach(var pair in _tabs)
        {
            pair.Value.GetComponentInChildren<UIButton>().normalSprite = "tabMedBlue";
        }
        setTab.GetComponentInChildren<UIButton>().normalSprite = "tabDarkBlue";
    }
}
