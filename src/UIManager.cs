/*
 * Builds and drives the main HUD screen. Create instantiates the screenMain prefab and attaches
 * this component. Awake wires data-table listeners and builds the indicator helpers, and Start
 * anchors the corner groups to the UI camera, binds the corner buttons and fades the screen in.
 * Which extra pieces exist depends on the controller's context at startup: a fleet context gets
 * the fleet selector, base indicator and button suppressor, and a base context gets the toaster.
 * The display mode is shared state that the three switch methods read when setDisplayMode or a
 * world chat change repositions the right-hand groups, and dispose undoes the subscriptions and
 * destroys the screen.
 */
using Holoville.HOTween;
using Holoville.HOTween.Core;
using System;
using System.Collections.Generic;
using UnityEngine;

public class UIManager : MonoBehaviour  {
    private UIBottomMiddleManager _uiBottomMiddleManager;

    /// <summary>
    /// Created only in a base context by Start; setToaster uses it without a null check, so toaster
    /// calls belong to that context.
    /// </summary>
    private UIToaster _toaster                  = null;
    private UISaleTimer _saleTimer;
    private UIShopIndicator _shopIndicator;
    private UISocialIndicator _socialIndicator;
    private UIAllianceIndicator _allianceIndicator;
    private UIWheelIndicator _wheelIndicator;
    /// <summary>
    /// Set only when Start runs in a fleet context; updateFleetDisplay calls it without a null
    /// check, and switchFleetSelector does nothing while it is null.
    /// </summary>
    private UIFleetSelector _fleetSelector;
    private UICurrencyIndicator _currencyIndicator;
    private UISidePanelManager _sidePanelManager;
    private UIBaseIndicator _baseIndicator;
    private UILockedIndicator _lockedIndicator;
    private UIChatManager _chatManager;
    private UIVipDisplay _vipDisplay;
    private UIEventsManager _eventsManager;
    private UIButtonSupressor _buttonSupressor;

    /// <summary>
    /// Read by switchBottomRightPosition, switchTopRightPosition and switchFleetSelector; only
    /// setDisplayMode changes it.
    /// </summary>
    private DisplayMode _displayMode = DisplayMode.Normal;

    private bool _disposed = false;
    
    public enum DisplayMode {
        Normal,
        SidePanel
    }

    // Static

    static public UIManager Create() {
        GameObject container = Helpers.create("ui/screens/screenMain");
        UIManager ma = container.AddComponent<UIManager>();
        return ma;
    }

    /// <summary>
    /// The mode is stored before hideRight runs because each switch method reads _displayMode to
    /// pick its target; with animate false the offsets jump instead of tweening.
    /// </summary>
    public void setDisplayMode(DisplayMode d, bool animate = true) {
        _displayMode = d;
        hideRight(animate);
    }

    // MonoBehavior:

    void Start()    {
        // Starting at alpha 0 hides the layout work below; the tween then raises alpha from 0 to 1
        // over 3 seconds.
        gameObject.GetComponent<UIWidget>().alpha = 0;

        makeAnchors();
        bindButtons();
        TweenAlpha.Begin(gameObject, 3, 1).from = 0;

        // Removed again in dispose; otherwise the static event would keep a reference to this
        // screen after it is destroyed.
        WorldChatDisplay.DISPLAY_CHANGE += switchBottomRightPosition;

        // Created with no arguments here, unlike the alliance and base screen modules, which pass
        // the bottomMid object.
        _uiBottomMiddleManager = new UIBottomMiddleManager();

        // Only the fleet and base contexts get extra setup; in any other context neither the fleet
        // selector, the button suppressor nor the toaster exists.
        if (Game.CONTROLLER.context is ContextFleet)    {
            _fleetSelector = new UIFleetSelector(gameObject.transform.Find("bottomMid").gameObject);
            _uiBottomMiddleManager.addLayer("fleetSelector", _fleetSelector.visual);
            // Shows the fleet selector layer right away, and the bottom-left fleets button is
            // tinted blue to mark the current context.
            _uiBottomMiddleManager.displayLayer("fleetSelector", false, null, true);

            (gameObject.transform.Find("bottomLeft").Find("fleetsButton").Find("background")).GetComponent<UISprite>().spriteName = "ICON_BG_BLUE";
            (gameObject.transform.Find("bottomLeft").Find("fleetsButton").Find("background")).GetComponent<UIButton>().normalSprite = "ICON_BG_BLUE";

            _buttonSupressor = new UIButtonSupressor(gameObject);

        }   else if(Game.CONTROLLER.context is ContextBase) {

            (gameObject.transform.Find("bottomLeft").Find("baseButton").Find("background")).GetComponent<UISprite>().spriteName = "ICON_BG_BLUE";
            (gameObject.transform.Find("bottomLeft").Find("baseButton").Find("background")).GetComponent<UIButton>().normalSprite = "ICON_BG_BLUE";

            _toaster = new UIToaster(gameObject.transform.Find("bottomMid").gameObject);
            // Replaces the manager created above, so the base context ends up with a fresh one
            // that has the toaster layer and no fleet selector layer.
            _uiBottomMiddleManager = new UIBottomMiddleManager();
            _uiBottomMiddleManager.addLayer("toaster", _toaster.visual);

        }

    }

