using System;
using System.IO;
using System.Linq;
using PlayFab.Internal;
using UnityEngine;
using Xunit;

public class BattleTests
{
    static string NewFolder() => Path.Combine(Path.GetTempPath(), "battle-test-" + Guid.NewGuid().ToString("N"));

    static void StartAsVeteran(Action<PlayFabAccount> edit = null) => Players.Returning(NewFolder(), edit);

    // From the battle menu: the practice popup, the hard difficulty, play; up to the mulligan (the draws seeded).
    static void StartPracticeMatch(Action<PlayFabAccount> edit = null)
    {
        StartAsVeteran(edit);
        UnityEngine.Random.InitState(4);
        GameHost.Tap("practiceButton");
        GameHost.Wait(2f);
        GameHost.Tap("practiceButtons2");
        GameHost.Tap("playBotPracticeButton");
        GameHost.Wait(12f);
    }

    static BattleManager Battle => GameObject.Find("BattleManager").GetComponent<BattleManager>();

    // Where the card is on the screen; dy world units lower (a finger dropped below a unit, where the game aims above it).
    static string At(CardScript card, float dy = 0f)
    {
        Vector3 p = Camera.main.WorldToScreenPoint(card.transform.position - new Vector3(0f, dy, 0f));
        return (int)p.x + "," + (int)p.y;
    }

    static void WaitForPlayerTurn()
    {
        for (int i = 0; i < 120 && !(Battle.IsPlayerTurn() && Battle.allowPlayerActionsFlag && Battle.GetUIState() == UIstateOptions.normalBattle); i++)
            GameHost.Wait(0.5f);
        GameHost.Wait(2f);
    }

    [Fact]
    public void APracticeMatchAgainstTheAiEndsAtTheResultDoorAndReturnsToTheMenu()
    {
        StartPracticeMatch();
        GameHost.Tap("mulliganButton");
        GameHost.Wait(10f);
        Assert.Equal(MatchType.PracticeOffline, GameMenuManager.matchData.matchType);
        Assert.Equal(2, GameMenuManager.matchData.botDifficulty);
        Assert.Contains("nameInBattle: \"Veteran\"", GameHost.Screen());

        // Concede from the battle settings; the door shows the defeat, a tap goes back to the menu.
        Players.Concede();
        Assert.Contains("mainText: \"Defeat\"", GameHost.Screen());
        GameHost.Tap("10,10");
        GameHost.Wait(10f);

        Assert.Null(GameObject.Find("BattleManager"));
        Assert.Contains("battleMenuPrefab(Clone)", GameHost.Screen());
    }

