/*
 * Carries one AbilityImpact to its target. An active impact sends a projectile from creator to
 * target and attaches to the target's AbilityCollection when the projectile arrives. In a rift
 * context the projectile is also messaged through RiftAgentUpdater. Any other nature attaches at
 * once. The work starts inside the constructor.
 */
using UnityEngine;
using System.Collections;

// This class takes an AbilityImpact and wraps it with a BaseItemProjectile when necessary (if it's an active ability).
public class AbilityDelivery
{
	public AbilityDelivery(AbilityImpact impact)
	{
		_impact = impact;

		sendProjectile();
	}

	private void sendProjectile()
	{
		if (System.Convert.ToString(_impact.type["nature"]) == "active")
		{
			// The payload carries zero damage. Its arrival callback is what triggers the attach.
			ProjectilePayload payload = new ProjectilePayload (_impact.creator, _impact.target, new DamageAmount(0), projectileArrived, false);
			Game.CONTROLLER.context.getModule <ItemFactory>().createProjectile(_impact.type["proj"], _impact.creator, _impact.target, payload);

			messageTerminals();
		}
		else
		{
			end();
		}
	}

	private void messageTerminals()
	{
		if (Game.CONTROLLER.context is ContextRift)
		{
			ExitGames.Client.Photon.Hashtable hash = new ExitGames.Client.Photon.Hashtable();
			hash["proj"] = System.Convert.ToInt32(_impact.type["proj"]);
			hash["t"] = _impact.target.GetComponent<RiftAgent>().id;
			Game.CONTROLLER.context.getModule <RiftAgentUpdater>().message(_impact.creator.GetComponent <RiftAgent>(), hash);
		}
	}

	private void projectileArrived(ProjectilePayload payload)
	{
		end();
	}

	private void end()
	{
		// The target must carry a BaseItem component.
		_impact.target.GetComponent <BaseItem>().abilityCollection.attach(_impact);	
	}

	private AbilityImpact _impact;
}
