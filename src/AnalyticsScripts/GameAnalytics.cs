/*
 * Sends game events to DeltaDNA, Firebase Analytics and Unity Analytics, and sends selected
 * milestones to Adjust as well. Most public Send methods build typed dictionaries (string, int,
 * bool, float) and pass them to LogAnalyticsEvent. That method turns them into a DeltaDNA
 * GameEvent stamped with the player's score, level and XP. It also merges them into one object
 * dictionary, which LogCustomEvent extends with player id and platform before handing it to
 * Firebase and Unity Analytics. Real-money purchases take their own path that fans out to each
 * backend separately. Adjust attribution that arrives before DeltaDNA has started is held in a
 * static field and replayed from SetupDeltaDna.
 */
using com.adjust.sdk;
using DeltaDNA;
using Firebase.Analytics;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Analytics;

public class GameAnalytics
{
    // Events to track in adjust
    private const string Adjust_realMoneyTransaction = "l8t33y";
    private const string Adjust_registration = "we2p9j";
    private const string Adjust_tutorialStarted = "jwcfmx";
    private const string Adjust_tutorialFinished = "5u6by3";
    private const string Adjust_rankedMatchFinished = "4sxlc2";
    private const string Adjust_campaignFinished = "hud8qz";
    private const string Adjust_campaignStageStarted = "jm1vpj";
    private const string Adjust_joinLodge = "3fv9pl";
    private const string Adjust_timedEventStarted = "mhjhgb";
    private const string Adjust_chosenName = "hfo947";
    private const string Adjust_initiatedCheckout = "iyz34m";
    
    /// <summary>
    /// These three values are passed unchanged to DDNA.Instance.StartSDK in SetupDeltaDna, together
    /// with the user id.
    /// </summary>
    public const string ENVIRONMENT_KEY = "YOUR_DELTADNA_ENVIRONMENT_KEY";
    public const string COLLECT_URL = "https://collect-placeholder.deltadna.net/collect/api";
    public const string ENGAGE_URL = "https://engage-placeholder.deltadna.net";

    /// <summary>
    /// This is static because AttributionChangedDelegate is static and may run before DeltaDNA has
    /// started. In that case the attribution is parked here, and SetupDeltaDna hands it back to the
    /// delegate once the SDK is started. A later attribution overwrites an earlier one, so only the
    /// most recent is kept.
    /// </summary>
    private static AdjustAttribution cachedAdjustAttribution;

    #region Properties
    /// <summary>
    /// CreateDeltaEvent reads this for every DeltaDNA event built through it, and many Send methods
    /// read currency balances from it. It must be assigned before any of those run, otherwise they
    /// throw NullReferenceException.
    /// </summary>
    public PlayerDataManager playerData { get; set; }
    #endregion

    /// <summary>
    /// Starts DeltaDNA first, and then ties Firebase to the user id. The two setups are
    /// independent, so a Firebase that is not yet available does not block DeltaDNA.
    /// </summary>
    public void SetupAnalytics(string gameVersion, string userId, bool newlyCreated)
    {
        CustomDebug.Log("SetupAnalytics with gameVersion " + gameVersion + ", userId " + userId + ", newlyCreated " + newlyCreated);
        SetupDeltaDna(gameVersion, userId, newlyCreated);
        SetupFirebaseAnalytics(userId);
    }

    /// <summary>
    /// If Firebase is not available, this only logs a warning and returns. Firebase events then
    /// carry no user id until this method is called again after Firebase becomes available.
    /// </summary>
    public void SetupFirebaseAnalytics(string userId)
    {
        if (!FirebaseDataManager.isFirebaseAvailable)
        {
            CustomDebug.LogWarning("SetupFirebaseAnalytics failed because firebase not available");
            return;
        }

        Firebase.Analytics.FirebaseAnalytics.SetUserId(userId);
    }

    /// <summary>
    /// The logging level and ClientVersion are set before StartSDK so that they apply to the
    /// session being started. newlyCreated is only written to the log here and has no other effect.
    /// </summary>
    public void SetupDeltaDna(string gameVersion, string userId, bool newlyCreated)
    {
        CustomDebug.Log("SetupDeltaDna with gameVersion " + gameVersion + ", userId " + userId + ", newlyCreated " + newlyCreated);

        DDNA.Instance.SetLoggingLevel(DeltaDNA.Logger.Level.ERROR);
        DDNA.Instance.ClientVersion = gameVersion;
        // The attribution replay below must come after this call. AttributionChangedDelegate
        // checks HasStarted, and if the SDK is not running yet it just re-caches the attribution
        // instead of recording it.
        DDNA.Instance.StartSDK(ENVIRONMENT_KEY, COLLECT_URL, ENGAGE_URL, userId);

        // For some reason Adjust attribution changed is not being logged so logging it ourselves!
        if (cachedAdjustAttribution != null)
        {
            AttributionChangedDelegate(cachedAdjustAttribution);
        }
    }

