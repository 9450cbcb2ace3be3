// Stand-in for NGUI: UIButtonColor's states and UIButton (state sprites, onClick EventDelegates while enabled).
using System.Collections.Generic;
using UnityEngine;

public class UIButtonColor : UIWidgetContainer
{
    public enum State { Normal, Hover, Pressed, Disabled }
    public Color hover = new Color(225f / 255f, 200f / 255f, 150f / 255f);
    protected State mState = State.Normal;

    public bool isEnabled
    {
        get
        {
            Collider c = NGUITools.Own<Collider>(gameObject);
            return enabled && (c == null || c.enabled);
        }
        set
        {
            Collider c = NGUITools.Own<Collider>(gameObject);
            if (c != null) c.enabled = value; else enabled = value;
            SetState(value ? State.Normal : State.Disabled, false);
        }
    }

    /// <summary>
    /// This only records the state; NGUI's UIButtonColor also tweens the target widget's colour
    /// toward the colour set for that state.
    /// </summary>
    public virtual void SetState(State state, bool instant) { mState = state; }

    protected void OnPress(bool isPressed)
    {
        if (isEnabled) SetState(isPressed ? State.Pressed : State.Normal, false);
    }
}

public class UIButton : UIButtonColor
{
    public List<EventDelegate> onClick = new List<EventDelegate>();
    string mNormal, mHover, mPressed;

    public string normalSprite
    {
        get { if (mNormal == null) mNormal = Sprite()?.spriteName; return mNormal; }
        set { mNormal = value; if (mState == State.Normal) Show(value); }
    }
    public string hoverSprite { get => mHover; set { mHover = value; if (mState == State.Hover) Show(value); } }
    public string pressedSprite { get => mPressed; set { mPressed = value; if (mState == State.Pressed) Show(value); } }

    public override void SetState(State state, bool instant)
    {
        if (mNormal == null) mNormal = Sprite()?.spriteName;
        base.SetState(state, instant);
        Show(state == State.Hover ? mHover : state == State.Pressed ? mPressed : mNormal);
    }

    public void UpdateColor(bool instant) { SetState(isEnabled ? State.Normal : State.Disabled, instant); }

    protected void OnClick()
    {
        if (isEnabled) EventDelegate.Execute(onClick);
    }

    UISprite Sprite() => NGUITools.Own<UISprite>(gameObject);

    void Show(string sprite)
    {
        UISprite s = Sprite();
        if (s != null && !string.IsNullOrEmpty(sprite)) s.spriteName = sprite;
    }
}
