/*
 * Holds the data exchanged with the PlayFab backend and passed between game systems, such as
 * player profiles, cloud script requests, match, season and event results, decks, guilds,
 * purchases and daily counters. PublicPlayerProfileData is filled either from the local
 * PlayerDataManager or, for a bot, from a bot name combined with the local player's stats, and it
 * resolves its cosmetic ids against a collection the caller supplies.
 * CustomExecuteCloudScriptRequest names a cloud script function, and after SetParams its parameter
 * carries the static ClientVersion next to the payload. RankedMatchResult starts its online result
 * from the starting rating, and SetBattleResult records the outcome later. Most other types are
 * property bags with no behaviour.
 */
using PlayFab;
using PlayFab.ClientModels;
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class PublicPlayerProfileData
{
    public string playerId { get; set; }
    public string playerName { get; set; }
    public int ladderRating { get; set; }
    public int xp { get; set; }
    public int rankedWon { get; set; }
    public int level { get; set; }
    public long lastLoginTime { get; set; }
    public int legendaryPoints { get; set; }
    public string guildName { get; set; }
    public int guildBadge { get; set; }
    public CosmeticsData cosmeticData { get; set; }
    public Dictionary<string, int> achievementsData { get; set; }
    public bool acceptInvites { get; set; }

    public PublicPlayerProfileData()
    {
    }

    /// <summary>
    /// Copies the local player's stats into a shareable profile. playerId is not assigned here, so
    /// it stays null, and acceptInvites stays false. cosmeticData and achievementsData are assigned
    /// by reference, so they point at the same objects the PlayerDataManager holds.
    /// </summary>
    public PublicPlayerProfileData(PlayerDataManager playerData)
    {
        playerName = playerData.playerName;
        ladderRating = playerData.currentEloRating;
        xp = playerData.currentXp;
        rankedWon = playerData.rankedMatchesWon;
        level = playerData.currentLevel;
        legendaryPoints = playerData.legendPoints;
        // clanData is only read when isInGuild is true. A player without a guild gets an empty
        // name, and guildGroupData is never touched.
        guildName = playerData.isInGuild ? playerData.guildGroupData.clanData.name : string.Empty;
        guildBadge = playerData.playerGuildBadge;
        cosmeticData = playerData.cosmeticsData;
        achievementsData = playerData.achievementsData;

        lastLoginTime = playerData.dailyCounters.lastLoginTime;
    }

    //generación de perfiles para BOTS
    public PublicPlayerProfileData(PlayerDataManager playerData, string botName)
    {
		// Generic rating difference between in game player and bot
		int ratingDifference = botName.Length % playerData.botProfilesData.Count;

        // Custom algorithm to generate the same character for each bot profile
        char[] characterSeed = botName.ToCharArray();
        // ratingDifference is the name length modulo the preset count, so a 7-letter name with 3
        // presets gives 1. With no presets the modulo throws DivideByZeroException. The seed is
        // the sum of the upper-cased character codes, so "ana" and "Ana" both give 65+78+65=208,
        // and any anagram gives the same seed too.
        int randomSeed = 0;
        for (int i = 0; i < characterSeed.Length; i++) { randomSeed += (int)char.ToUpper(characterSeed[i]); }
        // Reseeding the shared UnityEngine.Random makes the next Random.Range pick the same preset
        // every time for a given name. Any later draws from that generator elsewhere continue from
        // this seed.
        UnityEngine.Random.InitState(randomSeed);

        // Custom profile data depending on preset values
        BotProfileData customProfile = playerData.botProfilesData[Random.Range(0, playerData.botProfilesData.Count)];

        // Every bot profile has the fixed id "bot", so bots can't be told apart by playerId, only
        // by name.
        playerId = "bot";
        playerName = botName;

        guildName = string.Empty;
        // Bot stats are offset from the local player's stats by ratingDifference. With a
        // difference of 1, a player at 1500 rating, 10 wins and 400 xp yields a bot at 1503, 11
        // wins and 420 xp.
        ladderRating = playerData.currentEloRating + ratingDifference * 3;
        rankedWon = playerData.rankedMatchesWon + ratingDifference;


        xp = playerData.currentXp + ratingDifference * 20;

        // The level is worked out from the adjusted xp through GetHeroLevel rather than copied, so
        // it stays consistent with the bot's xp.
        level = playerData.globalVars.GetHeroLevel(xp);
        legendaryPoints = 0;

        // The bot's badge, cardback and warcry come from the uniqueIds of the preset chosen by the
        // seeded draw.
        cosmeticData = new CosmeticsData();
        cosmeticData.currentBadge = customProfile.badge.uniqueId;
        cosmeticData.currentCardback = customProfile.cardback.uniqueId;
        cosmeticData.currentWarcry = customProfile.warcry.uniqueId;

        // The bot reuses the local player's achievements dictionary itself, so it reports the same
        // achievement progress as the player.
        achievementsData = playerData.achievementsData;

        acceptInvites = false;
        // A zero login time and closed invites mark the profile as having no real account
        // activity.
        lastLoginTime = 0;
    }

    public List<AchievementProgress> GetAchievements()
    {
        // The stored dictionary is handed to the Achievements helper, which turns it into progress
        // entries.
        return Achievements.GetAchievementProgressListOther(achievementsData);
    }

    /// <summary>
    /// With no cosmetic data, string.Empty is passed as the desired id in place of reading the
    /// missing object, which leaves the choice to GetCosmetic's fallback rules. GetWarcry and
    /// GetCardback follow the same pattern for their own types.
    /// </summary>
    public CosmeticItem GetBadge(List<CosmeticItem> cosmeticCollection)
    {
        if (cosmeticData == null)
        {
            return GetCosmetic(string.Empty, CosmeticType.badge, cosmeticCollection);
        }
        else
        {
            return GetCosmetic(cosmeticData.currentBadge, CosmeticType.badge, cosmeticCollection);
        }
    }

    public CosmeticItem GetWarcry(List<CosmeticItem> cosmeticCollection)
    {
        if (cosmeticData == null)
        {
            return GetCosmetic(string.Empty, CosmeticType.quote, cosmeticCollection);
        }
        else
        {
            return GetCosmetic(cosmeticData.currentWarcry, CosmeticType.quote, cosmeticCollection);
        }
    }

    public CosmeticItem GetCardback(List<CosmeticItem> cosmeticCollection)
    {
        if (cosmeticData == null)
        {
            return GetCosmetic(string.Empty, CosmeticType.cardback, cosmeticCollection);
        }
        else
        {
            return GetCosmetic(cosmeticData.currentCardback, CosmeticType.cardback, cosmeticCollection);
        }
    }

    /// <summary>
    /// Returns the first non-null item whose uniqueId equals the desired id, whatever its type.
    /// Otherwise it returns a fallback: the lowest-rarity item of the requested type or, if none
    /// exists, the first non-null item. If every entry is null it returns null.
    /// </summary>
    private CosmeticItem GetCosmetic(string desiredItemId, CosmeticType cosmeticType, List<CosmeticItem> cosmeticCollection)
    {
        // The fallback starts as the first element. An empty list throws here before the loop
        // runs.
        CosmeticItem returnCosmetic = cosmeticCollection[0];

        for (int i = 0; i < cosmeticCollection.Count; i++)
        {
            if (cosmeticCollection[i] == null)
            {
                continue;
            }

            // An id match ends the search at once, without checking the type.
            if (desiredItemId == cosmeticCollection[i].uniqueId)
            {
                return cosmeticCollection[i];
            }

            // A null fallback, which happens when the first element is null, is replaced by the
            // first non-null item. A fallback of the wrong type is replaced by the first item of
            // the requested type.
            if (returnCosmetic == null || (cosmeticCollection[i].type == cosmeticType && returnCosmetic.type != cosmeticType))
            {
                returnCosmetic = cosmeticCollection[i];
            }

            // Among items of the requested type, the lowest cardRarity wins. Take a badge request
            // with no id match over [quote r2, badge r3, badge r1]: the quote is replaced by the
            // r3 badge at the line above, and then the r1 badge replaces it here.
            if (cosmeticCollection[i].type == cosmeticType && cosmeticCollection[i].cardRarity < returnCosmetic.cardRarity)
            {
                returnCosmetic = cosmeticCollection[i];
            }
        }

        return returnCosmetic;
    }
}

