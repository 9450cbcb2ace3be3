using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Keeps a screen's buttons from taking taps while a modal is open over it: their colliders are switched off when a
/// modal opens and those same colliders switched back on when the last modal has closed.
/// </summary>
public class UIButtonSupressor
{
    private GameObject _screen;
    private List<BoxCollider> _suppressed = new List<BoxCollider>();

    public UIButtonSupressor(GameObject screen)
    {
        _screen = screen;
        Modal.NEW_MODAL_OPEN += modalOpened;
    }

    private void modalOpened(Modal modal)
    {
        modal.CLOSE += modalClosed;
        foreach (BoxCollider collider in _screen.GetComponentsInChildren<BoxCollider>())
        {
            if (collider.enabled)
            {
                collider.enabled = false;
                _suppressed.Add(collider);
            }
        }
    }

    private void modalClosed(object sender, EventArgs e)
    {
        (sender as Modal).CLOSE -= modalClosed;
        if (Modal.AnyOpen)
        {
            return;
        }
        foreach (BoxCollider collider in _suppressed)
        {
            if (collider != null)
            {
                collider.enabled = true;
            }
        }
        _suppressed.Clear();
    }

    public void dispose()
    {
        Modal.NEW_MODAL_OPEN -= modalOpened;
        _suppressed.Clear();
    }
}
