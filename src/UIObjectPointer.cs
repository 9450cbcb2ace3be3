using UnityEngine;

/// <summary>
/// An arrow pointing at a UI object, made hidden with the pointer and shown by drawPointer on the preferred side of
/// the object, pointing at it; it moves to and fro and pulses in colour until removeColorTween.
/// </summary>
public class UIObjectPointer
{
    public enum PreferredOrientation
    {
        LEFT,
        RIGHT,
        BOTTOM
    }

    private const float GAP = 20f;
    private const float NUDGE = 15f;

    private GameObject _target;
    private GameObject _pointer;

    public UIObjectPointer(GameObject target)
    {
        _target = target;
        _pointer = NGUITools.AddChild(target, Helpers.resourceLoad("ui/shared/sharedPointer"));
        _pointer.SetActive(false);
    }

    public GameObject pointer
    {
        get { return _pointer; }
    }

    /// <summary>
    /// The arrow art points down; it is turned to point at the object from the side given.
    /// </summary>
    public void drawPointer(PreferredOrientation orientation)
    {
        Bounds bounds = NGUIMath.CalculateRelativeWidgetBounds(_target.transform);
        Vector3 toTarget = Vector3.up;
        Vector3 at = new Vector3(bounds.center.x, bounds.min.y - GAP, 0f);
        float angle = 180f;
        if (orientation == PreferredOrientation.LEFT)
        {
            toTarget = Vector3.right;
            at = new Vector3(bounds.min.x - GAP, bounds.center.y, 0f);
            angle = 90f;
        }
        else if (orientation == PreferredOrientation.RIGHT)
        {
            toTarget = new Vector3(-1f, 0f, 0f);
            at = new Vector3(bounds.max.x + GAP, bounds.center.y, 0f);
            angle = -90f;
        }
        _pointer.transform.localPosition = at;
        _pointer.transform.localRotation = Quaternion.Euler(0f, 0f, angle);
        _pointer.SetActive(true);

        TweenPosition nudge = TweenPosition.Begin(_pointer, 0.4f, at + toTarget * NUDGE);
        nudge.style = UITweener.Style.PingPong;
        TweenColor pulse = TweenColor.Begin(_pointer, 0.6f, new Color(1f, 1f, 1f, 0.5f));
        pulse.style = UITweener.Style.PingPong;
    }

    public void removeColorTween()
    {
        TweenColor pulse = _pointer.GetComponent<TweenColor>();
        if (pulse != null)
        {
            pulse.value = Color.white;
            Object.Destroy(pulse);
        }
    }

    public void destroyPointer()
    {
        NGUITools.Destroy(_pointer);
    }
}