public class SupportOnlineStructures
{

}

/// <summary>
/// Encapsuler petitions to playfab cloudScript with custom versionning
/// </summary>
public class CustomExecuteCloudScriptRequest : ExecuteCloudScriptRequest
{
    /// <summary>
    /// This is shared by every request instance. SetParams reads it at the moment it is called, so
    /// it must be set before then.
    /// </summary>
    public static string ClientVersion = "";

    /// <summary>
    /// The function name is the only required input. PlayStream event generation is switched on for
    /// each request built this way.
    /// </summary>
    public CustomExecuteCloudScriptRequest(string action)
    {
        FunctionName = action;
        GeneratePlayStreamEvent = true;
    }

    public void SetParams(object param)
    {
        // Wraps the payload in an anonymous object, so the cloud script receives the version and
        // the payload under separate keys. Calling this again replaces the previous parameter, and
        // if it is never called FunctionParameter keeps its default.
        FunctionParameter = new
        {
            clientVersion = ClientVersion,
            param = param
        };
    }
}

public class ServerVersion
{
    public string iosVersion { get; set; }
    public string androidVersion { get; set; }
    public int textVersion { get; set; }
}

/// <summary>
/// Holds the server's answer after a ranked match, with the rating and xp changes for both sides,
/// the reward, refreshed daily counters and battle log entries.
/// </summary>
public class OnlineRankedMatchResult
{
    public int XP { get; set; }
    public int NewRating { get; set; }
    public int EarnedRating { get; set; }
    public int NewOpponentRating { get; set; }
    public int EarnedOpponentRating { get; set; }
    public int Reward { get; set; }
    public DailyCounters DailyCounters { get; set; }
    public List<BattleLogMatch> BattleLogData { get; set; }
}