    private void makeAnchors()  {

        // Relative 1 on a right or top anchor means the camera's right or top edge, and relative 0
        // on the bottom anchor means its bottom edge. Absolute 0 leaves no offset;
        // switchBottomRightPosition and switchTopRightPosition change that offset later.
        Transform cam = GameObject.Find("UI Root").transform.Find("Camera");
            
        UIWidget wBR            = transform.Find("bottomRight").GetComponentInChildren<UIWidget>();
        wBR.rightAnchor.target  = cam;
        wBR.rightAnchor.relative = 1;
        wBR.rightAnchor.absolute = 0;

        wBR.bottomAnchor.target = cam;
        wBR.bottomAnchor.relative = 0;
        wBR.bottomAnchor.absolute = 0;


        UIWidget wTR            = transform.Find("topRight").GetComponentInChildren<UIWidget>();
        wTR.rightAnchor.target = cam;
        wTR.rightAnchor.relative = 1;
        wTR.rightAnchor.absolute = 0;

        wTR.topAnchor.target = cam;
        wTR.topAnchor.relative = 1;
        wTR.topAnchor.absolute = 0;

    }

    private void bindButtons()	{
        // Each handler's target is looked up by child path, so renaming a child in the prefab
        // makes Find return null and the screen fails with a null reference when it starts.
        UIEventListener.Get(transform.Find("topRight").Find("settings").Find("icon").gameObject).onClick += delegate (GameObject go) {
            tapSettings();
        };

        UIEventListener.Get(transform.Find("topRight").Find("sales").Find("icon").gameObject).onClick += delegate (GameObject go) {
            Game.CONTROLLER.modalLauncher.sales(null,false);
        };

        UIEventListener.Get(transform.Find("topRight").Find("shop").Find("icon").gameObject).onClick += delegate (GameObject go) {
            // _shopIndicator is created in Awake by setupCounters, before Start binds this
            // handler.
            _shopIndicator.tapShop();
        };

        UIEventListener.Get(transform.Find("topRight").Find("wheel").Find("icon").gameObject).onClick += delegate (GameObject go) {
            Game.CONTROLLER.modalLauncher.wheel();
        };

        UIEventListener.Get(transform.Find("topRight").Find("discussion").Find("icon").gameObject).onClick += delegate (GameObject go) {
            tapDiscussion();
        };

        UIEventListener.Get(transform.Find("topRight").Find("myItems").Find("icon").gameObject).onClick += delegate (GameObject go) {
            ModalInventory.InventoryConfig config = new ModalInventory.InventoryConfig();
            Game.CONTROLLER.modalLauncher.myItems(config);
        };

        UIEventListener.Get(transform.Find("topRight").Find("leaders").Find("icon").gameObject).onClick += delegate (GameObject go) {
            Game.CONTROLLER.modalLauncher.leaderboards();
        };

        UIEventListener.Get(transform.Find("topRight").Find("social").Find("icon").gameObject).onClick += delegate (GameObject go) {
            Game.CONTROLLER.modalLauncher.social();
        };

        UIEventListener.Get(transform.Find("topRight").Find("missionsButton").Find("icon").gameObject).onClick += delegate (GameObject go) {
            Game.CONTROLLER.modalLauncher.missions();
        };

        UIEventListener.Get(transform.Find("bottomLeft").Find("fleetsButton").Find("background").gameObject).onClick += delegate (GameObject go) {
            tapFleets();
        };

        UIEventListener.Get(transform.Find("bottomLeft").Find("baseButton").Find("background").gameObject).onClick += delegate (GameObject go) {
            // Does nothing when already in the ME context; the new loader is not kept, so creating
            // it is the whole action.
            if (Game.CONTROLLER.context.mode != Context.CONTEXT_MODE.ME)    {
                ContextLoader loader                = new ContextLoader(Context.CONTEXT_MODE.ME, null);
            }
        };

        UIEventListener.Get(transform.Find("bottomLeft").Find("allianceButton").Find("background").gameObject).onClick += delegate (GameObject go) {
            tapAlliance();
        };

        UIEventListener.Get(transform.Find("bottomRight").Find("battleButton").Find("button").gameObject).onClick += delegate (GameObject go) {
            Game.CONTROLLER.modalLauncher.battle(true);
        };

        UIEventListener.Get(transform.Find("bottomRight").Find("sectorButton").Find("button").gameObject).onClick += delegate (GameObject go) {
            Game.CONTROLLER.modalLauncher.sector(true);
        };

        UIEventListener.Get(transform.Find("bottomRight").Find("riftButton").Find("button").gameObject).onClick += delegate (GameObject go) {
            tapRift();
        };
    }

