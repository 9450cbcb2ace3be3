/*
 * Runs the start sequence of a rift room as a three-state machine and shows progress in the rift
 * waiting modal it opens. In the waiting state the master client counts distinct start requests
 * and broadcasts a countdown once the room is full or at least half of maxPlayers have asked;
 * every client enters the countdown state when that broadcast arrives. In the countdown the master
 * sends ticks from 3 down to 0 a second apart, and on tick 0 it broadcasts game start, on which
 * the ready callback runs and the machine enters the complete state. The modal's start-now and
 * start-request actions reach the waiting state only, and do nothing in any other state.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class RiftPreGame : StateMachine
{
	private class StateWaiting : StateMachine.State
	{
		private List<int> _requested;
		/// <summary>
		/// Nullable so that only the master client, which sets it to 0 on enter, keeps a count;
		/// elsewhere it stays null and start requests are ignored.
		/// </summary>
		private int? _startRequests;

		public StateWaiting()
		{

		}

		public override void enter()
		{
			if (PhotonNetwork.isMasterClient)
			{
				Game.CONTROLLER.contextRift.socket.setRoomState(RiftSocket.ROOM_STATE_WAITING_FOR_PLAYERS);
				_startRequests = 0;
				_requested = new List<int>();
			}

			Game.CONTROLLER.contextRift.socket.PLAYER_CONNECTED += update;
			Game.CONTROLLER.contextRift.socket.PLAYER_DISCONNECTED += update;
			// Called once directly so the modal shows the current player count, and a room that is
			// already full triggers the start check, without waiting for a connect event.
			update(null, null);
			PhotonNetwork.OnEventCall += photonEvent;
		}

		public void update(object sender, EventArgs e)
		{
			string state = Stringuistics.get("RiftPreGame", "waiting_on_players", new string[]
			{
				PhotonNetwork.room.playerCount.ToString(),
				PhotonNetwork.room.maxPlayers.ToString()
			});

			// The ready count is appended only once at least one request has been received.
			state += (_startRequests != null && _startRequests > 0 ? Stringuistics.get("RiftPreGame", "players_sent_ready", new string[]{ _startRequests.ToString() }) : string.Empty);

			(_machine as RiftPreGame).modalWaiting.setState(state, PhotonNetwork.isMasterClient, true, !PhotonNetwork.isMasterClient);

			this.checkForStart();
		}

		private void checkForStart()
		{
			// When level_functions row 105 has level_func 1, a full room is closed to further
			// joins; this check runs on every client, not only the master.
			if (TypeSelect.select("level_functions", 105).getInt("level_func") == 1 && PhotonNetwork.room.playerCount >= PhotonNetwork.room.maxPlayers)
			{
				PhotonNetwork.room.open = false;
			}

			// Integer division: with maxPlayers 5 the threshold is 2 requests, and with maxPlayers
			// 1 it is 0.
			bool weStartSoon = _startRequests != null && _startRequests >= PhotonNetwork.room.maxPlayers / 2;

			if (PhotonNetwork.isMasterClient)
			{
				if (PhotonNetwork.room.playerCount >= PhotonNetwork.room.maxPlayers || weStartSoon)
				{
					broadcastStartCountdown();
				}
			}
		}

		public override void exit()
		{
			Game.CONTROLLER.contextRift.socket.PLAYER_CONNECTED -= update;
			Game.CONTROLLER.contextRift.socket.PLAYER_DISCONNECTED -= update;
			PhotonNetwork.OnEventCall -= photonEvent;
		}

		private void photonEvent(byte eventCode, object content, int senderId)
		{
			if (eventCode == RiftSocket.START_COUNT_DOWN)
			{
				_machine.toState<StateCountDown>();
			}
			else if (eventCode == RiftSocket.START_REQUEST_TO_MASTER)
			{
				if (_startRequests != null)
				{
					// A repeat request from the same sender is not counted again, but still
					// refreshes the modal.
					if (!_requested.Contains(senderId))
					{
						_requested.Add(senderId);
						_startRequests++;
					}

					this.update(null, null);
				}
			}
		}

		private void broadcastStartCountdown()
		{
			RaiseEventOptions co = new RaiseEventOptions();
			co.CachingOption = EventCaching.DoNotCache;
			co.Receivers = ReceiverGroup.All;
			// Receivers All includes the master itself, so it reaches StateCountDown through its
			// own photonEvent like every other client.
			PhotonNetwork.RaiseEvent(RiftSocket.START_COUNT_DOWN, 1, true, co);
		}

		public void sendMasterStartRequest()
		{
			RaiseEventOptions co = new RaiseEventOptions();
			co.CachingOption = EventCaching.DoNotCache;
			co.Receivers = ReceiverGroup.MasterClient;
			(_machine as RiftPreGame).modalWaiting.appendText(!PhotonNetwork.isMasterClient ? Stringuistics.get("RiftPreGame", "you_are_ready_to_start", new string[0]) : string.Empty);
			PhotonNetwork.RaiseEvent(RiftSocket.START_REQUEST_TO_MASTER, 1, true, co);
		}

		public void startNow()
		{
			if (PhotonNetwork.isMasterClient)
				broadcastStartCountdown();
		}
	}

	private class StateCountDown : StateMachine.State
	{
		private int _time = 3;

		public StateCountDown()
		{
		}

		public override void enter()
		{
			if (PhotonNetwork.isMasterClient)
			{
				Game.CONTROLLER.contextRift.socket.setRoomState(RiftSocket.ROOM_STATE_COUNT_DOWN);
			}
			

			PhotonNetwork.OnEventCall += photonEvent;

			if (PhotonNetwork.isMasterClient)
			{
				// Only the master resets and drives the countdown; other clients learn the time
				// from tick events alone.
				_time = 3;
				tick();
			}

			RiftConnectedPlayerManager module = Game.CONTROLLER.context.getModule<RiftConnectedPlayerManager>();
			module.broadcastPlayer(Game.ME, -1);
		}

		private void tick()
		{
			RaiseEventOptions co = new RaiseEventOptions();
			co.CachingOption = EventCaching.DoNotCache;
			co.Receivers = ReceiverGroup.All;
			PhotonNetwork.RaiseEvent(RiftSocket.EVENT_PRE_GAME_TICK, _time, true, co);

			// Sends 3, 2, 1 and 0, then stops: after 0 is sent, _time becomes -1 and no further
			// tick is scheduled.
			_time--;

			if (_time > -1)
			{
				Game.SINGLETON.DelayedCallback(tick, 1f);
			}
		}

		public override void exit()
		{
			PhotonNetwork.OnEventCall -= photonEvent;
		}

		private void photonEvent(byte eventCode, object content, int senderId)
		{

			if (eventCode == RiftSocket.EVENT_GAME_START)
			{
				(_machine as RiftPreGame).ready();
			}
			else if (eventCode == RiftSocket.EVENT_PRE_GAME_TICK)
			{
				int timeLeft = (int)content;

				(_machine as RiftPreGame).modalWaiting.setState(Stringuistics.get("RiftPreGame", "room_full_game_starting", new string[]{ timeLeft.ToString() }), false, false, false);

				// Game start is raised only when the master receives its own 0 tick back, since
				// ticks also go to all receivers.
				if (timeLeft == 0 && PhotonNetwork.isMasterClient)
				{
					RaiseEventOptions co = new RaiseEventOptions();
					co.CachingOption = EventCaching.DoNotCache;
					co.Receivers = ReceiverGroup.All;
					PhotonNetwork.RaiseEvent(RiftSocket.EVENT_GAME_START, string.Empty, true, co);
				}
			}
		}
	}

	private class StateComplete : StateMachine.State
	{
		public StateComplete()
		{
		}
	}

	private ModalRiftWaiting modalWaiting
	{
		get
		{
			return _waiting;
		}
	}

	private Action _readyCallback;
	private ModalRiftWaiting _waiting;

	public RiftPreGame(Action readyCallback)
	{
		_readyCallback = readyCallback;
		_waiting = Game.CONTROLLER.modalLauncher.riftWaiting(startNow, startRequest);
		// The waiting state is entered in the constructor, so _waiting must be set first, because
		// enter calls update, which writes to the modal.
		this.toState<StateWaiting>();
	}

	public void ready()
	{
		_readyCallback();
		this.toState<StateComplete>();
	}

	public override void dispose()
	{
		_waiting.close();
		base.dispose();
	}

	private void startNow()
	{
		if (_state is StateWaiting)
		{
			(_state as StateWaiting).startNow();
		}
	}

	private void startRequest()
	{
		if (_state is StateWaiting)
		{
			(_state as StateWaiting).sendMasterStartRequest();
		}
	}
}
