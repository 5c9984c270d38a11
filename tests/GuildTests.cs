using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ExitGames.Client.Photon.Chat;
using Newtonsoft.Json.Linq;
using PlayFab.Internal;
using UnityEngine;
using Xunit;

// Guilds, chat, friends and profiles, played through the host with taps and typing.
public class GuildTests
{
    // A player on a device of their own who has played the tutorial and the campaign and chosen a name (kept on the
    // server), so that the main menu shows the guild button; the game is started again to read that state.
    static PlayFabAccount StartVeteran(string name)
    {
        string folder = Path.Combine(Path.GetTempPath(), "guild-test-" + Guid.NewGuid().ToString("N"));
        GameHost.Start(folder);
        GameHost.Wait(20f);
        PlayFabAccount me = PlayFabServer.Current;
        me.DisplayName = name;
        me.Statistics["Rating"] = 1000;
        me.UserData["TipsData"] = "{\"campaignCompleted\":true,\"campaignStageIndex\":9,\"firstDeckObtained\":true}";
        folders[me] = folder;
        Resume(me);
        return me;
    }

    static readonly Dictionary<PlayFabAccount, string> folders = new Dictionary<PlayFabAccount, string>();

    // The player starts the game again on their device.
    static void Resume(PlayFabAccount player)
    {
        GameHost.Start(folders[player]);
        GameHost.Wait(20f);
    }

    static void CreateGuild(string name, string description)
    {
        GameHost.Tap("guildButton");
        GameHost.Wait(2f);
        GameHost.Tap("itemCreateElementPrefab(Clone)");
        GameHost.Wait(1f);
        GameHost.Type("guildNameInput", name);
        GameHost.Type("descriptionInput", description);
        GameHost.Tap("createButton");
        GameHost.Wait(2f);
    }

    static void JoinFromTheList()
    {
        GameHost.Tap("guildButton");
        GameHost.Wait(2f);
        GameHost.Tap("itemSearchElementPrefab(Clone)");
        GameHost.Wait(1f);
        GameHost.Tap("itemSearchElementPrefab(Clone)/extraGuildContent");
        GameHost.Wait(2f);
    }

    static JObject Guild() => JObject.Parse(PlayFabServer.Guilds.Values.Single());

    static string[] MemberNames() => Guild()["membersData"]["members"].Select(m => (string)m["name"]).ToArray();

    static int Position(PlayFabAccount player) => (int)Guild()["membersData"]["members"].Single(m => (string)m["id"] == player.PlayFabId)["position"];

    // A tap at the spot of a button of that player's row in the member list (each row, a copy of one prefab, has spots of its own).
    static void TapInRow(string memberName, string button)
    {
        Transform row = UnityEngine.Object.FindObjectsOfType<GuildMemberItem>().Single(i => i.guildMember.name == memberName).transform;
        Transform target = row.GetComponentsInChildren<Transform>().First(t => t.name == button);
        Vector3 p = Camera.main.WorldToScreenPoint(target.position + (Vector3)target.GetComponent<Collider2D>().offset);
        GameHost.Tap(p.x.ToString(System.Globalization.CultureInfo.InvariantCulture) + "," + p.y.ToString(System.Globalization.CultureInfo.InvariantCulture));
    }

    static string ChatLog() => GameHost.Find("guildChat/logText").GetComponent<TMPro.TMP_Text>().text;

    // A tap on the words of the chat, where the stand-in lays the text out (TMP_TextUtilities: lines down from the text's position).
    static void TapChat(string words)
    {
        Transform log = GameHost.Find("guildChat/logText").transform;
        string[] lines = System.Text.RegularExpressions.Regex.Replace(log.GetComponent<TMPro.TMP_Text>().text, "<[^<>]*>", "").Split('\n');
        int line = Array.FindLastIndex(lines, l => l.Contains(words)), column = lines[line].IndexOf(words);
        Vector3 world = log.position + new Vector3((column + 0.5f) * TMPro.TMP_TextUtilities.CharWidth, -(line + 0.5f) * TMPro.TMP_TextUtilities.LineHeight, 0f);
        Vector3 p = Camera.main.WorldToScreenPoint(world);
        GameHost.Tap(p.x.ToString(System.Globalization.CultureInfo.InvariantCulture) + "," + p.y.ToString(System.Globalization.CultureInfo.InvariantCulture));
    }