    /// <summary>
    /// Only touches DeltaDNA: the SDK is stopped, then its stored data is cleared. Firebase, Unity
    /// Analytics and Adjust are left as they are, and a new SetupDeltaDna is needed before DeltaDNA
    /// records again.
    /// </summary>
    public void Logout()
    {
        DDNA.Instance.StopSDK();
        DDNA.Instance.ClearPersistentData();
    }

    /// <summary>
    /// Like the other simple milestone senders, this records the named event through
    /// LogAnalyticsEvent (DeltaDNA, Firebase, Unity) and then tracks the matching Adjust token.
    /// </summary>
    public void SendTutorialStarted()
    {
        LogAnalyticsEvent("tutorialStarted");
        Adjust.trackEvent(new AdjustEvent(Adjust_tutorialStarted));
    }

    public void SendTutorialFinished()
    {
        LogAnalyticsEvent("tutorialFinished");
        Adjust.trackEvent(new AdjustEvent(Adjust_tutorialFinished));
    }

    public void SendCampaignFinished()
    {
        LogAnalyticsEvent("campaignFinished");
        Adjust.trackEvent(new AdjustEvent(Adjust_campaignFinished));
    }

    /// <summary>
    /// Reached only through SaveMatchStartInAnalytics for campaign matches. It reads
    /// matchData.playerRawBattleData.deckWarlord, so both must be non-null. The stage number is
    /// supplied by the caller rather than read from matchData.
    /// </summary>
    private void SendCampaignStageStarted(int campaignStage, MatchData matchData)
    {
        Dictionary<string, string> stringData = new Dictionary<string, string>()
        {
            {"playerWarlord", matchData.playerRawBattleData.deckWarlord.uniqueId }
        };


        Dictionary<string, int> intData = new Dictionary<string, int>()
        {
            {"campaignStage", campaignStage }
        };

        LogAnalyticsEvent("campaignStageStarted", stringData, intData);
        Adjust.trackEvent(new AdjustEvent(Adjust_campaignStageStarted));
    }

    /// <summary>
    /// Records stage number and result through the shared path, but sends nothing to Adjust, unlike
    /// the stage-start event.
    /// </summary>
    private void SendCampaignStageFinished(int campaignStage, BattleResult battleResult)
    {
        Dictionary<string, string> stringData = new Dictionary<string, string>()
        {
            {"battleResult", battleResult.ToString()}
        };

        Dictionary<string, int> intData = new Dictionary<string, int>()
        {
            { "campaignStage", campaignStage }
        };

        LogAnalyticsEvent("campaignStageFinished", stringData, intData);
    }

    /// <summary>
    /// Builds the event by hand instead of through LogAnalyticsEvent, but takes the same two steps:
    /// DeltaDNA, then Firebase and Unity. Each reward gets its own numbered key, so three rewards
    /// produce itemInCrate0, itemInCrate1 and itemInCrate2 with itemsCount 3. An empty list sends
    /// only the balances with itemsCount 0.
    /// </summary>
    public void SendOpenCrate(List<ObtainableItemReward> rewards)
    {
        Dictionary<string, string> stringData = new Dictionary<string, string>();
        for (int i = 0; i < rewards.Count; ++i)
        {
            stringData.Add("itemInCrate" + i, rewards[i].originalItem.uniqueId);
        }

        Dictionary<string, int> intData = new Dictionary<string, int>()
        {
            { "userCoins", playerData.playerCoins },
            { "userGems", playerData.playerGems },
            { "userTickets", playerData.playerTickets },
            { "itemsCount", rewards.Count }
        };

        string eventName = "openCrate";
        GameEvent deltaEvent = CreateDeltaEvent(eventName, stringData, intData);
        DDNA.Instance.RecordEvent(deltaEvent);

        // Unity and Firebase
        Dictionary<string, object> logEventData = CreateEventData(stringData, intData);
        LogCustomEvent(eventName, logEventData);
    }

