// Stand-in for the old Photon Chat client (ExitGames.Client.Photon.Chat; not the real Photon code): an in-process chat server.
using System;
using System.Collections.Generic;

namespace ExitGames.Client.Photon.Chat
{
    public enum ChatState
    {
        Uninitialized,
        ConnectedToFrontEnd,
        Disconnected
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

    // Every client of the process meets on this one server. What the server sends a client waits
    // in that client's queue until its Service() call raises the listener callbacks.
    public class ChatClient
    {
        const int offline = 0; // Photon Chat's ChatUserStatus.Offline

        static readonly List<ChatClient> online = new List<ChatClient>();

        readonly IChatClientListener listener;
        readonly Queue<Action> incoming = new Queue<Action>();
        readonly HashSet<string> channels = new HashSet<string>();
        readonly HashSet<string> friends = new HashSet<string>();
        string userId;
        int status = offline;

        public ChatClient(IChatClientListener listener)
        {
            this.listener = listener;
        }

        public string ChatRegion { get; set; }

        public ChatState State { get; private set; }

        /// <summary>
        /// The app id, version and region are ignored. The state goes straight to
        /// ConnectedToFrontEnd on the next Service call, while Photon first passes through
        /// name-server and authentication states.
        /// </summary>
        public bool Connect(string appId, string appVersion, AuthenticationValues authValues)
        {
            if (online.Contains(this)) return false;
            userId = authValues.UserId;
            online.Add(this);
            incoming.Enqueue(() =>
            {
                State = ChatState.ConnectedToFrontEnd;
                listener.OnChatStateChange(State);
                listener.OnConnected();
            });
            return true;
        }

        public void Disconnect()
        {
            if (!online.Contains(this)) return;
            SetOnlineStatus(offline);
            online.Remove(this);
            channels.Clear();
            incoming.Clear();
            incoming.Enqueue(() =>
            {
                State = ChatState.Disconnected;
                listener.OnChatStateChange(State);
                listener.OnDisconnected();
            });
        }

        public void Service()
        {
            for (int n = incoming.Count; n > 0 && incoming.Count > 0; n--)
            {
                incoming.Dequeue()();
            }
        }

        /// <summary>
        /// Every channel is granted and no message history is sent, while the Photon server can
        /// refuse a channel and can send its recent messages.
        /// </summary>
        public bool Subscribe(string[] channelNames)
        {
            if (!online.Contains(this)) return false;
            channels.UnionWith(channelNames);
            bool[] results = new bool[channelNames.Length];
            for (int i = 0; i < results.Length; i++) results[i] = true;
            incoming.Enqueue(() => listener.OnSubscribed(channelNames, results));
            return true;
        }

        public bool Unsubscribe(string[] channelNames)
        {
            if (!online.Contains(this)) return false;
            channels.ExceptWith(channelNames);
            incoming.Enqueue(() => listener.OnUnsubscribed(channelNames));
            return true;
        }

        // Every subscriber of the channel gets the message, the sender included.
        public bool PublishMessage(string channelName, object message, bool forwardAsWebhook = false)
        {
            if (!online.Contains(this)) return false;
            string sender = userId;
            foreach (ChatClient client in online)
            {
                if (!client.channels.Contains(channelName)) continue;
                ChatClient receiver = client;
                receiver.incoming.Enqueue(() => receiver.listener.OnGetMessages(channelName, new[] { sender }, new[] { message }));
            }
            return true;
        }

        // The target's clients get the message, and the sender gets its own copy.
        public bool SendPrivateMessage(string target, object message, bool encrypt = false)
        {
            if (!online.Contains(this)) return false;
            string sender = userId;
            string channelName = sender + ":" + target;
            foreach (ChatClient client in online)
            {
                if (client != this && client.userId != target) continue;
                ChatClient receiver = client;
                receiver.incoming.Enqueue(() => receiver.listener.OnPrivateMessage(sender, message, channelName));
            }
            return true;
        }

        // Everyone who has this user as a friend hears of the new status.
        public bool SetOnlineStatus(int newStatus)
        {
            if (!online.Contains(this)) return false;
            status = newStatus;
            string user = userId;
            foreach (ChatClient client in online)
            {
                if (!client.friends.Contains(user)) continue;
                ChatClient receiver = client;
                receiver.incoming.Enqueue(() => receiver.listener.OnStatusUpdate(user, newStatus, false, null));
            }
            return true;
        }

        // The status of each new friend who is online now is sent at once.
        public bool AddFriends(string[] friendIds)
        {
            if (!online.Contains(this)) return false;
            friends.UnionWith(friendIds);
            foreach (ChatClient client in online)
            {
                if (Array.IndexOf(friendIds, client.userId) < 0 || client.status == offline) continue;
                string user = client.userId;
                int userStatus = client.status;
                incoming.Enqueue(() => listener.OnStatusUpdate(user, userStatus, false, null));
            }
            return true;
        }

        public bool RemoveFriends(string[] friendIds)
        {
            if (!online.Contains(this)) return false;
            friends.ExceptWith(friendIds);
            return true;
        }
    }
}
