/*
 * Tutorial step that advances only once the fleet context is active: immediately if it already is,
 * otherwise on the first context switch into FLEET mode, ignoring switches into other modes.
 */
using UnityEngine;

public class TutorialEnsureFleetHubContext : TutorialStep
{
    public TutorialEnsureFleetHubContext(Tutorial t) : base(t)
    {
    }

    public override void tutorialStepAction()
    {
        if (Game.CONTROLLER.context != null && Game.CONTROLLER.context.mode == Context.CONTEXT_MODE.FLEET)
        {
            Debug.Log("Ensure fleet context going to next step");
            // Removing a handler that was never added does nothing, so this is harmless on the
            // immediate path.
            ContextLoader.CONTEXT_SWITCH -= onContextSwitch;
            _tutorial.toNextStep();
        }
        else
        {
            ContextLoader.CONTEXT_SWITCH += onContextSwitch;
        }
    }
    private void onContextSwitch(Context.CONTEXT_MODE mode)
    {
        if (mode == Context.CONTEXT_MODE.FLEET)
        {
            Debug.Log("Ensure fleet context switching modes");
            ContextLoader.CONTEXT_SWITCH -= onContextSwitch;
            _tutorial.toNextStep();
        }
    }
}
