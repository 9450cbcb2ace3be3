/// <summary>
/// Shows a count badge on the social button. The count adds pending referral prizes, a referral
/// prize whose timer has run out, ready and startable chests, gifts and unclaimed messages. It is
/// recomputed on change events from several player data sets and hidden while it is zero or before
/// the player passes the early-game cutoff. dispose unsubscribes the same eleven handlers that
/// setup added.
/// </summary>
public class UISocialIndicator
{
    private UnityEngine.GameObject _visual;
    private UnityEngine.GameObject _dot;

    public UISocialIndicator(UnityEngine.GameObject visual)
    {
        _visual = visual;
        setup();
    }

    private void setup()
    {
        _dot = _visual.transform.Find("sharedCounter").gameObject;
        update();
        Game.ME["chests"].UPDATE += update;
        Game.ME["chests"].ADD += update;
        Game.ME["referral_prizes"].UPDATE += update;
        Game.ME["referral_prizes"].ADD += update;
        Game.ME["currencies"].ADD += update;
        Game.ME["currencies"].UPDATE += update;
        Game.ME["gifts"].ADD += update;
        Game.ME["gifts"].UPDATE += update;
        Game.ME["gifts"].DELETE += update;
        Game.ME["users"].UPDATE += update;
        Game.ME["messages"].UPDATE += update;
    }

    private void update()
    {
        int count = getCount();
        if (count == 0 || !Game.ME.pastEarlyGameCutoff())
        {
            _dot.GetComponent<UISprite>().alpha = 0f;
        }
        else
        {
            _dot.GetComponent<UISprite>().alpha = 1f;
            _dot.GetComponentInChildren<UILabel>().text = "" + count;
        }
    }

    /// <summary>
    /// Adapter with the event-handler signature, so the data-set events can reuse the parameterless
    /// update.
    /// </summary>
    private void update(object sender, ParadigmEventArgs e)
    {
        update();
    }

    private int getCount()
    {
        int count = 0;

        count += Game.ME["referral_prizes"].count;
        // A referral prize timer at or below zero counts as one more item.
        if (Game.ME.timeToReferralPrize <= 0)
        {
            count++;
        }
        count += Chests.SINGLETON.ready;
        count += Chests.SINGLETON.canStart;
        count += Game.ME["gifts"].count;
        // Messages count only when that set exists, and only rows whose claimed value is 0.
        if (Game.ME["messages"] != null)
        {
            count += Game.ME["messages"].where("claimed", 0, "=").count;
        }

        return count;
    }

    public void dispose()
    {
        Game.ME["chests"].UPDATE -= update;
        Game.ME["chests"].ADD -= update;
        Game.ME["currencies"].UPDATE -= update;
        Game.ME["currencies"].ADD -= update;
        Game.ME["referral_prizes"].UPDATE -= update;
        Game.ME["referral_prizes"].ADD -= update;
        Game.ME["gifts"].ADD -= update;
        Game.ME["gifts"].UPDATE -= update;
        Game.ME["gifts"].DELETE -= update;
        Game.ME["users"].UPDATE -= update;
        Game.ME["messages"].UPDATE -= update;
    }
}