    /// <summary>
    /// The achievement is sent by its ToString form, and the claimed rank is taken from
    /// currentRank.
    /// </summary>
    public void SendAchievementClaimedEvent(AchievementProgress achievementProgress)
    {
        Dictionary<string, string> stringData = new Dictionary<string, string>()
        {
            { "achievement", achievementProgress.achievement.ToString() }
        };

        Dictionary<string, int> intData = new Dictionary<string, int>()
        {
            { "achivementRank", achievementProgress.currentRank }
        };

        LogAnalyticsEvent("achievementClaimed", stringData, intData);
    }

    public void SendClaimLoginBonus()
    {
        LogAnalyticsEvent("claimLogin");
    }

    public void SendClaimQuest()
    {
        LogAnalyticsEvent("claimQuest");
    }

    /// <summary>
    /// The level goes out as a string, so level 12 is sent as "12" under levelUpName and has no
    /// numeric field.
    /// </summary>
    public void SendClaimLevelUp(int newLevel)
    {
        Dictionary<string, string> stringData = new Dictionary<string, string>()
        {
            {"levelUpName", newLevel.ToString() }
        };


        LogAnalyticsEvent("levelUp", stringData);
    }

    /// <summary>
    /// Sends both the id and the display name of the lodge, then the Adjust join token.
    /// </summary>
    public void SendJoinLodge(string lodgeId, string lodgeName)
    {
        Dictionary<string, string> stringData = new Dictionary<string, string>()
        {
            {"lodgeId", lodgeId },
            {"lodgeName", lodgeName }
        };


        LogAnalyticsEvent("joinLodge", stringData);
        Adjust.trackEvent(new AdjustEvent(Adjust_joinLodge));
    }

    public void SendLeaveLodge()
    {
    }

    /// <summary>
    /// The blocked player's id is sent under the same opponentId key that match events use.
    /// </summary>
    public void SendBlockUser(string playfabIdBlocked)
    {
        Dictionary<string, string> stringData = new Dictionary<string, string>()
        {
            {"opponentId", playfabIdBlocked }
        };

        LogAnalyticsEvent("blockPlayer", stringData);
    }

    /// <summary>
    /// The reported message text is sent in full as the chatMessage parameter.
    /// </summary>
    public void SendReportMessage(string playfabIdReported, string messageReported)
    {
        Dictionary<string, string> stringData = new Dictionary<string, string>()
        {
            {"opponentId", playfabIdReported },
            {"chatMessage", messageReported }
        };

        LogAnalyticsEvent("reportMessage", stringData);
    }

    /// <summary>
    /// Picks the start event by match type. Campaign matches take the stage from
    /// playerData.tipsData.campaignStageIndex, tutorials send only the tutorial milestone, and the
    /// listed other types all share battleStarted. Any MatchType not listed here sends nothing.
    /// </summary>
    public void SaveMatchStartInAnalytics(MatchData matchData)
    {
        switch (matchData.matchType)
        {
            case MatchType.Campaign:
                SendCampaignStageStarted(playerData.tipsData.campaignStageIndex, matchData);
                break;
            case MatchType.Tutorial:
                SendTutorialStarted();
                break;
            case MatchType.Ranked:
            case MatchType.RankedBot:
            case MatchType.PracticeOffline:
            case MatchType.EventAI:
            case MatchType.Practice:
            case MatchType.ClosedDeck:
            case MatchType.ClosedDeckBot:
            case MatchType.TutorialReplay:
            case MatchType.Duel:
            case MatchType.Unranked:
            case MatchType.UnrankedBot:
                SendStartBattle(matchData);
                break;

        }
    }

    /// <summary>
    /// No int data is passed, so the null slot is skipped. matchWon is derived from battleWinner:
    /// it is true only for BattleWinner.Player, so a draw or enemy win gives false. The Adjust
    /// match token is gated on pvpMatch alone, not on matchType.
    /// </summary>
    public void SendMatchResultGA(MatchType matchType, BattleWinner battleWinner, bool pvpMatch, BattleResult battleResult, float duration, DeckAndWarlordData playerRawBattleData,
        DeckAndWarlordData enemyRawBattleData, string opponentPlayfabID)
    {
        CustomDebug.Log("MatchResult to analytics. matchType " + matchType + ", result " + battleResult.ToString());

        Dictionary<string, string> stringData = new Dictionary<string, string>()
        {
            {"matchType", matchType.ToString()},
            {"battleResult", battleResult.ToString() },
            {"playerWarlord", playerRawBattleData.deckWarlord.uniqueId },
            {"enemyWarlord", enemyRawBattleData.deckWarlord.uniqueId },
            {"opponentId", opponentPlayfabID},
            {"battleWinner", battleWinner.ToString() }
        };

        Dictionary<string, bool> boolData = new Dictionary<string, bool>()
        {
            { "pvpMatch", pvpMatch },
            { "matchWon", battleWinner == BattleWinner.Player }
        };

        Dictionary<string, float> floatData = new Dictionary<string, float>()
        {
            {"duration", duration }
        };


        LogAnalyticsEvent("matchFinished", stringData, null, boolData, floatData);

        if (pvpMatch)
        {
            Adjust.trackEvent(new AdjustEvent(Adjust_rankedMatchFinished));
        }
    }