    // The other player's device: a chat client of its own on the in-process chat server.
    class OtherDevice : IChatClientListener, IDisposable
    {
        public readonly ChatClient client;
        readonly string id, name;
        public OtherDevice(PlayFabAccount account, params string[] channels)
        {
            id = account.PlayFabId;
            name = account.DisplayName;
            client = new ChatClient(this);
            client.Connect("app", "1", new AuthenticationValues { UserId = id });
            client.Service();
            client.Subscribe(channels);
        }
        public void Say(string channel, string text) =>
            client.PublishMessage(channel, JsonUtility.ToJson(new ChatMessageData(ChatMessageType.Message, id, name, "", "", text) { timestamp = PlayFabServer.NowMillis() }));
        public void Dispose() => client.Disconnect();
        public void DebugReturn(ExitGames.Client.Photon.DebugLevel level, string message) { }
        public void OnDisconnected() { }
        public void OnConnected() { }
        public void OnChatStateChange(ChatState state) { }
        public readonly List<(string channel, string text)> heard = new List<(string, string)>();
        public void OnGetMessages(string channelName, string[] senders, object[] messages) => heard.AddRange(messages.Select(m => (channelName, m.ToString())));
        public void OnPrivateMessage(string sender, object message, string channelName) { }
        public void OnSubscribed(string[] channels, bool[] results) { }
        public void OnUnsubscribed(string[] channels) { }
        public readonly List<(string, int)> statuses = new List<(string, int)>();
        public void OnStatusUpdate(string user, int status, bool gotMessage, object message) => statuses.Add((user, status));
    }

    [Fact]
    public void CreateSearchJoinAndLeaveAGuild()
    {
        PlayFabServer.Reset();
        PlayFabAccount bob = StartVeteran("Bob");

        // A guild needs a name: without one the game says so and creates nothing.
        GameHost.Tap("guildButton");
        GameHost.Wait(2f);
        GameHost.Tap("itemCreateElementPrefab(Clone)");
        GameHost.Wait(1f);
        GameHost.Tap("createButton");
        GameHost.Wait(1f);
        Assert.Contains("messageText: \"Enter a name with letters and numbers only\"", GameHost.Screen());
        GameHost.Tap("messagePopup");
        GameHost.Wait(1f);
        Assert.Empty(PlayFabServer.Guilds);

        GameHost.Type("guildNameInput", "Wolves");
        GameHost.Type("descriptionInput", "We hunt");
        GameHost.Tap("createButton");
        GameHost.Wait(2f);
        Assert.Equal(new[] { "Bob" }, MemberNames());
        Assert.Equal("Wolves", (string)Guild()["clanData"]["name"]);
        Assert.Equal(400, bob.Currencies["C1"]);
        string screen = GameHost.Screen();
        Assert.Contains("memberName: \"Bob\"", screen);
        Assert.Contains("guildMembersText: \"1/20\"", screen);
        Assert.Contains("coinsText: \"400\"", screen);

        // Another player finds the guild in the list, opens its entry and joins.
        StartVeteran("Alice");
        GameHost.Tap("guildButton");
        GameHost.Wait(2f);
        screen = GameHost.Screen();
        Assert.Contains("guildLabel: \"Wolves\"", screen);
        Assert.Contains("descLabel: \"We hunt\"", screen);
        Assert.Contains("spotsLabel: \"1/20\"", screen);
        GameHost.Tap("itemSearchElementPrefab(Clone)");
        GameHost.Wait(1f);
        GameHost.Tap("itemSearchElementPrefab(Clone)/extraGuildContent");
        GameHost.Wait(2f);
        Assert.Equal(new[] { "Bob", "Alice" }, MemberNames());
        screen = GameHost.Screen();
        Assert.Contains("memberName: \"Alice\"", screen);
        Assert.Contains("guildMembersText: \"2/20\"", screen);

        // She leaves from the guild's edit window, and confirms.
        GameHost.Tap("editButton");
        GameHost.Wait(1f);
        GameHost.Tap("leaveButton");
        GameHost.Wait(1f);
        GameHost.Tap("confirmationPopup");
        GameHost.Wait(2f);
        Assert.Equal(new[] { "Bob" }, MemberNames());
        screen = GameHost.Screen();
        Assert.DoesNotContain("memberName: \"Alice\"", screen);
        Assert.Contains("guildLabel: \"Wolves\"", screen);

        // The guild is gone from the server when she joins it again: once she has read the error, the guild menu is not
        // left shaded.
        PlayFabServer.Guilds.Clear();
        GameHost.Tap("itemSearchElementPrefab(Clone)");
        GameHost.Wait(1f);
        GameHost.Tap("itemSearchElementPrefab(Clone)/extraGuildContent");
        GameHost.Wait(2f);
        GameHost.Tap("messagePopup");
        GameHost.Wait(1f);
        Assert.False(UnityEngine.Object.FindObjectsOfType<GuildMenuManager>().Single().shade.gameObject.activeSelf);
    }

