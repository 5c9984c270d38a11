using System;
using System.IO;
using PlayFab.Internal;
using UnityEngine;
using Xunit;

public class CampaignTests
{
    static string NewFolder() => Path.Combine(Path.GetTempPath(), "campaign-test-" + Guid.NewGuid().ToString("N"));

    static BattleManager Battle => GameObject.Find("BattleManager").GetComponent<BattleManager>();

    // Where the card is on the screen; dy world units lower (where the game aims above a target).
    static string At(CardScript card, float dy = 0f)
    {
        Vector3 p = Camera.main.WorldToScreenPoint(card.transform.position - new Vector3(0f, dy, 0f));
        return (int)p.x + "," + (int)p.y;
    }

    // A player who won the tutorial: a guest logs in once, the server then holds the rating and experience that the
    // tutorial's win stores, and the game starts again on the same device.
    static PlayFabAccount StartAfterTutorial()
    {
        string folder = NewFolder();
        PlayFabServer.Reset();
        GameHost.Start(folder);
        GameHost.Wait(20f);
        PlayFabAccount account = Assert.Single(PlayFabServer.Accounts);
        account.Statistics["Rating"] = 30;
        account.Statistics["Xp"] = 90;
        GameHost.Start(folder);
        GameHost.Wait(20f);
        return account;
    }

    // The battle button plays the stage; the mulligan kept; until the player's first turn.
    static void PlayStage()
    {
        GameHost.Tap("battleMenuPrefab(Clone)/battleButton");
        GameHost.Wait(20f);
        Assert.Equal(MatchType.Campaign, GameMenuManager.matchData.matchType);
        GameHost.Tap("mulliganButton");
        for (int i = 0; i < 60 && !(Battle.IsPlayerTurn() && Battle.allowPlayerActionsFlag && Battle.GetUIState() == UIstateOptions.normalBattle); i++)
            GameHost.Wait(0.5f);
        GameHost.Wait(2f);
    }

    [Fact]
    public void AfterTheTutorialTheBattleButtonPlaysTheCampaignStagesAndTheWinIsStored()
    {
        PlayFabAccount account = StartAfterTutorial();

        // First the starter deck is handed over: a tap on it deals its cards, and the campaign's first stage is offered.
        GameHost.Tap("initialDeck");
        GameHost.Wait(10f);
        Assert.Contains("\"firstDeckObtained\":true", account.UserData["TipsData"]);
        Assert.Contains("stageTitleText: \"The renegade outpost\"", GameHost.Screen());

        // Stage 1: the enemy warlord has 2 health; the player's warlord attacks it and wins.
        PlayStage();
        Assert.Contains("nameInBattle: \"Renegade Sergeant\"", GameHost.Screen());
        GameHost.Drag(At(Battle.GetHero(true)), At(Battle.GetHero(false), Battle.DeviceVariables().targetYOffset));
        GameHost.Wait(15f);
        Assert.Contains("mainText: \"Victory\"", GameHost.Screen());
        GameHost.Tap("10,10");
        GameHost.Wait(10f);

        // Back at the menu the game asks for a name, then the server holds the next stage and the battle menu offers it.
        GameHost.Type("nameInput", "Alice");
        GameHost.Tap("chooseNamePopupPrefab(Clone)");
        GameHost.Wait(2f);
        Assert.Equal("Alice", account.DisplayName);
        Assert.Contains("\"campaignStageIndex\":1", account.UserData["TipsData"]);
        Assert.Contains("stageTitleText: \"The renegade warband\"", GameHost.Screen());

        // Stage 2: conceded; the stage stays to be won.
        PlayStage();
        Assert.Contains("nameInBattle: \"Renegade Champion\"", GameHost.Screen());
        Players.Concede();
        Assert.Contains("mainText: \"Defeat\"", GameHost.Screen());
        GameHost.Tap("10,10");
        GameHost.Wait(10f);
        Assert.Null(GameObject.Find("BattleManager"));
        Assert.Contains("\"campaignStageIndex\":1,\"campaignCompleted\":false", account.UserData["TipsData"]);
        Assert.Contains("stageTitleText: \"The renegade warband\"", GameHost.Screen());
    }
}
