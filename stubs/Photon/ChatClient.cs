// Stand-in for Photon Chat: an in-process chat server; connecting succeeds, published messages reach the channel's subscribers on their next Service().
using System;
using System.Collections.Generic;
using System.Linq;

namespace ExitGames.Client.Photon.Chat
{
    public enum ChatState { Uninitialized, ConnectingToFrontEnd, ConnectedToFrontEnd, Disconnecting, Disconnected }

    public class AuthenticationValues
    {
        public string UserId;
        public AuthenticationValues(string userId) { UserId = userId; }
    }

    public interface IChatClientListener
    {
        void DebugReturn(DebugLevel level, string message);
        void OnDisconnected();
        void OnConnected();
        void OnChatStateChange(ChatState state);
        void OnGetMessages(string channelName, string[] senders, object[] messages);
        void OnPrivateMessage(string sender, object message, string channelName);
        void OnSubscribed(string[] channels, bool[] results);
        void OnUnsubscribed(string[] channels);
        void OnStatusUpdate(string user, int status, bool gotMessage, object message);
    }

    public class ChatClient
    {
        const int HistoryLength = 100;
        class Channel { public readonly List<ChatClient> subscribers = new List<ChatClient>(); public readonly List<(string sender, object message)> history = new List<(string, object)>(); }
        static readonly Dictionary<string, Channel> channels = new Dictionary<string, Channel>();

        readonly IChatClientListener _listener;
        readonly Queue<Action> _pending = new Queue<Action>();
        string _userId;
        public ChatState State { get; private set; }

        /// <summary>
        /// The protocol is ignored, and no transport is opened.
        /// </summary>
        public ChatClient(IChatClientListener listener, ConnectionProtocol protocol = ConnectionProtocol.Udp) { _listener = listener; }

        bool connected => State == ChatState.ConnectedToFrontEnd;
        void ToState(ChatState s) { State = s; _listener.OnChatStateChange(s); }
        static Channel Get(string name) => channels.TryGetValue(name, out var c) ? c : channels[name] = new Channel();

        public bool Connect(string appId, string appVersion, AuthenticationValues authValues)
        {
            _userId = authValues?.UserId ?? Guid.NewGuid().ToString();
            State = ChatState.ConnectingToFrontEnd;
            // Connecting always succeeds on the next Service() and jumps straight to
            // ConnectedToFrontEnd, with no callback for the connecting state. Photon Chat first
            // passes through name-server and authentication states, and connecting can fail.
            _pending.Enqueue(() => { ToState(ChatState.ConnectedToFrontEnd); _listener.OnConnected(); });
            return true;
        }

        public void Service() { for (int n = _pending.Count; n > 0; n--) _pending.Dequeue()(); }

        // messagesFromHistory: 0 none, -1 all that the channel keeps, else the last n.
        public bool Subscribe(string[] channels, int messagesFromHistory)
        {
            if (!connected) return false;
            foreach (var name in channels)
            {
                var c = Get(name);
                if (!c.subscribers.Contains(this)) c.subscribers.Add(this);
                var old = c.history.Skip(messagesFromHistory < 0 ? 0 : Math.Max(0, c.history.Count - messagesFromHistory)).ToList();
                if (old.Count > 0) _pending.Enqueue(() => _listener.OnGetMessages(name, old.Select(m => m.sender).ToArray(), old.Select(m => m.message).ToArray()));
            }
            // Every channel is reported as subscribed. In Photon Chat the server's results can
            // mark a channel as failed.
            _pending.Enqueue(() => _listener.OnSubscribed(channels, channels.Select(_ => true).ToArray()));
            return true;
        }

        public bool Unsubscribe(string[] channels)
        {
            if (!connected) return false;
            foreach (var name in channels) Get(name).subscribers.Remove(this);
            _pending.Enqueue(() => _listener.OnUnsubscribed(channels));
            return true;
        }

        public bool PublishMessage(string channelName, object message)
        {
            if (!connected) return false;
            var c = Get(channelName);
            c.history.Add((_userId, message));
            if (c.history.Count > HistoryLength) c.history.RemoveAt(0);
            foreach (var s in c.subscribers) s._pending.Enqueue(() => s._listener.OnGetMessages(channelName, new[] { _userId }, new[] { message }));
            return true;
        }

        public void Disconnect()
        {
            if (State != ChatState.ConnectedToFrontEnd && State != ChatState.ConnectingToFrontEnd) return;
            foreach (var c in channels.Values) c.subscribers.Remove(this);
            State = ChatState.Disconnecting;
            _pending.Enqueue(() => { ToState(ChatState.Disconnected); _listener.OnDisconnected(); });
        }
    }
}
