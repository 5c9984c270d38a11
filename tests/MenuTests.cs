/*
 * Drives the game's menus end to end against an in-process fake of the PlayFab server. Each test
 * seeds server records such as accounts, statistics, user and read-only data, title data and
 * guilds, then starts the game through GameHost with a save folder. It taps named screen objects
 * and asserts on the visible text or on what the game wrote back to the server. StartVeteran is
 * the usual entry point: it resets the fake server, lets a first start create the guest account,
 * edits that account and starts again so the game loads the edits. Most tests likewise seed
 * records and then call GameHost.Start again on the same folder, while the leaderboard and season
 * tests rely on data the game fetches while running.
 */
using System;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using PlayFab.Internal;
using UnityEngine;
using Xunit;

// The menus, run the way a player runs them: typed taps on the game's buttons through GameHost.
public class MenuTests
{
    /// <summary>
    /// Names a fresh directory under the system temp path, where the "N" format gives the GUID as
    /// 32 hex digits without hyphens. Nothing is created here; passing the same path to
    /// GameHost.Start again is what keeps a device save between restarts.
    /// </summary>
    static string NewFolder() => Path.Combine(Path.GetTempPath(), "menu-test-" + Guid.NewGuid().ToString("N"));

    // A returning player past the tutorial and campaign: logs in once as a guest, the server holds the progress, the game restarts.
    static PlayFabAccount StartVeteran(string folder)
    {
        // The reset must come first, because Single below throws unless the first start created
        // exactly one account, and accounts left over from an earlier test would break it.
        PlayFabServer.Reset();
        GameHost.Start(folder);
        GameHost.Wait(20f);
        PlayFabAccount me = PlayFabServer.Accounts.Single();
        me.Statistics["Rating"] = 1200;
        me.DisplayName = "Tester";
        // Merges into any TipsData saved on the first run instead of replacing it, so keys the
        // game wrote there survive next to the three flags set below.
        JObject tips = me.UserData.TryGetValue("TipsData", out string saved) ? JObject.Parse(saved) : new JObject();
        tips["campaignCompleted"] = true;
        tips["firstDeckObtained"] = true;
        tips["campaignStageIndex"] = 5;
        me.UserData["TipsData"] = tips.ToString();
        // The second start, on the same folder and account, is what makes the game read the
        // rating, display name and tips edited above.
        GameHost.Start(folder);
        GameHost.Wait(20f);
        return me;
    }

    // The text the player sees on the named object (a TextMeshPro text or a localised term), as GameHost.Screen prints it.
    static string Shown(string name)
    {
        GameObject go = GameHost.Find(name);
        // Asserting first makes a missing object fail with its name rather than with a null
        // reference further down.
        Assert.True(go != null, "not on screen: " + name);
        I2.Loc.Localize term = go.GetComponent<I2.Loc.Localize>();
        // A TMP_Text's text wins when the object has one; otherwise the Localize term is
        // translated in the current language, so the object must carry one of the two components.
        return go.GetComponent<TMPro.TMP_Text>()?.text ?? I2.Loc.LocalizationManager.GetTranslation(term.Term);
    }

    static void Back()
    {
        // Holds Escape down and lets a second of frames run, so the game sees the key press before
        // the next step.
        Input.SetKey(KeyCode.Escape, true);
        GameHost.Wait(1f);
    }

    [Fact]
    public void SettingsAreKeptAfterARestartAndTheLanguageChanges()
    {
        string folder = NewFolder();
        try
        {
            StartVeteran(folder);
            // Help: the FAQ service is absent, so the game says so.
            GameHost.Tap("infoButton");
            GameHost.Wait(1f);
            Assert.Contains("FAQ is temporarily unavailable", Shown("messagePopup/messageText"));
            Back();

            GameHost.Tap("settingsButton");
            GameHost.Wait(1f);
            // Music starts On, and the loop below flips each of the five toggles once. Afterwards
            // music reads Off while crate notifications read On, so that toggle is the one that
            // started Off.
            Assert.Equal("On", Shown("musicButton/toggleText"));
            foreach (string toggle in new[] { "musicButton", "soundFxButton", "particleFxButton", "notificationsButton", "notificationsCrateButton" })
                GameHost.Tap(toggle);
            GameHost.Wait(1f);
            Assert.Equal("Off", Shown("musicButton/toggleText"));
            Assert.Equal("On", Shown("notificationsCrateButton/toggleText"));

            // The game restarts: the settings come back from the device's save.
            GameHost.Start(folder);
            GameHost.Wait(20f);
            GameHost.Tap("settingsButton");
            GameHost.Wait(1f);
            // Only the four toggles that started On are expected to read Off after the restart;
            // crate notifications, checked next, stay On.
            foreach (string toggle in new[] { "musicButton", "soundFxButton", "particleFxButton", "notificationsButton" })
                Assert.Equal("Off", Shown(toggle + "/toggleText"));
            Assert.Equal("On", Shown("notificationsCrateButton/toggleText"));

            // Cleared before the tap, so the assertion proves that the exit button set the flag.
            Application.QuitRequested = false;
            GameHost.Tap("exitGameButton");
            Assert.True(Application.QuitRequested);
            GameHost.Tap("privacyButton");
            // Each link button is checked through Application.LastOpenedURL, which every open
            // overwrites, so each assertion sees only the tap just before it.
            Assert.Equal(GameStaticData.privacyPolicyUrl, Application.LastOpenedURL);
            GameHost.Tap("moreGamesButton");
            Assert.Equal(GameStaticData.iosGwUrl, Application.LastOpenedURL);

            GameHost.Tap("langButton");
            GameHost.Wait(1f);
            // The language list takes the place of the settings toggles, so musicButton can no
            // longer be found.
            Assert.Null(GameHost.Find("musicButton"));
            // langButtons1 switches the language, seen as "Batalla" on the menu title, and
            // langButtons0 switches it back to "Battle".
            GameHost.Tap("langButtons1");
            GameHost.Wait(1f);
            Assert.Equal("Batalla", Shown("menuTitle"));
            GameHost.Tap("langButtons0");
            GameHost.Wait(1f);
            Assert.Equal("Battle", Shown("menuTitle"));
            // After the close button is tapped, Find no longer returns the popup's clone.
            GameHost.Tap("settingsPopup(Clone)/closeButton");
            GameHost.Wait(1f);
            Assert.Null(GameHost.Find("settingsPopup(Clone)"));
        }
        finally
        {
            // These values are static and outlive the test, so the language, the quit flag and
            // every toggled setting are put back even when an assertion fails. This keeps later
            // tests independent of this one.
            I2.Loc.LocalizationManager.CurrentLanguage = "English";
            Application.QuitRequested = false;
            // Chained assignments put music, sound and notifications back to true, and disabled
            // particles and crate notifications back to false, which matches the values read at
            // the start.
            GameStaticData.musicOn = GameStaticData.soundFxOn = GameStaticData.notificationsOn = true;
            GameStaticData.disableParticles = GameStaticData.crateNotificationsOn = false;
        }
    }

