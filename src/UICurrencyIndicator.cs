using UnityEngine;

/// <summary>
/// The player's currencies in a screen's top left corner: each slot (credits, carbon, coldMatter) shows its currency's
/// icon and amount, kept up to date with the player's currencies and modules (which hold the stored ones).
/// </summary>
public class UICurrencyIndicator
{
    private static readonly string[] SLOTS = { "credits", "carbon", "coldMatter" };

    private Transform _visual;
    private int[] _shown = { Currency.CREDITS, Currency.CARBON, Currency.COLD_MATTER };

    public UICurrencyIndicator(Transform visual)
    {
        _visual = visual;
        Game.ME["currencies"].UPDATE += update;
        Game.ME["modules"].UPDATE += update;
        update();
    }

    /// <summary>
    /// While a capital ship is selected the last slot shows platinum, the currency of capital ships, in place of cold
    /// matter.
    /// </summary>
    public void checkStateChange(bool capitalShip)
    {
        _shown[2] = capitalShip ? Currency.PLATINUM : Currency.COLD_MATTER;
        update();
    }

    private void update(object sender = null, ParadigmEventArgs e = null)
    {
        for (int i = 0; i < SLOTS.Length; i++)
        {
            Transform slot = _visual.Find(SLOTS[i]);
            TypeRow<string, object> type = TypeSelect.select("currencies", _shown[i]);
            if (type != null)
            {
                slot.Find("icon").GetComponent<UISprite>().spriteName = type.getString("icon");
            }
            slot.Find("amount").GetComponent<UILabel>().text = Game.ME.currency(_shown[i]).ToString("N0");
        }
    }

    public void dispose()
    {
        Game.ME["currencies"].UPDATE -= update;
        Game.ME["modules"].UPDATE -= update;
    }
}
