// Stand-in only (no PlayFab counterpart): the game's PlayFab title as an in-process server, with its state in memory
// (the host may keep it in a folder: BeforeRequest and AfterRequest).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using PlayFab.ClientModels;
using PlayFab.Json;

namespace PlayFab.Internal
{
    /// <summary>
    /// Runs the game's PlayFab title in process: accounts, guilds, recordings, used receipts, the
    /// id counter and title data live in one PlayFabState the host may replace through State, while
    /// catalog, stores and news are read once from the playfab data folder and kept until Reset.
    /// Requests act on Current, which LogIn sets and Me requires. Grant adds a catalog item, adding
    /// uses to an owned consumable instance and granting a non-container's contents in turn; Unlock
    /// spends one use of an owned container and grants its contents. Leaderboard ranks holders of a
    /// statistic, highest first.
    /// </summary>
    public class PlayFabAccount
    {
        public string PlayFabId, AndroidDeviceId, GoogleId, Email, Password, Username, DisplayName;
        public DateTime? LastLogin;
        public Dictionary<string, string> UserData = new Dictionary<string, string>();
        public Dictionary<string, string> ReadOnlyData = new Dictionary<string, string>();
        public Dictionary<string, int> Statistics = new Dictionary<string, int>();
        public Dictionary<string, int> Currencies = new Dictionary<string, int>();
        public List<ItemInstance> Inventory = new List<ItemInstance>();
        public List<string> Tags = new List<string>();
    }

    public class CatalogItem
    {
        public string ItemId, ItemClass;
        public Dictionary<string, uint> VirtualCurrencyPrices = new Dictionary<string, uint>();
        public int? UsageCount;          // consumable: uses granted per item (stacks on one instance)
        public int Rarity;               // a card's rarity: its index in the title data's cardSellValue
        public bool Container;           // its Contents are granted when it is unlocked, not when it is bought
        public List<string> Contents = new List<string>();
    }

    class CatalogFile { public Dictionary<string, int> VirtualCurrencies; public List<CatalogItem> Items; }
    class NewsFile { public string NewsId, Title; public object Body; }

    // A player's report of another player (onReportPlayer), kept for the operator to read.
    public class PlayFabReport { public string ReporterId, PlayerId; public DateTime Date; }

    // What the server keeps: accounts, guilds, recordings, used receipts, the id counter, the title data, the season last ended
    // and the players' reports.
    public class PlayFabState
    {
        public List<PlayFabAccount> Accounts = new List<PlayFabAccount>();
        public Dictionary<string, string> Guilds = new Dictionary<string, string>();  // shared group data by guild id (JSON)
        public Dictionary<string, string> Recordings = new Dictionary<string, string>();
        public HashSet<string> UsedReceipts = new HashSet<string>();
        public Dictionary<string, string> TitleData;    // from <DataFolder>/playfab/title-data.json the first time
        public int NextId;
        public int SeasonEnded;                         // the season number whose change has ended the last season for all
        public List<PlayFabReport> Reports = new List<PlayFabReport>();
    }

    // The server: accounts and each player's state, plus the title's data read from <DataFolder>/playfab/.
    public static class PlayFabServer
    {
        static PlayFabState state = new PlayFabState();
        public static PlayFabAccount Current;                       // the account this client is logged in as (the device's)
        public static Func<DateTime> Now = () => DateTime.UtcNow;   // server clock, replaceable by tests
        public static Action BeforeRequest, AfterRequest;           // the host's: read the state if it changed, write it

        // Replaced as a whole when the host reads it; the client stays logged in as the same player.
        public static PlayFabState State
        {
            get { return state; }
            set { state = value; if (Current != null) Current = Find(a => a.PlayFabId == Current.PlayFabId); }
        }

        public static List<PlayFabAccount> Accounts { get { return state.Accounts; } }
        public static Dictionary<string, string> Guilds { get { return state.Guilds; } }
        public static Dictionary<string, string> Recordings { get { return state.Recordings; } }
        public static HashSet<string> UsedReceipts { get { return state.UsedReceipts; } }

        static CatalogFile catalog;
        static Dictionary<string, GetStoreItemsResult> stores;
        static List<NewsFile> news;

