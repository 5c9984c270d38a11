/*
 * Keeps one Photon Chat connection for the local player and routes everything that arrives on it
 * into the player's data and menus. Setup must run first: it picks the global channel plus the
 * guild channel and connects, and OnConnected then subscribes and sends a check for duplicate
 * sessions. Incoming channel messages are parsed as JSON ChatMessageData and drive the
 * practice-match list, kicks, the global and guild log lists and the open chat menu. Incoming
 * private messages drive invites, practice challenges, online checks and the duplicate-login
 * check. Disconnects start a named reconnect coroutine, and failed history downloads are retried
 * from Update with a growing delay.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using ExitGames.Client.Photon.Chat;

/// <summary>
/// Built as the IChatClientListener of its own ChatClient, so OnConnected, OnGetMessages,
/// OnPrivateMessage and the other callbacks below are called on this component.
/// </summary>
public class ChatGlobalManager : MonoBehaviour, IChatClientListener
{
    /// <summary>
    /// Backing field of chatClient. The getter creates the client on first access.
    /// </summary>
    private ChatClient _chatClient;
    public PlayerDataManager playerData;
    /// <summary>
    /// Set when a guild event arrives while the chat menu is not open. Nothing in this class clears
    /// it.
    /// </summary>
    public bool newGuildChatMessages;
    /// <summary>
    /// Set by SucribeNewChannel so that the next non-global OnSubscribed publishes one Join event.
    /// That handler then clears it.
    /// </summary>
    private bool adviceGuildOnSuscribe;
    /// <summary>
    /// True from OnConnected until OnDisconnected. CheckIfDisconnected uses it both to gate calls
    /// and to decide whether to reconnect.
    /// </summary>
    private bool chatReady;
    /// <summary>
    /// Set by pause and quit. While it is true, each AttemptReconnect round waits an extra 10
    /// seconds.
    /// </summary>
    private bool appPaused;
    private bool setupPassed;
    private const string globalChatChannel = "Global";
    /// <summary>
    /// Only one online check can be pending. A new CheckUserOnline replaces the callback of an
    /// earlier one.
    /// </summary>
    private Action<bool> checkOnlineCallback;
    private bool gameAlreadyBlocked;

    /// <summary>
    /// These flags are raised inside the history-download callbacks and acted on, then lowered, in
    /// Update.
    /// </summary>
    private bool downloadedGlobalChat, downloadedLodgeChat, failedGlobalChat, failedLodgeChat;
    private int refreshChatCounter = 0;
    /// <summary>
    /// Seconds a retry coroutine waits before downloading again. Both channels share it; it goes up
    /// by 1 per retry and is reset to 1 on any success, so three global failures in a row wait 1, 2
    /// and then 3 seconds.
    /// </summary>
    private float repeatWait = 1f;

    /// <summary>
    /// Creating the client lazily means region must be set before the first access. Later changes
    /// to region do not reach an existing client.
    /// </summary>
    public ChatClient chatClient
    {
        get
        {
            if(_chatClient == null)
            {
                _chatClient = new ChatClient(this);
                _chatClient.ChatRegion = region;
            }
            return _chatClient;
        }
        set
        {
            _chatClient = value;
        }
    }

    public string region = "EU";
    /// <summary>
    /// Channels to subscribe on every OnConnected, so a reconnect subscribes again to the same
    /// channels.
    /// </summary>
    List<string> subscribeChannels = new List<string>();
    /// <summary>
    /// Presence of guild members (lodgeFriendStates) and of friends (friendStates), keyed by player
    /// id. RefreshFriendsStatusList fills them and OnStatusUpdate changes their values.
    /// </summary>
    public Dictionary<string, ChatPlayerStatus> lodgeFriendStates = new Dictionary<string, ChatPlayerStatus>();
    public Dictionary<string, ChatPlayerStatus> friendStates = new Dictionary<string, ChatPlayerStatus>();
    /// <summary>
    /// Channels confirmed by OnSubscribed and removed by OnUnsubscribed.
    /// </summary>
    List<string> suscribedChannels = new List<string>();

    public List<PracticeMatchPending> pendingPracticeMatches = new List<PracticeMatchPending>();
    /// <summary>
    /// True until that channel's history has been downloaded. ClearGuildChatLog sets the guild flag
    /// back to true for the next guild.
    /// </summary>
    private bool pendingGlobalChat = true, pendingLodgeChat = true;

    /// <summary>
    /// Remembers the guild channel so that the global-history callback and the retry coroutine can
    /// fetch its history later.
    /// </summary>
    private string lodgeChatChannel = string.Empty;

    /// <summary>
    /// Each of these is true while playerData holds a reference to that menu, and it gates every
    /// call into that menu.
    /// </summary>
    private bool IsInMembersMenu => playerData.guildMenu != null;
    private bool isInChatMenu => playerData.guildChatMenu != null;
    private bool isInGameMenu => playerData.gameMenuManager != null;

    /// <summary>
    /// Must run before any connection attempt, because ConnectToChatServer returns early until
    /// setupPassed is set. The guild channel is added only if the player is in a guild, and the
    /// guild log starts with an Announcement entry.
    /// </summary>
    public void Setup()
    {
        setupPassed = true;
        subscribeChannels.Add(globalChatChannel);
        if (playerData.isInGuild)
        {
            subscribeChannels.Add(playerData.playerGuildId);
        }
        ConnectToChatServer();
        playerData.logStringClan.Add(CreateChatEvent(ChatMessageType.Announcement));
    }

    public void DebugReturn(ExitGames.Client.Photon.DebugLevel level, string message)
    {
        CustomDebug.Log("ChatGlobal CustomDebug message: " + message);
    }

    /// <summary>
    /// The other client answers CheckUserOnline with AckUserOnline, which OnPrivateMessage turns
    /// into callback(true). If no answer arrives within 4 seconds, the timer calls callback(false).
    /// Whichever comes first nulls the callback, so it fires once.
    /// </summary>
    public void CheckUserOnline(string playfabId, Action<bool> callback)
    {
        checkOnlineCallback = callback;
        SendPrivateMessage(playfabId, new PrivateMessageData(PrivateMessages.CheckUserOnline));
        StartCoroutine(CheckOnlineUserTimer());
    }

    private IEnumerator CheckOnlineUserTimer()
    {
        {
            yield return new WaitForSeconds(4f);
            if (checkOnlineCallback != null)
            {
                checkOnlineCallback(false);
                checkOnlineCallback = null;
            }
        }
    }

    public void OnChatStateChange(ChatState state)
    {
    }

    /// <summary>
    /// Logs in with the PlayFab id as the chat user id and the environment-and-bundles version
    /// string as the app version. No custom authentication is used.
    /// </summary>
    private void ConnectToChatServer()
    {
        if (!setupPassed) return;

        CustomDebug.Log("Attempting to connect to chat server version " + playerData.gameVersionWithEnviromentAndBundles);

        AuthenticationValues auth = new AuthenticationValues();
        auth.UserId = playerData.playFabId;
        auth.AuthType = CustomAuthenticationType.None;
        chatClient.Connect(PhotonNetwork.PhotonServerSettings.ChatAppID, playerData.gameVersionWithEnviromentAndBundles, auth);
    }

    public void SetVisibleMode()
    {
        SetOnlineStatus(GameStaticData.chatInvisibleModeOn ? ChatPlayerStatus.Away : ChatPlayerStatus.Connected);
    }

    /// <summary>
    /// Subscribes every remembered channel, then sends the duplicate-session check carrying this
    /// session's login time.
    /// </summary>
    public void OnConnected()
    {
        CustomDebug.Log("ChatGlobal connected!");
        chatClient.Subscribe(subscribeChannels.ToArray());
        chatReady = true;
        SendDuplicateCheck(PrivateMessages.DuplicateConnectionCheck);
    }

    /// <summary>
    /// Sends a private message to the player's own id. Any session signed in with that id handles
    /// it in ReceiveMessageWithSameId, which compares the attached serverTimeOnLogin.
    /// </summary>
    private void SendDuplicateCheck(PrivateMessages messageType)
    {
        CustomDebug.Log("SendDuplicateCheck with message: " + messageType.ToString());
        SendPrivateMessage(playerData.playFabId, new PrivateMessageData(messageType, playerData.serverTimeOnLogin));
    }

    /// <summary>
    /// Sets appPaused and stops the reconnect loop before disconnecting.
    /// </summary>
    void OnApplicationQuit()
    {
        appPaused = true;
        StopCoroutine("AttemptReconnect");
        if (chatClient != null)
            chatClient.Disconnect();
    }

    /// <summary>
    /// Clearing chatReady makes CheckIfDisconnected try to connect again. Stopping the coroutine by
    /// name before restarting it keeps only one reconnect loop running.
    /// </summary>
    public void OnDisconnected()
    {
        CustomDebug.LogWarning("Disconnected from chat server");
        chatReady = false;
        StopCoroutine("AttemptReconnect");
        StartCoroutine("AttemptReconnect");
    }

    /// <summary>
    /// Every 4 seconds it calls CheckIfDisconnected, which calls Connect while chatReady is false.
    /// When paused, a round takes 14 seconds. The loop ends once the client leaves the Disconnected
    /// state or the component is destroyed, which Unity's overloaded null check detects.
    /// </summary>
    private IEnumerator AttemptReconnect()
    {
        while (chatClient.State == ChatState.Disconnected && this != null)
        {
            yield return new WaitForSeconds(4);

            if(this == null)
            {
                yield break;
            }

            CheckIfDisconnected();

            if (appPaused)
            {
                yield return new WaitForSeconds(10f);
            }
        }
    }

    /// <summary>
    /// Returns true only when connected. Otherwise it starts a connection attempt and returns
    /// false, so callers use it as a gate that also reconnects.
    /// </summary>
    private bool CheckIfDisconnected()
    {
        if (this == null || chatClient == null) return false;
        if(!chatReady)
        {
            ConnectToChatServer();
        }
        return chatReady;
    }

    /// <summary>
    /// Remembers the channel for later reconnects and flags it so that OnSubscribed announces a
    /// Join on it.
    /// </summary>
    public void SucribeNewChannel(string channel)
    {
        if (subscribeChannels.IndexOf(channel) < 0)
        {
            subscribeChannels.Add(channel);
        }
        string[] channels = new string[] { channel };
        adviceGuildOnSuscribe = true;
        chatClient.Subscribe(channels);
    }

    /// <summary>
    /// The Leave event is published before unsubscribing, so it still reaches the channel. The
    /// guild log is then reset, and guild history is marked pending for any later guild.
    /// </summary>
    public void UnsucribeNewChannel(string channel)
    {
        if (subscribeChannels.IndexOf(channel) >= 0)
        {
            subscribeChannels.Remove(channel);
        }
        string[] channels = new string[] { channel };
        SendJoingOrLeavingGuild(ChatMessageType.Leave, channel);
        chatClient.Unsubscribe(channels);
        ClearGuildChatLog();
    }

    /// <summary>
    /// Join and Leave events carry the player's maxRating as text in the data field.
    /// </summary>
    private void SendJoingOrLeavingGuild(ChatMessageType action, string channel)
    {
        ChatMessageData guildChatEvent = CreateChatEvent(action, playerData.maxRating.ToString());
        SendChatEvent(guildChatEvent, channel);
    }

    public void SendInviting(string invitedUserName, string channel)
    {
        ChatMessageData guildChatEvent = CreateChatEventWithTarget(ChatMessageType.InvitePlayer, string.Empty, invitedUserName);
        SendChatEvent(guildChatEvent, channel);
    }

    public void SendGuildRankChange(string user, string channel, bool promote, int newGuildRank)
    {
        ChatMessageType action = promote ? ChatMessageType.Promoted : ChatMessageType.Demoted;
        ChatMessageData guildChatEvent = CreateChatEventWithTarget(action, string.Empty, user, newGuildRank.ToString());
        SendChatEvent(guildChatEvent, channel);
    }

    /// <summary>
    /// Publishes the event as JSON and at once processes it locally, so the sender's log and UI
    /// update without waiting. The server's echo is then sent to RecordOwnMessageInDb in
    /// OnGetMessages instead of being processed a second time.
    /// </summary>
    public void SendChatEvent(ChatMessageData chatEvent, string channel)
    {
        string chatEventToSend = JsonUtility.ToJson(chatEvent);
        chatClient.PublishMessage(channel, chatEventToSend, false);
        ProcessChatEventReceived(chatEvent, playerData.playFabId, chatEventToSend, IsGlobalChannel(channel));
    }

    public void SendKicked(string kickedPlayerPlayfabId, string kickedUserName, string channel)
    {
        ChatMessageData guildChatEvent = CreateChatEventWithTarget(ChatMessageType.KickPlayer, kickedPlayerPlayfabId, kickedUserName);
        SendChatEvent(guildChatEvent, channel);
    }

    /// <summary>
    /// On pause it disconnects only when the PauseChat connection setting is on. On resume it
    /// restarts the reconnect loop if the client is disconnected.
    /// </summary>
    void OnApplicationPause(bool pause)
    {
        if (this == null) return;
        appPaused = pause;
        if (pause)
        {
            bool pauseChat = playerData != null && playerData.connectionSettings != null && playerData.connectionSettings.PauseChat;
            if (pauseChat) chatClient.Disconnect();
        }
        else
        {
            if (chatClient.State == ChatState.Disconnected)
            {
                StopCoroutine("AttemptReconnect");
                StartCoroutine("AttemptReconnect");
            }
        }
    }

    /// <summary>
    /// Resets the guild log to a single Announcement entry.
    /// </summary>
    private void ClearGuildChatLog()
    {
        playerData.logStringClan.Clear();
        playerData.logStringClan.Add(CreateChatEvent(ChatMessageType.Announcement));
        pendingLodgeChat = true;
    }

    /// <summary>
    /// Only the listed event types are shown in a log. Any other type, such as Practice,
    /// DeletePractice or Rally, reaches no log list.
    /// </summary>
    private void AddActionText(ChatMessageData guildChatEvent, bool isGlobalChannel = false)
    {
        switch (guildChatEvent.type)
        {
            case ChatMessageType.Join:
            case ChatMessageType.Leave:
            case ChatMessageType.AskLeadership:
            case ChatMessageType.Message:
            case ChatMessageType.KickPlayer:
            case ChatMessageType.InvitePlayer:
            case ChatMessageType.Promoted:
            case ChatMessageType.Demoted:
            case ChatMessageType.PracticeMatchStarted:
            case ChatMessageType.PracticeMatchEnd:
                if (isGlobalChannel)
                {
                    playerData.logStringGlobal.Add(guildChatEvent);
                }
                else
                {
                    playerData.logStringClan.Add(guildChatEvent);
                }
                break;
        }
    }

    /// <summary>
    /// senders and messages are parallel arrays. Events whose playerId is this player are only
    /// recorded in the database, text that is not an event is logged and dropped, and all other
    /// events are fully processed.
    /// </summary>
    public void OnGetMessages(string channel, string[] senders, object[] messages)
    {
        bool isGlobalChannel = IsGlobalChannel(channel);
        for (int i = 0; i < messages.Length; i++)
        {
            string message = messages[i].ToString();
            CustomDebug.Log("Chat receive " + senders[i] + " " + message);
            ChatMessageData guildChatEvent = CheckGuildEventMessage(message);

            if (guildChatEvent != null && guildChatEvent.playerId == playerData.playFabId)
            {
                CustomDebug.Log("Received own message");
                RecordOwnMessageInDb(guildChatEvent, channel, message);
            }
            else if (guildChatEvent == null)
            {
                CustomDebug.LogWarning("No guild chat event found!!");
            }
            else
            {
                ProcessChatEventReceived(guildChatEvent, senders[i], message, isGlobalChannel);
            }
        }
    }

    /// <summary>
    /// Runs only on the server's echo of this player's own events, so an event is saved only after
    /// the channel has delivered it. Practice, DeletePractice and Rally are never saved.
    /// </summary>
    private void RecordOwnMessageInDb(ChatMessageData chatEvent, string channel, string message)
    {
        switch (chatEvent.type)
        {
            case ChatMessageType.Practice:
            case ChatMessageType.DeletePractice:
            case ChatMessageType.Rally:
                CustomDebug.Log("Don't save in DB message of type " + chatEvent.type);
                break;
            default:
                CustomDebug.Log("Record own message in DB");
                playerData.OnSendChatMessage(channel, message);
                break;
        }
    }

    private bool IsGlobalChannel(string channel)
    {
        return channel == globalChatChannel;
    }

    /// <summary>
    /// Order of steps: side effects first (practice list, kick), then the log, then the UI notice.
    /// </summary>
    private void ProcessChatEventReceived(ChatMessageData chatEvent, string sender, string message, bool isGlobalChannel)
    {
        ProcessActionMessage(chatEvent);
        UpdateLogStrings(isGlobalChannel, chatEvent, sender, message);
        SendReceiveMessageAction(isGlobalChannel, chatEvent);
    }

    private void UpdateLogStrings(bool isGlobalChannel, ChatMessageData chatEvent, string sender, string message)
    {
        AddActionText(chatEvent, isGlobalChannel);
    }

    /// <summary>
    /// Only text that starts with "{" and ends with "}" is parsed. A parsed object with an empty
    /// playerId counts as no event, so "hello" and {"type":0} both return null.
    /// </summary>
    private ChatMessageData CheckGuildEventMessage(string message)
    {
        ChatMessageData guildChatEvent = null;

        if (message.StartsWith("{") && message.EndsWith("}"))
        {
            guildChatEvent = JsonUtility.FromJson<ChatMessageData>(message);
            if (string.IsNullOrEmpty(guildChatEvent.playerId))
            {
                guildChatEvent = null;
            }
        }
        return guildChatEvent;
    }

    /// <summary>
    /// Global events reach only an open chat menu. Guild events reach the chat menu if it is open,
    /// and its last flag is true only for plain Message events. Otherwise the unread flag is set
    /// and the game menu, if open, shows the guild notification.
    /// </summary>
    private void SendReceiveMessageAction(bool isGlobal, ChatMessageData chatEvent)
    {
        if (isGlobal)
        {
            if (isInChatMenu)
            {
                playerData.guildChatMenu.ReceiveMessage(chatEvent, false, true);
            }
        }
        else
        {
            if (isInChatMenu)
            {
                playerData.guildChatMenu.ReceiveMessage(chatEvent, true, chatEvent.type == ChatMessageType.Message);
            }
            else
            {
                newGuildChatMessages = true;
                if (isInGameMenu)
                {
                    playerData.gameMenuManager.ShowGuildNotification(true);
                }
            }
        }
    }

    /// <summary>
    /// DeletePractice removes by targetPlayerId. A KickPlayer event whose target is this player
    /// leaves the guild channel and drops the guild data. Because SendChatEvent also runs this
    /// method, the kicker runs it too, but for the kicker the target does not match.
    /// </summary>
    private void ProcessActionMessage(ChatMessageData chatEvent)
    {
        switch (chatEvent.type)
        {
            case ChatMessageType.DeletePractice:
                playerData.RemovePracticeMatch(chatEvent.targetPlayerId);
                break;
            case ChatMessageType.Practice:
                playerData.AddPracticeMatch(chatEvent);
                break;
            case ChatMessageType.KickPlayer:
                if (chatEvent.targetPlayerId == playerData.playFabId)
                {
                    UnsucribeNewChannel(playerData.playerGuildId);
                    playerData.RemoveGuildData();
                }
                break;
        }
    }

    /// <summary>
    /// The body is parsed as PrivateMessageData. Messages from the player's own id go only to the
    /// duplicate-session handling. An unknown message type falls into the same branch as
    /// AckUserOnline.
    /// </summary>
    public void OnPrivateMessage(string sender, object message, string channelName)
    {
        PrivateMessageData messageData = JsonUtility.FromJson<PrivateMessageData>(message.ToString());

        if (sender == playerData.playFabId)
        {
            ReceiveMessageWithSameId(messageData);
            return;
        }

        switch (messageData.messageType)
        {
            case PrivateMessages.RefreshInvites:
                playerData.RefreshGuildInvites();
                break;
            case PrivateMessages.Practice:
                AddNewPracticeMathPending(sender, messageData.GetEloRating(), messageData.GetPlayerName());
                if (isInGameMenu)
                {
                    playerData.gameMenuManager.RefreshPracticeMatchNotification();
                }
                break;
            case PrivateMessages.RemovePractice:
                RemovePracticeMatchPending(sender);
                if (isInGameMenu)
                {
                    playerData.gameMenuManager.RemovePracticeMatchNotification(sender);
                }
                break;
            case PrivateMessages.AcceptPractice:
                if (isInGameMenu)
                {
                    playerData.gameMenuManager.PreparePracticeMatch();
                }
                break;
            case PrivateMessages.CheckUserOnline:
                SendPrivateMessage(sender, new PrivateMessageData(PrivateMessages.AckUserOnline));
                break;
            case PrivateMessages.AckUserOnline:
            default:
                if (checkOnlineCallback != null)
                {
                    checkOnlineCallback(true);
                    checkOnlineCallback = null;
                }
                break;
        }
    }

    /// <summary>
    /// Example: session A logged in at 100 and session B at 200. B sends a check carrying 200; A
    /// sees 200 &gt; 100 and sends an Expel carrying 100. B sees 100 ≠ 200 and blocks the game,
    /// while A sees 100 = 100 and carries on. So the later login is the one blocked.
    /// </summary>
    private void ReceiveMessageWithSameId(PrivateMessageData messageData)
    {
        switch (messageData.messageType)
        {
            case PrivateMessages.DuplicateConnectionCheck:
                if (messageData.GetServerTime() > playerData.serverTimeOnLogin)
                {
                    SendDuplicateCheck(PrivateMessages.ExpelForDuplicateConnection);
                }
                break;
            case PrivateMessages.ExpelForDuplicateConnection:
                if (messageData.GetServerTime() != playerData.serverTimeOnLogin && !gameAlreadyBlocked)
                {
                    playerData.BlockGame();
                }
                break;
            default:
                CustomDebug.Log("Received private message with the same id, but not related duplicate connections");
                break;
        }
    }

    /// <summary>
    /// A second challenge from the same sender adds a second entry. The rating is stored as text.
    /// </summary>
    private void AddNewPracticeMathPending(string playfabId, long elo, string playerName)
    {
        PracticeMatchPending practiceMatchPendeing = new PracticeMatchPending();
        practiceMatchPendeing.playerId = playfabId;
        practiceMatchPendeing.elo = elo.ToString();
        practiceMatchPendeing.playerName = playerName;

        pendingPracticeMatches.Add(practiceMatchPendeing);
    }

    /// <summary>
    /// Removes only the first entry with that player id.
    /// </summary>
    public void RemovePracticeMatchPending(string playfabId)
    {
        for (int i = 0; i < pendingPracticeMatches.Count; i++)
        {
            if (pendingPracticeMatches[i].playerId == playfabId)
            {
                pendingPracticeMatches.RemoveAt(i);
                break;
            }
        }
    }

    /// <summary>
    /// Ignored while not connected, which also triggers a reconnect attempt. Only users already
    /// tracked are updated, and a user in both dictionaries updates both.
    /// </summary>
    public void OnStatusUpdate(string user, int status, bool gotMessage, object message)
    {
        if (!CheckIfDisconnected()) return;

        if (friendStates.ContainsKey(user))
        {
            friendStates[user] = (ChatPlayerStatus)status;
            if (playerData.gameMenuManager)
            {
                playerData.gameMenuManager.RefreshFriendList();
            }
        }
        if (lodgeFriendStates.ContainsKey(user))
        {
            lodgeFriendStates[user] = (ChatPlayerStatus)status;
            if (IsInMembersMenu)
            {
                playerData.guildMenu.guildMembers.RefreshStatus();
            }
        }
    }

    /// <summary>
    /// Publishes presence first, as Away in invisible mode. Any channel other than Global is
    /// treated as the guild channel: it gets its history, the friend list is refreshed, and a Join
    /// is announced once if flagged.
    /// </summary>
    public void OnSubscribed(string[] channels, bool[] results)
    {
        SetOnlineStatus(GameStaticData.chatInvisibleModeOn ? ChatPlayerStatus.Away : ChatPlayerStatus.Connected);

        for (int i = 0; i < channels.Length; i++)
        {
            // Check suscribed channels
            if (!suscribedChannels.Contains(channels[i]))
            {
                suscribedChannels.Add(channels[i]);
            }
            CustomDebug.Log("Chat suscribed " + channels[i] + " " + results[i]);
            if (channels[i] == globalChatChannel)
            {
                if (pendingGlobalChat)
                {
                    DownloadGlobalChatHistory();
                }
            }
            else
            {
                if (pendingLodgeChat)
                {
                    DownloadLodgeChatHistory(channels[i]);
                }
                RefreshFriendsStatusList();
                if (adviceGuildOnSuscribe)
                {
                    adviceGuildOnSuscribe = false;
                    SendJoingOrLeavingGuild(ChatMessageType.Join, channels[i]);
                }
            }
        }
    }

    /// <summary>
    /// Any waiting retry is stopped before a new request. The callback only sets fields and flags,
    /// and Update does the menu work. Because guild history waits for global history, a success
    /// here also starts the guild download if it is still pending.
    /// </summary>
    private void DownloadGlobalChatHistory()
    {
        if (playerData == null || playerData.firebaseDataManager == null)
        {
            return;
        }

        StopCoroutine("RepeatDownloadGlobalChatHistory");

        playerData.firebaseDataManager.GetChatHistory(globalChatChannel, (bool success) =>
        {
            if (this == null)
            {
                return;
            }

            CustomDebug.Log("Received global chat history. Success? " + success);

            if (success)
            {
                pendingGlobalChat = false;
                repeatWait = 1f;
                if (pendingLodgeChat)
                {
                    DownloadLodgeChatHistory(lodgeChatChannel);
                }
                downloadedGlobalChat = true;
            }
            else
            {
                failedGlobalChat = true;
            }
        });
    }

    /// <summary>
    /// The channel is stored even when this returns early because global history is pending, so the
    /// global success callback can fetch it later. Example: Global and the guild channel are
    /// subscribed together; the guild call stores the channel and returns, and global success then
    /// calls this again.
    /// </summary>
    private void DownloadLodgeChatHistory(string channel)
    {
        if (playerData == null || playerData.firebaseDataManager == null)
        {
            return;
        }

        if (string.IsNullOrEmpty(channel))
        {
            return;
        }

        lodgeChatChannel = channel;

        if (pendingGlobalChat)
        {
            CustomDebug.LogWarning("Waiting for global chat, so skip lodge chat");
            return;
        }

        StopCoroutine("RepeatDownloadLodgeChatHistory");

        CustomDebug.Log("DownloadLodgeChatHistory " + channel);

        playerData.firebaseDataManager.GetChatHistory(channel, (bool success) =>
        {
            if (this == null)
            {
                return;
            }

            CustomDebug.Log("Received lodge chat history. Success? " + success);

            if (success)
            {
                pendingLodgeChat = false;
                repeatWait = 1f;
                if (pendingGlobalChat)
                {
                    DownloadGlobalChatHistory();
                }
                downloadedLodgeChat = true;
            }
            else
            {
                failedLodgeChat = true;
            }
        });
    }

    /// <summary>
    /// Both retry coroutines wait repeatWait seconds and stop if the component is gone or the
    /// history has meanwhile arrived. Otherwise they raise the delay by one and download again.
    /// </summary>
    IEnumerator RepeatDownloadLodgeChatHistory()
    {
        CustomDebug.Log("Repeat download lodge chat history. repeatWait " + repeatWait);
        yield return new WaitForSeconds(repeatWait);
        if (this == null) yield break;
        if (!pendingLodgeChat)
            yield break;
        repeatWait++;
        DownloadLodgeChatHistory(lodgeChatChannel);
    }

    IEnumerator RepeatDownloadGlobalChatHistory()
    {
        CustomDebug.Log("Repeat Download Chat History. repeatWait " + repeatWait);
        yield return new WaitForSeconds(repeatWait);
        if (this == null) yield break;
        if (!pendingGlobalChat)
            yield break;
        repeatWait++;
        DownloadGlobalChatHistory();
    }

    /// <summary>
    /// Makes the client's friend list match the friends list and the guild members. Every tracked
    /// id starts as a removal candidate, and each id still present is struck off. New friends start
    /// as Default, and new members start as Disconnected if no member was tracked yet, else
    /// Connected. The player's own id is skipped.
    /// </summary>
    public void RefreshFriendsStatusList()
    {
        if (!CheckIfDisconnected()) return;

        List<string> friendsToAdd = new List<string>();
        List<string> friendsToRemove = new List<string>();
        ChatPlayerStatus lodgeStatus = lodgeFriendStates.Count == 0 ? ChatPlayerStatus.Disconnected : ChatPlayerStatus.Connected;

        // Remove all values to the possible remove values list
        foreach (KeyValuePair<string, ChatPlayerStatus> item in lodgeFriendStates)
        {
            friendsToRemove.Add(item.Key);
        }

        foreach (KeyValuePair<string, ChatPlayerStatus> item in friendStates)
        {
            friendsToRemove.Add(item.Key);
        }

        // Check new ones
        for (int i = 0; i < playerData.friendsData.friendList.Count; i++)
        {
            if (!friendStates.ContainsKey(playerData.friendsData.friendList[i].id))
            {
                friendsToAdd.Add(playerData.friendsData.friendList[i].id);
                friendStates.Add(playerData.friendsData.friendList[i].id, ChatPlayerStatus.Default);
            }
            else
            {
                friendsToRemove.Remove(playerData.friendsData.friendList[i].id);
            }
        }

        if (playerData.availableGuildData)
        {
            // Check new ones
            for (int i = 0; i < playerData.guildGroupData.membersData.members.Count; i++)
            {
                GuildMember member = playerData.guildGroupData.membersData.members[i];
                if (member.id == playerData.playFabId)
                    continue;
                if (!lodgeFriendStates.ContainsKey(member.id))
                {
                    friendsToAdd.Add(member.id);
                    lodgeFriendStates.Add(member.id, lodgeStatus);
                }
                else
                {
                    friendsToRemove.Remove(member.id);
                }
            }
        }
        else
        {
            // The ids collected from lodgeFriendStates before this Clear stay in friendsToRemove,
            // so they are still sent to RemoveFriends.
            lodgeFriendStates.Clear();
        }


        if (friendsToAdd.Count > 0)
        {
            chatClient.AddFriends(friendsToAdd.ToArray());
        }
        if (friendsToRemove.Count > 0)
        {
            chatClient.RemoveFriends(friendsToRemove.ToArray());
        }
        for (int i = 0; i < friendsToRemove.Count; i++)
        {
            if (lodgeFriendStates.ContainsKey(friendsToRemove[i]))
            {
                lodgeFriendStates.Remove(friendsToRemove[i]);
            }
            if (friendStates.ContainsKey(friendsToRemove[i]))
            {
                friendStates.Remove(friendsToRemove[i]);
            }
        }
    }

    /// <summary>
    /// Presence is set to Disconnected for any unsubscribe, even if other channels stay subscribed.
    /// </summary>
    public void OnUnsubscribed(string[] channels)
    {
        SetOnlineStatus(ChatPlayerStatus.Disconnected);
        for (int i = 0; i < channels.Length; i++)
        {
            if (suscribedChannels.Contains(channels[i]))
            {
                suscribedChannels.Remove(channels[i]);
            }
        }
    }

    /// <summary>
    /// Downloaded history stays flagged until the chat menu is open. It is then inserted at index
    /// 0, ahead of any events already logged live, and the text is refreshed.
    /// </summary>
    private void Update()
    {
        // The client must be updated in order for messages and other info to be sent between clients.
        if (chatClient != null)
        {
            chatClient.Service();
        }

        if (downloadedGlobalChat)
        {
            if (isInChatMenu)
            {
                downloadedGlobalChat = false;
                playerData.logStringGlobal.InsertRange(0, playerData.firebaseDataManager.GetChatLines(globalChatChannel));
                playerData.guildChatMenu.RefreshCurrentChatText();
            }
        }

        if (downloadedLodgeChat)
        {
            if (isInChatMenu)
            {
                downloadedLodgeChat = false;
                playerData.logStringClan.InsertRange(0, playerData.firebaseDataManager.GetChatLines(lodgeChatChannel));
                playerData.guildChatMenu.RefreshCurrentChatText();
            }
        }

        // Retries are started here, from the flags raised in the download callbacks.
        if (failedGlobalChat)
        {
            failedGlobalChat = false;
            StartCoroutine("RepeatDownloadGlobalChatHistory");
        }

        if (failedLodgeChat)
        {
            failedLodgeChat = false;
            StartCoroutine("RepeatDownloadLodgeChatHistory");
        }
    }

    public void SetMeAsLeader()
    {
        ChatMessageData guildChatEvent = CreateChatEvent(ChatMessageType.AskLeadership);
        SendChatEvent(guildChatEvent, playerData.playerGuildId);
    }

    /// <summary>
    /// The message body is the JsonUtility JSON of the PrivateMessageData, and OnPrivateMessage
    /// parses it back.
    /// </summary>
    public void SendPrivateMessage(string player, PrivateMessageData messageData)
    {
        string message = JsonUtility.ToJson(messageData);
        chatClient.SendPrivateMessage(player, message, false);
    }

    /// <summary>
    /// While not connected, the status is not sent and a reconnect is tried instead. OnSubscribed
    /// sends it again once channels are joined.
    /// </summary>
    public void SetOnlineStatus(ChatPlayerStatus chatPlayerStatus)
    {
        if (!CheckIfDisconnected()) return;
        if (chatClient != null)
        {
            chatClient.SetOnlineStatus((int)chatPlayerStatus);
        }
    }

    public void SendPracticeMatchEnd(string playerId, string playerName)
    {
        ChatMessageData guildChatEvent = CreateChatEventWithTarget(ChatMessageType.PracticeMatchEnd, playerId, playerName);
        SendChatEvent(guildChatEvent, playerData.playerGuildId);
    }

    /// <summary>
    /// Stamped with the current server time. The target fields are left empty.
    /// </summary>
    public ChatMessageData CreateChatEvent(ChatMessageType type, string data = "")
    {
        return new ChatMessageData(type, playerData.playFabId, playerData.playerName, string.Empty, string.Empty, data) { timestamp = playerData.currentServerTime };
    }

    public ChatMessageData CreateChatEventWithTarget(ChatMessageType type, string targetPlayerId, string targetPlayerName, string data = "")
    {
        return new ChatMessageData(type, playerData.playFabId, playerData.playerName, targetPlayerId, targetPlayerName, data) { timestamp = playerData.currentServerTime };
    }
}

/// <summary>
/// The public fields form the JSON exchanged on channels and parsed by CheckGuildEventMessage.
/// </summary>
[System.Serializable]
public class ChatMessageData
{
    public string dbKey;
    public ChatMessageType type;
    public string playerId;
    public string playerName;
    public string targetPlayerId;
    public string targetPlayerName;

    public string data;
    public string msg;

    public long timestamp;

    public ChatMessageData()
    {

    }

    /// <summary>
    /// Message events keep their text in msg and every other type keeps it in data, so after this
    /// constructor only one of the two holds text.
    /// </summary>
    public ChatMessageData(ChatMessageType type, string playFabId, string playerName, string targetPlayerId, string targetPlayerName, string data)
    {
        this.type = type;
        this.playerId = playFabId;
        this.playerName = playerName;
        this.targetPlayerName = targetPlayerName;
        this.targetPlayerId = targetPlayerId;
        if (type == ChatMessageType.Message)
        {
            msg = data;
        }
        else
        {
            this.data = data;
        }
    }

    /// <summary>
    /// Concatenates both fields, which returns whichever one holds the text.
    /// </summary>
    public string GetChatText()
    {
        return msg + data;
    }

    public override string ToString()
    {
        return dbKey + ": " + type + ", player " + playerId + ", timestamp " + timestamp + ", msg: " + GetChatText();
    }
}

/// <summary>
/// One pending practice challenge. The rating is held as text.
/// </summary>
public class PracticeMatchPending
{
    public string playerId, playerName, elo;
}

/// <summary>
/// What parameter1 holds depends on the constructor: the login server time or the rating.
/// parameter2 holds the player name. The getters parse parameter1 and return 0 when it does not
/// parse, for example 0 for "abc".
/// </summary>
public class PrivateMessageData
{
    public PrivateMessages messageType;
    public string parameter1;
    public string parameter2;

    public PrivateMessageData(PrivateMessages type)
    {
        messageType = type;
        parameter1 = string.Empty;
        parameter2 = string.Empty;
    }

    /// <summary>
    /// parameter2 is left unset in this form, so GetPlayerName returns null.
    /// </summary>
    public PrivateMessageData(PrivateMessages type, long serverTime)
    {
        messageType = type;
        parameter1 = serverTime.ToString();
    }

    public PrivateMessageData(PrivateMessages type, int eloRating, string playerName)
    {
        messageType = type;
        parameter1 = eloRating.ToString();
        parameter2 = playerName;
    }

    public long GetServerTime()
    {
        long result = 0;
        long.TryParse(parameter1, out result);
        return result;
    }

    public int GetEloRating()
    {
        int result = 0;
        int.TryParse(parameter1, out result);
        return result;
    }

    public string GetPlayerName()
    {
        return parameter2;
    }
}
