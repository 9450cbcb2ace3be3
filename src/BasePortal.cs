/*
 * When the rush spawner reports that every unit for this portal has been sent, closes the portal
 * by clearing the animator's "active" flag and stopping each of its particle systems.
 */
using UnityEngine;

public class BasePortal : BaseItem {

	

	public int portalId;

	public void spawnerComplete()
	{
		if (Game.CONTROLLER.context.getModule<RushSpawner>().allSentForPortal(portalId))
		{
			// Close the portal in the Game
			gameObject.GetComponentInChildren<Animator>().SetBool("active", false);
			var ps = gameObject.GetComponentsInChildren<ParticleSystem>();
			for (int i = 0; i < ps.Length; ++i)
			{
				ps[i].Stop();
			}
		}
	}

}