    private void tapSettings(){
        Game.CONTROLLER.modalLauncher.settings();
    }

    private void tapDiscussion(){
        if (Game.ME.alliance == null){
            Game.CONTROLLER.modalLauncher.basicMessage("You must be in an alliance to view the discussion", null, null);
        }   else    {
            Game.CONTROLLER.modalLauncher.chat();
        }
    }

    /// <summary>
    /// Awake runs before Start, so the indicators and data listeners exist before bindButtons wires
    /// handlers that use them; the calls after setupCounters fill the counters with current values.
    /// </summary>
    void Awake()    {
        setupCounters();
        updateBattleCounter();
        counterUpdateMessages();
        counterUpdateMissions();
    }

    //Tap Various Buttons:

    private void tapFleets()	{
        // Only switches when not already in a fleet context.
        if (!(Game.CONTROLLER.context is ContextFleet)) {
            Game.CONTROLLER.toContext(Context.CONTEXT_MODE.FLEET);

        }   
    }

    private void tapAlliance()	{
        // A positive alliance value in the user data loads the alliance context with the default
        // fleet. Otherwise needToJoinAlliance decides between the join modal and an unlock modal
        // that shows the level read from the level_functions table.
        if (Convert.ToInt32(Game.ME["users"][string.Empty]["alliance"]) > 0)
        {
            new ContextLoader(Context.CONTEXT_MODE.ALLIANCE, Game.ME.defaultFleet);
        }
        else if (Game.ME.needToJoinAlliance()) {
            Game.CONTROLLER.modalLauncher.allianceJoin();
        }   else    {
            int reqLevel = TypeSelect.select("level_functions", 57).getInt("level_func");

            Game.CONTROLLER.modalLauncher.unlock(Stringuistics.get("UIManager","alliance_locked"), Stringuistics.get("UIManager","alliance_locked_message"),reqLevel);
        }
    }

    private void tapRift()	{
        // The threshold is compared with the strongest fleet's power: with a threshold of 5000 and
        // fleets at 3000 and 4500, max gives 4500, so the unlock modal shows and the rift modal is
        // skipped.
        int riftLockedPower= TypeSelect.select("level_functions", 73).getInt("level_func");

        if (Game.ME["fleets"].max("power") < riftLockedPower) {
            Game.CONTROLLER.modalLauncher.unlock(Stringuistics.get("UIManager","rift_locked_title"), Stringuistics.get("UIManager","rifts_locked_message"), riftLockedPower);
            return;
        }

        Game.CONTROLLER.modalLauncher.rift();
    }


    /// <summary>
    /// Subscribes to four Game.ME tables, with both mission tables feeding the same counter;
    /// dispose removes all four handlers again.
    /// </summary>
    public void setupCounters() {
        Game.ME["mission2_lines"].UPDATE    += counterUpdateMissions;
		Game.ME["missions"].UPDATE			+= counterUpdateMissions;

        Game.ME["system_messages"].UPDATE   += counterUpdateMessages;
        Game.ME["modules"].UPDATE           += updateBattleCounter;

        _wheelIndicator                         = new UIWheelIndicator(transform.Find("topRight").Find("wheel").gameObject);
        _saleTimer                              = new UISaleTimer(transform.Find("topRight").Find("sales").gameObject);
        _shopIndicator                          = new UIShopIndicator(transform.Find("topRight").Find("shop").gameObject);
        _socialIndicator                        = new UISocialIndicator(transform.Find("topRight").Find("social").gameObject);
        _currencyIndicator                      = new UICurrencyIndicator(transform.Find("topLeft"));
        _sidePanelManager                       = new UISidePanelManager(true);
        _lockedIndicator                        = new UILockedIndicator(transform);
        _chatManager                            = new UIChatManager(transform.Find("topRight").Find("discussion").gameObject);
        _vipDisplay                             = new UIVipDisplay(transform.Find("topRight").Find("vip").gameObject);
        _eventsManager                          = new UIEventsManager(transform.Find("topRight").Find("eventInfo").gameObject);

        // The base indicator is built only in a fleet context.
        if (Game.CONTROLLER.context is ContextFleet){
            _baseIndicator                      = new UIBaseIndicator(transform);
        }
        
        counterUpdateMissions();
    }