    /// <summary>
    /// Adds another account straight on the fake server with a single statistic and no game start;
    /// screens fetched afterwards see it. The account is returned so callers can add tags or use
    /// its PlayFabId.
    /// </summary>
    static PlayFabAccount OtherPlayer(string name, string statistic, int value)
    {
        PlayFabAccount other = PlayFabServer.CreateAccount();
        other.DisplayName = name;
        other.Statistics[statistic] = value;
        return other;
    }

    [Fact]
    public void LeaderboardsShowThisSeasonThePreviousOneAndTheGuilds()
    {
        // The accounts below are created while the game is already running; the leaderboard is
        // fetched when the planet is tapped, so no restart is needed.
        StartVeteran(NewFolder());
        OtherPlayer("Ada", "Rating", 1500);
        OtherPlayer("Bob", "Rating", 900);
        // Cy scores only under RatingA, and Eve only under ClanRatingA. The test expects each of
        // them on a previous-season board and nowhere else.
        OtherPlayer("Cy", "RatingA", 2000);
        // A guild tag carries the guild's name after its N segment, and that name is what the
        // guild boards print, here "Wolves" and "Owls".
        OtherPlayer("Dee", "ClanRating", 700).Tags.Add("GuildId.g1.N.Wolves.B.0.R.0");
        OtherPlayer("Eve", "ClanRatingA", 300).Tags.Add("GuildId.g2.N.Owls.B.0.R.0");

        GameHost.Tap("planetSprite");
        GameHost.Wait(1f);
        string screen = GameHost.Screen();
        // Positions in the printed screen give the rank order: Ada at 1500, Tester at 1200 (set by
        // StartVeteran) and Bob at 900 must appear in that order. Only ada is checked against -1,
        // since ada < me < bob then makes the other two non-negative as well.
        int ada = screen.IndexOf("userLabel: \"Ada\""), me = screen.IndexOf("userLabel: \"Tester\""), bob = screen.IndexOf("userLabel: \"Bob\"");
        Assert.True(ada >= 0 && ada < me && me < bob, screen);
        // "Cy" must not appear anywhere on the screen, not just as a userLabel.
        Assert.DoesNotContain("Cy", screen);

        GameHost.Tap("prevleaderboardButton");
        GameHost.Wait(1f);
        Assert.Contains("userLabel: \"Cy\"", GameHost.Screen());
        Assert.DoesNotContain("userLabel: \"Ada\"", GameHost.Screen());

        GameHost.Tap("clanleaderboardButton");
        GameHost.Wait(1f);
        Assert.Contains("userLabel: \"Wolves\"", GameHost.Screen());
        // On the guild boards, rankLabel carries the guild's points, 700 for Wolves here.
        Assert.Contains("rankLabel: \"700\"", GameHost.Screen());

        GameHost.Tap("prevclanleaderboardButton");
        GameHost.Wait(1f);
        Assert.Contains("userLabel: \"Owls\"", GameHost.Screen());
        Assert.DoesNotContain("Wolves", GameHost.Screen());
    }

