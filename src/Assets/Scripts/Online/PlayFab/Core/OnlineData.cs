/*
 * Reads typed values out of a combined PlayFab login payload: title data, player read-only and
 * public data, profile tags, statistics and virtual currency. JSON values go through JsonWrapper,
 * and the private HasKey overloads treat a present key with an empty value as missing. Player data
 * lookups try the read-only store first and fall back to public data only when asked. Most missing
 * values yield a default rather than an error, such as default(T), an empty string, 0, an empty
 * list or version 0.0.
 */
using UnityEngine;
using PlayFab.ClientModels;
using System.Collections.Generic;
using PlayFab.Json;

// Class for reading useful data from from the PlayFab user data (like useful legacy fields and server state such as Daily Rewards, Ads State, etc)
public class OnlineData
{
    /// <summary>
    /// Prefers the JSON ServerVersion title entry, checked with ContainsKey, so any present value
    /// is deserialized. Otherwise the version is assembled from three legacy keys, each defaulting
    /// on its own: AndroidVersion and iOSVersion fall back to "0.0", and LanguageVersion falls back
    /// to 0.
    /// </summary>
    public static ServerVersion GetServerVersion(GetPlayerCombinedInfoResultPayload userInfo)
    {
        CustomDebug.Log("Reading server verion " + TitleDataKey.ServerVersion.ToString());
        if(userInfo.TitleData.ContainsKey(TitleDataKey.ServerVersion.ToString()))
        {
            return JsonWrapper.DeserializeObject<ServerVersion>(userInfo.TitleData[TitleDataKey.ServerVersion.ToString()]);
        }
        else
        {
            CustomDebug.Log("Can't find ServerVersion info. Using legacy data");
            return new ServerVersion()
            {
                androidVersion = userInfo.TitleData.ContainsKey("AndroidVersion") ? userInfo.TitleData["AndroidVersion"] : "0.0",
                iosVersion = userInfo.TitleData.ContainsKey("iOSVersion") ? userInfo.TitleData["iOSVersion"] : "0.0",
                textVersion = userInfo.TitleData.ContainsKey("LanguageVersion") ? int.Parse(userInfo.TitleData["LanguageVersion"]) : 0
            };
        }
    }

    /// <summary>
    /// Reads ProfileVersion from read-only player data only. The stored text must parse as
    /// System.Version, which needs at least major and minor parts such as "1.4".
    /// </summary>
    public static System.Version GetPlayerGameVersion(GetPlayerCombinedInfoResultPayload userInfo)
    {
        // For those data not existing, return lowest possible version in order to always force an update
        string gameProfileRevision = GetPlayerOnlineDataString(userInfo, PlayerDataKey.ProfileVersion);
        if(string.IsNullOrEmpty(gameProfileRevision))
        {
            return new System.Version("0.0");
        }
        else
        {
            return new System.Version(gameProfileRevision);
        }
    }

    /// <summary>
    /// Yields default(T) when the key is absent or its value is empty, which is null for reference
    /// types and zero for value types. Otherwise the whole entry is deserialized as T.
    /// </summary>
    public static T GetTitleData<T>(GetPlayerCombinedInfoResultPayload userInfo, TitleDataKey key)
    {
        if(HasKey(userInfo.TitleData, key))
        {
            return JsonWrapper.DeserializeObject<T>(userInfo.TitleData[key.ToString()]);
        }
        CustomDebug.Log("No title data found for key " + key);
        return default(T);
    }

    /// <summary>
    /// This is the same lookup as GetTitleData but returns the raw text, with string.Empty for a
    /// missing or empty entry.
    /// </summary>
    public static string GetTitleDataString(GetPlayerCombinedInfoResultPayload userInfo, TitleDataKey key)
    {
        if(HasKey(userInfo.TitleData, key))
        {
            return userInfo.TitleData[key.ToString()];
        }
        CustomDebug.Log("No title data found for key " + key);
        return string.Empty;
    }

    /// <summary>
    /// The enum overloads only turn the key into its name and defer to the string overloads.
    /// </summary>
    public static T GetPlayerOnlineData<T>(GetPlayerCombinedInfoResultPayload userInfo, PlayerDataKey key, bool checkPublicData = false)
    {
        return GetPlayerOnlineData<T>(userInfo, key.ToString(), checkPublicData);
    }

