/*
 * Connects to Photon Chat and relays messages on one channel at a time. Start opens a client that
 * persists across scene loads, and Update calls Service every frame so the client sends and
 * receives and its callbacks run. submit strips NGUI symbols and publishes a JSON object with dev,
 * author, body and alliance. OnGetMessages reads that object back and raises MESSAGE_RECEIVED only
 * for the channel chosen with setChannel. CONNECTED is raised when the client reports a
 * connection.
 */
using ExitGames.Client.Photon.Chat;
using ExitGames.Client.Photon;
using System.Collections.Generic;
using MiniJSON;
using UnityEngine;
using System;

/// <summary>
/// Handles chat across galaxy and specific channels.
/// </summary>
public class WorldChatData : MonoBehaviour, IChatClientListener {

    /// <summary>
    /// Data for one received message; alliance and dev are empty strings when the message lacks
    /// them.
    /// </summary>
    public class ChatEvent : EventArgs {
        public string userId = string.Empty;
        public string author = string.Empty;
        public string body = string.Empty;
        public string alliance = string.Empty;
        public string dev = string.Empty;

        public ChatEvent(string userId, string author, string body, string alliance, string dev){
            this.userId = userId;
            this.author = author;
            this.body = body;
            this.alliance = alliance;
            this.dev = dev;
        }
    }

    /////// EVENTS ///////
    public event EventHandler<EventArgs> CONNECTED;
    public event EventHandler<ChatEvent> MESSAGE_RECEIVED;

    /////// VARS ///////
    private string _channel;
    private ChatClient _client;
    /// <summary>
    /// Static, so channels already joined stay known across instances for the rest of the session.
    /// </summary>
    private static List<string> _CHANNEL_HISTORY = new List<string>();

    public WorldChatData() {

    }

    /// <summary>
    /// Start, Connect With Photon Chat Cloud for Authentication
    /// https://www.photonengine.com/en-US/Chat/Guide
    /// </summary>
    void Start() {
        // Keeps this object, and with it the connection, alive across scene loads.
        DontDestroyOnLoad(gameObject);

        _client = new ChatClient(this, ConnectionProtocol.Udp); // Photon SDK creating instance class of ChatClient and passing in overriding protocol from Default TCP to UDP
        // Authenticates with the player's id, which becomes the sender id reported in
        // OnGetMessages.
        _client.Connect("PHOTON_CHAT_APP_ID", "1.0", new AuthenticationValues(Game.ME.id));
    }

    /// <summary>
    /// Disconnect only queues the request; Service then sends it before the client reference is
    /// dropped.
    /// </summary>
    void OnDestroy() {
        if (_client != null) {
            _client.Disconnect();
            _client.Service();
            _client = null;
        }
    }

    public void submit(string s, string channel) {
        // clear tags
        s = NGUIText.StripSymbols(s);

        Dictionary<string, string> tmpData = new Dictionary<string, string>();
        tmpData["dev"] = Game.ME.val("dev").ToString();
        tmpData["author"] = Game.ME.name.Trim();
        tmpData["body"] = s.Trim();
        // Stays empty when the player has no alliance; otherwise it holds the trimmed alliance
        // name.
        tmpData["alliance"] = string.Empty;

        if(Game.ME.alliance != null){
            tmpData["alliance"] = (Game.ME.alliance.val("name") + string.Empty).Trim();
        }

        string message = Json.Serialize( tmpData );
        // Publishes to the given channel, which need not be the channel currently being listened
        // to.
        _client.PublishMessage(channel, message);
    }

    public void OnGetMessages(string channelName, string[] senders, object[] messages) {
        // Messages from any channel other than the current one are dropped.
        if(_channel != channelName){
            return;
        }

        for (int i = 0; i < senders.Length; i++) {
            string userId = senders[i];
            // Appending an empty string turns the message object into a string for the JSON
            // parser. Each message is expected to be an object with author and body.
            Dictionary<string, object> data = Json.Deserialize(messages[i] + string.Empty) as Dictionary<string, object>;
            string alliance = string.Empty;
            if (data.ContainsKey("alliance")) {
                alliance = data["alliance"] + string.Empty;
            }
            string dev = string.Empty;
            if (data.ContainsKey("dev")) {
                dev = data["dev"] + string.Empty;
            }
            if (MESSAGE_RECEIVED != null) {
                MESSAGE_RECEIVED(this, new ChatEvent(userId, data["author"]+string.Empty, data["body"] + string.Empty, alliance, dev));
            }
        }
    }

    public bool isConnected {
        get {
            // Connected means the client has reached the front end state, not merely that it was
            // created.
            return _client != null && _client.State == ChatState.ConnectedToFrontEnd;
        }
    }

    public void OnDisconnected() {
        
    }


    public void OnConnected() {
        if(CONNECTED != null) {
            CONNECTED(this, new EventArgs());
        }
    }

    public void setChannel(string s) {
        // Repeated calls with the current channel do nothing.
        if(_channel == s) {
            return;
        }

        // leave the old channel
        if(_channel != null) {
            _client.Unsubscribe(new string[] { _channel });
        }

        _channel = s;
        // A history count of 0 for a channel already joined this session asks for no old messages,
        // so they are not delivered again. A count of -1 for a new channel takes the server's
        // default history.
        _client.Subscribe(new string[] { s }, (_CHANNEL_HISTORY.Contains(s)? 0 : -1));
        if (!_CHANNEL_HISTORY.Contains(s)) {
            _CHANNEL_HISTORY.Add(s);
        }
    }

    public void OnSubscribed(string[] channels, bool[] results) {
    }

    public void OnChatStateChange(ChatState state) {
    }

    public void OnPrivateMessage(string sender, object message, string channelName) {
    }

    public void OnUnsubscribed(string[] channels) {
    }

    public void OnStatusUpdate(string user, int status, bool gotMessage, object message) {
    }


    public void OnApplicationQuit() {
        if (_client != null){
            _client.Disconnect();
            _client.Service();				//To flush disconnect request
        _client = null;
        }
    }

    /// <summary>
    /// Service must run regularly; without it, no messages are sent or received and no callbacks
    /// fire.
    /// </summary>
    public void Update() {
        if (_client != null){
            _client.Service();
        }
    }

    public void DebugReturn(ExitGames.Client.Photon.DebugLevel level, string message) {
    }
}