public class RankedMatchResult
{
    public bool resultSaved { get; set; }
    public bool finishedProcessingResult { get; set; }
    public float duration { get; set; }
    public BattleResult battleResult { get; set; }
    public BattleWinner battleWinner { get; set; }
    public int startingPlayerXP { get; set; }
    public int startingRating { get; set; }
    public OnlineRankedMatchResult onlineRankedMatchResult { get; set; }

    /// <summary>
    /// NewRating starts at the current rating and the battle log starts as an empty list, so
    /// reading them before the server replies gives the unchanged rating and no entries rather than
    /// zero or null. Both progress flags start false.
    /// </summary>
    public RankedMatchResult(int currentRating, int currentXp)
    {
        onlineRankedMatchResult = new OnlineRankedMatchResult();
        onlineRankedMatchResult.BattleLogData = new List<BattleLogMatch>();
        onlineRankedMatchResult.NewRating = currentRating;
        startingRating = currentRating;
        startingPlayerXP = currentXp;
        resultSaved = false;
        finishedProcessingResult = false;
    }

    /// <summary>
    /// Stores the local outcome separately from onlineRankedMatchResult, which holds the server's
    /// side of the result.
    /// </summary>
    public void SetBattleResult(BattleResult battleResult, BattleWinner battleWinner)
    {
        this.battleResult = battleResult;
        this.battleWinner = battleWinner;
    }

    public float GetWinner()
    {
        // Maps the winner to a score: 1 for Player, 0 for Enemy, and 0.5 for any other value.
        return battleWinner == BattleWinner.Player ? 1.0f : battleWinner == BattleWinner.Enemy ? 0.0f : 0.5f;
    }
}

