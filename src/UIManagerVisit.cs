/*
 * Shows the screen used while visiting another player's base or fleet. start calls Create, which
 * instantiates the screenVisit prefab, keeps it in this instance's _visual and adds a second
 * UIManagerVisit to it; that added component's Start fills the visiting label, hooks the home
 * button, and in fleet contexts creates its own side panel manager. dispose on the module instance
 * therefore also disposes the side panel held by the component on the visual before destroying
 * both objects.
 */
using UnityEngine;
using System;

public class UIManagerVisit : MonoBehaviour, IModule
{
    private UISidePanelManager _sidePanelManager; 
    private UIFleetSelector _fleetSelector;
    private GameObject _visual;

    //============================================================================
    // Creation
    //============================================================================

    public UIManagerVisit()
    {
    }

    /// <summary>
    /// Runs on the existing instance: it stores the new prefab in this instance's _visual and
    /// returns the added component, whose own _visual stays null.
    /// </summary>
    public UIManagerVisit Create()
    {
        _visual = Helpers.create("ui/screens/screenVisit");

        UIManagerVisit result = _visual.AddComponent<UIManagerVisit>();
            
        return result;
    }

    //============================================================================
    // Module Implementation
    //============================================================================

    public void start()
    {
        Create();
    }

    //============================================================================
    // Lifecycle
    //============================================================================

    void Start()
    {
        // The label joins two localized strings: who is being visited, then their power. In area
        // contexts these come from the area host's name and the base host's base_power; otherwise
        // from the visited fleet owner.
        string s = Game.CONTROLLER.context is ContextArea ? Stringuistics.get("UIManagerVisit", "visiting", Game.CONTROLLER.contextArea.host.val("name").ToString()) : Stringuistics.get("UIManagerVisit", "visiting", Game.CONTROLLER.contextFleet.who.name);
        s += Game.CONTROLLER.context is ContextArea ? Stringuistics.get("UIManagerVisit", "base_power", Game.CONTROLLER.contextBase.host.val("base_power").ToString()) : Stringuistics.get("UIManagerVisit", "fleet_power", Game.CONTROLLER.contextFleet.who.totalFleetPower.ToString());

        transform.Find("topRight").Find("background").Find("textScreenVisiting").GetComponentInChildren<UILabel>().text = s;

        UIEventListener.Get(transform.Find("topLeft").Find("homeButton").Find("button").gameObject).onClick += returnHome;

        if (Game.CONTROLLER.context is ContextFleet)
        {
            // Only fleet visits get a side panel, created on this on-visual component.
            _sidePanelManager = new UISidePanelManager(true);
        }
    }

    private void returnHome(GameObject g)
    {
        // Returns to the context whose id was last stored under lastRequestedContext, using 8 when
        // the key is missing.
        Game.CONTROLLER.toContext(
            Context.getContextModeById(PlayerPrefs.GetInt("lastRequestedContext", 8))
            );
    }

    public void clearToaster()
    {
        // Fades the toaster text out over 0.25 s without clearing it.
        TweenAlpha.Begin(transform.Find("bottomMid").Find("toasterText").gameObject, 0.25f, 0);
    }

    public void setToaster(object text)
    {
        // Fades the toaster in, removes any existing TypewriterEffect so effects do not stack,
        // then types the new text at 100 characters per second.
        TweenAlpha.Begin(transform.Find("bottomMid").Find("toasterText").gameObject, 0.25f, 1);

        transform.Find("bottomMid").Find("toasterText").GetComponent<UILabel>().text = string.Empty;

        TypewriterEffect typer = transform.Find("bottomMid").Find("toasterText").gameObject.GetComponent<TypewriterEffect>();
        Destroy(typer);

        transform.Find("bottomMid").Find("toasterText").GetComponent<UILabel>().text = Convert.ToString(text);

        TypewriterEffect t = transform.Find("bottomMid").Find("toasterText").gameObject.AddComponent<TypewriterEffect>();
        t.charsPerSecond = 100;
        t.fadeInTime = 0.1f;
    }

    //============================================================================
    // Module Implementation
    //============================================================================

    public void dispose()
    {
        if (_fleetSelector != null)
        {
            _fleetSelector.dispose();
            _fleetSelector = null;
        }

        if(_sidePanelManager != null)
        {
            _sidePanelManager.dispose();
            _sidePanelManager = null;
        }

        if (_visual != null)
        {
            // The side panel was created on the component living on the visual, not on this module
            // instance; the shown != this check keeps the same manager from being disposed twice.
            UIManagerVisit shown = _visual.GetComponent<UIManagerVisit>();
            if (shown != null && shown != this && shown._sidePanelManager != null)
            {
                shown._sidePanelManager.dispose();
                shown._sidePanelManager = null;
            }
        }

        Destroy(_visual);

        // Unity's overloaded equality makes this false once the component has been destroyed, so
        // gameObject is only reached on a live component.
        if(this != null)
        {
            Destroy(gameObject);
        }
    }

    //============================================================================
    // Accessors
    //============================================================================

    public UISidePanelManager sidePanelManager
    {
        get
        {
            return _sidePanelManager;
        }
    }

    public void hideRight(bool b, bool animate = true)
    {
        //on mobile these functions do nothing as the right nav is disabled
    }

    public void setDisplayMode(UIManager.DisplayMode d, bool animate = true)
    {
        //on mobile these functions do nothing as the right nav is disabled
    }

    public UICurrencyIndicator currencyIndicator
    {
        get
        {
            // Always null here; callers must handle a missing currency indicator.
            return null;
        }
    }
}
