/*
 * Builds the alliance screen as a module. The constructor instantiates the screenAlliance prefab,
 * start attaches the currency, corner and bottom-middle helpers to its child groups and selects
 * the alliance info item, and dispose tears each of them down and destroys the prefab instance.
 * start has to run before the bottomMiddle and bottomRight properties return anything but null.
 */
using UnityEngine;
using System;
using Holoville.HOTween;
using Holoville.HOTween.Core;

public class UIManagerAllianceNew: IModule {

    private GameObject _visual;

    private UICurrencyIndicator _currencyIndicator;
    private UIBottomLeftButtons _buttomLeftButtons;
    private UITopRightPanel _topRightPanel;
    private UIBaseIndicator _baseIndicator;
    private UIBottomRightButtons _bottomRightButtons;
    private UIBottomMiddleManager _bottomMiddle;

    private UIButtonSupressor _supressor;

    /// <summary>
    /// Only the prefab is created here; the helpers are not built until start.
    /// </summary>
    public UIManagerAllianceNew() {
        _visual = Helpers.create("ui/screens/screenAlliance");
    }

    public void start() {
        _currencyIndicator = new UICurrencyIndicator(visual.transform.Find("topLeft"));
        _buttomLeftButtons = new UIBottomLeftButtons(visual.transform.Find("bottomLeft").gameObject);
        _topRightPanel = new UITopRightPanel(visual.transform.Find("topRight").gameObject);
        _bottomRightButtons = new UIBottomRightButtons(_visual.transform.Find("bottomRight").gameObject);
        _bottomMiddle = new UIBottomMiddleManager(_visual.transform.Find("bottomMid").gameObject);

        _supressor = new UIButtonSupressor(_visual);

        // Selects the alliance info item once the bottom-middle manager exists.
        _bottomMiddle.setItem(UIBottomMiddleManager.Item.AllianceInfo);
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
        // Object.Destroy takes effect at the end of the frame, so the visual may still exist
        // briefly after dispose returns.
        UnityEngine.Object.Destroy(_visual);
    }

    public UIBottomMiddleManager bottomMiddle {
        get { return _bottomMiddle; }
    }

    public UIBottomRightButtons bottomRight {
        get { return _bottomRightButtons; }
    }

    public GameObject visual {
        get { return _visual; }
    }
}
