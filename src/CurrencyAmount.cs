/// <summary>
/// Pairs a currency type number with an amount.
/// </summary>
public class CurrencyAmount
{
    public int type;
    public int amount;

    public CurrencyAmount(int type, int amount)
    {
        this.type = type;
        this.amount = amount;
    }
}
