// Stand-in for NGUI: UITweener and its tweens (alpha, colour, scale, position, field of view), driven by the engine's frames.
using System.Collections.Generic;
using UnityEngine;

public abstract class UITweener : MonoBehaviour
{
    public enum Method { Linear, EaseIn, EaseOut, EaseInOut, BounceIn, BounceOut }
    public enum Style { Once, Loop, PingPong }
    public Method method;
    public Style style;
    public AnimationCurve animationCurve;
    /// <summary>
    /// This stub has no delay, tweenGroup or ignoreTimeScale fields, so every tween starts at once
    /// and runs on unscaled time. NGUI's UITweener has all three fields.
    /// </summary>
    public float duration = 1f;
    public List<EventDelegate> onFinished = new List<EventDelegate>();
    float mFactor, mDirection = 1f;

    // Time runs unscaled (NGUI's ignoreTimeScale), so tweens play on while the game is paused.
    protected void Update()
    {
        mFactor += (duration > 0f ? Time.unscaledDeltaTime / duration : 1f) * mDirection;
        if (style == Style.Loop && mFactor > 1f) mFactor -= Mathf.Floor(mFactor);
        else if (style == Style.PingPong && (mFactor > 1f || mFactor < 0f))
        {
            mFactor = mFactor > 1f ? 2f - mFactor : -mFactor;
            mDirection = -mDirection;
        }
        if (style == Style.Once && (mFactor >= 1f && mDirection > 0f || mFactor <= 0f && mDirection < 0f))
        {
            mFactor = Mathf.Clamp01(mFactor);
            Sample(mFactor);
            enabled = false;
            // NGUI sets UITweener.current to the finishing tween while onFinished runs. This stub
            // has no such field.
            EventDelegate.Execute(onFinished);
        }
        else Sample(mFactor);
    }

    public void PlayForward() { Play(1f); }
    public void PlayReverse() { Play(-1f); }

    void Play(float direction)
    {
        mDirection = direction;
        enabled = true;
        Update();
    }

    public void ResetToBeginning()
    {
        mFactor = mDirection < 0f ? 1f : 0f;
        Sample(mFactor);
    }

    void Sample(float factor)
    {
        float v = Mathf.Clamp01(factor);
        switch (method)
        {
            case Method.EaseIn: v = 1f - Mathf.Sin(0.5f * System.MathF.PI * (1f - v)); break;
            case Method.EaseOut: v = Mathf.Sin(0.5f * System.MathF.PI * v); break;
            case Method.EaseInOut: v -= Mathf.Sin(2f * System.MathF.PI * v) / (2f * System.MathF.PI); break;
            case Method.BounceIn: v = Bounce(v); break;
            case Method.BounceOut: v = 1f - Bounce(1f - v); break;
        }
        OnUpdate(animationCurve != null ? animationCurve.Evaluate(v) : v);
    }

    static float Bounce(float v)
    {
        if (v < 1f / 2.75f) return 7.5625f * v * v;
        if (v < 2f / 2.75f) { v -= 1.5f / 2.75f; return 7.5625f * v * v + 0.75f; }
        if (v < 2.5f / 2.75f) { v -= 2.25f / 2.75f; return 7.5625f * v * v + 0.9375f; }
        v -= 2.625f / 2.75f;
        return 7.5625f * v * v + 0.984375f;
    }

    protected abstract void OnUpdate(float factor);

    // Restarts the tween of type T on go (added when missing) as a single forward run over duration.
    public static T Begin<T>(GameObject go, float duration) where T : UITweener
    {
        T comp = go.GetComponent<T>();
        if (comp == null) comp = go.AddComponent<T>();
        comp.duration = duration;
        comp.mFactor = 0f;
        comp.mDirection = 1f;
        comp.style = Style.Once;
        comp.animationCurve = null;
        comp.enabled = true;
        return comp;
    }

    protected T Begun<T>() where T : UITweener
    {
        if (duration <= 0f) { Sample(1f); enabled = false; }
        return (T)this;
    }
}

public class TweenAlpha : UITweener
{
    public float from = 1f, to = 1f;
    float mValue = 1f;
    /// <summary>
    /// Uses only the object's own UIRect or a child's. NGUI's TweenAlpha can also tween a
    /// renderer's material or a SpriteRenderer.
    /// </summary>
    UIRect Rect() { UIRect[] r = GetComponentsInChildren<UIRect>(true); return r.Length > 0 ? r[0] : null; }
    float value { get => Rect()?.alpha ?? mValue; set { mValue = value; UIRect r = Rect(); if (r != null) r.alpha = value; } }
    protected override void OnUpdate(float f) { value = Mathf.Lerp(from, to, f); }

    public static TweenAlpha Begin(GameObject go, float duration, float alpha)
    {
        TweenAlpha comp = Begin<TweenAlpha>(go, duration);
        comp.from = comp.value;
        comp.to = alpha;
        return comp.Begun<TweenAlpha>();
    }
}

public class TweenColor : UITweener
{
    public Color from = Color.white, to = Color.white;
    Color mValue = Color.white;

    // A widget's colour, else the renderer's material colour.
    public Color value
    {
        get
        {
            UIWidget w = NGUITools.Own<UIWidget>(gameObject);
            Renderer r = NGUITools.Own<Renderer>(gameObject);
            return w != null ? w.color : r != null ? r.material.color : mValue;
        }
        set
        {
            mValue = value;
            UIWidget w = NGUITools.Own<UIWidget>(gameObject);
            Renderer r = NGUITools.Own<Renderer>(gameObject);
            if (w != null) w.color = value; else if (r != null) r.material.color = value;
        }
    }
    protected override void OnUpdate(float f) { value = Color.Lerp(from, to, f); }

    public static TweenColor Begin(GameObject go, float duration, Color color)
    {
        TweenColor comp = Begin<TweenColor>(go, duration);
        comp.from = comp.value;
        comp.to = color;
        return comp.Begun<TweenColor>();
    }
}

public class TweenScale : UITweener
{
    public Vector3 from = Vector3.one, to = Vector3.one;
    public Vector3 value { get => transform.localScale; set => transform.localScale = value; }
    protected override void OnUpdate(float f) { value = from * (1f - f) + to * f; }

    public static TweenScale Begin(GameObject go, float duration, Vector3 scale)
    {
        TweenScale comp = Begin<TweenScale>(go, duration);
        comp.from = comp.value;
        comp.to = scale;
        return comp.Begun<TweenScale>();
    }
}

public class TweenPosition : UITweener
{
    public Vector3 from, to;
    protected override void OnUpdate(float f) { transform.localPosition = from * (1f - f) + to * f; }

    public static TweenPosition Begin(GameObject go, float duration, Vector3 pos)
    {
        TweenPosition comp = Begin<TweenPosition>(go, duration);
        comp.from = comp.transform.localPosition;
        comp.to = pos;
        return comp.Begun<TweenPosition>();
    }
}

public class TweenFOV : UITweener
{
    public float from = 45f, to = 45f;
    protected override void OnUpdate(float f) { GetComponent<Camera>().fieldOfView = Mathf.Lerp(from, to, f); }

    public static TweenFOV Begin(GameObject go, float duration, float to)
    {
        TweenFOV comp = Begin<TweenFOV>(go, duration);
        comp.from = comp.GetComponent<Camera>().fieldOfView;
        comp.to = to;
        return comp.Begun<TweenFOV>();
    }
}
