// Stand-in for the PlayFab client SDK's models, errors and settings (PlayFab, PlayFab.ClientModels); not the vendor's code.
using System;
using System.Collections.Generic;

namespace PlayFab
{
    // Only the values the game tests and the ones the stand-in server answers with. The numbers are the stand-in's own;
    // the game compares names, and numbers only against 1078, 1271, 1275 and 1322, which no value here takes.
    public enum PlayFabErrorCode
    {
        /// <summary>
        /// Plain data classes standing in for PlayFab's error codes, error object, title setting
        /// and client request and result models. Apart from GenerateErrorReport, none of them has
        /// any behaviour. Most of the models carry fewer fields than the SDK's versions;
        /// LoginResult, for example, has no SessionTicket or EntityToken here.
        /// </summary>
        Success = 0,
        Unknown = 1,
        InvalidParams = 1000,
        AccountNotFound = 1001,
        AccountBanned = 1002,
        InvalidUsernameOrPassword = 1003,
        InvalidEmailAddress = 1005,
        EmailAddressNotAvailable = 1006,
        UsernameNotAvailable = 1009,
        AccountAlreadyLinked = 1011,
        LinkedAccountAlreadyClaimed = 1012,
        ContainerNotOwned = 1018,
        ReceiptAlreadyUsed = 1022,
        InvalidReceipt = 1023,
        ItemNotFound = 1047,
        InsufficientFunds = 1059,
        StoreNotFound = 1071,
        NotAuthenticated = 1074,
        WrongPrice = 1091,
        ServiceUnavailable = 1123,
        ProfaneDisplayName = 1126,
        InvalidGoogleToken = 1149,
        DatabaseThroughputExceeded = 1113,
        ConcurrentEditError = 1133,
        InvalidEmailOrPassword = 1142,
        UnableToConnectToDatabase = 1342,
        CloudScriptExecutionTimeLimitExceeded = 1368
    }

    /// <summary>
    /// Unlike the SDK's error, which also carries HTTP code and status fields, this one holds only
    /// the error code, message and details.
    /// </summary>
    public class PlayFabError
    {
        public PlayFabErrorCode Error;
        public string ErrorMessage;
        public Dictionary<string, List<string>> ErrorDetails;

        public string GenerateErrorReport()
        {
            string report = ErrorMessage;
            if (ErrorDetails != null)
                foreach (var pair in ErrorDetails)
                    report += "\n" + pair.Key + ": " + string.Join(", ", pair.Value);
            return report;
        }
    }

    public static class PlayFabSettings
    {
        public static string TitleId { get; set; }
    }
}

namespace PlayFab.SharedModels { }
namespace PlayFab.ProfilesModels { }
namespace PlayFab.GroupsModels { }
namespace PlayFab.AuthenticationModels { }
namespace PlayFab.CloudScriptModels { }
namespace PlayFab.DataModels { }
namespace PlayFab.EventsModels { }

namespace PlayFab.ClientModels
{
    // Login, account and the combined-info payload
    public class GetPlayerCombinedInfoRequestParams
    {
        public bool GetUserAccountInfo, GetUserInventory, GetUserVirtualCurrency, GetUserData, GetUserReadOnlyData,
            GetPlayerStatistics, GetTitleData, GetPlayerProfile;
        public PlayerProfileViewConstraints ProfileConstraints;
    }

    public class GetPlayerCombinedInfoResultPayload
    {
        public UserAccountInfo AccountInfo;
        public List<ItemInstance> UserInventory;
        public Dictionary<string, int> UserVirtualCurrency;
        public Dictionary<string, UserDataRecord> UserData;
        public Dictionary<string, UserDataRecord> UserReadOnlyData;
        public List<StatisticValue> PlayerStatistics;
        public Dictionary<string, string> TitleData;
        public PlayerProfileModel PlayerProfile;
    }

    public class LoginResult
    {
        public string PlayFabId;
        public bool NewlyCreated;
        public GetPlayerCombinedInfoResultPayload InfoResultPayload;
    }

    public class LoginWithAndroidDeviceIDRequest
    {
        public string TitleId, AndroidDeviceId;
        public bool? CreateAccount;
        public GetPlayerCombinedInfoRequestParams InfoRequestParameters;
    }

    public class LoginWithEmailAddressRequest
    {
        public string TitleId, Email, Password;
        public GetPlayerCombinedInfoRequestParams InfoRequestParameters;
    }

    public class LoginWithGoogleAccountRequest
    {
        public string TitleId, ServerAuthCode;
        public bool? CreateAccount;
        public GetPlayerCombinedInfoRequestParams InfoRequestParameters;
    }

