/// <summary>
/// Shows how many wheel spins the player can pay for right now. It is recomputed on every currency
/// update and hidden at zero, and dispose removes the currency listener.
/// </summary>
public class UIWheelIndicator
{
    private UIWidget _dot;
    private UILabel _text;

    public UIWheelIndicator(UnityEngine.GameObject g)
    {
        _dot = g.transform.Find("sharedCounter").GetComponent<UIWidget>();
        _text = g.transform.Find("sharedCounter").GetComponentInChildren<UILabel>();
        Game.ME["currencies"].UPDATE += update;
        update(null, null);
    }

    private void update(object sender=null, ParadigmEventArgs e=null)
    {
        int count = 0;
        foreach (var row in TypeSelect.select("wheels"))
        {
            int currency = row.getInt("spin_currency");
            int cost = row.getInt("spin_cost");
            // Integer division gives whole spins only: a balance of 7 at cost 3 adds 2.
            int c = Game.ME.currency(currency) / cost;
            count += c;
        }
        if (count == 0)
        {
            _dot.alpha = 0;
        }
        else
        {
            _dot.alpha = 1;
            _text.text = "" + count;
        }
    }

    public void dispose()
    {
        Game.ME["currencies"].UPDATE -= update;
    }
}