    [Fact]
    public void SearchGuildsByRegion()
    {
        PlayFabServer.Reset();
        StartVeteran("Bob");
        GameHost.Tap("guildButton");
        GameHost.Wait(2f);
        GameHost.Tap("itemCreateElementPrefab(Clone)");
        GameHost.Wait(1f);
        GameHost.Tap("regionIcon");
        GameHost.Wait(1f);
        GameHost.Tap("selectableImages2");
        GameHost.Wait(1f);
        GameHost.Tap("badgeIcon");
        GameHost.Wait(1f);
        GameHost.Tap("selectableImages3");
        GameHost.Wait(1f);
        GameHost.Type("guildNameInput", "Wolves");
        GameHost.Tap("createButton");
        GameHost.Wait(2f);
        Assert.Equal(2, (int)Guild()["clanData"]["region"]);
        Assert.Equal(3, (int)Guild()["clanData"]["badgeId"]);

        // Alice's list: all regions, then region 1 (no guild there), then region 2.
        StartVeteran("Alice");
        GameHost.Tap("guildButton");
        GameHost.Wait(2f);
        Assert.Contains("guildLabel: \"Wolves\"", GameHost.Screen());
        GameHost.Tap("regionButton");
        GameHost.Wait(1f);
        GameHost.Tap("selectableImages1");
        GameHost.Wait(2f);
        Assert.DoesNotContain("guildLabel: \"Wolves\"", GameHost.Screen());
        GameHost.Tap("regionButton");
        GameHost.Wait(1f);
        GameHost.Tap("selectableImages2");
        GameHost.Wait(2f);
        Assert.Contains("guildLabel: \"Wolves\"", GameHost.Screen());
    }

    [Fact]
    public void LeaderEditsInvitesPromotesDemotesRalliesAndKicks()
    {
        PlayFabServer.Reset();
        PlayFabAccount alice = StartVeteran("Alice");
        PlayFabAccount bob = StartVeteran("Bob");
        CreateGuild("Wolves", "We hunt");

        // Edit: the announcement and the description.
        GameHost.Tap("editButton");
        GameHost.Wait(1f);
        GameHost.Type("editGuildWindow/guildNameInput", "Meet at dawn");
        GameHost.Type("editGuildWindow/descriptionInput", "We hunt at night");
        GameHost.Tap("saveButton");
        GameHost.Wait(2f);
        Assert.Equal("Meet at dawn", (string)Guild()["clanData"]["announcement"]);
        Assert.Equal("We hunt at night", (string)Guild()["clanData"]["description"]);

        // Invite: an unknown name is refused, Alice's name is taken.
        GameHost.Tap("editButton");
        GameHost.Wait(1f);
        GameHost.Tap("inviteButton");
        GameHost.Wait(1f);
        GameHost.Type("invitenameInput", "Nobody");
        GameHost.Tap("inviteFinalButton");
        GameHost.Wait(2f);
        Assert.Equal("MainMenu/Guild/InviteDescError1", GameHost.Find("inviteDescription").GetComponent<I2.Loc.Localize>().Term);
        GameHost.Type("invitenameInput", "Alice");
        GameHost.Tap("inviteFinalButton");
        GameHost.Wait(2f);
        Assert.Equal("Wolves", (string)JObject.Parse(alice.ReadOnlyData["GuildInvites"])["invites"][0]["name"]);
        Assert.Contains("Bob invited Alice", ChatLog());

        // Alice sees the invite at the top of her guild list and accepts it.
        Resume(alice);
        JoinFromTheList();
        Assert.Equal(new[] { "Bob", "Alice" }, MemberNames());
        Assert.Empty(JObject.Parse(alice.ReadOnlyData["GuildInvites"])["invites"]);

        // Bob promotes Alice one rank and demotes her again from her row in the member list.
        Resume(bob);
        GameHost.Tap("guildButton");
        GameHost.Wait(2f);
        TapInRow("Alice", "editMemberButton");
        GameHost.Wait(1f);
        TapInRow("Alice", "rightArrow");
        TapInRow("Alice", "promoteButton");
        GameHost.Wait(2f);
        Assert.Equal((int)GuildMemberRank.Veteran, Position(alice));
        Assert.Contains("Bob made Alice Veteran", ChatLog());
        TapInRow("Alice", "leftArrow");
        TapInRow("Alice", "promoteButton");
        GameHost.Wait(2f);
        Assert.Equal((int)GuildMemberRank.Legionary, Position(alice));
        Assert.Contains("Bob made Alice Legionary", ChatLog());

        // A rally: kept as a lodge message for the members' inbox.
        GameHost.Tap("rallyButton");
        GameHost.Wait(1f);
        GameHost.Type("rallyInputTitle", "War tonight");
        GameHost.Type("rallyInput", "Everyone to the arena");
        GameHost.Tap("rallyGuildWindow");
        GameHost.Wait(2f);
        JToken rally = Guild()["clanData"]["lodgeMessages"].Single();
        Assert.Equal("War tonight", (string)rally["titleEN"]);
        Assert.Equal("Everyone to the arena", (string)rally["messageEN"]);

        // Kick, after confirming.
        TapInRow("Alice", "editObj");
        GameHost.Wait(1f);
        GameHost.Tap("confirmationPopup");
        GameHost.Wait(2f);
        Assert.Equal(new[] { "Bob" }, MemberNames());
        Assert.False(alice.ReadOnlyData.ContainsKey("GuildData"));
        Assert.Contains("Bob expelled Alice", ChatLog());
        Assert.DoesNotContain("memberName: \"Alice\"", GameHost.Screen());
    }