    /// <summary>
    /// Also called directly by SaveMatchStartInAnalytics for every non-campaign, non-tutorial match
    /// type it lists. A null opponentId stays in the DeltaDNA data, and LogFirebaseEvent drops it
    /// for Firebase.
    /// </summary>
    public void SendStartBattle(MatchData matchData)
    {
        CustomDebug.Log("SendStartBattle to analytics");
        
        Dictionary<string, string> stringData = new Dictionary<string, string>
        {
            {"playMode", matchData.playMode.ToString()},
            {"matchType", matchData.matchType.ToString()},
            {"playerWarlord", matchData.playerRawBattleData.deckWarlord.uniqueId },
            {"opponentId", matchData.opponentId }
        };

        LogAnalyticsEvent("battleStarted", stringData);
    }
    /// <summary>
    /// Records the ticket cost together with the balances read from playerData. These may already
    /// reflect the payment, depending on when the caller invokes this.
    /// </summary>
    public void SendEventStarted(string timedEventId, int ticketsPaid)
    {
        Dictionary<string, string> stringData = new Dictionary<string, string>()
        {
            { "timedEventId", timedEventId }
        };

        Dictionary<string, int> intData = new Dictionary<string, int>()
        {
            { "userCoins", playerData.playerCoins },
            { "userTickets", playerData.playerTickets },
            { "ticketsPaid", ticketsPaid }
        };

        LogAnalyticsEvent("eventStarted", stringData, intData);
        Adjust.trackEvent(new AdjustEvent(Adjust_timedEventStarted));
    }

    /// <summary>
    /// Besides the run's win count, this sends lifetime figures taken from playerData: arenaMaxWins
    /// as eventMaxWins and arenaRuns as eventRuns.
    /// </summary>
    public void SendEventCompleted(string timedEventId, string sealedDeckId, int winsCount)
    {
        CustomDebug.Log("Send Event Completed to analytics");

        Dictionary<string, string> stringData = new Dictionary<string, string>()
        {
            { "timedEventId", timedEventId },
            { "sealedDeckId", sealedDeckId }
        };

        Dictionary<string, int> intData = new Dictionary<string, int>()
        {
            { "winsCount", winsCount },
            { "userTickets", playerData.playerTickets },
            { "eventMaxWins", playerData.arenaMaxWins },
            { "eventRuns", playerData.arenaRuns }
        };


        LogAnalyticsEvent("timedEventCompleted", stringData, intData);
    }

    /// <summary>
    /// The single ShopTabType value fills all three shop keys, so each one holds the same enum
    /// name.
    /// </summary>
    public void SendEnterStore(ShopTabType shopType)
    {
        Dictionary<string, string> stringData = new Dictionary<string, string>()
        {
            {"shopID", shopType.ToString() },
            {"shopType", shopType.ToString() },
            {"shopName", shopType.ToString() }
        };

        Dictionary<string, int> intData = new Dictionary<string, int>()
        {
            { "userCoins", playerData.playerCoins },
            { "userGems", playerData.playerGems },
            { "userTickets", playerData.playerTickets }
        };

        LogAnalyticsEvent("shopEntered", stringData, intData);
    }

    /// <summary>
    /// coinsCost is whatever the caller passes, and the balances are read from playerData at call
    /// time.
    /// </summary>
    public void SendCoinsPurchase(int coinsCost, string purchasedItem)
    {
        Dictionary<string, string> stringData = new Dictionary<string, string>()
        {
            { "purchasedItem", purchasedItem }
        };

        Dictionary<string, int> intData = new Dictionary<string, int>()
        {
            { "coinsCost", coinsCost },
            { "userCoins", playerData.playerCoins },
            { "userGems", playerData.playerGems },
            { "userTickets", playerData.playerTickets }
        };


        LogAnalyticsEvent("purchaseInCoins", stringData, intData);
    }

