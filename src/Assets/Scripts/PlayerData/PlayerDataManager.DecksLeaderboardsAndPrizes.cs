/*
 * Manages the player's friend list, prebuilt event decks and uploaded custom decks, shop and
 * in-app purchase downloads, PlayFab leaderboards, local reminder notifications and server-side
 * prize claims. Most network methods return at once and report later through callbacks. Each
 * response handler first checks whether this component has been destroyed (Unity's overloaded null
 * comparison on `this`) and only then calls the caller's callback, usually with false or null on
 * failure. Claim methods ask the server to apply a reward, replace local copies (playerSeason,
 * userPromotionList, achievementsData, daily counters) from the returned JSON, and pass the
 * granted items on.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PlayFab;
using PlayFab.ClientModels;
using PlayFab.Json;
using UnityEngine;
using Random = UnityEngine.Random;

public partial class PlayerDataManager : MonoBehaviour
{
    /// <summary>
    /// Removes the friend locally first, so the upload that follows carries the shortened list,
    /// then refreshes the chat status list. If the friend is not in the list, the upload and
    /// refresh still run.
    /// </summary>
    public void DeleteFriendFromList(Friend friendToDelete)
    {
        friendsData.friendList.Remove(friendToDelete);
        UploadOnlineFriendsData();
        chatGlobalManager.RefreshFriendsStatusList();
    }

    /// <summary>
    /// Does nothing while logged out, so a change made offline is not sent by this call. The whole
    /// friendsData object is sent as one JSON string under the "FriendsData" key, replacing the
    /// stored copy rather than patching it.
    /// </summary>
    public void UploadOnlineFriendsData()
    {
        if (!IsLoggedIn)
            return;

        Dictionary<string, string> serializedDatas = new Dictionary<string, string>();

        string serializedFriendsData = JsonWrapper.SerializeObject(friendsData);

        CustomDebug.Log("Uploading serializedFriendsData: " + serializedFriendsData);

        serializedDatas.Add("FriendsData", serializedFriendsData);

        UpdateOnlineUserData(serializedDatas);
    }

    /// <summary>
    /// Sends the deck as a JSON string with the player's id to the validatePlayerDeck cloud script
    /// and reports the server's verdict. The callback gets false when the call fails, when the
    /// result or its FunctionResult is missing, or when the response has no "Success" key.
    /// </summary>
    public void ValidatePlayerDeck(string playerPlayfabId, object deck, Action<bool> callback)
    {
        object cloudscriptHandlerParams =
            new ValidatePlayerDeckHandlerParams(playerPlayfabId, JsonWrapper.SerializeObject(deck));
        cloudscriptHandler.ExecuteCustomCloudscript(CloudHandle.validatePlayerDeck, cloudscriptHandlerParams,
            result =>
            {
                // The response can arrive after this component has been destroyed, and Unity then
                // makes `this == null` true, so the callback is skipped entirely.
                if (this == null)
                    return;

                bool success = false;

                if (result != null && result.FunctionResult != null)
                {
                    // A direct cast, so a FunctionResult that is not a JSON object throws instead
                    // of yielding null.
                    PlayFab.Json.JsonObject jsonResult = ((PlayFab.Json.JsonObject) result.FunctionResult);

                    if (jsonResult != null)
                    {
                        object resultValue;
                        // When the key is absent, TryGetValue leaves resultValue null and success
                        // stays false.
                        jsonResult.TryGetValue("Success", out resultValue);
                        // The value is serialized back to JSON text and then deserialized as bool,
                        // which turns the loosely typed JSON value into a real bool.
                        if (resultValue != null)
                            success = JsonWrapper.DeserializeObject<bool>(
                                JsonWrapper
                                        .SerializeObject(
                                            resultValue)
                                    .ToString());
                    }
                }

                CustomDebug.Log("Validate Deck? " + success);
                if (callback != null)
                    callback(success);
            }, () =>
            {
                if (callback != null)
                    callback(false);
            });
    }

    /// <summary>
    /// Any PlayerDeckId other than the empty string counts as a chosen deck, and a null id counts
    /// too.
    /// </summary>
    public bool IsClosedDeckChosen()
    {
        return playerEventData.PlayerDeckId != string.Empty;
    }

    public bool IsArenaPromoActive()
    {
        return activePromotions.Contains(Promotions.FreeArena.ToString());
    }

    /// <summary>
    /// Both conditions must hold: the FreeArena promotion must be in activePromotions, compared by
    /// its enum name, and today's arena allowance must not be used yet.
    /// </summary>
    public bool IsFreeArenaAvailable()
    {
        CustomDebug.Log("IsFreeArenaAvailable? arenaPromoActive = " + IsArenaPromoActive() + ", freeArenaUsed " +
                        dailyLimits.ArenaUsed);
        return !dailyLimits.ArenaUsed && IsArenaPromoActive();
    }

    /// <summary>
    /// True only when the shop has at least one daily item and today's DailyDeal flag is not set; a
    /// null daily item list gives false.
    /// </summary>
    public bool IsDailyDealAvailable()
    {
        bool dailyDealAvailable = shopDatabase.dailyItems != null && shopDatabase.dailyItems.Count > 0 &&
                                  !dailyLimits.DailyDeal;

        CustomDebug.Log("dailyDealAvailable? " + dailyDealAvailable + "; shopDatabase.dailyItems != null" +
                        (shopDatabase.dailyItems != null) +
                        ", dailyDealUsed " + dailyLimits.DailyDeal);
        return dailyDealAvailable;
    }

    /// <summary>
    /// Appends each id followed by "; ", so ids A and B give "A; B; " with a trailing separator. A
    /// null list gives an empty string.
    /// </summary>
    private string GetDecksString(List<PrebuiltDeck> decks)
    {
        string s = string.Empty;
        if (decks != null)
        {
            foreach (PrebuiltDeck deck in decks)
            {
                s += deck.deckId + "; ";
            }
        }

        return s;
    }

    /// <summary>
    /// Returns null, with a warning, when no deck is chosen. A chosen id can still give null when
    /// fullEventAvailableDecks holds no deck with that id.
    /// </summary>
    public PrebuiltDeck GetPlayerClosedDeck()
    {
        if (!IsClosedDeckChosen())
        {
            CustomDebug.LogWarning("undefined currentClosedDeck");
            return null;
        }

        return GetClosedDeckById(playerEventData.PlayerDeckId);
    }

    /// <summary>
    /// Linear scan that skips null entries. When ids repeat, the first match wins, and no match
    /// gives null.
    /// </summary>
    public PrebuiltDeck GetClosedDeckById(string deckId)
    {
        return fullEventAvailableDecks.Where(x => x != null && x.deckId == deckId).FirstOrDefault();
    }

    /// <summary>
    /// Returns false only when the hero belongs to one of the decks listed for faction 2, and true
    /// otherwise, including when there is no active event or no faction-2 deck list. For example,
    /// with faction-2 decks ["d1"] whose hero id is "h7", GetHeroFaction("h7") returns false.
    /// </summary>
    public bool GetHeroFaction(string playerHeroId)
    {
        if (activeEventData == null || activeEventData.faction2Data.Decks == null)
            return true;

        for (int i = 0; i < activeEventData.faction2Data.Decks.Count; i++)
        {
            PrebuiltDeck currentDeck = GetClosedDeckById(activeEventData.faction2Data.Decks[i]);
            if (currentDeck != null && currentDeck.deckHero.uniqueId == playerHeroId)
            {
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// Faction-2 decks come first, then faction-1 decks, each in list order. An id with no matching
    /// deck adds a null entry, so the result's length always equals the two id lists combined.
    /// Unlike GetHeroFaction, there is no guard here: activeEventData and both Decks lists must be
    /// non-null.
    /// </summary>
    public List<PrebuiltDeck> GetAllClosedAvailableDecks()
    {
        List<PrebuiltDeck> listToReturn = new List<PrebuiltDeck>();
        for (int i = 0; i < activeEventData.faction2Data.Decks.Count; i++)
        {
            listToReturn.Add(GetClosedDeckById(activeEventData.faction2Data.Decks[i]));
        }

        for (int i = 0; i < activeEventData.faction1Data.Decks.Count; i++)
        {
            listToReturn.Add(GetClosedDeckById(activeEventData.faction1Data.Decks[i]));
        }

        return listToReturn;
    }

    /// <summary>
    /// Converts a local deck into the server's format and uploads it through the updatePlayerDecks
    /// cloud script. The deck is marked syncedToServer only after a response with no script error,
    /// so a failed upload can be retried by calling again.
    /// </summary>
    public void UploadUnsyncedDeck(CardDeck deckData, Action<bool, PlayFabError> callback = null)
    {
        if (deckData.syncedToServer)
        {
            CustomDebug.LogWarning("Called UploadUnsyncedDeck but deck is synced");
            if (callback != null)
                callback(true, null);
            return;
        }

        // Reports (true, null) without uploading and leaves syncedToServer false, so a later call
        // will try this deck again.
        if (deckData.deckHero == null)
        {
            CustomDebug.LogError("Can't UploadUnsyncedDeck as warlord doesn't exist");
            if (callback != null)
                callback(true, null);
            return;
        }

        // The last edit time is sent as DateTime ticks. Cards start as an empty map that the loop
        // below fills.
        ServerDeck d = new ServerDeck(deckData.deckId, deckData.deckName, deckData.deckHero.uniqueId,
            deckData.badgeId, deckData.cardbackId, deckData.warcryId, new Dictionary<string, int>(),
            deckData.lastEditTime.Ticks);


        // Collapses the card list into per-card counts: ids [x, x, y] become {x: 2, y: 1}.
        for (int i = 0; i < deckData.cardLibrary.Count; i++)
        {
            string uniqueId = deckData.cardLibrary[i].uniqueId;
            if (d.Cards.ContainsKey(uniqueId))
                d.Cards[uniqueId]++;
            else
                d.Cards.Add(uniqueId, 1);
        }

        CustomExecuteCloudScriptRequest uploadDecksRequest = new CustomExecuteCloudScriptRequest("updatePlayerDecks");
        // An empty character id is sent along with the deck's JSON and id.
        string characterId = string.Empty;
        string jsonDeck = JsonWrapper.SerializeObject(d);
        uploadDecksRequest.SetParams(new UploadDecksHandlerParams(characterId, jsonDeck, d.Id));
        CustomDebug.Log("uploadDecksRequest CharacterId " + characterId + ", deck.Id " + d.Id);

        PlayFabClientAPI.ExecuteCloudScript(
            uploadDecksRequest,
            uploadResult =>
            {
                SupportMethods.DisplayCloudScriptLogs(uploadResult);

                // PlayFab delivers cloud-script runtime errors inside a successful result rather
                // than through the error callback, so this check is the only place a script
                // failure is caught. The script's message is copied into a new PlayFabError for
                // the caller.
                if (uploadResult != null && uploadResult.Error != null)
                {
                    CustomDebug.LogError("updateDecks error " + uploadResult.Error.Message + "\n" +
                                         uploadResult.Error.StackTrace);
                    if (callback != null)
                        callback(false, new PlayFabError { ErrorMessage = uploadResult.Error.Message });
                    return;
                }

                deckData.syncedToServer = true;
                if (callback != null)
                    callback(true, null);
            },
            error =>
            {
                CustomDebug.LogError(error.ErrorMessage);
                if (callback != null)
                    callback(false, error);
            }
        );
    }

    /// <summary>
    /// A null deck goes straight to errorCallback without contacting the server. Otherwise the deck
    /// id is sent to the deletePlayerDeck script. Transport failures reach errorCallback, while the
    /// script's own verdict reaches successCallback as a bool.
    /// </summary>
    public void DeleteDeck(CardDeck deckData, Action<bool> successCallback, Action errorCallback = null)
    {
        if (deckData == null)
        {
            if (errorCallback != null)
                errorCallback();
            return;
        }

        CustomDebug.Log("Delete deck " + deckData.deckName + ", id " + deckData.deckId);

        object cloudscriptHandlerParams = new GenericCloudscriptId<string>(deckData.deckId);
        cloudscriptHandler.ExecuteCustomCloudscript(CloudHandle.deletePlayerDeck, cloudscriptHandlerParams,
            result =>
            {
                if (this == null)
                    return;

                bool success = cloudscriptHandler.ProcessResultData(result);
                CustomDebug.Log("Deck deleted? " + success);
                if (successCallback != null)
                    successCallback(success);
            }, errorCallback
        );
    }

    /// <summary>
    /// Hands the current dailyStore value to the shop database, which performs the download.
    /// </summary>
    public void DownloadPlayfabStore()
    {
        CustomDebug.Log("**** Calling DownloadPlayfabStore. dailyStore = " + dailyStore);
        shopDatabase.DownloadOnlineStore(dailyStore);
    }

    /// <summary>
    /// alreadyDownloadingPurchases blocks overlapping calls. It is cleared only when the download
    /// fails, so after a success later calls return early and only a failure allows a retry.
    /// </summary>
    public void DownloadInAppPurchases()
    {
        CustomDebug.Log("**** Calling DownloadInAppPurchases.");
        if (alreadyDownloadingPurchases)
        {
            CustomDebug.LogWarning("Already DownloadInAppPurchases.");
            return;
        }

        alreadyDownloadingPurchases = true;

        shopDatabase.DownloadInAppPurchaseProducts((success, shopError) =>
        {
            if (this == null)
                return;

            if (success && shopError == null)
            {
                CustomDebug.Log(
                    "**** DownloadInAppPurchases successful, checking if there are pending pendingInAppPurchases to restore");

                // alreadyCheckingPendingPurchases ensures the restore check coroutine is started
                // at most once. gameObject is checked because the coroutine runs on this
                // component.
                if (gameObject != null && !alreadyCheckingPendingPurchases)
                {
                    StartCoroutine(CheckForRestorePurchases());
                    alreadyCheckingPendingPurchases = true;
                }
            }
            else
            {
                CustomDebug.Log("**** DownloadInAppPurchases error");
                alreadyDownloadingPurchases = false;
            }
        });
    }

    /// <summary>
    /// Polls up to 5 times, 1.5 seconds apart (about 7.5 seconds at most), for the shop's database,
    /// special-offer and daily-deal flags to be ready. After that it restores pending purchases
    /// even if the flags are still false. The wait ends early if the component is destroyed or
    /// shopDatabase becomes null.
    /// </summary>
    System.Collections.IEnumerator CheckForRestorePurchases()
    {
        int attempts = 0;
        int maxAttempts = 5;
        while (gameObject != null && shopDatabase != null && attempts < maxAttempts &&
               (!shopDatabase.databaseReady || !shopDatabase.specialOfferReady || !shopDatabase.dailyDealsReady))
        {
            attempts++;
            yield return new WaitForSeconds(1.5f);
        }

        if (gameObject != null && ArePendingIap())
        {
            CustomDebug.LogWarning("pendingInAppPurchases: " + pendingInAppPurchases.Count);
            RestorePurchases();
        }
    }

    /// <summary>
    /// The callback is invoked without a null check, so it must be non-null. On success the profile
    /// is cached in otherPlayersData before being passed on. On failure the callback gets (null,
    /// null), with no error object.
    /// </summary>
    public void DownloadUserReadData(string playfabIdOther, Action<PublicPlayerProfileData, PlayFabError> callback)
    {
        CustomDebug.Log("DownloadUserReadData " + playfabIdOther);

        cloudscriptHandler.DownloadPlayerProfile(playfabIdOther, (success, profileData) =>
        {
            if (this == null)
                return;

            if (success)
            {
                SaveOtherPlayerProfileData(profileData);
                callback(profileData, null);
            }
            else
            {
                callback(null, null);
            }
        });
    }

    /// <summary>
    /// Inserts or replaces the cached profile, keyed by playerId; only new entries are logged.
    /// </summary>
    void SaveOtherPlayerProfileData(PublicPlayerProfileData newProfileData)
    {
        if (otherPlayersData.ContainsKey(newProfileData.playerId))
        {
            otherPlayersData[newProfileData.playerId] = newProfileData;
        }
        else
        {
            otherPlayersData.Add(newProfileData.playerId, newProfileData);
            CustomDebug.Log("Saving new profile data for player " + newProfileData.playerId);
            CustomDebug.Log("cosmeticData = null? " + (newProfileData.cosmeticData == null));
        }
    }

    /// <summary>
    /// Builds the statistic name from the faction number and the active event's FactionStat, so
    /// faction 1 with FactionStat "S3" reads "FactionRating1S3", and it needs activeEventData to be
    /// non-null. Only the entries returned by this single request from position 0 are summed. For
    /// example, values 10, 20 and 5 report 35. On error the callback gets the PlayFab error code
    /// and 0.
    /// </summary>
    public void GetFactionEventsRatingPlayfabID(int faction, Action<PlayFab.PlayFabErrorCode, int> callback)
    {
        GetLeaderboardRequest request = new GetLeaderboardRequest();
        request.StatisticName = "FactionRating" + faction + activeEventData.FactionStat;
        request.StartPosition = 0;

        PlayFabClientAPI.GetLeaderboard(request, response =>
        {
            if (this == null)
                return;

            int total = 0;

            if (response.Leaderboard.Count > 0)
            {
                for (int i = 0; i < response.Leaderboard.Count; i++)
                {
                    total += response.Leaderboard[i].StatValue;
                }
            }

            if (callback != null)
                callback(PlayFab.PlayFabErrorCode.Success, total);
        },
        error =>
        {
            if (this == null)
                return;

            if (callback != null)
                callback(error.Error, 0);
        });
    }

    /// <summary>
    /// Asks for the "Rating" board around the given player, with tags in the profiles, and hands
    /// back only that player's own entry. The result is null if the entry is not among the returned
    /// rows or the request fails.
    /// </summary>
    public void GetLeaderboardPlayfabID(string playfabId, Action<PlayerLeaderboardEntry> callback)
    {
        GetLeaderboardAroundPlayerRequest request = new GetLeaderboardAroundPlayerRequest();
        request.StatisticName = "Rating";
        request.PlayFabId = playfabId;
        request.ProfileConstraints = new PlayerProfileViewConstraints();
        request.ProfileConstraints.ShowTags = true;

        PlayFabClientAPI.GetLeaderboardAroundPlayer(request,
            response =>
            {
                if (this == null)
                    return;

                PlayerLeaderboardEntry result =
                    response.Leaderboard.Find(x => x.PlayFabId == playfabId);

                if (callback != null)
                    callback(result);
            },
            (error) =>
            {
                if (this == null)
                    return;

                if (callback != null)
                    callback(null);
            });
    }

    /// <summary>
    /// With MaxResultsCount 1, the single returned row is normally the player's own. Find still
    /// checks the id, so a different row yields null.
    /// </summary>
    public void GetLeaderboardPlayfabIDGuild(string playfabId, Action<PlayerLeaderboardEntry> callback)
    {
        PlayFabClientAPI.GetLeaderboardAroundPlayer(
            new GetLeaderboardAroundPlayerRequest()
            {
                StatisticName = "ClanRating",
                PlayFabId = playfabId,
                MaxResultsCount = 1
            },
            (response) =>
            {
                if (this == null)
                    return;

                PlayerLeaderboardEntry result =
                    response
                        .Leaderboard
                        .Find(x => x.PlayFabId == playfabId);

                if (callback != null)
                    callback(result);
            },
            (error) =>
            {
                if (this == null)
                    return;
                if (callback != null)
                    callback(null);
            }
        );
    }

    /// <summary>
    /// Same lookup as the ClanRating one, but on the "ClanSpots" statistic.
    /// </summary>
    public void GetLeaderboardPlayfabIDGuildSpots(string playfabId, Action<PlayerLeaderboardEntry> callback)
    {
        PlayFabClientAPI.GetLeaderboardAroundPlayer(
            new GetLeaderboardAroundPlayerRequest()
            {
                StatisticName = "ClanSpots",
                PlayFabId = playfabId,
                MaxResultsCount = 1
            },
            (response) =>
            {
                if (this == null)
                    return;

                PlayerLeaderboardEntry result =
                    response
                        .Leaderboard
                        .Find(x => x.PlayFabId == playfabId);

                if (callback != null)
                    callback(result);
            },
            (error) =>
            {
                if (this == null)
                    return;
                if (callback != null)
                    callback(null);
            }
        );
    }

    /// <summary>
    /// No PlayFabId is set, so the board is centred on the logged-in player, with up to 20 rows.
    /// Errors give null rather than an empty list, so callers must handle both.
    /// </summary>
    public void GetLeaderboard(string statName, Action<List<PlayerLeaderboardEntry>> callback)
    {
        PlayFabClientAPI.GetLeaderboardAroundPlayer(
            new GetLeaderboardAroundPlayerRequest()
            {
                StatisticName = statName,
                MaxResultsCount = 20
            },
            (response) =>
            {
                if (this == null)
                    return;

                if (callback != null)
                    callback(response.Leaderboard);
            },
            (error) =>
            {
                if (this == null)
                    return;
                if (callback != null)
                    callback(null);
            }
        );
    }

    /// <summary>
    /// Reads the board from the top, including tags and display names in the profiles; resultCount
    /// defaults to 50. Errors give null.
    /// </summary>
    public void GetTopLeaderboard(string statName, Action<List<PlayerLeaderboardEntry>> callback, int resultCount = 50)
    {
        GetLeaderboardRequest request = new GetLeaderboardRequest();
        request.StatisticName = statName;
        request.MaxResultsCount = resultCount;
        request.ProfileConstraints = new PlayerProfileViewConstraints();
        request.ProfileConstraints.ShowTags = true;
        request.ProfileConstraints.ShowDisplayName = true;

        PlayFabClientAPI.GetLeaderboard(request,
            (response) =>
            {
                if (this == null)
                    return;

                if (callback != null)
                    callback(response.Leaderboard);
            },
            (error) =>
            {
                if (this == null)
                    return;
                if (callback != null)
                    callback(null);
            });
    }

    public void GetLeadeboardThisSeason(Action<List<PlayerLeaderboardEntry>> callback)
    {
        GetTopLeaderboard(currentSeason.StatisticName, callback);
    }

    public void GetLeadeboardPreviousSeason(Action<List<PlayerLeaderboardEntry>> callback)
    {
        GetTopLeaderboard(currentSeason.PreviousStatisticName, callback);
    }

    public void GetLeadeboardClans(Action<List<PlayerLeaderboardEntry>> callback)
    {
        GetTopLeaderboard("ClanRating", callback);
    }

    /// <summary>
    /// The clan board name is "Clan" prefixed to the previous season's statistic name, so "Season5"
    /// becomes "ClanSeason5".
    /// </summary>
    public void GetClanLeadeboardPreviousSeason(Action<List<PlayerLeaderboardEntry>> callback)
    {
        GetTopLeaderboard("Clan" + currentSeason.PreviousStatisticName, callback);
    }


    /// <summary>
    /// Top 50 rows of the given statistic, with tags and last-login time in each profile. Errors
    /// give null.
    /// </summary>
    public void GetGuildSearch(Action<List<PlayerLeaderboardEntry>> callback, string stat)
    {
        GetLeaderboardRequest request = new GetLeaderboardRequest();
        request.StatisticName = stat;
        request.MaxResultsCount = 50;
        request.ProfileConstraints = new PlayerProfileViewConstraints();
        request.ProfileConstraints.ShowTags = true;
        request.ProfileConstraints.ShowLastLogin = true;

        PlayFabClientAPI.GetLeaderboard(request,
            (response) =>
            {
                if (this == null)
                    return;

                if (callback != null)
                    callback(response.Leaderboard);
            },
            (error) =>
            {
                if (this == null)
                    return;
                if (callback != null)
                    callback(null);
            });
    }


    #region Local notifications

    /// <summary>
    /// Cancels both reminders by their fixed ids, so rescheduling replaces earlier notifications
    /// instead of adding to them.
    /// </summary>
    public void CancelLocalNotifications()
    {
        LocalNotification.CancelNotification(freeCrateNotificationId);
        LocalNotification.CancelNotification(dailyMissionNotificationId);
    }

    public void SetupCrateNotifications()
    {
        // Cancels before the settings check, so turning notifications off also clears ones already
        // scheduled.
        CancelLocalNotifications();

        if (!GameStaticData.crateNotificationsOn)
        {
            CustomDebug.LogWarning("Local notifications disabled");
            return;
        }

        // Each delay is a target server timestamp minus the current server time, in the same
        // units: a target of 5000 at time 3200 gives 1800. A delay of zero or less means the
        // moment has passed, and nothing is scheduled for it.
        long freeCrateEta = dailyCounters.LoginBonusLastCollect - currentServerTime;
        long dailyQuestEta = dailyCounters.DailyQuestActivationTime - currentServerTime;

        if (freeCrateEta > 0)
        {
            LocalNotification.SendNotification(
                freeCrateNotificationId,
                freeCrateEta,
                global::I2.Loc.LocalizationManager.GetTermTranslation("MainMenu/Quests/FreeCrateName"),
                global::I2.Loc.LocalizationManager.GetTermTranslation("MainMenu/Quests/FreeCrateNotification"),
                Color.black, false, true, false, string.Empty, null, "default");
        }

        if (dailyQuestEta > 0)
        {
            LocalNotification.SendNotification(
                dailyMissionNotificationId,
                dailyQuestEta,
                global::I2.Loc.LocalizationManager.GetTermTranslation("MainMenu/Quests/QuestCrateName"),
                global::I2.Loc.LocalizationManager.GetTermTranslation("MainMenu/Quests/DailyMissionNotification"),
                Color.black, false, true, false, string.Empty, null, "default");
        }
    }

    #endregion

    #region CloudScript

    /// <summary>
    /// When logged out, it reports UnhandledError through the cloud-script handler's error path and
    /// stops. On success the server's updated PlayerSeason replaces the local one before the
    /// granted items are handed to callbackOnSuccess.
    /// </summary>
    public void ClaimSeasonPrize(Action<List<ObtainableItemReward>> callbackOnSuccess,
        Action customActionAfterError = null)
    {
        CustomDebug.Log("Tyring to claim season prize, for season " + playerSeason.LastSeasonPrize +
                        ", currentseason " + playerSeason.LastSeasonLogin);
        if (!IsLoggedIn)
        {
            CustomDebug.LogWarning("Trying to ClaimSeasonPrize when !IsLoggedIn");
            cloudscriptHandler.CustomErrorCallback(CustomError.UnhandledError, customActionAfterError,
                string.Empty);
            return;
        }

        object cloudscriptHandlerParams = new ClaimSeasonPrizeHandlerParams();

        cloudscriptHandler.ExecuteCustomCloudscript(CloudHandle.claimSeasonPrize, cloudscriptHandlerParams,
            result =>
            {
                if (this == null)
                    return;

                List<ObtainableItemReward> claimedPrizes = ProcessClaimedSeasonPrize(result);

                if (callbackOnSuccess != null)
                    callbackOnSuccess(claimedPrizes);
            }, customActionAfterError);
    }

    /// <summary>
    /// Expects FunctionResult to be a JSON object holding a "PlayerSeason" value, and replaces
    /// playerSeason with it wholesale before reading the reward items from the same result.
    /// </summary>
    List<ObtainableItemReward> ProcessClaimedSeasonPrize(PlayFab.ClientModels.ExecuteCloudScriptResult result)
    {
        PlayFab.Json.JsonObject jsonResult = ((PlayFab.Json.JsonObject) result.FunctionResult);

        object resultValue;
        jsonResult.TryGetValue("PlayerSeason", out resultValue);
        playerSeason = JsonWrapper.DeserializeObject<PlayerSeason>(JsonWrapper.SerializeObject(resultValue));

        return ProcessReturnedItemsData(result);
    }


    /// <summary>
    /// Same login check and error path as the season prize. The promotion id is the only parameter,
    /// and a successful claim replaces the local promotion list from the response.
    /// </summary>
    public void ClaimPromoPrize(string promotionId, Action<List<ObtainableItemReward>> callbackOnSuccess,
        Action customActionAfterError = null)
    {
        CustomDebug.Log("Tyring to claim promo prize, for promo id " + promotionId);
        if (!IsLoggedIn)
        {
            CustomDebug.LogWarning("Trying to ClaimPromoPrize when !IsLoggedIn");
            cloudscriptHandler.CustomErrorCallback(CustomError.UnhandledError, customActionAfterError,
                string.Empty);
            return;
        }

        object cloudscriptHandlerParams = new GenericCloudscriptId<string>(promotionId);

        cloudscriptHandler.ExecuteCustomCloudscript(CloudHandle.claimPromoPrize, cloudscriptHandlerParams,
            result =>
            {
                if (this == null)
                    return;

                List<ObtainableItemReward> claimedPrizes = ProcessClaimedPromoPrize(result);

                if (callbackOnSuccess != null)
                    callbackOnSuccess(claimedPrizes);
            }, customActionAfterError);
    }

    /// <summary>
    /// Replaces userPromotionList with the server's "UserPromotions" value, then extracts the
    /// reward items from the same result.
    /// </summary>
    List<ObtainableItemReward> ProcessClaimedPromoPrize(PlayFab.ClientModels.ExecuteCloudScriptResult result)
    {
        PlayFab.Json.JsonObject jsonResult = ((PlayFab.Json.JsonObject) result.FunctionResult);

        object resultValue;
        jsonResult.TryGetValue("UserPromotions", out resultValue);
        userPromotionList = JsonWrapper.DeserializeObject<UserPromotionsList>(JsonWrapper.SerializeObject(resultValue));

        return ProcessReturnedItemsData(result);
    }

    /// <summary>
    /// When logged out, it returns without calling either callback, unlike the other claim methods.
    /// On success it records analytics, grants the GPGS completion unless the achievement is a
    /// stepped one, and advances the rank. The new rank is written both into achievementsData and
    /// into the passed achievementProgress, which is then handed to callbackOnSuccess.
    /// </summary>
    public void ClaimAchievement(AchievementProgress achievementProgress,
        Action<List<ObtainableItemReward>, AchievementProgress> callbackOnSuccess,
        Action customActionAfterError = null)
    {
        CustomDebug.Log("Tyring to claim achievement " + achievementProgress.achievement + ", currentrank " +
                        achievementProgress.currentRank);
        if (!IsLoggedIn)
        {
            CustomDebug.LogWarning("Trying to ClaimAchievement when !IsLoggedIn");
            return;
        }

        object cloudscriptHandlerParams =
            new ClaimAchievementHandlerParams(achievementProgress.achievement.ToString(),
                achievementProgress.currentRank);

        cloudscriptHandler.ExecuteCustomCloudscript(CloudHandle.claimAchievement, cloudscriptHandlerParams,
            result =>
            {
                if (this == null)
                    return;

                List<ObtainableItemReward> claimedPrizes = ProcessReturnedItemsData(result);
                gameAnalytics.SendAchievementClaimedEvent(achievementProgress);

                // Creates the entry at rank 0 if missing; it is overwritten with the next rank a
                // few lines below.
                if (!achievementsData.ContainsKey(achievementProgress.achievement.ToString()))
                    achievementsData.Add(achievementProgress.achievement.ToString(), 0);

                if (Achievements.IsSteppedGPGSAchievement(achievementProgress.achievement))
                {
                    CustomDebug.Log("Skip sending achievement complete data to GPGS because it's " +
                                    achievementProgress.achievement);
                }
                else
                {
                    GrantCompleteGPGSAchievement(achievementProgress);
                }

                // The next rank comes from Achievements.GetNextRank, based on the progress
                // object's current state.
                int nextRank = Achievements.GetNextRank(achievementProgress);
                achievementsData[achievementProgress.achievement.ToString()] = nextRank;

                CustomDebug.LogWarning("Update achievementsData for " + achievementProgress.achievement +
                                       " to new rank " +
                                       achievementsData[achievementProgress.achievement.ToString()]);
                achievementProgress.currentRank = nextRank;

                if (callbackOnSuccess != null)
                    callbackOnSuccess(claimedPrizes, achievementProgress);
            }, customActionAfterError);
    }

    /// <summary>
    /// Has no login check. It sends the same parameter type as the season prize claim, and updates
    /// the daily counters from the response before extracting the reward items.
    /// </summary>
    public void CollectDailyQuestReward(Action<List<ObtainableItemReward>> callbackOnSuccess,
        Action customActionAfterError = null)
    {
        CustomDebug.Log("CollectDailyQuestReward");
        object cloudscriptHandlerParams = new ClaimSeasonPrizeHandlerParams();

        cloudscriptHandler.ExecuteCustomCloudscript(CloudHandle.OnGetDailyQuest, cloudscriptHandlerParams,
            result =>
            {
                if (this == null)
                    return;

                ProcessDailyCounters(result);
                gameAnalytics.SendClaimQuest();

                List<ObtainableItemReward> claimedPrizes = ProcessReturnedItemsData(result);

                if (callbackOnSuccess != null)
                    callbackOnSuccess(claimedPrizes);
            }, customActionAfterError);
    }

    #endregion CloudScript
}