    [Fact]
    public void AMemberTakesTheLeadOfAGuildWithoutLeader()
    {
        PlayFabServer.Reset();
        PlayFabAccount bob = StartVeteran("Bob");
        CreateGuild("Wolves", "We hunt");
        PlayFabAccount alice = StartVeteran("Alice");
        JoinFromTheList();
        Assert.Null(GameHost.Find("askLeaderButton"));

        // The leader leaves: the guild has no leader, and its entry in the guild list goes with him.
        Resume(bob);
        GameHost.Tap("guildButton");
        GameHost.Wait(2f);
        GameHost.Tap("editButton");
        GameHost.Wait(1f);
        GameHost.Tap("leaveButton");
        GameHost.Wait(1f);
        GameHost.Tap("confirmationPopup");
        GameHost.Wait(2f);
        Assert.Equal("null", (string)Guild()["clanData"]["associatedId"]);
        Assert.DoesNotContain(bob.Tags, t => t.StartsWith("GuildId."));

        // Alice, a legionary like every member left, may ask for the lead, and gets it.
        Resume(alice);
        GameHost.Tap("guildButton");
        GameHost.Wait(2f);
        GameHost.Tap("askLeaderButton");
        GameHost.Wait(2f);
        Assert.Equal((int)GuildMemberRank.Leader, Position(alice));
        Assert.Equal(alice.PlayFabId, (string)Guild()["clanData"]["associatedId"]);
        Assert.Contains(alice.Tags, t => t.StartsWith("GuildId.") && t.Contains(".N.Wolves."));
        Assert.Null(GameHost.Find("askLeaderButton"));
    }

