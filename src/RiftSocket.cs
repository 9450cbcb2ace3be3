/*
 * Wraps Photon's connection callbacks in a MonoBehaviour singleton, created on first access on the
 * GameObject named Socket, and re-raises each callback as a C# event carrying empty EventArgs. It
 * also defines the Photon event codes and room state strings shared by the rift classes, and keeps
 * the room state in the rs custom room property. toLobby moves toward the lobby in steps: already
 * in the lobby raises ARRIVED_IN_LOBBY at once, connected but outside joins the lobby, and
 * disconnected sets the player's custom properties and connects to a region. OnJoinedLobby raises
 * the same event when Photon reports the lobby join.
 */
using System;
using UnityEngine;
using ExitGames.Client.Photon;
using MiniJSON;

public class RiftSocket : MonoBehaviour
{
	/// <summary>
	/// Event codes passed to PhotonNetwork.RaiseEvent and compared in OnEventCall handlers; each
	/// must stay distinct for handlers to tell events apart.
	/// </summary>
	public static byte RIFT_MASTER_INSTRUCTION = 30;
	public static byte RIFT_TERMINAL_INSTRUCTION = 31;
	public static byte RIFT_TERMINAL_UPDATE = 32;
	public static byte START_COUNT_DOWN = 33;
	public static byte START_REQUEST_TO_MASTER = 34;

	public static byte EVENT_SERIALIZATION_RECEIVED_PART = 40;
	public static byte EVENT_SERIALIZATION_RECEIVED_DONE = 41;

	public static byte EVENT_GAME_START = 50;
	public static byte EVENT_PRE_GAME_TICK = 51;

	public static byte EVENT_CREATE_ITEM = 60;
	public static byte VITALS_CHANGED = 61;
	public static byte GAME_OVER = 62;
	public static byte WAVE_OVER = 63;
	public static byte DAMAGE_RETURN = 64;
	public static byte TO_PRE_WAVE = 65;

	public static byte EVENT_GAME_WAVE_TICK = 70;

	public static byte LATE_JOIN_REBROADCAST_REQUEST = 80;

	/// <summary>
	/// Values written to the rs custom room property by setRoomState and compared against
	/// getRoomState.
	/// </summary>
	public static string ROOM_STATE_NEW_ROOM = "h";

	public static string ROOM_STATE_WAITING_FOR_PLAYERS = "a";

	public static string ROOM_STATE_COUNT_DOWN = "b";

	public static string ROOM_STATE_SETUP = "c";

	public static string ROOM_STATE_PRE_WAVE = "d";

	public static string ROOM_STATE_WAVE = "e";

	public static string ROOM_STATE_POST_WAVE = "f";

	//game is over - discovered by late joiners
	public static string ROOM_STATE_GAME_OVER = "g";


	private static RiftSocket _SINGLETON;

	public static RiftSocket SINGLETON
	{
		get
		{
			// Adds the component to the existing Socket GameObject the first time the property is
			// read.
			if (_SINGLETON == null)
				_SINGLETON = GameObject.Find("Socket").AddComponent<RiftSocket>();
			return _SINGLETON;
		}
	}

	public event EventHandler<EventArgs> ARRIVED_IN_LOBBY;

	public event EventHandler<EventArgs> JOIN_RANDOM_FAILED;

	public event EventHandler<EventArgs> JOINED_ROOM;

	public event EventHandler<EventArgs> PLAYER_CONNECTED;

	public event EventHandler<EventArgs> PLAYER_DISCONNECTED;

	public event EventHandler<EventArgs> ROOM_PROPERTIES_CHANGED;

	public event EventHandler<EventArgs> PLAYER_PROPERTIES_CHANGED;

	public event EventHandler<EventArgs> MASTER_CHANGED;

	public event EventHandler<EventArgs> CREATE_ROOM_FAILED;

	public event EventHandler<EventArgs> JOIN_ROOM_FAILED;

	/// <summary>
	/// Disconnects from Photon and destroys the component; the next SINGLETON read creates a fresh
	/// one.
	/// </summary>
	public static void SINGLETON_DISPOSE()
	{
		if (_SINGLETON != null)
		{
			PhotonNetwork.Disconnect();
			Destroy(_SINGLETON);
			_SINGLETON = null;
		}
	}

