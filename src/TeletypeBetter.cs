using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Types a text into a label over time: every interval seconds charsPerTick more characters show (a colour tag shows
/// whole, as one), between a prefix and a suffix shown whole. done is called when all of it shows, also when
/// skipToEnd shows it at once. A newer teletype into the same label stops the one running there.
/// </summary>
public class TeletypeBetter
{
    private static readonly Dictionary<UILabel, TeletypeBetter> RUNNING = new Dictionary<UILabel, TeletypeBetter>();

    private UILabel _label;
    private string _text;
    private string _prefix;
    private string _suffix;
    private Action _done;
    private bool _finished;

    public TeletypeBetter(UILabel label, string text, float interval = 0.02f, int charsPerTick = 1, string prefix = "", string suffix = "", Action done = null)
    {
        _label = label;
        _text = text ?? string.Empty;
        _prefix = prefix;
        _suffix = suffix;
        _done = done;
        TeletypeBetter running;
        if (RUNNING.TryGetValue(label, out running))
        {
            running._finished = true;
        }
        RUNNING[label] = this;
        Game.SINGLETON.StartCoroutine(type(interval, charsPerTick));
    }

    private IEnumerator type(float interval, int charsPerTick)
    {
        float elapsed = 0f;
        int shown = 0;
        long typed = 0;
        while (!_finished)
        {
            if (_label == null)
            {
                finish(false);
                yield break;
            }
            long due = interval > 0 ? (long)(elapsed / interval) * charsPerTick : long.MaxValue;
            for (; shown < _text.Length && typed < due; typed++)
            {
                int close = _text[shown] == '[' ? _text.IndexOf(']', shown) : -1;
                shown = close > 0 ? close + 1 : shown + 1;
            }
            if (shown >= _text.Length)
            {
                skipToEnd();
                yield break;
            }
            _label.text = _prefix + _text.Substring(0, shown) + _suffix;
            yield return null;
            elapsed += Time.deltaTime;
        }
    }

    /// <summary>
    /// Shows the whole text at once; nothing once the typing is over.
    /// </summary>
    public void skipToEnd()
    {
        if (_finished)
        {
            return;
        }
        if (_label == null)
        {
            finish(false);
            return;
        }
        _label.text = _prefix + _text + _suffix;
        finish(true);
    }

    /// <summary>
    /// done is not called for a label that is gone.
    /// </summary>
    private void finish(bool callDone)
    {
        _finished = true;
        TeletypeBetter running;
        if (RUNNING.TryGetValue(_label, out running) && running == this)
        {
            RUNNING.Remove(_label);
        }
        if (callDone && _done != null)
        {
            _done();
        }
    }
}
