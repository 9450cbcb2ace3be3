using System;
using System.Collections;
using UnityEngine;

/// <summary>
/// Made when a button is pressed and disposed when it is released: while held, after a short wait, it repeats the
/// action, faster and faster.
/// </summary>
public class PressAndHold
{
    private const float FIRST_DELAY = 0.5f;
    private const float START_INTERVAL = 0.2f;
    private const float MIN_INTERVAL = 0.05f;
    private const float SPEED_UP = 0.85f;

    private Coroutine _routine;

    public PressAndHold(Action repeat)
    {
        _routine = Game.SINGLETON.StartCoroutine(hold(repeat));
    }

    private IEnumerator hold(Action repeat)
    {
        yield return new WaitForSeconds(FIRST_DELAY);
        for (float interval = START_INTERVAL; ; interval = Mathf.Max(MIN_INTERVAL, interval * SPEED_UP))
        {
            repeat();
            yield return new WaitForSeconds(interval);
        }
    }

    public void dispose()
    {
        if (_routine != null && Game.SINGLETON != null)
        {
            Game.SINGLETON.StopCoroutine(_routine);
        }
        _routine = null;
    }
}
