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
		h[(object)"0"] = "factory";
		h[(object)"type"] = "pylon";
		h[(object)"owner"] = owner.id;
		h[(object)"player"] = PhotonNetwork.player.ID;
		
		h[(object)"location"] = location;
		h[(object)"team"] = team;
		
		Game.CONTROLLER.context.getModule<RiftInstructionrReceiver>().sendToMaster( h);
	}
	
	public void createShipGroupRift(ParadigmRow row, Vector3 location, int team = 0)
	{	
		Hashtable h = new Hashtable();
		h[(object)"0"] = "factory";
		h[(object)"type"] = "shipGroup";
		h[(object)"owner"] = row.rowSet.paradigmObject.id;
		h[(object)"shipId"] = row.getInt("id");
		h[(object)"location"] = location;
		h[(object)"team"] = team;
		h[(object)"player"] = PhotonNetwork.player.ID;
		
		Game.CONTROLLER.context.getModule<RiftInstructionrReceiver>().sendToMaster( h);
	}
	
	public void createCapShipRift(ParadigmRow capShip, ParadigmRow fleet, Vector3 location, int team = 0)
	{	
		Hashtable h = new Hashtable();
		h[(object)"0"] = "factory";
		h[(object)"type"] = "capShip";
		h[(object)"owner"] = capShip.rowSet.paradigmObject.id;
		h[(object)"shipId"] = capShip.getInt("id");
		h[(object)"fleetId"] = fleet.getInt("id");
		h[(object)"location"] = location;
		h[(object)"team"] = team;
		h[(object)"player"] = PhotonNetwork.player.ID;
		
		Game.CONTROLLER.context.getModule<RiftInstructionrReceiver>().sendToMaster( h);
	}
	
	public void instantiateAbilityRift(int typeId, int level, BaseItem creator = null, ParadigmRow rowCreator = null, BaseItem otherItem = null)
	{
		Hashtable h = new Hashtable();
		h[(object)"0"] = "ability";
		h[(object)"typeId"] = typeId;
		h[(object)"level"] = level;
		h[(object)"creator"] = creator == null ? null : creator.GetComponent<RiftAgent>().id;
		h[(object)"row"] = Game.CONTROLLER.context.getModule<RiftIdManager>().rowToString( rowCreator );
		h[(object)"otherItem"] = otherItem == null ? null : otherItem.GetComponent<RiftAgent>().id;
		h[(object)"player"] = PhotonNetwork.player.ID;
		
		Game.CONTROLLER.context.getModule<RiftInstructionrReceiver>().sendToMaster( h );
	}
	
	public void resurrectRift(GameObject g, float health)
	{
		BaseItem bi = g.GetComponent<BaseItem>();
		Hashtable h = new Hashtable();
		h[(object)"0"] = "resurrect";
		h[(object)"agent"] = bi.GetComponent<RiftAgent>().id;
		h[(object)"health"] = health;
		h[(object)"player"] = Game.CONTROLLER.context.getModule<RiftIdManager>().idToPlayerId( bi.GetComponent<RiftAgent>().id );
		
		Game.CONTROLLER.context.getModule<RiftInstructionrReceiver>().sendToMaster(h);
	}
	
	public void cloneCraftRift(ParadigmRow row, BaseCraft creator, float health)
	{
		Hashtable h = new Hashtable();
		h[(object)"0"] = "cloneCraft";
		h[(object)"row"] = Game.CONTROLLER.context.getModule<RiftIdManager>().rowToString( row );
		h[(object)"agent"] = creator == null ? null : creator.GetComponent<RiftAgent>().id;
		h[(object)"health"] = health;
		h[(object)"player"] = creator == null ? (object)PhotonNetwork.player.ID : Game.CONTROLLER.context.getModule<RiftIdManager>().idToPlayerId( creator.GetComponent<RiftAgent>().id );
		
		Game.CONTROLLER.context.getModule<RiftInstructionrReceiver>().sendToMaster(h);
	}
	
	public void dispose()
	{

	}
}