    /// <summary>
    /// A null or empty transactedItem is reported as "Bulk items". saleTransaction depends only on
    /// the sign of gemsAmount: 50 gives true, while -50 or 0 gives false. bulkTransaction is passed
    /// through as given.
    /// </summary>
    public void SendGemsTransaction(int gemsAmount, int gemsLeft, bool bulkTransaction, string transactedItem)
    {
        string purchased = string.IsNullOrEmpty(transactedItem) ? "Bulk items" : transactedItem;

        Dictionary<string, string> stringData = new Dictionary<string, string>()
        {
            { "purchasedItem", purchased }
        };

        Dictionary<string, int> intData = new Dictionary<string, int>()
        { 
            { "gemsAmount", gemsAmount },
            { "userCoins", playerData.playerCoins },
            { "userGems", playerData.playerGems },
            { "userTickets", playerData.playerTickets }
        };

        Dictionary<string, bool> boolData = new Dictionary<string, bool>()
        { 
            { "saleTransaction", gemsAmount > 0 },
            { "bulkTransaction", bulkTransaction }
        };

        LogAnalyticsEvent("gemsTransaction", stringData, intData, boolData);
    }

    /// <summary>
    /// Returns early when either the shop item or its in-app item is missing. Any exception after
    /// that point, for example from a null itemData, is caught and only its message is logged.
    /// </summary>
    public void SendInitiateCheckout(ShopItemInstance shopItem)
    {
        if (shopItem == null || shopItem.inAppItem == null)
        {
            CustomDebug.LogError("Can't record analytics event for IAP. Missing in app item info");
            return;
        }

        CustomDebug.Log("Send initiated IAP event to analytics");
        try
        {
            string purchasedItem = shopItem.itemData.storeId;

            Dictionary<string, string> stringData = new Dictionary<string, string>()
            {
                { "initiateCheckout", purchasedItem }
            };

            LogAnalyticsEvent("initiateCheckout", stringData);
            Adjust.trackEvent(new AdjustEvent(Adjust_initiatedCheckout));
        }
        catch (Exception e)
        {
            CustomDebug.LogError(e.Message);
        }
    }

    /// <summary>
    /// Guards the same two references as SendInitiateCheckout. Everything after the guard runs in
    /// one try, so a price that fails to parse throws before any backend is called and nothing is
    /// recorded.
    /// </summary>
    public void SendRealPurchase(ShopItemInstance shopItem, InAppPurchaseData inAppData)
    {
        if (shopItem == null || shopItem.inAppItem == null)
        {
            CustomDebug.LogError("Can't record analytics event for IAP. Missing in app item info");
            return;
        }

        CustomDebug.Log("Send IAP event to analytics");
        try
        {
            string purchasedItem = shopItem.itemData.storeId;
            string currency = shopItem.inAppItem.CurrencyCode;
            // The same price string is parsed twice. The double feeds Adjust and Firebase, and the
            // decimal feeds Unity Analytics and the integer conversion below.
            double realPrice = double.Parse(shopItem.inAppItem.PriceValue);
            decimal decimalPrice = decimal.Parse(shopItem.inAppItem.PriceValue);
            // DeltaDNA's helper turns the decimal price into an integer amount for the given
            // currency. That integer is what both the DeltaDNA transaction and the
            // realCurrencyAmount field of the custom event receive.
            int intPrice = Product<Product>.ConvertCurrency(currency, decimalPrice);

            CustomDebug.Log("Logging RM purchase with purchasedItem " + purchasedItem + ", intPrice " + intPrice +", decimalPrice "  + decimalPrice + " currency " + currency);

            // Order matters for failures. The DeltaDNA, Adjust and Firebase recorders catch their
            // own exceptions, but the Unity and custom recorders do not, so a throw there skips
            // the calls after it. inAppData is dereferenced only when the Firebase call's
            // arguments are built.
            RecordIapDelta(purchasedItem, shopItem, currency, intPrice);
            RecordIapAdjust(realPrice, currency);
            RecordIapUnityAnalytics(purchasedItem, decimalPrice, currency);
            RecordIapCustom(purchasedItem, shopItem, currency, intPrice);
            RecordIapFirebase(realPrice, currency, inAppData.transactionIdentifier);
        }
        catch (Exception e)
        {
            CustomDebug.LogError(e.Message);
        }
    }

    /// <summary>
    /// Hands Unity Analytics the decimal price and currency code directly, with no conversion.
    /// </summary>
    private void RecordIapUnityAnalytics(string purchasedItem, decimal decimalPrice, string currency)
    {
        Analytics.Transaction(purchasedItem, decimalPrice, currency);
    }

