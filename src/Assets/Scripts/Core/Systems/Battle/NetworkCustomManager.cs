/*
 * Wraps Photon's connection and matchmaking: StartConnection or ConnectToPhoton connect with the
 * PlayFab id, and the Do methods create or join rooms in one SQL lobby per mode. Photon's
 * callbacks reach this object because Awake registers it as a message target, and they are passed
 * on to BattleNetworkManager. The setters must run before use: ConnectToPhoton reads playerData,
 * and PrepareToConnectToBattleRoom reads battleNetworkManager with no null check, while the
 * callbacks skip forwarding when it is unset.
 */
using System;
using System.Collections.Generic;
using ExitGames.Client.Photon;
using UnityEngine;

// Photon connection and matchmaking rooms; Photon's callbacks are handed on to BattleNetworkManager.
// Room properties shown in the lobby: C0 rating (or arena wins), C1 creator's PlayFab id, C2 creator's guild, C3 creation server time.
public class NetworkCustomManager : MonoBehaviour
{
    /// <summary>
    /// Used both as the rooms' MaxPlayers and as the expected player count when joining at random,
    /// so only two-player rooms match.
    /// </summary>
    private const byte maxPlayersInRoom = 2;
    /// <summary>
    /// Photon's error code for a room that no longer exists; it lets EventFailedToJoinRoom tell
    /// that case apart from other join failures.
    /// </summary>
    private const short gameDoesNotExistCode = 32758;

    /// <summary>
    /// One SQL lobby per mode, so a random join only finds rooms created in the same mode; SQL
    /// lobbies are what allow filters on the C0 to C9 properties.
    /// </summary>
    private static readonly TypedLobby rankedLobby = new TypedLobby("Ranked", LobbyType.SqlLobby);
    private static readonly TypedLobby unrankedLobby = new TypedLobby("Unranked", LobbyType.SqlLobby);
    private static readonly TypedLobby closedDeckLobby = new TypedLobby("ClosedDeck", LobbyType.SqlLobby);

    private PlayerDataManager playerData;
    private GameMenuManager menuManager;
    private BattleNetworkManager battleNetworkManager;

    private ConnectionSettingsData connectionSettings;
    /// <summary>
    /// Callbacks from StartConnection calls made while not connected pile up here; the first
    /// OnJoinedLobby runs them all once, and a failed connection drops them without calling them.
    /// </summary>
    private Action onConnected;
    private string lastRoomName;

    void Awake()
    {
        // The target set is static and shared, and it is created on first use. Photon sends its
        // callbacks only to the objects in it, so this object must be added.
        if (PhotonNetwork.SendMonoMessageTargets == null)
        {
            PhotonNetwork.SendMonoMessageTargets = new HashSet<GameObject>();
        }
        PhotonNetwork.SendMonoMessageTargets.Add(gameObject);
    }

    public void SetPlayerDataManager(PlayerDataManager manager)
    {
        playerData = manager;
    }

    public void SetMenuManager(GameMenuManager manager)
    {
        menuManager = manager;
    }

    public void SetBattleNetworkManager(BattleNetworkManager manager)
    {
        battleNetworkManager = manager;
    }

    #region Connection

    /// <summary>
    /// When already connected, the callback runs at once and nothing is queued; the settings are
    /// stored either way, for use by OnApplicationPause.
    /// </summary>
    public void StartConnection(string playFabId, ConnectionSettingsData settings, Action callback)
    {
        connectionSettings = settings;
        if (PhotonNetwork.connected)
        {
            if (callback != null)
            {
                callback();
            }
            return;
        }
        onConnected += callback;
        Connect(playFabId);
    }

    public void ConnectToPhoton()
    {
        Connect(playerData.playFabId);
    }

    private void Connect(string playFabId)
    {
        // Returns silently on an empty id, which leaves any queued callback waiting for a later
        // connection.
        if (PhotonNetwork.connected || string.IsNullOrEmpty(playFabId))
        {
            return;
        }
        CustomDebug.Log("Connecting to Photon as " + playFabId);
        AuthenticationValues authValues = new AuthenticationValues();
        // The PlayFab id is both the user id and the nickname, so the names that OnJoinedRoom
        // collects are PlayFab ids.
        authValues.UserId = playFabId;
        PhotonNetwork.AuthValues = authValues;
        PhotonNetwork.player.NickName = playFabId;
        // Photon only matches players who connect with the same version string.
        PhotonNetwork.ConnectUsingSettings(playerData.gameVersionWithEnviromentAndBundles);
    }

