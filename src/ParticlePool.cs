using UnityEngine;

/// <summary>
/// The effects of a context: projectile art, explosions and the healing glow.
/// </summary>
public class ParticlePool : GameObjectPool
{
	/// <summary>
	/// With play, the effect's particle systems are started (bullets and explosions); beams draw lines and are not.
	/// </summary>
	public GameObject getFromPool(string folder, string name, bool play = true)
	{
		GameObject g = base.getFromPool(folder, name);
		if (play)
		{
			foreach (ParticleSystem p in g.GetComponentsInChildren<ParticleSystem>())
				p.Play(false);
		}
		return g;
	}
}
