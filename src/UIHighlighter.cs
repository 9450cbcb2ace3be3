/*
 * Pulses a UI object's colour between half-transparent and opaque white with a ping-pong
 * TweenColor; remove leaves it opaque white before destroying the tween component.
 */
using UnityEngine;

public class UIHighlighter
{
    private GameObject _uiObject;
    Color startColor = new Color(1f, 1f, 1f, 0.5f);
    Color endColor = new Color(1f, 1f, 1f, 1f);
    private TweenColor colorTween;

    public UIHighlighter(GameObject o)
    {
        _uiObject = o;
        colorTween = _uiObject.AddComponent<TweenColor>();
        // The curve runs from 1 at time 0 down to 0 at time 1.
        colorTween.animationCurve = AnimationCurve.EaseInOut(0, 1, 1, 0);
        colorTween.style = UITweener.Style.PingPong;
        colorTween.from = startColor;
        colorTween.to = endColor;
    }

    public void remove()
    {
        colorTween.value = endColor;
        GameObject.Destroy(_uiObject.GetComponent<TweenColor>());
    }
}
