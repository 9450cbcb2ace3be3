// Stand-in for NGUI: UIRect with its anchors, UIWidget (size, pivot, colour, depth) and UIWidgetContainer.
using UnityEngine;

public abstract class UIRect : MonoBehaviour
{
    public class AnchorPoint { public Transform target; public float relative; public int absolute; }
    public AnchorPoint leftAnchor = new AnchorPoint(), rightAnchor = new AnchorPoint(), bottomAnchor = new AnchorPoint(), topAnchor = new AnchorPoint();
    public abstract float alpha { get; set; }
}

public class UIWidget : UIRect
{
    public enum Pivot { TopLeft, Top, TopRight, Left, Center, Right, BottomLeft, Bottom, BottomRight }
    public enum AspectRatioSource { Free, BasedOnWidth, BasedOnHeight }
    public Color color = Color.white;
    public Pivot pivot = Pivot.Center;
    public AspectRatioSource keepAspectRatio;
    public int depth;
    protected int mWidth = 100, mHeight = 100;
    public int width { get => mWidth; set { mWidth = Mathf.Max(value, 2); OnResize(); } }
    public int height { get => mHeight; set { mHeight = Mathf.Max(value, 2); OnResize(); } }
    public override float alpha { get => color.a; set => color.a = Mathf.Clamp01(value); }
    public void SetDimensions(int w, int h) { mWidth = Mathf.Max(w, 2); height = h; }
    /// <summary>
    /// Does nothing in this stub. NGUI's UIWidget rounds its local position to whole pixels and
    /// resets the scale to unit size.
    /// </summary>
    public virtual void MakePixelPerfect() { }
    protected virtual void OnResize() { }

    // The widget's rectangle in its own space, from its pivot and size.
    internal void LocalRect(out Vector2 min, out Vector2 max)
    {
        int p = (int)pivot;
        min = new Vector2(-(p % 3) * 0.5f * mWidth, -(2 - p / 3) * 0.5f * mHeight);
        max = new Vector2(min.x + mWidth, min.y + mHeight);
    }
}

public class UIWidgetContainer : MonoBehaviour { }
