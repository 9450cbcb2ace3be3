// Stand-in for Photon Unity Networking (PUN): an in-process cloud where clients connect at once, meet in rooms and raise events; callbacks come a frame later.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Hashtable = ExitGames.Client.Photon.Hashtable;

public static class PhotonNetwork
{
    public delegate void EventCallback(byte eventCode, object content, int senderId);

    static PhotonClient C => PhotonClient.current;
    public static EventCallback OnEventCall { get => C.onEvent; set => C.onEvent = value; }
    public static readonly NetworkingPeer networkingPeer = new NetworkingPeer();
    public static bool connected => C.server != null;
    public static bool connectedAndReady => connected;
    /// <summary>
    /// Always false, because connecting completes at once here. PUN reports true while a connection
    /// is being made.
    /// </summary>
    public static bool connecting => false;
    public static bool insideLobby => C.inLobby;
    public static PhotonPlayer player => C.player;
    public static Room room => C.room;
    public static PhotonPlayer[] playerList => C.room?.players.ToArray() ?? new[] { C.player };
    public static bool isMasterClient => C.room != null && C.room.players[0] == C.player;

    public static bool ConnectToRegion(CloudRegionCode region, string gameVersion)
    {
        if (connected) return false;
        C.server = region + "/" + gameVersion; C.inLobby = true;
        C.Send("OnConnectedToPhoton"); C.Send("OnJoinedLobby");
        return true;
    }

    public static void Disconnect()
    {
        if (!connected) return;
        if (C.room != null) C.Leave(false);
        C.server = null; C.inLobby = false;
        C.Send("OnDisconnectedFromPhoton");
    }

    public static bool JoinLobby()
    {
        if (!Ready) return false;
        C.inLobby = true; C.Send("OnJoinedLobby");
        return true;
    }

    public static bool CreateRoom(string roomName, RoomOptions roomOptions, TypedLobby typedLobby)
    {
        if (!Ready) return false;
        if (Find(roomName) != null) { C.Send("OnPhotonCreateRoomFailed", new object[] { (short)32766, "A game with the specified id already exist." }); return true; }
        var r = new Room(roomName ?? Guid.NewGuid().ToString(), roomOptions ?? new RoomOptions(), C.server);
        PhotonClient.rooms.Add(r);
        C.Send("OnCreatedRoom"); C.Enter(r);
        return true;
    }

    public static bool JoinRoom(string roomName)
    {
        if (!Ready) return false;
        var r = Find(roomName);
        short code = r == null ? (short)32758 : !r.open ? (short)32764 : r.full ? (short)32765 : (short)0;
        if (code != 0) C.Send("OnPhotonJoinRoomFailed", new object[] { code, "Cannot join game " + roomName });
        else C.Enter(r);
        return true;
    }

    public static bool JoinOrCreateRoom(string roomName, RoomOptions roomOptions, TypedLobby typedLobby) =>
        Find(roomName) != null ? JoinRoom(roomName) : CreateRoom(roomName, roomOptions, typedLobby);

    public static bool JoinRandomRoom(Hashtable expectedCustomRoomProperties, byte expectedMaxPlayers)
    {
        if (!Ready) return false;
        var want = expectedCustomRoomProperties ?? new Hashtable();
        var r = PhotonClient.rooms.FirstOrDefault(x => x.server == C.server && x.open && x.visible && !x.full
            && (expectedMaxPlayers == 0 || x.maxPlayers == expectedMaxPlayers)
            && want.Keys.Cast<object>().All(k => x.lobbyProps.Contains(k as string) && Equals(x.customProperties[k], want[k])));
        if (r == null) C.Send("OnPhotonRandomJoinFailed", new object[] { (short)32760, "No match found" });
        else C.Enter(r);
        return true;
    }

    // The kicked player leaves the room when the request reaches it.
    public static bool CloseConnection(PhotonPlayer kickPlayer)
    {
        if (!isMasterClient || kickPlayer?.client.room != C.room) return false;
        var r = C.room; var k = kickPlayer.client;
        k.Post(() => { if (k.room == r) k.Leave(true); });
        return true;
    }

