/*
 * Feeds fleets and NPC users into two callbacks given by the caller. One frame after construction,
 * setUp hooks RiftState's NPC_LOADED and Photon events and hands the context's own fleet to the
 * fleet callback. Each serialization-done event leads, after a short delay, to each remote
 * player's fleet, found from its userid and fleet custom properties, being handed on once per
 * Photon player ID. When NPCs load, each distinct owner id in the current tier's wave data is
 * looked up as a user and handed to the user callback.
 */
using System;
using System.Collections.Generic;
using MiniJSON;

public class RiftPassiveInstantiator
{
	private RiftState _riftState;
	private Action<User> _addForUser;
	private Action<ParadigmRow> _addForFleet;
	private HashSet<int> _syncedPlayers = new HashSet<int>();

	public RiftPassiveInstantiator(Action<User> addForUser, Action<ParadigmRow> addForFleet)
	{
		_addForUser = addForUser;
		_addForFleet = addForFleet;
		// Setup waits one frame; no events are hooked until it runs.
		Game.SINGLETON.WaitOneFrame(setUp);
	}

	private void setUp()
	{
		_riftState = Game.CONTROLLER.context.getModule<RiftState>();
		_riftState.NPC_LOADED += npcsLoaded;
		_addForFleet(Game.CONTROLLER.context.fleet);
		PhotonNetwork.OnEventCall += photonEvent;
	}

	public void dispose()
	{
		_riftState.NPC_LOADED -= npcsLoaded;
		_riftState = null;
		PhotonNetwork.OnEventCall -= photonEvent;
	}

	private void photonEvent(byte eventCode, object content, int senderId)
	{
		if (eventCode == RiftSocket.EVENT_SERIALIZATION_RECEIVED_DONE)
		{
			// The sync runs 0.1 seconds later, not inside the event handler.
			Game.SINGLETON.DelayedCallback(sync, 0.1f);
		}
	}

	private void sync()
	{
		foreach (PhotonPlayer p in PhotonNetwork.playerList)
		{
			if (p.isLocal || _syncedPlayers.Contains(p.ID))
			{
				continue;
			}

			string userId = p.customProperties["userid"] + "";
			int fleetId = Convert.ToInt32(p.customProperties["fleet"]);
			User user = Game.MODEL.get(userId, "user") as User;

			ParadigmRow fleet = user["fleets"][fleetId];

			// A player is marked synced only once its fleet resolves, so one whose fleet is still
			// missing is tried again on the next done event.
			if (fleet != null)
			{
				_syncedPlayers.Add(p.ID);
				_addForFleet(fleet);
			}
		}
	}

	public void npcsLoaded()
	{
		List<int> deployed = getEnemiesInRift();
		
		foreach (int npc in deployed)
		{
			User user = Game.MODEL.get(npc + "", "user") as User;
			_addForUser(user);
		}
	}

	private List<int> getEnemiesInRift()
	{
		List<int> result = new List<int>();
		string waveRaw = TypeSelect.select("rift_tiers", Game.CONTROLLER.contextRift.riftSettings.tier).getString("wave_data", false);
		List<object> waveData = Json.Deserialize(waveRaw) as List<object>;

		foreach (object roundWG in waveData)
		{
			List<object> roundData = roundWG as List<object>;

			foreach(object o in roundData)
			{
				// Each entry in a round is a list whose first element is the owner id; repeats
				// across rounds are skipped, keeping first-seen order.
				int owner = Convert.ToInt32((o as List<object>)[0]);

				if(!result.Contains(owner))
				{
					result.Add(owner);
				}
			}
		}

		return result;
	}
}
