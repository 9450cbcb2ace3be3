using UnityEngine;
using UnityEngine.AI;

/// <summary>
/// Takes a destroyed item out of the fight: an explosion where it was, its AI and movement stopped, its model back to
/// the ShipPool and its bar to the VitalBarPool. The item itself stays (hidden) in its fleet, so that it can still be
/// found for resurrection.
/// </summary>
public class TheDestroyer
{
	public enum DESTRUCTION_TYPE
	{
		STANDARD
	}

	public TheDestroyer(BaseItem item, BaseItem byWho, DESTRUCTION_TYPE type)
	{
		Game.CONTROLLER.context.getModule<ExplosionManager>().playExplosion("projectiles/", item is BaseCapitalShip ? "explosionLarge" : "explosionMedium", item.transform.position, true);
		AIBase ai = item.GetComponent<AIBase>();
		if (ai != null) ai.enabled = false;
		NavMeshAgent agent = item.GetComponent<NavMeshAgent>();
		if (agent != null) agent.Stop();
		item.vitals.bar.dispose();
		foreach (Transform child in item.transform)
		{
			if (child.CompareTag("mesh")) Game.CONTROLLER.context.getModule<ShipPool>().returnToPool(child.gameObject);
		}
	}
}