    /// <summary>
    /// The transaction is named after the item and typed PURCHASE. It records one unit of the item,
    /// tagged with its category, as received, and the integer real-currency amount as spent.
    /// </summary>
    private void RecordIapDelta(string purchasedItem, ShopItemInstance shopItem, string currency, int intPrice)
    {
        try
        {
            var transaction = new DeltaDNA.Transaction(
                purchasedItem,
                "PURCHASE",
                new Product()
                    .AddItem(purchasedItem, shopItem.itemData.itemCategory.ToString(), 1),
                new Product()
                    .SetRealCurrency(currency, intPrice));

            DDNA.Instance.RecordEvent(transaction);
        }
        catch (Exception e)
        {
            CustomDebug.LogError(e.Message);
        }
    }

    /// <summary>
    /// Revenue is given to Adjust as the parsed double price with the store currency code.
    /// </summary>
    private void RecordIapAdjust(double realPrice, string currency)
    {
        try
        {
            AdjustEvent adjustEvent = new AdjustEvent(Adjust_realMoneyTransaction);
            adjustEvent.setRevenue(realPrice, currency);
            Adjust.trackEvent(adjustEvent);
        }
        catch (Exception e)
        {
            CustomDebug.LogError(e.Message);
        }
    }
    
    /// <summary>
    /// A custom realMoneyTransaction event sent through the shared path, so it also reaches
    /// Firebase and Unity. normalizedPrice comes from itemData.moneyPrice, while realCurrencyAmount
    /// carries the converted store price.
    /// </summary>
    private void RecordIapCustom(string purchasedItem, ShopItemInstance shopItem, string currency, int intPrice)
    {
        Dictionary<string, string> stringData = new Dictionary<string, string>()
        {
            { "purchasedItem", purchasedItem },
            { "inAppPurchaseId", shopItem.itemData.inAppPurchaseId },
            { "itemType", shopItem.itemData.itemCategory.ToString() },
            { "realCurrencyType", currency }
        };

        Dictionary<string, int> intData = new Dictionary<string, int>()
        {
            { "userCoins", playerData.playerCoins },
            { "userGems", playerData.playerGems },
            { "userTickets", playerData.playerTickets },
            { "realCurrencyAmount", intPrice }
        };

        Dictionary<string, float> floatData = new Dictionary<string, float>()
        {
            { "normalizedPrice", shopItem.itemData.moneyPrice }
        };

        LogAnalyticsEvent("realMoneyTransaction", stringData, intData, null, floatData);
    }

    /// <summary>
    /// Logs Firebase's standard ecommerce purchase event, with each parameter added only when it
    /// has a value. A price of 0 with currency "USD" sends only CURRENCY, and an empty currency
    /// with price 4.99 sends only VALUE.
    /// </summary>
    private void RecordIapFirebase(double realPrice, string currency, string transactionIdentifier)
    {
        if (!FirebaseDataManager.isFirebaseAvailable)
        {
            CustomDebug.LogWarning("Can't log IAP because Firebase isn't yet available");
            return;
        }

        try
        {
            CustomDebug.Log("Record firebase purchase with realPrice " + realPrice + ", currency " + currency);
            List<Parameter> parameters = new List<Parameter>();

            if (realPrice > 0)
            {
                parameters.Add(new Parameter("VALUE", realPrice));
            }

            if (!string.IsNullOrEmpty(currency))
            {
                parameters.Add(new Parameter("CURRENCY", currency));
            }

            FirebaseAnalytics.LogEvent(FirebaseAnalytics.EventEcommercePurchase, parameters.ToArray());
        }
        catch (Exception e)
        {
            CustomDebug.LogError(e.Message);
        }
    }

    /// <summary>
    /// Both successful and failed redemptions go out under the same event name, told apart by the
    /// successfulCoupon flag.
    /// </summary>
    public void SendRedeemCoupon(string couponCode, bool successful)
    {
        Dictionary<string, string> stringData = new Dictionary<string, string>()
        {
            {"couponCode", couponCode }
        };

        Dictionary<string, int> intData = new Dictionary<string, int>()
        {
            { "userCoins", playerData.playerCoins },
            { "userGems", playerData.playerGems },
            { "userTickets", playerData.playerTickets }
        };

        Dictionary<string, bool> boolData = new Dictionary<string, bool>()
        {
            { "successfulCoupon", successful }
        };


        LogAnalyticsEvent("redeemCoupon", stringData, intData, boolData);
    }

