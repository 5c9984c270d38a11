// Stand-in for Photon PUN Classic's PhotonNetwork (global namespace; not the real Photon code): an in-process server for one local client.
using System;
using System.Collections.Generic;
using ExitGames.Client.Photon;
using UnityEngine;

public static class PhotonNetwork
{
    // Error codes passed to the failure callbacks as { code, message }, as Photon's server sends them.
    const short gameDoesNotExist = 32758;
    const short noRandomMatchFound = 32760;

    static bool connecting;
    static int session; // replies of an earlier connection are dropped after Disconnect()

    public static ServerSettings PhotonServerSettings = new ServerSettings();

    // The game objects whose MonoBehaviours get the PUN callbacks (OnJoinedLobby, OnJoinedRoom...).
    public static HashSet<GameObject> SendMonoMessageTargets;

    public static AuthenticationValues AuthValues { get; set; }

    public static PhotonPlayer player { get; } = new PhotonPlayer();

    public static bool connected { get; private set; }

    public static bool insideLobby { get; private set; }

    public static Room room { get; private set; }

    public static bool inRoom => room != null;

    // Only the local client lives in this process, so a room holds the local player alone.
    public static PhotonPlayer[] playerList => inRoom ? new[] { player } : new PhotonPlayer[0];

    public static int countOfRooms => inRoom ? 1 : 0;

    // Connecting always succeeds; the client then joins the default lobby (PUN's autoJoinLobby).
    public static bool ConnectUsingSettings(string gameVersion)
    {
        if (connected || connecting) return false;
        connecting = true;
        Reply(() =>
        {
            connecting = false;
            connected = true;
            insideLobby = true;
            Send("OnJoinedLobby");
        });
        return true;
    }

    public static void Disconnect()
    {
        if (!connected && !connecting) return;
        session++;
        connected = connecting = insideLobby = false;
        room = null;
        Reply(() => Send("OnDisconnectedFromPhoton"));
    }

    // No other client is in this process, so no open room with a human waiting exists: the join fails with "no match found".
    public static bool JoinRandomRoom(Hashtable expectedCustomRoomProperties, byte expectedMaxPlayers, MatchmakingMode matchingType, TypedLobby typedLobby, string sqlLobbyFilter)
    {
        if (!insideLobby) return false;
        insideLobby = false;
        Reply(() =>
        {
            insideLobby = true;
            Send("OnPhotonRandomJoinFailed", new object[] { noRandomMatchFound, "No match found" });
        });
        return true;
    }

    public static bool CreateRoom(string roomName, RoomOptions roomOptions, TypedLobby typedLobby)
    {
        if (!insideLobby) return false;
        insideLobby = false;
        Reply(() =>
        {
            room = new Room(string.IsNullOrEmpty(roomName) ? Guid.NewGuid().ToString() : roomName, roomOptions);
            Send("OnCreatedRoom");
            Send("OnJoinedRoom");
        });
        return true;
    }

    // A room lives only while the local player is in it, so a room to join from the lobby never exists.
    public static bool JoinRoom(string roomName)
    {
        if (!insideLobby) return false;
        insideLobby = false;
        Reply(() =>
        {
            insideLobby = true;
            Send("OnPhotonJoinRoomFailed", new object[] { gameDoesNotExist, "Game does not exist" });
        });
        return true;
    }

    public static bool JoinOrCreateRoom(string roomName, RoomOptions roomOptions, TypedLobby typedLobby)
    {
        return CreateRoom(roomName, roomOptions, typedLobby);
    }

    // Leaving removes the room (it is empty then) and takes the client back to the lobby.
    public static bool LeaveRoom()
    {
        if (!inRoom) return false;
        room = null;
        Reply(() =>
        {
            insideLobby = true;
            Send("OnJoinedLobby");
        });
        return true;
    }

    // Server replies come on a later frame, as over the network.
    static void Reply(Action reply)
    {
        int sent = session;
        EngineLoop.NextFrame(() =>
        {
            if (sent == session) reply();
        });
    }

    static void Send(string callback, object value = null)
    {
        if (SendMonoMessageTargets == null) return;
        foreach (GameObject target in new List<GameObject>(SendMonoMessageTargets))
        {
            if (target == null) continue;
            if (value == null) target.SendMessage(callback, SendMessageOptions.DontRequireReceiver);
            else target.SendMessage(callback, value, SendMessageOptions.DontRequireReceiver);
        }
    }
}
