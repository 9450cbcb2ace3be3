/*
 * Tutorial step that advances at once when a context exists, or otherwise waits for the next
 * context switch of any mode, unsubscribing before it advances so it fires only once.
 */
using UnityEngine;
public class TutorialEnsureContext : TutorialStep
{
    public TutorialEnsureContext(Tutorial t) : base(t)
    {

    }

    public override void tutorialStepAction()
    {
        if (Game.CONTROLLER.context == null)
        {
            ContextLoader.CONTEXT_SWITCH += ContextDoneLoading;
        }
        else
        {
            _tutorial.toNextStep();
        }
    }

    private void ContextDoneLoading(Context.CONTEXT_MODE mode)
    {
        ContextLoader.CONTEXT_SWITCH -= ContextDoneLoading;
        _tutorial.toNextStep();
    }
}
