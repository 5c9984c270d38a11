// Stand-in for Unity's UnityEngine.Social and UnityEngine.SocialPlatforms (no Google Play Games on this device: the local user is not signed in; not the real Unity code).
using System;
using UnityEngine.SocialPlatforms;

namespace UnityEngine.SocialPlatforms
{
    public interface IUserProfile
    {
        string userName { get; }
        string id { get; }
    }

    public interface ILocalUser : IUserProfile
    {
        bool authenticated { get; }

        void Authenticate(Action<bool, string> callback);
    }
}

namespace UnityEngine.SocialPlatforms.GameCenter
{
}

namespace UnityEngine
{
    public static class Social
    {
        private const string notSignedIn = "Google Play Games is not available";

        private class LocalUser : ILocalUser
        {
            public string userName { get { return string.Empty; } }
            public string id { get { return string.Empty; } }
            public bool authenticated { get { return false; } }

            // The sign-in answers on a later frame, refused.
            public void Authenticate(Action<bool, string> callback)
            {
                EngineLoop.NextFrame(() => callback(false, notSignedIn));
            }
        }

        private static readonly ILocalUser user = new LocalUser();

        public static ILocalUser localUser { get { return user; } }

        // Nobody is signed in, so no progress is kept.
        public static void ReportProgress(string achievementID, double progress, Action<bool> callback)
        {
            EngineLoop.NextFrame(() => callback(false));
        }

        public static void ShowAchievementsUI()
        {
        }
    }
}
