using System;
using System.IO;
using PlayFab.Internal;
using UnityEngine;
using Xunit;

public class BattleTests
{
    static string NewFolder() => Path.Combine(Path.GetTempPath(), "battle-test-" + Guid.NewGuid().ToString("N"));

    // A player past the tutorial and the campaign: a guest logs in once, the server then holds what finishing them stores,
    // and the game starts again on the same device.
    static void StartAsVeteran()
    {
        string folder = NewFolder();
        PlayFabServer.Reset();
        GameHost.Start(folder);
        GameHost.Wait(20f);
        PlayFabAccount account = Assert.Single(PlayFabServer.Accounts);
        account.DisplayName = "Veteran";
        account.Statistics["Rating"] = 1000;
        account.ReadOnlyData["TipsData"] = "{\"campaignCompleted\":true,\"firstDeckObtained\":true}";
        GameHost.Start(folder);
        GameHost.Wait(20f);
    }

    // From the battle menu: the practice popup, the hard difficulty, play; up to the mulligan (the draws seeded).
    static void StartPracticeMatch()
    {
        StartAsVeteran();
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
        GameHost.Tap("settingsButton");
        GameHost.Wait(1f);
        GameHost.Tap("settingsNormalButtons");
        GameHost.Wait(15f);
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

        GameHost.Tap("settingsButton");
        GameHost.Wait(1f);
        GameHost.Tap("settingsNormalButtons");
        GameHost.Wait(15f);
        Assert.Contains("mainText: \"Defeat\"", GameHost.Screen());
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
