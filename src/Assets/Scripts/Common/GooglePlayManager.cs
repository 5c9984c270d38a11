using System;
using UnityEngine;

// The game's Google Play Games Services access: sign-in, server auth token and achievements.
// Google Play Games is not part of this build: sign-in answers "not signed in", there is no token,
// and achievements are not reported anywhere.
public class GooglePlayManager
{
    private const string notSignedIn = "Google Play Games is not available";

    public void InitializeGPGS()
    {
        CustomDebug.Log("InitializeGPGS: " + notSignedIn);
    }

    public void SignInGPGS(Action<bool, string> callback)
    {
        if (callback != null)
        {
            callback(false, notSignedIn);
        }
    }

    public void SignOutGPGS()
    {
    }

    public string GetGoogleToken()
    {
        return string.Empty;
    }

    public void ReportGPGSAchievementComplete(string achievementId)
    {
        CustomDebug.Log("ReportGPGSAchievementComplete " + achievementId + ": " + notSignedIn);
    }

    public void ReportGPGSIncrementAchievement(string achievementId, int steps)
    {
        CustomDebug.Log("ReportGPGSIncrementAchievement " + achievementId + " by " + steps + ": " + notSignedIn);
    }
}