        public static void Reset()
        {
            Current = null; state = new PlayFabState(); catalog = null; stores = null; news = null;
            Firebase.Internal.FirebaseServer.Reset();
        }

        static T Load<T>(string file) where T : class
        {
            string path = Path.Combine(UnityEngine.EngineLoop.DataFolder ?? ".", "playfab", file);
            return File.Exists(path) ? JsonWrapper.DeserializeObject<T>(File.ReadAllText(path)) : null;
        }

        static string AsText(object value) { return value as string ?? JsonWrapper.SerializeObject(value); }

        public static Dictionary<string, string> TitleData
        {
            get
            {
                if (state.TitleData == null)
                    state.TitleData = (Load<Dictionary<string, object>>("title-data.json") ?? new Dictionary<string, object>())
                        .ToDictionary(p => p.Key, p => AsText(p.Value));
                return state.TitleData;
            }
        }

        public static List<CatalogItem> Catalog { get { return CatalogData.Items; } }

        static CatalogFile CatalogData
        {
            get
            {
                if (catalog == null) catalog = Load<CatalogFile>("catalog.json") ?? new CatalogFile();
                if (catalog.Items == null) catalog.Items = new List<CatalogItem>();
                if (catalog.VirtualCurrencies == null) catalog.VirtualCurrencies = new Dictionary<string, int>();
                return catalog;
            }
        }

        public static Dictionary<string, GetStoreItemsResult> Stores
        {
            get { return stores ?? (stores = Load<Dictionary<string, GetStoreItemsResult>>("stores.json") ?? new Dictionary<string, GetStoreItemsResult>()); }
        }

        public static List<TitleNewsItem> News
        {
            get
            {
                if (news == null) news = Load<List<NewsFile>>("news.json") ?? new List<NewsFile>();
                return news.Select(n => new TitleNewsItem { NewsId = n.NewsId, Title = n.Title, Body = AsText(n.Body) }).ToList();
            }
        }

        public static CatalogItem FindItem(string itemId) { return Catalog.Find(c => c.ItemId == itemId); }

        public static string NewId() { return (++state.NextId).ToString("X16"); }

        public static long NowMillis() { return new DateTimeOffset(Now()).ToUnixTimeMilliseconds(); }

        // --- accounts ---

        public static PlayFabAccount CreateAccount()
        {
            var account = new PlayFabAccount { PlayFabId = NewId() };
            foreach (var c in CatalogData.VirtualCurrencies) account.Currencies[c.Key] = c.Value;
            Accounts.Add(account);
            return account;
        }

        public static PlayFabAccount Find(Func<PlayFabAccount, bool> match) { return Accounts.FirstOrDefault(match); }

        public static PlayFabAccount Me()
        {
            if (Current == null) throw new PlayFabRefusal(PlayFabErrorCode.NotAuthenticated, "Must be logged in to call this method");
            return Current;
        }

        public static LoginResult LogIn(PlayFabAccount account, bool created, GetPlayerCombinedInfoRequestParams info)
        {
            var result = new LoginResult { PlayFabId = account.PlayFabId, NewlyCreated = created };
            CloudScript.LoggedIn(account);
            account.LastLogin = Now();
            Current = account;
            result.InfoResultPayload = info == null ? null : Payload(account, info);
            return result;
        }

        public static GetPlayerCombinedInfoResultPayload Payload(PlayFabAccount a, GetPlayerCombinedInfoRequestParams p)
        {
            return new GetPlayerCombinedInfoResultPayload
            {
                AccountInfo = p.GetUserAccountInfo ? AccountInfo(a) : null,
                UserInventory = p.GetUserInventory ? Copy(a.Inventory) : null,
                UserVirtualCurrency = p.GetUserVirtualCurrency ? new Dictionary<string, int>(a.Currencies) : null,
                UserData = p.GetUserData ? Records(a.UserData) : null,
                UserReadOnlyData = p.GetUserReadOnlyData ? Records(a.ReadOnlyData) : null,
                PlayerStatistics = p.GetPlayerStatistics ? a.Statistics.Select(s => new StatisticValue { StatisticName = s.Key, Value = s.Value }).ToList() : null,
                TitleData = p.GetTitleData ? new Dictionary<string, string>(TitleData) : null,
                PlayerProfile = p.GetPlayerProfile ? Profile(a, p.ProfileConstraints) : null
            };
        }

