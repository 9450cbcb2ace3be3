using System;
using System.Collections.Generic;
using Holoville.HOTween;

/// <summary>
/// Counts the number shown on a label from one value to another over a second, as format writes it (plain digits
/// without one); a newer count on the same label replaces a running one.
/// </summary>
public class LabelNumericTween
{
    private const float DURATION = 1f;
    private static readonly Dictionary<UILabel, Tweener> RUNNING = new Dictionary<UILabel, Tweener>();

    private UILabel _label;
    private Func<int, string> _format;
    public int value;

    public LabelNumericTween(UILabel label, int from, int to, Func<int, string> format = null)
    {
        _label = label;
        _format = format;
        value = from;
        show();
        Tweener running;
        if (RUNNING.TryGetValue(label, out running))
        {
            running.Kill();
        }
        RUNNING[label] = HOTween.To(this, DURATION, new TweenParms().Prop("value", to).Ease(EaseType.Linear).OnUpdate(show).OnComplete(done));
    }

    private void show()
    {
        if (_label != null)
        {
            _label.text = _format == null ? value.ToString() : _format(value);
        }
    }

    private void done()
    {
        RUNNING.Remove(_label);
    }
}
