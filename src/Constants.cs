/// <summary>
/// Fixed values of the planet scene and the currency its instant extraction is priced in.
/// </summary>
public static class Constants
{
	public const float PLANET_RADIUS = 100f;

	public enum CURRENCY
	{
		BUX = Currency.CREDITS
	}
}