        static Dictionary<string, UserDataRecord> Records(Dictionary<string, string> data)
        {
            return data.ToDictionary(d => d.Key, d => new UserDataRecord { Value = d.Value });
        }

        public static UserAccountInfo AccountInfo(PlayFabAccount a)
        {
            return new UserAccountInfo
            {
                PlayFabId = a.PlayFabId,
                TitleInfo = new UserTitleInfo { DisplayName = a.DisplayName },
                PrivateInfo = new UserPrivateAccountInfo { Email = a.Email },
                GoogleInfo = a.GoogleId == null ? null : new UserGoogleInfo { GoogleId = a.GoogleId }
            };
        }

        public static PlayerProfileModel Profile(PlayFabAccount a, PlayerProfileViewConstraints show)
        {
            show = show ?? new PlayerProfileViewConstraints();
            return new PlayerProfileModel
            {
                LastLogin = show.ShowLastLogin ? a.LastLogin : null,
                Tags = show.ShowTags ? a.Tags.Select(t => new TagModel { TagValue = "title." + PlayFabSettings.TitleId + "." + t }).ToList() : null
            };
        }

        public static T Copy<T>(T value) { return JsonWrapper.DeserializeObject<T>(JsonWrapper.SerializeObject(value)); }

        // --- inventory ---

        // Grants a catalog item (and a bundle's contents) to the player; returns the instances granted.
        public static List<ItemInstance> Grant(PlayFabAccount a, string itemId)
        {
            var item = FindItem(itemId);
            if (item == null) throw new PlayFabRefusal(PlayFabErrorCode.ItemNotFound, "Item " + itemId + " is not in the catalog");
            var granted = new List<ItemInstance>();
            var instance = item.UsageCount.HasValue ? a.Inventory.Find(i => i.ItemId == itemId) : null;
            if (instance != null)
                instance.RemainingUses += item.UsageCount.Value;
            else
            {
                instance = new ItemInstance { ItemId = item.ItemId, ItemClass = item.ItemClass, ItemInstanceId = NewId(), RemainingUses = item.UsageCount };
                a.Inventory.Add(instance);
            }
            granted.Add(instance);
            if (!item.Container)
                foreach (var content in item.Contents) granted.AddRange(Grant(a, content));
            return granted;
        }

        // Unlocks a container instance the player owns: uses it up (one use of a consumable) and grants its contents.
        public static List<ItemInstance> Unlock(PlayFabAccount a, string instanceId)
        {
            var instance = a.Inventory.Find(i => i.ItemInstanceId == instanceId);
            var item = instance == null ? null : FindItem(instance.ItemId);
            if (item == null || !item.Container) throw new PlayFabRefusal(PlayFabErrorCode.ContainerNotOwned, "Container " + instanceId + " not owned");
            if (instance.RemainingUses > 1) instance.RemainingUses--;
            else a.Inventory.Remove(instance);
            return item.Contents.SelectMany(c => Grant(a, c)).ToList();
        }

        // --- leaderboards, from the players' statistics ---

        public static List<PlayerLeaderboardEntry> Leaderboard(string statistic, PlayerProfileViewConstraints show, PlayFabAccount mustInclude = null)
        {
            if (string.IsNullOrEmpty(statistic)) throw new PlayFabRefusal(PlayFabErrorCode.InvalidParams, "StatisticName is required");
            var players = Accounts.Where(a => a.Statistics.ContainsKey(statistic) || a == mustInclude)
                .OrderByDescending(a => a.Statistics.TryGetValue(statistic, out int v) ? v : 0).ToList();
            return players.Select((a, i) => new PlayerLeaderboardEntry
            {
                PlayFabId = a.PlayFabId, DisplayName = a.DisplayName, Position = i,
                StatValue = a.Statistics.TryGetValue(statistic, out int v) ? v : 0,
                Profile = Profile(a, show)
            }).ToList();
        }
    }

    public class PlayFabRefusal : Exception
    {
        public readonly PlayFabErrorCode Code;
        public PlayFabRefusal(PlayFabErrorCode code, string message) : base(message) { Code = code; }
    }
}