    // The player leads a guild "Wolves", as the server keeps it; clanData holds the given JSON members too.
    static void JoinGuild(PlayFabAccount me, string clanData)
    {
        // The guildID "g1" must match the key used in PlayFabServer.Guilds below, so that the game
        // can find the guild record for this player.
        me.ReadOnlyData["GuildData"] = "{\"guildName\":\"Wolves\",\"guildID\":\"g1\"}";
        // The record is built by concatenation, and clanData is inserted after currentevent and a
        // comma. It must therefore be one or more JSON members with no leading or trailing comma,
        // or the JSON breaks. The player's own PlayFabId is the only member and the associatedId,
        // and nothing is read until the next GameHost.Start.
        PlayFabServer.Guilds["g1"] = "{\"membersData\":{\"members\":[{\"id\":\"" + me.PlayFabId + "\",\"name\":\"Tester\",\"position\":0}]},"
            + "\"clanData\":{\"name\":\"Wolves\",\"associatedId\":\"" + me.PlayFabId + "\",\"currentevent\":\"\"," + clanData + "}}";
    }

    [Fact]
    public void InboxShowsTitleNewsAndGuildMessages()
    {
        string folder = NewFolder();
        PlayFabAccount me = StartVeteran(folder);
        // The player's guild left a message for its members.
        JoinGuild(me, "\"lodgeMessages\":[{\"origin\":1,\"id\":\"rally1\",\"titleEN\":\"Rally!\",\"messageEN\":\"Everyone to the arena.\","
            + "\"createdDate\":1583020800000,\"expireDate\":4102444800000}]");
        GameHost.Start(folder);
        GameHost.Wait(20f);
        // The unread badge counts three messages: the guild's rally plus the two that the list
        // below shows as "New season" and "Welcome".
        Assert.Equal("3", Shown("messagesButton/buttonText"));

        GameHost.Tap("messagesButton");
        GameHost.Wait(1f);
        // Opening the inbox marks everything read: the badge drops to "0" and the game stores
        // LastMessageReadTime in read-only data on the server.
        Assert.Equal("0", Shown("messagesButton/buttonText"));
        string list = GameHost.Screen();
        // The guild message must come first, then "New season", then "Welcome". As on the
        // leaderboard, checking only rally against -1 is enough.
        int rally = list.IndexOf("messageText: \"Rally!\""), season = list.IndexOf("messageText: \"New season\""), welcome = list.IndexOf("messageText: \"Welcome\"");
        Assert.True(rally >= 0 && rally < season && season < welcome, list);
        Assert.True(me.ReadOnlyData.ContainsKey("LastMessageReadTime"));

        // The first element found is the rally at the top of the list. Opening it shows its title
        // and text full size and hides the list's scrollable area.
        GameHost.Tap("messageElementPrefab(Clone)");
        GameHost.Wait(1f);
        Assert.Equal("Rally!", Shown("bigMessageTitle"));
        Assert.Equal("Everyone to the arena.", Shown("bigMessageText"));
        Assert.Null(GameHost.Find("messagesPopup(Clone)/scrollableArea"));
    }

    [Fact]
    public void BattleLogListsTheLastMatchesAndOpensTheEnemyProfile()
    {
        string folder = NewFolder();
        PlayFabAccount me = StartVeteran(folder);
        // Ada is a real account, so the enemyId of the first log entry resolves to a profile the
        // game can open.
        PlayFabAccount ada = OtherPlayer("Ada", "Rating", 1500);
        // The server's log of the player's last matches.
        me.ReadOnlyData["BattleLogData"] = "[{\"enemyId\":\"" + ada.PlayFabId + "\",\"matchWin\":true,\"matchLose\":false,\"matchType\":10,\"ownExp\":25,\"enemyExp\":20,"
            + "\"ownName\":\"Tester\",\"enemyName\":\"Ada\",\"ownTotalExp\":1225,\"enemyTotalExp\":1480},"
            + "{\"enemyId\":\"AI\",\"matchWin\":false,\"matchLose\":true,\"matchType\":170,\"ownName\":\"Tester\",\"enemyName\":\"Bot\"}]";
        GameHost.Start(folder);
        GameHost.Wait(20f);

        GameHost.Tap("battleLogbutton");
        GameHost.Wait(1f);
        string log = GameHost.Screen();
        Assert.Contains("enemyName: \"Ada\"", log);
        // ownExp 25 is printed as a gain with a plus sign.
        Assert.Contains("ownExpGain: \"+25\"", log);
        Assert.Contains("enemyName: \"Bot\"", log);

        // The first enemyName found is Ada's row, and tapping it loads her profile.
        GameHost.Tap("enemyName");
        GameHost.Wait(1f);
        Assert.Equal("Ada", Shown("profilePopup(Clone)/username"));
    }