    public static T GetPlayerOnlineData<T>(GetPlayerCombinedInfoResultPayload userInfo, string key, bool checkPublicData = false)
    {
        // Read-only data wins. When both stores hold the key, the public value is never read, and
        // with checkPublicData false the public store is skipped.
        if (HasKey(userInfo.UserReadOnlyData, key))
        {
            return JsonWrapper.DeserializeObject<T>(userInfo.UserReadOnlyData[key].Value);
        }
        else if (checkPublicData && HasKey(userInfo.UserData, key))
        {
            return JsonWrapper.DeserializeObject<T>(userInfo.UserData[key].Value);
        }
        CustomDebug.Log("No player data found for key " + key);
        return default(T);
    }

    public static string GetPlayerOnlineDataString(GetPlayerCombinedInfoResultPayload userInfo, PlayerDataKey key, bool checkPublicData = false)
    {
        return GetPlayerOnlineDataString(userInfo, key.ToString(), checkPublicData);
    }

    public static string GetPlayerOnlineDataString(GetPlayerCombinedInfoResultPayload userInfo, string key, bool checkPublicData = false)
    {
        if (HasKey(userInfo.UserReadOnlyData, key))
        {
            return userInfo.UserReadOnlyData[key].Value;
        }
        else if (checkPublicData && HasKey(userInfo.UserData, key))
        {
            return userInfo.UserData[key].Value;
        }
        CustomDebug.Log("No player data found for key " + key);
        return string.Empty;
    }

    // Private methods

    // Checks that both key is included and value is not empty
    private static bool HasKey(Dictionary<string, UserDataRecord> userData, PlayerDataKey key)
    {
        return HasKey(userData, key.ToString());
    }

    // Checks that both key is included and value is not empty
    private static bool HasKey(Dictionary<string, UserDataRecord> userData, string key)
    {
        return userData.ContainsKey(key) && !string.IsNullOrEmpty(userData[key].Value);
    }

    // Checks that both key is included and value is not empty
    private static bool HasKey(Dictionary<string, string> userData, TitleDataKey key)
    {
        return userData.ContainsKey(key.ToString()) && !string.IsNullOrEmpty(userData[key.ToString()]);
    }

    /// <summary>
    /// Invites are accepted unless some profile tag, split on dots, has a segment exactly equal to
    /// NotInv. A null payload, profile or tag list also counts as accepting. For example,
    /// A.NotInv.B gives false, while NotInvited does not.
    /// </summary>
    public static bool DoesPlayerDataAcceptInvites(GetPlayerCombinedInfoResultPayload userInfo)
    {
        bool doesPlayerAcceptInvites = true;

        if (userInfo != null && userInfo.PlayerProfile != null && userInfo.PlayerProfile.Tags != null)
        {
            for (int i = 0; i < userInfo.PlayerProfile.Tags.Count; i++)
            {
                string[] tags = userInfo.PlayerProfile.Tags[i].TagValue.Split('.');
                for (int j = 0; j < tags.Length; j++)
                {
                    if (tags[j] == "NotInv")
                    {
                        doesPlayerAcceptInvites = false;
                    }
                }
            }
        }

        return doesPlayerAcceptInvites;
    }

    public static int GetGuildBadge(GetPlayerCombinedInfoResultPayload userInfo)
    {
        //Navigates through the player's tag string to find if they have the proper badge tag
        int guildBadge = 0;

        if (userInfo != null && userInfo.PlayerProfile != null && userInfo.PlayerProfile.Tags != null)
        {
            for (int i = 0; i < userInfo.PlayerProfile.Tags.Count; i++)
            {
                string[] tags = userInfo.PlayerProfile.Tags[i].TagValue.Split('.');
                // Only tags with more than three dot-separated segments whose third segment is
                // GuildId are searched.
                if (tags.Length > 3 && tags[2] == "GuildId")
                {
                    for (int j = 0; j < tags.Length; j++)
                    {
                        // The badge is the segment after a B marker, so X.Y.GuildId.Z.B.12 yields
                        // 12. A later match overwrites an earlier one. A segment that does not
                        // parse resets the result to 0, since TryParse writes 0 on failure.
                        if (tags[j] == "B" && j + 1 < tags.Length)
                        {
                            int.TryParse(tags[j + 1], out guildBadge);
                        }
                    }
                }
            }
        }

        return guildBadge;
    }