    [Fact]
    public void InABattleThePlayerMulligansPlaysAUnitAndATacticAttacksEndsTurnsAndConcedes()
    {
        StartPracticeMatch();

        // Mulligan: the first card is tapped to be replaced, then done; it goes back into the deck.
        GameHost.Tap(At(Battle.playerHand.currentMulligan[0]));
        CardScript replaced = Battle.playerHand.currentMulligan.Find(c => c.cardState == CardStateOptions.inMulliganDiscarded);
        Assert.NotNull(replaced);
        GameHost.Tap("mulliganButton");
        WaitForPlayerTurn();
        Assert.Equal(CardStateOptions.inDeck, replaced.cardState);

        CardScript tactic = null, unit = null;
        bool attacked = false, refused = false;
        CardScript hero = Battle.GetHero(true);
        for (int turn = 0; turn < 8 && (tactic == null || unit == null || !attacked || !refused); turn++)
        {
            // A tactic, then a unit, each dragged from the hand onto the board above the warlord.
            foreach (bool tactics in new[] { true, false })
            {
                CardScript card = Battle.GetCardsInHandList(!tactics, tactics, false, true, false).Find(c => Battle.CanPlayCard(c));
                if (card == null) continue;
                GameHost.Drag(At(card), At(hero, -2f));
                GameHost.Wait(4f);
                // A tactic resolves into the cemetery; a unit stands on the board.
                Assert.Equal(tactics ? CardStateOptions.inCemetery : CardStateOptions.inPlay, card.cardState);
                if (tactics) tactic = card; else unit = card;
            }
            // A card that costs more than the mana left is refused: it goes back to the hand.
            CardScript dear = Battle.GetCardsInHandList(true, true, false, true, false).Find(c => c.currentCost > Battle.playerManager.GetUnusedMana());
            if (dear != null && !refused)
            {
                GameHost.Drag(At(dear), At(hero, -2f));
                GameHost.Wait(2f);
                Assert.Equal(CardStateOptions.inHand, dear.cardState);
                refused = true;
            }
            // A unit that may attack is dragged onto the first enemy it may attack.
            CardScript attacker = Battle.GetUnitsInPlayList(false, true, true, false).Find(c => Battle.CanAttackCard(c));
            CardScript target = attacker == null ? null : Battle.GetUnitsInPlayList(true, true, false, true).Find(c => Battle.IsValidAttackTarget(attacker, c, false));
            if (target != null)
            {
                int health = target.currentHealth;
                GameHost.Drag(At(attacker), At(target, Battle.DeviceVariables().targetYOffset));
                GameHost.Wait(4f);
                attacked = target.currentHealth < health || target.cardState != CardStateOptions.inPlay;
                Assert.True(attacked);
            }
            // End the turn: the AI plays, then the turn comes back.
            GameHost.Tap("clockButton");
            GameHost.Wait(1f);
            Assert.False(Battle.IsPlayerTurn());
            WaitForPlayerTurn();
        }
        Assert.NotNull(tactic);
        Assert.NotNull(unit);
        Assert.True(attacked);
        Assert.True(refused);

        Players.Concede();
        Assert.Contains("mainText: \"Defeat\"", GameHost.Screen());
    }

    // Press on a spot and hold it (a long touch), then look at what the screen shows while held; release.
    static string WhileHeld(string at)
    {
        string[] xy = at.Split(',');
        Vector3 p = new Vector3(int.Parse(xy[0]), int.Parse(xy[1]), 0f);
        Input.SetPointer(p, true);
        GameHost.Wait(0.5f);
        string screen = GameHost.Screen();
        Input.SetPointer(p, false);
        GameHost.Wait(0.5f);
        return screen;
    }

    static string At(Component c)
    {
        Vector3 p = Camera.main.WorldToScreenPoint(c.transform.position);
        return (int)p.x + "," + (int)p.y;
    }

