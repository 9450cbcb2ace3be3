// Stand-in for NGUI: UIPanel, UIRoot, UIScrollView, UIDragScrollView and SpringPanel (scrolling moves the panel's transform).
using UnityEngine;

public class UIPanel : UIRect
{
    float mAlpha = 1f;
    public int depth;
    public bool widgetsAreStatic, cullWhileDragging;
    public override float alpha { get => mAlpha; set => mAlpha = Mathf.Clamp01(value); }
    /// <summary>
    /// Does nothing here. NGUI's SetDirty marks the panel's draw calls for rebuilding.
    /// </summary>
    public void SetDirty() { }
    /// <summary>
    /// Gives the screen size even for a clipped panel. NGUI gives the clip region's size for a
    /// clipped panel.
    /// </summary>
    public Vector2 GetViewSize() => new Vector2(Screen.width, Screen.height);
}

public class UIRoot : MonoBehaviour
{
    public int manualHeight = 720;
}

public class UIScrollView : MonoBehaviour
{
    Vector3 mOrigin;
    void Awake() { mOrigin = transform.localPosition; }
    public void ResetPosition() { transform.localPosition = mOrigin; }
    public void MoveRelative(Vector3 relative) { transform.localPosition += relative; }
}

public class UIDragScrollView : MonoBehaviour
{
    public UIScrollView scrollView;
    public GameObject mSnapTray;
    void OnEnable() { if (scrollView == null) scrollView = GetComponentInParent<UIScrollView>(); }
}

public class SpringPanel : MonoBehaviour
{
    public Vector3 target;
    public float strength = 10f;

    public static SpringPanel Begin(GameObject go, Vector3 pos, float strength)
    {
        SpringPanel sp = go.GetComponent<SpringPanel>() ?? go.AddComponent<SpringPanel>();
        sp.target = pos;
        sp.strength = strength;
        sp.enabled = true;
        return sp;
    }

    void Update()
    {
        Vector3 pos = Vector3.Lerp(transform.localPosition, target, 1f - System.MathF.Exp(-strength * Time.unscaledDeltaTime));
        if ((pos - target).sqrMagnitude < 0.0001f) { pos = target; enabled = false; }
        transform.localPosition = pos;
    }
}
