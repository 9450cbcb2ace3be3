/*
 * Drives a Rift match as a state machine. It moves from Setup to a PreWave countdown, then
 * SendWave, then PostWave cleanup, and loops back until the wave number passes waveCount, which
 * ends in GameOver. The master client makes the decisions and raises GAME_OVER, WAVE_OVER,
 * TO_PRE_WAVE and countdown tick events. Other clients follow through photonEvent and the PreWave
 * handler. begin has to be called to subscribe and enter Setup. waveCount and bossWaves are read
 * from the tier row once and then cached.
 */
using System.Collections.Generic;
using UnityEngine;

public class RiftGameState : StateMachine, IModule {
	
	public RiftWaveMaker waveMaker;
	
	public void start() {
		
	}
	
	public void begin() {
		PhotonNetwork.OnEventCall += photonEvent;
		toState<StateSetup>();
	}
	

	private bool _hasWon;
	
	/* Game Can be Over by Win or Loss */
	public void gameOver(bool won = false) {
		
		//can't be called twice
		if(_state is StateGameOver) 	return;
		
		// Only the master records the result and changes state; other clients reach GameOver when
		// the GAME_OVER event arrives.
		if(PhotonNetwork.isMasterClient) {
			_hasWon = won;
			// The result travels as 1 for a win and 0 for a loss, and photonEvent decodes it the
			// same way.
			PhotonNetwork.RaiseEvent(RiftSocket.GAME_OVER, _hasWon ? 1 : 0, true, RaiseEventOptions.Default);
			toState<StateGameOver>();
		}
	}
	
	public void tappedOn(GameObject g) {
		if(_state is StateSendWave) {
			// Taps deploy at the last touch point only while a wave is being sent.
			Game.CONTROLLER.context.getModule<DeploymentManager>().deployRequest( Game.CONTROLLER.context.getModule<TouchManager>().lastClickPoint, true);
		}
	}

	private int _wave = 1;
	
	
	
	public void waveDone() {
		if(PhotonNetwork.isMasterClient) {
       	
			// Incremented before broadcasting, so every client receives the new number; the setter
			// also refreshes the wave text.
			wave++;
			// Default options deliver to the other players only, which is why the master changes
			// its own state on the next line.
			PhotonNetwork.RaiseEvent(RiftSocket.WAVE_OVER, wave, true, RaiseEventOptions.Default);
			toState<StatePostWave>();
		}
	}
	public bool isBattle() { return _state is StateSendWave; }
	public int wave {
		get { return _wave; }
		set {
			Game.CONTROLLER.context.getModule<UIScreenBattleNew>().waveText(Stringuistics.get("RiftGameState", "current_wave", new string[]{value.ToString()}));
			_wave = value;
		}
	}
	
	public override void dispose() {
		base.dispose();
		PhotonNetwork.OnEventCall -= photonEvent;
	}
	
	private void photonEvent(byte eventCode, object content, int senderId) {
		
		if(eventCode == RiftSocket.GAME_OVER) {
			_hasWon = ((int)content == 1);
			toState<StateGameOver>();
		} else if (eventCode == RiftSocket.WAVE_OVER) {
			wave= (int)content;
			toState<StatePostWave>();
		} else if (eventCode == RiftSocket.TO_PRE_WAVE) {
			toState<StatePreWave>();
		}
	}
	
	/// <summary>
	/// Returns the countdown seconds during PreWave, -2 while a wave runs and -1 in every other
	/// state.
	/// </summary>
	public int timeToNextWave() {
		if(_state is StatePreWave) {
			return (_state as StatePreWave).timeLeft;
		} else if (_state is StateSendWave) {
			return -2;
		} else {
			return -1;
		}
	}
	
	
	/* ------ STATES ------ */
	
	
	private class StateSetup : StateMachine.State {
		public override void enter() {
			if(PhotonNetwork.isMasterClient) {
				Game.CONTROLLER.contextRift.socket.setRoomState(RiftSocket.ROOM_STATE_SETUP);
			}

			if(PhotonNetwork.isMasterClient) {
				Game.CONTROLLER.context.getModule<RiftAgentUpdater>().startUpdater();
			}
			
			//create items.
			Game.CONTROLLER.context.getModule<RiftItemCreator>().createItems();			
			
			// Setup moves straight on to the first countdown once the items are created.
			_machine.toState<StatePreWave>();
		}
		
