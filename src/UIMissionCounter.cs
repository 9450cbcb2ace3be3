/*
 * Keeps a badge showing the number of claimable daily missions: it recounts on every UPDATE from
 * two game-data tables and hides the badge at zero. dispose must be called to unsubscribe,
 * otherwise those tables keep calling update on this counter.
 */
using UnityEngine;

public class UIMissionCounter
{
    private UISprite _counter;
    private UILabel _label;

    public UIMissionCounter(GameObject visual)
    {
        Game.ME["mission2_lines"].UPDATE += update;
        Game.ME["missions"].UPDATE += update;

        _counter = visual.transform.Find("sharedCounter").GetComponent<UISprite>();
        _label = visual.transform.Find("sharedCounter").GetComponentInChildren<UILabel>();

        // Called once directly, with null arguments that update ignores, so the badge is correct
        // before any event arrives.
        update(null, null);
    }

    private void update(object sender, ParadigmEventArgs args)
    {
        int u = MissionHelpers.getClaimableMissionCountDaily();

        if(u == 0)
        {
            // Only alpha changes at zero; the label keeps its last text while hidden.
            _counter.alpha = 0;
        }
        else
        {
            _counter.alpha = 1;
            _label.text = u.ToString();
        }
    }

    //====================================================================
    // Cleanup
    //===================================================================

    public void dispose()
    {
        Game.ME["mission2_lines"].UPDATE -= update;
        Game.ME["missions"].UPDATE -= update;
    }
}
