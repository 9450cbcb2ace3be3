/*
 * Builds one FleetHubBay for each of the eight bays under the fleet selector's hub. It keys them
 * by their 1-based index and maps a tapped GameObject to its slot by asking each bay in turn. It
 * also owns the selection circle manager, which dispose cleans up along with every bay.
 */
using System.Collections.Generic;
using UnityEngine;

/*
 * I like the method of the other things doing their stuff, there are way fewer casts if so
 */
public class FleetHubBayManager : IModule
{
	public SelectionCircleManager circleManager;
	
	private Dictionary<int, FleetHubBay> _bays = new Dictionary<int, FleetHubBay>();

	public FleetHubBayManager()
	{
	}

	public void start()
	{
		GameObject hub = Game.CONTROLLER.contextFleet.getModule<FleetHubFleetSelector>().hub; 
		// Bays are numbered 1 to 8, matching the bay1..bay8 children and the index
		// FleetHubBay.isLocked compares with the fleet size.
		for (int i = 1; i <= 8; i++) 
		{
			GameObject bays = hub.transform.Find("fleetBays").gameObject;
			_bays[i] = new FleetHubBay(i, bays.transform.Find("bay" + i).transform.Find("fleetHubBay").gameObject);
		}

		circleManager = new SelectionCircleManager();
	}

	public FleetHubBaySlot getSlotByGameObject(GameObject o)
	{ 
		// Returns the first bay's match, or null if no bay owns the object.
		foreach (FleetHubBay b in _bays.Values)
		{
			FleetHubBaySlot f = b.getSlotByGameObject(o);
			if (f != null)
			{
				return f;
			}
		}
		return null;
	}

	public void dispose()
	{
		foreach (FleetHubBay b in _bays.Values)
		{
			b.dispose();
		}
		circleManager.disposeSelectionCircle();
	}
}
