using UnityEngine;
using System.Collections.Generic;
using ExitGames.Client.Photon;
using MiniJSON;

public class RiftIdManager : IModule
{
	// player id is first set retrieved from photon network, the object id for an object is this id + '_' and an auto incrementing number
	private Dictionary<int, int> _autoIncrement = new Dictionary<int, int>();
	
	// map of ids to objects
	private Dictionary<string, BaseItem> _map = new Dictionary<string, BaseItem>();
	
	public RiftIdManager()
	{
		
	}
	
	public void start()
	{

	}
	
	// generate object id
	public string allocate(int playerId, BaseItem toItem)
	{
		if(!_autoIncrement.ContainsKey(playerId))
		{
			_autoIncrement[playerId] = 0;
		}
		int next = _autoIncrement[playerId];
		_autoIncrement[playerId] ++;
		
		string id = playerId + "_" + next;
		_map[id] = toItem;
		
		return id;
	}
	
	// get the player id part of the id
	public int idToPlayerId(string id)
	{
		string playerId = id.Split('_')[0];
		return System.Convert.ToInt32(playerId);
	}
	
	// assign an id to a unit, generally terminals are allocating thier own ones
	public void assign(string id, BaseItem item)
	{
		_map[id] = item;
	}
	
	// get a BaseItem
	public BaseItem lookUp(string id)
	{
		if(_map.ContainsKey(id) == false)
		{
			return null;
		}
		return _map[id];
	}
	
	public void dispose()
	{
	}
	
	// turn a ParadigmRow into a string
	public string rowToString(ParadigmRow row)
	{
		if(row == null) return string.Empty;
		
		Dictionary<string,object> o = new Dictionary<string, object>();
		o["oid"] = row.rowSet.paradigmObject.id;
		o["otype"] = row.rowSet.paradigmObject.type;
		o["rs"] = row.rowSet.name;
		
		string i = string.Empty;
		foreach(KeyValuePair<string, ParadigmRow>pair in row.rowSet.rows)
		{
			if(pair.Value == row){
				i = pair.Key;
				break;
			}
		}
		o["i"] = i;
				
		return Json.Serialize(o);
	}
	
	// turn a string into a ParadigmRow
	public ParadigmRow stringToRow(string s)
	{
		if(s == string.Empty) return null;
		
		Dictionary<string, object> o = Json.Deserialize(s) as Dictionary<string, object>;
		ParadigmObject po = Game.MODEL.get(o["oid"]+string.Empty, o["otype"]+string.Empty);
		ParadigmRowSet prs = po.getRowSet(o["rs"]+string.Empty);
		return prs.get(o["i"]+string.Empty);
	}
}