    /// <summary>
    /// Marks the name actually chosen and also tracks the Adjust name token. SendChooseNameAttempt
    /// sends the same data without Adjust.
    /// </summary>
    public void SendChosenName(string playerName)
    {
        Dictionary<string, string> stringData = new Dictionary<string, string>()
        {
            {"playerName", playerName }
        };


        LogAnalyticsEvent("chosenName", stringData);
        Adjust.trackEvent(new AdjustEvent(Adjust_chosenName));
    }

    public void SendChooseNameAttempt(string playerName)
    {
        Dictionary<string, string> stringData = new Dictionary<string, string>()
        {
            {"playerName", playerName }
        };


        LogAnalyticsEvent("chooseNameAttempt", stringData);
    }

    /// <summary>
    /// Reports each attempt with the running count supplied by the caller. Only
    /// SendRegistrationSuccessful also tracks the Adjust registration token.
    /// </summary>
    public void SendRegistrationAttempt(string playerName, int attemptsCount)
    {
        Dictionary<string, string> stringData = new Dictionary<string, string>()
        {
            {"playerName", playerName }
        };

        Dictionary<string, int> intData = new Dictionary<string, int>()
        {
            {"attemptsCount", attemptsCount }
        };

        LogAnalyticsEvent("registrationAttempt", stringData, intData);
    }

    public void SendRegistrationSuccessful(string playerName, int attemptsCount)
    {
        Dictionary<string, string> stringData = new Dictionary<string, string>()
        {
            {"playerName", playerName }
        };

        Dictionary<string, int> intData = new Dictionary<string, int>()
        {
            {"attemptsCount", attemptsCount }
        };


        LogAnalyticsEvent("playerRegistration", stringData, intData);
        Adjust.trackEvent(new AdjustEvent(Adjust_registration));
    }

    public void SendMatchCancelled(string opponentID, bool matchStarted, string uiState)
    {
    }

    /// <summary>
    /// Static, so it works without an instance or playerData. A null attribution is logged and
    /// dropped. If DeltaDNA has not started, the attribution is cached for SetupDeltaDna. Otherwise
    /// its fields are sent as one adjustAttribution event built directly, not through
    /// CreateDeltaEvent, so it carries no score, level or XP parameters.
    /// </summary>
    public static void AttributionChangedDelegate(AdjustAttribution attribution)
    {
        CustomDebug.Log("Attribution changed");

        if (attribution == null)
        {
            CustomDebug.LogError("attribution = null");
            return;
        }

        if (!DDNA.Instance.HasStarted)
        {
            CustomDebug.LogError("DDNA not yet started");
            cachedAdjustAttribution = attribution;
            return;
        }

        Dictionary<string, string> stringData = new Dictionary<string, string>()
        {
            { "acquisitionChannel", attribution.network + "::" + attribution.campaign },
            { "adjAttrAdgroup", attribution.adgroup },
            { "adjAttrCampaign", attribution.campaign },
            { "adjAttrCreative", attribution.creative },
            { "adjAttrNetwork", attribution.network },
            { "adjAttrTrackerName", attribution.trackerName },
            { "adjAttrTrackerToken", attribution.trackerToken }
        };

        GameEvent attributionEvent = new GameEvent("adjustAttribution");
        if (stringData != null)
        {
            foreach (KeyValuePair<string, string> item in stringData)
            {
                attributionEvent.AddParam(item.Key, item.Value);
            }
        }
        DDNA.Instance.RecordEvent(attributionEvent);
    }

    #region Private Methods
    /// <summary>
    /// Adds player_id and platform to every event that reaches Firebase and Unity. These Add calls
    /// sit outside the try, so an eventData that already has either key throws ArgumentException to
    /// the caller. Firebase is logged before Unity inside one try, so a Firebase exception also
    /// skips Unity.
    /// </summary>
    private void LogCustomEvent(string eventName, Dictionary<string, object> eventData = null)
    {
        if (eventData == null)
        {
            eventData = new Dictionary<string, object>();
        }

        // The player id comes from PlayerDataManager.singletonManager, not from the playerData
        // property, so that singleton must exist.
        eventData.Add("player_id", PlayerDataManager.singletonManager.playFabId);
        eventData.Add("platform", Application.platform.ToString());

        try
        {
            LogFirebaseEvent(eventName, eventData);
            Analytics.CustomEvent(eventName, eventData);
        }
        catch(Exception e)
        {
            CustomDebug.LogError(e.Message);
        }
    }

