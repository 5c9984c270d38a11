using System;
using System.IO;
using PlayFab.Internal;
using UnityEngine;
using Xunit;

// The engine and the stand-in server are process-wide, so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class GuestLoginTests
{
    [Fact]
    public void GuestLoginReachesTheBattleMenu()
    {
        PlayFabServer.Reset();
        GameHost.Start(Path.Combine(Path.GetTempPath(), "host-test-" + Guid.NewGuid().ToString("N")));
        GameHost.Wait(20f);

        Assert.NotNull(GameObject.Find("GameMenuManager"));
        BattleMenuManager battleMenu = PlayerDataManager.singletonManager.battleMenu;
        Assert.True(battleMenu != null && battleMenu.isActiveAndEnabled);
        Assert.Single(PlayFabServer.Accounts);
        // A new player sees the battle menu in tutorial mode: level and currencies, the name kept hidden.
        string screen = GameHost.Screen();
        Assert.Contains("battleMenuPrefab(Clone)", screen);
        Assert.Contains("menuTitle: \"Tutorial\"", screen);
        Assert.Contains("experienceText: \"1\"", screen);
        Assert.Contains("coinsText: \"500\"", screen);
    }
}
