using UnityEngine;

/// <summary>
/// Plays one-off effects from the context's ParticlePool at a point and returns each to the pool once its particle
/// systems have run out. An unforced explosion is skipped when another unforced one started less than GAP seconds ago.
/// </summary>
public class ExplosionManager : IModule
{
	private const float GAP = 0.25f;
	private float _last = -GAP;

	public void start()
	{
	}

	public void playExplosion(string folder, string name, Vector3 position, bool force)
	{
		if (!force)
		{
			if (Time.time - _last < GAP) return;
			_last = Time.time;
		}
		ParticlePool pool = Game.CONTROLLER.context.getModule<ParticlePool>();
		GameObject g = pool.getFromPool(folder, name);
		g.transform.position = position;
		float life = 0f;
		foreach (ParticleSystem p in g.GetComponentsInChildren<ParticleSystem>())
			life = Mathf.Max(life, p.duration + p.startLifetime);
		Game.SINGLETON.DelayedCallback(() => pool.returnToPool(g), life);
	}

	public void dispose()
	{
	}
}