public class OnlineUpdateSeasonResult
{
    public int LastPosition { get; set; }
    public PlayerSeason PlayerSeason { get; set; }
    public int NewRating { get; set; }
    public int PreviousRating { get; set; }
    public int LegendPoints { get; set; }
    public OnlineHighestPosition HighestPosition { get; set; }
    public SeasonData CurrentSeason;
}

public class EventMatchResult
{
    public int attempts { get; set; }
    public int XP { get; set; }
    public int CurrentStage { get; set; }
    public bool EventCompleted { get; set; }
    public List<WinPrize> Prize { get; set; }
    public int PrizeQty { get; set; }
    public int GainedEventRating { get; set; }
    public List<BattleLogMatch> BattleLogData { get; set; }
}

[System.Serializable]
public class OpponentInfo
{
    public int Rating { get; set; }
    public string Id { get; set; }
    public string OpponentId { get; set; }
    public string OpponentName { get; set; }
    public int Season { get; set; }
    public string MatchType { get; set; }
	public float Result { get; set; }
	public string PlayerHeroId { get; set; }
    public string OpponentHeroId { get; set; }
}

[System.Serializable]
public class MatchInfo
{
    public string opponentId { get; set; }
    public string matchType { get; set; }
    public string opponentName { get; set; }
    public string playerHeroId { get; set; }
    public string opponentHeroId { get; set; }
}

[System.Serializable]
public class OnlineHighestPosition
{
    public int Position { get; set; }
    public int Season { get; set; }
    public int Rating { get; set; }
}

[System.Serializable]
public class Tips
{
    public int maxHeroLevel;
    /// <summary>
    /// Initialised inline, so a Tips object that is not filled by deserialization still has an
    /// empty list.
    /// </summary>
    public List<string> tips = new List<string>();
}

[System.Serializable]
public class ItemRewardResponse
{
    public string originalId;
    public int changedAmount;
}

[System.Serializable]
public class ObtainableItemReward
{
    public ObtainableItem originalItem;
    public int changedAmount;
}

[System.Serializable]
public class CrateContainerId
{
    public string instanceId;
    public string itemId;
}

[System.Serializable]
public struct CustomDeckData
{
    /// <summary>
    /// deckName is only filled for enemy decks, as the inline comment says.
    /// </summary>
    public string deckName; //Enemy deck only (inventory decks keep this info in other structures)
    public string uniqueId;
    public string heroID;
    public string badgeID;
    public string cardbackID;
    public string warcryID;
    public string[] cardID;
    public System.DateTime lastEditTime;

    /// <summary>
    /// Assigns every field of the struct. The deck id is stored as uniqueId, and the card array is
    /// kept by reference, so later changes to the caller's array show up here.
    /// </summary>
    public CustomDeckData(string deckId, string deckName, string heroID, string[] cardID, System.DateTime lastEditTime, string badge, string cardback, string warcry)
    {
        this.deckName = deckName;
        this.heroID = heroID;
        this.cardID = cardID;
        uniqueId = deckId;
        this.lastEditTime = lastEditTime;
        this.badgeID = badge;
        this.cardbackID = cardback;
        this.warcryID = warcry;
    }
}

[System.Serializable]
public class SeasonData
{
    public int SeasonNumber { get; set; }
    public string StatisticName { get; set; }
    public string PreviousStatisticName { get; set; }
    public int PreviousSeasonMonth { get; set; }
    public int PreviousSeasonYear { get; set; }
}

[System.Serializable]
public class CurrentSpecialDeal
{
    public string StoreId { get; set; }
}

public class OnlinePendingReward
{
    public string tournamentDataId { get; set; }
    public string eventId { get; set; }
    public List<EventPrizeData> prizes { get; set; }
    public int position { get; set; }
    public CrappyDate startDate { get; set; }
    public CrappyDate endDate { get; set; }
    public int eventVersion { get; set; }
    public int tier { get; set; }
}

