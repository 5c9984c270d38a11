using System;
using System.Diagnostics;
using System.IO;
using PlayFab.Internal;
using Xunit;

// The set-up that the job tests share: a new device, and a player returning to it.
static class Players
{
    public static string NewDevice() => Path.Combine(Path.GetTempPath(), "game-test-" + Guid.NewGuid().ToString("N"));

    // A player past the tutorial and the campaign: a guest logs in once on the device, the server then holds what
    // finishing them stores (and what edit changes), and the game starts again on the same device.
    public static PlayFabAccount Returning(string device, Action<PlayFabAccount> edit = null)
    {
        PlayFabServer.Reset();
        GameHost.Start(device);
        GameHost.Wait(20f);
        PlayFabAccount account = Assert.Single(PlayFabServer.Accounts);
        account.DisplayName = "Veteran";
        account.Statistics["Rating"] = 1000;
        account.ReadOnlyData["TipsData"] = "{\"campaignCompleted\":true,\"firstDeckObtained\":true}";
        edit?.Invoke(account);
        GameHost.Start(device);
        GameHost.Wait(20f);
        return account;
    }

    // The matchmaking waits real seconds (VarsGlobal.waitForHumanBeforeAI) for a human: run frames until the Battle scene,
    // then let the battle set itself up.
    public static void WaitForBattleScene()
    {
        Stopwatch clock = Stopwatch.StartNew();
        while (UnityEngine.GameObject.Find("BattleManager") == null && clock.Elapsed.TotalSeconds < 30) GameHost.Wait(0.5f);
        GameHost.Wait(2f);
    }

    // Concede from the battle settings, up to the result door.
    public static void Concede()
    {
        GameHost.Tap("settingsButton");
        GameHost.Wait(1f);
        GameHost.Tap("settingsNormalButtons");
        GameHost.Wait(15f);
    }
}
