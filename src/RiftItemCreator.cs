/*
 * Sets up this client's side of a match: the master requests three pylons, and every client queues
 * its fleet's capital ships, undestroyed ships and crew with DeploymentManager.
 */
using UnityEngine;
using System.Collections.Generic;

public class RiftItemCreator : IModule 
{
	public RiftItemCreator()
	{
	}
	
	public void start()
	{

	}
	
	// create the items for the match
	public void createItems()
	{	
		if(PhotonNetwork.isMasterClient)
		{	
			float dist = 2f;
			// The three pylons sit on a circle of radius 200 at 120° spacing: (200,0,0),
			// (-100,0,173.2) and (-100,0,-173.2), since 86.6 is about 100·sin 60°. They are
			// requested as instructions, so the master creates them and they are replicated to the
			// other clients.
			Game.CONTROLLER.context.getModule<RiftItemFactory>().createPylonRift(Game.ME, new Vector3(dist*100,0,0), 0);
			Game.CONTROLLER.context.getModule<RiftItemFactory>().createPylonRift(Game.ME, new Vector3(dist*-50,0,dist*86.6f), 0);
			Game.CONTROLLER.context.getModule<RiftItemFactory>().createPylonRift(Game.ME, new Vector3(dist*-50,0,dist*-86.6f), 0);
		}
		
		// add the ships
		ParadigmRowSet set = Game.ME["capital_ship_joins"].where("fleet", Game.CONTROLLER.context.fleet.getInt("id"), "=");
		foreach(ParadigmRow row in set)
		{
			Game.CONTROLLER.context.getModule<DeploymentManager>().addShip( Game.ME["capital_ships"][row.getInt("capital_ship")] );
		}
		
		// Only rows with host_ship equal to 0 are taken, and the loop then skips any row whose
		// destroy_time is positive.
		ParadigmRowSet ships = Game.ME["ships"].where("fleet", System.Convert.ToInt32(Game.CONTROLLER.context.fleet["id"]), "=").where("host_ship", 0, "=");
		foreach(ParadigmRow row in ships)
		{
			if(System.Convert.ToInt32(row["destroy_time"]) > 0) continue;
			Game.CONTROLLER.context.getModule<DeploymentManager>().addShip( row );
		}
		
		// add the crew
		List<ParadigmRow> list = Game.ME["crew"].where("fleet", Game.CONTROLLER.context.fleet.getInt("id"), "=").sort("is_captain", true) as List<ParadigmRow>;
		foreach(ParadigmRow row in list)
		{
			Game.CONTROLLER.context.getModule<DeploymentManager>().addCrew( row );
		}
	}
	
	public void dispose()
	{
		
	}
}