    [Fact]
    public void ChatInTheGuildAndGlobally()
    {
        PlayFabServer.Reset();
        PlayFabAccount bob = StartVeteran("Bob");
        CreateGuild("Wolves", "We hunt");
        string guildId = PlayFabServer.Guilds.Keys.Single();
        using OtherDevice bobsPhone = new OtherDevice(bob, "Global", guildId);

        // Alice joins Bob's guild; the guild chat shows her joining.
        StartVeteran("Alice");
        JoinFromTheList();
        Assert.Contains("Alice joined the lodge", ChatLog());

        // Send with nothing typed sends nothing.
        bobsPhone.client.Service();
        int heard = bobsPhone.heard.Count;
        GameHost.Tap("buttonSend");
        GameHost.Wait(1f);
        bobsPhone.client.Service();
        Assert.Equal(heard, bobsPhone.heard.Count);

        // She writes in the guild chat, Bob's phone gets it, and his answer shows after her line.
        GameHost.Type("guildChat/inputText", "Hello wolves");
        GameHost.Tap("buttonSend");
        GameHost.Wait(1f);
        bobsPhone.client.Service();
        Assert.Contains(bobsPhone.heard, m => m.channel == guildId && m.text.Contains("\"msg\":\"Hello wolves\""));
        bobsPhone.Say(guildId, "Welcome Alice");
        GameHost.Wait(1f);
        string log = ChatLog();
        Assert.Contains("Hello wolves", log);
        Assert.True(log.IndexOf("Hello wolves") < log.IndexOf("Welcome Alice"));

        // The global chat keeps its own lines.
        GameHost.Tap("buttonGlobal");
        GameHost.Wait(1f);
        bobsPhone.Say("Global", "Anyone for a duel?");
        GameHost.Wait(1f);
        log = ChatLog();
        Assert.Contains("Anyone for a duel?", log);
        Assert.DoesNotContain("Welcome Alice", log);
        GameHost.Tap("buttonGuild");
        GameHost.Wait(1f);
        Assert.Contains("Welcome Alice", ChatLog());

        // The lines stay for the session: back from the battle menu, the guild chat shows them again.
        GameHost.Tap("battleButton");
        GameHost.Wait(1f);
        Assert.Null(GameHost.Find("guildChat"));
        GameHost.Tap("guildButton");
        GameHost.Wait(2f);
        Assert.Contains("Hello wolves", ChatLog());
        Assert.Contains("Welcome Alice", ChatLog());
    }

    [Fact]
    public void TranslateAChatMessage()
    {
        PlayFabServer.Reset();
        PlayFabAccount bob = StartVeteran("Bob");
        StartVeteran("Alice");
        using OtherDevice bobsPhone = new OtherDevice(bob, "Global");
        GameHost.Tap("guildButton");
        GameHost.Wait(2f);
        bobsPhone.Say("Global", "Hola amigos");
        GameHost.Wait(1f);
        Assert.Contains(GameStaticData.chatColorWhite + "<link=1;", ChatLog());

        // A tap on the message asks for its translation (the stand-in translator gives the text back as it is),
        // which the chat shows in the translation colour.
        TapChat("Hola amigos");
        GameHost.Wait(1f);
        Assert.Contains(GameStaticData.chatColorLightBlue + "<link=1;" + bob.PlayFabId, ChatLog());
        Assert.Contains("Hola amigos", ChatLog());
    }

    [Fact]
    public void InvisibleModeShowsAsAwayToFriends()
    {
        PlayFabServer.Reset();
        PlayFabAccount bob = StartVeteran("Bob");
        PlayFabAccount alice = StartVeteran("Alice");
        using OtherDevice bobsPhone = new OtherDevice(bob, "Global");
        bobsPhone.client.AddFriends(new[] { alice.PlayFabId });

        GameHost.Tap("settingsButton");
        GameHost.Wait(1f);
        GameHost.Tap("chatVisibleButton");
        GameHost.Wait(1f);
        bobsPhone.client.Service();
        Assert.Equal((alice.PlayFabId, (int)ChatPlayerStatus.Away), bobsPhone.statuses.Last());
        GameHost.Tap("chatVisibleButton");
        GameHost.Wait(1f);
        bobsPhone.client.Service();
        Assert.Equal((alice.PlayFabId, (int)ChatPlayerStatus.Connected), bobsPhone.statuses.Last());
    }

    [Fact]
    public void FriendsAddedAndDeleted()
    {
        PlayFabServer.Reset();
        PlayFabAccount alice = StartVeteran("Alice");
        PlayFabAccount bob = StartVeteran("Bob");
        GameHost.Tap("friendsButton");
        GameHost.Wait(1f);

        // An unknown name is refused with a message.
        GameHost.Type("inputFieldUserName", "Nobody");
        GameHost.Tap("addButton");
        GameHost.Wait(1f);
        Assert.Contains("messageText: \"No player has that name\"", GameHost.Screen());
        GameHost.Tap("messagePopup");
        GameHost.Wait(1f);
        Assert.False(bob.UserData.ContainsKey("FriendsData"));

        GameHost.Type("inputFieldUserName", "Alice");
        GameHost.Tap("addButton");
        GameHost.Wait(1f);
        Assert.Contains("userLabel: \"Alice\"", GameHost.Screen());
        Assert.Equal(alice.PlayFabId, (string)JObject.Parse(bob.UserData["FriendsData"])["friendList"][0]["id"]);

        // Delete, after confirming.
        GameHost.Tap("friendElementPrefab(Clone)/bg");
        GameHost.Wait(1f);
        GameHost.Tap("confirmationPopup");
        GameHost.Wait(1f);
        Assert.DoesNotContain("userLabel: \"Alice\"", GameHost.Screen());
        Assert.Empty(JObject.Parse(bob.UserData["FriendsData"])["friendList"]);
    }

