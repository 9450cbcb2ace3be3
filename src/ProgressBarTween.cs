using System;
using Holoville.HOTween;
using Holoville.HOTween.Core;

/// <summary>
/// Fills a progress bar from one value to another over time. Across levels (fromLevel to toLevel) it fills to the
/// end, calls levelUp with each level reached and starts again from empty, before going on to the last value; then
/// done is called.
/// </summary>
public class ProgressBarTween
{
    /// <summary>Seconds to fill a whole bar.</summary>
    private const float BAR_TIME = 1f;

    private UIProgressBar _bar;
    private float _to;
    private Action _done;
    private int _level;
    private int _toLevel;
    private Action<int> _levelUp;

    public ProgressBarTween(UIProgressBar bar, float from, float to, Action done = null, int fromLevel = 0, int toLevel = 0, Action<int> levelUp = null)
    {
        _bar = bar;
        _to = to;
        _done = done;
        _level = fromLevel;
        _toLevel = toLevel;
        _levelUp = levelUp;
        _bar.value = from;
        next();
    }

    private void next()
    {
        bool levelUp = _level < _toLevel;
        float end = levelUp ? 1f : _to;
        TweenParms parms = new TweenParms().Prop("value", end).Ease(EaseType.Linear).OnComplete(levelUp ? (TweenDelegate.TweenCallback)reachedLevel : finished);
        HOTween.To(_bar, BAR_TIME * Math.Abs(end - _bar.value), parms);
    }

    private void reachedLevel()
    {
        _level++;
        if (_levelUp != null)
        {
            _levelUp(_level);
        }
        _bar.value = 0f;
        next();
    }

    private void finished()
    {
        if (_done != null)
        {
            _done();
        }
    }
}