    [Fact]
    public void OwnProfileChangesBadgeWarcryAndCardback()
    {
        string folder = NewFolder();
        PlayFabAccount me = StartVeteran(folder);
        // The player owns a badge and a war cry besides the ones worn, and two cardbacks.
        me.Inventory.RemoveAll(i => i.ItemId == "Badge_Default" || i.ItemId == "Warcry_Default");
        foreach (string item in new[] { "Badge_Skull", "Warcry_Glory", "Cardback_Red" }) PlayFabServer.Grant(me, item);
        GameHost.Start(folder);
        GameHost.Wait(20f);

        GameHost.Tap("badgeImage");
        GameHost.Wait(1f);
        Assert.Equal("Tester", Shown("profilePopup(Clone)/username"));
        // The rating is the 1200 set by StartVeteran, followed by a TextMeshPro sprite tag for the
        // trophy icon.
        Assert.Equal("1200<sprite name=Trophies>", Shown("profilePopup(Clone)/rating"));
        // An achievement's card: its name and the three ranks' descriptions.
        GameHost.Tap("achievmentImages1");
        // The expected text is the translation in the current language, so the check does not
        // depend on which language is loaded.
        Assert.Equal(I2.Loc.LocalizationManager.GetTranslation("Achievements/WinRank/name"), Shown("profilePopup(Clone)/achName"));
        Assert.Equal(I2.Loc.LocalizationManager.GetTranslation("Achievements/WinRank/desc_2"), Shown("profilePopup(Clone)/achDesc2"));

        GameHost.Tap("editBadge");
        GameHost.Wait(1f);
        // badgeButtons0 on the first badge element picks Badge_Skull, as the deck check below
        // confirms, and the war cry element picks Warcry_Glory.
        GameHost.Tap("badgeElementPrefab(Clone)/badgeButtons0");
        GameHost.Tap("warcryElementPrefab(Clone)/warcryButton");
        GameHost.Wait(1f);
        Assert.Equal(I2.Loc.LocalizationManager.GetTranslation("Chat_Messages/warcry-Warcry_Glory"), Shown("profilePopup(Clone)/warcryText"));
        // The starter deck carries the old badge; the player links the new badge and war cry to the deck.
        Assert.Equal("No", Shown("editBadgeObjects/linkButton/toggleText"));
        GameHost.Tap("editBadgeObjects/linkButton");
        GameHost.Wait(1f);
        Assert.Equal("Yes", Shown("editBadgeObjects/linkButton/toggleText"));
        // Linking writes the decks back to the server at once, and the new badge id appears in
        // PlayerDecks.
        Assert.Contains("Badge_Skull", me.ReadOnlyData["PlayerDecks"]);

        GameHost.Tap("editCardback");
        GameHost.Wait(1f);
        // The counter ends with the current index and the total. Two cardbacks are owned, the
        // default and Cardback_Red, so it reads 1/2 and then 2/2 after stepping right.
        Assert.EndsWith("1/2", Shown("editCardbackObjects/counterText"));
        GameHost.Tap("characterRight1");
        GameHost.Wait(1f);
        Assert.EndsWith("2/2", Shown("editCardbackObjects/counterText"));
        // Tapping the centred cardback chooses it.
        GameHost.Tap("characterMain");
        GameHost.Wait(1f);

        // Choosing the cardback saves all three on the server and goes back to the profile.
        JObject saved = JObject.Parse(me.ReadOnlyData["CosmeticData"]);
        Assert.Equal("Badge_Skull", (string)saved["currentBadge"]);
        Assert.Equal("Warcry_Glory", (string)saved["currentWarcry"]);
        Assert.Equal("Cardback_Red", (string)saved["currentCardback"]);
        // The profile view is back, and the cardback editor can no longer be found.
        Assert.NotNull(GameHost.Find("profilePopup(Clone)/playerProfileObjects"));
        Assert.Null(GameHost.Find("profilePopup(Clone)/editCardbackObjects"));
    }

    // A returning player whose event run (the server's ActiveEvent record) is in the given state.
    static PlayFabAccount StartWithEventRun(string folder, string activeEvent)
    {
        // ActiveEvent is written after the veteran start and picked up by the restart, so the run
        // exists when the events menu first loads. The string is stored as given, so callers pass
        // raw JSON.
        PlayFabAccount me = StartVeteran(folder);
        me.ReadOnlyData["ActiveEvent"] = activeEvent;
        GameHost.Start(folder);
        GameHost.Wait(20f);
        return me;
    }

    static PlayFabAccount Guild(string leader, string id, string statistic, int points)
    {
        // The guild's name is its id plus "s": "Wolf" gives "Wolfs", "Owl" gives "Owls" and "Bear"
        // gives "Bears", which is what the boards print.
        PlayFabAccount account = OtherPlayer(leader, statistic, points);
        account.Tags.Add("GuildId." + id + ".N." + id + "s.B.0.R.0");
        return account;
    }

    [Fact]
    public void EventsMenuShowsTheEventAndTheGuildLeaderboards()
    {
        StartVeteran(NewFolder());
        // Wolf and Owl score under ClanEventRating, while Bear scores only under ClanEventRatingA,
        // which the test expects on the previous event's board.
        Guild("Ada", "Wolf", "ClanEventRating", 300);
        Guild("Bob", "Owl", "ClanEventRating", 500);
        Guild("Cy", "Bear", "ClanEventRatingA", 900);

        GameHost.Tap("eventsButton");
        GameHost.Wait(2f);
        Assert.Equal(I2.Loc.LocalizationManager.GetTranslation("Event_Description/Event/Arena1"), Shown("eventNameLocText"));
        // Time left is shown as whole days and hours, for example "3d 5h"; the pattern rejects
        // minutes or any other form.
        Assert.Matches("^[0-9]+d [0-9]+h$", Shown("eventInfoUI/timeleftText"));

        GameHost.Tap("leaderboardButtonHolder");
        GameHost.Wait(1f);
        string board = GameHost.Screen();
        int owls = board.IndexOf("userLabel: \"Owls\""), wolves = board.IndexOf("userLabel: \"Wolfs\"");
        // Owls with 500 points must rank above Wolfs with 300.
        Assert.True(owls >= 0 && owls < wolves, board);

        GameHost.Tap("prevclanleaderboardButton");
        GameHost.Wait(1f);
        Assert.Contains("userLabel: \"Bears\"", GameHost.Screen());
        Assert.DoesNotContain("userLabel: \"Owls\"", GameHost.Screen());

        // Back on this event's board, the last event's guilds are gone and each guild is listed once.
        GameHost.Tap("clanleaderboardButton");
        GameHost.Wait(1f);
        board = GameHost.Screen();
        Assert.DoesNotContain("userLabel: \"Bears\"", board);
        // Going back to the current board must rebuild its rows: exactly one Owls row, and no rows
        // left over from the previous board.
        Assert.Single(System.Text.RegularExpressions.Regex.Matches(board, "userLabel: \"Owls\""));
    }