	public void dispose()
	{
		SINGLETON_DISPOSE();
	}

	public void setRoomState(string s)
	{
		Hashtable hash = new Hashtable();
		hash.Add("rs", s);
		PhotonNetwork.room.SetCustomProperties(hash);
	}

	public string getRoomState()
	{
		// Yields null when rs is unset or not a string.
		return PhotonNetwork.room.customProperties["rs"] as string;
	}



	public void toLobby()
	{
		if (PhotonNetwork.connectedAndReady)
		{
			if (PhotonNetwork.insideLobby)
			{
				if (ARRIVED_IN_LOBBY != null)
				{
					ARRIVED_IN_LOBBY(this, new EventArgs());
				}
			}
			else
			{
				PhotonNetwork.JoinLobby();
			}
		}
		else
		{
			// A connection attempt is already in progress, so no second one is started.
			if (PhotonNetwork.connecting)
			{
				return;
			}


			// userid and fleet are set before connecting; RiftPassiveInstantiator.sync reads these
			// same properties to find each remote player's fleet.
			PhotonPlayer me = PhotonNetwork.player;
			Hashtable hash = new Hashtable();
			hash.Add("userid", Game.ME.id);
			hash.Add("fleet", Game.CONTROLLER.context.fleet.getInt("id"));
			me.SetCustomProperties(hash);
			PhotonNetwork.player.name = Game.ME.name;

			int regionRequest = ((Game.CONTROLLER.context as ContextRift).riftSettings.region);
			// A region of -1 means none was chosen: the current region from Helpers is used and
			// written back to the settings, so later calls reuse it.
			if(regionRequest == -1)
			{
				(Game.CONTROLLER.context as ContextRift).riftSettings.region = (int)Helpers.getCurrentRegion();
				PhotonNetwork.ConnectToRegion(Helpers.getCurrentRegion(), "0.12");
			}
			else
			{
				(Game.CONTROLLER.context as ContextRift).riftSettings.region = regionRequest;
				PhotonNetwork.ConnectToRegion((CloudRegionCode)regionRequest, "0.12");
			}
		}
	}

	void OnJoinedLobby()
	{
		if (ARRIVED_IN_LOBBY != null)
		{
			ARRIVED_IN_LOBBY(this, new EventArgs());
		}
	}

	void OnPhotonRandomJoinFailed()
	{
		if (JOIN_RANDOM_FAILED != null)
		{
			JOIN_RANDOM_FAILED(this, new EventArgs());
		}
	}

	void OnJoinedRoom()
	{
		if (JOINED_ROOM != null)
		{
			JOINED_ROOM(this, new EventArgs());
		}
	}

	void OnPhotonPlayerConnected()
	{
		if (PLAYER_CONNECTED != null)
		{
			PLAYER_CONNECTED(this, new EventArgs());
		}
	}

	void OnPhotonPlayerDisconnected(PhotonPlayer other)
	{
		// The departing player is logged, but subscribers receive only empty EventArgs.
		UnityEngine.Debug.Log("here disconnected:" + other.name);
		if (PLAYER_DISCONNECTED != null)
		{
			PLAYER_DISCONNECTED(this, new EventArgs());
		}
	}

	void OnMasterClientSwitched()
	{
		//new master client
		if (MASTER_CHANGED != null)
		{
			MASTER_CHANGED(this, new EventArgs());
		}
	}



	void OnPhotonCustomRoomPropertiesChanged()
	{
		if (ROOM_PROPERTIES_CHANGED != null)
		{
			ROOM_PROPERTIES_CHANGED(this, new EventArgs());
		}
	}

	void OnPhotonPlayerPropertiesChanged()
	{
		if (PLAYER_PROPERTIES_CHANGED != null)
		{
			PLAYER_PROPERTIES_CHANGED(this, new EventArgs());
		}
	}

	void OnPhotonCreateRoomFailed()
	{
		if (CREATE_ROOM_FAILED != null)
		{
			CREATE_ROOM_FAILED(this, new EventArgs());
		}
	}

	void OnPhotonJoinRoomFailed()
	{
		if (JOIN_ROOM_FAILED != null)
		{
			JOIN_ROOM_FAILED(this, new EventArgs());
		}
	}
}
