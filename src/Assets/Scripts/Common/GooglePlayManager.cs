using System;
using UnityEngine;

// The game's Google Play Games Services access: sign-in, server auth token and achievements, through Unity's Social API
// (the platform that Google Play Games makes active on the device).
public class GooglePlayManager
{
    public void InitializeGPGS()
    {
        CustomDebug.Log("InitializeGPGS, authenticated " + Social.localUser.authenticated);
    }

    public void SignInGPGS(Action<bool, string> callback)
    {
        Social.localUser.Authenticate(callback);
    }

    // Unity's Social API has no sign-out: the player signs out of Google Play Games on the device.
    public void SignOutGPGS()
    {
    }

    // Unity's Social API hands out no server auth code.
    public string GetGoogleToken()
    {
        return string.Empty;
    }

    public void ReportGPGSAchievementComplete(string achievementId)
    {
        Social.ReportProgress(achievementId, 100.0, (bool success) =>
        {
            CustomDebug.Log("ReportGPGSAchievementComplete " + achievementId + ", success " + success);
        });
    }

    // Unity's Social API has no increment: the steps go as the progress.
    public void ReportGPGSIncrementAchievement(string achievementId, int steps)
    {
        Social.ReportProgress(achievementId, steps, (bool success) =>
        {
            CustomDebug.Log("ReportGPGSIncrementAchievement " + achievementId + " by " + steps + ", success " + success);
        });
    }
}
