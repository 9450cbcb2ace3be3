/// <summary>
/// The planet scene's settings.
/// </summary>
public static class SpaceRoomTector
{
	/// <summary>
	/// The scale of the planet and its craters.
	/// </summary>
	public const float PLANET_SCALE = 2f;
}
