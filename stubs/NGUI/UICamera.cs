// Stand-in for NGUI: UICamera's event delivery (Tap), UIEventListener and EventDelegate (and the engine's LayerMask that UICamera holds).
using System.Collections.Generic;
using UnityEngine;

namespace UnityEngine
{
    public struct LayerMask
    {
        public int value;
        public static implicit operator int(LayerMask mask) => mask.value;
        public static implicit operator LayerMask(int value) => new LayerMask { value = value };
    }
}

public class UICamera : MonoBehaviour
{
    public LayerMask eventReceiverMask = -1;
    public static GameObject fallThrough;
    static UICamera mHandler;

    // The camera that delivers events: the UI camera under "UI Root".
    public static UICamera eventHandler
    {
        get
        {
            if (mHandler == null) mHandler = GameObject.Find("UI Root/Camera").GetComponent<UICamera>();
            return mHandler;
        }
    }

    static GameObject sPressed;

    void Awake() { if (mHandler == null) mHandler = this; }

    void LateUpdate()
    {
        if (!Input.Lift()) return;
        Notify(sPressed, "OnPress", false);
        Notify(sPressed, "OnClick", null);
    }

    // Stand-in only: a tap on go as a touch would give it. What the touch cannot hit (inactive, disabled collider,
    // a layer outside the mask, drawn with no alpha, or no object) goes to fallThrough. Sends OnPress(true), OnPress(false), OnClick.
    // An active scene object outside the UI (which this camera does not draw: neither under its root nor a widget's) is
    // touched through fallThrough: the finger goes down on it (given the collider its prefab holds when blank), then
    // lifts at the end of the next frame.
    public static void Tap(GameObject go)
    {
        if (go != null && go.activeInHierarchy && go.transform.root != eventHandler.transform.root && go.GetComponentInParent<UIRect>() == null)
        {
            if (go.m_Blank && NGUITools.Own<Collider>(go) == null) go.AddComponent<BoxCollider>();
            Input.Press(go);
            Notify(sPressed = fallThrough, "OnPress", true);
            return;
        }
        if (go == null || !go.activeInHierarchy || (eventHandler.eventReceiverMask.value & (1 << go.layer)) == 0
            || NGUITools.Own<Collider>(go) is Collider c && !c.enabled || !Drawn(go)) go = fallThrough;
        Notify(go, "OnPress", true);
        Notify(go, "OnPress", false);
        Notify(go, "OnClick", null);
    }

    // As NGUI's raycast: a hit drawn with an alpha of 0 (its widget's, or else the rect's above it, times its panels') is
    // skipped.
    public static bool Drawn(GameObject go)
    {
        float alpha = 1f;
        foreach (UIRect rect in go.GetComponentsInParent<UIRect>(true)) alpha *= rect.alpha;
        return alpha >= 0.001f;
    }

    static void Notify(GameObject go, string method, object arg)
    {
        if (go != null && go.activeInHierarchy) go.SendMessage(method, arg, SendMessageOptions.DontRequireReceiver);
    }
}

public class UIEventListener : MonoBehaviour
{
    public delegate void VoidDelegate(GameObject go);
    public delegate void BoolDelegate(GameObject go, bool state);
    public VoidDelegate onClick;
    public BoolDelegate onPress;

    void OnClick() { onClick?.Invoke(gameObject); }
    void OnPress(bool isPressed) { onPress?.Invoke(gameObject, isPressed); }

    public static UIEventListener Get(GameObject go)
    {
        UIEventListener listener = go.GetComponent<UIEventListener>();
        if (listener == null) listener = go.AddComponent<UIEventListener>();
        return listener;
    }
}

public class EventDelegate
{
    public delegate void Callback();
    readonly Callback mCallback;
    public EventDelegate(Callback call) { mCallback = call; }

    public static EventDelegate Add(List<EventDelegate> list, Callback callback)
    {
        foreach (EventDelegate d in list) if (d.mCallback == callback) return d;
        var del = new EventDelegate(callback);
        list.Add(del);
        return del;
    }

    // Runs every delegate of the list; the list may change while it runs.
    internal static void Execute(List<EventDelegate> list)
    {
        foreach (EventDelegate d in list.ToArray()) d.mCallback?.Invoke();
    }
}
