/*
 * Computes a game unit's combat and movement numbers, or those of a sub-item, from table-driven
 * functions, its level and stacked bonuses. VitalStat holds one number: a base value plus additive
 * and multiplicative bonus lists, and it recomputes the cached result on every change. VitalStats
 * owns one VitalStat per attribute. setDefaults fills their base values according to the host's
 * kind, adds equipment, prestige and VIP bonuses, and pushes movement values into the host's
 * NavMeshAgent. At runtime it tracks damage taken and pending damage, an attack cooldown advanced
 * by Update, and nested on/off counters, and it rolls crits, dodges and stuns; instances are
 * recycled through a static pool via Create and Return.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using UnityEngine.AI;

/// <summary>
/// One numeric attribute whose value is cached and rebuilt by recalculateValue whenever the base
/// value or a bonus list changes through the methods below.
/// </summary>
public class VitalStat {

	public enum StatBonusType {
		FlatValue,
		PercentageValue
	}
	
	/// <summary>
	/// StatBonus defines no equality of its own, so the remove methods find a bonus by reference:
	/// the caller must keep the instance it added, and two bonuses with the same name and value are
	/// still separate entries.
	/// </summary>
	public class StatBonus {
		public StatBonus(string name, float value, StatBonusType type){ this.name = name; this.value = value; this.bonusType = type; }
		public string name { get; set; }
		public float value { get; set; }
		public StatBonusType bonusType { get; set; }
		
	}
	private float _baseValue;
	private float _value;
	private List<StatBonus> _additiveBonuses = new List<StatBonus>();
	private List<StatBonus> _multiplicativeBonuses = new List<StatBonus>();

	/// <summary>
	/// Recalculating here makes value equal the base value before any bonus is added.
	/// </summary>
	public VitalStat(float baseValue) {
		this._baseValue = baseValue;
		recalculateValue();
	}

	public float baseValue {
		get { return _baseValue; }
		set {
			this._baseValue = value;
			recalculateValue();
		}
	}

	public float value {
		get { return _value; }
	}

	/// <summary>
	/// The lists are handed out directly, so adding or removing through them skips recalculateValue
	/// and leaves value stale until the next change made through this class.
	/// </summary>
	public List<StatBonus> additiveBonuses {
		get { return _additiveBonuses; }
	}

	public List<StatBonus> multiplicativeBonuses {
		get { return _multiplicativeBonuses; }
	}

	/// <summary>
	/// Replaces the base value and drops every bonus, then recalculates once instead of once per
	/// step.
	/// </summary>
	public void reset(float baseValue) {
		_baseValue = baseValue;
		_additiveBonuses.Clear ();
		_multiplicativeBonuses.Clear ();
		recalculateValue();
	}

	/// <summary>
	/// A zero-valued bonus is not stored, so a later remove of that same instance finds nothing and
	/// does nothing.
	/// </summary>
	public void addAdditiveBonus(StatBonus value) {
		if (value.value != 0) {
			_additiveBonuses.Add (value);
			recalculateValue ();
		}
	}
	
	/// <summary>
	/// Skipping zero here also keeps a zero FlatValue multiplier from wiping the stat out.
	/// </summary>
	public void addMultiplicativeBonus(StatBonus value) {
		if (value.value != 0) {
			_multiplicativeBonuses.Add (value);
			recalculateValue ();
		}
	}

	/// <summary>
	/// The value is recalculated only when the instance was actually in the list.
	/// </summary>
	public void removeAdditiveBonus(StatBonus value) {
		if (_additiveBonuses.Contains (value)) {
			_additiveBonuses.Remove (value);
			recalculateValue ();
		}
	}

	public void removeMultiplicativeBonus(StatBonus value) {
		if (_multiplicativeBonuses.Contains (value)) {
			_multiplicativeBonuses.Remove (value);
			recalculateValue ();
		}
	}

	public void clearBonuses() {
		_additiveBonuses.Clear ();
		_multiplicativeBonuses.Clear ();
		recalculateValue ();
	}

	/// <summary>
	/// Example: base 100, additive flat +20 and additive 10% and 15% give (100+20) × 1.25 = 150; a
	/// multiplicative 10% then gives 165, and a multiplicative flat 2 gives 330.
	/// </summary>
	private void recalculateValue() {
		_value = _baseValue;
		float additiveBonuses = 0f;
		for (int i = 0; i < _additiveBonuses.Count; ++i) {
			if(_additiveBonuses[i].bonusType == StatBonusType.FlatValue) {
				this._value += _additiveBonuses[i].value;
			} else {
				additiveBonuses += _additiveBonuses[i].value;
			}
		}
		
		// Additive percentages are summed so they do not compound with one another, and they are
		// applied after the flat additions so they scale those too.
		this._value += this._value * (additiveBonuses / 100f);

		// Multiplicative bonuses apply in list order, each to the running result, so percentages
		// here compound: two 10% bonuses give ×1.21.
		for (int i = 0; i < _multiplicativeBonuses.Count; ++i) {
			if (_multiplicativeBonuses [i].bonusType == StatBonusType.FlatValue) {
					// A multiplicative FlatValue is a raw factor, so 2 doubles the value and 0.5
					// halves it.
					this._value = this._value * _multiplicativeBonuses [i].value;
			} else {
				this._value += this._value * (_multiplicativeBonuses[i].value / 100f);
			}
		}
	}
}

/// <summary>
/// Per-host stat block; which fields get meaningful base values depends on the host kind resolved
/// in setDefaults.
/// </summary>
public class VitalStats {

	// Events
	public delegate void HealthUpdate(float percentLeft);
	/// <summary>
	/// Receives the remaining health fraction, 1 − percentDamaged; reset clears all subscribers so
	/// a pooled instance does not notify the previous owner's listeners.
	/// </summary>
	public event HealthUpdate HEALTH_MODIFIED;

	/// <summary>
	/// Instances handed back through Return wait here until Create takes the first one for a new
	/// host.
	/// </summary>
	private static List<VitalStats> _POOL = new List<VitalStats>();
	
	private BaseItem _host;
	private ParadigmRow _subItem;
	private Dictionary<string, object> _type;
	private NavMeshAgent _agent;


	/// <summary>
	/// Sent to the agent's avoidancePriority; the capital-ship branch sets 35 and ships take it
	/// from avoid_func.
	/// </summary>
	private int _avoidance = 50;
	private int _level = 1;
	
	/// <summary>
	/// Cleared by lastAttackSet and set true again by Update once the cooldown has elapsed.
	/// </summary>
	private bool _canAttack = true;
	private bool _destroyed = false;
	private bool _nearlyDestroyed = false;
	private bool _resurrected = false;
	private bool _resurrection = false;

	/// <summary>
	/// These starting base values persist for any stat that setDefaults does not assign for a given
	/// host kind, e.g. dodge 2.5, crit chance 5, crit bonus 200.
	/// </summary>
	private VitalStat _plating = new VitalStat(1f); 
	private VitalStat _movementSpeed = new VitalStat(1f);
	private VitalStat _acceleration = new VitalStat(1f);
	private VitalStat _rotationSpeed = new VitalStat(1f);

	private VitalStat _damageReflect = new VitalStat(0f);

	private VitalStat _dodgeChance = new VitalStat(2.5f);

	private VitalStat _globalDamageReductionFactor = new VitalStat(100f);
	private VitalStat _interceptorDamageReductionFactor = new VitalStat(100f);
	private VitalStat _escortDamageReductionFactor = new VitalStat(100f);
	private VitalStat _hostDamageReductionFactor = new VitalStat(100f);
	private VitalStat _capitalShipDamageReductionFactor = new VitalStat(100f);

	private VitalStat _criticalHitDamageReduction = new VitalStat(100f);

	private VitalStat _attackRange = new VitalStat(1f);
	private VitalStat _attackFrequency = new VitalStat(10f); 
	private VitalStat _damagePerAttack = new VitalStat(1f);

	private VitalStat _lifeSteal = new VitalStat(0f);

	private VitalStat _criticalHitChance = new VitalStat(5f);
	private VitalStat _criticalHitDamageBonus = new VitalStat(200f);

	/// <summary>
	/// Per-target-kind damage factors in percent: damage divides them by 100, so 100 leaves damage
	/// unchanged and 150 adds half.
	/// </summary>
	private VitalStat _interceptorDamageFactor = new VitalStat(100f);
	private VitalStat _escortDamageFactor = new VitalStat(100f);
	private VitalStat _hostDamageFactor = new VitalStat(100f);
	private VitalStat _capitalShipDamageFactor = new VitalStat(100f);

	private VitalStat _chanceToStun = new VitalStat (0f);
	private VitalStat _stunDuration = new VitalStat (2f);

	/// <summary>
	/// Counters rather than flags, so overlapping On/Off pairs nest and the state ends only when
	/// every On has been matched by an Off.
	/// </summary>
	private int _untargetable = 0;
	private int _invulnerable = 0;
	private int _mindControl = 0;

	private SubVitals _subVitals;
	/// <summary>
	/// Damage already applied, kept apart from damage announced but not yet landed; both are
	/// compared against plating to set the nearly-destroyed flag.
	/// </summary>
	private float _totalDamageTaken = 0f;
	private float _totalPendingDamage = 0f;
	private float _attackLast = 0f;

	/// <summary>
	/// Upper limits, read from level_functions in setDefaults, applied in dodged and damage before
	/// a percentage becomes a probability.
	/// </summary>
	private float _criticalChanceCap;
	private float _dodgeChanceCap;

	private VitalBar _vitalBar;

	/// <summary>
	/// setDefaults runs while _vitalBar is still null, so its bar reset is skipped; the bar is then
	/// built from the already filled stats.
	/// </summary>
	public VitalStats(BaseItem host) {
		this._host = host;
		setDefaults();
		_vitalBar = new VitalBar (this);
	}

	public VitalStats(ParadigmRow subItem) {
		this._subItem = subItem;
		setDefaults();
		_vitalBar = new VitalBar (this);
	}

	/// <summary>
	/// A pooled instance gets its host through setHost; otherwise a new one is built, and an object
	/// that is neither a ParadigmRow nor a BaseItem yields null.
	/// </summary>
	public static VitalStats Create(object o) {
		if (_POOL.Count > 0) {
			VitalStats v = _POOL[0];
			_POOL.RemoveAt(0);
			v.setHost(o);
			return v;
		}
		if (o is ParadigmRow) return new VitalStats(o as ParadigmRow);
		if (o is BaseItem) return new VitalStats(o as BaseItem);
		return null;
	}

	/// <summary>
	/// Return clears the instance before pooling it, so a pooled entry holds no host, subscribers
	/// or damage until setHost runs.
	/// </summary>
	public static void Return(VitalStats v) {
		v.reset();
		_POOL.Add(v);
	}

	/// <summary>
	/// Stat bonuses, destroyed and nearly-destroyed flags, damage taken, pending damage and the
	/// counters are cleared here; setHost later resets base values and adds the new host's bonuses.
	/// </summary>
	public void reset() {
		_host = null;
		_subItem = null;
		_type = null;
		_agent = null;
		if(_subVitals != null) { _subVitals.dispose(); _subVitals = null; }
		clearStatBonuses();
		_destroyed = false;
		_nearlyDestroyed = false;
		_totalDamageTaken = 0f;
		_totalPendingDamage = 0f;
		_untargetable = 0;
		_invulnerable = 0;
		_mindControl = 0;
		HEALTH_MODIFIED = null;
		_attackLast = 0f;
	}

	/// <summary>
	/// Only the field matching the new host's type is set; after reset the other field is null, so
	/// setDefaults sees exactly one host.
	/// </summary>
	public void setHost(object newHost) {
		if(newHost is ParadigmRow) this._subItem = newHost as ParadigmRow;
		else if(newHost is BaseItem) this._host = newHost as BaseItem;
		setDefaults();
	}

	// properties
	public BaseItem host { get { return _host; } }
	public bool isDestroyed { get { return _destroyed; } }
	public bool isNearlyDestroyed { get { return _nearlyDestroyed; } }
	
	public VitalStat movementSpeed { get { return _movementSpeed; } }
	public VitalStat damagePerAttack { get { return _damagePerAttack; } }
	public VitalStat acceleration { get { return _acceleration; } }
	public VitalStat rotation { get { return _rotationSpeed; } }
	public VitalStat plating { get { return _plating; } }
	public VitalStat criticalHitDamageReduction { get { return _criticalHitDamageReduction; } }
	public VitalStat globalDamageReductionFactor { get { return _globalDamageReductionFactor; } }
	public VitalStat interceptorDamageReductionFactor { get { return _interceptorDamageReductionFactor; } }
	public VitalStat escortDamageReductionFactor { get { return _escortDamageReductionFactor; } }
	public VitalStat hostDamageReductionFactor { get { return _hostDamageReductionFactor; } }
	public VitalStat capitalShipDamageReductionFactor { get { return _capitalShipDamageReductionFactor; } }

	public VitalStat damageReflect { get { return _damageReflect; } }
	public VitalStat lifeSteal { get { return _lifeSteal; } }
	
	public VitalStat range { get { return _attackRange; } }
	public VitalStat attackFrequency { get { return _attackFrequency; } }

	public VitalStat dodgeChance { get { return _dodgeChance; } }

	public VitalStat criticalHitChance { get { return _criticalHitChance; } }
	public VitalStat criticalHitDamageBonus { get { return _criticalHitDamageBonus; } }

	public VitalStat stunChance { get { return _chanceToStun; } }
	public VitalStat stunDuration { get { return _stunDuration; } }

	public VitalStat interceptorDamageFactor { get { return _interceptorDamageFactor; } }
	public VitalStat escortDamageFactor { get { return _escortDamageFactor; } }
	public VitalStat hostDamageFactor { get { return _hostDamageFactor; } }
	public VitalStat capitalShipDamageFactor { get { return _capitalShipDamageFactor; } }

	public float totalPendingDamage { get { return _totalPendingDamage; } }

	public VitalBar bar { get { return _vitalBar; } }

	/// <summary>
	/// Damage divided by the seconds between attacks, e.g. 50 damage every 2 s gives 25.
	/// </summary>
	public float dps { get { return damagePerAttack.value / attackFrequency.value; } }
	/// <summary>
	/// Adds each weapon's own damage per second from subVitals, which only the capital-ship branch
	/// of setDefaults creates.
	/// </summary>
	public float totalDps { 
		get { 
			float tDps = dps;
			if(subVitals != null) {
				for(int i = 0; i < subVitals.weapons.Count; ++i) {
					tDps += subVitals.weapons[i].vitals.damagePerAttack.value / subVitals.weapons[i].vitals.attackFrequency.value;
				}
			}
			return tDps; 
		} 
	}

	public bool resurrected {
		get { return _resurrected; }
		set { _resurrected = value; }
	}

	public bool resurrection {
		get { return _resurrection; }
		set { _resurrection = value; }
	}

	/// <summary>
	/// Clamped so overkill still reads as 1; e.g. 30 damage on 120 plating is 0.25.
	/// </summary>
	public float percentDamaged { 
		get { return Mathf.Clamp(_totalDamageTaken / _plating.value, 0f, 1f); } 
	}

	/// <summary>
	/// Not clamped, so this goes negative once damage exceeds plating.
	/// </summary>
	public float platingRemaining { 
		get { return _plating.value - _totalDamageTaken; } 
	}

	public bool isInvulnerable { get { return _invulnerable > 0; } }

	public bool untargetable { get { return _untargetable > 0; } }

	public bool isMindControled {
		get { return _mindControl > 0; }
	}

	/// <summary>
	/// The team switch happens only on the 0→1 transition, and mindControlOff switches back on 1→0,
	/// so nested calls toggle once; both require a BaseItem host.
	/// </summary>
	public void mindControlOn() {
		_mindControl++;
		if (_mindControl == 1) {
			_host.switchTeam();
		}
	}

	public void mindControlOff() {
		_mindControl--;
		if (_mindControl == 0) {
			_host.switchTeam();
		}
	}

	/// <summary>
	/// Pairs must balance: an extra Off drives the counter below zero, and the matching later On
	/// then leaves it at zero.
	/// </summary>
	public void invulnerableOn() { _invulnerable++; }
	public void invulnerableOff() { _invulnerable--; }

	public void untargetableOn() { _untargetable++; }
	public void untargetableOff() { _untargetable--; }

	/// <summary>
	/// Sends the remaining fraction, e.g. 0.75 when a quarter of plating is lost.
	/// </summary>
	void notifyHealthModify() {
		if(HEALTH_MODIFIED != null) HEALTH_MODIFIED(1f - percentDamaged);
	}

	// private methods
	
	private void setDefaults() {
		// misc constants
		_criticalChanceCap = TypeSelect.select ("level_functions", (int)LevelFunction.CRIT_CHANCE_CAP).getFloat ("level_func");
		// The caps are loaded before any host branch so dodged and damage use current table values
		// whatever the host kind.
		_dodgeChanceCap = TypeSelect.select ("level_functions", (int)LevelFunction.DODGE_CHANCE_CAP).getFloat ("level_func");

		// With no BaseItem host, only a sub-item from the capital_ship_weapons row set gets
		// damage, frequency and range; any other sub-item just receives its level and type.
		if(_host == null) {
			if(_subItem != null) {
				_level = _subItem.getInt ("upgrade");
				_type = _subItem.type();
				if(_subItem.rowSet.name == "capital_ship_weapons") {
					// The damage comes from SubVitals.CapitalShipDamageTrueAmount rather than
					// straight from the row, while frequency and range come from the type's
					// functions at the row's upgrade.
					_damagePerAttack.baseValue = SubVitals.CapitalShipDamageTrueAmount(_subItem.getFloat("damage"), _subItem.getInt("upgrade"));
					_attackFrequency.baseValue = Functions.run( 
						_subItem.type().getString("freq_func", false),
						_subItem.getInt("upgrade") );
					_attackLast = 0f;
					_attackRange.baseValue = Functions.run(
						_subItem.type().getString("range_func", false),
						_subItem.getInt ("upgrade"));
				}
			}
		}
		else if(_host is BaseCapitalShip) {
			// The capital-ship test comes first in this chain, so a host matching it skips the
			// later branches; its type comes from the rarity table, and its cooldown, range,
			// acceleration and turning are fixed numbers.
			BaseCapitalShip craft = _host as BaseCapitalShip;
			_level = Convert.ToInt32(craft.row["level"]);
			_type = TypeSelect.select("capital_ship_rarities", craft.row.getInt("rarity"));
			updateCapitalShipStats();
			_attackFrequency.baseValue = 1f;
			_attackLast = 0f;
			_attackRange.baseValue = 200f;
			_acceleration.baseValue = 250f;
			_rotationSpeed.baseValue = 200;
			_avoidance = 35;
			_subVitals = new SubVitals(this);
		}
		else if(_host is BaseShip) {
			BaseShip ship = _host as BaseShip;
			_level = Convert.ToInt32(ship.row["level"]);
			_type = ship.row.type();
			_attackLast = 0f;

			updateShipStats();
			
			// apply bonuses from equipment (weapons)
			BaseShip s = _host as BaseShip;
			// Equipment rows are the weaponry entries whose host_ship equals this ship's id; each
			// one adds a percentage bonus from its impact function at its own upgrade level.
			ParadigmRowSet weaponry = s.row.rowSet.paradigmObject.getRowSet("weaponry").where("host_ship", Convert.ToInt32(s.row["id"]), "=");
			foreach(ParadigmRow weapon in weaponry) {
				float impactFunctionResult = Functions.run(weapon.type()["impact_func_p"], weapon["upgrade"]);
				int weaponType = Convert.ToInt32(weapon["type"]);
				// Weapon types 1, 2 and 3 raise speed, damage and plating; any other type is only
				// logged.
				if(weaponType == 1) { // speed
					_movementSpeed.addAdditiveBonus(new VitalStat.StatBonus("speed_equipment", impactFunctionResult, VitalStat.StatBonusType.PercentageValue));
				} else if(weaponType == 2) { // impact
					_damagePerAttack.addAdditiveBonus(new VitalStat.StatBonus("damage_equipment", impactFunctionResult, VitalStat.StatBonusType.PercentageValue));
				} else if(weaponType == 3) { // plating
					_plating.addAdditiveBonus(new VitalStat.StatBonus("plating_equipment", impactFunctionResult, VitalStat.StatBonusType.PercentageValue));
				} else {
					Debug.Log("unknown weapon type with id of = {" + weaponType + "}.");
				}
			}
		}
		else if(_host is BaseInterceptor) {
			BaseInterceptor s = _host as BaseInterceptor;
			_level = Convert.ToInt32(s.row["upgrade"]);
			_type = s.row.type();
			_attackLast = 0f;

			updateShipStats();
			
		}
		else if(_host is BaseEscort) {
			BaseEscort s = _host as BaseEscort;
			_level = Convert.ToInt32(s.row["level"]);
			_type = s.row.type();
			_attackLast = 0f;

			updateShipStats();
			
			// escort bonus damage and plating reduction
			_damagePerAttack.addMultiplicativeBonus(new VitalStat.StatBonus("escort_damage_reduction", TypeSelect.select ("level_functions", (int)LevelFunction.ESCORT_DAMAGE_REDUCTION).getFloat ("level_func"), VitalStat.StatBonusType.PercentageValue));
			// These are multiplicative percentages, so they apply after every additive bonus
			// (equipment, prestige, VIP), whatever order the bonuses are added in.
			_plating.addMultiplicativeBonus(new VitalStat.StatBonus("escort_plating_reduction", TypeSelect.select ("level_functions", (int)LevelFunction.ESCORT_PLATING_REDUCTION).getFloat ("level_func"), VitalStat.StatBonusType.PercentageValue));

			// apply bonuses from equipment (weapons)
			ParadigmRowSet weaponry = (_host as BaseEscort).row.rowSet.paradigmObject.getRowSet("weaponry").where("host_ship", Convert.ToInt32(((_host as BaseEscort).row["id"])), "=");
			foreach(ParadigmRow weapon in weaponry) {
				float impactFunctionResult = Functions.run(weapon.type()["impact_func_p"], weapon["upgrade"]);
				int weaponType = Convert.ToInt32(weapon["type"]);
				if(weaponType == 1) { // speed
					_movementSpeed.addAdditiveBonus(new VitalStat.StatBonus("speed_equipment", impactFunctionResult, VitalStat.StatBonusType.PercentageValue));
				} else if(weaponType == 2) { // impact
					_damagePerAttack.addAdditiveBonus(new VitalStat.StatBonus("damage_equipment", impactFunctionResult, VitalStat.StatBonusType.PercentageValue));
				} else if(weaponType == 3) { // plating
					_plating.addAdditiveBonus(new VitalStat.StatBonus("plating_equipment", impactFunctionResult, VitalStat.StatBonusType.PercentageValue));
				} else {
					Debug.Log("unknown weapon type with id of = {" + weaponType + "}.");
				}
			}
		}
		else if(_host is BaseModule) {
			// defense module and beacon
			BaseModule m = _host as BaseModule;
			_level = Convert.ToInt32(m.row["upgrade"]);
			_type = m.row.type();
			// Modules take all four combat values from their type's functions at their upgrade
			// level, without going through updateShipStats.
			_plating.baseValue = (float)Functions.run(_type["plating_func"], _level);
			_damagePerAttack.baseValue = (float)Functions.run(_type["impact1_func"], _level);
			_attackFrequency.baseValue = (float)Functions.run(_type["freq_func"], _level);
			_attackRange.baseValue = (float)Functions.run(_type["range_func"], _level);
			_attackLast = 0f;
		}
		// This is a separate test, not part of the chain above, so it runs after whichever branch
		// matched and overrides that branch's plating base value.
		if(_host is BasePylon) {
			_plating.baseValue = 750f;
			if(Game.CONTROLLER.context is ContextRift) {
				_plating.baseValue = TypeSelect.select ("rift_tiers", Game.CONTROLLER.contextRift.riftSettings.tier).getFloat("pylon_plating");
			}
		}

		// set navmesh
		if(_host != null) {
			// The agent receives values computed so far; speed bonuses added afterwards by
			// prestige and VIP reach it only through updateAgentMovementSpeed or
			// setBaseMovementSpeed.
			_agent = _host.GetComponent<NavMeshAgent>();
			if(_agent) {
				_agent.speed = _movementSpeed.value;
				_agent.acceleration = _acceleration.value;
				_agent.angularSpeed = _rotationSpeed.value;
				_agent.avoidancePriority = _avoidance;
				// The type table must hold navmesh_radius; the number is converted to a whole
				// number before use.
				_agent.radius = Convert.ToInt32(_type["navmesh_radius"]);
			}
		}
		// prestige bonus
		applyPrestigeBonuses();

		// vip bonus
		applyVipBonuses();

		// False only during construction, when the constructor builds the bar afterwards; on
		// pooled reuse the existing bar is reset against the new stats.
		if (_vitalBar != null) {
						_vitalBar.reset ();
		}


	}

	/// <summary>
	/// A single prestige percentage, computed from the ship's prestige level, is added to seven
	/// stats; a zero result adds nothing because zero bonuses are skipped.
	/// </summary>
	private void applyPrestigeBonuses() {
		if(_host is BaseShip) {
			int prestigeLevelReached = (_host as BaseCraft).row.getInt ("prestige_level");
			float prestigeStatBonus = Functions.run (TypeSelect.select("level_functions", (int)LevelFunction.PRESTIGE_STAT_BONUS).getString("level_func", true), prestigeLevelReached);
				
			this.movementSpeed.addAdditiveBonus(new VitalStat.StatBonus("prestigeSpeed", prestigeStatBonus, VitalStat.StatBonusType.PercentageValue));
			this.damagePerAttack.addAdditiveBonus(new VitalStat.StatBonus("prestigeDamage", prestigeStatBonus, VitalStat.StatBonusType.PercentageValue));
			this.plating.addAdditiveBonus(new VitalStat.StatBonus("prestigePlating", prestigeStatBonus, VitalStat.StatBonusType.PercentageValue));
			this.range.addAdditiveBonus(new VitalStat.StatBonus("prestigeRange", prestigeStatBonus, VitalStat.StatBonusType.PercentageValue));
			this.dodgeChance.addAdditiveBonus(new VitalStat.StatBonus("prestigeDodge", prestigeStatBonus, VitalStat.StatBonusType.PercentageValue));
			this.criticalHitChance.addAdditiveBonus(new VitalStat.StatBonus("prestigeCrit", prestigeStatBonus, VitalStat.StatBonusType.PercentageValue));
			this.criticalHitDamageBonus.addAdditiveBonus(new VitalStat.StatBonus("prestigeCritDamage", prestigeStatBonus, VitalStat.StatBonusType.PercentageValue));
		}
	}

	/// <summary>
	/// The VIP speed and plating percentages come from the User that owns the craft's row set.
	/// </summary>
	private void applyVipBonuses() {
		if(_host is BaseCraft) {
			User user = (_host as BaseCraft).row.rowSet.paradigmObject as User;
			this.movementSpeed.addAdditiveBonus(new VitalStat.StatBonus("vip", user.vipSpeedBonus, VitalStat.StatBonusType.PercentageValue));
			this.plating.addAdditiveBonus(new VitalStat.StatBonus("vip", user.vipPlatingBonus, VitalStat.StatBonusType.PercentageValue));
		}
	}

	/// <summary>
	/// Cooldown: while attacking is blocked, elapsed frame time accumulates until it exceeds
	/// attackFrequency.value, e.g. a value of 2 unblocks after just over two seconds.
	/// </summary>
	public void Update() {
		// attack timeout
		if(!_canAttack) {
			_attackLast += Time.deltaTime;
			if(_attackLast > _attackFrequency.value) {
				_attackLast = 0f;
				_canAttack = true;
			}
		}
	}

	/// <summary>
	/// Changes only the base value; bonuses already present still apply on top.
	/// </summary>
	public void updateDamagePerAttack(float value) {
		_damagePerAttack.baseValue = value;
	}

	/// <summary>
	/// For use after movement bonuses change, since VitalStat does not push values to the agent.
	/// </summary>
	public void updateAgentMovementSpeed() {
		if(_agent) {
			_agent.speed = _movementSpeed.value;
		}
	}

	/// <summary>
	/// Setting the base value recalculates the stat, so the agent receives the value with current
	/// bonuses.
	/// </summary>
	public void setBaseMovementSpeed(float value) {
		_movementSpeed.baseValue = value;
		if(_agent) _agent.speed = _movementSpeed.value;
	}

	public void SetBaseAccelleration(float value) {
		_acceleration.baseValue = value;
		if(_agent) _agent.acceleration = _acceleration.value;
	}

	public void resetLastAttackTime() {
		_attackLast = 0f;
	}
	
	// force attack ready to false
	public void lastAttackSet() {
		// Starts the cooldown that Update counts down.
		_canAttack = false;
		_attackLast = 0f;
	}

	// set the current damage taken by a percent of 1 (1 is full health, 0 is no health left)
	public void setPlatingPercent(float percent) {
		// Example: percent 0.8 with 200 plating records 40 damage taken.
		_totalDamageTaken = (1f - percent) * _plating.value;
		notifyHealthModify ();
	}
	
	/// <summary>
	/// Returns true when the capped dodge fraction is at least the next value from the context's
	/// RandomDeterministic module; a non-positive chance never dodges.
	/// </summary>
	public bool dodged() {
		// calculate a dodge and return it; start by determining current dodge chance
		if(_dodgeChance.value > 0) {
			// Example: dodge 30 with a cap of 25 gives 0.25.
			double dodgeChance = Mathf.Min(_dodgeChanceCap, _dodgeChance.value) / 100f;
			if (dodgeChance >= Game.CONTROLLER.context.getModule<RandomDeterministic>().@get)
				return true;
		}
		return false;
	}

	/// <summary>
	/// Both pending-damage methods do nothing while the base context ignores all damage, which
	/// keeps their additions and removals balanced.
	/// </summary>
	public void addPendingDamage(float amount) {
		if(Game.CONTROLLER.contextBase != null && Game.CONTROLLER.contextBase.ignoreAllDamage) return;
		_totalPendingDamage += amount;
		// The flag is raised at 125% of plating, e.g. 250 combined damage against 200 plating.
		if(_totalDamageTaken + _totalPendingDamage >= _plating.value * 1.25f && !_nearlyDestroyed) {
			_nearlyDestroyed = true;
		}
	}

	public void removePendingDamage(float amount) {
		if(Game.CONTROLLER.contextBase != null && Game.CONTROLLER.contextBase.ignoreAllDamage) return;
		_totalPendingDamage -= amount;
		// Clearing waits until combined damage drops below 100% of plating, so the flag does not
		// flip back and forth between 100% and 125%.
		if(_totalDamageTaken + _totalPendingDamage < _plating.value && _nearlyDestroyed) {
			_nearlyDestroyed = false;
		}
	}
	
	// return the amount of extra plating restored
	public float restorePlating(float amount) {
		// Healing is capped at the damage taken, e.g. 40 damage and 100 healing restore 40, and a
		// destroyed host restores 0.
		float extraPlating = Mathf.Min(_totalDamageTaken, amount);
		// cant heal a destroyed host ship.
		if(_destroyed) {
			extraPlating = 0f; // cant heal destroyed ship
		}
		if(extraPlating > 0f) {
			_totalDamageTaken -= extraPlating;
			
			notifyHealthModify ();

			// check nearly destroyed
			if(_nearlyDestroyed) {
				// Any actual healing clears the flag, even if pending damage would still exceed
				// plating.
				_nearlyDestroyed = false;
			}
		}
		return extraPlating;
	}

	/// <summary>
	/// Recomputes base stats at the new level; the capital-ship test precedes the BaseCraft test so
	/// those hosts use their own formulas. Damage is wiped and the bar reset.
	/// </summary>
	public void forceLevel(int i) {
		_level = i;
		if(_host is BaseCapitalShip) {
			updateCapitalShipStats();
		} else if(_host is BaseCraft) {
			updateShipStats();
		}
		_totalDamageTaken = 0f;
		_vitalBar.reset();
	}

	/// <summary>
	/// Capital ships derive only plating, damage and speed from their rarity type; the other values
	/// stay at the numbers setDefaults fixed.
	/// </summary>
	private void updateCapitalShipStats() {
		_plating.baseValue = (float)Functions.run(_type["base_plating"], _level);
		_damagePerAttack.baseValue = (float)Functions.run(_type["base_damage"], _level);
		_movementSpeed.baseValue = (float)Functions.run(_type["speed_func"], _level);
	}

	/// <summary>
	/// Each value is the named function of the type row evaluated at the current level; the
	/// avoidance result is cast to an int.
	/// </summary>
	private void updateShipStats() {
		_plating.baseValue = (float)Functions.run(_type["plating_func"], _level);
		_damagePerAttack.baseValue = (float)Functions.run(_type["damage_func"], _level);
		_attackFrequency.baseValue = (float)Functions.run(_type["freq_func"], _level);
		_movementSpeed.baseValue = (float)Functions.run(_type["speed_func"], _level);
		_attackRange.baseValue = (float)Functions.run(_type["range_func"], _level);
		_acceleration.baseValue = (float)Functions.run(_type["accel_func"], _level);
		_rotationSpeed.baseValue = (float)Functions.run(_type["rot_func"], _level);
		_avoidance = (int)Functions.run(_type["avoid_func"], _level);
	}

	/// <summary>
	/// Removes bonuses from every stat but keeps base values, so a following setDefaults can re-add
	/// the host's bonuses without duplicates.
	/// </summary>
	public void clearStatBonuses() {
		_plating.clearBonuses ();

		_damagePerAttack.clearBonuses ();
		_attackFrequency.clearBonuses ();
		_attackRange.clearBonuses ();

		_movementSpeed.clearBonuses ();
		_acceleration.clearBonuses ();
		_rotationSpeed.clearBonuses ();

		_damageReflect.clearBonuses ();
		_lifeSteal.clearBonuses ();

		_dodgeChance.clearBonuses ();

		_criticalHitChance.clearBonuses ();
		_criticalHitDamageBonus.clearBonuses ();

		_globalDamageReductionFactor.clearBonuses ();
		_interceptorDamageReductionFactor.clearBonuses ();
		_escortDamageReductionFactor.clearBonuses ();
		_hostDamageReductionFactor.clearBonuses ();
		_capitalShipDamageReductionFactor.clearBonuses ();

		_interceptorDamageFactor.clearBonuses (); 
		_escortDamageFactor.clearBonuses ();
		_hostDamageFactor.clearBonuses ();
		_capitalShipDamageFactor.clearBonuses ();

		_chanceToStun.clearBonuses ();
		_stunDuration.clearBonuses ();

		_criticalHitDamageReduction.clearBonuses ();
	}

	/// <summary>
	/// Starts from damagePerAttack.value, applies a crit roll and target-kind factors, and rolls a
	/// stun, packing all three into a DamageAmount.
	/// </summary>
	public DamageAmount damage(bool criticalFactor = true, BaseItem target = null) {

		float pinalDamageAmount = _damagePerAttack.value;

		// calculate critical hit
		bool wasCritical = false;
		if(criticalFactor && _criticalHitChance.value > 0) {
			double critChance = Mathf.Min(_criticalChanceCap, _criticalHitChance.value) / 100f;
			if (critChance >= Game.CONTROLLER.context.getModule<RandomDeterministic>().@get) {
				wasCritical = true;
					// The bonus is a percentage of normal damage, so 200 doubles it; e.g. 50
					// becomes 100.
					pinalDamageAmount *= _criticalHitDamageBonus.value / 100f;
			}
		}
		
		// apply any bonus based on attack type (inspect the target type)
		if(target != null && target is BaseInterceptor) {
			// Each target test is independent, so a target matching several kinds receives every
			// matching factor in turn.
			pinalDamageAmount *= _interceptorDamageFactor.value / 100f;
		}
		if(target != null && target is BaseEscort) {
			pinalDamageAmount *= _escortDamageFactor.value / 100f;
		}
		if(target != null && target is BaseShip) {
			pinalDamageAmount *= _hostDamageFactor.value / 100f;
		}
		if(target != null && target is BaseCapitalShip) {
			pinalDamageAmount *= _capitalShipDamageFactor.value / 100f;
		}

		// stunning
		float stunDuration = 0f;
		if(_chanceToStun.value > 0f) {
			// This roll uses UnityEngine.Random, unlike the crit and dodge rolls that use the
			// context's deterministic module.
			if(UnityEngine.Random.Range(0f, 100f) <= _chanceToStun.value) {
				stunDuration = _stunDuration.value;
			}
		}
		
		return new DamageAmount(pinalDamageAmount, wasCritical, stunDuration);
	}

	public bool attackReady { get { return _canAttack; } }
	
	public float damageTaken { 
		get { return _totalDamageTaken; } 
		// Assigning damage directly also notifies health listeners, unlike pending-damage changes.
		set {
				_totalDamageTaken = value;
				notifyHealthModify ();
		}
	}
	/// <summary>
	/// Set only here; it blocks restorePlating, and reset clears it.
	/// </summary>
	public void flagDestroyed() { _destroyed = true; }

	public SubVitals subVitals { get { return _subVitals; } }

	public int level { get { return _level; } }

	/// <summary>
	/// A level is picked from the profile's range, forceLevel rebuilds base stats at it, and the
	/// profile's data then overrides each listed stat before speed is pushed to the agent.
	/// </summary>
	public void setProfile(int typeId) {
		VitalProfile p = VitalProfile.GetProfile(typeId);
		int level = Helpers.fromIntRange(p.level);
		forceLevel(level);
		calcValue(plating, p.plating, level);
		calcValue(movementSpeed, p.speed, level);
		calcValue(damagePerAttack, p.damage, level);
		calcValue(range, p.range, level);
		calcValue(attackFrequency, p.frequency, level);
		calcValue(dodgeChance, p.dodge, level);
		calcValue(criticalHitChance, p.critical_hit, level);
		updateAgentMovementSpeed();
	}
	/// <summary>
	/// "none" leaves the stat untouched, "func" evaluates at the level, "range" picks from a range
	/// and "static" converts directly; any other type string sets the base value to 1.
	/// </summary>
	private void calcValue(VitalStat stat, VitalProfile.TypeValuePair data, int level = 1) {
		if(data.type == "none") {
			return;
		} else if(data.type == "func") {
			stat.baseValue = (float)Functions.run(data.value, level);
		} else if(data.type == "range") {
			stat.baseValue = Helpers.fromFloatRange(data.value);
		} else if(data.type == "static") {
			stat.baseValue = Convert.ToSingle(data.value);
		} else {
			stat.baseValue = 1f;
		}
	}
}