    [Fact]
    public void InABattleThePlayerLooksAtCardsReordersTheHandAimsATacticUsesTheWarlordsAbilityAndReadsTheLog()
    {
        // The deck holds six Bolter Volleys (a tactic aimed at an enemy), four in place of units; turns pass until one is drawn.
        StartPracticeMatch(a => a.ReadOnlyData["PlayerDecks"] = a.ReadOnlyData["PlayerDecks"].Replace("\"SOH_Bolter\":2", "\"SOH_Bolter\":6")
            .Replace("\"SOH_Justaerin\":2,", "").Replace("\"SOH_Catulan\":2,", ""));
        GameHost.Tap("mulliganButton");
        WaitForPlayerTurn();
        Predicate<CardScript> isBolter = c => c.rawCardData.uniqueId == "SOH_Bolter";
        for (int turn = 0; turn < 6 && !Battle.playerHand.currentHand.Exists(isBolter); turn++)
        {
            GameHost.Tap("clockButton");
            GameHost.Wait(1f);
            WaitForPlayerTurn();
        }
        CardScript hero = Battle.GetHero(true), enemyHero = Battle.GetHero(false);
        float aim = Battle.DeviceVariables().targetYOffset;

        // Holding the deck shows how many cards are left in it; holding a warlord shows its big card.
        int left = 30 - Battle.playerHand.currentHand.Count;
        Assert.Contains("deckSizeText: \"Cards left: " + left + "\"", WhileHeld(At(Battle.playerDeck)));
        Assert.DoesNotContain("deckSizeText", GameHost.Screen());
        string held = WhileHeld(At(enemyHero, aim / 2));
        string bigCard = string.Join("\n", held.Split('\n').SkipWhile(l => !l.EndsWith("cardToDisplay")).Take(12));
        Assert.Contains("nameText: \"Khârn\"", bigCard);
        Assert.DoesNotContain("cardToDisplay", GameHost.Screen());

        // The first card of the hand is dragged along the hand onto the last slot: it is the last card now.
        var hand = Battle.playerHand.currentHand;
        CardScript first = hand[0];
        GameHost.Drag(At(first), At(hand[hand.Count - 1]));
        GameHost.Wait(1f);
        Assert.Same(first, hand[hand.Count - 1]);

        // The tactic dropped on the player's own warlord is refused (back in the hand); on the enemy warlord it deals 2.
        CardScript bolter = hand.Find(isBolter);
        int health = enemyHero.currentHealth;
        GameHost.Drag(At(bolter), At(hero, aim));
        GameHost.Wait(2f);
        Assert.Equal(CardStateOptions.inHand, bolter.cardState);
        GameHost.Drag(At(bolter), At(enemyHero, aim));
        GameHost.Wait(4f);
        Assert.Equal(CardStateOptions.inCemetery, bolter.cardState);
        Assert.Equal(health - 2, enemyHero.currentHealth);

        // A tap on the warlord shows its active ability; a tap on that pays 1 mana and draws a card.
        int mana = Battle.playerManager.GetUnusedMana(), cards = hand.Count;
        GameHost.Tap(At(hero));
        GameHost.Wait(1f);
        GameHost.Tap("activeSkillDesc");
        GameHost.Wait(4f);
        Assert.Equal(mana - 1, Battle.playerManager.GetUnusedMana());
        Assert.Equal(cards + 1, hand.Count);

        // The cemetery log lists both.
        GameHost.Tap("cemeteryButton");
        GameHost.Wait(1f);
        string log = GameHost.Screen();
        Assert.Contains("Horus Aximand</link></b> uses an ability", log);
        Assert.Contains("Bolter Volley</link></b> on <b><link=\"1,", log);
    }

    [Fact]
    public void InABattleTheTurnTimesOutThePlayerGreetsMutesTheOpponentTogglesMusicConcedesAndSharesTheResult()
    {
        StartPracticeMatch();
        GameHost.Tap("mulliganButton");
        WaitForPlayerTurn();

        // Left idle, the clock counts the last seconds down, then ends the turn by itself.
        GameHost.Wait(52f);
        Assert.True(Battle.IsPlayerTurn());
        Assert.Matches("clockText: \"[0-9]+\"", GameHost.Screen());
        GameHost.Wait(10f);
        Assert.False(Battle.IsPlayerTurn());
        WaitForPlayerTurn();

        // The greeting emote: the player's warlord says it, then the AI's warlord answers.
        GameHost.Tap("chatButton");
        GameHost.Wait(1f);
        GameHost.Tap("chatButtons0");
        GameHost.Wait(1f);
        Assert.Contains("Greetings, brother.", GameHost.Screen());
        GameHost.Wait(2f);
        Assert.Contains("Blood for the Blood God!", GameHost.Screen());
        GameHost.Wait(3f);

        // In the battle settings: mute the opponent, music off and on again (kept in the player's local data).
        string saved = Path.Combine(Application.persistentDataPath, "PlayerData.dat");
        GameHost.Tap("settingsButton");
        GameHost.Wait(1f);
        GameHost.Tap("muteChatButton");
        GameHost.Tap("musicButton");
        Assert.Contains("\"musicOn\":false", File.ReadAllText(saved));
        GameHost.Tap("musicButton");
        Assert.Contains("\"musicOn\":true", File.ReadAllText(saved));
        GameHost.Tap("settingsButton");
        GameHost.Wait(1f);

        // Muted, the opponent's answer no longer shows.
        GameHost.Tap("chatButton");
        GameHost.Wait(1f);
        GameHost.Tap("chatButtons0");
        GameHost.Wait(1f);
        Assert.Contains("Greetings, brother.", GameHost.Screen());
        GameHost.Wait(2f);
        Assert.DoesNotContain("Blood for the Blood God!", GameHost.Screen());

        // Concede; at the result door the share button hands the result's picture and message to the device, and the game stays there.
        Players.Concede();
        string shared = null;
        NativeShare.OpenShareSheet = (text, file) => shared = text;
        GameHost.Tap("shareButton");
        GameHost.Wait(2f);
        Assert.Equal("My battle against " + GameMenuManager.matchData.opponentId, shared);
        Assert.Contains("mainText: \"Defeat\"", GameHost.Screen());
        Assert.NotNull(GameObject.Find("BattleManager"));
        GameHost.Tap("10,10");
        GameHost.Wait(10f);
        Assert.Null(GameObject.Find("BattleManager"));
    }