    /// <summary>
    /// Takes the first statistic named exactly like the enum value. An unknown statistic reads as
    /// 0, the same as a real zero.
    /// </summary>
    public static int GetOnlineStat(GetPlayerCombinedInfoResultPayload userInfo, OnlineStat stat)
    {
        for (int i = 0; i < userInfo.PlayerStatistics.Count; i++)
        {
            if (userInfo.PlayerStatistics[i].StatisticName == stat.ToString())
            {
                return userInfo.PlayerStatistics[i].Value;
            }
        }
        return 0;
    }

    public static int GetCurrency(GetPlayerCombinedInfoResultPayload userInfo, GameCurrency currency)
    {
        // A currency with no balance entry in the payload reads as 0.
        string currencyKey = GameStaticData.GetCurrencyKey(currency);
        if (userInfo.UserVirtualCurrency.ContainsKey(currencyKey))
        {
            return userInfo.UserVirtualCurrency[currencyKey];
        }
        return 0;
    }

    public static List<TimedEventMainData> GetEventsData(GetPlayerCombinedInfoResultPayload userInfo)
    {
        List<TimedEventMainData> eventDatas = new List<TimedEventMainData>();
        // Event ids come from one JSON list. Each id is itself a title data key holding that
        // event's JSON, and ids without an entry are skipped.
        if(HasKey(userInfo.TitleData, TitleDataKey.EventIds))
        {
            List<string> eventIds = JsonWrapper.DeserializeObject<List<string>>(userInfo.TitleData[TitleDataKey.EventIds.ToString()]);
            for(int i = 0; i < eventIds.Count; i++)
            {
                if(userInfo.TitleData.ContainsKey(eventIds[i]))
                {
                    TimedEventMainData eventMainData = JsonWrapper.DeserializeObject<TimedEventMainData>(userInfo.TitleData[eventIds[i]]);
                    eventDatas.Add(eventMainData);
                }
            }
        }

        // Events are ordered by end date ascending, so the event ending soonest comes first.
        eventDatas.Sort((TimedEventMainData a, TimedEventMainData b) => a.EndDate.GetNormalDate().CompareTo(b.EndDate.GetNormalDate()));
        return eventDatas;
    }

    public static List<string> GetServerFlags(GetPlayerCombinedInfoResultPayload userInfo)
    {
        if(HasKey(userInfo.TitleData, TitleDataKey.ServerFlags))
        {
            return JsonWrapper.DeserializeObject<List<string>>(userInfo.TitleData[TitleDataKey.ServerFlags.ToString()]);
        }

        return new List<string>();
    }

    /// <summary>
    /// A pending match is signalled only by a non-empty LastOpponentInfo read-only entry, and its
    /// contents are not checked.
    /// </summary>
    public static bool IsTherePendingMatch(GetPlayerCombinedInfoResultPayload userInfo)
    {
        return HasKey(userInfo.UserReadOnlyData, PlayerDataKey.LastOpponentInfo);
    }

    // Read legacy event data from online user data profile 
    public static PlayerTimedEventData GetPlayerEventData(GetPlayerCombinedInfoResultPayload userInfo)
    {
        if (HasKey(userInfo.UserReadOnlyData, PlayerDataKey.ActiveEvent))
        {
            return GetPlayerOnlineData<PlayerTimedEventData>(userInfo, PlayerDataKey.ActiveEvent);
        }
        else
        {
            PlayerTimedEventData eventData = new PlayerTimedEventData();

            // Check legacy events data
            Dictionary<string, PlayerTimedEventData> eventsData = GetPlayerOnlineData<Dictionary<string, PlayerTimedEventData>>(userInfo, "ActiveEvents", true);
            CurrentEvent currentEvent = GetPlayerOnlineData<CurrentEvent>(userInfo, "CurrentEvent", true);

            if (eventsData != null && eventsData.Count > 0 && currentEvent != null)
            {
                CustomDebug.Log("GetPlayerEventData from legacy fields");
                foreach (string eventKey in eventsData.Keys)
                {
                    if (eventsData[eventKey].TimedEventID == currentEvent.EventId)
                    {
                        eventData = eventsData[eventKey];
                        break;
                    }
                }
            }
            else
            {
                CustomDebug.Log("PlayerTimedEventData not found");
            }

            return eventData;
        }
    }
}
