/*
 * Runs one ability effect against one target game object. The ability row is fetched by id from
 * the abilities table, and apply() reads its impact string to pick up to three routines: a setup
 * routine run once before the first tick, a per-tick routine, and a cleanup routine run once after
 * the last tick. calculateImpact turns the row's level functions into a total amount and splits it
 * over 0.1-second ticks. applyImpact then runs each tick and reschedules itself through
 * Helpers.Socket until the count reaches zero, and the run ends with cleanup and the callback.
 * Stat effects add a StatBonus in setup and remove that same object in cleanup, while chain,
 * bounce, kamikaze and clone effects hand work on to AbilityCore or the item factories.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class AbilityImpact
{
	/// <summary>
	/// The object the effect is aimed at; stat routines reach its BaseItem through the vitals
	/// property, and AI routines look up its AIBase directly.
	/// </summary>
	private GameObject _target;
	/// <summary>
	/// Kept so bounceOn can spawn the next hop with the same ability id.
	/// </summary>
	private int _typeId;
	/// <summary>
	/// Row from the abilities table, read by key for impact, nature, duration_func, impact1_func,
	/// target_cap, secondary_effect, name and impact_var.
	/// </summary>
	private TypeRow<string, object> _type;
	/// <summary>
	/// Fed to the level functions and handed on unchanged to chained, bounced and secondary
	/// abilities; kamikazeDamageOn uses it directly as the damage amount.
	/// </summary>
	private int _level;
	private GameObject _creator;
	/// <summary>
	/// Single listener that finish() invokes with this instance once the run ends.
	/// </summary>
	private Action<AbilityImpact> _callback;
	/// <summary>
	/// When set, damage() uses this item's game object as the damage source in place of _creator,
	/// and bounce and kamikaze pass it on to the abilities they spawn.
	/// </summary>
	private BaseItem _otherItem;
	/// <summary>
	/// Hops still allowed; bounceOn decrements it before deciding whether to spawn another.
	/// </summary>
	private int _bouncesRemaining;
	/// <summary>
	/// Hosts already hit in this bounce sequence, handed on to each new hop.
	/// </summary>
	private List<BaseItem> _targetsToSkip;
	/// <summary>
	/// Ticks still to run; calculateImpact sets it to at least 1 and applyImpact counts it down.
	/// </summary>
	private int _steps;
	/// <summary>
	/// Share of _totalImpact given to each tick, so heal and damage add up to the total over the
	/// whole duration.
	/// </summary>
	private float _impactPerStep;
	/// <summary>
	/// Full value of impact1_func at this level; stat bonuses, resurrect, clones and kamikaze use
	/// this whole amount rather than the per-tick share.
	/// </summary>
	private float _totalImpact;
	private float _impactApplied;
	/// <summary>
	/// Created by a setup routine and removed by the matching cleanup routine; removal passes this
	/// same object, so it must not be replaced between the two.
	/// </summary>
	private VitalStat.StatBonus _statBonus;

	private string TMP_name;

	/// <summary>
	/// Filled by apply(): setup runs once before the first tick, apply runs on every tick, cleanup
	/// runs once after the last; a null delegate is skipped.
	/// </summary>
	private Action _setupMethod,
				   _applyMethod,
				   _cleanUpMethod;

	/// <summary>
	/// Set by dispose() and checked at the start of each tick.
	/// </summary>
	private bool _disposed;

	/// <summary>
	/// Looks up the ability row at once and, for bounce types, starts a fresh bounce sequence with
	/// an empty skip list.
	/// </summary>
	public AbilityImpact(GameObject target, int typeId, int level, GameObject creator, BaseItem otherItem = null)
	{
		TMP_name = target.name;
		_target = target;
		_typeId = typeId;
		// The lookup must come first because the bounce check just below reads the row.
		_type = TypeSelect.select("abilities", _typeId);
		_level = level;
		_creator = creator;
		_otherItem = otherItem;
		
		if (_type["impact"].ToString() == "bounce")
		{
			// The starting hop count is the floor of target_cap at this level, so 3.9 gives 3;
			// non-bounce types leave the count at 0 and the skip list null.
			_bouncesRemaining = Convert.ToInt32(Math.Floor((Single)Functions.run(_type["target_cap"], _level)));
			_targetsToSkip = new List<BaseItem>();
		}
	}

	/// <summary>
	/// Used for later hops: the caller supplies the hops left and the skip list built so far
	/// instead of recomputing them from target_cap.
	/// </summary>
	public AbilityImpact(GameObject target, int typeId, int level, int bouncesRemaining, List<BaseItem> targetsToSkip, GameObject creator, BaseItem otherItem = null)
	{
		_target = target;
		_typeId = typeId;
		_type = TypeSelect.select("abilities", _typeId);
		_level = level;
		_creator = creator;
		_otherItem = otherItem;
		//If the type is bounce then we are using the seconary constructor
		_bouncesRemaining = bouncesRemaining;
		// The list is stored by reference, so bounceOn's additions change the caller's list object
		// as well.
		_targetsToSkip = targetsToSkip;
	}

	/// <summary>
	/// Looked up again on every access, so it returns null once the target is destroyed (Unity's
	/// null check treats a destroyed object as null) or when it has no BaseItem.
	/// </summary>
	private VitalStats vitals
	{
		get
		{
			if (_target != null)
			{
				BaseItem bi = _target.GetComponent<BaseItem>();
				if (bi != null)
				{
					return bi.vitals;
				}
			}
			return null;
		}
	}

	/// <summary>
	/// Exposes the ability row to outside code as a dictionary.
	/// </summary>
	public Dictionary<string, object> type
	{
		get { return _type; }
	}

	public GameObject target
	{
		get { return _target; }
	}

	public GameObject creator
	{
		get { return _creator; }
	}

	/// <summary>
	/// Write-only; with a single tick the whole run, callback included, finishes inside apply(), so
	/// the callback has to be set before apply() is called if it is to fire.
	/// </summary>
	public Action<AbilityImpact> callback
	{
		set { _callback = value; }
	}

	/// <summary>
	/// Maps the row's impact string to routines, then starts the run. Per-tick effects (heal,
	/// heal_p, damage, resurrect) set only the apply delegate; lasting stat and AI changes set a
	/// setup plus a cleanup that undoes it; one-shot effects such as chain, bounce, kamikaze,
	/// weapon_clone and the row clones set only setup, so nothing is reversed at the end.
	/// </summary>
	public void apply()
	{
		String impactType = Convert.ToString(_type["impact"]);

		if (impactType == "heal")
		{
			_applyMethod = heal;
		}
		else if (impactType == "heal_p")
		{
			_applyMethod = healPercent;
		}
		else if (impactType == "damage")
		{
			_applyMethod = damage;
		}
		else if (impactType == "damage_adjust")
		{
			_setupMethod = damageAdjustAdd;
			_cleanUpMethod = damageAdjustRemove;
		}
		else if (impactType == "damage_adjust_p")
		{
			_setupMethod = damageAdjustPercentAdd;
			_cleanUpMethod = damageAdjustPercentRemove;
		}
		else if (impactType == "damage_reflect")
		{
			_setupMethod = damageReflectAdd;
			_cleanUpMethod = damageReflectRemove;
		}
		else if (impactType == "plating_adjust")
		{
			_setupMethod = platingAdjustAdd;
			_cleanUpMethod = platingAdjustRemove;
		}
		else if (impactType == "plating_adjust_p")
		{
			_setupMethod = platingAdjustPercentAdd;
			_cleanUpMethod = platingAdjustPercentRemove;
		}
		else if (impactType == "attack_freq_adjust")
		{
			_setupMethod = attackFreqAdjustAdd;
			_cleanUpMethod = attackFreqAdjustRemove;
		}
		else if (impactType == "attack_freq_adjust_p")
		{
			_setupMethod = attackFreqAdjustPercentOn;
			_cleanUpMethod = attackFreqAdjustPercentOff;
		}
		else if (impactType == "range_adjust")
		{
			_setupMethod = rangeAdjustAdd;
			_cleanUpMethod = rangeAdjustRemove;
		}
		else if (impactType == "speed_adjust")
		{
			_setupMethod = speedAdjustAdd;
			_cleanUpMethod = speedAdjustRemove;
		}
		else if (impactType == "speed_adjust_p")
		{
			_setupMethod = SpeedAdjustPercentAdd;
			_cleanUpMethod = SpeedAdjustPercentRemove;
		}
		else if (impactType == "life_steal")
		{
			_setupMethod = lifeStealAdd;
			_cleanUpMethod = lifeStealRemove;
		}
		else if (impactType == "dodge")
		{
			_setupMethod = dodgeAdd;
			_cleanUpMethod = dodgeRemove;
		}
		else if (impactType == "critical_hit")
		{
			_setupMethod = criticalHitAdd;
			_cleanUpMethod = criticalHitRemove;
		}
		else if (impactType == "critical_hit_damage")
		{
			_setupMethod = criticalHitDamageAdd;
			_cleanUpMethod = criticalHitDamageRemove;
		}
		else if (impactType == "critical_dmg_reduce")
		{
			_setupMethod = crititcalReduceAdd;
			_cleanUpMethod = crititcalReduceRemove;
		}
		else if (impactType == "damage_reduce_p_inter")
		{
			_setupMethod = damageReducePercentInterAdd;
			_cleanUpMethod = damageReducePercentInterRemove;
		}
		else if (impactType == "damage_reduce_p_escort")
		{
			_setupMethod = damageReducePercentEscortAdd;
			_cleanUpMethod = damageReducePercentEscortRemove;
		}
		else if (impactType == "damage_reduce_p_host")
		{
			_setupMethod = damageReducePercentHostAdd;
			_cleanUpMethod = damageReducePercentHostRemove;
		}
		else if (impactType == "damage_reduce_p_cap_ship")
		{
			_setupMethod = damageReducePercentCapitalShipAdd;
			_cleanUpMethod = damageReducePercentCapitalShipRemove;
		}
		else if (impactType == "damage_reduce_p")
		{
			_setupMethod = damageReducePercentAdd;
			_cleanUpMethod = damageReducePercentRemove;
		}
		else if (impactType == "weapon_damage_adjust_p")
		{
			_setupMethod = damageAdjustWeaponAdd;
			_cleanUpMethod = damageAdjustWeaponRemove;
		}
		else if (impactType == "weapon_range_adjust_p")
		{
			_setupMethod = rangeAdjustWeaponAdd;
			_cleanUpMethod = rangeAdjustWeaponRemove;
		}
		else if (impactType == "weapon_freq_adjust_p")
		{
			_setupMethod = freqAdjustWeaponAdd;
			_cleanUpMethod = freqAdjustWeaponRemove;
		}
		else if (impactType == "weapon_damage_adjust_p_filter")
		{
			_setupMethod = damageAdjustWeaponFilterAdd;
			_cleanUpMethod = damageAdjustWeaponFilterRemove;
		}
		else if (impactType == "weapon_stun_chance")
		{
			_setupMethod = weaponStunChanceAdd;
			_cleanUpMethod = weaponStunChanceRemove;
		}
		else if (impactType == "weapon_crit_adjust")
		{
			_setupMethod = critAdjustWeaponAdd;
			_cleanUpMethod = critAdjustWeaponRemove;
		}
		else if (impactType == "damage_adjust_p_inter")
		{
			_setupMethod = damageDealtAdjustPercentInterAdd;
			_cleanUpMethod = damageDealtAdjustPercentInterRemove;
		}
		else if (impactType == "damage_adjust_p_host")
		{
			_setupMethod = damageDealtAdjustPercentHostAdd;
			_cleanUpMethod = damageDealtAdjustPercentHostRemove;
		}
		else if (impactType == "damage_adjust_p_escort")
		{
			_setupMethod = damageDealtAdjustPercentEscortAdd;
			_cleanUpMethod = damageDealtAdjustPercentEscortRemove;
		}
		else if (impactType == "damage_adjust_p_cap_ship")
		{
			_setupMethod = damageDealtAdjustPercentCapShipAdd;
			_cleanUpMethod = damageDealtAdjustPercentCapShipRemove;
		}
		else if (impactType == "weapon_clone")
		{
			_setupMethod = cloneWeapon;
		}
		else if (impactType == "resurrect")
		{
			_applyMethod = resurrect;
		}
		else if (impactType == "kamikaze")
		{
			_setupMethod = kamikazeOn;
		}
		else if (impactType == "kamikaze_damage")
		{
			_setupMethod = kamikazeDamageOn;
		}
		else if (impactType == "invulnerable")
		{
			_setupMethod = invulnerableOn;
			_cleanUpMethod = invulnerableOff;
		}
		else if (impactType == "mind_control")
		{
			_setupMethod = mindControlOn;
			_cleanUpMethod = mindControlOff;
		}
		else if (impactType == "stun")
		{
			_setupMethod = stunOn;
			_cleanUpMethod = stunOff;
		}
		else if (impactType == "wander")
		{
			_setupMethod = wanderOn;
			_cleanUpMethod = wanderOff;
		}
		else if (impactType == "chain")
		{
			_setupMethod = chainOn;
		}
		else if (impactType == "bounce")
		{
			_setupMethod = bounceOn;
		}
		else if (impactType == "clone_best_inter_row")
		{
			_setupMethod = cloneBestInterRow;
		}
		else if (impactType == "clone_best_escort_row")
		{
			_setupMethod = cloneBestEscortRow;
		}
		else if (impactType == "clone_best_ship_row")
		{
			_setupMethod = cloneBestHostRow;
		}
		else
		{
			// An unknown string only logs a warning; the run still goes ahead with no routines,
			// ticking down and calling the callback.
			Debug.LogWarning("Impact type = {" + impactType + "} is not supported by AbilityImpact.");
		}

		calculateImpact();
	}

	/// <summary>
	/// Reads duration and total at the current level, sizes the tick count, runs setup, then runs
	/// the first tick synchronously.
	/// </summary>
	private void calculateImpact()
	{
		// Duration is taken in seconds, which is why it is divided by the 0.1-second tick below.
		Single duration = Functions.run(_type["duration_func"], _level);
		_totalImpact = Functions.run(_type["impact1_func"], _level);

		// Passive abilities collapse to a single tick, and cleanUp later skips their undo step, so
		// their setup change stays in place.
		if (Convert.ToString(_type["nature"]) == "passive")
		{
			duration = 0;
		}

		// Caps the run at 60 seconds, which is at most 600 ticks.
		duration = Math.Min(duration, 60);

		// A zero duration, which includes every passive, gives one tick carrying the whole total.
		// A negative duration takes the other branch, where Math.Max still yields one tick and
		// _impactPerStep again equals the total.
		if (duration == 0)
		{
			_steps = 1;
			_impactPerStep = _totalImpact;
		}
		else
		{
			// Example: a 2.5 second duration with a total of 50 gives 25 ticks of 2 each. A
			// duration under 0.1 still gets one tick.
			_steps = Math.Max(1, (int)(duration / 0.1f));
			_impactPerStep = _totalImpact / _steps;
		}

		// Setup has to follow the assignments above because the stat routines build their bonus
		// from _totalImpact.
		if (_setupMethod != null)
		{
			_setupMethod();
		}

		// The first tick happens now, without delay; the rest are spaced by wait().
		applyImpact();
	}

	/// <summary>
	/// One tick: run the per-tick routine, count down, then either finish or schedule the next
	/// tick. With 25 ticks that is one immediate call and 24 rescheduled ones.
	/// </summary>
	private void applyImpact()
	{
		// After dispose() a pending tick stops here, and the run ends with neither cleanup nor
		// callback.
		if (_disposed)
		{
			return;
		}
		
		if (_applyMethod != null)
		{
			_applyMethod();
		}

		// Counting down after the routine means a one-tick run still applies its routine once
		// before cleanUp.
		_steps--;

		if (_steps == 0)
		{
			cleanUp();
		}
		else
		{
			wait();
		}
	}

	/// <summary>
	/// Reschedules applyImpact with a delay of 0.1, the same interval calculateImpact divides the
	/// duration by.
	/// </summary>
	private void wait()
	{
		Helpers.Socket.DelayedCallback(applyImpact, 0.1f);
	}

	/// <summary>
	/// Ends a run that reached zero ticks: undo lasting changes where the target still has vitals,
	/// then notify.
	/// </summary>
	private void cleanUp()
	{
		// A target gone before the end has no stats left to clean up; the callback still runs.
		if (_cleanUpMethod != null && vitals != null)
		{
			// Passive impacts keep their setup change; only timed ones are undone.
			if (Convert.ToString(_type["nature"]) != "passive")
			{
				_cleanUpMethod();
			}
		}

		finish();
	}

	/// <summary>
	/// Invokes the callback if one was set; with none, the run simply ends.
	/// </summary>
	private void finish()
	{
		if (_callback != null)
		{
			_callback(this);
		}
	}

	/// <summary>
	/// Only sets the flag, which the next scheduled tick reads before it stops. Bonuses added in
	/// setup are not removed by this call, and a run that has already finished is unaffected.
	/// </summary>
	public void dispose()
	{
		_disposed = true;
   }

	/*===========================================================================
	// Abitlity Impacts
	===========================================================================*/
	private void resurrect()
	{
		// Picks the factory for the current context type; in any other context nothing happens. As
		// a per-tick routine it is called on every tick, each time with _totalImpact.
		if (Game.CONTROLLER.context is ContextRift)
		{
			Game.CONTROLLER.context.getModule<RiftItemFactory>().resurrectRift(_target, _totalImpact);
		}
		else if (Game.CONTROLLER.context is ContextArea)
		{
			Game.CONTROLLER.context.getModule<ItemFactory>().resurrect(_target, _totalImpact);
		}
	}

	/// <summary>
	/// Clones the best interceptor in the target's fleet target_cap times, returning early when the
	/// target already has at least as many interceptors as the value read from the level_functions
	/// row selected below.
	/// </summary>
	private void cloneBestInterRow()
	{
		if (_target.GetComponent<BaseCraft>().interceptors >= Convert.ToInt32(TypeSelect.select("level_functions", 114).getInt("level_func")))
			return;
		// The interceptor list comes from the target's owning User and the target's parent fleet
		// id.
		List<ParadigmRow> interceptors = (_target.GetComponent<BaseCraft>().row.rowSet.paradigmObject as User).getInterceptorsInFleet(_target.GetComponentInParent<BaseFleet>().fleetId);
		ParadigmRow highestInterceptorRow = null;
		// A row replaces the current pick when either its upgrade or its rarity is higher, so list
		// order matters: against a pick with upgrade 3 and rarity 1, a row with upgrade 1 and
		// rarity 2 still wins. An empty list leaves null, and that null is what the loop passes to
		// the factory.
		foreach (ParadigmRow x in interceptors)
		{
			if (highestInterceptorRow == null
				|| (x.getInt("upgrade") > highestInterceptorRow.getInt("upgrade") || x.getInt("rarity") > highestInterceptorRow.getInt("rarity")))
			{
				highestInterceptorRow = x;
			}
		}
		// Convert.ToInt32 rounds a float to the nearest integer with halves to even, so 2.5 gives
		// 2 clones and 3.5 gives 4, whereas the bounce count uses Math.Floor.
		Int32 interceptorCap = Convert.ToInt32(Functions.run(type["target_cap"], _level));
		// Each clone is built from the chosen row and the creator's BaseCraft, with _totalImpact
		// passed to the factory.
		for (int i = 0; i < interceptorCap; i++)
		{
			if (Game.CONTROLLER.context is ContextRift)
			{
				Game.CONTROLLER.context.getModule<RiftItemFactory>().cloneCraftRift(highestInterceptorRow, _creator.GetComponent<BaseCraft>(), _totalImpact);
			}
			else if (Game.CONTROLLER.context is ContextArea)
			{
				Game.CONTROLLER.context.getModule<ItemFactory>().cloneCraft(highestInterceptorRow, _creator.GetComponent<BaseCraft>(), _totalImpact);
			}
		}
	}

	/// <summary>
	/// Same selection as the interceptor version, but ranked by level and rarity. The escort list
	/// and fleet id come from the creator, while the cap check reads the target's escort count.
	/// </summary>
	private void cloneBestEscortRow()
	{
		if (_target.GetComponent<BaseCraft>().escorts >= Convert.ToInt32(TypeSelect.select("level_functions", 113).getInt("level_func")))
			return;
		List<ParadigmRow> escorts = (_creator.GetComponent<BaseCraft>().row.rowSet.paradigmObject as User).getEscortsInFleet(_creator.GetComponentInParent<BaseFleet>().fleetId);
		ParadigmRow highestEscortLevelRow = null;
		foreach (ParadigmRow x in escorts)
		{
			if (highestEscortLevelRow == null
				|| (x.getInt("level") > highestEscortLevelRow.getInt("level") || x.getInt("rarity") > highestEscortLevelRow.getInt("rarity")))
			{
				highestEscortLevelRow = x;
			}
		}

		// Rounded the same way as the interceptor cap, so a fractional target_cap can round up.
		Int32 escortCap = Convert.ToInt32(Functions.run(type["target_cap"], _level));
		for (int i = 0; i < escortCap; i++)
		{
			if (Game.CONTROLLER.context is ContextRift)
			{
				Game.CONTROLLER.context.getModule<RiftItemFactory>().cloneCraftRift(highestEscortLevelRow, _creator.GetComponent<BaseCraft>(), _totalImpact);
			}
			else if (Game.CONTROLLER.context is ContextArea)
			{
				Game.CONTROLLER.context.getModule<ItemFactory>().cloneCraft(highestEscortLevelRow, _creator.GetComponent<BaseCraft>(), _totalImpact);
			}
		}
	}

	/// <summary>
	/// Ranks the creator's fleet ships by level and rarity with the same either-field replacement
	/// rule and clones the pick target_cap times. Unlike the other two clone routines, it runs no
	/// count check first.
	/// </summary>
	private void cloneBestHostRow()
	{
		List<ParadigmRow> shipRows = (_creator.GetComponent<BaseCraft>().row.rowSet.paradigmObject as User).getShipsInFleet(_creator.GetComponentInParent<BaseFleet>().fleetId);
		ParadigmRow highestLevelShipRow = null;
		foreach (ParadigmRow x in shipRows)
		{
			if (highestLevelShipRow == null 
				|| (x.getInt("level") > highestLevelShipRow.getInt("level") || x.getInt("rarity") > highestLevelShipRow.getInt("rarity")))
			{
				highestLevelShipRow = x;
			}
		}

		Int32 hostCap = Convert.ToInt32(Functions.run(type["target_cap"], _level));
		for (int i = 0; i < hostCap; i++)
		{
			if (Game.CONTROLLER.context is ContextRift)
			{
				Game.CONTROLLER.context.getModule<RiftItemFactory>().cloneCraftRift(highestLevelShipRow, _creator.GetComponent<BaseCraft>(), _totalImpact);
			}
			else if (Game.CONTROLLER.context is ContextArea)
			{
				Game.CONTROLLER.context.getModule<ItemFactory>().cloneCraft(highestLevelShipRow, _creator.GetComponent<BaseCraft>(), _totalImpact);
			}
		}
	}

	/// <summary>
	/// Deals _impactPerStep to the host of the target's vitals on each tick, so a total of 50 over
	/// 2.5 seconds deals 2 on each of 25 ticks. It is skipped when the target or creator is gone or
	/// the creator has no BaseItem.
	/// </summary>
	private void damage()
	{
		if (vitals != null && _creator != null && _creator.GetComponent<BaseItem>() != null)
		{
			new DamageDealer(new DamageAmount(_impactPerStep), vitals.host.gameObject, _otherItem != null ? _otherItem.gameObject : _creator);
		}
	}

	/// <summary>
	/// Per-tick plating restore, skipped once the target has no vitals.
	/// </summary>
	private void heal()
	{
		if (vitals != null) vitals.restorePlating(_impactPerStep);
	}

	/// <summary>
	/// Restores a percentage of the plating value each tick: with a plating value of 400 and 2 per
	/// tick, 400 × 0.02 = 8 is restored on every tick.
	/// </summary>
	private void healPercent()
	{
		Single percentHeal = vitals.plating.value * (_impactPerStep / 100f);
		vitals.restorePlating(percentHeal);
	}

	/// <summary>
	/// Adds one flat damage bonus, valued at the full total, to the unit and to every weapon that
	/// has vitals. The same bonus object goes into each list, so damageAdjustRemove can take that
	/// object out of each.
	/// </summary>
	private void damageAdjustAdd()
	{
		_statBonus = new VitalStat.StatBonus(Convert.ToString(_type["name"]), _totalImpact, VitalStat.StatBonusType.FlatValue);		
		vitals.damagePerAttack.addAdditiveBonus(_statBonus);
		if (vitals.subVitals != null)
		{
			for (int i = 0; i < vitals.subVitals.weapons.Count; i++)
			{
				if (vitals.subVitals.weapons[i] != null && vitals.subVitals.weapons[i].vitals != null)
				{
					vitals.subVitals.weapons[i].vitals.damagePerAttack.addAdditiveBonus(_statBonus);
				}
			}
		}
	}
	/// <summary>
	/// Mirrors the add with the same null checks, so each list loses the object it gained.
	/// </summary>
	private void damageAdjustRemove()
	{
		vitals.damagePerAttack.removeAdditiveBonus(_statBonus);
		if (vitals.subVitals != null)
		{
			for (int i = 0; i < vitals.subVitals.weapons.Count; i++)
			{
				if (vitals.subVitals.weapons[i] != null && vitals.subVitals.weapons[i].vitals != null)
				{
					vitals.subVitals.weapons[i].vitals.damagePerAttack.removeAdditiveBonus(_statBonus);
				}
			}
		}
	}

	/// <summary>
	/// Same as damageAdjustAdd, but the bonus is a percentage, still placed in the additive list.
	/// </summary>
	private void damageAdjustPercentAdd()
	{
		_statBonus = new VitalStat.StatBonus(Convert.ToString(_type["name"]), _totalImpact, VitalStat.StatBonusType.PercentageValue);
		vitals.damagePerAttack.addAdditiveBonus(_statBonus);
		if (vitals.subVitals != null)
		{
			for (int i = 0; i < vitals.subVitals.weapons.Count; i++)
			{
				if (vitals.subVitals.weapons[i] != null && vitals.subVitals.weapons[i].vitals != null)
				{
					vitals.subVitals.weapons[i].vitals.damagePerAttack.addAdditiveBonus(_statBonus);
				}
			}
		}
	}
	/// <summary>
	/// Removes the percentage bonus from the same unit and weapon lists.
	/// </summary>
	private void damageAdjustPercentRemove()
	{
		vitals.damagePerAttack.removeAdditiveBonus(_statBonus);
		if (vitals.subVitals != null)
		{
			for (int i = 0; i < vitals.subVitals.weapons.Count; i++)
			{
				if (vitals.subVitals.weapons[i] != null && vitals.subVitals.weapons[i].vitals != null)
				{
					vitals.subVitals.weapons[i].vitals.damagePerAttack.removeAdditiveBonus(_statBonus);
				}
			}
		}
	}

	/// <summary>
	/// Flat reflect bonus on the unit only; weapons are not touched.
	/// </summary>
	private void damageReflectAdd()
	{
		_statBonus = new VitalStat.StatBonus(Convert.ToString(_type["name"]), _totalImpact, VitalStat.StatBonusType.FlatValue);
		vitals.damageReflect.addAdditiveBonus(_statBonus);
	}
	private void damageReflectRemove()
	{
		vitals.damageReflect.removeAdditiveBonus(_statBonus);
	}


	/// <summary>
	/// Flat plating bonus on the unit only.
	/// </summary>
	private void platingAdjustAdd()
	{
		_statBonus = new VitalStat.StatBonus(Convert.ToString(_type["name"]), _totalImpact, VitalStat.StatBonusType.FlatValue);
		vitals.plating.addAdditiveBonus(_statBonus);
	}
	private void platingAdjustRemove()
	{
		vitals.plating.removeAdditiveBonus(_statBonus);
	}

	/// <summary>
	/// Percentage plating bonus, also placed in the additive list.
	/// </summary>
	private void platingAdjustPercentAdd()
	{
		_statBonus = new VitalStat.StatBonus(Convert.ToString(_type["name"]), _totalImpact, VitalStat.StatBonusType.PercentageValue);
		vitals.plating.addAdditiveBonus(_statBonus);
	}
	private void platingAdjustPercentRemove()
	{
		vitals.plating.removeAdditiveBonus(_statBonus);
	}

	/// <summary>
	/// Flat attack-frequency bonus on the unit only, in the additive list, unlike the percentage
	/// variant below, which multiplies.
	/// </summary>
	private void attackFreqAdjustAdd()
	{
		_statBonus = new VitalStat.StatBonus(Convert.ToString(_type["name"]), _totalImpact, VitalStat.StatBonusType.FlatValue);
		vitals.attackFrequency.addAdditiveBonus(_statBonus);
	}
	private void attackFreqAdjustRemove()
	{
		vitals.attackFrequency.removeAdditiveBonus(_statBonus);
	}
	private void attackFreqAdjustPercentOn()
	{
		_statBonus = new VitalStat.StatBonus(Convert.ToString(_type["name"]), _totalImpact, VitalStat.StatBonusType.PercentageValue);
		// The percentage frequency bonus is multiplied onto the unit's attack frequency and onto
		// each weapon's attack frequency, and removal mirrors that.
		vitals.attackFrequency.addMultiplicativeBonus(_statBonus);
		if (vitals.subVitals != null)
		{
			for (int i = 0; i < vitals.subVitals.weapons.Count; i++)
			{
				if (vitals.subVitals.weapons[i] != null && vitals.subVitals.weapons[i].vitals != null)
				{
					vitals.subVitals.weapons[i].vitals.attackFrequency.addMultiplicativeBonus(_statBonus);
				}
			}
		}
	}
	/// <summary>
	/// Removes from the multiplicative lists, matching attackFreqAdjustPercentOn.
	/// </summary>
	private void attackFreqAdjustPercentOff()
	{
		vitals.attackFrequency.removeMultiplicativeBonus(_statBonus);
		if (vitals.subVitals != null)
		{
			for (int i = 0; i < vitals.subVitals.weapons.Count; i++)
			{
				if (vitals.subVitals.weapons[i] != null && vitals.subVitals.weapons[i].vitals != null)
				{
					vitals.subVitals.weapons[i].vitals.attackFrequency.removeMultiplicativeBonus(_statBonus);
				}
			}
		}
 	}


	/// <summary>
	/// Flat range bonus on the unit and on each weapon that has vitals.
	/// </summary>
	private void rangeAdjustAdd()
	{
		_statBonus = new VitalStat.StatBonus(Convert.ToString(_type["name"]), _totalImpact, VitalStat.StatBonusType.FlatValue);
		vitals.range.addAdditiveBonus(_statBonus);
		if (vitals.subVitals != null)
		{
			for (int i = 0; i < vitals.subVitals.weapons.Count; i++)
			{
				if (vitals.subVitals.weapons[i] != null && vitals.subVitals.weapons[i].vitals != null)
				{
					vitals.subVitals.weapons[i].vitals.range.addAdditiveBonus(_statBonus);
				}
			}
		}
	}
	private void rangeAdjustRemove()
	{
		vitals.range.removeAdditiveBonus(_statBonus);
		if (vitals.subVitals != null)
		{
			for (int i = 0; i < vitals.subVitals.weapons.Count; i++)
			{
				if (vitals.subVitals.weapons[i] != null && vitals.subVitals.weapons[i].vitals != null)
				{
					vitals.subVitals.weapons[i].vitals.range.removeAdditiveBonus(_statBonus);
				}
			}
		}
	}

	/// <summary>
	/// Flat speed bonus; updateAgentMovementSpeed runs after the change so the movement agent takes
	/// the new value, and the remove does the same after undoing it.
	/// </summary>
	private void speedAdjustAdd()
	{
		_statBonus = new VitalStat.StatBonus(Convert.ToString(_type["name"]), _totalImpact, VitalStat.StatBonusType.FlatValue);
		vitals.movementSpeed.addAdditiveBonus(_statBonus);
		vitals.updateAgentMovementSpeed();
	}
	private void speedAdjustRemove()
	{
		vitals.movementSpeed.removeAdditiveBonus(_statBonus);
		vitals.updateAgentMovementSpeed();
	}
	/// <summary>
	/// Percentage speed goes into the same additive list as the flat one, followed by the same
	/// agent update.
	/// </summary>
	private void SpeedAdjustPercentAdd()
	{
		_statBonus = new VitalStat.StatBonus(Convert.ToString(_type["name"]), _totalImpact, VitalStat.StatBonusType.PercentageValue);
		vitals.movementSpeed.addAdditiveBonus(_statBonus);
		vitals.updateAgentMovementSpeed();
	}
	private void SpeedAdjustPercentRemove()
	{
		vitals.movementSpeed.removeAdditiveBonus(_statBonus);
		vitals.updateAgentMovementSpeed();
	}

	/// <summary>
	/// Flat life-steal bonus on the unit and on each weapon that has vitals.
	/// </summary>
	private void lifeStealAdd()
	{
		_statBonus = new VitalStat.StatBonus(Convert.ToString(_type["name"]), _totalImpact, VitalStat.StatBonusType.FlatValue);
		vitals.lifeSteal.addAdditiveBonus(_statBonus);
		if (vitals.subVitals != null)
		{
			for (int i = 0; i < vitals.subVitals.weapons.Count; i++)
			{
				if (vitals.subVitals.weapons[i] != null && vitals.subVitals.weapons[i].vitals != null)
				{
					vitals.subVitals.weapons[i].vitals.lifeSteal.addAdditiveBonus(_statBonus);
				}
			}
		}	
	}
	private void lifeStealRemove()
	{
		vitals.lifeSteal.removeAdditiveBonus(_statBonus);
		if (vitals.subVitals != null)
		{
			for (int i = 0; i < vitals.subVitals.weapons.Count; i++)
			{
				if (vitals.subVitals.weapons[i] != null && vitals.subVitals.weapons[i].vitals != null)
				{
					vitals.subVitals.weapons[i].vitals.lifeSteal.removeAdditiveBonus(_statBonus);
				}
			}
		}
	}

	/// <summary>
	/// Flat dodge bonus on the unit only.
	/// </summary>
	private void dodgeAdd()
	{
		_statBonus = new VitalStat.StatBonus(Convert.ToString(_type["name"]), _totalImpact, VitalStat.StatBonusType.FlatValue);
		vitals.dodgeChance.addAdditiveBonus(_statBonus);
	}
	private void dodgeRemove()
	{
		vitals.dodgeChance.removeAdditiveBonus(_statBonus);
	}

	/// <summary>
	/// Flat critical-hit chance on the unit and on each weapon that has vitals.
	/// </summary>
	private void criticalHitAdd()
	{
		_statBonus = new VitalStat.StatBonus(Convert.ToString(_type["name"]), _totalImpact, VitalStat.StatBonusType.FlatValue);		
		vitals.criticalHitChance.addAdditiveBonus(_statBonus);
		if (vitals.subVitals != null)
		{
			for (int i = 0; i < vitals.subVitals.weapons.Count; i++)
			{
				if (vitals.subVitals.weapons[i] != null && vitals.subVitals.weapons[i].vitals != null)
				{
					vitals.subVitals.weapons[i].vitals.criticalHitChance.addAdditiveBonus(_statBonus);
				}
			}
		}
	}
	private void criticalHitRemove()
	{
		vitals.criticalHitChance.removeAdditiveBonus(_statBonus);
		if (vitals.subVitals != null)
		{
			for (int i = 0; i < vitals.subVitals.weapons.Count; i++)
			{
				if (vitals.subVitals.weapons[i] != null && vitals.subVitals.weapons[i].vitals != null)
				{
					vitals.subVitals.weapons[i].vitals.criticalHitChance.removeAdditiveBonus(_statBonus);
				}
			}
		}
	}

	/// <summary>
	/// Flat critical-damage bonus on the unit and on each weapon that has vitals.
	/// </summary>
	private void criticalHitDamageAdd()
	{
		_statBonus = new VitalStat.StatBonus(Convert.ToString(_type["name"]), _totalImpact, VitalStat.StatBonusType.FlatValue);
		vitals.criticalHitDamageBonus.addAdditiveBonus(_statBonus);
		if (vitals.subVitals != null)
		{
			for (int i = 0; i < vitals.subVitals.weapons.Count; i++)
			{
				if (vitals.subVitals.weapons[i] != null && vitals.subVitals.weapons[i].vitals != null)
				{
					vitals.subVitals.weapons[i].vitals.criticalHitDamageBonus.addAdditiveBonus(_statBonus);
				}
			}
		}
	}
	private void criticalHitDamageRemove()
	{
		vitals.criticalHitDamageBonus.removeAdditiveBonus(_statBonus);
		if (vitals.subVitals != null)
		{
			for (int i = 0; i < vitals.subVitals.weapons.Count; i++)
			{
				if (vitals.subVitals.weapons[i] != null && vitals.subVitals.weapons[i].vitals != null)
				{
					vitals.subVitals.weapons[i].vitals.criticalHitDamageBonus.removeAdditiveBonus(_statBonus);
				}
			}
		}
	}

	/// <summary>
	/// Adds a flat critical-damage bonus only to weapons whose type group equals impact_var, or to
	/// all of them when impact_var is "*"; the unit itself gets nothing.
	/// </summary>
	private void criticalHitDamageGroupAdd()
	{
		_statBonus = new VitalStat.StatBonus(Convert.ToString(_type["name"]), _totalImpact, VitalStat.StatBonusType.FlatValue);
		if (vitals.subVitals != null)
		{
			for (int i = 0; i < vitals.subVitals.weapons.Count; i++)
			{
				//Find the weapons from the correct group
				if (vitals.subVitals.weapons[i].weapon.type().getString("group", false) == _type.getString("impact_var", false) || _type.getString("impact_var", false) == "*")
				{
					if (vitals.subVitals.weapons[i] != null && vitals.subVitals.weapons[i].vitals != null)
					{
						vitals.subVitals.weapons[i].vitals.criticalHitDamageBonus.addAdditiveBonus(_statBonus);
					}
				}
			}
		}
	}

	/// <summary>
	/// The filter is evaluated again at removal, so it relies on each weapon's group and impact_var
	/// being the same as at the add.
	/// </summary>
	private void criticalHitDamageGroupRemove()
	{
		if (vitals.subVitals != null)
		{
			for (int i = 0; i < vitals.subVitals.weapons.Count; i++)
			{
				if (vitals.subVitals.weapons[i].weapon.type().getString("group", false) == _type.getString("impact_var", false) || _type.getString("impact_var", false) == "*")
				{
					if (vitals.subVitals.weapons[i] != null && vitals.subVitals.weapons[i].vitals != null)
					{
						vitals.subVitals.weapons[i].vitals.criticalHitDamageBonus.removeAdditiveBonus(_statBonus);
					}
				}
			}
		}
	}

	/// <summary>
	/// Percentage reduction of critical damage taken, in the unit's multiplicative list.
	/// </summary>
	private void crititcalReduceAdd()
	{
		_statBonus = new VitalStat.StatBonus(Convert.ToString(_type["name"]), _totalImpact, VitalStat.StatBonusType.PercentageValue);
		vitals.criticalHitDamageReduction.addMultiplicativeBonus(_statBonus);
	}
	private void crititcalReduceRemove()
	{
		vitals.criticalHitDamageReduction.removeMultiplicativeBonus(_statBonus);
	}

	/// <summary>
	/// The interceptor, escort, host and capital-ship reductions and the global one below all
	/// follow one pattern: a percentage bonus in the matching multiplicative reduction factor, on
	/// the unit only.
	/// </summary>
	private void damageReducePercentInterAdd()
	{
		_statBonus = new VitalStat.StatBonus(Convert.ToString(_type["name"]), _totalImpact, VitalStat.StatBonusType.PercentageValue);
		vitals.interceptorDamageReductionFactor.addMultiplicativeBonus(_statBonus);
	}
	private void damageReducePercentInterRemove()
	{
		vitals.interceptorDamageReductionFactor.removeMultiplicativeBonus(_statBonus);
	}

	private void damageReducePercentEscortAdd()
	{
		_statBonus = new VitalStat.StatBonus(Convert.ToString(_type["name"]), _totalImpact, VitalStat.StatBonusType.PercentageValue);
		vitals.escortDamageReductionFactor.addMultiplicativeBonus(_statBonus);
	}
	private void damageReducePercentEscortRemove()
	{
		vitals.escortDamageReductionFactor.removeMultiplicativeBonus(_statBonus);
	}

	private void damageReducePercentHostAdd()
	{
		_statBonus = new VitalStat.StatBonus(Convert.ToString(_type["name"]), _totalImpact, VitalStat.StatBonusType.PercentageValue);
		vitals.hostDamageReductionFactor.addMultiplicativeBonus(_statBonus);
	}
	private void damageReducePercentHostRemove()
	{
		vitals.hostDamageReductionFactor.removeMultiplicativeBonus(_statBonus);
	}

	private void damageReducePercentCapitalShipAdd()
	{
		_statBonus = new VitalStat.StatBonus(Convert.ToString(_type["name"]), _totalImpact, VitalStat.StatBonusType.PercentageValue);
		vitals.capitalShipDamageReductionFactor.addMultiplicativeBonus(_statBonus);
	}
	private void damageReducePercentCapitalShipRemove()
	{
		vitals.capitalShipDamageReductionFactor.removeMultiplicativeBonus(_statBonus);
	}

	/// <summary>
	/// Global counterpart of the class-specific reductions above.
	/// </summary>
	private void damageReducePercentAdd()
	{
		_statBonus = new VitalStat.StatBonus(Convert.ToString(_type["name"]), _totalImpact, VitalStat.StatBonusType.PercentageValue);
		vitals.globalDamageReductionFactor.addMultiplicativeBonus(_statBonus);
	}
	private void damageReducePercentRemove()
	{
		vitals.globalDamageReductionFactor.removeMultiplicativeBonus(_statBonus);
	}

	/// <summary>
	/// Percentage damage bonus on the unit and on every weapon in the list, with no group filter.
	/// </summary>
	private void damageAdjustWeaponAdd()
	{
		_statBonus = new VitalStat.StatBonus(Convert.ToString(_type["name"]), _totalImpact, VitalStat.StatBonusType.PercentageValue);
		vitals.damagePerAttack.addAdditiveBonus(_statBonus);
		if (vitals.subVitals != null)
		{
			for (int i = 0; i < vitals.subVitals.weapons.Count; i++)
			{
				vitals.subVitals.weapons[i].vitals.damagePerAttack.addAdditiveBonus(_statBonus);
			}
		}
	}
	private void damageAdjustWeaponRemove()
	{
		vitals.damagePerAttack.removeAdditiveBonus(_statBonus);
		if (vitals.subVitals != null)
		{
			for (int i = 0; i < vitals.subVitals.weapons.Count; i++)
			{
				vitals.subVitals.weapons[i].vitals.damagePerAttack.removeAdditiveBonus(_statBonus);
			}
		}
	}

	/// <summary>
	/// Range bonus on the unit, and on the weapons whose group equals impact_var, or on all weapons
	/// when impact_var is "*". Any other value matches exact groups only.
	/// </summary>
	private void rangeAdjustWeaponAdd()
	{
		_statBonus = new VitalStat.StatBonus(Convert.ToString(_type["name"]), _totalImpact, VitalStat.StatBonusType.PercentageValue);
		vitals.range.addAdditiveBonus(_statBonus);
		if (vitals.subVitals != null)
		{
			var group = _type.getString("impact_var", false);
			for (int i = 0; i < vitals.subVitals.weapons.Count; i++)
			{
				if (vitals.subVitals.weapons[i].weapon.type().getString("group", false) == group ||
					group == "*")
				{
					vitals.subVitals.weapons[i].vitals.range.addAdditiveBonus(_statBonus);
				}
			}
		}
	}
	private void rangeAdjustWeaponRemove()
	{
		vitals.range.removeAdditiveBonus(_statBonus);
		if (vitals.subVitals != null)
		{
			var group = _type.getString("impact_var", false);
			for (int i = 0; i < vitals.subVitals.weapons.Count; i++)
			{
				if (vitals.subVitals.weapons[i].weapon.type().getString("group", false) == group ||
					group == "*")
				{
					vitals.subVitals.weapons[i].vitals.range.removeAdditiveBonus(_statBonus);
				}
			}
		}
	}
	
	/// <summary>
	/// Percentage frequency bonus, multiplicative, on the unit and on the matching weapons.
	/// </summary>
	private void freqAdjustWeaponAdd()
	{
		_statBonus = new VitalStat.StatBonus(Convert.ToString(_type["name"]), _totalImpact, VitalStat.StatBonusType.PercentageValue);
		vitals.attackFrequency.addMultiplicativeBonus(_statBonus);
		if (vitals.subVitals != null)
		{
			var group = _type.getString("impact_var", false);
			for (int i = 0; i < vitals.subVitals.weapons.Count; i++)
			{
				if (vitals.subVitals.weapons[i].weapon.type().getString("group", false) == group ||
					group == "*")
				{
					vitals.subVitals.weapons[i].vitals.attackFrequency.addMultiplicativeBonus(_statBonus);
				}
			}
		}
	}
	private void freqAdjustWeaponRemove()
	{
		vitals.attackFrequency.removeMultiplicativeBonus(_statBonus);
		if (vitals.subVitals != null)
		{
			var group = _type.getString("impact_var", false);
			for (int i = 0; i < vitals.subVitals.weapons.Count; i++)
			{
				if (vitals.subVitals.weapons[i].weapon.type().getString("group", false) == group ||
					group == "*")
				{
					vitals.subVitals.weapons[i].vitals.attackFrequency.removeMultiplicativeBonus(_statBonus);
				}
			}
		}
	}

	/// <summary>
	/// Unlike the other weapon variants, the unit's own damage is left alone; only matching weapons
	/// get the bonus.
	/// </summary>
	private void damageAdjustWeaponFilterAdd()
	{
		_statBonus = new VitalStat.StatBonus(Convert.ToString(_type["name"]), _totalImpact, VitalStat.StatBonusType.PercentageValue);
		if (vitals.subVitals != null)
		{
			var group = _type.getString("impact_var", false);
			for (int i = 0; i < vitals.subVitals.weapons.Count; i++)
			{
				if (vitals.subVitals.weapons[i].weapon.type().getString("group", false) == group ||
					group == "*")
				{
					vitals.subVitals.weapons[i].vitals.damagePerAttack.addAdditiveBonus(_statBonus);
				}
			}
		}
	}
	private void damageAdjustWeaponFilterRemove()
	{
		if (vitals.subVitals != null)
		{
			var group = _type.getString("impact_var", false);
			for (int i = 0; i < vitals.subVitals.weapons.Count; i++)
			{
				if (vitals.subVitals.weapons[i].weapon.type().getString("group", false) == group ||
					group == "*")
				{
					vitals.subVitals.weapons[i].vitals.damagePerAttack.removeAdditiveBonus(_statBonus);
				}
			}
		}
	}

	/// <summary>
	/// Flat stun chance on the unit and on the matching weapons.
	/// </summary>
	private void weaponStunChanceAdd()
	{
		_statBonus = new VitalStat.StatBonus(Convert.ToString(_type["name"]), _totalImpact, VitalStat.StatBonusType.FlatValue);
		vitals.stunChance.addAdditiveBonus(_statBonus);
		if (vitals.subVitals != null)
		{
			var group = _type.getString("impact_var", false);
			for (int i = 0; i < vitals.subVitals.weapons.Count; i++)
			{
				if (vitals.subVitals.weapons[i].weapon.type().getString("group", false) == group ||
					group == "*")
				{
					vitals.subVitals.weapons[i].vitals.stunChance.addAdditiveBonus(_statBonus);
				}
			}
		}
	}
	private void weaponStunChanceRemove()
	{
		vitals.stunChance.removeAdditiveBonus(_statBonus);
		if (vitals.subVitals != null)
		{
			var group = _type.getString("impact_var", false);
			for (int i = 0; i < vitals.subVitals.weapons.Count; i++)
			{
				if (vitals.subVitals.weapons[i].weapon.type().getString("group", false) == group ||
					group == "*")
				{
					vitals.subVitals.weapons[i].vitals.stunChance.removeAdditiveBonus(_statBonus);
				}
			}
		}
	}

	/// <summary>
	/// Flat critical-hit chance on the unit and on the matching weapons.
	/// </summary>
	private void critAdjustWeaponAdd()
	{
		_statBonus = new VitalStat.StatBonus(Convert.ToString(_type["name"]), _totalImpact, VitalStat.StatBonusType.FlatValue);
		vitals.criticalHitChance.addAdditiveBonus(_statBonus);
		if (vitals.subVitals != null)
		{
			var group = _type.getString("impact_var", false);
			for (int i = 0; i < vitals.subVitals.weapons.Count; i++)
			{
				if (vitals.subVitals.weapons[i].weapon.type().getString("group", false) == group ||
					group == "*")
				{
					vitals.subVitals.weapons[i].vitals.criticalHitChance.addAdditiveBonus(_statBonus);
				}
			}
		}
	}
	private void critAdjustWeaponRemove()
	{
		vitals.criticalHitChance.removeAdditiveBonus(_statBonus);
		if (vitals.subVitals != null)
		{
			var group = _type.getString("impact_var", false);
			for (int i = 0; i < vitals.subVitals.weapons.Count; i++)
			{
				if (vitals.subVitals.weapons[i].weapon.type().getString("group", false) == group ||
					group == "*")
				{
					vitals.subVitals.weapons[i].vitals.criticalHitChance.removeAdditiveBonus(_statBonus);
				}
			}
		}
	}

	/// <summary>
	/// Flat bonus on damage dealt to interceptors. Here an empty impact_var matches every weapon,
	/// just as "*" does.
	/// </summary>
	private void damageDealtAdjustPercentInterAdd()
	{
		_statBonus = new VitalStat.StatBonus(Convert.ToString(_type["name"]), _totalImpact, VitalStat.StatBonusType.FlatValue);
		vitals.interceptorDamageFactor.addAdditiveBonus(_statBonus);
		if (vitals.subVitals != null)
		{
			for (int i = 0; i < vitals.subVitals.weapons.Count; i++)
			{
				var group = _type.getString("impact_var", false);
				if (vitals.subVitals.weapons[i].weapon.type().getString("group", false) == group ||
					group == "*" || group == string.Empty)
				{
					vitals.subVitals.weapons[i].vitals.interceptorDamageFactor.addAdditiveBonus(_statBonus);
				}
			}
		}
	}
	private void damageDealtAdjustPercentInterRemove()
	{
		vitals.interceptorDamageFactor.removeAdditiveBonus(_statBonus);
		if (vitals.subVitals != null)
		{
			var group = _type.getString("impact_var", false);
			for (int i = 0; i < vitals.subVitals.weapons.Count; i++)
			{
				if (vitals.subVitals.weapons[i].weapon.type().getString("group", false) == group ||
					group == "*" || group == string.Empty)
				{
					vitals.subVitals.weapons[i].vitals.interceptorDamageFactor.removeAdditiveBonus(_statBonus);
				}
			}
		}
	}

	/// <summary>
	/// Host counterpart of the interceptor damage-dealt bonus, with the same empty-or-star
	/// matching.
	/// </summary>
	private void damageDealtAdjustPercentHostAdd()
	{
		_statBonus = new VitalStat.StatBonus(Convert.ToString(_type["name"]), _totalImpact, VitalStat.StatBonusType.FlatValue);
		vitals.hostDamageFactor.addAdditiveBonus(_statBonus);
		if (vitals.subVitals != null)
		{
			for (int i = 0; i < vitals.subVitals.weapons.Count; i++)
			{
				var group = _type.getString("impact_var", false);
				if (vitals.subVitals.weapons[i].weapon.type().getString("group", false) == group ||
					group == "*"|| group == string.Empty)
				{
					vitals.subVitals.weapons[i].vitals.hostDamageFactor.addAdditiveBonus(_statBonus);
				}
			}
		}
	}
	private void damageDealtAdjustPercentHostRemove()
	{
		vitals.hostDamageFactor.removeAdditiveBonus(_statBonus);
		if (vitals.subVitals != null)
		{
			var group = _type.getString("impact_var", false);
			for (int i = 0; i < vitals.subVitals.weapons.Count; i++)
			{
				if (vitals.subVitals.weapons[i].weapon.type().getString("group", false) == group ||
					group == "*"|| group == string.Empty)
				{
					vitals.subVitals.weapons[i].vitals.hostDamageFactor.removeAdditiveBonus(_statBonus);
				}
			}
		}
	}

	/// <summary>
	/// Escort counterpart, with the same matching rule.
	/// </summary>
	private void damageDealtAdjustPercentEscortAdd()
	{
		_statBonus = new VitalStat.StatBonus(Convert.ToString(_type["name"]), _totalImpact, VitalStat.StatBonusType.FlatValue);
		vitals.escortDamageFactor.addAdditiveBonus(_statBonus);
		if (vitals.subVitals != null)
		{
			for (int i = 0; i < vitals.subVitals.weapons.Count; i++)
			{
				var group = _type.getString("impact_var", false);
				if (vitals.subVitals.weapons[i].weapon.type().getString("group", false) == group ||
					group == "*" || group == string.Empty)
				{
					vitals.subVitals.weapons[i].vitals.escortDamageFactor.addAdditiveBonus(_statBonus);
				}
			}
		}
	}
	private void damageDealtAdjustPercentEscortRemove()
	{
		vitals.escortDamageFactor.removeAdditiveBonus(_statBonus);
		if (vitals.subVitals != null)
		{
			var group = _type.getString("impact_var", false);
			for (int i = 0; i < vitals.subVitals.weapons.Count; i++)
			{
				if (vitals.subVitals.weapons[i].weapon.type().getString("group", false) == group ||
					group == "*" || group == string.Empty)
				{
					vitals.subVitals.weapons[i].vitals.escortDamageFactor.removeAdditiveBonus(_statBonus);
				}
			}
		}
	}


	/// <summary>
	/// Capital-ship counterpart, with the same matching rule.
	/// </summary>
	private void damageDealtAdjustPercentCapShipAdd()
	{
		_statBonus = new VitalStat.StatBonus(Convert.ToString(_type["name"]), _totalImpact, VitalStat.StatBonusType.FlatValue);
		vitals.capitalShipDamageFactor.addAdditiveBonus(_statBonus);
		if (vitals.subVitals != null)
		{
			for (int i = 0; i < vitals.subVitals.weapons.Count; i++)
			{
				var group = _type.getString("impact_var", false);
				if (vitals.subVitals.weapons[i].weapon.type().getString("group", false) == group ||
					group == "*" || group == string.Empty)
				{
					vitals.subVitals.weapons[i].vitals.capitalShipDamageFactor.addAdditiveBonus(_statBonus);
				}
			}
		}
	}
	private void damageDealtAdjustPercentCapShipRemove()
	{
		vitals.capitalShipDamageFactor.removeAdditiveBonus(_statBonus);
		if (vitals.subVitals != null)
		{
			var group = _type.getString("impact_var", false);
			for (int i = 0; i < vitals.subVitals.weapons.Count; i++)
			{
				if (vitals.subVitals.weapons[i].weapon.type().getString("group", false) == group ||
					group == "*" || group == string.Empty)
				{
					vitals.subVitals.weapons[i].vitals.capitalShipDamageFactor.removeAdditiveBonus(_statBonus);
				}
			}
		}
	}


	/// <summary>
	/// Hands the total and impact_var to the weapon container's clone. There is no cleanup routine,
	/// so the result outlasts the effect.
	/// </summary>
	private void cloneWeapon()
	{
		if (vitals.subVitals != null)
		{
			vitals.subVitals.clone(_totalImpact, _type.getString("impact_var", false));
		}
	}

	/// <summary>
	/// Turns invulnerability on for the run; invulnerableOff undoes it at cleanup.
	/// </summary>
	private void invulnerableOn()
	{
		vitals.invulnerableOn();
	}
	private void invulnerableOff()
	{
		if (vitals != null) vitals.invulnerableOff();
	}

	/// <summary>
	/// Puts both the AI and the vitals into mind control, but only when the target has an AIBase;
	/// Unity's bool conversion on ai is false for a missing or destroyed component.
	/// </summary>
	private void mindControlOn()
	{
		AIBase ai = _target.GetComponent<AIBase>();
		if (ai)
		{
			ai.mindControlOn();
			vitals.mindControlOn();
		}
	}
	private void mindControlOff()
	{
		AIBase ai = _target.GetComponent<AIBase>();
		if (ai)
		{
			ai.mindControlOff();
			vitals.mindControlOff();
		}
	}

	/// <summary>
	/// Stun acts only through the AI component; targets without one are not affected.
	/// </summary>
	private void stunOn()
	{
		AIBase ai = _target.GetComponent<AIBase>();
		if (ai)
		{
			ai.stunOn();
		}		
	}
	/// <summary>
	/// Does nothing when the target or its AI is gone.
	/// </summary>
	private void stunOff()
	{
		if (_target == null || _target.GetComponent<AIBase>() == null)
		{
			return;
		}
		AIBase ai = _target.GetComponent<AIBase>();
		if (ai)
		{
			ai.stunOff();
		}
	}

	/// <summary>
	/// Wander, like stun, acts only through the AI component.
	/// </summary>
	private void wanderOn()
	{
		AIBase ai = _target.GetComponent<AIBase>();
		if (ai)
		{
			ai.wanderOn();
		}
	}
	private void wanderOff()
	{
		if (_target == null || _target.GetComponent<AIBase>() == null)
		{
			return;
		}
		AIBase ai = _target.GetComponent<AIBase>();
		if (ai)
		{
			ai.wanderOff();
		}
	}

	/// <summary>
	/// Does nothing without a positive secondary_effect id. Otherwise it spawns that ability on the
	/// host, with a level of _totalImpact percent of the plating value, truncated: 50 and 300 give
	/// (int)(0.5 × 300) = 150.
	/// </summary>
	private void kamikazeOn()
	{
		if (Convert.ToInt32(_type["secondary_effect"]) <= 0)
		{
			return;
		}
		Game.CONTROLLER.context.getModule<AbilityCore>().instantiateAbility(Convert.ToInt32(_type["secondary_effect"]), (int)(_totalImpact / 100f * vitals.plating.value), vitals.host, null, _otherItem);
		// After the spawn, deals twice the remaining plating to the host, with the target as the
		// source.
		new DamageDealer(new DamageAmount(vitals.platingRemaining * 2f), vitals.host.gameObject, _target);
	}

	/// <summary>
	/// The damage amount is _level itself, not _totalImpact, dealt from the creator to the host.
	/// </summary>
	private void kamikazeDamageOn()
	{
		if (vitals != null && _creator != null && _creator.GetComponent<BaseItem>() != null)
		{
			new DamageDealer(new DamageAmount(_level), vitals.host.gameObject, _creator);
		}
	}

	
	/// <summary>
	/// secondary_effect holds one id or a comma-separated list, and each id above zero is spawned
	/// on the host at the same level, so "4,0,9" spawns 4 and 9. The owner passed on is the
	/// creator's BaseItem when a creator exists, otherwise _otherItem, and Convert.ToInt32 throws
	/// on a part that is not a number.
	/// </summary>
	private void chainOn()
	{
		if (_type["secondary_effect"].ToString().Contains(","))
		{
			string[] impacts = _type["secondary_effect"].ToString().Split(',');

			for (int i = 0; i < impacts.Length; i++)
			{
				if (Convert.ToInt32(impacts[i]) <= 0)
				{
					continue;
				}
				Game.CONTROLLER.context.getModule<AbilityCore>().instantiateAbility(Convert.ToInt32(impacts[i]), _level, vitals.host, null, _creator != null ? _creator.GetComponent<BaseItem>() : _otherItem);
			}
		}
		else
		{
			if (Convert.ToInt32(_type["secondary_effect"]) <= 0)
			{
				return;
			}
			Game.CONTROLLER.context.getModule<AbilityCore>().instantiateAbility(Convert.ToInt32(_type["secondary_effect"]), _level, vitals.host, null, _creator != null ? _creator.GetComponent<BaseItem>() : _otherItem);
		}
	}

	/// <summary>
	/// Marks the current host as hit, uses up one hop and, while hops remain, spawns the next with
	/// the same id, level, count and list. With a target_cap of 3 and each hop running this
	/// routine, impacts land with 2, 1 and 0 left, so three hosts are hit. Secondary effects follow
	/// as in chainOn, but are always owned by _otherItem.
	/// </summary>
	private void bounceOn()
	{
		//Add to Skip
		_targetsToSkip.Add(vitals.host);
		// A starting count of 0 becomes -1 here, and no hop is spawned.
		_bouncesRemaining--;
		//Place Secondary
		if (_bouncesRemaining > 0)
		{
			// The same skip-list object goes to the next hop, so later hops see every host added
			// so far.
			Game.CONTROLLER.context.getModule<AbilityCore>().instantiateBounceAbility(_typeId, _level, _bouncesRemaining, _targetsToSkip, vitals.host, null, _otherItem);
		}

		if (_type["secondary_effect"].ToString().Contains(","))
		{
			string[] impacts = _type["secondary_effect"].ToString().Split(',');

			for (int i = 0; i < impacts.Length; i++)
			{
				if (Convert.ToInt32(impacts[i]) <= 0)
				{
					continue;
				}
				Game.CONTROLLER.context.getModule<AbilityCore>().instantiateAbility(Convert.ToInt32(impacts[i]), _level, vitals.host, null, _otherItem);
			}
		}
		else
		{
			if (Convert.ToInt32(_type["secondary_effect"]) <= 0)
			{
				return;
			}
			Game.CONTROLLER.context.getModule<AbilityCore>().instantiateAbility(Convert.ToInt32(_type["secondary_effect"]), _level, vitals.host, null, _otherItem);
		}

	}

	/*===========================================================================
	// Utility
	===========================================================================*/
	class AbilityConditional
	{
		/// <summary>
		/// "none" is true. "half_health" is true when percentDamaged is strictly above 50, so
		/// exactly 50 is false. "stunned" asks the AI. Any other string, or an unmet condition,
		/// gives false, and the target needs the component the condition reads.
		/// </summary>
		public static bool evaluateConditional(GameObject target, String conditional)
		{
			if (conditional.Equals("none"))
			{
				return true;
			}

			if (conditional.Equals("half_health"))
			{
				if (target.GetComponent<BaseItem>().vitals.percentDamaged > 50f)
				{
					return true;
				}
			}
			else if (conditional.Equals("stunned"))
			{
				if (target.GetComponent<AIBase>().isStun())
				{
					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// Compares two floats with one of five operator strings; an unknown operator returns
		/// false. Float equality here is exact, so values from separate calculations may not
		/// compare equal.
		/// </summary>
		private bool operatorEvalulation(String condition, Single value, Single conditionalValue)
		{
			if (condition == ">")
			{
				return value > conditionalValue;
			}
			else if (condition == "<")
			{
				return value < conditionalValue;
			}
			else if (condition == "<=")
			{
				return value <= conditionalValue;
			}
			else if (condition == ">=")
			{
				return value >= conditionalValue;
			}
			else if (condition == "==")
			{
				return value == conditionalValue;
			}
			return false;
		}

		/// <summary>
		/// Integer overload with the same operators; C# picks it when both values are Int32.
		/// </summary>
		private bool operatorEvalulation(String condition, Int32 value, Int32 conditionalValue)
		{
			if (condition == ">")
			{
				return value > conditionalValue;
			}
			else if (condition == "<")
			{
				return value < conditionalValue;
			}
			else if (condition == "<=")
			{
				return value <= conditionalValue;
			}
			else if (condition == ">=")
			{
				return value >= conditionalValue;
			}
			else if (condition == "==")
			{
				return value == conditionalValue;
			}
			return false;
		}
	}
}
