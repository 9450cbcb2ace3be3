// Stand-in for Photon Unity Networking (PUN) and the Photon client library: rooms, players, options and the Hashtable they carry.
using System.Collections;
using System.Collections.Generic;
using Hashtable = ExitGames.Client.Photon.Hashtable;

public class Room
{
    public string name;
    public bool open, visible;
    public int maxPlayers;
    public Hashtable customProperties { get; } = new Hashtable();
    public int playerCount => players.Count;
    internal readonly List<PhotonPlayer> players = new List<PhotonPlayer>();
    internal readonly string server;
    internal readonly string[] lobbyProps;
    internal int lastId;
    internal bool full => maxPlayers > 0 && players.Count >= maxPlayers;

    internal Room(string name, RoomOptions o, string server)
    {
        this.name = name; this.server = server; open = o.IsOpen; visible = o.IsVisible; maxPlayers = o.MaxPlayers;
        lobbyProps = o.CustomRoomPropertiesForLobby ?? new string[0];
        if (o.CustomRoomProperties != null) PhotonPlayer.Merge(customProperties, o.CustomRoomProperties);
    }

    public void SetCustomProperties(Hashtable propertiesToSet)
    {
        PhotonPlayer.Merge(customProperties, propertiesToSet);
        foreach (var p in players) p.client.Send("OnPhotonCustomRoomPropertiesChanged", PhotonNetwork.Copy(propertiesToSet));
    }
}

public class PhotonPlayer
{
    public int ID = -1;
    public string name = string.Empty;
    public Hashtable customProperties { get; } = new Hashtable();
    internal readonly PhotonClient client;
    public bool isLocal => client == PhotonClient.current;

    internal PhotonPlayer(PhotonClient client) { this.client = client; }

    public void SetCustomProperties(Hashtable propertiesToSet)
    {
        Merge(customProperties, propertiesToSet);
        if (client.room != null)
            foreach (var p in client.room.players) p.client.Send("OnPhotonPlayerPropertiesChanged", new object[] { this, PhotonNetwork.Copy(propertiesToSet) });
    }

    // A null value removes the key, as Photon does.
    internal static void Merge(Hashtable into, Hashtable props)
    {
        foreach (DictionaryEntry e in props) if (e.Value == null) into.Remove(e.Key); else into[e.Key] = PhotonNetwork.Copy(e.Value);
    }
}

/// <summary>
/// An empty behaviour in this stub: it has no view ID, ownership or RPC calls, unlike PUN's
/// PhotonView.
/// </summary>
public class PhotonView : UnityEngine.MonoBehaviour { }

public class RoomOptions
{
    public bool IsVisible = true, IsOpen = true, CleanupCacheOnLeave = true;
    public byte MaxPlayers;
    public Hashtable CustomRoomProperties;
    public string[] CustomRoomPropertiesForLobby;
}

public class TypedLobby { public static readonly TypedLobby Default = new TypedLobby(); }

public class RaiseEventOptions
{
    public static readonly RaiseEventOptions Default = new RaiseEventOptions();
    public EventCaching CachingOption;
    public ReceiverGroup Receivers;
    public int[] TargetActors;
}

public enum ReceiverGroup : byte { Others, All, MasterClient }
public enum EventCaching : byte { DoNotCache }
public enum CloudRegionCode { eu, us, asia }

namespace ExitGames.Client.Photon
{
    // Like Photon's: a missing key reads as null.
    public class Hashtable : System.Collections.Hashtable { }
    /// <summary>
    /// Only Udp is defined here, while Photon's ConnectionProtocol also has Tcp and WebSocket
    /// members.
    /// </summary>
    public enum ConnectionProtocol : byte { Udp }
    /// <summary>
    /// This stub defines no levels, unlike Photon's DebugLevel, which names OFF, ERROR, WARNING,
    /// INFO and ALL.
    /// </summary>
    public enum DebugLevel : byte { }
}
