/*
 * Places the player in a Photon room according to the mode in riftSettings, and calls the callback
 * once a room is joined. The constructor subscribes to the socket's room events and immediately
 * starts the request, so constructing the object begins matchmaking. cleanUp removes all four
 * handlers and runs on success and on the failures that end matchmaking.
 */
using UnityEngine;
using System.Collections;
using ExitGames.Client.Photon;
using Hashtable = ExitGames.Client.Photon.Hashtable;

public class RiftMatchMaker
{
	System.Action _callback = null;
	
	public RiftMatchMaker(System.Action callback)
	{
		_callback = callback;
		
		Game.CONTROLLER.contextRift.socket.JOIN_RANDOM_FAILED += joinRandomFailed;
		Game.CONTROLLER.contextRift.socket.JOINED_ROOM += joinedRoom;
		Game.CONTROLLER.contextRift.socket.CREATE_ROOM_FAILED += createRoomFailed;
		Game.CONTROLLER.contextRift.socket.JOIN_ROOM_FAILED += joinRoomFailed;
		
		if(Game.CONTROLLER.contextRift.riftSettings.mode == RiftMatchSettings.Mode.Random)
		{
			// The random join is filtered by the tier property, and 0 expected players means any
			// room size. If nothing matches, joinRandomFailed creates or joins a room instead.
			PhotonNetwork.JoinRandomRoom(customProps, 0);
		}
		else if(Game.CONTROLLER.contextRift.riftSettings.mode == RiftMatchSettings.Mode.Create)
		{
			RoomOptions ops = standardRoomOptions();
			// Created rooms are hidden from the lobby, so they can be reached only by the name
			// "code_private".
			ops.IsVisible = false;
			PhotonNetwork.CreateRoom(specifiedRoomName(), ops, TypedLobby.Default);
		}
		else if(Game.CONTROLLER.contextRift.riftSettings.mode == RiftMatchSettings.Mode.Join)
		{
			PhotonNetwork.JoinRoom(specifiedRoomName());
		}
		else if(Game.CONTROLLER.contextRift.riftSettings.mode == RiftMatchSettings.Mode.Invite)
		{
			// Invite joins by the raw code, without the "_private" suffix.
			PhotonNetwork.JoinRoom(Game.CONTROLLER.contextRift.riftSettings.code);
		}
	}
	
	private void joinRandomFailed(object sender, System.EventArgs e)
	{
		PhotonNetwork.JoinOrCreateRoom(randomRoomName(), standardRoomOptions(), TypedLobby.Default);
	}
	
	private void joinedRoom(object sender, System.EventArgs e)
	{	
		cleanUp();
		
		// Only the client that ends up as master stamps the new room state.
		if(PhotonNetwork.isMasterClient)
			Game.CONTROLLER.contextRift.socket.setRoomState(RiftSocket.ROOM_STATE_NEW_ROOM);
		
		_callback();
		
		Game.CONTROLLER.worldChatDisplay.forceChannel(PhotonNetwork.room.name+"_Chat", 
			"\n\n[00ff00][b]"+Stringuistics.get("RiftMatchMaker", "private_chat")+"[/b][-]\n\n", false);
	}
	
	private void createRoomFailed(object sender, System.EventArgs e)
	{
		// In any other mode the failure is ignored and the handlers stay subscribed.
		if(Game.CONTROLLER.contextRift.riftSettings.mode == RiftMatchSettings.Mode.Create)
		{
			cleanUp();
			Game.CONTROLLER.modalLauncher.basicMessage( Stringuistics.get("RiftMatchMaker", "custom_game_active") );
			Game.CONTROLLER.toContext(Context.CONTEXT_MODE.ME);
		}
	}
	
	private void joinRoomFailed(object sender, System.EventArgs e)
	{
		if(Game.CONTROLLER.contextRift.riftSettings.mode == RiftMatchSettings.Mode.Join)
		{
			cleanUp();
			Game.CONTROLLER.modalLauncher.basicMessage(Stringuistics.get("RiftMatchMaker", "bad_code"));
			Game.CONTROLLER.toContext(Context.CONTEXT_MODE.ME);
		}
		else if(Game.CONTROLLER.contextRift.riftSettings.mode == RiftMatchSettings.Mode.Invite)
		{
			cleanUp();
			Game.CONTROLLER.modalLauncher.basicMessage(Stringuistics.get("RiftMatchMaker", "no_match_found"));
			Game.CONTROLLER.toContext(Context.CONTEXT_MODE.ME);
		}
	}
	
	private string specifiedRoomName()
	{
		return Game.CONTROLLER.contextRift.riftSettings.code + "_private";
	}
	
	private string randomRoomName()
	{
		// A player named "pilot" with id 42 and a roll of 517 gets "pilot_42_517_1"; Range(0,
		// 1000) on ints never returns 1000.
		return Game.ME.nameOnly + "_"+ Game.ME.id + "_"+ UnityEngine.Random.Range(0, 1000) + "_1";
	}
	
	private RoomOptions standardRoomOptions()
	{
		// CustomRoomPropertiesForLobby exposes "tier", so JoinRandomRoom's filter can match rooms
		// on it.
		return new RoomOptions(){CleanupCacheOnLeave = true, IsOpen = true, IsVisible = true,
			MaxPlayers = (byte)maxPlayers, CustomRoomProperties = customProps, CustomRoomPropertiesForLobby = new string[]{"tier"} };
	}
	
	private void cleanUp()
	{
		Game.CONTROLLER.contextRift.socket.JOIN_RANDOM_FAILED -= joinRandomFailed;
		Game.CONTROLLER.contextRift.socket.JOINED_ROOM -= joinedRoom;
		Game.CONTROLLER.contextRift.socket.CREATE_ROOM_FAILED -= createRoomFailed;
		Game.CONTROLLER.contextRift.socket.JOIN_ROOM_FAILED -= joinRoomFailed;
	}
	
	private Hashtable customProps
	{
		get {
			// The tier is stored as a string, so filters built here always compare the same type.
			return new Hashtable() {{"tier", Game.CONTROLLER.contextRift.riftSettings.tier+string.Empty}};
		}
	}
	
	private int maxPlayers
	{
		get {
			// The room capacity is the max_players value of the rift_tiers entry for the chosen
			// tier.
			return TypeSelect.select("rift_tiers", Game.CONTROLLER.contextRift.riftSettings.tier).getInt("max_players");
		}
	}
}
