/*
 * Builds the main base screen as a module on the same screenMain prefab that UIManager uses. The
 * constructor instantiates it, and start attaches the currency, corner, bottom-middle and alliance
 * helpers plus a button suppressor. dispose disposes each helper that exists before destroying the
 * instance, and start must run before the bottomMiddle and eventsManager properties are used.
 */
using UnityEngine;
using System;
using Holoville.HOTween;
using Holoville.HOTween.Core;

public class UIManagerBase: IModule {

    private GameObject _visual;

    private UICurrencyIndicator _currencyIndicator;
    private UIBottomLeftButtons _buttomLeftButtons;
    private UITopRightPanel _topRightPanel;
    private UIAllianceIndicator _allianceIndicator;
    private UIBaseIndicator _baseIndicator;
    private UIBottomRightButtons _bottomRightButtons;
    private UIBottomMiddleManager _bottomMiddle;

    private UIButtonSupressor _supressor;

    public UIManagerBase() {
        _visual = Helpers.create("ui/screens/screenMain");
    }

    public void start() {
        _currencyIndicator = new UICurrencyIndicator(visual.transform.Find("topLeft"));
        _buttomLeftButtons = new UIBottomLeftButtons(visual.transform.Find("bottomLeft").gameObject);
        _topRightPanel = new UITopRightPanel(visual.transform.Find("topRight").gameObject);
        _bottomRightButtons = new UIBottomRightButtons(_visual.transform.Find("bottomRight").gameObject);
        _bottomMiddle = new UIBottomMiddleManager(_visual.transform.Find("bottomMid").gameObject);
        // Unlike the corner helpers, the alliance indicator receives the whole visual rather than
        // a single child group.
        _allianceIndicator = new UIAllianceIndicator(_visual);

        _supressor = new UIButtonSupressor(_visual);
    }

    public void dispose() {
        if (_currencyIndicator != null) {
            _currencyIndicator.dispose();
            _currencyIndicator = null;
        }
        if (_buttomLeftButtons != null) {
            _buttomLeftButtons.dispose();
            _buttomLeftButtons = null;
        }
        if (_bottomRightButtons != null) {
            _bottomRightButtons.dispose();
            _bottomRightButtons = null;
        }
        if(_topRightPanel != null) {
            _topRightPanel.dispose();
            _topRightPanel = null;
        }
        if(_bottomMiddle != null) {
            _bottomMiddle.dispose();
            _bottomMiddle = null;
        }
        if(_supressor != null) {
            _supressor.dispose();
            _supressor = null;
        }
        if(_allianceIndicator != null) {
            _allianceIndicator.dispose();
            _allianceIndicator = null;
        }
        // Destroy here takes effect at the end of the frame, unlike the DestroyImmediate in
        // UIManager.
        UnityEngine.Object.Destroy(_visual);
    }

    public UIBottomMiddleManager bottomMiddle {
        get { return _bottomMiddle; }
    }

    public GameObject visual {
        get { return _visual; }
    }

    /// <summary>
    /// Reads through the top-right panel, so calling it before start throws a null reference
    /// instead of returning null.
    /// </summary>
    public UIEventsManager eventsManager {
        get { return _topRightPanel.eventManager; }
    }
}
