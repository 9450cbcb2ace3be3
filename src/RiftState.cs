/*
 * Moves a client from connecting to playing a rift match as a state machine that start() begins.
 * StateReset waits for the lobby, and StateLobby runs matchmaking, checks the tier prerequisite,
 * then branches on the room state: a new or waiting room goes through RiftPreGame, and any other
 * room goes through late join. A late joiner asks for a rebroadcast, waits for serialization-done
 * events from the other players, then waits for the room to reach pre-wave before entering
 * StateGame, or fails out on game over. NPC_LOADED fires when the server returns the wave
 * opponents for the chosen tier.
 */
using System;
using ExitGames.Client.Photon;
using UnityEngine;

public class RiftState : StateMachine, IModule
{
	private class StateReset : StateMachine.State
	{
		private ModalGeneral _message;

		public StateReset()
		{
		}

		public override void enter()
		{
			_message = Game.CONTROLLER.modalLauncher.general(Stringuistics.get("RiftState", "connecting_to_server"));
			// Subscribed before toLobby, because toLobby raises ARRIVED_IN_LOBBY at once when the
			// client is already in the lobby.
			Game.CONTROLLER.contextRift.socket.ARRIVED_IN_LOBBY += arrivedInLobby;
			Game.CONTROLLER.contextRift.socket.toLobby();
		}

		public void arrivedInLobby(object sender, EventArgs e)
		{
			_machine.toState<StateLobby>();
		}

		public override void exit()
		{
			Game.CONTROLLER.contextRift.socket.ARRIVED_IN_LOBBY -= arrivedInLobby;

			if (_message != null)
			{
				_message.close();
			}

			_message = null;
		}
	}

	private class StateLobby : StateMachine.State
	{
		private ModalGeneral _message;
		private bool _preGame;

		public StateLobby()
		{
		}

		public override void enter()
		{
			_message = Game.CONTROLLER.modalLauncher.general(Stringuistics.get("RiftState", "looking_for_game"));
			RiftMatchMaker m = new RiftMatchMaker(foundMatch);
		}

		private void foundMatch()
		{
			int tier = Convert.ToInt32(PhotonNetwork.room.customProperties["tier"]);

			int prereq = TypeSelect.select("rift_tiers", tier).getInt("prereq");

			ParadigmRow row = Game.ME["rift_tiers"][prereq] as ParadigmRow;

			// Entry is allowed when the tier has no prerequisite, or the user's row for the
			// prerequisite tier shows at least 5 wins; with 4 wins the restriction message is
			// shown and the last context is restored.
			if (prereq == 0 || (row != null && row.getInt("wins") >= 5))
			{
				// The room state read at match time decides between pre-game and late join.
				_preGame = Game.CONTROLLER.contextRift.socket.getRoomState() == RiftSocket.ROOM_STATE_WAITING_FOR_PLAYERS || Game.CONTROLLER.contextRift.socket.getRoomState() == RiftSocket.ROOM_STATE_NEW_ROOM;
				Game.CONTROLLER.contextRift.riftSettings.tier = tier;
				// The opponent request goes out before the state change; its response raises
				// NPC_LOADED, which RiftPassiveInstantiator turns into users.
				Game.CONTROLLER.server.RiftGetWaveOpponenets(Game.CONTROLLER.contextRift.riftSettings.tier, opponentsLoaded);
				Game.CONTROLLER.context.getModule<RiftFleetPoints>().tierUpdate();

				if (_preGame)
				{
					_machine.toState<StatePreGame>();
				}
				else
				{
					_machine.toState<StateLateJoin>();
				}
			}
			else
			{
				Game.CONTROLLER.modalLauncher.basicMessage(Stringuistics.get("RiftState", "tier_restricted"), Stringuistics.get("RiftState", "okay_button"), Game.CONTROLLER.toLastContext);
			}
		}

		private void opponentsLoaded(ServerRequest s)
		{
			if((_machine as RiftState).NPC_LOADED != null)
			{
				(_machine as RiftState).NPC_LOADED();
			}
		}

		public override void exit()
		{
			base.exit();

			_message.close();
			_message = null;
		}
	}

	private class StateLateJoin : StateMachine.State
	{
		private int _received;

		public StateLateJoin()
		{
		}

