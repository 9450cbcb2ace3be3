using System;
using System.Collections;
using UnityEngine;

/// <summary>
/// Calls tick every interval seconds of game time; with a tick count above 0 it stops after that many ticks and calls
/// done, with 0 it ticks until disposed.
/// </summary>
public class TickingTimer
{
    private Coroutine _routine;
    private bool _disposed;

    public TickingTimer(float interval, int ticks, Action done = null, Action tick = null)
    {
        _routine = Game.SINGLETON.StartCoroutine(run(interval, ticks, done, tick));
    }

    private IEnumerator run(float interval, int ticks, Action done, Action tick)
    {
        for (int count = 1; ticks <= 0 || count <= ticks; count++)
        {
            yield return new WaitForSeconds(interval);
            if (_disposed)
            {
                yield break;
            }
            if (tick != null)
            {
                tick();
            }
        }
        _disposed = true;
        if (done != null)
        {
            done();
        }
    }

    /// <summary>
    /// Stops the timer; done is not called.
    /// </summary>
    public void dispose()
    {
        _disposed = true;
        if (Game.SINGLETON != null && _routine != null)
        {
            Game.SINGLETON.StopCoroutine(_routine);
        }
    }
}
