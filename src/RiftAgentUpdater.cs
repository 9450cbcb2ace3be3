/*
 * Collects agent state and agent messages between timer ticks. On the master client, each tick
 * sends them to the other players as a single Photon event. Other clients unpack that event and
 * hand each entry to the agent whose id the RiftIdManager resolves. register overwrites the cached
 * state per agent id, so a tick carries only the latest state for each agent, while message
 * appends, so every queued message is sent in order. start subscribes to incoming events,
 * startUpdater begins the periodic tick, and dispose unsubscribes and stops the timer.
 */
using System.Collections;
using System.Collections.Generic;

public class RiftAgentUpdater : IModule {
	
	private TickingTimer _timer;
	private bool _reliable;
	
	private ExitGames.Client.Photon.Hashtable _cache = new ExitGames.Client.Photon.Hashtable();
	private List<ExitGames.Client.Photon.Hashtable> _messages = new List<ExitGames.Client.Photon.Hashtable>();
	
	
	public void start() {
		PhotonNetwork.OnEventCall += eventCall;
	}
	
	public void startUpdater() {
		if (_timer == null) {
			// Float division scales FREQUENCY by one thousandth, so a value of 100 becomes 0.1
			// rather than the integer 0; the null check keeps repeated calls from creating a
			// second timer.
			_timer = new TickingTimer(RiftAgent.FREQUENCY / 1000f,0 , null, tick);
		}
	}
	
	private void tick() {
		// A tick with nothing buffered sends nothing and leaves the reliable flag as it is.
		if (_cache.Count > 0 || _messages.Count > 0) {
			if(PhotonNetwork.isMasterClient) {
				RaiseEventOptions options = new RaiseEventOptions();
				options.CachingOption = EventCaching.DoNotCache;
				options.Receivers = ReceiverGroup.Others;
				
				ExitGames.Client.Photon.Hashtable data = new ExitGames.Client.Photon.Hashtable() {
					{"c", _cache},
					{"m", _messages.ToArray()}
				};
				
				// If any message queued since the last tick asked for reliable delivery, the whole
				// batch is sent reliably.
				PhotonNetwork.RaiseEvent(RiftSocket.RIFT_TERMINAL_UPDATE, data, _reliable, options);
			}
			
			// The buffers are reset on every client after a non-empty tick, so anything queued on
			// a non-master client is dropped rather than carried to a later tick.
			_reliable = false;
			_cache.Clear();
			_messages.Clear();
		}
	}
	
	
	public void register(RiftAgent agent, ExitGames.Client.Photon.Hashtable h) {
		// Last write wins: registering the same agent twice in one tick keeps only the second
		// table.
		_cache[agent.id] = h;
	}
	public void message(RiftAgent agent, ExitGames.Client.Photon.Hashtable message, bool reliable = false) {
		if(reliable) {
			_reliable = true;
		}
		_messages.Add(new ExitGames.Client.Photon.Hashtable() {
			{"a", agent.id},
			{"m", message}
		});
	} 
	
	public void dispose() {
		PhotonNetwork.OnEventCall -= eventCall;
		stopTimer();
	}
	
	private void stopTimer() {
		
		if (_timer != null) {
			_timer.dispose();
			_timer = null;
		}
	}
	
	
	/// <summary>
	/// Only non-master clients apply the batch. "c" maps agent ids to state tables, and "m" is an
	/// array of {"a": id, "m": message} tables.
	/// </summary>
	private void eventCall(byte eventCode, object content, int senderId) {
	
		if(eventCode == RiftSocket.RIFT_TERMINAL_UPDATE && !PhotonNetwork.isMasterClient) {
			ExitGames.Client.Photon.Hashtable data = content as ExitGames.Client.Photon.Hashtable;
			ExitGames.Client.Photon.Hashtable updates = data["c"] as ExitGames.Client.Photon.Hashtable;
			
			foreach(DictionaryEntry pair in updates) {
				processTerminalUpdate(pair.Key as string, pair.Value as ExitGames.Client.Photon.Hashtable);
			}

			ExitGames.Client.Photon.Hashtable[] messages =data["m"] as ExitGames.Client.Photon.Hashtable[];
			foreach (ExitGames.Client.Photon.Hashtable h in messages) {
				string id = h["a"] as string;
				ExitGames.Client.Photon.Hashtable message = h["m"] as ExitGames.Client.Photon.Hashtable;
				processTerminalMessage(id, message);
			}
		}	
	}
	
	private void processTerminalMessage(string id, ExitGames.Client.Photon.Hashtable h) {
		
		// Ids the RiftIdManager cannot resolve are ignored; the same lookup is used for updates
		// below.
		BaseItem item = Game.CONTROLLER.context.getModule<RiftIdManager>().lookUp(id);
		
		if(item != null) {
			item.GetComponent<RiftAgent>().receiveMessage(h);
		}
	}
	
	private void processTerminalUpdate(string id, ExitGames.Client.Photon.Hashtable h) {
		
		BaseItem item = Game.CONTROLLER.context.getModule<RiftIdManager>().lookUp(id);
		
		if(item != null) {
			item.GetComponent<RiftAgent>().receiveUpdate(h);
		}
	}
	
}
