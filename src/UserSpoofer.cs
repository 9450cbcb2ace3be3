/*
 * Copies one user's fleet data into another User record in the local model, so ships that belong
 * elsewhere can be shown and fought locally. The first constructor parses a JSON list of ships,
 * each carrying its interceptors and escorts, and writes the fleet, ship and interceptor rows
 * itself. The second asks the server for the spoofed user's fleet view and, when the answer
 * arrives, copies every row of the listed row sets across. Both can first empty those row sets on
 * the target. unloadFleet resets the whole target User and asks the server to reload the player's
 * own data.
 */
using UnityEngine;
using MiniJSON;
using System.Collections.Generic;

//----------------------------------------------------------------------------------------
// UserSpoofer. Grab another users ships and display them in your area. Use for defense pylon
// and simulated attacks.
// 
//----------------------------------------------------------------------------------------

public class UserSpoofer {
	/// <summary>
	/// User record that receives every written row. It is looked up by id in the model, so the cast
	/// gives null if the model holds no such User.
	/// </summary>
	private User _targetUser;
	private Dictionary<string, List<int>> initialData;
	private string _targetFleet; // fleet to load
	private string _spoofFleet; // Fleet to load my ships into
	private string _spoofUser; // User id of my alter ego
	private List<object> _ships; 	//fleet ml from enemy base
	private System.Action _callback;

	/// <summary>
	/// Row sets cleared by resetData and copied by loadFleet. The one list serves both, so a reset
	/// and a copy cover the same tables.
	/// </summary>
	private  string[] _rowsToLoad = new string[] {
		"fleets",
		"ships",
		"interceptors",
		"crew",
		"capital_ships",
		"capital_ship_joins",
		"capital_ship_active",
		"capital_ship_weapons",
		"capital_ship_plating",
		"capital_ship_passives",
		"capital_ship_defense",
		"fleet_slots"
	};


	/** ML Constructor load a ship face from enemy ML **/
	public UserSpoofer(string ml, string userid = "-92", string targetFleet = "1", bool resetUser = true)	{
		// Here the same id is both the looked-up target and the object_id written on each row.
		_targetFleet = targetFleet;
		_targetUser = Game.MODEL.get(userid) as User;
		_spoofUser = userid;
		
		initialData = new Dictionary<string, List<int>>();

		if (resetUser){
			resetData();
		}

		// Expected to be a JSON array of ship objects; the cast yields null for any other shape.
		_ships = Json.Deserialize(ml) as List<object>;

		// The fleet row goes in before the ships that refer to it through their fleet field.
		createFleet();
		createShipGroups();
	}
	
	public UserSpoofer(string spoofUserId, string spoofFleetId, string targetUserId, string targetFleetId = "1", bool resetUser = true, System.Action callback = null ){
		_targetFleet = targetFleetId;
		_spoofUser = spoofUserId;
		_spoofFleet = spoofFleetId;
		_callback = callback;

		initialData = new Dictionary<string, List<int>>();
		_targetUser = Game.MODEL.get(targetUserId) as User;


		if(resetUser){
			resetData();
		}
		// loadFleet runs as the server callback, so rows are copied only after this request
		// completes.
		Game.CONTROLLER.server.GetViewFleet(_spoofUser, loadFleet);
	}

	private void resetData(){
		for (int i=0; i<_rowsToLoad.Length; i++) {
			// Empties each listed row set on the target, in list order, before any new rows are
			// written.
			_targetUser[_rowsToLoad[i]].reset();
		}
	}
	/** Create the group of ships for this spoofed fleet. **/
	private void createFleet(){
		Dictionary<string, object> columns = new Dictionary<string, object>();
		Dictionary<string, object> newValues = new Dictionary<string, object>();
		
		columns["object"] = "user";
		columns["object_id"] = _spoofUser;
		columns["row_set"] = "fleets";
		columns["key"] = _targetFleet;
		// The fleet id and name both derive from the target fleet: for "1" the row gets id "1" and
		// name "Fleet1".
		newValues["id"] = _targetFleet.ToString();
		newValues["name"] = "Fleet" + _targetFleet;
		_targetUser.update(columns, newValues);
	}
	
	/* In this snippet we create groups in this order:
    * ship
		* interceptors
		* escorts
   */
	/** Depending on which we receive, make UserModel rows. **/

