using System;
using System.Diagnostics;
using System.IO;
using Newtonsoft.Json.Linq;
using PlayFab.Internal;
using UnityEngine;
using Xunit;

public class ReplayTests
{
    static BattleManager Battle => GameObject.Find("BattleManager").GetComponent<BattleManager>();

    static string At(Vector3 world)
    {
        Vector3 p = Camera.main.WorldToScreenPoint(world);
        return (int)p.x + "," + (int)p.y;
    }

    static void WaitForPlayerTurn()
    {
        for (int i = 0; i < 120 && !(Battle.IsPlayerTurn() && Battle.allowPlayerActionsFlag && Battle.GetUIState() == UIstateOptions.normalBattle); i++)
            GameHost.Wait(0.5f);
        GameHost.Wait(2f);
    }

    // The texts the player reads on the board: mana, the warlords, the hands and the units in play.
    static string Board()
    {
        string screen = GameHost.Screen();
        int start = screen.IndexOf("\n  playerManager\n");
        return string.Join("\n", Array.FindAll(screen.Substring(start, screen.IndexOf("\n  playerDeck\n") - start).Split('\n'), l => l.Contains(": \"")));
    }

    [Fact]
    public void ARankedMatchIsRecordedAndReplayedFromTheBattleLog()
    {
        // A player past the tutorial and the campaign, with the dev tools on (a replay steps on the chat button).
        string folder = Path.Combine(Path.GetTempPath(), "replay-test-" + Guid.NewGuid().ToString("N"));
        PlayFabAccount account = Players.Returning(folder, a => a.ReadOnlyData["ActivateDevTools"] = "true");

        // A ranked match against the bot: keep the hand, play a unit on the player's turn, end it, then concede.
        UnityEngine.Random.InitState(4);
        GameHost.Tap("battleMenuPrefab(Clone)/battleButton");
        Stopwatch clock = Stopwatch.StartNew();
        while (GameObject.Find("BattleManager") == null && clock.Elapsed.TotalSeconds < 30) GameHost.Wait(0.5f);
        GameHost.Wait(12f);
        GameHost.Tap("mulliganButton");
        WaitForPlayerTurn();
        CardScript unit = Battle.GetCardsInHandList(true, false, false, true, false).Find(c => Battle.CanPlayCard(c));
        GameHost.Drag(At(unit.transform.position), At(Battle.GetHero(true).transform.position + new Vector3(0f, 2f, 0f)));
        GameHost.Wait(4f);
        Assert.Equal(CardStateOptions.inPlay, unit.cardState);
        GameHost.Tap("clockButton");
        GameHost.Wait(1f);
        WaitForPlayerTurn();
        string recordedBoard = Board();
        Players.Concede();
        GameHost.Tap("10,10");
        GameHost.Wait(10f);

        // The server listed the match in the battle log and stored its recording under the entry's index.
        JObject entry = (JObject)Assert.Single(JArray.Parse(account.ReadOnlyData["BattleLogData"]));
        Assert.Equal("Veteran", (string)entry["ownName"]);
        JObject recording = JObject.Parse(PlayFabServer.Recordings[account.PlayFabId + "/" + entry["recordingIndex"]]);
        int actions = ((JArray)recording["playerLog"]).Count + ((JArray)recording["enemyLog"]).Count;
        Assert.True(((JArray)recording["playerLog"]).Count >= 2);   // the unit played and the turn ended

        // The battle log shows the match; its recording button starts the replay.
        GameHost.Tap("battleLogbutton");
        GameHost.Wait(2f);
        Assert.Contains("enemyName: \"" + entry["enemyName"] + "\"", GameHost.Screen());
        GameHost.Tap("recordingButton");
        GameHost.Wait(15f);
        Assert.Equal(MatchType.Replay, GameMenuManager.matchData.matchType);
        GameHost.Tap("mulliganButton");
        GameHost.Wait(8f);

        // Each tap of the chat button plays the next recorded action; at the end the board is the one the player left.
        for (int i = 0; i < actions; i++)
        {
            GameHost.Tap("chatButton");
            GameHost.Wait(6f);
        }
        Assert.Equal(recordedBoard, Board());
        GameHost.Tap("chatButton");   // past the end: nothing more is played
        GameHost.Wait(6f);
        Assert.Equal(recordedBoard, Board());

        // The player leaves the replay; it is not logged as a match of its own.
        Players.Concede();
        GameHost.Tap("10,10");
        GameHost.Wait(10f);
        Assert.Null(GameObject.Find("BattleManager"));
        Assert.Contains("battleMenuPrefab(Clone)", GameHost.Screen());
        Assert.Single(JArray.Parse(account.ReadOnlyData["BattleLogData"]));

        // A recording the server no longer has: the entry starts no battle.
        PlayFabServer.Recordings.Clear();
        GameHost.Tap("battleLogbutton");
        GameHost.Wait(2f);
        GameHost.Tap("recordingButton");
        GameHost.Wait(15f);
        Assert.Null(GameObject.Find("BattleManager"));
    }
}
