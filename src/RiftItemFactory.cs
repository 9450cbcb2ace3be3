/*
 * Builds instruction tables for creating objects, abilities, resurrection and craft cloning, and
 * sends each one to the master through sendToMaster. Nothing is created here; objects appear when
 * RiftInstructionProcessor runs the table. Key "0" names the instruction and "player" carries the
 * Photon player id that the master uses as the prefix of the allocated id.
 */
using UnityEngine;
using System.Collections;
using ExitGames.Client.Photon;
using Hashtable = ExitGames.Client.Photon.Hashtable;

public class RiftItemFactory : IModule
{
	public RiftItemFactory()
	{
	}
	
	public void start()
	{

	}
	
	private Vector3 stov(string s)
	{
		// This parses "x,y,z" into a Vector3, so "1,2.5,-3" gives (1, 2.5, -3); a string with
		// fewer than three parts throws.
		string[] r = s.Split(',');
		return new Vector3( System.Convert.ToSingle(r[0]), System.Convert.ToSingle(r[1]), System.Convert.ToSingle(r[2]));
	}

	/*
	 * * * * * * * * *
	 * Pylon Creation 
	 * * * * * * * * *
	*/
	
	public void createPylonRift(User owner, Vector3 location, int team = 0)
	{
		Hashtable h = new Hashtable();
		h["0"] = "factory";
		h["type"] = "pylon";
		h["owner"] = owner.id;
		h["player"] = PhotonNetwork.player.ID;
		
		h["location"] = location;
		h["team"] = team;
		
		Game.CONTROLLER.context.getModule<RiftInstructionrReceiver>().sendToMaster( h);
	}
	
	public void createShipGroupRift(ParadigmRow row, Vector3 location, int team = 0)
	{	
		Hashtable h = new Hashtable();
		h["0"] = "factory";
		h["type"] = "shipGroup";
		// The owner is the id of the object that holds the row's set, which the processor looks up
		// again as a "user".
		h["owner"] = row.rowSet.paradigmObject.id;
		h["shipId"] = row.getInt("id");
		h["location"] = location;
		h["team"] = team;
		h["player"] = PhotonNetwork.player.ID;
		
		Game.CONTROLLER.context.getModule<RiftInstructionrReceiver>().sendToMaster( h);
	}
	
	public void createCapShipRift(ParadigmRow capShip, ParadigmRow fleet, Vector3 location, int team = 0)
	{	
		Hashtable h = new Hashtable();
		h["0"] = "factory";
		h["type"] = "capShip";
		h["owner"] = capShip.rowSet.paradigmObject.id;
		h["shipId"] = capShip.getInt("id");
		h["fleetId"] = fleet.getInt("id");
		h["location"] = location;
		h["team"] = team;
		h["player"] = PhotonNetwork.player.ID;
		
		Game.CONTROLLER.context.getModule<RiftInstructionrReceiver>().sendToMaster( h);
	}
	
	public void instantiateAbilityRift(int typeId, int level, BaseItem creator = null, ParadigmRow rowCreator = null, BaseItem otherItem = null)
	{
		Hashtable h = new Hashtable();
		h["0"] = "ability";
		h["typeId"] = typeId;
		h["level"] = level;
		// Items are referenced by their RiftAgent id, because object references cannot cross the
		// network; a null item sends null.
		h["creator"] = creator == null ? null : creator.GetComponent<RiftAgent>().id;
		// rowToString turns a null row into an empty string, and stringToRow turns that back into
		// null.
		h["row"] = Game.CONTROLLER.context.getModule<RiftIdManager>().rowToString( rowCreator );
		h["otherItem"] = otherItem == null ? null : otherItem.GetComponent<RiftAgent>().id;
		h["player"] = PhotonNetwork.player.ID;
		
		Game.CONTROLLER.context.getModule<RiftInstructionrReceiver>().sendToMaster( h );
	}
	
	public void resurrectRift(GameObject g, float health)
	{
		BaseItem bi = g.GetComponent<BaseItem>();
		Hashtable h = new Hashtable();
		h["0"] = "resurrect";
		h["agent"] = bi.GetComponent<RiftAgent>().id;
		h["health"] = health;
		// The player is the prefix of the agent's id, so "3_17" gives 3, and the resurrected
		// object is allocated under the original owner rather than the sender.
		h["player"] = Game.CONTROLLER.context.getModule<RiftIdManager>().idToPlayerId( bi.GetComponent<RiftAgent>().id );
		
		Game.CONTROLLER.context.getModule<RiftInstructionrReceiver>().sendToMaster(h);
	}
	
	public void cloneCraftRift(ParadigmRow row, BaseCraft creator, float health)
	{
		Hashtable h = new Hashtable();
		h["0"] = "cloneCraft";
		h["row"] = Game.CONTROLLER.context.getModule<RiftIdManager>().rowToString( row );
		h["agent"] = creator == null ? null : creator.GetComponent<RiftAgent>().id;
		h["health"] = health;
		// The cast to object gives both branches of ?: one type; without a creator, the sender's
		// own player id is used.
		h["player"] = creator == null ? (object)PhotonNetwork.player.ID : Game.CONTROLLER.context.getModule<RiftIdManager>().idToPlayerId( creator.GetComponent<RiftAgent>().id );
		
		Game.CONTROLLER.context.getModule<RiftInstructionrReceiver>().sendToMaster(h);
	}
	
	public void dispose()
	{

	}
}
