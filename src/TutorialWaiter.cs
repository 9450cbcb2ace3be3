/*
 * Polls for tutorial conditions with TickingTimers: a context change, a named GameObject appearing
 * or disappearing, or a named child becoming active. Each poll disposes its own timer once its
 * condition holds, then runs the caller's callback or sets up a focus on the found object.
 * waitForContextSwitch keeps its state in fields, so a second call on the same instance replaces
 * the first wait's timer reference and callback.
 */
using System;
using UnityEngine;

public class TutorialWaiter
{
    private Context current;
    private Context.CONTEXT_MODE currentMode;
    private TickingTimer contextWaiter;
    private System.Action callOnSwitch;

    public TutorialWaiter() { }

    /// <summary>
    /// The change is detected by reference, so any new Context object counts, even one of the same
    /// mode.
    /// </summary>
    public void waitForContextSwitch(System.Action callOnSwitch, float checkDelay = 0.05f)
    {
        this.callOnSwitch = callOnSwitch;
        current = Game.CONTROLLER.context;
        contextWaiter = new TickingTimer(checkDelay, 0, null, check);
    }

    public void waitForModal(string modalString, System.Action<GameObject> callback)
    {
        TickingTimer timer = null;
        GameObject modal = null;
        // timer is declared before the lambdas so they can dispose the very timer that runs them.
        timer = new TickingTimer(.1f, 0, () => { timer.dispose(); }, () =>
        {
            if (modal == null)
            {
                // GameObject.Find returns only active objects, so an inactive modal is not found
                // yet.
                modal = GameObject.Find(modalString);
            }
            if (modal != null)
            {
                timer.dispose();
                callback(modal);
            }
        });
    }

    //This method doesn't have a timeout because it's dependent upon modals ALREADY BEING UP. 
    public void waitForModalToClose(string modalString, System.Action<GameObject> callback)
    {
        GameObject modal;
        TickingTimer timer = null;
        bool everFound = false;
        timer = new TickingTimer(.1f, 0, () => { timer.dispose(); }, () =>
        {
            modal = GameObject.Find(modalString);
            if (modal == null)
            {
                // Absence counts only after the object has been seen once, so this waits for the
                // modal to appear and then vanish; the callback always receives null.
                if (everFound)
                {
                    timer.dispose();
                    callback(modal);
                }
                
            }
            else {
                everFound = true;
            }

        });
    }

    public void waitForModal(string modalString, string pointToObject, System.Action callback)
    {
        TickingTimer timer = null;
        GameObject modal = null;
        timer = new TickingTimer(.1f, 0, () => { timer.dispose(); }, () =>
        {
            if (modal == null)
            {
                modal = GameObject.Find(modalString);
            }
            if (modal != null)
            {
                Transform buttonTransform = modal.transform.Find(pointToObject);
                GameObject button = buttonTransform != null ? buttonTransform.gameObject : null;
                if (button != null && button.GetActive())
                {
                    // The focus gets no sub button, blackout alpha 0.3 and modal treatment;
                    // callback is run by the focus when the button is clicked, not here.
                    UIObjectFocus tt = new UIObjectFocus(button, null, callback, .3f, true, false);
                    tt.showPointer(UIObjectPointer.PreferredOrientation.RIGHT);
                    tt.highlight();
                    timer.dispose();
                    
                }

            }
        });
    }

    private void check()
    {
        // A null context is never treated as the switch.
        if (Game.CONTROLLER.context != null && current != Game.CONTROLLER.context)
        {
            contextWaiter.dispose();
            callOnSwitch();
        }
    }


}