	private void createShipGroups(){
		// Ships and escorts share shipID, while interceptors count separately. For two battle
		// ships that each have two interceptors and one escort, the order is: ship 1, interceptors
		// 1 and 2, escort ship 2, then ship 3, interceptors 3 and 4, escort ship 4.
		int shipID = 1;
		int interceptorID = 1;
		
		//iterate on battle ships    
		foreach (Dictionary<string, object> battleShip in _ships) {
			Dictionary<string, object> columns = new Dictionary<string, object>();
			Dictionary<string, object> newValues = new Dictionary<string, object>();
			// Keeps this battle ship's id so its interceptors and escorts can name it as host_ship
			// after shipID has moved on.
			int currentId = shipID;
			
			columns["object"] = "user";
			columns["object_id"] = _spoofUser;
			columns["row_set"] = "ships";
			columns["key"] = shipID.ToString();
			
			newValues["id"] = shipID.ToString();
			newValues["level"] = battleShip["level"];
			newValues["ability_upgrade"] = battleShip["ability_upgrade"];
			newValues["type"] = battleShip["type"];
			// Only battle ships get a fleet value; escort rows carry host_ship instead.
			newValues["fleet"] = _targetFleet;
			shipID ++;
			
			_targetUser.update(columns, newValues);

			//intercetors
			List<object> interceptors = battleShip["ints"] as List<object>;
			foreach (Dictionary<string, object> battleInteceptor  in interceptors) {
				columns = new Dictionary<string, object>();
				newValues = new Dictionary<string, object>();
				
				columns["object"] = "user";
				columns["object_id"] = _spoofUser;
				columns["row_set"] = "interceptors";
				columns["key"] = interceptorID.ToString();
				
				newValues["id"] = interceptorID.ToString();
				newValues["type"] = battleInteceptor["type"];
				newValues["upgrade"] = battleInteceptor["upgrade"];
				newValues["fuses"] = battleInteceptor["fuses"];
				newValues["host_ship"] = currentId;
				
				interceptorID ++;
				
				_targetUser.update(columns, newValues);
			}
			
			//escortss
			List<object> escorts = battleShip["escorts"] as List<object>;
			foreach (Dictionary<string, object> battleEscort in escorts) {
				columns = new Dictionary<string, object>();
				newValues = new Dictionary<string, object>();
				
				columns["object"] = "user";
				columns["object_id"] = _spoofUser;
				columns["row_set"] = "ships";
				columns["key"] = shipID.ToString();
				
				newValues["id"] = shipID.ToString();
				newValues["type"] = battleEscort["type"];
				newValues["level"] = battleEscort["level"];
				newValues["host_ship"] = currentId;
				shipID++;
				_targetUser.update(columns, newValues);
			}
			

		}
	}

	/// <summary>
	/// Reads the spoof user's rows from the model, which the completed server request is expected
	/// to have filled. Each row is rewritten under the target user's id with a matching key.
	/// </summary>
	private void loadFleet(ServerRequest r){ 
		User userB = Game.MODEL.get(_spoofUser) as User;

		int spoofFleetId = System.Convert.ToInt32(_spoofFleet);

		//for each table...
		for (int i=0; i<_rowsToLoad.Length; i++) {	
			foreach( ParadigmRow row in userB[_rowsToLoad[i]] ){
				Dictionary<string, object> columns = new Dictionary<string, object>();
				columns["object"] = "user";
				columns["object_id"] = _targetUser.id.ToString();
				columns["row_set"] = _rowsToLoad[i];


				// fleet_slots rows have no single id, so their key is the fleet_id and type values
				// joined with a pipe; every other set keys on id.
				if(_rowsToLoad[i] == "fleet_slots"){
					columns["key"] = row["fleet_id"] + "|" + row["type"];
				}else{
					columns["key"] = row["id"].ToString();
				}
				// The row's native data goes in unchanged as the new values.
				_targetUser.update(columns, row.nativeData );
			}
		}

		if(_callback != null){
	 		_callback();
		}
	
	}
	/// <summary>
	/// Drops every row of the target, not just the copied sets, and GetMe then rebuilds the
	/// player's data. CB is passed on as that request's callback.
	/// </summary>
	public void unloadFleet(System.Action<ServerRequest> CB = null){
		_targetUser.reset();
	
		//RELOAD USER TABLES
		Game.CONTROLLER.server.GetMe(CB, true);
	}
}
