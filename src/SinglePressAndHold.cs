using System;
using UnityEngine;

/// <summary>
/// Gives a button two actions: released before the hold time it runs tap; held that long it runs hold, once.
/// </summary>
public class SinglePressAndHold
{
    private const float HOLD_TIME = 1f;

    private TickingTimer _timer;
    private bool _held;

    public SinglePressAndHold(Action tap, Action hold, GameObject button)
    {
        UIEventListener.Get(button).onPress += delegate(GameObject g, bool pressed)
        {
            if (pressed)
            {
                _held = false;
                _timer = new TickingTimer(HOLD_TIME, 1, delegate { _held = true; hold(); });
            }
            else if (_timer != null)
            {
                _timer.dispose();
                _timer = null;
                if (!_held)
                {
                    tap();
                }
            }
        };
    }
}