		public override void exit() {
			base.exit();
		}
	}
	
	private class StatePreWave : StateMachine.State {
		private TickingTimer _timer;
		/// <summary>
		/// Counts down from 6: each master tick decrements and broadcasts the value, so 0 is
		/// reached on the sixth tick.
		/// </summary>
		private int _time = 6;
		
		public override void enter() {
			
		   
			if(PhotonNetwork.isMasterClient) {
				Game.CONTROLLER.contextRift.socket.setRoomState(RiftSocket.ROOM_STATE_PRE_WAVE);
				syncronize();
			}
			
			int wave = (_machine as RiftGameState).wave;
			
			// With waveCount 10, finishing wave 10 makes wave 11, and entering PreWave then ends
			// the game as a win.
			if(wave > waveCount) {
				(_machine as RiftGameState).gameOver(true);
				return;
			}
			
			
			//Lock the game
			if(wave == TypeSelect.select("rift_tiers", Game.CONTROLLER.contextRift.riftSettings.tier).getInt("late_join") && PhotonNetwork.isMasterClient) {
				PhotonNetwork.room.visible = false;
				PhotonNetwork.room.open = false;
			}
			
			// Subscribed only while this state is active; exit removes the handler and disposes
			// the timer.
			PhotonNetwork.OnEventCall += photonEvent;
			Game.CONTROLLER.context.getModule<DeploymentManager>().selection.autoSelect();
			
			Game.CONTROLLER.context.getModule<UIScreenBattleNew>().waveText(Stringuistics.get("RiftGameState", "current_wave", new string[]{wave.ToString()}));
			
			_timer = new TickingTimer(1, 0, null, tick);
			//create waves
		
			(_machine as RiftGameState).waveMaker =  new RiftWaveMaker(wave);
		}
		
		private void syncronize() {
			Game.CONTROLLER.context.getModule<RiftConnectedPlayerManager>().syncKillCount();
		}
		
		private int waveCount {
			get { return (_machine as RiftGameState).waveCount; }
		}
		
		public override void exit() {
			PhotonNetwork.OnEventCall -= photonEvent;
			if(_timer != null) {
				_timer.dispose();
			}
		}
		
		private void tick() {
			// Only the master decrements; other clients take the value from EVENT_GAME_WAVE_TICK.
			if(PhotonNetwork.isMasterClient) {
				_time--;
				PhotonNetwork.RaiseEvent(RiftSocket.EVENT_GAME_WAVE_TICK, _time, true, RaiseEventOptions.Default);
				setTime(_time);	
			}
		}
		
		private void photonEvent(byte eventCode, object content, int senderId) {
			if(eventCode == RiftSocket.EVENT_GAME_WAVE_TICK) {
				setTime((int)content);
				 
			}
		}
		
		private void setTime(int i) {
			_time = i;
			Game.CONTROLLER.context.getModule<UIScreenBattleNew>().waveText(Stringuistics.get("RiftGameState", "enemy_wave_in", new string[]{(_machine as RiftGameState).wave.ToString(), _time.ToString() }));
			
			// Each client moves to SendWave on its own when its displayed time reaches 0.
			if(_time == 0) {
				_machine.toState<StateSendWave>();
				
			}
		}
		
