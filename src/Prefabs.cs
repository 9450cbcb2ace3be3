/// <summary>
/// Names of chicklet prefabs under ui/chicklets/.
/// </summary>
public static class Prefabs
{
    public const string CHICKLET_SPECIAL_SALE_ALLIANCE = "chickletSpecialSaleAlliance";
}
