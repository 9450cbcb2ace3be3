/*
 * Groups crafts under one fleet object: adding a craft reparents it here and links it to its
 * player and this fleet.
 */
using System.Collections.Generic;
using UnityEngine;

public class BaseFleet : MonoBehaviour
{
	public int fleetId;
	Transform _transform;
	public List<BaseCraft> shipsInFleet = new List<BaseCraft>();
	public BaseFleet() {}


	public void Awake()
	{
		// Cached for AddShip, so Awake must run before any craft is added.
		_transform = transform;
	}

	public void AddShip(BaseCraft craft, Player _player)
	{
		craft.transform.SetParent(_transform);
		craft.player = _player;
		craft.fleet = this;
		// The list is not checked, so adding a craft twice lists it twice.
		shipsInFleet.Add(craft);
	}
}
