using System;
using System.Diagnostics;
using System.IO;
using PlayFab.Internal;
using UnityEngine;
using Xunit;

public class RankedTests
{
    static PlayFabAccount StartAsVeteran(string folder) => Players.Returning(folder);

    static string NewFolder() => Path.Combine(Path.GetTempPath(), "ranked-test-" + Guid.NewGuid().ToString("N"));

    [Fact]
    public void RankedSearchFindsNoHumanAndStartsABotBattle()
    {
        PlayFabAccount account = StartAsVeteran(NewFolder());
        Assert.Contains("eloText: \"1000\"", GameHost.Screen());

        GameHost.Tap("battleMenuPrefab(Clone)/battleButton");
        Players.WaitForBattleScene();

        Assert.NotNull(GameObject.Find("BattleManager"));
        Assert.Equal(MatchType.RankedBot, GameMenuManager.matchData.matchType);
        Assert.Matches("enemyManager\\n(.*\\n)*? +nameInBattle: \"(Gorvak|Ithira)\"", GameHost.Screen());
        Assert.Contains("\"MatchType\":\"Ranked\"", account.ReadOnlyData["LastOpponentInfo"]);
    }

    [Fact]
    public void AMatchLeftUnfinishedIsSettledAtTheNextLogin()
    {
        string folder = NewFolder();
        PlayFabAccount account = StartAsVeteran(folder);
        GameHost.Tap("battleMenuPrefab(Clone)/battleButton");
        Players.WaitForBattleScene();
        Assert.True(account.ReadOnlyData.ContainsKey("LastOpponentInfo"));

        // The game is closed during the battle and started again.
        GameHost.Start(folder);
        GameHost.Wait(20f);

        // The login sent the unfinished match's result (a defeat) to the server, which cleared it, and the menu says so.
        Assert.False(account.ReadOnlyData.ContainsKey("LastOpponentInfo"));
        string screen = GameHost.Screen();
        Assert.Contains("eloText: \"970\"", screen);
        Assert.Contains("Your last match was left unfinished and has been recorded", screen);
    }

    [Fact]
    public void ARankedWinAndALossMoveTheRatingAndExperience()
    {
        // A ranked match won when the game closed (the server holds its result) is settled at the next login: up one step.
        PlayFabAccount account = Players.Returning(NewFolder(), a => a.ReadOnlyData["LastOpponentInfo"] = "{\"OpponentId\":\"AI\",\"MatchType\":\"Ranked\",\"Result\":1}");
        Assert.Equal(1030, account.Statistics["Rating"]);
        Assert.Equal(100, account.Statistics["Xp"]);
        Assert.Equal(520, account.Currencies["C1"]);

        // A ranked match conceded: down one step, the XP of a defeat.
        GameHost.Tap("messagePopup");
        GameHost.Wait(1f);
        GameHost.Tap("battleMenuPrefab(Clone)/battleButton");
        Players.WaitForBattleScene();
        GameHost.Wait(10f);
        GameHost.Tap("mulliganButton");
        GameHost.Wait(5f);
        Players.Concede();
        Assert.Contains("(-30)", GameHost.Screen());
        Assert.Equal(1000, account.Statistics["Rating"]);
        Assert.Equal(130, account.Statistics["Xp"]);
    }

    [Fact]
    public void ADuelWithAFriendWhoIsNotOnlineIsCalledOff()
    {
        StartAsVeteran(NewFolder());
        PlayFabServer.CreateAccount().DisplayName = "Friend";

        // A name that nobody has: the game says so.
        GameHost.Tap("battleMenuPrefab(Clone)/practiceButton");
        GameHost.Wait(2f);
        GameHost.Type("inputFieldUserName", "Nobody");
        GameHost.Tap("playDuelPracticeButton");
        GameHost.Wait(2f);
        Assert.Contains("messageText: \"No player with that name\"", GameHost.Screen());
        GameHost.Tap("messagePopup");
        GameHost.Wait(1f);

        // A friend who has an account but is not online: nobody to duel, the search is called off.
        GameHost.Tap("battleMenuPrefab(Clone)/practiceButton");
        GameHost.Wait(2f);
        GameHost.Type("inputFieldUserName", "Friend");
        GameHost.Tap("playDuelPracticeButton");
        GameHost.Wait(5f);   // the chat's online check waits 4 s for an answer
        Assert.Contains("messageText: \"That player is not online\"", GameHost.Screen());
        Assert.Null(GameObject.Find("practicePopup(Clone)"));
        Assert.Equal(MatchType.Duel, GameMenuManager.matchData.matchType);
        Assert.Null(GameObject.Find("BattleManager"));
    }

    // The friend's game, as far as this test needs it: signed in to the chat, hearing nothing.
    class FriendChat : ExitGames.Client.Photon.Chat.IChatClientListener
    {
        public void DebugReturn(ExitGames.Client.Photon.DebugLevel level, string message) { }
        public void OnDisconnected() { }
        public void OnConnected() { }
        public void OnChatStateChange(ExitGames.Client.Photon.Chat.ChatState state) { }
        public void OnGetMessages(string channelName, string[] senders, object[] messages) { }
        public void OnPrivateMessage(string sender, object message, string channelName) { }
        public void OnSubscribed(string[] channels, bool[] results) { }
        public void OnUnsubscribed(string[] channels) { }
        public void OnStatusUpdate(string user, int status, bool gotMessage, object message) { }
    }

    [Fact]
    public void AcceptingADuelWhoseRoomIsGoneIsCalledOff()
    {
        PlayFabAccount account = StartAsVeteran(NewFolder());
        PlayFabAccount friend = PlayFabServer.CreateAccount();
        friend.DisplayName = "Friend";

        // The friend challenges the player over the chat, then is gone before the player answers.
        var friendChat = new ExitGames.Client.Photon.Chat.ChatClient(new FriendChat());
        friendChat.Connect("chat", "1", new AuthenticationValues { UserId = friend.PlayFabId });
        friendChat.SendPrivateMessage(account.PlayFabId, JsonUtility.ToJson(new PrivateMessageData(PrivateMessages.Practice, 1200, "Friend")));
        friendChat.Disconnect();
        GameHost.Wait(1f);

        // The practice popup shows the challenge; the player accepts it, but the friend's room is no more.
        GameHost.Tap("battleMenuPrefab(Clone)/practiceButton");
        GameHost.Wait(2f);
        Assert.Contains("usernameDuelingText: \"Friend (1200) challenges you to a duel\"", GameHost.Screen());
        GameHost.Tap("acceptObj");
        GameHost.Wait(3f);

        Assert.Contains("messageText: \"The duel could not start\"", GameHost.Screen());
        Assert.Equal(MatchType.Duel, GameMenuManager.matchData.matchType);
        Assert.Equal(friend.PlayFabId, GameMenuManager.matchData.opponentId);
        Assert.Null(GameObject.Find("BattleManager"));
    }
}
