/*
 * Drives the main fleet screen as a module built on StateMachine. The constructor instantiates the
 * screenMain prefab, start wraps its corner and middle subtrees in controller objects and enters
 * the fleet-selector state, and toDisplayState switches among three nested states. Each state
 * configures the bottom-middle area on entry; the side-panel state also hides the top-right panel
 * and bottom-right buttons and shows them again on exit. dispose releases the controllers it
 * created and destroys the prefab instance. The states null-check the controllers, so transitions
 * before start or after dispose change nothing.
 */
using UnityEngine;

public class UIManagerFleet : StateMachine, IModule
{
    private UnityEngine.GameObject _visual;
    private UICurrencyIndicator _currencyIndicator;
    private UIBottomLeftButtons _buttomLeftButtons;
    private UITopRightPanel _topRightPanel;
    private UIAllianceIndicator _allianceIndicator;
    private UIBaseIndicator _baseIndicator;
    private UIBottomRightButtons _bottomRightButtons;
    private UIBottomMiddleManager _bottomMiddle;
    private UISidePanelManager _sidePanelManager;
    private UIEventsManager _eventManager;
    private UIButtonSupressor _supressor;
    /// <summary>
    /// Passed to the side panel manager, and in start it makes the four corner widgets transparent.
    /// </summary>
    private bool _isViewing;

    public enum DisplayState
    {
        FleetSelector,
        Toaster,
        SidePanel,
    }

    /// <summary>
    /// Shared base giving each state its owning machine as a UIManagerFleet; the as-cast yields
    /// null for any other machine type.
    /// </summary>
    private class StateUiManagerFleet : StateMachine.State
    {
        protected UIManagerFleet ui
        {
            get { return _machine as UIManagerFleet; }
        }
    }

    private class StateFleetSelector : StateUiManagerFleet
    {
        public override void enter()
        {
            base.enter();

            // bottomMiddle is null before start and after dispose, so entry then does nothing.
            if (ui.bottomMiddle != null)
            {
                ui.bottomMiddle.setItem(UIBottomMiddleManager.Item.FleetSelector);
            }
        }

        public override void exit()
        {
            base.exit();
        }
    }

    private class StateToaster : StateUiManagerFleet
    {
        public override void enter()
        {
            base.enter();

            if (ui.bottomMiddle != null){
                ui.bottomMiddle.setItem(UIBottomMiddleManager.Item.Toaster);
            }
        }
    }

    private class StateSidePanel : StateUiManagerFleet
    {
        public override void enter()
        {
            base.enter();

            if(ui.bottomMiddle != null){
                // The side panel reuses the Toaster item in the bottom middle.
                ui.bottomMiddle.setItem(UIBottomMiddleManager.Item.Toaster);
            }

            if (ui._topRightPanel != null)
            {
                ui._topRightPanel.setVisible(false);
            }

            if (ui._bottomRightButtons != null)
            {
                ui._bottomRightButtons.setVisible(false);
            }
        }

        /// <summary>
        /// Shows again what enter hid, so leaving this state for any other restores the top-right
        /// panel and bottom-right buttons.
        /// </summary>
        public override void exit()
        {
            base.exit();

            if (ui._topRightPanel != null)
            {
                ui._topRightPanel.setVisible(true);
            }

            if (ui._bottomRightButtons != null)
            {
                ui._bottomRightButtons.setVisible(true);
            }
        }
    }

    //============================================================================
    // Module Implementation
    //============================================================================

    public UIManagerFleet(bool isViewing)
    {
        _isViewing = isViewing;

        // Only the prefab is created here; the controllers over its subtrees wait for start.
        _visual = Helpers.create("ui/screens/screenMain");
    }

    public void start()
    {
        _currencyIndicator = new UICurrencyIndicator(visual.transform.Find("topLeft"));
        _buttomLeftButtons = new UIBottomLeftButtons(visual.transform.Find("bottomLeft").gameObject);
        _topRightPanel = new UITopRightPanel(visual.transform.Find("topRight").gameObject);
        _bottomRightButtons = new UIBottomRightButtons(_visual.transform.Find("bottomRight").gameObject);
        _bottomMiddle = new UIBottomMiddleManager(_visual.transform.Find("bottomMid").gameObject);
        _sidePanelManager = new UISidePanelManager(_isViewing);
        _supressor = new UIButtonSupressor(_visual);
        _allianceIndicator = new UIAllianceIndicator(_visual);

        // Entered after _bottomMiddle exists so the state's enter can set the fleet-selector item.
        toState<StateFleetSelector>();

        // Viewing mode only makes the corners transparent; their controllers are still created
        // above.
        if(_isViewing)
        {
            _visual.transform.Find("topLeft").GetComponent<UIWidget>().alpha = 0;
            _visual.transform.Find("bottomLeft").GetComponent<UIWidget>().alpha = 0;
            _visual.transform.Find("topRight").GetComponent<UIWidget>().alpha = 0;
            _visual.transform.Find("bottomRight").GetComponent<UIWidget>().alpha = 0;
        }
    }

    /// <summary>
    /// Each controller is disposed and nulled, so a repeated dispose skips it; the prefab instance
    /// is destroyed last.
    /// </summary>
    public override void dispose()
    {
        if (_currencyIndicator != null)
        {
            _currencyIndicator.dispose();
            _currencyIndicator = null;
        }

        if (_buttomLeftButtons != null)
        {
            _buttomLeftButtons.dispose();
            _buttomLeftButtons = null;
        }

        if (_bottomRightButtons != null)
        {
            _bottomRightButtons.dispose();
            _bottomRightButtons = null;
        }

        if (_topRightPanel != null)
        {
            _topRightPanel.dispose();
            _topRightPanel = null;
        }

        if (_bottomMiddle != null)
        {
            _bottomMiddle.dispose();
            _bottomMiddle = null;
        }

        if(_supressor != null)
        {
            _supressor.dispose();
            _supressor = null;
        }

        if(_allianceIndicator != null)
        {
            _allianceIndicator.dispose();
            _allianceIndicator = null;
        }

        Object.Destroy(_visual);
    }

    public void toDisplayState(DisplayState s)
    {
        if(s == DisplayState.FleetSelector)
        {
            toState<StateFleetSelector>();
        }else if(s == DisplayState.SidePanel)
        {
            toState<StateSidePanel>();
        }else if(s == DisplayState.Toaster)
        {
            toState <StateToaster>();
        }
    }

    //============================================================================
    // Accessors
    //============================================================================

    public UIBottomMiddleManager bottomMiddle
    {
        get
        {
            return _bottomMiddle;
        }
    }

    public UISidePanelManager sidePanelManager
    {
        get
        {
            return _sidePanelManager;
        }
    }

    public GameObject visual
    {
        get
        {
            return _visual;
        }
    }

    public void updateFleetDisplay()
    {
    }

    public UIEventsManager eventsManager
    {
        get
        {
            // Delegates to the top-right panel, so it throws NullReferenceException before start
            // or after dispose.
            return _topRightPanel.eventManager;
        }
    }

    public UICurrencyIndicator currencyIndicator
    {
        get
        {
            return _currencyIndicator;
        }
    }
}