    /// <summary>
    /// Optional parameters let the same method serve as a table UPDATE handler and as a plain
    /// refresh call. With 0 claimable daily missions the badge becomes transparent and its label
    /// keeps its old text; with 3 the badge becomes visible and shows 3.
    /// </summary>
    private void counterUpdateMissions(object sender = null, ParadigmEventArgs args = null) {
		int missionCount = MissionHelpers.getClaimableMissionCountDaily();
		
		Transform counter = transform.Find("topRight").Find("missionsButton").Find("sharedCounter");
		if (missionCount == 0) {
			counter.GetComponent<UISprite>().alpha = 0;
		}
		else {
			counter.GetComponent<UISprite>().alpha = 1;
			counter.Find("number").GetComponent<UILabel>().text = Convert.ToString(missionCount);
		}
	}

    private void counterUpdateMessages(object sender = null, ParadigmEventArgs args = null) {
    }

    public void clearToaster() {
        // Acts only in a base context, where the toaster layer was added; it passes no layer name,
        // the same call switchFleetSelector makes in side-panel mode.
        if (_uiBottomMiddleManager != null && Game.CONTROLLER.context is ContextBase) {
            _uiBottomMiddleManager.displayLayer(null,false,null,true);
        }
    }

    public void setToaster(object text, List<GameObject> buttons) {
        // Buttons are deactivated first, and the text and buttons are applied only in the callback
        // handed to displayLayer, not here; text must be non-null because ToString is called on
        // it.
        for (int i = 0; i < buttons.Count; ++i) {
            buttons[i].SetActive(false);
        }
        Action act = delegate {
            _toaster.setButtons(buttons);
            _toaster.setText(text.ToString());
        };
        _uiBottomMiddleManager.displayLayer("toaster", true, act, true);
    }

    public void dispose() {
        // Teardown order: the static event first, then each helper that exists is disposed and
        // cleared, then the four table subscriptions from setupCounters, and finally the
        // GameObject is destroyed immediately, so the instance must not be used afterwards.
        WorldChatDisplay.DISPLAY_CHANGE -= switchBottomRightPosition;
        _disposed = true;
        if (_saleTimer != null) {
            _saleTimer.dispose();
            _saleTimer = null;
        }
        if (_shopIndicator != null) {
            _shopIndicator.dispose();
            _shopIndicator = null;
        }

        if (_socialIndicator != null) {
            _socialIndicator.dispose();
            _socialIndicator = null;
        }

         if (_allianceIndicator != null) {
            _allianceIndicator.dispose();
            _allianceIndicator = null;
        }

         if (_baseIndicator != null) {
             _baseIndicator.dispose();
             _baseIndicator = null;
         }

        if (_wheelIndicator != null) {
            _wheelIndicator.dispose();
            _wheelIndicator = null;
        }

        if (_fleetSelector != null) {
            _fleetSelector.dispose();
            _fleetSelector = null;
        }

        if (_currencyIndicator != null) {
            _currencyIndicator.dispose();
            _currencyIndicator = null;
        }

        if (_sidePanelManager != null)   {
            _sidePanelManager.dispose();
            _sidePanelManager = null;
        }

        if(_lockedIndicator != null)    {
            _lockedIndicator.dispose();
            _lockedIndicator = null;
        }

        if(_chatManager != null)    {
            _chatManager.dispose();
            _chatManager = null;
        }
        if(_vipDisplay != null) {
            _vipDisplay.dispose();
            _vipDisplay = null;
        }
        if (_eventsManager != null) {
            _eventsManager.dispose();
            _eventsManager = null;
        }
        if (_toaster != null) {
            _toaster.dispose();
            _toaster = null;
        }

        if (_buttonSupressor != null) {
            _buttonSupressor.dispose();
            _buttonSupressor = null;
        }

        Game.ME["modules"].UPDATE           -= updateBattleCounter;
        Game.ME["system_messages"].UPDATE   -= counterUpdateMessages;
        Game.ME["mission2_lines"].UPDATE    -= counterUpdateMissions;
        Game.ME["missions"].UPDATE          -= counterUpdateMissions;
        DestroyImmediate(gameObject);
    }

