using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A row of tabs: a tap on one marks it as the current tab and calls its callback; while locked, taps do nothing.
/// With tapFirst, the first tab added is marked as the current one on the next frame (its callback is not called: the
/// caller draws its first tab itself).
/// </summary>
public class TabCommander
{
    private const string SPRITE_CURRENT = "tabDarkBlue";
    private const string SPRITE_OTHER = "tabMedBlue";

    private readonly List<GameObject> _tabs = new List<GameObject>();
    private readonly List<GameObject> _colliders = new List<GameObject>();
    private readonly List<Action> _callbacks = new List<Action>();
    private bool _tapFirst;

    public bool locked;

    public TabCommander(bool tapFirst = true)
    {
        _tapFirst = tapFirst;
    }

    /// <summary>
    /// Taps reach the tab through the object holding its collider (the tab itself or a child).
    /// </summary>
    public void addTab(GameObject tab, Action callback)
    {
        GameObject collider = tab.GetComponentInChildren<BoxCollider>().gameObject;
        _tabs.Add(tab);
        _colliders.Add(collider);
        _callbacks.Add(callback);
        UIEventListener.Get(collider).onClick += tabTapped;
        if (_tapFirst && _tabs.Count == 1)
        {
            Game.SINGLETON.WaitOneFrame(delegate { setCurTab(tab); });
        }
    }

    public void tabTapped(GameObject collider)
    {
        int index = _colliders.IndexOf(collider);
        if (locked || index < 0)
        {
            return;
        }
        setCurTab(_tabs[index]);
        _callbacks[index]();
    }

    /// <summary>
    /// Marks the tab as the current one without calling its callback.
    /// </summary>
    public void setCurTab(GameObject tab)
    {
        foreach (GameObject t in _tabs)
        {
            t.GetComponentInChildren<UIButton>().normalSprite = t == tab ? SPRITE_CURRENT : SPRITE_OTHER;
        }
    }
}
