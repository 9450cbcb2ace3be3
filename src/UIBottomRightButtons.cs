/*
 * Builds the corner once from a visual with battleButton, sectorButton, riftButton and, in
 * alliance mode, operationsButton children, each with a "button" child that takes taps. The
 * corner's one moving value is its right anchor offset: position derives it from visibility first
 * and world chat second, snapping at construction and tweening on later changes. setVisible and
 * the chat handler both lead to position. dispose unhooks the static chat event, which would
 * otherwise keep this object subscribed.
 */
using System;
using Holoville.HOTween;
using UnityEngine;

/// <summary>
/// A screen's bottom-right buttons: battle (with the count of idle extractors), sector and rift (locked until the
/// strongest fleet has the power), and on the alliance screen operations with its badge. The corner is pinned to the
/// camera's bottom right; it moves aside while world chat is open and slides off screen while hidden.
/// </summary>
public class UIBottomRightButtons
{
    /// <summary>
    /// Pixel offsets for the right anchor: 760 pushes the corner right past the screen edge, -760
    /// pulls it left, clear of the open chat.
    /// </summary>
    private const int HIDDEN_OFFSET = 760;
    private const int CHAT_OFFSET = -760;

    private GameObject _visual;
    private UIOperationsIndicator _operationsIndicator;
    private UIBattleButton _battleButton;
    private UIRiftButton _riftButton;
    private bool _visible = true;

    public UIBottomRightButtons(GameObject visual)
    {
        _visual = visual;
        Transform cam = GameObject.Find("UI Root").transform.Find("Camera");
        UIWidget widget = _visual.GetComponent<UIWidget>();
        // Relative 1 pins the right edge to the camera's right edge; relative 0 pins the bottom
        // edge to the camera's bottom edge.
        widget.rightAnchor.target = cam;
        widget.rightAnchor.relative = 1;
        widget.bottomAnchor.target = cam;
        widget.bottomAnchor.relative = 0;
        // Snaps without a tween, so the corner starts in place.
        position(false);

        UIEventListener.Get(button("battleButton")).onClick += delegate { Game.CONTROLLER.modalLauncher.battle(true); };
        UIEventListener.Get(button("sectorButton")).onClick += delegate { Game.CONTROLLER.modalLauncher.sector(true); };
        UIEventListener.Get(button("riftButton")).onClick += tapRift;
        // Outside alliance mode _operationsIndicator stays null, which both the property and
        // dispose must allow for.
        if (Game.CONTROLLER.context.mode == Context.CONTEXT_MODE.ALLIANCE)
        {
            UIEventListener.Get(button("operationsButton")).onClick += delegate { Game.CONTROLLER.modalLauncher.allianceOperations(); };
            _operationsIndicator = new UIOperationsIndicator(_visual.transform.Find("operationsButton").gameObject);
        }

        _battleButton = new UIBattleButton(_visual.transform.Find("battleButton").gameObject);
        _riftButton = new UIRiftButton(_visual.transform.Find("riftButton").gameObject);
        WorldChatDisplay.DISPLAY_CHANGE += chatChanged;
    }

    public UIOperationsIndicator operationsIndicator
    {
        get { return _operationsIndicator; }
    }

    public void setVisible(bool b)
    {
        // An unchanged value returns early, so repeated calls don't restart the slide.
        if (b != _visible)
        {
            _visible = b;
            position(true);
        }
    }

    private GameObject button(string name)
    {
        return _visual.transform.Find(name).Find("button").gameObject;
    }

    private void position(bool animate)
    {
        // Hidden wins over chat: hidden with chat open gives 760, visible with chat open gives
        // -760, and visible with chat closed gives 0.
        int to = !_visible ? HIDDEN_OFFSET : WorldChatDisplay.OPEN ? CHAT_OFFSET : 0;
        UIRect.AnchorPoint right = _visual.GetComponent<UIWidget>().rightAnchor;
        if (animate)
        {
            HOTween.To(right, 0.5f, "absolute", to);
        }
        else
        {
            right.absolute = to;
        }
    }

    private void chatChanged(object sender, EventArgs e)
    {
        position(true);
    }

    private static int riftPower
    {
        get { return TypeSelect.select("level_functions", 73).getInt("level_func"); }
    }

    private void tapRift(GameObject g)
    {
        // The strongest fleet is compared with the threshold: max power 900 against 1000 shows the
        // unlock modal with that threshold instead of opening the rift.
        if (Game.ME["fleets"].max("power") < riftPower)
        {
            Game.CONTROLLER.modalLauncher.unlock(
                Stringuistics.get("UIBottomRightButtons", "rift_locked_title"),
                Stringuistics.get("UIBottomRightButtons", "rifts_warning") + Stringuistics.get("UIBottomRightButtons", "rifts_friends"),
                riftPower);
            return;
        }
        Game.CONTROLLER.modalLauncher.rift();
    }

    public void dispose()
    {
        _battleButton.dispose();
        _riftButton.dispose();
        WorldChatDisplay.DISPLAY_CHANGE -= chatChanged;
        if (_operationsIndicator != null)
        {
            _operationsIndicator.dispose();
            _operationsIndicator = null;
        }
    }
}
