/// <summary>
/// Names of sound effects for SoundPlayer.PlaySound.
/// </summary>
public static class Sounds
{
	public const string CAP_FUSE = "capFuse";
	public const string REGENERATION = "regeneration";
}
