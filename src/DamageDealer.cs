/*
 * Applies one hit of damage to a target's vitals. DamageAmount carries the damage, crit flag and
 * stun, and round-trips through JSON. DamageDealer does its work in the constructor. damageAccept
 * drops ignored, destroyed, invulnerable or dodged hits, and sends reflected damage back as a
 * projectile. It then scales the rest by crit and attacker-type percentages, adds it to
 * damageTaken, and triggers half-health abilities, destruction, raid reporting, crit text and
 * stun. The amount actually absorbed is kept in dealt.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public struct DamageAmount {
	public float damage;
	public bool crit;
	public float stun;

	public DamageAmount(float damage = 0f, bool crit = false, float stun = 0f)
	{
		this.damage = damage;
		this.crit = crit;
		this.stun = stun;
	}

	#region string serialization

	public string serialize()
	{
		Dictionary<string, object> d = new Dictionary<string, object>();
		d.Add("damage",damage);
		d.Add("crit", crit ? 1 : 0);
		d.Add("stun", stun);
		return MiniJSON.Json.Serialize(d);
	}

	public void deserialize(string str)
	{
		Dictionary<string, object> d = MiniJSON.Json.Deserialize(str) as Dictionary<string, object>;
		damage = Convert.ToSingle(d["damage"]);
		crit = Convert.ToInt32(d["crit"]) == 1;
		stun = Convert.ToSingle(d["stun"]);
	}

	#endregion
}

public class DamageDealer {
	private Action _callback;
	private DamageAmount _damageAmount;
	private GameObject _target;
	private GameObject _attacker;
	private bool _allowDodge;
	private bool _isCrit;
	private VitalStats _vitals;
	private BaseItem _host;
	private float _dealt;

	public DamageDealer(DamageAmount damageAmount, GameObject target, GameObject attacker, bool allowDodge = true, Action callback = null)
	{
		// While damage is paused the constructor exits before anything is set: no damage, no
		// callback, and dealt stays 0.
		if (Game.CONTROLLER.context.getModule<PauseManager>().isPaused(PauseManager.PauseType.Damage))
			return;
		
		_callback = callback;
		_damageAmount = damageAmount;
		_target = target;
		_attacker = attacker;
		_allowDodge = allowDodge;

		_isCrit = _damageAmount.crit;
		_host = target.GetComponent<BaseItem>();
		_vitals = _host.vitals;

		_dealt = damageAccept();

		if (_callback != null) {
			_callback();
		}
	}

	public float damageAccept()
	{
		float dmg = _damageAmount.damage;
		BaseItem attacker = _attacker.GetComponent<BaseItem> ();

		if (Game.CONTROLLER.contextBase != null && Game.CONTROLLER.contextBase.ignoreAllDamage) {
			return 0;
		}

		if (_vitals.isDestroyed) {
			return 0f;
		}

		if (_vitals.isInvulnerable) {
			return 0f;
		}

		// Dodge is rolled only when allowDodge is set; a dodge shows text and deals nothing.
		if (_allowDodge && _vitals.dodged()) {
			showDodged ();
			return 0f;
		}

		// part of the damage is reflected instead of taken
		if (dmg > 0 && attacker != null && _vitals.damageReflect.value > 0 && _vitals.damageReflect.value < 100) {
			// Example: 200 damage with 25 reflect leaves 200 * 0.75 = 150 for the target.
			dmg = dmg * (1f - (_vitals.damageReflect.value / 100f));
		}

		// send the reflected damage back to the attacker
		if (_damageAmount.damage > 0 && attacker != null && _vitals.damageReflect.value > 0) {
			// The reflected share comes from the unscaled damage, so with 200 damage and 25
			// reflect the projectile carries 50.
			float reflectAmount = _damageAmount.damage * (_vitals.damageReflect.value / 100f);
			ProjectilePayload reflect = new ProjectilePayload(_host.gameObject, attacker.gameObject, new DamageAmount(reflectAmount), null, true);
			Game.CONTROLLER.context.getModule<ItemFactory>().createProjectile(35, _host.gameObject, attacker.gameObject, reflect);
		}

		if (_isCrit) {
			// A percent multiplier floored at 0: 150 means 1.5x damage, 50 halves it.
			float critReduction = Mathf.Max(0f,_vitals.criticalHitDamageReduction.value / 100f);
			dmg *= critReduction;
		}

		// multipliers
		// for interceptor dmg
		if (attacker is BaseInterceptor) {
			// This and the following type factors are percentages floored at 0, and more than one
			// applies if the attacker matches several types.
			float interceptorDamageReductionFactor = Mathf.Max(0f, _vitals.interceptorDamageReductionFactor.value / 100f);
			dmg *= interceptorDamageReductionFactor;
		}

		// escort dmg
		if (attacker is BaseEscort) {
			float escortDamageReductionFactor = Mathf.Max(0f, _vitals.escortDamageReductionFactor.value / 100f);
			dmg *= escortDamageReductionFactor;
		}

		// host ship dmg
		if (attacker is BaseShip) {
			float hostDamageReductionFactor = Mathf.Max(0f, _vitals.hostDamageReductionFactor.value / 100f);
			dmg *= hostDamageReductionFactor;
		}

        // capital ship dmg
        if (attacker is BaseCapitalShip)
        {
            float capitalShipDamageReductionFactor = Mathf.Max(0f, _vitals.capitalShipDamageReductionFactor.value / 100f);
            dmg *= capitalShipDamageReductionFactor;
        }

		// global damage reduction
		if (_vitals.globalDamageReductionFactor.value != 100) {
			float globalDamageReductionFactor = Mathf.Max(0f, _vitals.globalDamageReductionFactor.value / 100f);
			dmg *= globalDamageReductionFactor;
		}

		// find new damage taken
		float dt = Mathf.Max (0,Mathf.Min(_vitals.plating.value - _vitals.damageTaken, dmg));

		// dt above is capped by remaining plating: plating 100, damageTaken 90 and dmg 25 give dt
		// 10, while damageTaken still rises by 25 to 115.
		float old = _vitals.platingRemaining / _vitals.plating.value;
		_vitals.damageTaken += dmg;
		float nw = _vitals.platingRemaining / _vitals.plating.value;

		// Fires only on the hit that crosses from above half to at or below half plating.
		if (old > 0.5f && nw <= 0.5f) {
			_host.abilityCollection.playOnHalfHealth ();
		}

		if (Mathf.Max(0,_vitals.platingRemaining / _vitals.plating.value) <= 0 && !_vitals.isDestroyed) {
			becomeDestroyed();
		}

		// Raid reporting runs only in an area context with a ResourceRaider: modules on every hit,
		// ships only once destroyed.
		if (Game.CONTROLLER.contextArea != null && Game.CONTROLLER.context.getModule<ResourceRaider>() != null) {
			if (_host is BaseModule) {
				Game.CONTROLLER.context.getModule<ResourceRaider>().reportDamageModule(_host as BaseModule);
			} else if (_host is BaseShip && _host.vitals.isDestroyed) {
				Game.CONTROLLER.context.getModule<ResourceRaider>().reportShipDestroyed(_host);
			}
		}

		// Crit text shows the scaled damage, and only if some plating was actually removed.
		if (_isCrit && dt > 0) {
			showCritical(dmg);
		}

		// stun after recording damage dealt
		if (_damageAmount.stun > 0 && _target.GetComponent<AIBase>() != null) {
			_target.GetComponent<AIBase>().stunFor(_damageAmount.stun);
			oneUpText(Stringuistics.get("DamageDealer","stun"), Color.yellow);
		}

		return dt;
	}

	public void becomeDestroyed()
	{
		// Flagged first so later hits on this target return 0 early.
		_vitals.flagDestroyed();
		BaseItem byWho = null;
		if (_attacker != null) {
			byWho = _attacker.GetComponent<BaseItem> ();
		}

		// Destroyed interceptors and escorts decrement their host craft's counts.
		if (_host is BaseInterceptor)
			(_host as BaseInterceptor).hostShipObject.GetComponent<BaseCraft>().interceptors--;
		else if (_host is BaseEscort)
			(_host as BaseEscort).hostShipObject.GetComponent<BaseCraft>().escorts--;

		// Unity's bool conversion treats a destroyed GameObject as false, so the host is notified
		// only while the target object is alive.
		if (_target) {
			_host.becomeDestroyed(byWho);
		}
	}

	public void oneUpText(string s)
	{
        oneUpText(s, Color.white);
	}

    public void oneUpText(string s, Color color)
    {
        if (!(Game.CONTROLLER.context is ContextRift))
            Game.CONTROLLER.context.getModule<ItemFactory>().createOneUpText(_host.gameObject, s, color);
    }

    public void showDodged()
    {
        oneUpText(Stringuistics.get("DamageDealer","dodged"), Color.cyan);
    }

	public void showCritical(float amount)
	{
        // Below 1 rounds to one decimal, otherwise rounds up: 0.46 shows 0.5, 12.2 shows 13.
        oneUpText((amount < 1 ? System.Math.Round(amount,1) : Mathf.CeilToInt(amount)).ToString(), new Color(1f,0.6f,0f));
    }

	public void showDamage(float amount)
	{
        oneUpText((amount < 1 ? System.Math.Round(amount, 1) : Mathf.CeilToInt(amount)).ToString());
	}

	public float dealt
	{
		get {
			return _dealt;
		}
	}
}