		public override void enter()
		{
			Game.CONTROLLER.context.getModule<UIScreenBattleNew>().waveText(Stringuistics.get("RiftState", "joining_game"));
			RiftConnectedPlayerManager module = Game.CONTROLLER.context.getModule<RiftConnectedPlayerManager>();
			module.broadcastPlayer(Game.ME, -1);
			PhotonNetwork.OnEventCall += photonEvent;
			PhotonNetwork.RaiseEvent(RiftSocket.LATE_JOIN_REBROADCAST_REQUEST, PhotonNetwork.player.ID, true, RaiseEventOptions.Default);
		}

		private void photonEvent(byte eventCode, object content, int senderId)
		{
			if (eventCode == RiftSocket.EVENT_SERIALIZATION_RECEIVED_DONE)
			{
				_received++;

				// Moves on once the count of serialization-done events reaches the number of other
				// players; with 4 players in the list, 3 events are needed.
				if (_received >= PhotonNetwork.playerList.Length - 1)
				{
					_machine.toState<StateLateJoinWait>();
				}
			}
		}

		public override void exit()
		{
			PhotonNetwork.OnEventCall -= photonEvent;
		}
	}

	private class StateLateJoinWait : StateMachine.State
	{
		public StateLateJoinWait()
		{
		}

		public override void enter()
		{
			Game.CONTROLLER.context.getModule<UIScreenBattleNew>().waveText(Stringuistics.get("RiftState", "joining_game_waiting"));
			Game.CONTROLLER.contextRift.socket.ROOM_PROPERTIES_CHANGED += probe;
			Game.CONTROLLER.contextRift.socket.PLAYER_DISCONNECTED += disconnect;
			// The first probe on entry leaves the wave as is; later probes from room property
			// changes add one to the wave before entering the game on pre-wave.
			doProbe(false);
		}

		private void probe(object sender, EventArgs e)
		{
			doProbe(true);
		}

		private void doProbe(bool incrementWave)
		{
			if (Game.CONTROLLER.contextRift.socket.getRoomState() == RiftSocket.ROOM_STATE_PRE_WAVE)
			{
				if(incrementWave)
				{
					Game.CONTROLLER.context.getModule<RiftGameState>().wave++;
				}

				_machine.toState<StateGame>();
			}
			else if (Game.CONTROLLER.contextRift.socket.getRoomState() == RiftSocket.ROOM_STATE_GAME_OVER)
			{
				leave();
			}
		}

		public void disconnect(object sender, EventArgs e)
		{
			// The late join is abandoned on a disconnect only if this client is now the master
			// client.
			if (PhotonNetwork.isMasterClient)
			{
				leave();
			}
		}

		private void leave()
		{
			_machine.toState<StateLateJoinFailed>();
		}

		public override void exit()
		{
			base.exit();
			Game.CONTROLLER.contextRift.socket.ROOM_PROPERTIES_CHANGED -= probe;
			Game.CONTROLLER.contextRift.socket.PLAYER_DISCONNECTED -= disconnect;
		}
	}

	private class StateLateJoinFailed : StateMachine.State
	{
		public StateLateJoinFailed()
		{
		}

		public override void enter()
		{
			Game.CONTROLLER.modalLauncher.basicMessage(Stringuistics.get("RiftState", "game_ended"));
			Game.CONTROLLER.toContext(Context.CONTEXT_MODE.ME);
		}
	}

	private class StatePreGame : StateMachine.State
	{
		private RiftPreGame _preGame;

		public StatePreGame()
		{
		}

		public override void enter()
		{
			_preGame = new RiftPreGame(pregameComplete);
		}

		private void pregameComplete()
		{
			_machine.toState<StateGame>();
		}

		public override void exit()
		{
			base.exit();
			_preGame.dispose();
			_preGame = null;
		}
	}

	private class StateGame : StateMachine.State
	{
		public StateGame()
		{
		}

		public override void enter()
		{
			Game.CONTROLLER.context.getModule<RiftGameState>().begin();
		}

		public override void exit()
		{
		}
	}

	public event NpcLoaded NPC_LOADED;

	public delegate void NpcLoaded();

	public void start()
	{
		this.toState<StateReset>();
	}

	public bool isPreGame()
	{
		return _state is StatePreGame;
	}

	public bool isGame()
	{
		return _state is StateGame;
	}

	public bool isPreGameOrLateJoin()
	{
		// Both late join states count here alongside pre-game, but StateLateJoinFailed does not.
		return _state is StatePreGame || _state is StateLateJoin || _state is StateLateJoinWait;
	}
}
