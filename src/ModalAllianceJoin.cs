/*
 * Lets a player search for alliances to join, or fill in a form to create one, with two tabs
 * switching between the join and create layouts. Each search clears the shared tray and sends the
 * search text to the server. It then adds a chicklet for each returned alliance that passes a
 * membership check, with a join button bound to that alliance's id. The create layout steps a
 * minimum value through a comma-separated list from a level_functions row and toggles the type
 * between Open and Invite Only before sending the form. Setup runs only on the first fill, and
 * every fill ends in a search.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class ModalAllianceJoin : Modal
{
    string           _searchText;
    List<string>     _minFpOptions;
    GameObject       _joinLayout;
    GameObject       _createLayout;
    GameObject       _noMatchFound;
    GameObject       _minFpText;
    GameObject       _trayV;
    int              _minFpIncrement = 100000;
    int              _minFpCap       = 1000000;
    ModalLauncher    _m              = new ModalLauncher();
    TabCommander     _tabCommander   = new TabCommander(false);
    bool             _firstFill      = true;
    
    public ModalAllianceJoin()
    {
        createVisual();
        fill();
    }
    
    void updateCache()
    {
        // Lookups run once. _minFpOptions holds the comma-separated entries of level_functions row
        // 48 as strings, so they can match the label text that the arrow handlers compare.
        if (_firstFill)
        {
            _trayV          = first("sharedTrayV");
            _joinLayout     = first("join");
            _createLayout   = first("create");
            _noMatchFound   = first("noResultsText", _joinLayout);
            _minFpText      = first("fleetLevelText", _createLayout);
            _minFpOptions   = new List<string>
                                  (TypeSelect.select("level_functions", 48).getString("level_func").Split(','));
        }
    }
    
    void fill()
    {
        updateCache();

        if (_firstFill)
        {
            // Hidden by default
            _noMatchFound.SetActive(false);
           
            // Layouts
            _tabCommander.addTab(first("tabJoin", null), tapJoinTab);
            _tabCommander.addTab(first("tabCreate", null), tapCreateTab);
            
            // Buttons
            setButton(tapSearch,         null, "searchButton");
            setButton(tapRefresh,        null, "refreshButton");
            setButton(tapLeftFpButton,   null, "fpLeftButton");
            setButton(tapRightFpButton,  null, "fpRightButton");
            setButton(tapTypeArrows,     null, "typeLeftButton");
            setButton(tapTypeArrows,     null, "typeRightButton");
            setButton(tapCreateButton,   null, "createButton");
            
            // Fill Texts
            setText("iconText", TypeSelect.select("level_functions", 49).getInt("level_func"), first("carbonValue", null));
            
            _createLayout.SetActive(false);
            
            // Set Enter as search
            EventDelegate.Add(first("searchInput", _joinLayout).GetComponent<UIInput>().onSubmit, tapSearch);
        }
        
        // This runs on every fill, so each refresh that falls back to fill still searches.
        tapSearch();
        _firstFill = false;
    }

	void fillChicklet(GameObject c, object o)
	{
        // Row 47 supplies the second number shown in the members text.
        int canBuildAt = TypeSelect.select("level_functions", 47).getInt("level_func");
        Dictionary<string, object> alliance = o as Dictionary<string, object>;

        setText("textChickletName", alliance["name"], c);
        setText("textChickletMembers", Stringuistics.get("ModalAllianceJoin", "members", new string[]{alliance["members"].ToString(), canBuildAt.ToString()}), c);
        setText("textChickletFPValue", alliance["sum_fp"], c);

        // The lambda captures this alliance's id, so each join button starts the join flow for its
        // own row.
        setButton(() => { tapJoinAllianceButton(Convert.ToInt32(alliance["id"])); }, c, "joinButton");
	}
    
    void tapJoinTab()
    {
        _createLayout.SetActive(false);
        _joinLayout.SetActive(true);
        // Switching to Join refreshes the results; raising the layout waits one frame after it is
        // activated.
        tapRefresh();
        Game.SINGLETON.WaitOneFrame(() => { NGUITools.BringForward(_joinLayout); });
    }
    
    void tapCreateTab()
    {
        _joinLayout.SetActive(false);
        _createLayout.SetActive(true);
        Game.SINGLETON.WaitOneFrame(() => { NGUITools.BringForward(_createLayout); });
    }
    
    void tapSearch()
    {
        _noMatchFound.SetActive(false);
        _searchText = first("searchInput", null).GetComponent<UILabel>().text;
        trayClear(_trayV.GetComponentInChildren<UIGrid>());
        Game.CONTROLLER.server.AllianceSearch(_searchText, tapSearchCallback);
    }
    
    void tapSearchCallback(ServerRequest r)
    {
        List<object> views = r.parsed["results"] as List<object>;
        // The no-match text shows only when the server returns no results; results skipped by the
        // checks below do not show it.
        if (views.Count == 0)
        {
            _noMatchFound.SetActive(true);
            Game.SINGLETON.WaitOneFrame(() => { NGUITools.BringForward(_noMatchFound); });
        }

        foreach (object view in views)
        {
            Dictionary<string, object> alliance = view as Dictionary<string, object>;
            
            // Can you join this alliance?
            // Do not show if:
            //  - Your FP is lower than the alliance minimum
            //  - The alliance is full (quickInt(47))
            int currentAllianceMinimum  = 0;
            int allianceCurrentMembers  = Convert.ToInt32(alliance["members"]);
            // Full alliances are skipped: if quickInt(47) returns 20, an alliance listing 20
            // members is left out and one with 19 is shown.
            if ((currentAllianceMinimum  > Game.ME["fleets"].sum("power")) ||
                (allianceCurrentMembers >= quickInt(47)))
            {
                continue;
            }
            
            // Openness: 1 - Open, 2 - Invite
            var openness = Convert.ToInt32(alliance["openness"]);
            
            // Create Chicklet & add to Tray
			tray2CreateChickletAbstract(alliance, "chickletAllianceJoin", fillChicklet, _trayV);
        }
        Game.SINGLETON.WaitOneFrame(() => { NGUITools.BringForward(_trayV.transform.Find("grid").gameObject); });
    }
    
    void tapLeftFpButton()
    {
        string newFpOption   = _minFpOptions[0];
        string currentValue  = _minFpText.GetComponent<UILabel>().text;
        // Traced with options 0,100000,200000: label 100000 is index 1 and becomes 0. At index 0,
        // or with text not in the list, the first option is set.
        int    index         = _minFpOptions.IndexOf(currentValue);
        if (index > 0)
        {
            newFpOption = _minFpOptions[index - 1];
        }
        setText("fleetLevelText", newFpOption.ToString(), _createLayout);
    }

    void tapRightFpButton()
    {
        int    max           = _minFpOptions.Count - 1;
        string newFpOption   = _minFpOptions[max];
        string currentValue  = _minFpText.GetComponent<UILabel>().text;
        // Stepping right, label 100000 becomes 200000 and the last option stays put. Text not in
        // the list gives index -1 and becomes the first option.
        int    index         = _minFpOptions.IndexOf(currentValue);
        if (index != max)
        {
            newFpOption = _minFpOptions[index + 1];
        }
        setText("fleetLevelText", newFpOption.ToString(), _createLayout);
    }
    
    void tapTypeArrows()
    {
        string currentValue  = first("typeInput", _createLayout).GetComponent<UILabel>().text;
        // Any text other than Open switches to Open.
        currentValue = (currentValue == "Open" ? "Invite Only" : "Open");
        setText("typeInput", currentValue, _createLayout);
    }
    
    void tapCreateButton()
    {
        var name            = first("nameInput", null).GetComponent<UILabel>().text;
        var message         = first("messageInput", null).GetComponent<UILabel>().text;
        // The minimum is parsed from the label, so its text must be a whole number or
        // Convert.ToInt32 throws.
        var minFp           = Convert.ToInt32(first("fleetLevelText", null).GetComponent<UILabel>().text);
        var type            = (first("typeInput", null).GetComponent<UILabel>().text == "Open" ? 1 : 2); // 1 Open 2 invite
        
        Game.CONTROLLER.server.AllianceCreate(name, message, minFp, type, attemptAllianceCreateCallback);
    }

    void attemptAllianceCreateCallback(ServerRequest r)
    {
        // Only a code of 1 counts as success, which switches to the alliance context with the
        // default fleet and closes this modal. Any other code only shows an error.
        if (!r.parsed["code"].ToString().Equals("1"))
        {
            Game.CONTROLLER.modalLauncher.basicMessage(Stringuistics.get("ModalAllianceJoin", "error_create_alliance"), Stringuistics.get("ModalAllianceJoin", "okay"));
        }
        else
        {
            Game.CONTROLLER.modalLauncher.basicMessage(Stringuistics.get("ModalAllianceJoin", "success_create_alliance"), Stringuistics.get("ModalAllianceJoin", "okay"));
            new ContextLoader(Context.CONTEXT_MODE.ALLIANCE, Game.ME.defaultFleet);
            this.close();
        }
    }
    
    void tapJoinAllianceButton(int allianceId)
    {
        // close is passed as the callback, so this modal closes when allianceManageNew invokes it.
        _m.allianceManageNew(allianceId, close, false);
    }
    
    void tapRefresh()
    {
        string currentText  = first("searchInput", null).GetComponent<UILabel>().text;
        trayClear(_trayV.GetComponentInChildren<UIGrid>());
        _noMatchFound.SetActive(false);
        // The search reruns only if a stored search exists and neither it nor the current input is
        // the placeholder Search Text. Otherwise fill runs, which after its first call just calls
        // tapSearch, so both paths search again.
        if (_searchText != null && _searchText != String.Empty && _searchText != "Search Text" && currentText != "Search Text")
        {
            tapSearch();
        }
        else
        {
            fill();
        }
    }
}
