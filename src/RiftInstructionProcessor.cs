/*
 * Runs the networked instructions stored in a Photon Hashtable, whose key "0" names the action, on
 * the master client and on the other clients (the "terminals"). For instructions that create
 * objects, the master builds the object first and allocates an id for it through RiftIdManager. It
 * writes that id into the same table under "riftId", or under "ids" for ship groups, and forwards
 * the table with RiftInstructionrReceiver.sendToTerminals. Terminals then repeat the same creation
 * and register their copy under the id they were sent, so each client maps a shared id to its own
 * local object. Some branches, such as ability and pylonHeal, do nothing on terminals.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using ExitGames.Client.Photon;

public class RiftInstructionProcessor 
{
	// process the instructions
	public static void run(ExitGames.Client.Photon.Hashtable _h, bool _asMaster)
	{
		// Key "0" holds the instruction name; a name that matches no branch is ignored without
		// error.
		string instruction = System.Convert.ToString(_h["0"]);
		if(instruction == "factory")
		{
			runFactory(_h, _asMaster);
		}
		else if(instruction == "ability")
		{
			runAbility(_h, _asMaster);
		}
		else if(instruction == "resurrect")
		{
			runResurrect(_h, _asMaster);
		}
		else if(instruction == "cloneCraft")
		{
			runCloneCraft(_h, _asMaster);
		}
		else if(instruction == "pylonHeal")
		{
			runPylonHeal(_h, _asMaster);
		}
		else if(instruction == "wave")
		{
			runWave(_h, _asMaster);
		}
		else if(instruction == "kill_sync")
		{
			runKillSync(_h, _asMaster);
		}
	}
	
	private static void runKillSync(ExitGames.Client.Photon.Hashtable _h, bool _asMaster)
	{
		// Every key other than "0" is read as a player key whose value is that player's kill
		// count, so the table is a flat map of players to counts next to the instruction name.
		foreach(DictionaryEntry pair in _h)
		{
			if(pair.Key.ToString() == "0") continue;
			
			Game.CONTROLLER.context.getModule<RiftConnectedPlayerManager>().setKillCount(pair.Key.ToString(), System.Convert.ToInt32(pair.Value));
		}
	}
	
	private static void runWave(ExitGames.Client.Photon.Hashtable _h, bool _asMaster)
	{
		// The wave number is overwritten with the received value without being compared to the
		// current one.
		Game.CONTROLLER.context.getModule<RiftGameState>().wave = System.Convert.ToInt32(_h["wave"]);
	}
	
	private static void runPylonHeal(ExitGames.Client.Photon.Hashtable _h, bool _asMaster)
	{
		// Only the master heals; a terminal that receives this instruction does nothing.
		if(_asMaster)
		{
			int amount = System.Convert.ToInt32(_h["amount"]);
			
			BasePylon p = null;
			BasePylon[] pylons = Game.CONTROLLER.context.getModule<PlayerManager>().gameObject.GetComponentsInChildren<BasePylon>();
			// This loop picks the pylon that is not destroyed and has the least plating left. The
			// comparison is strict, so on a tie the first one found is kept: with plating 40, 10,
			// 10 the second pylon wins.
			foreach(BasePylon pylon in pylons)
			{
				if(pylon.vitals.isDestroyed) continue;
				
				if(p == null || pylon.vitals.platingRemaining < p.vitals.platingRemaining)
				{
					p = pylon;
				}
			}
			
			// If no pylons exist, or all of them are destroyed, p stays null and the heal amount
			// is dropped.
			if(p != null)
			{
				p.vitals.restorePlating(amount);
			}
		}
	}
	
	private static void runResurrect(ExitGames.Client.Photon.Hashtable _h, bool _asMaster)
	{
		string agentId = System.Convert.ToString(_h["agent"]);
		// The agent id is resolved to this client's own copy of the dead agent, and that copy's
		// team is given to the resurrected object at the end.
		GameObject agentGO = (Game.CONTROLLER.context.getModule<RiftIdManager>().lookUp(agentId) as Component).gameObject;
		float health = System.Convert.ToSingle(_h["health"]);
		int pid = System.Convert.ToInt32(_h["player"]);

		GameObject go = Game.CONTROLLER.context.getModule<ItemFactory>().resurrect (agentGO, health);
		// Returning here on the master also skips allocation and forwarding, so terminals never
		// receive this resurrection.
		if(go == null) return;
		
		if(_asMaster)
		{
			// pid comes from the table; resurrectRift fills it from the prefix of the old agent's
			// id, so the new id keeps the original owner prefix.
			string id = Game.CONTROLLER.context.getModule<RiftIdManager>().allocate( pid, go.GetComponent<BaseItem>() );
			_h["riftId"] = id;
			// The whole incoming table is forwarded with "riftId" added, and terminals run this
			// same method with _asMaster false.
			Game.CONTROLLER.context.getModule<RiftInstructionrReceiver>().sendToTerminals( _h );
			
			go.AddComponent<RiftAgent>().id = id;
		}
		else 
		{
			// Terminals reuse the master's id rather than allocating one, which keeps ids
			// identical across clients; this depends on the table having passed through the master
			// branch first.
			Game.CONTROLLER.context.getModule<RiftIdManager>().assign( _h["riftId"] as string, go.GetComponent<BaseItem>() );
			go.AddComponent<RiftAgent>().id = _h["riftId"] as string;
		}
		
		go.GetComponent<BaseItem>().team = agentGO.GetComponent<BaseItem>().team;
	}
	
	private static void runCloneCraft(ExitGames.Client.Photon.Hashtable _h, bool _asMaster)
	{
		float health = System.Convert.ToSingle(_h["health"]);
		int pid = System.Convert.ToInt32(_h["player"]);

		BaseCraft creator = (BaseCraft)Game.CONTROLLER.context.getModule<RiftIdManager>().lookUp(System.Convert.ToString(_h["agent"]));
		
		// The row arrives as the JSON reference made by rowToString; an empty string gives a null
		// row.
		ParadigmRow row = Game.CONTROLLER.context.getModule<RiftIdManager>().stringToRow( System.Convert.ToString(_h["row"]) );
		
		GameObject go = Game.CONTROLLER.context.getModule<ItemFactory>().cloneCraft(row, creator, health);
		if(go == null) return;
		
		if(_asMaster)
		{
			string id = Game.CONTROLLER.context.getModule<RiftIdManager>().allocate( pid, go.GetComponent<BaseItem>()  );
			_h["riftId"] = id;
			Game.CONTROLLER.context.getModule<RiftInstructionrReceiver>().sendToTerminals( _h );
			
			go.AddComponent<RiftAgent>().id = id;
		}
		else 
		{
			Game.CONTROLLER.context.getModule<RiftIdManager>().assign( _h["riftId"] as string, go.GetComponent<BaseItem>() );
			go.AddComponent<RiftAgent>().id = _h["riftId"] as string;
		}
		
		// The clone takes the creator's team, set after the id is registered.
		go.GetComponent<BaseItem>().team = creator.team;
	}
	
	private static void runAbility(ExitGames.Client.Photon.Hashtable _h, bool _asMaster)
	{
		int typeId = System.Convert.ToInt32(_h["typeId"]);
		int level = System.Convert.ToInt32(_h["level"]);
		
		BaseItem creator = Game.CONTROLLER.context.getModule<RiftIdManager>().lookUp(System.Convert.ToString(_h["creator"]));
		BaseItem other = Game.CONTROLLER.context.getModule<RiftIdManager>().lookUp(System.Convert.ToString(_h["otherItem"]));
		
		ParadigmRow row = Game.CONTROLLER.context.getModule<RiftIdManager>().stringToRow(System.Convert.ToString(_h["row"]));
		
		int pid = System.Convert.ToInt32(_h["player"]);
		
		// only executed as master
		if(_asMaster)
		{
			// Terminals run the lookups above but create no ability; the ability is instantiated
			// only on the master.
			Game.CONTROLLER.context.getModule<AbilityCore>().instantiateAbility(typeId, level, creator, row, other, true);
		}
	}
	
	private static void runFactory(ExitGames.Client.Photon.Hashtable _h, bool _asMaster)
	{
		string type = System.Convert.ToString(_h["type"]);
		if(type == "pylon")
		{
			// The location travels as a Vector3 value in the table and is cast back directly.
			Vector3 location = (Vector3)_h["location"];
			User owner = Game.MODEL.get(System.Convert.ToString(_h["owner"]), "user") as User;
			GameObject go = Game.CONTROLLER.context.getModule<ItemFactory>().createPylon(owner, location);
			// The team comes from the table and is set on both master and terminals.
			go.GetComponentInChildren<BaseItem>().team = System.Convert.ToInt32(_h["team"]);
			int pid = System.Convert.ToInt32(_h["player"]);
			
			if(_asMaster)
			{
				string id = Game.CONTROLLER.context.getModule<RiftIdManager>().allocate(pid, go.GetComponent<BaseItem>());
				_h["riftId"] = id;
				Game.CONTROLLER.context.getModule<RiftInstructionrReceiver>().sendToTerminals( _h);
				
				go.AddComponent<RiftAgent>().id = id;
			}
			else
			{
				Game.CONTROLLER.context.getModule<RiftIdManager>().assign( _h["riftId"] as string, go.GetComponent<BaseItem>() );
				go.AddComponent<RiftAgent>().id = _h["riftId"] as string;
			}
		}
		else if(type == "shipGroup")
		{	
			// Ship groups and capital ships are dropped outside the game phase; pylons are not
			// checked.
			if(Game.CONTROLLER.context.getModule<RiftState>().isGame() == false)
			{
				return;
			}
			
			User owner = Game.MODEL.get(System.Convert.ToString(_h["owner"]), "user") as User;
			int shipId = System.Convert.ToInt32(_h["shipId"]);
			Vector3 location = (Vector3)_h["location"];
			int team = System.Convert.ToInt32(_h["team"]);
			int pid = System.Convert.ToInt32(_h["player"]);
			
			// shipId indexes into the owner's "ships" rows, so the id must exist in the owner's
			// model on every client.
			List<GameObject> list = Game.CONTROLLER.context.getModule<ItemFactory>().createShipGroup(owner["ships"][shipId], location, false, true);
			
			if(_asMaster)
			{
				// The master allocates one id per created object, in list order, and sends them
				// all as a string array under "ids".
				List<string> ids = new List<string>();
				foreach(GameObject go in list)
				{
					string id = Game.CONTROLLER.context.getModule<RiftIdManager>().allocate(pid, go.GetComponent<BaseItem>());
					ids.Add(id);
					go.GetComponentInChildren<BaseItem>().team = team;
				
					go.AddComponent<RiftAgent>().id = id;
				}
				
				_h["ids"] = ids.ToArray();
				
				Game.CONTROLLER.context.getModule<RiftInstructionrReceiver>().sendToTerminals( _h);
			}
			else
			{
				// Terminals pair ids with objects by position, so createShipGroup must produce the
				// same objects in the same order on every client; idArray[i] is the master's id
				// for the i-th object.
				string[] idArray = _h["ids"] as string[];
				int i = 0;
				foreach(GameObject go in list)
				{
					Game.CONTROLLER.context.getModule<RiftIdManager>().assign( idArray[i], go.GetComponent<BaseItem>() );
					go.AddComponent<RiftAgent>().id = idArray[i];
					go.GetComponentInChildren<BaseItem>().team = team;
					
					i ++;
				}
			}
			
			// track
			Game.CONTROLLER.context.getModule<RiftMetrics>().deployedGroup(owner.id);
		}
		else if(type == "capShip")
		{
			if(Game.CONTROLLER.context.getModule<RiftState>().isGame() == false)
			{
				return;
			}
			
			string ownerId = System.Convert.ToString(_h["owner"]);
			int shipId = System.Convert.ToInt32(_h["shipId"]);
			int fleetId = System.Convert.ToInt32(_h["fleetId"]);
			Vector3 location = (Vector3)_h["location"];
			int team = System.Convert.ToInt32(_h["team"]);
			
			User owner = Game.MODEL.get(ownerId, "user") as User;
			// The capital ship and fleet are looked up by the indexes sent in the table, within
			// the owner's own rows.
			ParadigmRow captialShip = owner["capital_ships"][shipId];
			ParadigmRow fleet = owner["fleets"][fleetId];
			int pid = System.Convert.ToInt32(_h["player"]);
			
			GameObject go = Game.CONTROLLER.context.getModule<ItemFactory>().createCapitalShip(captialShip, fleet, location, false, false, true);
			go.GetComponentInChildren<BaseItem>().team = team;
			
			if(_asMaster)
			{
				string id = Game.CONTROLLER.context.getModule<RiftIdManager>().allocate(pid, go.GetComponent<BaseItem>());
				_h["riftId"] = id;
				Game.CONTROLLER.context.getModule<RiftInstructionrReceiver>().sendToTerminals( _h);
				
				go.AddComponent<RiftAgent>().id = id;
			}
			else
			{
				Game.CONTROLLER.context.getModule<RiftIdManager>().assign( _h["riftId"] as string, go.GetComponent<BaseItem>() );
				go.AddComponent<RiftAgent>().id = _h["riftId"] as string;
			}
			
			// track
			Game.CONTROLLER.context.getModule<RiftMetrics>().deployedGroup(owner.id );
		}
	}
}
