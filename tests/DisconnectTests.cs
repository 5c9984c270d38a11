using System;
using System.Diagnostics;
using System.IO;
using PlayFab.Internal;
using UnityEngine;
using Xunit;

// Disconnects, as far as the Photon stand-in reaches: it holds one client, so no human opponent ever joins; the in-battle
// reconnect, the opponent's disconnect, forfeit and desync need one. The player's own connection can drop.
public class DisconnectTests
{
    static string NewFolder() => Path.Combine(Path.GetTempPath(), "disconnect-test-" + Guid.NewGuid().ToString("N"));

    static PlayFabAccount StartAsVeteran() => Players.Returning(NewFolder());

    [Fact]
    public void LosingTheConnectionCallsTheSearchOffAndABotBattleOutlivesIt()
    {
        PlayFabAccount account = StartAsVeteran();

        // The connection drops while the ranked search waits in its room: the search is called off, the game says so
        // and connects again.
        GameHost.Tap("battleMenuPrefab(Clone)/battleButton");
        GameHost.Wait(0.5f);
        Assert.True(PhotonNetwork.inRoom);
        PhotonNetwork.Disconnect();
        GameHost.Wait(2f);
        Assert.Contains("messageText: \"No connection to the game server\"", GameHost.Screen());
        Assert.True(PhotonNetwork.connected);
        Assert.Null(GameObject.Find("BattleManager"));
        GameHost.Tap("messagePopup");
        GameHost.Wait(1f);

        // Searching again finds the bot; in its battle the connection drops again: the bot is local, the battle goes on,
        // and the conceded match's result reaches the server.
        GameHost.Tap("battleMenuPrefab(Clone)/battleButton");
        Players.WaitForBattleScene();
        Assert.Equal(MatchType.RankedBot, GameMenuManager.matchData.matchType);
        GameHost.Wait(10f);
        GameHost.Tap("mulliganButton");
        GameHost.Wait(5f);
        PhotonNetwork.Disconnect();
        GameHost.Wait(3f);
        Assert.False(PhotonNetwork.connected);
        Assert.Equal(BattleStage.MatchProper, GameObject.Find("BattleManager").GetComponent<BattleManager>().battleStage);
        Players.Concede();
        Assert.Contains("mainText: \"Defeat\"", GameHost.Screen());
        Assert.False(account.ReadOnlyData.ContainsKey("LastOpponentInfo"));
    }
}
