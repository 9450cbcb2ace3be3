using System;
using System.Collections.Generic;

/// <summary>
/// The session that the auth server grants: the game's user id and auth key, and the outside platforms that the
/// login connected ({ user_id, auth, connections: { platform: { id, auth } } }).
/// </summary>
public class PublishingSession
{
    public enum ConnectedState
    {
        Connected,
        NotConnected
    }

    public string userId;
    public string auth;
    private Dictionary<string, object> _connections;

    public PublishingSession(Dictionary<string, object> reply)
    {
        userId = Convert.ToString(reply["user_id"]);
        auth = Convert.ToString(reply["auth"]);
        _connections = reply.ContainsKey("connections") ? reply["connections"] as Dictionary<string, object> : null;
        _connections = _connections ?? new Dictionary<string, object>();
    }

    /// <summary>
    /// How many platforms the session is connected through.
    /// </summary>
    public int connections
    {
        get { return _connections.Count; }
    }

    public ConnectedState getConnectionState(PublishingEngine.AuthenticationPlatform platform)
    {
        return _connections.ContainsKey(platform.ToString()) ? ConnectedState.Connected : ConnectedState.NotConnected;
    }

    /// <summary>
    /// The player's id on that platform; null when not connected through it.
    /// </summary>
    public string getForeignId(PublishingEngine.AuthenticationPlatform platform)
    {
        return foreign(platform, "id");
    }

    public string getForeignAuth(PublishingEngine.AuthenticationPlatform platform)
    {
        return foreign(platform, "auth");
    }

    private string foreign(PublishingEngine.AuthenticationPlatform platform, string field)
    {
        object connection;
        if (!_connections.TryGetValue(platform.ToString(), out connection))
        {
            return null;
        }
        return Convert.ToString((connection as Dictionary<string, object>)[field]);
    }
}
