/*
 * Keeps a static list of scene objects currently in focus, each flashed through a
 * GameScenePointer, and filters taps against that list. While any focus exists,
 * focusObjectTapFilter lets a tap through only when it lands on a focused object, its child, or an
 * object whose box colliders include it, and then clicks that focus, which may remove it and runs
 * its callback. blockUI and unblockUI switch UI input off and on, restoring the event mask
 * recorded by the first focus created.
 */
using System.Collections.Generic;
using UnityEngine;
using System;

public class GameSceneFocus
{
    private static List<GameSceneFocus> _pointers = new List<GameSceneFocus>();
    private GameScenePointer _thisPointer;
    private System.Action _callback;
    private bool _unfocusOnClick = false;
    private static int? originalMaskValue = null;

    public GameSceneFocus(GameObject focusObject, System.Action callback = null, bool unfocusOnClick = true)
    {
        _thisPointer = new GameScenePointer(focusObject);
        _callback = callback;
        _unfocusOnClick = unfocusOnClick;
        _thisPointer.highlight();
        _pointers.Add(this);
        // Recorded once per process, by the first focus; later focuses leave it unchanged, so
        // unblockUI always restores that first value.
        if (originalMaskValue == null)
        {
            originalMaskValue = UICamera.eventHandler.eventReceiverMask.value;
        }
    }

    public static List<GameSceneFocus> getFocusList()
    {
        return _pointers;
    }

    public GameObject getFocusedObject()
    {
        return _thisPointer.getFocusedObject();
    }

    public void executeCallback()
    {
        if(_callback != null)
        {
            _callback();
        }
    }

    public void unfocus()
    {
        _thisPointer.stopPointing();
        _pointers.Remove(this);
    }

    private void click()
    {
        // Unfocusing comes before the callback, so the callback already sees the list without this
        // focus.
        if (_unfocusOnClick)
        {
            unfocus();
        }
        executeCallback();
    }

    public static bool focusObjectTapFilter(GameObject o)
    {
        // With nothing focused every tap is allowed.
        if(_pointers.Count == 0)
        {
            return true;
        }
        
        GameSceneFocus g = findGameObject(o);
        if(!isHighlighted(o))
        {
            return false;
        }
        g.click();
        return true;
    }

    private void positionCameraOnMe()
    {
        CameraSetterUpper.positionCameraOn(_thisPointer.getFocusedObject().transform.position, true, .5f, false);
    }

    public static bool isObjectFocused()
    {
        return _pointers.Count > 0;
    }

    /// <summary>
    /// Returns the first focus in list order matching o itself, o's parent, or the object of any
    /// BoxCollider in o or its children; null when none matches.
    /// </summary>
    public static GameSceneFocus findGameObject(GameObject o)
    {
        foreach (GameSceneFocus g in _pointers)
        {
            BoxCollider[] bcs = o.GetComponentsInChildren<BoxCollider>();
            if(o.transform.parent != null && o.transform.parent.gameObject == g.getFocusedObject())
            {
                return g;
            }
            if (o == g.getFocusedObject())
            {
                return g;
            }
            else {
                foreach (BoxCollider bc in bcs)
                {
                    if(g.getFocusedObject() == bc.gameObject)
                    {
                        return g;
                    }
                }
            }
        }
        return null;
    }

    public static bool isHighlighted(GameObject o)
    {
        if(findGameObject(o) == null)
        {
            return false;
        }
        return true;
    }

    public static void blockUI()
    {
        // A mask of 0 selects no layers, so the UI camera delivers no events and the dimmed root
        // shows that input is off.
        UICamera.eventHandler.eventReceiverMask.value = 0;
        GameObject.Find("UI Root").GetComponent<UIPanel>().alpha = .5f;
    }

    public static void unblockUI()
    {
        // Requires a GameSceneFocus to have been constructed first; otherwise originalMaskValue is
        // null and the cast throws InvalidOperationException.
        UICamera.eventHandler.eventReceiverMask.value = (int)originalMaskValue;
        GameObject.Find("UI Root").GetComponent<UIPanel>().alpha = 1f;
    }

    public void dispose()
    {
        unfocus();
    }
}