    public static bool RaiseEvent(byte eventCode, object eventContent, bool sendReliable, RaiseEventOptions options)
    {
        if (C.room == null) return false;
        // sendReliable is ignored, and nothing is cached for players who join later. Each event
        // reaches the chosen players that are still in the room on their next frame.
        options = options ?? RaiseEventOptions.Default;
        var r = C.room; var me = C.player; int sender = me.ID;
        var to = options.TargetActors != null ? r.players.Where(p => options.TargetActors.Contains(p.ID))
            : options.Receivers == ReceiverGroup.All ? r.players
            : options.Receivers == ReceiverGroup.MasterClient ? r.players.Take(1) : r.players.Where(p => p != me);
        foreach (var p in to.ToList())
        {
            var k = p.client; var content = Copy(eventContent);
            k.Post(() => { if (k.room == r) k.onEvent?.Invoke(eventCode, content, sender); });
        }
        return true;
    }

    static bool Ready => connected && C.room == null;
    static Room Find(string name) => PhotonClient.rooms.FirstOrDefault(r => r.server == C.server && r.name == name);

    // What crosses the wire arrives as the receiver's own copy of the tables and arrays sent.
    internal static object Copy(object o)
    {
        if (o is Hashtable h) { var c = new Hashtable(); foreach (DictionaryEntry e in h) c[Copy(e.Key)] = Copy(e.Value); return c; }
        if (o is Array a) { var c = Array.CreateInstance(a.GetType().GetElementType(), a.Length); for (int i = 0; i < a.Length; i++) c.SetValue(Copy(a.GetValue(i)), i); return c; }
        // Any other object, such as a List or a custom class, reaches the receiver as the same
        // instance. Photon serializes every value and rejects types it cannot serialize.
        return o;
    }
}

// Stand-in only: one connection to the in-process cloud. PhotonNetwork acts on PhotonClient.current; a test makes
// another player with new PhotonClient() and sets current to drive it. The cloud is emptied when EngineLoop.Reset() ends the frame loop.
public class PhotonClient
{
    internal static readonly List<Room> rooms = new List<Room>();
    public static PhotonClient current = new PhotonClient { Receiver = PhotonMono.ToScene };
    public Action<string, object> Receiver; // takes this client's PUN callbacks (name, argument); the first client's go to the scene
    internal PhotonNetwork.EventCallback onEvent;
    internal readonly PhotonPlayer player;
    internal string server;
    internal bool inLobby;
    internal Room room;

    public PhotonClient() { player = new PhotonPlayer(this); }

    internal void Post(Action a) => PhotonMono.Post(() => { var was = current; current = this; try { a(); } finally { current = was; } });
    internal void Send(string callback, object arg = null) => Post(() => Receiver?.Invoke(callback, arg));

    internal void Enter(Room r)
    {
        foreach (var p in r.players) p.client.Send("OnPhotonPlayerConnected", player);
        player.ID = ++r.lastId; r.players.Add(player); room = r; inLobby = false;
        Send("OnJoinedRoom");
    }

    internal void Leave(bool toLobby)
    {
        var r = room; bool wasMaster = r.players[0] == player;
        r.players.Remove(player); room = null;
        if (r.players.Count == 0) rooms.Remove(r);
        foreach (var p in r.players)
        {
            p.client.Send("OnPhotonPlayerDisconnected", player);
            if (wasMaster) p.client.Send("OnMasterClientSwitched", r.players[0]);
        }
        Send("OnLeftRoom");
        if (toLobby) { inLobby = true; Send("OnJoinedLobby"); }
    }
}

/// <summary>
/// RoundTripTime stays 0 here. PUN's peer reports the measured round trip in milliseconds.
/// </summary>
public class NetworkingPeer { public int RoundTripTime; }

// PUN's hidden object: runs what arrives each frame.
class PhotonMono : MonoBehaviour
{
    static PhotonMono _instance;
    readonly Queue<Action> _pending = new Queue<Action>();

    internal static void Post(Action a)
    {
        if (_instance == null) { var go = new GameObject("PhotonMono"); DontDestroyOnLoad(go); _instance = go.AddComponent<PhotonMono>(); }
        _instance._pending.Enqueue(a);
    }

    void Update() { for (int n = _pending.Count; n > 0; n--) _pending.Dequeue()(); }

    void OnDestroy()
    {
        if (_instance != this) return;
        _instance = null; PhotonClient.rooms.Clear(); PhotonClient.current = new PhotonClient { Receiver = ToScene };
    }

    // As PUN does: the message by name to every MonoBehaviour of the scene.
    internal static void ToScene(string name, object arg)
    {
        foreach (var go in FindObjectsOfType<MonoBehaviour>().Select(m => m.gameObject).Distinct().ToList())
            if (go != null) go.SendMessage(name, arg, SendMessageOptions.DontRequireReceiver);
    }
}
