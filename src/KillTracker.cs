/*
 * Counts kills made by the local player's craft. start subscribes to the destroyed-item event, and
 * each qualifying kill increments a count per row set name and row id. serializeAndPurge hands the
 * counts out as JSON and starts over. dispose detaches the handler, so start must run before it.
 */
using System;
using System.Collections.Generic;

public class KillTracker : IModule{

	Dictionary <string, Dictionary <int,int>> _database = new Dictionary <string, Dictionary <int,int>>();
	DestroyedItemTracker _listensTo;

	public void start () {
		_listensTo = Game.CONTROLLER.context.getModule<DestroyedItemTracker>();
		_listensTo.ITEM_DESTROYED += new EventHandler<DestroyedItemTracker.ItemDestroyedEventArgs>(itemDestroyed);
	}

	void itemDestroyed (object sender, DestroyedItemTracker.ItemDestroyedEventArgs e) {

		if (e.byWho != null && e.byWho is BaseCraft) {
			ParadigmRow type = (e.byWho as BaseCraft).row;
			// Only rows whose row set belongs to Game.ME count. Two kills by row id 7 of set ships
			// leave _database["ships"][7] at 2.
			if (type != null && type.rowSet.paradigmObject == Game.ME) {
				int id = type.getInt("id");
				if (!_database.ContainsKey(type.rowSet.name)) {
					_database [type.rowSet.name] = new Dictionary <int,int> ();
				}
				if (!_database [type.rowSet.name].ContainsKey (id)) {
					_database [type.rowSet.name] [id] = 0;
				}
				_database [type.rowSet.name] [id]++;


			}
		}
	}

	string serialize () {
		
		return MiniJSON.Json.Serialize (_database);
	}

	void purge () {
		_database = new Dictionary <string, Dictionary <int, int>>();
	}

	public string serializeAndPurge () {
		string db = serialize ();
		purge ();
		return db;
	}

	public void dispose () {
		// A new delegate for the same method on the same instance compares equal, so this removes
		// the one added in start.
		_listensTo.ITEM_DESTROYED -= new EventHandler<DestroyedItemTracker.ItemDestroyedEventArgs>(itemDestroyed);
		_listensTo = null;
	}

}
