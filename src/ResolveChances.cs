using System;

/// <summary>
/// Refills the fleet raid chances (currency 8) up to their maximum (currency 68) by topping them up for credits; with
/// chances already full, succeeds at once.
/// </summary>
public class ResolveChances
{
	public const int CHANCES = 8;
	public const int CHANCES_MAX = 68;

	public ResolveChances(Action success, Action fail = null)
	{
		int missing = Game.ME.currency(CHANCES_MAX) - Game.ME.currency(CHANCES);
		if (missing > 0)
		{
			new ResolveCurrency(CHANCES, missing, success, fail);
		}
		else if (success != null)
		{
			success();
		}
	}
}
