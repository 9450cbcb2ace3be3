using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A capital ship's weapons: one AIAttackingCapShipWeapon (with its own vitals) per weapon row fitted to the ship,
/// run by the ship's AI. The static helpers give a weapon's or plating's stats at its upgrade level.
/// </summary>
public class SubVitals
{
	/// <summary>
	/// The level_functions rows whose formula gives the percent added to a capital ship weapon's damage and to a
	/// plating's plating, from the item's upgrade level.
	/// </summary>
	public const int DAMAGE_UPGRADE_FUNC = 100;
	public const int PLATING_UPGRADE_FUNC = 101;

	private VitalStats _vitals;
	private List<AIAttackingCapShipWeapon> _weapons = new List<AIAttackingCapShipWeapon>();

	public SubVitals(VitalStats vitals)
	{
		_vitals = vitals;
	}

	public List<AIAttackingCapShipWeapon> weapons
	{
		get { return _weapons; }
	}

	/// <summary>
	/// Arms the ship: a weapon AI for each of its capital_ship_weapons rows, handed to the ship's AI.
	/// </summary>
	public void start()
	{
		BaseCraft ship = _vitals.host as BaseCraft;
		AIBase ai = ship.GetComponent<AIBase>();
		foreach (ParadigmRow weapon in ship.row.rowSet.paradigmObject["capital_ship_weapons"].where("host", ship.row.getInt("id"), "="))
		{
			add(new AIAttackingCapShipWeapon(ai, weapon));
		}
	}

	/// <summary>
	/// Adds count copies of each original weapon of the group ("*" or empty: every group).
	/// </summary>
	public void clone(float count, string group)
	{
		foreach (AIAttackingCapShipWeapon weapon in _weapons.ToArray())
		{
			if (weapon.isClone || (group != "*" && group != string.Empty && weapon.weapon.type().getString("group", false) != group)) continue;
			for (int i = 0; i < (int)count; i++)
			{
				add(new AIAttackingCapShipWeapon(weapon.mainAi, weapon.weapon, weapon));
			}
		}
	}

	private void add(AIAttackingCapShipWeapon weapon)
	{
		_weapons.Add(weapon);
		weapon.mainAi.addSubAI(weapon);
	}

	public void dispose()
	{
		foreach (AIAttackingCapShipWeapon weapon in _weapons)
		{
			weapon.dispose();
		}
		_weapons.Clear();
	}

	public static float CapitalShipDamageTrueAmount(float damage, int upgrade)
	{
		return damage * upgradeFactor(DAMAGE_UPGRADE_FUNC, upgrade);
	}

	/// <summary>
	/// Damage per second (freq is the seconds between shots), rounded to two decimals.
	/// </summary>
	public static float CapitalShipDPSTrueAmount(float damage, int upgrade, float freq)
	{
		return Mathf.Round(100f * CapitalShipDamageTrueAmount(damage, upgrade) / freq) / 100f;
	}

	public static int CapitalShipPlatingTrueAmount(int plating, int upgrade)
	{
		return Mathf.RoundToInt(plating * upgradeFactor(PLATING_UPGRADE_FUNC, upgrade));
	}

	private static float upgradeFactor(int levelFunction, int upgrade)
	{
		return 1f + Functions.run(TypeSelect.select("level_functions", levelFunction).getString("level_func", false), upgrade) / 100f;
	}
}
