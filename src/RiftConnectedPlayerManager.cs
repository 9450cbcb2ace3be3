/*
 * Tracks the players in a Rift room. It keeps one UI chicklet per connected user id and a kill
 * count per user, and it reassembles player serializations that arrive over Photon in chunks.
 * broadcastPlayer splits a user's serialized string into chunks sent as PART events, with the last
 * one sent as DONE. photonEvent appends the chunks per sender and deserializes the joined text
 * when DONE arrives. A late-join request makes this client resend its own player to the requester,
 * and the master also sends pylon and wave instructions. Connect events add chicklets for new user
 * ids, and disconnect events remove chicklets whose id has left the player list.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class RiftConnectedPlayerManager : IModule {
	
	private Dictionary<string, int> _killCount = new Dictionary<string, int>();
	
	private Dictionary<string, UIScreenBattleNew.ChickletPlayer> _chicklets =  new Dictionary<string, UIScreenBattleNew.ChickletPlayer>();
	private Dictionary<string, string> _serializationChunks = new Dictionary<string, string>();
	
	/// <summary>
	/// Splits into consecutive pieces of at most maxChunkSize characters: "ABCDE" with size 2
	/// yields "AB", "CD", "E", and an empty string yields nothing.
	/// </summary>
	private static IEnumerable<string> Chunkify(string str, int maxChunkSize)
	{
		for (int i = 0; i < str.Length; i += maxChunkSize)
			yield return str.Substring(i, Math.Min(maxChunkSize, str.Length - i));
	}

	
	public void start() {
		
		Game.CONTROLLER.contextRift.socket.PLAYER_CONNECTED += playerConnected;
		// Joining a room reuses playerConnected, so the joining client also gets chicklets for
		// players who were already present.
		Game.CONTROLLER.contextRift.socket.JOINED_ROOM += playerConnected;
		Game.CONTROLLER.contextRift.socket.PLAYER_DISCONNECTED += playerDisconnected;
		
		PhotonNetwork.OnEventCall += photonEvent;
		
		
		
		
	}
	
	
	
	public void playerConnected(object sender, EventArgs e) {
		
		// Scans the whole player list, and the ContainsKey check makes it add only ids not seen
		// before, announcing each one once.
		foreach (PhotonPlayer p in PhotonNetwork.playerList) {
			
			string id = p.customProperties["userid"] + "";
			if(!_chicklets.ContainsKey(id)) {
				createChickletFor(p);
				QuickNotifs.send(Stringuistics.get("RiftConnectedPlayerManager", "player_joined", new string[]{p.name}), false);
			}
		}
	}
	
	private void createChickletFor(PhotonPlayer p) {
		string id = p.customProperties["userid"] + "";
		
		// The colour is picked by Photon actor ID modulo four, e.g. ID 6 gives index 2, which is
		// blue.
		List<Color> colors = new List<Color>() { Color.green, Color.red, Color.blue, Color.cyan};
		_chicklets.Add(p.customProperties["userid"].ToString(), 
			Game.CONTROLLER.context.getModule<UIScreenBattleNew>().addRiftChickletFor(p, colors[p.ID % colors.Count]));
	}
	
	private void photonEvent(byte eventCode, object content, int senderId) {
		if(eventCode == RiftSocket.EVENT_SERIALIZATION_RECEIVED_PART || eventCode == RiftSocket.EVENT_SERIALIZATION_RECEIVED_DONE) {
			ExitGames.Client.Photon.Hashtable result = content as ExitGames.Client.Photon.Hashtable;
			
			string who = result["who"] + "";
			string part = result["part"] + "";
					
			// Chunks are buffered per "who" value, so streams from different users arriving at the
			// same time are kept apart.
			if(!_serializationChunks.ContainsKey(who)) {
				_serializationChunks[who] = string.Empty;
			}
			
			_serializationChunks[who] += part;
			
			if(eventCode == RiftSocket.EVENT_SERIALIZATION_RECEIVED_DONE) {
				// The text is deserialized only once the DONE chunk is appended, and the buffer is
				// then removed so a later broadcast from the same user starts empty.
				Game.MODEL.deserialze( _serializationChunks[who], true);
				_serializationChunks.Remove(who);
			}
		} else if (eventCode == RiftSocket.LATE_JOIN_REBROADCAST_REQUEST) {
			lateJoinRequest(senderId);
		}
	}
	
	private void lateJoinRequest(int senderId) {
		// Every client answers with its own player, addressed only to the requesting actor.
		broadcastPlayer(Game.ME, senderId);
		
		//Send all pylon locations.
		if(PhotonNetwork.isMasterClient) {
			BasePylon[] pylons = Game.CONTROLLER.context.getModule<PlayerManager>().gameObject.GetComponentsInChildren<BasePylon>();
			
			foreach(BasePylon p in pylons) {
				RiftAgent agent = p.GetComponent<RiftAgent>();
				
				ExitGames.Client.Photon.Hashtable item = new ExitGames.Client.Photon.Hashtable();
				// Key "0" names the instruction kind for terminals; the other keys describe the
				// pylon, including its rift id and owning player.
				item["0"] = "factory";
				item["type"] = "pylon";
				item["owner"] = Game.ME.id;
				item["player"] = Game.CONTROLLER.context.getModule<RiftIdManager>().idToPlayerId(agent.id);
				item["location"] = p.transform.localPosition;
				item["team"] = p.team;
				item["riftId"] = agent.id;
				
				Game.CONTROLLER.context.getModule<RiftInstructionrReceiver>().sendToTerminals(item, senderId);
			}
			
			
			ExitGames.Client.Photon.Hashtable wave = new ExitGames.Client.Photon.Hashtable();
			wave["0"] = "wave";
			wave["wave"] =  Game.CONTROLLER.context.getModule<RiftGameState>().wave;
			Game.CONTROLLER.context.getModule<RiftInstructionrReceiver>().sendToTerminals(wave, senderId);
			
			
		
		
		}
	}
	
	
	
	public void broadcastPlayer(User u, int to = -1) {
		string s = u.serializeForRift();
		List<string> _chunks = new List<string>();
		
		// 30000-character chunks: a 65000-character string goes out as 30000, 30000 and 5000
		// characters.
		foreach(string chunk in Chunkify(s, 30000)) {
			_chunks.Add(chunk);
		}

		for(int i = 0; i < _chunks.Count; i++) {
			string chunk = _chunks[i];
			
			ExitGames.Client.Photon.Hashtable item = new ExitGames.Client.Photon.Hashtable();
			item["who"] = u.id;
			item["part"] = chunk;
			
			// Only the final chunk uses the DONE code, e.g. with three chunks the codes sent are
			// PART, PART, DONE; an empty serialization sends no events.
			bool isDone = i == _chunks.Count-1;
			
			RaiseEventOptions options = new RaiseEventOptions();
			options.CachingOption = EventCaching.DoNotCache;
			// A target of -1 means all other players; any other value sends to that single actor.
			if(to == -1) {
				options.Receivers = ReceiverGroup.Others;
			} else {
				options.TargetActors = new int[]{to};
			}
			
			// Chunks are sent reliably, and the receiver concatenates them in arrival order.
			PhotonNetwork.RaiseEvent(isDone ? RiftSocket.EVENT_SERIALIZATION_RECEIVED_DONE : RiftSocket.EVENT_SERIALIZATION_RECEIVED_PART, item, true, options);
		}
	}
	
	public void gotKill(string userId) {
		// An unseen user starts at 0, so a first kill gives a count of 1.
		if(!_killCount.ContainsKey(userId)) {
			_killCount.Add(userId, 0);
		}
		
		_killCount[userId]++;
		if(_chicklets.ContainsKey(userId)) {
			_chicklets[userId].setKillCount(_killCount[userId]);
		}
	}
	
	public void setKillCount(string userId, int amount) {
		
		_killCount[userId] = amount;
		if(_chicklets.ContainsKey(userId)) {
			_chicklets[userId].setKillCount(_killCount[userId]);
			
			//Trick UITable into sorting them by kill count.
			_chicklets[userId].visual.name = (100000 - _killCount[userId]).ToString().PadLeft(6, '0');
			_chicklets[userId].tray.visual.GetComponentInChildren<UITable>().Reposition();
			
			
		}
	}
	
	public void playerDisconnected(object sender, EventArgs e) {
		bool updateRequired = false;	
		Tray t = null;
		List<string> ids = new List<string>();
		
		// A chicklet is kept only if its id matches the userid of someone still in the Photon
		// player list.
		foreach(KeyValuePair<string, UIScreenBattleNew.ChickletPlayer> pair in _chicklets) {
			string id = pair.Key;
			
			bool exists = false;
			foreach (PhotonPlayer p in PhotonNetwork.playerList) {
				string poss = p.customProperties["userid"] + "";
				if(id == poss) {
					exists = true;
					break;
				}
			}
			
			if(!exists) {
				updateRequired = true;
				UIScreenBattleNew.ChickletPlayer todie = pair.Value;
				t = todie.tray;
				todie.tray.removeChicklet(todie);
				ids.Add(id);
				
				QuickNotifs.send(Stringuistics.get("RiftConnectedPlayerManager", "player_left", new string[]{todie.name}), false);
			}
		}

		// afterFill runs once, on the tray of the last removed chicklet, and only if something was
		// removed.
		if(updateRequired && t != null) {	
			t.afterFill();
		}
		
		// Removal is deferred until after the loop because changing a Dictionary while enumerating
		// it throws.
		foreach(string id in ids) {
			_chicklets.Remove(id);
		}
	}
	
	public void syncKillCount() {
		ExitGames.Client.Photon.Hashtable ht = new ExitGames.Client.Photon.Hashtable();
		// Key "0" names the instruction; every other key is a user id mapped to that user's kill
		// count, sent to all terminals.
		ht["0"] = "kill_sync";
		foreach(KeyValuePair<string, int> pair in _killCount) {
			ht[pair.Key] = pair.Value;
		}
		
		Game.CONTROLLER.context.getModule<RiftInstructionrReceiver>().sendToTerminals(ht, -1);
		
	}
	
	public void dispose() {
		PhotonNetwork.OnEventCall -= photonEvent;
		Game.CONTROLLER.contextRift.socket.PLAYER_CONNECTED -= playerConnected;
		Game.CONTROLLER.contextRift.socket.JOINED_ROOM -= playerConnected;
		Game.CONTROLLER.contextRift.socket.PLAYER_DISCONNECTED -= playerDisconnected;
	}
}
