using System.Collections.Generic;
using UnityEngine;

/*
 * Designed for containing the slots a given bay ship has and instantiating them.
 */
public class FleetHubBay
{
	private int _bayIndex;
	private GameObject _bay; // one bay per ship. This is the bay. 

	private FleetHubBaySlot _slotHost;
	/// <summary>
	/// Four rows of three flags each.
	/// </summary>
	private bool[,] platformPatterns = new bool[,] {{false, false, false}, {true, false, false}, {false, true, true}, {true, true, true}};
	
	private List<FleetHubBaySlot> _slotEscorts = new List<FleetHubBaySlot>();
	private List<FleetHubBaySlot> _slotInters  = new List<FleetHubBaySlot>();

	public FleetHubBay(int bayIndex, GameObject bay)
	{
		_bayIndex = bayIndex;
		_bay = bay;

		findGameObjects();
	}

	private void findGameObjects()
	{
		// The host slot is created first because every escort and interceptor slot holds a
		// reference to it.
		_slotHost = new FleetHubBaySlot(this, FleetHubBaySlot.Capacity.Host, _bay.gameObject.transform.Find("hostSlot").gameObject, 0, null);
		// Each bay always gets three escort and three interceptor slots, whatever the host allows;
		// escortSlots and interSlots report the usable count.
		for (int i = 0; i < 3; i++)
		{
			_slotEscorts.Add(new FleetHubBaySlot(this, FleetHubBaySlot.Capacity.Escort, _bay.gameObject.transform.Find("escortSlot" + i).gameObject, i, _slotHost));
			_slotInters.Add(new FleetHubBaySlot(this, FleetHubBaySlot.Capacity.Inter,  _bay.gameObject.transform.Find("interSlot"  + i).gameObject, i, _slotHost));
		}
	}

	/*
	 * Public because FleetHub needs to find out which slot a tapped object belongs to.
	 */
	public FleetHubBaySlot getSlotByGameObject(GameObject o) 
	{
		// Matches by instance id, so only the exact slot object counts, not its children.
		int id = o.GetInstanceID();

		if (_slotHost.bayVisual.GetInstanceID() == id)
		{
			return _slotHost;
		}

		foreach (FleetHubBaySlot i in _slotInters)
		{
			if (i.bayVisual.GetInstanceID() == id)
			{
				return i;
			}
		}

		foreach (FleetHubBaySlot e in _slotEscorts)
		{
			if (e.bayVisual.GetInstanceID() == id)
			{
				return e;
			}
		}
		// Null means the object belongs to none of this bay's slots.
		return null;
	}

	// used for sizing the things (FleetHubSquadOption) that decide to go under this bay
	public int interSlots()
	{
		BaseShip host = _bay.GetComponentInChildren<BaseShip>();
		if (host == null) // while loading this class current function is called before artwork is loaded
		{
			return 0;
		}

		// Usable interceptor count comes from the host ship's type, not from the fixed three slot
		// objects.
		return host.row.type().getInt("interceptors");
	}

	// used for sizing the things (FleetHubSquadOption) that decide to go under this bay
	public int escortSlots()
	{
		BaseShip host = _bay.GetComponentInChildren<BaseShip>();
		if (host == null) // while loading this class current function is called before artwork is loaded
		{
			return 0;
		}

		return host.row.type().getInt("escorts");
	}
	
	/*
	 * Publics
	 */
	public int bayIndex
	{
		get
		{
			return _bayIndex;
		}
	}

	public bool isLocked()
	{
		// Bay indexes start at 1, so a fleet size of 3 unlocks bays 1 to 3 and locks bay 4 onward.
		return _bayIndex > Game.CONTROLLER.context.getModule<FleetHubFleetSelector>().fleetSize;
	}

	public GameObject visual
	{
		get
		{
			return _bay;
		}
	}

	public BaseShip host
	{
		get
		{
			return _bay.GetComponentInChildren<BaseShip>();
		}
	}

	public void dispose()
	{
		_slotHost.dispose();
		foreach (FleetHubBaySlot i in _slotInters)
		{
			i.dispose();
		}
		foreach (FleetHubBaySlot e in _slotEscorts) 
		{
			e.dispose();
		}
	}
}
