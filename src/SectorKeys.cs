/// <summary>
/// Ids of sectors that the code reads by name.
/// </summary>
public static class SectorKeys
{
	/// <summary>The sector whose first star opens the daily login reward.</summary>
	public const int Christmas = 3;
}
