/*
 * Central persistent MonoBehaviour that holds the player's account, currency, rating, guild, deck,
 * cosmetic and event state, along with references to the managers for chat, bundles, networking,
 * help and analytics. Start runs once and sets the static singleton. It configures PlayFab,
 * logging, Google Play Games, the card and cosmetic lists, saved player data and Adjust, then
 * builds the runtime containers and marks loading finished. Push (Firebase to PlayFab to
 * Helpshift), in-app purchases, Helpshift and chat are set up later through public Setup methods.
 * Server time is derived from the login timestamp plus local elapsed time, and many read-only
 * properties compute guild, tutorial and campaign state from the fetched data.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using com.adjust.sdk;
using DG.Tweening;
using Helpshift;
using PlayFab;
using PlayFab.ClientModels;
using PlayFab.Json;
using Firebase.Messaging;
using UnityEngine;
using UnityEngine.Analytics;

/// <summary>
/// Main class that holds multiple instances of all the game's relevant data.
/// Refer to the relevant subclasses to access specific data (PlayerProfile, OwnedCards, cosmetics) 
/// </summary>
public partial class PlayerDataManager : MonoBehaviour
{
    /// <summary>
    /// Store page addresses; the storeUrl and storeRateUrl getters return the Android ones.
    /// </summary>
    private string androidUrl = "https://play.google.com/store/apps/details?id=com.example.cardgame";

    private string androidRateUrl =
        "https://play.google.com/store/apps/details?id=com.example.cardgame";

    private string appStoreUrl =
        "https://itunes.apple.com/app/example-card-game/idAPP_STORE_ID";

    private string appStoreRateUrl =
        "itms-apps://itunes.apple.com/app/idAPP_STORE_ID";
    
    private string mailchimpListId = "MAILCHIMP_LIST_ID";

    #region METRICS

    /// <summary>
    /// Adjust settings read by SetupAdjust: the SDK logs only errors and reports to the production
    /// environment.
    /// </summary>
    private readonly string adjustAppToken = "ADJUST_APP_TOKEN";

    private readonly AdjustLogLevel adjustLogLevel = AdjustLogLevel.Error;
    private readonly AdjustEnvironment adjustEnvironment = AdjustEnvironment.Production;

    #endregion

    /// <summary>
    /// Set by the first instance to run Start; any later instance destroys its own GameObject, so
    /// this stays the only live manager.
    /// </summary>
    public static PlayerDataManager singletonManager;

    [Header("Game variables")] public int dataVersion;

    public EventSprites eventSprites;
    public SoundAssetCollection soundCollection;
    public VarsGlobal globalVars;

    public FirebaseDataManager firebaseDataManager;
    public HelpshiftManager helpshiftManager;

    public ChatGlobalManager chatGlobalManager;
    public AssetBundleManager bundlesManager;
    public NetworkCustomManager photonManager;

    public CloudscriptHandler cloudscriptHandler;

    [Header("Game data")] public CardsCollection cardCollection;

    public CardsCollection heroCollection;
    public CosmeticsCollection allCosmetics;
    public CurrencyCollection allCurrency;
    public PrebuiltDeck starterDeck;
    public CosmeticItem starterBadge;
    public CosmeticItem starterWarcry;
    public CosmeticItem starterCardback;

    public List<TutorialStage> tutorialStages;

    #region CAMPAIGN STAGES
    /// <summary>
    /// Campaign stages stored as delayed assets and loaded on demand by currentCampaignStage, which
    /// casts the loaded object to TutorialStage.
    /// </summary>
    [DelayedAssetType(typeof(TutorialStage))]
    public DelayedAsset[] campaignStages;
    #endregion

    public List<string> randomNames;
    public List<BotProfileData> botProfilesData;

    [SerializeField] List<Tips> tips;

    [Header("Bot decks")] public DeckCollection lowRankDecks;

    public DeckCollection midRankDecks;
    public DeckCollection highRankDecks;
    public DeckCollection woodDivisionDecks;

    public List<ShopItemDefinition> dailyBoosterItems = new List<ShopItemDefinition>();
    [Header("Shop items")] public ShopItemCollection gemsShopItems;

    public ShopItemCollection ticketsShopItems;
    public ShopItemCollection basicCratesShopItems;
    public SpecialShopItemCollection specialShopItemsCollection;
    
    [Header("Prefabs")]
    [DelayedAssetType(typeof(BasicCardUI))]
    public DelayedAsset cardUiPrefab;
    [DelayedAssetType(typeof(BasicCosmeticUI))]
    public DelayedAsset cosmeticUiPrefab;
    [DelayedAssetType(typeof(CurrencyUI))]
    public DelayedAsset currencyUiPrefab;
    public DelayedAsset outOfBoundsPrefab;
    [DelayedAssetType(typeof(CrateUI))]
    public DelayedAsset crateUiPrefab;

    [Header("Crates")] public CrateItem dailyBonusCrate;
    public CrateItem dailyQuestCrate;
    public CrateItem levelUpCrate;
    public CrateItem levelUpCrate10;
    public CrateItem[] achievementCrates;
    public CrateItem[] seasonCrates;

    [Header("Overlay")] public BlockingOverlay blockingOverlay;

    public int faction0Points;
    public int faction1Points;

    /// <summary>
    /// Combined PlayFab payload read by UnpackOnlineVersionData, so it must be filled before that
    /// call.
    /// </summary>
    GetPlayerCombinedInfoResultPayload userInfo;
    bool hasDownloadUserData;

    bool isSellingCards;
    bool isOpeningCrates;

    bool registeredForPush;
    string pushToken;
    bool finishedLoading;

    int lastOneOffQuestShown;
    bool scriptRequestInitialized;

    /// <summary>
    /// Local millisecond stamp taken in InitializeVariables; currentServerTime measures elapsed
    /// time from it.
    /// </summary>
    long localStartTime;

    bool uploadingDataFlag;
    bool finishedLogin;
    int guildRatingEvents;

    bool alreadyDownloadingPurchases;
    bool alreadyCheckingPendingPurchases;
    bool initialDuplicatesAlreadyProcessed;

    int inventoryOpsThisSession;
    long lastInventoryOperationTime;
    int translateTapCount;
    private GooglePlayManager googlePlayManager = new GooglePlayManager();
    DateTime lastTimeQuestCancel = new DateTime(2000, 1, 1);

    /// <summary>
    /// Separate ids keep the free-crate and daily-mission notifications apart.
    /// </summary>
    readonly int freeCrateNotificationId = 1;
    readonly int dailyMissionNotificationId = 2;

    WaitForSeconds halfSecDelay = new WaitForSeconds(0.5f);
    int cardsPerCall = 5;
    WaitForSeconds wait2s = new WaitForSeconds(2f);
    Dictionary<string, int> pendingCardsToSell = new Dictionary<string, int>();

    /// <summary>
    /// Both store getters return the Android addresses.
    /// </summary>
    public string storeRateUrl
    {
        get
        {
            return androidRateUrl;
        }
    }

    public string storeUrl
    {
        get
        {
            return androidUrl;
        }
    }

    public string gameVersion
    {
        get { return Application.version; }
    }

    /// <summary>
    /// Concatenates the app version, environment tag and processed bundle version; for example
    /// version 1.2.3 with bundle 7 gives "1.2.3LIVE-7".
    /// </summary>
    public string gameVersionWithEnviromentAndBundles
    {
        get { return Application.version + GetEnviromentString() + "-" + lastBundlesVersion; }
    }

    public GameAnalytics gameAnalytics { get; private set; }
    public long serverTimeOnLogin { get; set; }
    public ShopDatabase shopDatabase { get; private set; }
    public bool openLoginMenu { get; set; }
    public List<RawCardScript> fullCardCollection { get; set; }
    public List<RawCardScript> fullHeroCollection { get; set; }
    public List<CosmeticItem> fullCosmeticCollection { get; set; }
    public List<PrebuiltDeck> fullEventAvailableDecks { get; set; }
    public CustomError errorInGameRun { get; set; }
    public Queue<IngameNotification> notificationQueue { get; private set; }
    public DateTime localLoginTime { get; private set; }
    public DateTime pauseTime { get; set; }
    public Dictionary<string, PublicPlayerProfileData> otherPlayersData { get; private set; }
    public List<CrateContainerId> crateContainerIdsToOpen { get; set; }
    public List<ChatMessageData> practiceMatchesList { get; set; }
    public List<ChatMessageData> logStringGlobal { get; set; }
    public List<ChatMessageData> logStringClan { get; set; }
    public GameMenuManager gameMenuManager { get; set; }
    public LoginManager loginMenuManager { get; set; }
    public BattleManager battleManager { get; set; }
    public GuildChatSubMenu guildChatMenu { get; set; }
    public GuildSubMenu guildMenu { get; set; }
    public EventsMenuManager eventMenu { get; set; }
    public BattleMenuManager battleMenu { get; set; }
    public string notMatchWithPlayer { get; set; }
    public ServerVersion serverVersion { get; private set; }
    public ConnectionSettingsData connectionSettings { get; private set; }
    public SeasonData currentSeason { get; private set; }
    public AssetBundleDataPlayfab assetBundles{ get; set; }
    public List<PromotionData> promotions { get; set; }

    public List<int> sellValues { get; private set; }
    public List<TimedEventMainData> eventsData { get; set; }
    public List<string> serverFlags { get; set; }

    public List<InboxMessageData> inboxMessages { get; set; }

    string dailyStore
    {
        get;
        set;
    }

    public string playerName { get; private set; }
    public string playerNameSocial { get; private set; }
    public Version playerProfileVersion { get; private set; }
    public static bool activateDevTools { get; private set; }
    public bool chatBanned { get; private set; }
    public List<AchievementOnlineData> rawAchievementsData { get; private set; }
    public List<AchievementOnlineCurrentData> rawAchievementsCurrentData { get; private set; }

    List<OnlineDeckData> serializedDecks { get; set; }

    public CosmeticsData cosmeticsData { get; private set; }
    public TipsData tipsData { get; private set; }
    public FriendsData friendsData { get; private set; }
    public DailyLimits dailyLimits { get; private set; }
    public DailyCounters dailyCounters { get; private set; }
    public PlayerSeason playerSeason { get; private set; }
    public GuildData guildData { get; private set; }
    public int playerGuildBadge { get; private set; }
    public int playerGems { get; private set; }
    public int playerCoins { get; private set; }
    public int playerTickets { get; private set; }
    public int tempPlayerGems { get; private set; }
    public int tempPlayerCoins { get; private set; }
    public int tempPlayerTickets { get; private set; }
    public int currentXp { get; private set; }
    public int currentEloRating { get; private set; }
    public int previousEloRating { get; private set; }
    public int legendPoints { get; private set; }
    public int maxRating { get; private set; }
    public int eventRating { get; private set; }
    public int lastSeasonPosition { get; private set; }
    public int lastGainedLegendPoints { get; private set; }
    public bool acceptingGuildInvites { get; set; }
    public int currentLevel { get; private set; }
    public List<Invite> guildInvites { get; private set; }
    public List<BattleLogMatch> battleLogData { get; private set; }
    string currentDeckId { get; set; }

    List<InAppPurchaseData> pendingInAppPurchases { get; set; }

    public long lastMessageReadTime { get; set; }
    public List<LeaguePrize> leaguePrizes { get; set; }
    public List<string> blockedPlayers { get; private set; }

    public UserPromotionsList userPromotionList { get; private set; }

    public string playFabId { get; private set; }
    public string playFabEmail { get; private set; }
    public string googleId { get; private set; }
    public Dictionary<string, int> achievementsData { get; private set; }
    public Dictionary<string, int> achievementsCurrentData { get; private set; }
    public SharedGroupData guildGroupData { get; private set; }
    public List<CardDeck> customDecks { get; set; }
    public CardDeck currentPlayerDeck { get; set; }
    public FullOwnedCardCollection ownedCardsCollection { get; private set; }
    public List<CosmeticItem> ownedCosmetics { get; private set; }
    public TimedEventMainData activeEventData { get; set; }
    public TimedEventMainData lastActiveEventData { get; set; }
    public PlayerTimedEventData playerEventData { get; set; }
    public List<string> purchasedDecks { get; private set; }
    public bool isCampaignCompleted => tipsData.campaignCompleted;
    /// <summary>
    /// The player counts as in a guild whenever guildData carries a non-empty guild id; the member
    /// list may still be missing.
    /// </summary>
    public bool isInGuild => guildData != null && !String.IsNullOrEmpty(guildData.guildID);
    /// <summary>
    /// True only when the guild's shared group data holds at least one member, which is what
    /// guildMembers and myGuildMember need before they index the list.
    /// </summary>
    public bool availableGuildData => isInGuild && guildGroupData != null && guildGroupData.membersData != null &&
                                      guildGroupData.membersData.members != null &&
                                      guildGroupData.membersData.members.Count > 0;

    public string playerGuildId => isInGuild ? guildData.guildID : string.Empty;

    /// <summary>
    /// Total guild event score: each member's eventrating plus the clan's unassigned points, or 0
    /// outside a guild. For example, members with 10, 20 and 5 plus 4 unassigned give 39.
    /// </summary>
    public int guildEventRating
    {
        get
        {
            if (!isInGuild)
            {
                return 0;
            }

            int rating = 0;
            for (int i = 0; i < guildGroupData.membersData.members.Count; i++)
            {
                rating += guildGroupData.membersData.members[i].eventrating;
            }

            rating += guildGroupData.clanData.unassignedEventPoints;

            return rating;
        }
    }

    public List<string> activePromotions { get; private set; }
    /// <summary>
    /// Null unless availableGuildData holds, so callers must null-check before iterating.
    /// </summary>
    public List<GuildMember> guildMembers => availableGuildData ? guildGroupData.membersData.members : null;
    /// <summary>
    /// Linear scan of the member list for the entry whose id matches this player's playFabId;
    /// returns null if the list is unavailable or no id matches.
    /// </summary>
    public GuildMember myGuildMember
    {
        get
        {
            if (guildMembers == null)
            {
                return null;
            }

            for (int i = 0; i < guildMembers.Count; i++)
            {
                if (guildMembers[i].id == this.playFabId)
                {
                    return guildMembers[i];
                }
            }

            return null;
        }
    }

    /// <summary>
    /// Falls back to Legionary when the player's member entry cannot be found, otherwise casts the
    /// stored position to the rank enum.
    /// </summary>
    public GuildMemberRank myGuildMemberRank => myGuildMember == null ? GuildMemberRank.Legionary : (GuildMemberRank)myGuildMember.position;

    public bool IsMyMemberLegionary => isInGuild && myGuildMember != null && GameStaticData.IsLegionary(myGuildMember.position);
    
    public bool showDevTools()
    {
        return activateDevTools;
    }

    /// <summary>
    /// Reports 0 when no bundle manager is assigned, so the version string still builds.
    /// </summary>
    public int lastBundlesVersion
    {
        get
        {
            if (bundlesManager != null)
            {
                return bundlesManager.currentProcessedVersion;
            }

            return 0;
        }
    }

    public bool isBannedFromChat()
    {
        return chatBanned;
    }

    /// <summary>
    /// Returns the environment tag appended to gameVersionWithEnviromentAndBundles.
    /// </summary>
    string GetEnviromentString()
    {
        string envString = "DEV";

        envString = "LIVE";

        return envString;
    }

    public OnlineHighestPosition onlineHighestPosition { get; private set; }
    public int arenaMaxWins { get; private set; }
    public int arenaRuns { get; private set; }

    public int tutorialStageIndex { get; private set; }

    /// <summary>
    /// Clamps an out-of-range index to the last stage. For example, with 4 stages and
    /// tutorialStageIndex 6 it returns stage 3. A null list gives null.
    /// </summary>
    public TutorialStage currentTutorialStage
    {
        get
        {
            if (tutorialStages == null)
            {
                return null;
            }

            if (tutorialStageIndex >= tutorialStages.Count)
            {
                return tutorialStages[tutorialStages.Count - 1];
            }

            return tutorialStages[tutorialStageIndex];
        }
    }
    

    /// <summary>
    /// These counters live in achievementsCurrentData: reads go through GetAchievementProgress,
    /// while writes use the dictionary indexer, which adds the key if it is absent and overwrites
    /// it otherwise.
    /// </summary>
    public int rankedMatchesPlayed
    {
        get { return GetAchievementProgress("rankedMatchesPlayed"); }
        set { achievementsCurrentData["rankedMatchesPlayed"] = value; }
    }

    public int rankedMatchesWon
    {
        get { return GetAchievementProgress("rankedMatchesWon"); }
        set { achievementsCurrentData["rankedMatchesWon"] = value; }
    }

    public int maxEventVictories
    {
        get { return GetAchievementProgress("maxEventVictories"); }
        set { achievementsCurrentData["maxEventVictories"] = value; }
    }

    public int userConsecutiveLogins
    {
        get { return GetAchievementProgress("userConsecutiveLogins"); }
        set { achievementsCurrentData["userConsecutiveLogins"] = value; }
    }

    public int guildAchievementAdvance
    { 
        get { return GetAchievementProgress("guildAchievementAdvance");}
        set { achievementsCurrentData["guildAchievementAdvance"] = value; }
    }

    public int rankedMinionsPlayed { get; set; }
    public int rankedSpellsPlayed { get; set; }
    public int rankedMinionsKilled { get; set; }
    public int openedBoostersCount { get; set; }
    DateTime xpBoostUntil { get; set; }
    /// <summary>
    /// An account counts as online only once a PlayFab email is known.
    /// </summary>
    public bool hasOnlineAccount { get { return !String.IsNullOrEmpty(playFabEmail); } }
    public bool isGuestAccount { get; private set; }
    public bool accountNameChosen { get; private set; }
    public bool timedEventsSynced { get; set; }

    public InAppPurchaseProxy inAppPurchase { get; set; }

    private List<InAppPurchaseData> analyzedIap = new List<InAppPurchaseData>();

    /// <summary>
    /// Loads the stage asset on every access and clamps tipsData.campaignStageIndex to the last
    /// stage, so finished campaigns keep returning the final stage; returns null when no stages are
    /// configured.
    /// </summary>
    public TutorialStage currentCampaignStage
    {
        get
        {
            if (campaignStages == null || campaignStages.Length == 0)
            {
                return null;
            }

            if (tipsData.campaignStageIndex >= campaignStages.Length)
            {
                return (TutorialStage) campaignStages[campaignStages.Length - 1].Load();
            }

            return (TutorialStage) campaignStages[tipsData.campaignStageIndex].Load();
        }
    }

    /// <summary>
    /// Returns false when tipsData is not yet loaded.
    /// </summary>
    public bool ShowEarlyCampaignMode()
    {
        if (tipsData == null)
        {
            return false;
        }

        // Stages go from 0 to 5 so less then 5.
        // Change the value when the tutorial stage count changes.
        return !tipsData.campaignCompleted && tipsData.campaignStageIndex < 5;
    }

    /// <summary>
    /// Adds the local time elapsed since localStartTime to the server timestamp captured at login.
    /// For example, serverTimeOnLogin 1,000,000 with localStartTime 500 and currentMillis 2,500
    /// gives 1,002,000.
    /// </summary>
    public long currentServerTime
    {
        get { return serverTimeOnLogin + (currentMillis() - localStartTime); }
    }

    /// <summary>
    /// Milliseconds from SupportMethods.GetUtcOriginDate to now in UTC, truncated to a whole long.
    /// </summary>
    public long currentMillis()
    {
        TimeSpan timeSpan = DateTime.UtcNow - SupportMethods.GetUtcOriginDate();
        long currentTime = (long) timeSpan.TotalMilliseconds;

        return currentTime;
    }

    /// <summary>
    /// Turns the millisecond server clock back into a DateTime by adding it to the same origin date
    /// that currentMillis measures from.
    /// </summary>
    DateTime CurrentServerDateTime()
    {
        return SupportMethods.GetUtcOriginDate().AddMilliseconds(currentServerTime);
    }

    /// <summary>
    /// Five days before the current server time, used as the cutoff for counting a login as recent.
    /// </summary>
    public DateTime LoginActiveDateTime()
    {
        return CurrentServerDateTime().AddDays(-5);
    }

    public List<PlayerLeaderboardEntry> guildsLeaderboard { get; set; }
    public List<PlayerLeaderboardEntry> guildsLastLeaderboard { get; set; }

    /// <summary>
    /// A duplicate manager is destroyed immediately and returns before touching shared state. The
    /// order matters: PlayFab's title id is set before LoadPlayerData, and InitializeVariables runs
    /// last, recording localStartTime and wiring photonManager and eventSprites. Only then does
    /// finishedLoading turn true for HasFinishedLoading.
    /// </summary>
    void Start()
    {
        if (singletonManager != null)
        {
            DestroyImmediate(gameObject);
            return;
        }

        singletonManager = this;
        DontDestroyOnLoad(this);
        SetupLogs();
        InitializeTitleData();
        InitializeGPGS();
        InitializeCollections();
        timedEventsSynced = false;
        LoadPlayerData();
        SetupAdjust();
        InitializeVariables();

        finishedLoading = true;

        CustomDebug.Log("Finished PlayerDataManager Start ");
    }

    /// <summary>
    /// The title id must be set before any PlayFab request, and cloud script requests carry the app
    /// version as their client version.
    /// </summary>
    void InitializeTitleData()
    {
        PlayFabSettings.TitleId = GameConfigData.PlayfabTitleId;
        CustomExecuteCloudScriptRequest.ClientVersion = gameVersion;
    }

    /// <summary>
    /// Switches off Unity's logger, so Debug.Log output is dropped from here on.
    /// </summary>
    void SetupLogs()
    {
        if (Debug.unityLogger != null)
        {
            Debug.unityLogger.logEnabled = false;
        }
    }

    /// <summary>
    /// Copies the asset lists into new List instances so that runtime additions or removals do not
    /// change the serialized collections, though the items themselves are still shared references.
    /// Missing collections give empty lists.
    /// </summary>
    void InitializeCollections()
    {
        fullCardCollection = cardCollection != null && cardCollection.cardLibrary != null
            ? new List<RawCardScript>(cardCollection.cardLibrary)
            : new List<RawCardScript>();
        fullHeroCollection = heroCollection != null && heroCollection.cardLibrary != null
            ? new List<RawCardScript>(heroCollection.cardLibrary)
            : new List<RawCardScript>();
        fullCosmeticCollection = allCosmetics != null && allCosmetics.cosmeticCollection != null
            ? new List<CosmeticItem>(allCosmetics.cosmeticCollection)
            : new List<CosmeticItem>();
        fullEventAvailableDecks = new List<PrebuiltDeck>();
        GameStaticData.soundCollection = soundCollection;
    }

    /// <summary>
    /// Registers GameAnalytics.AttributionChangedDelegate before Adjust.start, so attribution
    /// changes reported after startup reach analytics.
    /// </summary>
    void SetupAdjust()
    {
        CustomDebug.Log("Enable Adjust");
        AdjustConfig adjustConfig = new AdjustConfig(adjustAppToken, adjustEnvironment);
        adjustConfig.setLogLevel(adjustLogLevel);
        adjustConfig.setAttributionChangedDelegate(GameAnalytics.AttributionChangedDelegate, "Adjust");
        Adjust.start(adjustConfig);
    }

    /// <summary>
    /// Runs only when GameStaticData.outOfBounds is set and a prefab is assigned. The this != null
    /// test uses Unity's destroyed-object check. The local position is zeroed before SetParent,
    /// which keeps world position by default, so the border object sits at the world origin.
    /// </summary>
    public void SetupBorders()
    {
        if (GameStaticData.outOfBounds)
        {
            if (outOfBoundsPrefab == null)
            {
                return;
            }

            CustomDebug.LogWarning("Setting up out of bounds borders");
            GameObject outOfBounds = Instantiate(outOfBoundsPrefab.Load() as GameObject);
            if (outOfBounds != null && this != null)
            {
                outOfBounds.transform.localPosition = Vector3.zero;
                outOfBounds.transform.SetParent(transform);
            }
        }
    }

    /// <summary>
    /// Runs only once per manager because a non-null proxy skips the body. shopDatabase comes from
    /// InitializeVariables, so this must be called after Start. The proxy gets its player reference
    /// and local shop data before Init.
    /// </summary>
    public void SetupIap()
    {
        CustomDebug.Log("Setup IAP");
        if (inAppPurchase == null)
        {
            inAppPurchase = GetInAppProxy();
            inAppPurchase.playerData = this;
            shopDatabase.InitializeLocalData(inAppPurchase);
            inAppPurchase.Init();
        }
    }

    /// <summary>
    /// The static flag on GameMenuManager stops Google Play Games from being activated again when
    /// another manager instance starts.
    /// </summary>
    void InitializeGPGS()
    {
        if (!GameMenuManager.googleInitialized)
        {
            ActivateGPGS();
            GameMenuManager.googleInitialized = true;
        }
    }

    public void SetupHelpshift()
    {
        CustomDebug.Log("Setup helpshiftManager");
        if (helpshiftManager != null)
        {
            helpshiftManager.Setup();
        }
    }

    public void SetupChatGlobalManager()
    {
        CustomDebug.Log("Setup Chat Global Manager");
        chatGlobalManager.Setup();
    }

    /// <summary>
    /// Creates the runtime containers, the shop database and the analytics object. It also records
    /// localStartTime for currentServerTime. pendingInAppPurchases is kept if something already
    /// filled it. photonManager and eventSprites must be assigned in the inspector.
    /// </summary>
    void InitializeVariables()
    {
        crateContainerIdsToOpen = new List<CrateContainerId>();
        errorInGameRun = CustomError.Undefined;
        notificationQueue = new Queue<IngameNotification>();
        otherPlayersData = new Dictionary<string, PublicPlayerProfileData>();
        localStartTime = currentMillis();
        purchasedDecks = new List<string>();
        customDecks = new List<CardDeck>();
        shopDatabase = new ShopDatabase(this);
        practiceMatchesList = new List<ChatMessageData>();
        logStringGlobal = new List<ChatMessageData>();
        logStringClan = new List<ChatMessageData>();
        inboxMessages = new List<InboxMessageData>();
        gameAnalytics = new GameAnalytics();
        gameAnalytics.playerData = this;
        notMatchWithPlayer = string.Empty;
        if (this.pendingInAppPurchases == null)
        {
            pendingInAppPurchases = new List<InAppPurchaseData>();
        }

        photonManager.SetPlayerDataManager(this);
        eventSprites.SetBundlesManager(bundlesManager);
    }

    /// <summary>
    /// Always creates the Unity IAP implementation.
    /// </summary>
    InAppPurchaseProxy GetInAppProxy()
    {
      
        return new InAppPurchaseUnity();
    }

    /// <summary>
    /// Does nothing when the player has turned notifications off; otherwise it hooks the Firebase
    /// messaging events.
    /// </summary>
    public void SetupFcm()
    {
        if (!GameStaticData.notificationsOn)
        {
            CustomDebug.Log("Notifications disabled!");
            return;
        }

        SetupAndroidFcm();
    }

    void SetupAndroidFcm()
    {
        CustomDebug.Log("SetupAndroidFcm");
        FirebaseMessaging.TokenReceived += OnTokenReceived;
        FirebaseMessaging.MessageReceived += OnMessageReceived;
    }

    /// <summary>
    /// Keeps the token in pushToken before trying to register. If no player id exists yet,
    /// RegisterForPush only logs, and the stored token stays available for a later attempt.
    /// </summary>
    void OnTokenReceived(object sender, TokenReceivedEventArgs token)
    {
        CustomDebug.Log("PlayFab: Received Registration Token: " + token.Token);
        pushToken = token.Token;
        RegisterForPush();
    }

    void OnMessageReceived(object sender, MessageReceivedEventArgs e)
    {
        CustomDebug.Log("PlayFab: Received a new message from: " + e.Message.From);
    }

    void SetupIosFcm()
    {
    }

    /// <summary>
    /// Needs both a PlayFab player id and a push token; without either it logs a warning and sends
    /// nothing. On success, OnPfAndroidReg forwards the same token to Helpshift.
    /// </summary>
    void RegisterForPush()
    {
        if (String.IsNullOrEmpty(this.playFabId))
        {
            CustomDebug.LogWarning("Trying to register for push with no user id");
            return;
        }

        if (String.IsNullOrEmpty(pushToken))
        {
            CustomDebug.LogWarning("Trying to register for push with no push token");
            return;
        }

        AndroidDevicePushNotificationRegistrationRequest req = new AndroidDevicePushNotificationRegistrationRequest();
        req.DeviceToken = pushToken;
        req.SendPushNotificationConfirmation = true;
        req.ConfirmationMessage = "Push notifications registered successfully";
        PlayFabClientAPI.AndroidDevicePushNotificationRegistration(req, OnPfAndroidReg, OnPfFail);
    }

    void OnPfAndroidReg(AndroidDevicePushNotificationRegistrationResult result)
    {
        CustomDebug.Log("PlayFab: Push Registration Successful");
        helpshiftManager.RegisterPush(pushToken);
    }

    void OnPfFail(PlayFabError error)
    {
        CustomDebug.Log("PlayFab: api error: " + error.GenerateErrorReport());
    }

    void OnPfIosReg(RegisterForIOSPushNotificationResult result)
    {
        CustomDebug.Log("PlayFab: Push Registration Successful");
    }

    /// <summary>
    /// Always clears the stored login details, but tells analytics and PlayFab only when a session
    /// is active.
    /// </summary>
    public void Logout()
    {
        GameStaticData.ClearLoginDetails();
        if (IsLoggedIn)
        {
            gameAnalytics.Logout();
            LogoutPlayfab();
        }
    }

    /// <summary>
    /// Reads the server version, the version of the client that last saved the profile, and the
    /// dev-tools and chat-ban flags from userInfo; both flags default to false when absent.
    /// </summary>
    public void UnpackOnlineVersionData()
    {
        CustomDebug.Log("Get online version data");
        serverVersion = OnlineData.GetServerVersion(userInfo);
        playerProfileVersion = OnlineData.GetPlayerGameVersion(userInfo);
        activateDevTools = OnlineData
            .GetPlayerOnlineData<bool>(userInfo, PlayerDataKey.ActivateDevTools, false);
        chatBanned = OnlineData
            .GetPlayerOnlineData<bool>(userInfo, PlayerDataKey.ChatBanned, false);
    }

    /// <summary>
    /// Compares with System.Version, which works component by component, so 1.4.2 is below 1.10.0
    /// and an update is required, unlike a plain string comparison. Both version strings must be
    /// parseable.
    /// </summary>
    public bool CheckUpdateRequired()
    {
        Version gameVersion = new Version(Application.version);
        if (gameVersion < new Version(serverVersion.androidVersion))
        {
            return true;
        }
        else
        {
            return false;
        }
    }

    /// <summary>
    /// True when the profile was last saved by a newer client than the one running.
    /// </summary>
    public bool CheckAccountUserInNewerVersion()
    {
        Version gameVersion = new Version(Application.version);
        if (gameVersion < playerProfileVersion)
        {
            return true;
        }
        else
        {
            return false;
        }
    }

    /// <summary>
    /// Disconnects the global chat client on quit when one exists.
    /// </summary>
    private void OnApplicationQuit()
    {
        if (this == null)
        {
            return;
        }

        if (chatGlobalManager != null && chatGlobalManager.chatClient != null)
        {
            chatGlobalManager.chatClient.Disconnect();
        }
    }

    public bool HasFinishedLoading()
    {
        return finishedLoading;
    }

    /// <summary>
    /// Prepares a session without login: it creates empty bundle data with version 0 if none exists
    /// and starts the bundle manager. Only when that setup calls back does it build the deck (the
    /// given one, or the starter deck), give an empty cosmetics list and invoke the callback.
    /// </summary>
    public void SetTestData(PrebuiltDeck ownDeck, Action callback)
    {
        if (assetBundles == null)
        {
            assetBundles = new AssetBundleDataPlayfab();
            assetBundles.Version = 0;
            assetBundles.bundlesList = new List<AssetBundleData>();
        }

        bundlesManager.Setup(this, null, () =>
        {
            // Started the asset bundles manager. Do one last step.

            if (ownDeck != null)
            {
                currentPlayerDeck = new CardDeck(ownDeck, fullCardCollection);
            }
            else
            {
                currentPlayerDeck = new CardDeck(starterDeck, fullCardCollection);
            }

            ownedCosmetics = new List<CosmeticItem>();

            callback.Invoke();
        });
    }

    #region QUIT

    /// <summary>
    /// Helpshift gets its quit call before the application closes.
    /// </summary>
    public void QuitApplication()
    {
        if (helpshiftManager != null)
        {
            helpshiftManager.QuitApplication();
        }
        
        Application.Quit();
    }

    #endregion
}