    void OnApplicationPause(bool pause)
    {
        // Disconnects on pause only when the settings ask for it; nothing here reconnects on
        // resume.
        if (pause && connectionSettings != null && connectionSettings.DisconnectOnPause && PhotonNetwork.connected)
        {
            CustomDebug.Log("Disconnect from Photon on pause");
            PhotonNetwork.Disconnect();
        }
    }

    #endregion

    #region Rooms

    // True when in the lobby and ready to look for a room. Otherwise leaves the room or connects first,
    // and BattleNetworkManager carries on from EventJoinedLobby.
    public bool PrepareToConnectToBattleRoom()
    {
        // Leaving the room comes before the connection check; in either case the caller waits for
        // the lobby callback instead of searching now.
        if (PhotonNetwork.inRoom)
        {
            LeaveRoom();
            return false;
        }
        if (!PhotonNetwork.connected)
        {
            ConnectToPhoton();
            return false;
        }
        if (battleNetworkManager.battleConnectionStatus == BattleConnectionStatus.playingOfflinePvp)
        {
            // Already back in the lobby, as after leaving a search room: the bot battle can start
            battleNetworkManager.EventJoinedLobby();
        }
        return true;
    }

    public void DoJoinRandomRankedRoom(int maxRating, int minRating, string notWithPlayer)
    {
        // Ranked passes no guild, so members of the same guild may be matched.
        JoinRandomRoom(rankedLobby, maxRating, minRating, notWithPlayer, string.Empty);
    }

    public void DoJoinRandomUnrankedRoom(int maxRating, int minRating, string notWithPlayer, string guildId)
    {
        JoinRandomRoom(unrankedLobby, maxRating, minRating, notWithPlayer, guildId);
    }

    public void DoJoinRandomClosedDeckRoom(int maxWins, int minWins, string notWithPlayer, string guildId)
    {
        JoinRandomRoom(closedDeckLobby, maxWins, minWins, notWithPlayer, guildId);
    }

    public void DoCreateRankedRoom(int rating, string playFabId, long serverTime)
    {
        CreateRoom(rankedLobby, rating, playFabId, string.Empty, serverTime);
    }

    public void DoCreateUnrankedRoom(int rating, string playFabId, string guildId, long serverTime)
    {
        CreateRoom(unrankedLobby, rating, playFabId, guildId, serverTime);
    }

    public void DoCreateClosedDeckRoom(int wins, string playFabId, string guildId, long serverTime)
    {
        CreateRoom(closedDeckLobby, wins, playFabId, guildId, serverTime);
    }

    // Practice and duel rooms are named after the player who challenges; the friend joins by that name.
    public void DoJoinCasualGameRoom(string roomName)
    {
        CustomDebug.Log("Join casual room " + roomName);
        RoomOptions options = new RoomOptions();
        options.MaxPlayers = maxPlayersInRoom;
        // Invisible, so random joins never find the room; the first player to call creates it and
        // the second joins it by the same name.
        options.IsVisible = false;
        PhotonNetwork.JoinOrCreateRoom(roomName, options, null);
    }

    // Rooms whose value (C0) is in range, not made by the player to avoid, nor by a member of the same guild.
    private void JoinRandomRoom(TypedLobby lobby, int maxValue, int minValue, string notWithPlayer, string guildId)
    {
        // E.g. min 1000, max 1200, player P and guild G give C0 BETWEEN 1000 AND 1200 AND C1 <>
        // 'P' AND C2 <> 'G'; empty ids add no clause.
        string filter = "C0 BETWEEN " + minValue + " AND " + maxValue;
        if (!string.IsNullOrEmpty(notWithPlayer))
        {
            filter += " AND C1 <> '" + notWithPlayer + "'";
        }
        if (!string.IsNullOrEmpty(guildId))
        {
            filter += " AND C2 <> '" + guildId + "'";
        }
        CustomDebug.Log("Join random room with filter " + filter);
        // FillRoom prefers the oldest open rooms that match; when none matches,
        // OnPhotonRandomJoinFailed follows.
        PhotonNetwork.JoinRandomRoom(null, maxPlayersInRoom, MatchmakingMode.FillRoom, lobby, filter);
    }

    private void CreateRoom(TypedLobby lobby, int value, string playFabId, string guildId, long serverTime)
    {
        CustomDebug.Log("Create room with value " + value);
        RoomOptions options = new RoomOptions();
        options.MaxPlayers = maxPlayersInRoom;
        // Only the properties listed for the lobby are visible to players searching it and usable
        // in their filters. A null room name lets the server pick a unique one.
        options.CustomRoomProperties = new Hashtable { { "C0", value }, { "C1", playFabId }, { "C2", guildId }, { "C3", serverTime } };
        options.CustomRoomPropertiesForLobby = new string[] { "C0", "C1", "C2", "C3" };
        PhotonNetwork.CreateRoom(null, options, lobby);
    }