    private void updateBattleCounter(object sender = null, ParadigmEventArgs args = null){
        // Only module updates whose row type is 6 refresh the counter; calls with no args or no
        // row, as from Awake, always refresh.
        if (args != null && args.row != null && args.row.getInt("type") != 6) {
            return;
        }

        int idlePlanetExtractors    = Game.ME.idlePlanetaryExtractors;
        // GameObject.Find searches the whole scene by name rather than under this screen. A count
        // of 0 hides the badge and any other count shows it; the label gets the count either way.
        Transform counter           = GameObject.Find("battleButton").transform.Find("counter");
        if (idlePlanetExtractors == 0) {
            counter.GetComponent<UISprite>().alpha = 0;
            counter.Find("number").GetComponent<UILabel>().text = Convert.ToString(idlePlanetExtractors);
        }   else    {
            counter.GetComponent<UISprite>().alpha = 1;
            counter.Find("number").GetComponent<UILabel>().text = Convert.ToString(idlePlanetExtractors);
        }
    }

    /// <summary>
    /// Adapter that lets the world chat DISPLAY_CHANGE event drive the animated repositioning.
    /// </summary>
    private void switchBottomRightPosition(object sender, EventArgs e) {
        switchBottomRightPosition();
    }

    private void switchBottomRightPosition(bool animate = true) {
        // Side-panel mode moves the bottom-right group to offset 760. Otherwise it goes to -760
        // while world chat is open and back to 0 when it is closed. The change is tweened over
        // half a second on the anchor's absolute offset, or applied at once when animate is false.
        int to = 0;
        UIRect.AnchorPoint br = transform.Find("bottomRight").GetComponent<UIWidget>().rightAnchor;
        if (_displayMode == DisplayMode.SidePanel) {
            to = 760;
        }   else    {
            to = WorldChatDisplay.OPEN ? -760 : 0;
        }
        if (animate) {
            HOTween.To(br, .5f, "absolute", to);
        }   else    {
            br.absolute = to;
        }
    }

    private void switchFleetSelector(bool animate = true) {
        if (_fleetSelector != null) {
            if (_displayMode == DisplayMode.SidePanel) {
                // In side-panel mode no layer is named, while normal mode names the fleet selector
                // layer; nothing happens in contexts without a fleet selector.
                _uiBottomMiddleManager.displayLayer(null, false, null, false);
            }
            else {
                _uiBottomMiddleManager.displayLayer("fleetSelector", false, null, false);
            }
        }
    }

    private void switchTopRightPosition(bool animate = true) {
        // Normal mode places the top-right group at offset 30 from its top anchor; side-panel mode
        // moves it to 1500 and closes the world chat visual.
        int to = 30;
        UIRect.AnchorPoint tr = transform.Find("topRight").GetComponent<UIWidget>().topAnchor;
        if (_displayMode == DisplayMode.SidePanel) {
            to = 1500;
            Game.CONTROLLER.worldChatDisplay.closeVisual();
        }

        if (animate) {
            HOTween.To(tr, .5f, "absolute", to);
        } else {
            tr.absolute = to;
        }
    }

    private void hideRight(bool animate = true) {
        // Repositions bottom right, top right and the bottom middle layer in turn, all from the
        // current display mode.
        switchBottomRightPosition(animate);
        switchTopRightPosition(animate);
        switchFleetSelector(animate);
    }

    public void toggleUIVisibility(bool hidden, List<string> exceptionList = null) {
        // Names are found scene-wide with GameObject.Find; names in exceptionList are left
        // untouched and missing objects are skipped. For example, hidden true with exceptionList
        // ["topLeft"] sets alpha 0 on the other four groups.
        string[] names = {"topLeft", "topRight", "bottomLeft", "bottomRight", "bottomMid"};
        for (int i = 0; i < names.Length; ++i) {
            if (exceptionList != null && exceptionList.Contains(names[i])) {
                continue;
            }
            GameObject go = GameObject.Find(names[i]);
            if (go != null) {
                UIWidget go_widget = go.GetComponent<UIWidget>();
                go_widget.alpha = hidden ? 0 : 1;
            }
        }
    }

    public UICurrencyIndicator currencyIndicator {
        get { return _currencyIndicator; }
    }

    public UISidePanelManager sidePanelManager {
        get { return _sidePanelManager; }
    }

    public UIEventsManager eventsManager {
        get { return _eventsManager; }
    }

    /// <summary>
    /// Valid only in a fleet context, the one place _fleetSelector is created.
    /// </summary>
    public void updateFleetDisplay() {
        _fleetSelector.draw();
    }
}