    [Fact]
    public void ANewPlayersFirstBattleIsTheScriptedTutorial()
    {
        PlayFabServer.Reset();
        GameHost.Start(NewFolder());
        GameHost.Wait(20f);
        GameHost.Tap("battleMenuPrefab(Clone)/battleButton");
        GameHost.Wait(20f);
        Assert.Equal(MatchType.Tutorial, GameMenuManager.matchData.matchType);
        Assert.Contains("nameInBattle: \"Renegade Captain\"", GameHost.Screen());

        // The script waits for a card to be played first: ending the turn now is refused.
        GameHost.Tap("clockButton");
        GameHost.Wait(2f);
        Assert.True(Battle.IsPlayerTurn());

        // Play the card the script asks for, then end the turn; the AI plays its own turn.
        CardScript hero = Battle.GetHero(true);
        CardScript unit = Battle.GetCardsInHandList(true, false, false, true, false)[0];
        GameHost.Drag(At(unit), At(hero, -2f));
        GameHost.Wait(4f);
        Assert.Equal(CardStateOptions.inPlay, unit.cardState);
        GameHost.Tap("clockButton");
        GameHost.Wait(1f);
        Assert.False(Battle.IsPlayerTurn());
        WaitForPlayerTurn();

        // The unit attacks the enemy warlord, as the script asks: the tutorial is won.
        CardScript enemyHero = Battle.GetHero(false);
        GameHost.Drag(At(unit), At(enemyHero, Battle.DeviceVariables().targetYOffset));
        GameHost.Wait(15f);
        Assert.Contains("mainText: \"Victory\"", GameHost.Screen());
        GameHost.Tap("10,10");
        GameHost.Wait(10f);

        Assert.Null(GameObject.Find("BattleManager"));
        Assert.Contains("battleMenuPrefab(Clone)", GameHost.Screen());
        Assert.Equal(30, PlayFabServer.Accounts[0].Statistics["Rating"]);
    }

    [Fact]
    public void AVeteranReplaysTheTutorialFromTheSettingsAndLeavesIt()
    {
        StartAsVeteran();
        GameHost.Tap("MainMenuButtons/settingsButton");
        GameHost.Wait(2f);
        GameHost.Tap("repeatTutorialButton");
        GameHost.Wait(20f);
        Assert.Equal(MatchType.TutorialReplay, GameMenuManager.matchData.matchType);
        Assert.Contains("nameInBattle: \"Renegade Captain\"", GameHost.Screen());

        GameHost.Tap("settingsButton");
        GameHost.Wait(1f);
        GameHost.Tap("settingsNormalButtons");
        GameHost.Wait(10f);
        Assert.Null(GameObject.Find("BattleManager"));
        Assert.Contains("battleMenuPrefab(Clone)", GameHost.Screen());
        Assert.Equal(1000, PlayFabServer.Accounts[0].Statistics["Rating"]);
    }
}