		public int timeLeft {
			get { return _time; }
		}
		
	}
	private class StateSendWave : StateMachine.State {
		public override void enter() {
			
			if(PhotonNetwork.isMasterClient) {
				Game.CONTROLLER.contextRift.socket.setRoomState(RiftSocket.ROOM_STATE_WAVE);
			}
			
			int wave = (_machine as RiftGameState).wave;
			
			Game.CONTROLLER.context.getModule<UIScreenBattleNew>().waveText(Stringuistics.get("RiftGameState", "current_wave", new string[]{wave.ToString()}));
			
			(_machine as RiftGameState).waveMaker.sendWaves();
			
			
			// The final-wave animation takes precedence when a wave is both final and a boss wave.
			if(isFinalWave) {
				Helpers.playOverlayAnimation("waveFinalText");
			} else if (isBossWave) {
				Helpers.playOverlayAnimation("waveBossText");
			}
		}
		
		private bool isFinalWave { 
			get { return (_machine as RiftGameState).wave == (_machine as RiftGameState).waveCount; }
		}
		
		private bool isBossWave { 
			get {
				int wave = (_machine as RiftGameState).wave;
				List<int> _bossWaves = (_machine as RiftGameState).bossWaves;
				// Checks the previous wave number, e.g. a boss list of "4" plays the boss
				// animation on wave 5.
				return _bossWaves.Contains(wave-1); 
			}
		}
	}
	
	private class StatePostWave : StateMachine.State {
		
		private int _i = 0; 
		
		public override void enter() {
			if(PhotonNetwork.isMasterClient) {
				Game.CONTROLLER.contextRift.socket.setRoomState(RiftSocket.ROOM_STATE_POST_WAVE);
			}
			
			// Scheduled offsets: cleanup after 0.5 seconds, the summary modal after 1, and the
			// return to PreWave after 2.
			Game.SINGLETON.DelayedCallback(toPreWave, 2f);
			Game.SINGLETON.DelayedCallback(cleanUp, 0.5f);
			Game.SINGLETON.DelayedCallback(showModal, 1f);
		}
		
		private void showModal() {
			Game.CONTROLLER.modalLauncher.waveSummary();
		}
		
		public override void exit() {
			// Leaving PostWave grants the per-wave points on every client.
			Game.CONTROLLER.context.getModule<RiftFleetPoints>().newWave();	
		}
		
		private void toPreWave() {
			if(PhotonNetwork.isMasterClient) {
				RaiseEventOptions options = new RaiseEventOptions();
				// Receivers All includes the master, so it also reaches PreWave through
				// photonEvent.
				options.Receivers = ReceiverGroup.All;
				PhotonNetwork.RaiseEvent(RiftSocket.TO_PRE_WAVE, 1, true, options);
			}
		}
		
		private void cleanUp() {
			cleanUpProjs();
			
			BaseCraft[] ships = Game.CONTROLLER.context.getModule<PlayerManager>().gameObject.GetComponentsInChildren<BaseCraft>();
			foreach(BaseCraft ship in ships) {
				cleanUpShip(ship);
			}
			
			Game.CONTROLLER.context.getModule<DeploymentManager>().resetHealthBars();
		}
		