    /// <summary>
    /// Skips the event entirely when Firebase is unavailable. Every non-null value is sent as its
    /// string form, so an int 42 becomes "42" and a bool becomes "True". Null values such as a
    /// missing opponentId are left out.
    /// </summary>
    private void LogFirebaseEvent(string eventName, Dictionary<string, object> eventData)
    {
        CustomDebug.Log("Trying to log firebase event " + eventName);
        if (!FirebaseDataManager.isFirebaseAvailable)
        {
            CustomDebug.LogWarning("Can't log event because Firebase isn't yet available " + eventName);
            return;
        }

        List<Parameter> parameters = new List<Parameter>();

        foreach (var pair in eventData)
        {
            if (pair.Value != null)
            {
                parameters.Add(new Parameter(pair.Key, pair.Value.ToString()));
            }
        }

        FirebaseAnalytics.LogEvent(eventName, parameters.ToArray());
    }

    /// <summary>
    /// This is the common route for events. It builds and records the DeltaDNA event first, then
    /// builds a separate merged dictionary for Firebase and Unity. Any group left null is simply
    /// omitted from both.
    /// </summary>
    private void LogAnalyticsEvent(string eventName, Dictionary<string, string> eventStringData = null,
        Dictionary<string, int> eventIntData = null, Dictionary<string, bool> eventBoolData = null, Dictionary<string, float> eventFloatData = null)
    {
        GameEvent deltaEvent = CreateDeltaEvent(eventName, eventStringData, eventIntData, eventBoolData, eventFloatData);
        DDNA.Instance.RecordEvent(deltaEvent);

        Dictionary<string, object> logEventData = CreateEventData(eventStringData, eventIntData, eventBoolData, eventFloatData);
        LogCustomEvent(eventName, logEventData);
    }

    /// <summary>
    /// Every event built here starts with userScore, userLevel and userXP from playerData, followed
    /// by the string, int, bool and float groups in that order. These three player fields go only
    /// to DeltaDNA, not to Firebase or Unity.
    /// </summary>
    private GameEvent CreateDeltaEvent(string eventName, Dictionary<string, string> eventStringData,
        Dictionary<string, int> eventIntData = null, Dictionary<string, bool> eventBoolData = null, Dictionary<string, float> eventFloatData = null)
    {
        GameEvent deltaEvent = new GameEvent(eventName);

        deltaEvent.AddParam("userScore", playerData.currentEloRating);
        deltaEvent.AddParam("userLevel", playerData.currentLevel);
        deltaEvent.AddParam("userXP", playerData.currentXp);

        if (eventStringData != null)
        {
            foreach (var item in eventStringData)
            {
                deltaEvent.AddParam(item.Key, item.Value);
            }
        }

        if (eventIntData != null)
        {
            foreach (var item in eventIntData)
            {
                deltaEvent.AddParam(item.Key, item.Value);
            }
        }

        if (eventBoolData != null)
        {
            foreach (var item in eventBoolData)
            {
                deltaEvent.AddParam(item.Key, item.Value);
            }
        }

        if (eventFloatData != null)
        {
            foreach (var item in eventFloatData)
            {
                deltaEvent.AddParam(item.Key, item.Value);
            }
        }

        return deltaEvent;
    }

    /// <summary>
    /// Merges the four typed groups into one dictionary with Dictionary.Add. A key that appears in
    /// two groups, or one already present, throws ArgumentException, so keys must be unique across
    /// all groups of an event. The result starts empty when all groups are null.
    /// </summary>
    private Dictionary<string, object> CreateEventData(Dictionary<string, string> eventStringData,
        Dictionary<string, int> eventIntData = null, Dictionary<string, bool> eventBoolData = null, Dictionary<string, float> eventFloatData = null)
    {
        Dictionary<string, object> eventData = new Dictionary<string, object>();

        if (eventStringData != null)
        {
            foreach (var item in eventStringData)
            {
                eventData.Add(item.Key, item.Value);
            }
        }

        if (eventIntData != null)
        {
            foreach (var item in eventIntData)
            {
                eventData.Add(item.Key, item.Value);
            }
        }

        if (eventBoolData != null)
        {
            foreach (var item in eventBoolData)
            {
                eventData.Add(item.Key, item.Value);
            }
        }

        if (eventFloatData != null)
        {
            foreach (var item in eventFloatData)
            {
                eventData.Add(item.Key, item.Value);
            }
        }

        return eventData;
    }
    #endregion
}
