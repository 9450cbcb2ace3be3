/*
 * Pools projectile GameObjects in a static list. returnToPool deactivates them and parks them
 * under the scene's "pool" object. getFromPool reuses the oldest entry, resetting its position and
 * rotation, or creates a new one when none is usable. _poolRoot is found by the first projectile's
 * Start.
 */
using UnityEngine;
using System.Collections.Generic;

public class BaseProjectile : MonoBehaviour {

	static List<GameObject> POOL = new List<GameObject>();
	static Transform _poolRoot = null;

	public void Start()
	{
		if (_poolRoot == null)
		{
			_poolRoot = GameObject.Find("pool").transform;
		}
	}

	public static GameObject getFromPool()
	{
		GameObject projectile = pull();
		projectile.transform.SetParent(Game.CONTROLLER.context.getModule<BaseArea>().transform);
		return projectile;
	}

	/// <summary>
	/// Entries already destroyed by Unity compare equal to null and are dropped during the scan, so
	/// the loop only returns a live object.
	/// </summary>
	static GameObject pull()
	{
		GameObject projectile = null;
		while (POOL.Count > 0)
		{
			projectile = POOL[0];
			POOL.RemoveAt(0);
			if (projectile == null || projectile.transform == null)
			{
				Destroy(projectile);
			}
			else
			{
				projectile.SetActive(true);
				projectile.transform.position = Vector3.zero;
				projectile.transform.localRotation = Quaternion.identity;
				return projectile;
			}
		}

		projectile = Helpers.create("projectiles/projectile", null, false);
		return projectile;
	}

	public static void returnToPool(GameObject g)
	{
		if (g == null || g.transform == null)
		{
			Destroy(g);
			return;
		}

		g.transform.SetParent(_poolRoot);
		g.SetActive(false);
		POOL.Add(g);
	}

	/// <summary>
	/// Only clears the references; the pooled objects stay in the scene.
	/// </summary>
	public static void clearPool()
	{
		POOL.Clear();
	}
}
