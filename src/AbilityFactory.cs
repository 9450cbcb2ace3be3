/*
 * Creates ability deliveries. The User overloads pick that user's best craft with bestOf and
 * forward to the BaseItem overloads. Those ask an AbilityTargetFinder for targets and build one
 * AbilityImpact and one AbilityDelivery per target, and building the delivery starts it. It also
 * shows ability text in the battle UI.
 */
using System.Collections.Generic;
using UnityEngine;

public class AbilityFactory
{
	public AbilityFactory(AbilityCore core)
	{
		_core = core;
	}

	/// <summary>
	/// Returns null when the user has no living craft that is not a pylon.
	/// </summary>
	public List<AbilityDelivery> instantiateAbility(User who, int typeId, int level, BaseItem otherItem = null)
	{
		BaseItem item = bestOf(who);
		if (item != null)
		{
			return instantiateAbility(item, typeId, level, otherItem);
		}
		return null;
	}

	public List<AbilityDelivery> instantiateBounceAbility(User who, int typeId, int level, int bouncesRemaining, List<BaseItem> targetsToSkip, BaseItem otherItem = null)
	{
		BaseItem item = bestOf(who);
		if (item != null)
		{
			return instantiateBounceAbility(item, typeId, level, bouncesRemaining, targetsToSkip, otherItem);
		}
		return null;
	}

	// Get whichever craft has the highest plating.
	public BaseItem bestOf(User who)
	{
		Player p = (_core.context.getModule <PlayerManager>()).GetPlayer(who);
		BaseItem bestItem = null;
		float bestLevel = 0;

		BaseItem[] items = p.GetComponentsInChildren <BaseItem>();
		foreach (BaseItem b in items)
		{
			if (b is BasePylon)
			{
				continue;
			}
			if (!b.vitals.isDestroyed)
			{
				if (bestItem == null || b.vitals.plating.value > bestLevel)
				{
					bestItem = b;
					bestLevel = b.vitals.plating.value;
				}
			}
		}
		return bestItem;
	}

	public void displayAbilityText(int typeId, int level)
	{
		Dictionary<string, object> type = TypeSelect.select("abilities", typeId);
		if (System.Convert.ToString(type["nature"]) == "active")
		{
			if (Game.CONTROLLER.context.getModule <UIScreenBattleNew>() != null)
			{
				Game.CONTROLLER.context.getModule <UIScreenBattleNew>().battleDisplayText.add(type["name"] + ": " + Functions.abilityDescription(typeId, level));
			}
		}
	}

	/// <summary>
	/// Unlike the overload above, this shows text only when the creator is friendly.
	/// </summary>
	public void displayAbilityText(BaseItem creator, int typeId, int level)
	{
		Dictionary<string, object> type = TypeSelect.select("abilities", typeId);
		if (System.Convert.ToString(type["nature"]) == "active")
		{
			if (Game.CONTROLLER.context.getModule <UIScreenBattleNew>() != null)
			{
				if (creator.friendly)
				{
					Game.CONTROLLER.context.getModule <UIScreenBattleNew>().battleDisplayText.add(type["name"] + ": " + Functions.abilityDescription(typeId, level));
				}
			}	
		}
	}

	/// <summary>
	/// Returns an empty list when no targets are found. Each delivery begins its projectile or
	/// attach as soon as it is constructed.
	/// </summary>
	public List<AbilityDelivery> instantiateAbility(BaseItem creator, int typeId, int level, BaseItem otherItem = null)
	{
		List<AbilityDelivery> list = new List<AbilityDelivery>();
			
		TypeRow <string, object> type = TypeSelect.select("abilities", typeId);
		AbilityTargetFinder atf = new AbilityTargetFinder(creator, type, level, otherItem);

		List <BaseItem> targets = atf.getTargets();
		foreach(BaseItem item in targets)
		{
			AbilityDelivery outcome = instantiateDelivery(creator.gameObject, type, level, item.gameObject, otherItem);
			list.Add(outcome);
		}
		return list;
	}

	public List<AbilityDelivery> instantiateBounceAbility(BaseItem creator, int typeId, int level, int bouncesRemaining, List<BaseItem> targetsToSkip, BaseItem otherItem = null)
	{
		List<AbilityDelivery> list = new List<AbilityDelivery>();
			
		TypeRow <string, object> type = TypeSelect.select("abilities", typeId);
		// targetsToSkip lets getBounceTargets leave out items the bounce has already hit.
		AbilityTargetFinder atf = new AbilityTargetFinder(creator, type, level, otherItem, targetsToSkip);

		List <BaseItem> targets = atf.getBounceTargets();
		foreach(BaseItem item in targets)
		{
			AbilityDelivery outcome = instantiateBounceDelivery(creator.gameObject, type, level, bouncesRemaining, targetsToSkip, item.gameObject, otherItem);
			list.Add(outcome);
		}
		return list;
	}

	public AbilityDelivery applyAbility(BaseItem creator, int typeId, int level, BaseItem target, BaseItem otherItem = null)
	{
		Dictionary <string, object> type = TypeSelect.select("abilities", typeId);
		// creator may be null, but target must not be.
		return instantiateDelivery(creator == null ? null : creator.gameObject, type, level, target.gameObject, otherItem);
	}

	private AbilityDelivery instantiateDelivery(GameObject creator, Dictionary <string, object> type, int level, GameObject target, BaseItem otherItem = null)
	{
		AbilityImpact impact = new AbilityImpact(target, System.Convert.ToInt32(type["id"]), level, creator, otherItem);
		return new AbilityDelivery(impact);
	}

	private AbilityDelivery instantiateBounceDelivery(GameObject creator, Dictionary <string, object> type, int level, int bouncesRemaining, List<BaseItem> targetsToSkip, GameObject target, BaseItem otherItem = null)
	{
		AbilityImpact impact = new AbilityImpact(target, System.Convert.ToInt32(type["id"]), level, bouncesRemaining, targetsToSkip, creator, otherItem);
		return new AbilityDelivery(impact);
	}

	private AbilityCore _core;
}
