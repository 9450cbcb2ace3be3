using UnityEngine;

/// <summary>
/// Launches the bullet projectiles, in the order asked, from the shared projectile pool.
/// </summary>
public class ProjectileManager
{
	private static ProjectileManager _INSTANCE;

	public static ProjectileManager GetInstance()
	{
		if (_INSTANCE == null) _INSTANCE = new ProjectileManager();
		return _INSTANCE;
	}

	public void createProjectile(int type, GameObject shooter, GameObject target, ProjectilePayload payload)
	{
		BaseProjectile.getFromPool().GetComponent<AIRiftProjectile>().setParams(type, shooter, target, payload);
	}
}