    [Fact]
    public void AnEndedEventRefundsTheTicketsOfAnUnplayedRun()
    {
        // The stored Arena0 run paid 2 tickets and still has 3 attempts at stage 0, so nothing was
        // played. The menu then offers Arena1, which shows that Arena0 is the ended event.
        PlayFabAccount me = StartWithEventRun(NewFolder(), "{\"TimedEventID\":\"Arena0\",\"AmountPaid\":2,\"AttemptsLeft\":3,\"CurrentStage\":0}");
        GameHost.Tap("eventsButton");
        GameHost.Wait(2f);
        // The player holds 5 tickets before the refund. Tapping the ticket sprite returns
        // AmountPaid, so 5 + 2 = 7 both on screen and in the C3 currency, and the run is emptied
        // to "{}".
        Assert.Equal("5", Shown("ticketsText"));

        GameHost.Tap("ticketsSprite");
        GameHost.Wait(2f);
        Assert.Equal("7", Shown("ticketsText"));
        Assert.Equal(7, me.Currencies["C3"]);
        Assert.Equal("{}", me.ReadOnlyData["ActiveEvent"]);
        // The next event is shown, ready to enter.
        Assert.Equal(I2.Loc.LocalizationManager.GetTranslation("Event_Description/Event/Arena1"), Shown("eventNameLocText"));
    }

    [Fact]
    public void AnEndedEventGivesTheRunPrizeAndARunWithoutPrizeIsFinished()
    {
        string folder = NewFolder();
        // A finished run: no attempts left, four victories at stage 4, and one basic crate as its
        // prize.
        PlayFabAccount me = StartWithEventRun(folder, "{\"TimedEventID\":\"Arena0\",\"AmountPaid\":2,\"AttemptsLeft\":0,\"CurrentStage\":4,"
            + "\"PrizeArray\":[{\"CrateId\":\"crate_basic\",\"PrizeQty\":1}]}");
        GameHost.Tap("eventsButton");
        GameHost.Wait(2f);
        // The victories text begins with the stage count, "4 ", followed by its label.
        Assert.StartsWith("4 ", Shown("totalVictoriesText"));

        GameHost.Tap("currentCratePrize");
        GameHost.Wait(2f);
        Assert.Equal("{}", me.ReadOnlyData["ActiveEvent"]);
        // Claiming empties the run and opens the crate into the inventory; SOH_Legionary is the
        // card the test expects from this crate on the fake server.
        Assert.Contains(me.Inventory, i => i.ItemId == "SOH_Legionary");
        Assert.NotNull(GameHost.Find("rewardsPopup(Clone)"));

        // A run entered but never paid for in an event that has ended: OK finishes it.
        me.ReadOnlyData["ActiveEvent"] = "{\"TimedEventID\":\"Arena0\",\"AmountPaid\":0}";
        // The restart is needed so the game loads the rewritten ActiveEvent.
        GameHost.Start(folder);
        GameHost.Wait(20f);
        GameHost.Tap("eventsButton");
        GameHost.Wait(2f);
        GameHost.Tap("okButton");
        GameHost.Wait(2f);
        Assert.Equal("{}", me.ReadOnlyData["ActiveEvent"]);
        Assert.Equal(I2.Loc.LocalizationManager.GetTranslation("Event_Description/Event/Arena1"), Shown("eventNameLocText"));
    }

    [Fact]
    public void AnEndedEventGivesTheGuildPrize()
    {
        string folder = NewFolder();
        PlayFabAccount me = StartVeteran(folder);
        // eventRewards is keyed by event id, and Arena0's entry holds one premium crate and a
        // final rating.
        JoinGuild(me, "\"eventRewards\":{\"Arena0\":{\"RewardArray\":[{\"CrateId\":\"crate_premium\",\"PrizeQty\":1}],\"FinalRating\":40}}");
        me.ReadOnlyData["ActiveEvent"] = "{\"TimedEventID\":\"Arena0\",\"AmountPaid\":0}";
        GameHost.Start(folder);
        GameHost.Wait(20f);
        GameHost.Tap("eventsButton");
        GameHost.Wait(2f);
        // Counts Ogryn cards, reading RemainingUses as a stack size and counting an item without
        // it as 1. For example, one item with 3 uses plus one without gives 4.
        Func<int> ogryns = () => me.Inventory.Where(i => i.ItemId == "IA_Ogryn").Sum(i => i.RemainingUses ?? 1);
        // The count is taken before claiming, so cards already owned do not matter; the claim must
        // add exactly two.
        int before = ogryns();

        GameHost.Tap("currentCratePrize");
        GameHost.Wait(2f);
        // The event id is recorded in ClaimedGuildPrizes on the server.
        Assert.Contains("Arena0", me.ReadOnlyData["ClaimedGuildPrizes"]);
        Assert.Equal(before + 2, ogryns());
        Assert.NotNull(GameHost.Find("rewardsPopup(Clone)"));
    }

