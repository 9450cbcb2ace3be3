using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AI;

/// <summary>
/// Lines up a fleet's host ships and capital ships in rows SPACING apart around where they are, each keeping its
/// height; interceptors and escorts follow their host ship on their own.
/// </summary>
public class FleetOrganizer
{
	private const float SPACING = 120f;

	public FleetOrganizer(GameObject fleet)
	{
		List<BaseCraft> hosts = fleet.GetComponent<BaseFleet>().shipsInFleet.FindAll(c => c is BaseShip || c is BaseCapitalShip);
		if (hosts.Count == 0) return;
		Vector3 centre = Vector3.zero;
		foreach (BaseCraft craft in hosts) centre += craft.transform.position / hosts.Count;
		int cols = Mathf.CeilToInt(Mathf.Sqrt(hosts.Count));
		int rows = (hosts.Count + cols - 1) / cols;
		for (int i = 0; i < hosts.Count; i++)
		{
			Vector3 p = centre + new Vector3((i % cols - (cols - 1) / 2f) * SPACING, 0f, ((rows - 1) / 2f - i / cols) * SPACING);
			p.y = hosts[i].transform.position.y;
			NavMeshAgent agent = hosts[i].GetComponent<NavMeshAgent>();
			if (agent != null) agent.Warp(p);
			else hosts[i].transform.position = p;
		}
	}
}