		private void cleanUpShip(BaseCraft ship) {
			ship.abilityCollection.dispose();
			
			//Rift handles ship destruction.
			if(ship.row.rowSet.paradigmObject == Game.ME) {
				// Only the local player's ships and capital ships that are not yet destroyed are
				// undeployed.
				if(ship is BaseShip || ship is BaseCapitalShip) {
					if(!ship.vitals.isDestroyed) {
						Game.CONTROLLER.context.getModule<DeploymentManager>().undeployShip(ship.row);
					}
				}
			}
			
			
			if(ship.GetComponentInChildren<AIRiftCraft>() != null)
				ship.GetComponentInChildren<AIRiftCraft>().complete();
			
			
			Transform t = ship.transform;
			int l = t.childCount;
			Transform ct;
			
			GameObject mesh = null;
			GameObject bar = null;
			
			// The last children tagged "mesh" and "bar" are handed back to their pools before the
			// ship object is destroyed.
			for(int i = 0; i < l; i++) {
				ct = t.GetChild(i);
				
				if(ct.CompareTag("target")) {
					continue;
				} else if (ct.CompareTag("mesh")) {
					mesh = ct.gameObject;
				} else if (ct.CompareTag("bar")) {
					bar = ct.gameObject;
				} else {
				}
			}

			Game.CONTROLLER.context.getModule<ShipPool>().returnToPool(mesh);
			Game.CONTROLLER.context.getModule<VitalBarPool>().returnToPool(bar);
			GameObject.Destroy(ship.gameObject);
		}
		
		
		private void cleanUpProjs() {
			BaseProjectile[] projs =  Game.CONTROLLER.context.getModule<BaseArea>().gameObject.GetComponentsInChildren<BaseProjectile>();
			
			foreach(BaseProjectile proj in projs) {
				proj.GetComponentInChildren<AIRiftProjectile>().complete();
				GameObject.Destroy(proj.gameObject);
			}
		} 
	}
	
	private class StateGameOver : StateMachine.State {
		
		public override void enter() {
			if(PhotonNetwork.isMasterClient) {
				Game.CONTROLLER.contextRift.socket.setRoomState(RiftSocket.ROOM_STATE_GAME_OVER);
			}
			
			if(PhotonNetwork.isMasterClient) {
				// The master closes the connection of each player in the list before locking the
				// room.
				foreach(PhotonPlayer p in PhotonNetwork.playerList) {
					PhotonNetwork.CloseConnection(p);
				}
				
				//Lock the game
				PhotonNetwork.room.visible = false;
				PhotonNetwork.room.open = false;
			}
			
			//Stop all AI Controllers
			AIRiftCraft[] aipsToDispose = Game.CONTROLLER.context.getModule<PlayerManager>().gameObject.GetComponentsInChildren<AIRiftCraft>();
			foreach(AIRiftCraft ai in aipsToDispose ) ai.complete();
			
			//Stop all projectiles
			BaseProjectile[] projs =  Game.CONTROLLER.context.getModule<BaseArea>().gameObject.GetComponentsInChildren<BaseProjectile>();
			foreach(BaseProjectile proj in projs) {
				proj.GetComponentInChildren<AIRiftProjectile>().complete();
				GameObject.Destroy(proj.gameObject);
			}
			
			//Show the summary.
			showSummary();
		}
		
		private void showSummary() {
			// Retries every 0.2 seconds until no modal is open, so the summary never stacks on
			// another modal.
			if(Modal.AnyOpen) {
				Game.SINGLETON.DelayedCallback(showSummary, 0.2f);
				return;
			}
			Game.CONTROLLER.modalLauncher.riftSummary();
		}
	}

	
	//CACHED
	private int? _waveCount;
	public int waveCount { 
		get {
			if(_waveCount == null) {
				// Read from the tier row on first access and reused afterwards.
				_waveCount = TypeSelect.select("rift_tiers", Game.CONTROLLER.contextRift.riftSettings.tier).getInt("max_waves");
			}
			return (int)_waveCount;
		}
	}
	
	private List<int> _bossWaves;
	public List<int> bossWaves {
		get {
			if(_bossWaves == null) {
				_bossWaves = new List<int>();
				string s = TypeSelect.select("rift_tiers", Game.CONTROLLER.contextRift.riftSettings.tier).getString("boss_waves", false);
				// "3, 7,,10" yields 3, 7 and 10: blank entries are skipped, and Convert.ToInt32
				// accepts the surrounding spaces.
				string[] w = string.IsNullOrEmpty(s) ? new string[0] : s.Split(',');
				foreach(string i in w) {
					if(i.Trim().Length == 0) continue;
					_bossWaves.Add(System.Convert.ToInt32(i));
				}
			}
			return _bossWaves;
		}
	}
	
	public bool hasWon {
		get {
			return _hasWon;
		}
	}
}