public class OnlineUpdateEndSeasonResponse
{
    public PlayerSeason PlayerSeason { get; set; }
    public int NewRating { get; set; }
    public List<OnlinePendingReward> Rewards { get; set; }
    public int LegendPoints { get; set; }
    public LeaguePositionRecord HighestPosition { get; set; }
}

public class OnlineUpdateClosedDeckResponse
{
    public List<OnlinePendingReward> Rewards { get; set; }
    public int WinCount { get; set; }
    public int ArenaMaxWins { get; set; }
    public int ArenaRuns { get; set; }
}

public class LeaguePositionRecord
{
    public int Position { get; set; }
    public int Rating { get; set; }
    public int Season { get; set; }
}

public class OnlineRewardResult
{
    public string prizeType { get; set; }
    public string prizeValue { get; set; }
}

public class InAppPurchaseData
{
    /// <summary>
    /// Lists the steps of a purchase in order, from Started to Consumed.
    /// </summary>
    public enum PurchaseState
    {
        Started,
        Purchased,
        ReceiptValidated,
        ProductGranted,
        Consumed
    }

    public string productId { get; set; }
    public string specificId { get; set; }
    /// <summary>
    /// Stored as the enum's integer value, so a Started purchase is saved as 0 and Consumed as 4.
    /// </summary>
    public int purchaseState { get; set; }
    public string platform { get; set; }
    public string transactionIdentifier { get; set; }
    public long transactionDate { get; set; }

    public InAppPurchaseData()
    {

    }

    /// <summary>
    /// Builds a purchase record from a shop item. productId comes from the shop item's id and
    /// specificId from its store id. The platform name comes from Application.platform as a string,
    /// and transactionDate uses the server time the caller passes in. transactionIdentifier is not
    /// set here and stays null.
    /// </summary>
    public InAppPurchaseData(ShopItemInstance shopItem, PurchaseState purchaseState, long serverTime)
    {
        productId = shopItem.id;
        specificId = shopItem.itemData.storeId;
        platform = UnityEngine.Application.platform.ToString();
        this.purchaseState = (int)purchaseState;
        transactionDate = serverTime;
    }
}

[System.Serializable]
public class OnlineDeckData
{
    public string Id { get; set; }
    public string Name { get; set; }
    public string Hero { get; set; }
    public string Badge { get; set; }
    public string Cardback { get; set; }
    public string Warcry { get; set; }
    public long LastEditTime { get; set; }
    public Dictionary<string, int> Cards { get; set; }
}

[System.Serializable]
public class TipsData
{
    public bool signedOutOfGooglePlayFlag { get; set; }
    public bool ratedGameFlag { get; set; }
    public bool translateTapFlag { get; set; }
    public bool suscribedGameFlag { get; set; }
    public int campaignStageIndex { get; set; }
    public bool campaignCompleted { get; set; }
    public bool firstDeckObtained { get; set; }
    public bool activateNotificationsShowed { get; set; }
    public Dictionary<string, bool> menusViewed { get; set; }
    public Dictionary<string, bool> cpgViewed { get; set; }

    /// <summary>
    /// Creating both dictionaries up front means a fresh instance can be looked up and written to
    /// without null checks.
    /// </summary>
    public TipsData()
    {
        menusViewed = new Dictionary<string, bool>();
        cpgViewed = new Dictionary<string, bool>();
    }
}

[System.Serializable]
public class FriendsData
{
    public List<Friend> friendList { get; set; }

    /// <summary>
    /// Starts with an empty friend list instead of null.
    /// </summary>
    public FriendsData()
    {
        friendList = new List<Friend>();
    }
}

[System.Serializable]
public class Friend
{
    public string name { get; set; }
    public string id { get; set; }
}

[System.Serializable]
public class UserPromotionsList
{
    public List<UserPromotionData> promotionsData { get; set; }
}

[System.Serializable]
public class UserPromotionData
{
    public bool redeemed { get; set; }
    public string promotionId { get; set; }
}

