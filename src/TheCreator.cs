/// <summary>
/// Brings a newly made item into the scene with the teleport effect at its position.
/// </summary>
public static class TheCreator
{
	public static void Create(BaseItem item)
	{
		Game.CONTROLLER.context.getModule<ExplosionManager>().playExplosion("projectiles/", "teleport", item.transform.position, true);
	}
}