    public class AddUsernamePasswordRequest { public string Username, Email, Password; }
    public class AddUsernamePasswordResult { }
    public class UpdateUserTitleDisplayNameRequest { public string DisplayName; }
    public class UpdateUserTitleDisplayNameResult { public string DisplayName; }
    public class LinkGoogleAccountRequest { public string ServerAuthCode; public bool? ForceLink; }
    public class LinkGoogleAccountResult { }
    public class UnlinkAndroidDeviceIDRequest { public string AndroidDeviceId; }
    public class UnlinkAndroidDeviceIDResult { }
    public class SendAccountRecoveryEmailRequest { public string Email, TitleId; }
    public class SendAccountRecoveryEmailResult { }
    public class GetAccountInfoRequest { public string TitleDisplayName; }
    public class GetAccountInfoResult { public UserAccountInfo AccountInfo; }

    public class UserAccountInfo
    {
        public string PlayFabId;
        public UserTitleInfo TitleInfo;
        public UserPrivateAccountInfo PrivateInfo;
        public UserGoogleInfo GoogleInfo;
        public UserCustomIdInfo CustomIdInfo;
    }
    public class UserTitleInfo { public string DisplayName; }
    public class UserPrivateAccountInfo { public string Email; }
    public class UserGoogleInfo { public string GoogleId, GoogleEmail, GoogleGender, GoogleLocale; }
    public class UserCustomIdInfo { public string CustomId; }

    public class PlayerProfileViewConstraints { public bool ShowDisplayName, ShowTags, ShowLastLogin; }
    public class PlayerProfileModel
    {
        public DateTime? LastLogin;
        public List<TagModel> Tags;
    }
    public class TagModel { public string TagValue; }
    public class UserDataRecord { public string Value; }
    public class StatisticValue { public string StatisticName; public int Value; }

    // Player data, inventory, store
    public class UpdateUserDataRequest { public Dictionary<string, string> Data; public List<string> KeysToRemove; }
    public class UpdateUserDataResult { }

    public class ItemInstance
    {
        public string ItemId, ItemInstanceId, ItemClass;
        public int? RemainingUses;
        public DateTime? Expiration;
    }

    public class GetUserInventoryRequest { }
    public class GetUserInventoryResult
    {
        public Dictionary<string, int> VirtualCurrency;
    }

    public class GetStoreItemsRequest { public string CatalogVersion, StoreId; }
    public class GetStoreItemsResult
    {
        public List<StoreItem> Store;
        public StoreMarketingModel MarketingData;
    }
    public class StoreItem
    {
        public string ItemId;
        public Dictionary<string, uint> VirtualCurrencyPrices;
        public object CustomData;
    }
    public class StoreMarketingModel { public object Metadata; }

    public class PurchaseItemRequest { public string CatalogVersion, ItemId, StoreId, VirtualCurrency; public int Price; }
    public class PurchaseItemResult { public List<ItemInstance> Items; }

    public class ValidateGooglePlayPurchaseRequest { public string ReceiptJson, Signature; }
    public class ValidateGooglePlayPurchaseResult { }

    // Title news, content, push
    public class GetTitleNewsRequest { }
    public class GetTitleNewsResult { public List<TitleNewsItem> News; }
    public class TitleNewsItem { public string NewsId, Title, Body; }
    public class GetContentDownloadUrlRequest { public string Key; public bool? ThruCDN; }
    public class GetContentDownloadUrlResult { public string URL; }
    public class AndroidDevicePushNotificationRegistrationRequest { public string DeviceToken, ConfirmationMessage; public bool? SendPushNotificationConfirmation; }
    public class AndroidDevicePushNotificationRegistrationResult { }
    public class RegisterForIOSPushNotificationResult { }

    // Leaderboards
    public class GetLeaderboardRequest
    {
        public string StatisticName;
        public int StartPosition;
        public int? MaxResultsCount;
        public PlayerProfileViewConstraints ProfileConstraints;
    }
    public class GetLeaderboardResult { public List<PlayerLeaderboardEntry> Leaderboard; }
    public class GetLeaderboardAroundPlayerRequest
    {
        public string PlayFabId, StatisticName;
        public int? MaxResultsCount;
        public PlayerProfileViewConstraints ProfileConstraints;
    }
    public class GetLeaderboardAroundPlayerResult { public List<PlayerLeaderboardEntry> Leaderboard; }
    public class PlayerLeaderboardEntry
    {
        public string PlayFabId, DisplayName;
        public int StatValue, Position;
        public PlayerProfileModel Profile;
    }

    // CloudScript
    public class ExecuteCloudScriptRequest
    {
        public string FunctionName;
        public object FunctionParameter;
        public bool? GeneratePlayStreamEvent;
    }
    public class ExecuteCloudScriptResult
    {
        public object FunctionResult;
        public ScriptExecutionError Error;
        public List<LogStatement> Logs;
    }
    public class ScriptExecutionError { public string Error, Message, StackTrace; }
    public class LogStatement { public string Level, Message; public object Data; }
}