    [Fact]
    public void EnteringAnEventPaysTicketsThenTheWarlordAndDeckArePickedAndTooFewTicketsAreRefused()
    {
        PlayFabAccount me = StartVeteran(NewFolder());
        GameHost.Tap("eventsButton");
        GameHost.Wait(2f);
        // The price shown is the 2 tickets that enterButton then takes, leaving 5 - 2 = 3 both on
        // screen and in C3.
        Assert.Equal("Enter for 2 tickets", Shown("enterText"));

        GameHost.Tap("enterButton");
        GameHost.Wait(2f);
        Assert.Equal("3", Shown("ticketsText"));
        Assert.Equal(3, me.Currencies["C3"]);
        // The new run records what was paid and starts with 3 attempts.
        JObject run = JObject.Parse(me.ReadOnlyData["ActiveEvent"]);
        Assert.Equal(2, (int)run["AmountPaid"]);
        Assert.Equal(3, (int)run["AttemptsLeft"]);

        // Pick the second warlord, then the second of its decks.
        Func<string, string, JObject> pick = (option, popup) =>
        {
            GameHost.Tap(option);
            GameHost.Wait(1f);
            GameHost.Tap(popup + "/selectButton");
            GameHost.Wait(3f);
            return JObject.Parse(me.ReadOnlyData["ActiveEvent"]);
        };
        // The warlord2 label shows the translated card name of SelectableHeroes[1], and the pick
        // must store that same id as PlayerHeroId.
        Assert.Equal(I2.Loc.LocalizationManager.GetTranslation("Card_Name/" + run["SelectableHeroes"][1]), Shown("warlord2"));
        run = pick("warlord2Button", "selectWarlordPopupPrefab(Clone)");
        Assert.Equal((string)run["SelectableHeroes"][1], (string)run["PlayerHeroId"]);
        // The deck labels are checked against the run saved after the warlord pick, using the
        // MenuDeck/ClosedDeck translation keys.
        Assert.Equal(I2.Loc.LocalizationManager.GetTranslation("MenuDeck/ClosedDeck/" + run["SelectableDecks"][1]), Shown("deck2"));
        run = pick("deck2Button", "selectDeckPopupPrefab(Clone)");
        Assert.Equal((string)run["SelectableDecks"][1], (string)run["PlayerDeckId"]);
        // Once both the warlord and the deck are chosen, the play button is found.
        Assert.NotNull(GameHost.Find("playEventUI/playButton"));

        // Another player with one ticket can't enter.
        string folder = NewFolder();
        // StartVeteran resets the fake server, so me's account is dropped and poor is the only
        // account.
        PlayFabAccount poor = StartVeteran(folder);
        // The balance is set before the restart, so the game loads 1 ticket, which is below the
        // 2-ticket price.
        poor.Currencies["C3"] = 1;
        GameHost.Start(folder);
        GameHost.Wait(20f);
        GameHost.Tap("eventsButton");
        GameHost.Wait(2f);
        GameHost.Tap("enterButton");
        GameHost.Wait(2f);
        // A refused entry leaves the balance unchanged and writes no ActiveEvent key at all.
        Assert.Equal(1, poor.Currencies["C3"]);
        Assert.False(poor.ReadOnlyData.ContainsKey("ActiveEvent"));
        Assert.Equal("1", Shown("ticketsText"));
    }

