/*
 * Tutorial step that hides the battle summary's replay button, adds a skip panel under the UI root
 * whose button skips the tutorial, and advances immediately, leaving the panel in place for later
 * steps.
 */
using UnityEngine;

public class TutorialEnsureSkipButton : TutorialStep
{
    private static GameObject _button;

    public TutorialEnsureSkipButton(Tutorial t) : base(t)
    {
    }

    public override void tutorialStepAction()
    {
        ModalBattleSummary.showReplayButton = false;
        _button = Helpers.create("ui/shared/buttonSkipTutorialPanel");
        // Passing false keeps the prefab's local position and scale under the new parent.
        _button.transform.SetParent(GameObject.Find("UI Root").transform, false);
        _button.transform.Find("buttonSkipTutorial").GetComponent<UIButton>().onClick.Add(new EventDelegate(clickedButton));
        Debug.Log("Skip tutorial button, next step");
        _tutorial.toNextStep();
    }

    private void clickedButton()
    {
        Game.CONTROLLER.tutorialManager.skipTutorial();
    }
}