[System.Serializable]
public class DailyCounters
{
    public long LoginBonusLastCollect { get; set; }
    public long DailyQuestActivationTime { get; set; }
    public long lastLoginTime { get; set; }
    public int DailyQuestVictories { get; set; }
    public int GemsEarnedToday { get; set; }
}

[System.Serializable]
public class PlayerSeason
{
    public int LastSeasonLogin { get; set; }
    public int LastSeasonPrize { get; set; }
}

[System.Serializable]
public class CurrentEvent
{
    public string EventId { get; set; }
    public int EventRating { get; set; }
    public int EventVersion { get; set; }
    public string EventReward { get; set; }
    public int EventRewardTier { get; set; }
    public int FinalRating { get; set; }
    public bool AlreadySeenFlag { get; set; }
}

[System.Serializable]
public class SharedGroupData
{
    public GuildMembers membersData { get; set; }
    public ClanData clanData { get; set; }
}

[System.Serializable]
public class GuildMembers
{
    public List<GuildMember> members { get; set; }
}

[System.Serializable]
public class GuildMember
{
    public string id { get; set; }
    public string name { get; set; }
    public int position { get; set; }
    public int rating { get; set; }
    public int eventrating { get; set; }
    public string enterDate { get; set; }
}

[System.Serializable]
public class ClanData
{
    public string name { get; set; }
    public int rating { get; set; }
    public int badgeId { get; set; }
    public string associatedId { get; set; }
    public int region { get; set; }
    public int accesibility { get; set; }
    public string announcement { get; set; }
    public string description { get; set; }
    public string currentevent { get; set; }
    public int unassignedEventPoints { get; set; }
    /// <summary>
    /// eventRewards and lodgeMessages are fields without initialisers, so they stay null until
    /// assigned.
    /// </summary>
    public Dictionary<string, GuildEventReward> eventRewards;
    public List<InboxMessageData> lodgeMessages;
}

[System.Serializable]
public class GuildEventReward
{
    public List<WinPrize> RewardArray { get; set; }
    public int FinalRating { get; set; }
}

[System.Serializable]
public class LevelData
{
    public int currentLevel { get; set; }
}

[System.Serializable]
public class CosmeticsData
{
    public string currentBadge { get; set; }
    public string currentCardback { get; set; }
    public string currentWarcry { get; set; }
}

[System.Serializable]
public class DailyLimits
{
    public long LastLoginDate { get; set; }
    public int GemsEarnedToday { get; set; }
    public int AdsWatchedToday { get; set; }
    public bool ArenaUsed { get; set; }
    public bool DailyDeal { get; set; }
}

[System.Serializable]
public class SpecialOfferData
{
    public string id;
    public long startedTicks;
    public bool available;
}

[System.Serializable]
public class GuildData
{
    public string guildName { get; set; }
    public string guildID { get; set; }
}

[System.Serializable]
public class BattleLogMatch
{
    public string enemyId;
    public bool matchWin;
	/// <summary>
	/// A new entry starts with matchLose true and matchWin false until the outcome is written, and
	/// matchType starts at 10.
	/// </summary>
	public bool matchLose = true;
	public int matchType = 10;
    public int ownExp;
    public int enemyExp;
    public int ownTotalExp;
    public int enemyTotalExp;
    public int ownLevel;
    public string ownHeroName;
    public string enemyHeroName;
    public string ownName;
    public string enemyName;
    public int recordingIndex;
}

[System.Serializable]
public class GuildInvitesData
{
    public List<Invite> invites { get; set; }
}

[System.Serializable]
public class Invite
{
    public string guildID { get; set; }
    public string associatedId { get; set; }
    public string name { get; set; }
    public int badgeId { get; set; }
    public string description { get; set; }
    public int region { get; set; }
    public int spots { get; set; }
    /// <summary>
    /// Holds the invite's creation time as a long.
    /// </summary>
    public long creationTime { get; set; }
}
