/*
 * Tutorial step that sets five fleet UI widgets (the four corners and bottom middle) fully visible
 * or fully transparent, then advances. Outside a fleet context, or before the fleet UI exists,
 * nothing changes, but the step still advances.
 */
using UnityEngine;

public class TutorialUIHider : TutorialStep
{
    private bool _visible;
    public TutorialUIHider(Tutorial t, bool visible = false) : base (t)
    {
        _visible = visible;
    }

    public override void tutorialStepAction()
    {
        if(Game.CONTROLLER.context is ContextFleet)
        {
            GameObject fleetUi = Game.CONTROLLER.context.getModule<UIManagerFleet>().visual;
            if(fleetUi != null)
            {
                // The default visible=false gives alpha 0, hiding the widgets while they stay in
                // the hierarchy.
                float vis = _visible ? 1f : 0f;
                fleetUi.transform.Find("topLeft").GetComponent<UIWidget>().alpha = vis;
                fleetUi.transform.Find("topRight").GetComponent<UIWidget>().alpha = vis;
                fleetUi.transform.Find("bottomLeft").GetComponent<UIWidget>().alpha = vis;
                fleetUi.transform.Find("bottomRight").GetComponent<UIWidget>().alpha = vis;
                fleetUi.transform.Find("bottomMid").GetComponent<UIWidget>().alpha = vis;
            }
        }
        _tutorial.toNextStep();
    }
}