    [Fact]
    public void AnEventMatchIsAClosedDeckMatchAgainstTheBotAWinMovesTheRunOnAndALossEndsTheLastChance()
    {
        // The run already has its warlord and deck and only one attempt left, so the play button
        // is available at once and one loss ends the run.
        PlayFabAccount me = StartWithEventRun(NewFolder(), "{\"TimedEventID\":\"Arena1\",\"AmountPaid\":2,\"AttemptsLeft\":1,\"CurrentStage\":0,"
            + "\"PlayerHeroId\":\"WE_Angron\",\"PlayerDeckId\":\"Event_Angron2\"}");
        GameHost.Tap("eventsButton");
        GameHost.Wait(2f);
        // Seeds Unity's random generator before the match, so its draws repeat from run to run.
        UnityEngine.Random.InitState(1);   // the draws seeded
        GameHost.Tap("playEventUI/playButton");
        Players.WaitForBattleScene();
        Assert.Equal(MatchType.ClosedDeckBot, GameMenuManager.matchData.matchType);
        // The player's warlord is the run's; the bot's is one of the event decks' warlords.
        string battle = GameHost.Screen();
        // Starting at the playerManager line, (.*\n)*? lazily skips whole lines up to an indented
        // fullNameText line, so the name must appear somewhere below that manager in the printed
        // tree.
        Assert.Matches("playerManager\\n(.*\\n)*? +fullNameText: \"Angron\"", battle);
        Assert.Matches("enemyManager\\n(.*\\n)*? +fullNameText: \"(Horus Aximand|Ezekyle Abaddon|Khârn|Angron)\"", battle);

        // The first match is won: each turn the units in hand are played, then the units and the warlord attack the enemy
        // warlord (or a unit, when it may not be attacked), and the turn ends.
        GameHost.Wait(10f);
        GameHost.Tap("mulliganButton");
        BattleManager bm = GameObject.Find("BattleManager").GetComponent<BattleManager>();
        // at converts a card's world position into a screen pixel string "x,y" for Drag. dy is
        // subtracted from the world y, so -2 aims two units above the card, and targetYOffset
        // comes from the device settings.
        Func<CardScript, float, string> at = (card, dy) =>
        {
            Vector3 p = Camera.main.WorldToScreenPoint(card.transform.position - new Vector3(0f, dy, 0f));
            return (int)p.x + "," + (int)p.y;
        };
        // The battle counts as ongoing until BattleManager reaches PostBattle, and every action
        // below checks this so nothing is done after the match ends.
        Func<bool> playing = () => bm.battleStage != BattleStage.PostBattle;
        // At most 30 turns are played. The inner loop polls every half second, up to 60 times or
        // 30 seconds, until it is the player's turn, actions are allowed and the UI is in its
        // normal battle state.
        for (int turn = 0; turn < 30 && playing(); turn++)
        {
            for (int i = 0; i < 60 && playing() && !(bm.IsPlayerTurn() && bm.allowPlayerActionsFlag && bm.GetUIState() == UIstateOptions.normalBattle); i++)
                GameHost.Wait(0.5f);
            // Cards marked targeted stay in hand, and every other playable card is dragged onto
            // the player's own warlord. ToList fixes the set of cards before any of them is
            // played.
            foreach (CardScript card in bm.GetCardsInHandList(true, false, false, true, false).Where(c => !c.targeted).ToList())
                if (playing() && bm.CanPlayCard(card))
                {
                    GameHost.Drag(at(card, 0f), at(bm.GetHero(true), -2f));
                    GameHost.Wait(4f);
                }
            foreach (CardScript unit in bm.GetUnitsInPlayList(true, true, true, false).ToList())
            {
                // The enemy warlord is the preferred target. When it cannot be attacked, the first
                // enemy unit that is a valid target is used, and a unit with no target or unable
                // to attack is skipped.
                CardScript enemy = bm.GetHero(false), target = bm.IsValidAttackTarget(unit, enemy, false) ? enemy
                    : bm.GetUnitsInPlayList(false, true, false, true).Find(u => bm.IsValidAttackTarget(unit, u, false));
                if (!playing() || !bm.CanAttackCard(unit) || target == null) continue;
                GameHost.Drag(at(unit, 0f), at(target, bm.DeviceVariables().targetYOffset));
                GameHost.Wait(4f);
            }
            // The clock button ends the turn.
            GameHost.Tap("clockButton");
            GameHost.Wait(2f);
        }
        GameHost.Wait(5f);
        Assert.Contains("mainText: \"Victory\"", GameHost.Screen());
        // Taps the screen point 10,10 to leave the result screen.
        GameHost.Tap("10,10");
        GameHost.Wait(10f);
        // The win moves the run from stage 0 to stage 1.
        Assert.Equal(1, (int)JObject.Parse(me.ReadOnlyData["ActiveEvent"])["CurrentStage"]);
        // The events menu, opened again, shows the faction bars with the point won, and the run.
        GameHost.Tap("MainMenuButtons/battleButton");
        GameHost.Wait(2f);
        GameHost.Tap("eventsButton");
        GameHost.Wait(2f);
        Assert.Equal("Victories: 1", Shown("victoriesText"));

        // The second match is conceded: the run's last chance is gone.
        GameHost.Tap("playEventUI/playButton");
        Players.WaitForBattleScene();
        GameHost.Wait(10f);
        GameHost.Tap("mulliganButton");
        GameHost.Wait(5f);
        // Players.Concede gives up the match. With one attempt left, the loss takes AttemptsLeft
        // to 0, marks the run completed and stores a basic crate as its prize.
        Players.Concede();
        GameHost.Tap("10,10");
        GameHost.Wait(10f);
        JObject run = JObject.Parse(me.ReadOnlyData["ActiveEvent"]);
        Assert.Equal(0, (int)run["AttemptsLeft"]);
        Assert.True((bool)run["EventCompletedFlag"]);
        Assert.Equal("crate_basic", (string)run["PrizeArray"][0]["CrateId"]);
        // The victories text starts with the single win.
        Assert.StartsWith("1 ", Shown("totalVictoriesText"));
        Assert.NotNull(GameHost.Find("currentCratePrize"));
    }

