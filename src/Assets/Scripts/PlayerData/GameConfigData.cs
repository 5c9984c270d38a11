using System;

// Build settings: which PlayFab title the game talks to, and whether this is a beta build.
// Read from the environment (PLAYFAB_TITLE_ID, GAME_BETA=1), as a build would have them baked in.
public static class GameConfigData
{
    public static string PlayfabTitleId
    {
        get
        {
            string titleId = Environment.GetEnvironmentVariable("PLAYFAB_TITLE_ID");
            return string.IsNullOrEmpty(titleId) ? "LOCAL" : titleId;
        }
    }

    public static bool IsBetaVersion()
    {
        return Environment.GetEnvironmentVariable("GAME_BETA") == "1";
    }
}
