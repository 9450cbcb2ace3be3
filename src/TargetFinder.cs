using UnityEngine;

/// <summary>
/// Picks what a battle item attacks among its enemies (BaseItem.enemyList): the nearest one on the x/z plane that is
/// neither destroyed, nearly destroyed nor untargetable, preferring anything to a pylon.
/// </summary>
public static class TargetFinder
{
	/// <summary>
	/// With inRange, only enemies within the range count: the range given when useRange is set, else the caster's own
	/// attack range. Null when none qualifies.
	/// </summary>
	public static BaseItem findTargetRift(GameObject caster, bool inRange, bool useRange, float range = 0f)
	{
		BaseItem self = caster.GetComponentInChildren<BaseItem>();
		// A craft cleaned up between waves has no item left to aim from.
		if (self == null) return null;
		float limit = useRange ? range : self.vitals.range.value;
		Vector2 from = self.GetPosition();
		BaseItem best = null;
		float bestDistance = 0f;
		foreach (BaseItem enemy in self.enemyList)
		{
			if (enemy == null || enemy == self || enemy.vitals.isDestroyed || enemy.vitals.isNearlyDestroyed || enemy.vitals.untargetable) continue;
			float distance = Vector2.Distance(from, enemy.GetPosition());
			if (inRange && distance > limit) continue;
			bool better = best == null || (best is BasePylon && !(enemy is BasePylon)) || ((best is BasePylon) == (enemy is BasePylon) && distance < bestDistance);
			if (better)
			{
				best = enemy;
				bestDistance = distance;
			}
		}
		return best;
	}
}