    [Fact]
    public void TheEndOfTheSeasonShowsThePlayersResult()
    {
        PlayFabAccount me = StartVeteran(NewFolder());
        // The server starts season 2 and keeps the player's season-1 rating under the previous season's statistic.
        PlayFabServer.TitleData["CurrentSeason"] = "{\"SeasonNumber\":2,\"StatisticName\":\"Rating\",\"PreviousStatisticName\":\"RatingB\",\"PreviousSeasonMonth\":2,\"PreviousSeasonYear\":2020}";
        me.Statistics["RatingB"] = 1200;
        GameHost.Wait(16f);

        Assert.Equal("Tester", Shown("seasonEndPopupPrefab(Clone)/nameText"));
        Assert.Equal("1200", Shown("seasonEndPopupPrefab(Clone)/ratingText"));
        // Showing the popup records season 2 as the player's last season login in PlayerSeason.
        Assert.Equal(2, (int)JObject.Parse(me.ReadOnlyData["PlayerSeason"])["LastSeasonLogin"]);
    }

    [Fact]
    public void DownloadingNewContentFailsWithoutAServerAndSaysSo()
    {
        string folder = NewFolder();
        StartVeteran(folder);
        // The server lists a new optional content bundle, which its content files don't hold.
        PlayFabServer.TitleData["AssetBundlesData"] = "{\"AndroidBundles\":{\"bundlesList\":[{\"bundleVersion\":1,\"bundleId\":\"cards2\",\"bundleSize\":5242880,"
            + "\"mandatoryBundle\":false}],\"Version\":2},\"IOSBundles\":{\"bundlesList\":[],\"Version\":0}}";
        GameHost.Start(folder);
        GameHost.Wait(20f);
        Assert.Equal("New content is available (5 MB). Download it now?", Shown("assetDownloadPopupPrefab(Clone)/messageText"));

        // Accepting starts the download, which fails with no content server; the download popup
        // closes and a tip reports the failure.
        GameHost.Tap("buttonOk");
        GameHost.Wait(2f);
        Assert.Equal("The download failed. Please try again later.", Shown("menuTipPopupPrefab(Clone)/tipText"));
        Assert.Null(GameHost.Find("assetDownloadPopupPrefab(Clone)"));
    }

    [Fact]
    public void DevToolsShowOnlyWhenTheServerAllowsThem()
    {
        string folder = NewFolder();
        PlayFabAccount me = StartVeteran(folder);
        GameHost.Tap("settingsButton");
        GameHost.Wait(1f);
        // Without the server flag, the group of test buttons is not found at all.
        Assert.Null(GameHost.Find("settingsPopup(Clone)/testButtonsGroup"));

        // The flag is the string "true" in read-only data, and it takes effect on the restart.
        me.ReadOnlyData["ActivateDevTools"] = "true";
        GameHost.Start(folder);
        GameHost.Wait(20f);
        GameHost.Tap("settingsButton");
        GameHost.Wait(1f);
        Assert.NotNull(GameHost.Find("settingsPopup(Clone)/testButtonsGroup"));

        // Unlock cards: the server grants every card of the catalog.
        GameHost.Tap("unlockCardsButton");
        GameHost.Wait(1f);
        // Every catalog item of class Card must now be in the inventory.
        foreach (var card in PlayFabServer.Catalog.Where(i => i.ItemClass == "Card"))
            Assert.Contains(me.Inventory, i => i.ItemId == card.ItemId);
        // The debug console opens.
        GameHost.Tap("debugConsoleButton");
        GameHost.Wait(1f);
        // The tap sets openedExternally on the Reporter component.
        Assert.True(GameHost.Find("Reporter").GetComponent<Reporter>().openedExternally);
        // The asset-bundle test popup opens (no bundle downloaded here) and closes.
        GameHost.Tap("assetBundlesButton");
        GameHost.Wait(1f);
        Assert.NotNull(GameHost.Find("testAssetBundlesPrefab(Clone)"));
        GameHost.Tap("testAssetBundlesPrefab(Clone)/closeButton");
        GameHost.Wait(1f);
        Assert.Null(GameHost.Find("testAssetBundlesPrefab(Clone)"));
    }

    [Fact]
    public void AfterTheCampaignAchievementTheGameAsksForARating()
    {
        string folder = NewFolder();
        PlayFabAccount me = StartVeteran(folder);
        // The Campaign achievement at rank 3 is what leads to the rating request after the login
        // crate is opened.
        me.ReadOnlyData["AchievementsData"] = "[{\"id\":\"Campaign\",\"rank\":3}]";
        GameHost.Start(folder);
        GameHost.Wait(20f);
        GameHost.Tap("loginCrate");
        GameHost.Wait(2f);
        // Taps the crate display while a rewards popup is still found, so the loop ends when the
        // popup is gone or after six tries.
        for (int i = 0; i < 6 && GameHost.Find("rewardsPopup(Clone)") != null; i++)
        {
            GameHost.Tap("crateSpritesHolder");
            GameHost.Wait(2f);
        }
        Assert.NotNull(GameHost.Find("ratePopup(Clone)"));

        // Cleared so the assertion sees only the URL opened by this tap.
        Application.LastOpenedURL = null;
        GameHost.Tap("rateButton");
        GameHost.Wait(1f);
        // Rating the game sets ratedGameFlag in TipsData on the server; the store page opened is
        // checked by its prefix, and the popup closes.
        Assert.Contains("\"ratedGameFlag\":true", me.UserData["TipsData"]);
        Assert.StartsWith("https://play.google.com/store/apps/details", Application.LastOpenedURL);
        Assert.Null(GameHost.Find("ratePopup(Clone)"));
    }
}