    [Fact]
    public void ReportAndBlockAPlayerFromTheChat()
    {
        PlayFabServer.Reset();
        PlayFabAccount bob = StartVeteran("Bob");
        PlayFabAccount alice = StartVeteran("Alice");
        using OtherDevice bobsPhone = new OtherDevice(bob, "Global");
        GameHost.Tap("guildButton");
        GameHost.Wait(2f);
        bobsPhone.Say("Global", "Rude words");
        GameHost.Wait(1f);

        // A tap on the sender's name opens the block popup: report first.
        TapChat("Bob:");
        GameHost.Wait(1f);
        Assert.Contains("nameText: \"Bob\"", GameHost.Screen());
        GameHost.Tap("blockPopupPrefab(Clone)/nameText");
        GameHost.Wait(1f);
        Assert.Contains("messageText: \"Thank you, the player is reported\"", GameHost.Screen());
        GameHost.Tap("messagePopup");
        GameHost.Wait(1f);

        // Then block: the server keeps the blocked player and his lines leave the chat.
        TapChat("Bob:");
        GameHost.Wait(1f);
        GameHost.Tap("blockPopupPrefab(Clone)");
        GameHost.Wait(1f);
        Assert.Contains("messageText: \"Bob is blocked\"", GameHost.Screen());
        GameHost.Tap("messagePopup");
        GameHost.Wait(1f);
        Assert.Equal(new[] { bob.PlayFabId }, JArray.Parse(alice.ReadOnlyData["BlockedPlayers"]).Select(t => (string)t).ToArray());
        Assert.DoesNotContain("Rude words", ChatLog());
    }

    [Fact]
    public void ViewAMembersProfileReportHimAndTakeTheLeadOfAnAbsentLeader()
    {
        PlayFabServer.Reset();
        PlayFabAccount bob = StartVeteran("Bob");
        CreateGuild("Wolves", "We hunt");
        PlayFabAccount alice = StartVeteran("Alice");
        JoinFromTheList();
        Func<DateTime> clock = PlayFabServer.Now;
        try
        {
            // Three weeks later Alice comes back and looks at her leader's profile from the member list.
            PlayFabServer.Now = () => clock().AddDays(21);
            Resume(alice);
            GameHost.Tap("guildButton");
            GameHost.Wait(2f);
            Assert.Null(GameHost.Find("askLeaderButton"));
            TapInRow("Bob", "itemElementPrefab(Clone)");
            GameHost.Wait(2f);
            string screen = GameHost.Screen();
            Assert.Contains("username: \"Bob\"", screen);
            Assert.Contains("clanName: \"Wolves\"", screen);
            Assert.Contains("rating: \"1000<sprite name=Trophies>\"", screen);
            Assert.Contains("levelPlayer: \"1\"", screen);

            // She reports him from his profile.
            GameHost.Tap("reportPlayerButton");
            GameHost.Wait(1f);
            GameHost.Tap("reportPopupPrefab(Clone)/reportButton");
            GameHost.Wait(1f);
            Assert.Contains("messageText: \"Thank you, the player is reported\"", GameHost.Screen());
            GameHost.Tap("messagePopup");
            GameHost.Wait(1f);

            // The leader has not played for more than two weeks: she may take the lead.
            GameHost.Tap("askLeaderButton");
            GameHost.Wait(2f);
            Assert.Equal((int)GuildMemberRank.Leader, Position(alice));
            Assert.Equal((int)GuildMemberRank.Captain, Position(bob));
            Assert.Equal(alice.PlayFabId, (string)Guild()["clanData"]["associatedId"]);
        }
        finally
        {
            PlayFabServer.Now = clock;
        }
    }
}
