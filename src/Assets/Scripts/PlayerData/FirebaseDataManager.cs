/*
 * Reads the Firebase Realtime Database under "chat/<channel>", "guilds" and "factions/<eventId>".
 * Each read resumes on the Unity main thread through ContinueWithOnMainThread and stores its
 * result: chat lines go to a per-channel cache, guilds to allGuildData, and faction points to
 * PlayerDataManager's singleton. Awake starts the dependency check that sets isFirebaseAvailable
 * and subscribes to dynamic links, and the last path segment of a received link becomes
 * deeplinkCode. Callers learn of completion only through the callbacks. A faulted read leaves the
 * earlier data in place.
 */
using System;
using System.Collections.Generic;
using Firebase;
using Firebase.Database;
using Firebase.DynamicLinks;
using Firebase.Extensions;
using UnityEngine;

// The game's reads from its Firebase database (filled by the game's server): chat history, the guild list for searches,
// faction values and the deep-link code.
public class FirebaseDataManager : MonoBehaviour
{
    /// <summary>
    /// Stays false until the asynchronous dependency check reports Available; the read methods here
    /// don't consult it.
    /// </summary>
    public static bool isFirebaseAvailable;

    public string deeplinkCode = string.Empty;

    public List<GuildDataFirebase> allGuildData = new List<GuildDataFirebase>();

    /// <summary>
    /// Filled by GetChatHistory; each successful fetch replaces that channel's list whole.
    /// </summary>
    private Dictionary<string, List<ChatMessageData>> chatLines = new Dictionary<string, List<ChatMessageData>>();

    void Awake()
    {
        FirebaseApp.CheckAndFixDependenciesAsync().ContinueWithOnMainThread(task => isFirebaseAvailable = task.Result == DependencyStatus.Available);
        DynamicLinks.DynamicLinkReceived += OnDynamicLink;
    }

    // The link that opened the game names a promotion in its last path segment.
    void OnDynamicLink(object sender, ReceivedDynamicLinkEventArgs args)
    {
        // For a link whose path is "/promo/ABC", Segments is "/", "promo/", "ABC", so deeplinkCode
        // becomes "ABC"; a trailing slash would leave it "ABC/".
        deeplinkCode = args.ReceivedDynamicLink.Url.Segments[args.ReceivedDynamicLink.Url.Segments.Length - 1];
    }

    public void GetChatHistory(string channel, Action<bool> callback)
    {
        FirebaseDatabase.DefaultInstance.GetReference("chat").Child(channel).GetValueAsync().ContinueWithOnMainThread(task =>
        {
            if (task.IsFaulted)
            {
                callback(false);
                return;
            }
            List<ChatMessageData> lines = new List<ChatMessageData>();
            foreach (DataSnapshot line in task.Result.Children)
            {
                ChatMessageData data = JsonUtility.FromJson<ChatMessageData>(line.GetRawJsonValue());
                // A child's key isn't part of its JSON value, so it is copied onto the message
                // separately.
                data.dbKey = line.Key;
                lines.Add(data);
            }
            chatLines[channel] = lines;
            callback(true);
        });
    }

    public List<ChatMessageData> GetChatLines(string channel)
    {
        List<ChatMessageData> lines;
        // An unknown channel yields a new empty list, not null, and nothing is added to the cache.
        return chatLines.TryGetValue(channel, out lines) ? lines : new List<ChatMessageData>();
    }

    public void GetGuildsData(Action<bool> callback)
    {
        FirebaseDatabase.DefaultInstance.GetReference("guilds").GetValueAsync().ContinueWithOnMainThread(task =>
        {
            if (task.IsFaulted)
            {
                callback(false);
                return;
            }
            // Cleared only after a successful read, so a failed fetch keeps the previous list.
            allGuildData.Clear();
            foreach (DataSnapshot guild in task.Result.Children)
            {
                allGuildData.Add(JsonUtility.FromJson<GuildDataFirebase>(guild.GetRawJsonValue()));
            }
            callback(true);
        });
    }

    public void GetFactionValues(string eventId, Action callback)
    {
        FirebaseDatabase.DefaultInstance.GetReference("factions").Child(eventId).GetValueAsync().ContinueWithOnMainThread(task =>
        {
            if (!task.IsFaulted)
            {
                // Each faction's points sit under child "0" or "1"; a missing child has a null
                // Value, which Convert.ToInt32 turns into zero.
                PlayerDataManager.singletonManager.faction0Points = Convert.ToInt32(task.Result.Child("0").Value);
                PlayerDataManager.singletonManager.faction1Points = Convert.ToInt32(task.Result.Child("1").Value);
            }
            // Unlike the other reads, this callback runs on failure as well and carries no success
            // flag.
            if (callback != null)
            {
                callback();
            }
        });
    }
}
