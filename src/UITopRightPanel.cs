/*
 * Top-right HUD strip. It pins its widget to the top-right corner of the UI camera, sends taps on
 * each child's icon to a modal opener, and builds one indicator object per child to keep a badge,
 * timer or display up to date. The constructor runs anchor, bind and subFeatures in that order on
 * a visual that must contain every named child, because each Find call expects them. setVisible
 * slides the strip by tweening its top anchor, and dispose releases every indicator.
 */
using UnityEngine;

public class UITopRightPanel
{
    private GameObject _visual;
    private UILadderIndicator _ladderIndicator;
    private UIShopIndicator _shopIndicator;
    private UIWheelIndicator _wheelIndicator;
    private UISaleTimer _saleTimer;
    private UISocialIndicator _socialIndicator;
    private UIChatManager _chatManager;
    private UIVipDisplay _vipDisplay;
    private UIEventsManager _eventsManager;
    private UIMissionCounter _missionCounter;
    private bool _visible = true;

    public UITopRightPanel(UnityEngine.GameObject visual)
    {
        _visual = visual;
        anchor();
        bind();
        subFeatures();
    }

    //+ Private
    private void anchor()
    {
        // Relative 1 with absolute 0 on both the right and top anchors puts the widget's right and
        // top edges on the camera's right and top edges.
        var root = UnityEngine.GameObject.Find("UI Root").transform.Find("Camera");
        var widget = _visual.GetComponentInChildren<UIWidget>();
        widget.rightAnchor.target = root;
        widget.rightAnchor.relative = 1f;
        widget.rightAnchor.absolute = 0;
        widget.topAnchor.target = root;
        widget.topAnchor.relative = 1f;
        widget.topAnchor.absolute = 0;
    }

    private void bind()
    {
		// Each button is a child with an icon child, and the click listener goes on the icon
		// object.
		UIEventListener.Get(_visual.transform.Find("settings").Find("icon").gameObject).onClick += tapSettings;
        UIEventListener.Get(_visual.transform.Find("sales").Find("icon").gameObject).onClick += tapSales;
        UIEventListener.Get(_visual.transform.Find("shop").Find("icon").gameObject).onClick += tapShop;
        UIEventListener.Get(_visual.transform.Find("wheel").Find("icon").gameObject).onClick += tapWheel;
        UIEventListener.Get(_visual.transform.Find("discussion").Find("icon").gameObject).onClick += tapDiscussion;
        UIEventListener.Get(_visual.transform.Find("myItems").Find("icon").gameObject).onClick += tapItems;
        UIEventListener.Get(_visual.transform.Find("leaders").Find("icon").gameObject).onClick += tapLeaderboards;
        UIEventListener.Get(_visual.transform.Find("social").Find("icon").gameObject).onClick += tapSocial;
        UIEventListener.Get(_visual.transform.Find("missionsButton").Find("icon").gameObject).onClick += tapMissions;
        UIEventListener.Get(_visual.transform.Find("ladder").Find("icon").gameObject).onClick += tapLadder;
    }

    private void subFeatures()
    {
        // Indicators are built on the same children whose icons bind wired; bind gives vip and
        // eventInfo no tap handler.
        _shopIndicator = new UIShopIndicator(_visual.transform.Find("shop").gameObject);
        _wheelIndicator = new UIWheelIndicator(_visual.transform.Find("wheel").gameObject);
        _saleTimer = new UISaleTimer(_visual.transform.Find("sales").gameObject);
        _socialIndicator = new UISocialIndicator(_visual.transform.Find("social").gameObject);
        _chatManager = new UIChatManager(_visual.transform.Find("discussion").gameObject);
        _vipDisplay = new UIVipDisplay(_visual.transform.Find("vip").gameObject);
        _eventsManager = new UIEventsManager(_visual.transform.Find("eventInfo").gameObject);
        _missionCounter = new UIMissionCounter(_visual.transform.Find("missionsButton").gameObject);
        _ladderIndicator = new UILadderIndicator(_visual.transform.Find("ladder").gameObject);
    }

    //+ Public
    public void setVisible(bool b)
    {
        // A repeated call with the current value returns early so that a second tween is not
        // started.
        if (b == _visible)
        {
            // Nothing to do
            return;
        }

        _visible = b;
        // Only the top anchor's offset is tweened, to -30 when shown and 1500 when hidden, so the
        // widget stays anchored while it slides.
        Holoville.HOTween.HOTween.To(_visual.GetComponent<UIWidget>().topAnchor, 0.5f, "absolute", b ? -30 : 1500);
    }

    //+ Handlers
    private void tapSettings(GameObject g)
    {
        Game.CONTROLLER.modalLauncher.settings();
    }

    private void tapSales(GameObject g)
    {
        Game.CONTROLLER.modalLauncher.sales();
    }
    
    private void tapShop(GameObject g)
    {
        // Opening the shop goes through the indicator, which opens the shop modal.
        _shopIndicator.tapShop();
    }

    private void tapWheel(GameObject g)
    {
        Game.CONTROLLER.modalLauncher.wheel();
    }

    private void tapDiscussion(GameObject g)
    {
        // Chat needs an alliance; without one, a localized message is shown and chat does not
        // open.
        if (Game.ME.alliance == null)
        {
            Game.CONTROLLER.modalLauncher.basicMessage
            (
                Stringuistics.get("UITopRightPanel", "alliance_required")
            );
            return;
        }
        Game.CONTROLLER.modalLauncher.chat();
    }

    private void tapItems(GameObject g)
    {
        // Unlike the skinner's filtered inventory, this one sets only the page layout: 6 columns
        // and 18 items, which makes 3 rows.
        ModalInventory.InventoryConfig config = new ModalInventory.InventoryConfig();
        config.setNumColumnsPerPage(6);
        config.setNumItemsPerPage(18);

        Game.CONTROLLER.modalLauncher.myItems(config);
    }

    private void tapLeaderboards(GameObject g)
    {
        Game.CONTROLLER.modalLauncher.leaderboards();
    }

    private void tapSocial(GameObject g)
    {
        Game.CONTROLLER.modalLauncher.social();
    }

    private void tapMissions(GameObject g)
    {
        Game.CONTROLLER.modalLauncher.missions();
    }

    private void tapLadder(GameObject g)
    {
        Game.CONTROLLER.modalLauncher.ladder();
    }

    public UIEventsManager eventManager
    {
        get { return _eventsManager; }
    }

    public void dispose()
    {
        // Each indicator is disposed and set to null under a null check, so a second call to
        // dispose does nothing.
        if (_shopIndicator != null)
        {
            _shopIndicator.dispose();
            _shopIndicator = null;
        }

        if (_wheelIndicator != null)
        {
            _wheelIndicator.dispose();
            _wheelIndicator = null;
        }

        if (_saleTimer != null)
        {
            _saleTimer.dispose();
            _saleTimer = null;
        }

        if (_socialIndicator != null)
        {
            _socialIndicator.dispose();
            _socialIndicator = null;
        }

        if (_chatManager != null)
        {
            _chatManager.dispose();
            _chatManager = null;
        }

        if (_vipDisplay != null)
        {
            _vipDisplay.dispose();
            _vipDisplay = null;
        }

        if (_eventsManager != null)
        {
            _eventsManager.dispose();
            _eventsManager = null;
        }

        if (_missionCounter != null)
        {
            _missionCounter.dispose();
            _missionCounter = null;
        }

        if(_ladderIndicator!=null)
        {
            _ladderIndicator.dispose();
            _ladderIndicator = null;
        }
    }
}