    // Nobody else can find or enter the room any more.
    public void HideCurrentRoom()
    {
        if (PhotonNetwork.inRoom)
        {
            // Closing stops joins and hiding stops the room from being listed; both are needed so
            // that neither a search nor a direct join reaches it.
            PhotonNetwork.room.IsOpen = false;
            PhotonNetwork.room.IsVisible = false;
        }
    }

    public void LeaveRoom()
    {
        if (PhotonNetwork.inRoom)
        {
            CustomDebug.Log("Leave room " + PhotonNetwork.room.Name);
            PhotonNetwork.LeaveRoom();
        }
    }

    // Cancelling a search: close the room first, so nobody joins it on the way out.
    public void LeaveCurrentRoom()
    {
        // Hiding first means no new player can arrive between the decision to leave and the leave
        // itself.
        HideCurrentRoom();
        LeaveRoom();
    }

    // The battle room is not to be joined again once this player leaves it.
    public void RemoveRoomAfterLeaving()
    {
        HideCurrentRoom();
        // This player stays in the room; only later reconnects lose their target.
        lastRoomName = null;
    }

    // Back into the last battle room; when disconnected, this is called again from EventJoinedLobby once connected.
    public void ReconnectToBattleRoom()
    {
        if (!PhotonNetwork.connected)
        {
            ConnectToPhoton();
            return;
        }
        CustomDebug.Log("Reconnect to battle room " + lastRoomName);
        PhotonNetwork.JoinRoom(lastRoomName);
    }

    #endregion

    #region Photon callbacks

    void OnJoinedLobby()
    {
        if (onConnected != null)
        {
            // Cleared before running, so a callback that calls StartConnection again queues for
            // the next lobby join instead of being wiped.
            Action callback = onConnected;
            onConnected = null;
            callback();
        }
        if (battleNetworkManager != null)
        {
            battleNetworkManager.EventJoinedLobby();
        }
    }

    void OnFailedToConnectToPhoton(DisconnectCause cause)
    {
        CustomDebug.LogWarning("Failed to connect to Photon: " + cause);
        onConnected = null;
        if (battleNetworkManager != null)
        {
            battleNetworkManager.EventFailedToConnectToServer();
        }
    }

    void OnDisconnectedFromPhoton()
    {
        if (battleNetworkManager != null)
        {
            battleNetworkManager.EventDisconnected();
        }
    }

    void OnCreatedRoom()
    {
        if (battleNetworkManager != null)
        {
            battleNetworkManager.EventCreatedRoom();
        }
    }

    void OnJoinedRoom()
    {
        // Recorded before the null check, so reconnecting works even when no BattleNetworkManager
        // is set.
        lastRoomName = PhotonNetwork.room.Name;
        if (battleNetworkManager == null)
        {
            return;
        }
        List<string> players = new List<string>();
        foreach (PhotonPlayer player in PhotonNetwork.playerList)
        {
            players.Add(player.NickName);
        }
        battleNetworkManager.EventJoinedRoom(players, PhotonNetwork.room.Name, PhotonNetwork.countOfRooms);
    }

    void OnPhotonRandomJoinFailed(object[] codeAndMsg)
    {
        if (battleNetworkManager != null)
        {
            battleNetworkManager.EventRandomJoinFailed();
        }
    }

    void OnPhotonJoinRoomFailed(object[] codeAndMsg)
    {
        CustomDebug.LogWarning("Failed to join room: " + codeAndMsg[1]);
        if (battleNetworkManager != null)
        {
            // Photon passes the error code first and the message second; the unboxing cast needs
            // the code to be boxed as a short.
            battleNetworkManager.EventFailedToJoinRoom((short)codeAndMsg[0] == gameDoesNotExistCode);
        }
    }

    void OnPhotonPlayerConnected(PhotonPlayer newPlayer)
    {
        if (battleNetworkManager != null)
        {
            battleNetworkManager.EventOtherPlayerJoinedRoom(newPlayer.NickName);
        }
    }

    void OnPhotonPlayerDisconnected(PhotonPlayer otherPlayer)
    {
        if (battleNetworkManager != null)
        {
            battleNetworkManager.EventPlayerDisconnected(otherPlayer.NickName);
        }
    }

    #endregion
}
