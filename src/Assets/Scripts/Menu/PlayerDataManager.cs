/*
 * Loads a player's session state from a PlayFab login payload held in userInfo and keeps it
 * current through cloud script calls. The Unpack methods copy title data, profile, per-player
 * data, statistics and inventory into fields, and most of them swap in empty defaults when a key
 * is missing. ProcessUserInfo then builds the achievement dictionaries, refreshes localization
 * text and timed events, and applies a pending promotion. UnpackTitleData must run before
 * UnpackUserData and UnpackUserStats, because both read currentSeason. The later refresh methods
 * run named cloud scripts and pass the returned JsonObject to Process helpers that overwrite the
 * season, guild, bundle and counter fields, and each asynchronous callback returns early once this
 * component has been destroyed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using PlayFab;
using PlayFab.ClientModels;
using PlayFab.ProfilesModels;
using PlayFab.SharedModels;
using UnityEngine;
using PlayFab.GroupsModels;
using PlayFab.AuthenticationModels;
using PlayFab.Json;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using UnityEngine.Purchasing;
using UnityEngine.Analytics;

public partial class PlayerDataManager : MonoBehaviour {

	#region User Data Handling

	/// <summary>
	/// Reads the title-wide settings into fields. Most lookups that come back null are replaced
	/// with an empty object, so later code can read Count or properties without checking.
	/// dailyStore, serverFlags and leaguePrizes are kept exactly as returned.
	/// </summary>
	private void UnpackTitleData() {
		connectionSettings = OnlineData.GetTitleData<ConnectionSettingsData>(userInfo, TitleDataKey.ConnectionSettings);
		if(connectionSettings == null) {
			connectionSettings = new ConnectionSettingsData();
		}

		currentSeason = OnlineData.GetTitleData<SeasonData>(userInfo, TitleDataKey.CurrentSeason);
		if(currentSeason == null) {
			currentSeason = new SeasonData();
		}
        CustomDebug.Log("Current season = " + currentSeason.SeasonNumber);

		// Only the Android set is taken from the combined bundle record. If the record is missing,
		// assetBundles keeps its earlier value, and the next check replaces that value only if it
		// is null.
		var rawBundles = OnlineData.GetTitleData<AssetBundleDataPlayfabAll>(userInfo, TitleDataKey.AssetBundlesData);
		if(rawBundles != null) {
			assetBundles = rawBundles.AndroidBundles;
		}

		if(assetBundles == null) {
			assetBundles = new AssetBundleDataPlayfab();
			assetBundles.Version = 0;
			assetBundles.bundlesList = new List<AssetBundleData>();
		}

		promotions = OnlineData.GetTitleData<List<PromotionData>>(userInfo, TitleDataKey.Promotions);
		if(promotions == null) {
			promotions = new List<PromotionData>();
		}

		dailyStore = OnlineData.GetTitleDataString(userInfo, TitleDataKey.DailyStore);

		sellValues = OnlineData.GetTitleData<List<int>>(userInfo, TitleDataKey.cardSellValue);
		if(sellValues == null)
			sellValues = new List<int>();

		eventsData = OnlineData.GetEventsData(userInfo);
		if(eventsData == null) {
			eventsData = new List<TimedEventMainData>();
		}

		serverFlags = OnlineData.GetServerFlags(userInfo);
        CustomDebug.Log("Server flags: " + serverFlags.Count);


        leaguePrizes = OnlineData.GetTitleData<List<LeaguePrize>>(userInfo, TitleDataKey.LeaguePrizes);

	}

	/// <summary>
	/// The display name and email are copied only when they are non-empty, so earlier values of
	/// playerName and playFabEmail survive an account that has none. The Google and custom id
	/// blocks are optional and are checked for null first.
	/// </summary>
	private void UnpackUserProfile() {
		if(!string.IsNullOrEmpty(userInfo.AccountInfo.TitleInfo.DisplayName))
			this.playerName = userInfo.AccountInfo.TitleInfo.DisplayName;
		if(!string.IsNullOrEmpty(userInfo.AccountInfo.PrivateInfo.Email))
			this.playFabEmail = userInfo.AccountInfo.PrivateInfo.Email;

		if(userInfo.AccountInfo.GoogleInfo != null && !string.IsNullOrEmpty(userInfo.AccountInfo.GoogleInfo.GoogleId)) {
			this.googleId = userInfo.AccountInfo.GoogleInfo.GoogleId;
            CustomDebug.LogWarning("googleId set to " + this.googleId);
            CustomDebug.Log("Googleinfo: " + userInfo.AccountInfo.GoogleInfo.GoogleId + ", mail " + userInfo.AccountInfo.GoogleInfo.GoogleEmail + ", gender " + userInfo.AccountInfo.GoogleInfo.GoogleGender + ", loc " + userInfo.AccountInfo.GoogleInfo.GoogleLocale);	
		}

		if(userInfo.AccountInfo.CustomIdInfo != null) {
			// The custom id is stored in the static GameStaticData.gpgsId, so it is readable
			// without a reference to this component and is logged again during sign-in.
			GameStaticData.gpgsId = userInfo.AccountInfo.CustomIdInfo.CustomId;
		}

        acceptingGuildInvites = OnlineData.DoesPlayerDataAcceptInvites(userInfo);
        playerGuildBadge = OnlineData.GetGuildBadge(userInfo);

        CustomDebug.Log("Finished unpacking user profile. Player name: " + playerName);

	}

    /// <summary>
    /// Reads each per-player key into a field. The boolean third argument differs from key to key
    /// and is passed through unchanged. Lists and records fall back to empty instances, except
    /// playerEventData, cosmeticsData and currentDeckId, which can stay null; ProcessUserInfo later
    /// fills a null cosmeticsData with starter items.
    /// </summary>
    private void UnpackUserData() {
        this.rawAchievementsData = OnlineData.GetPlayerOnlineData<List<AchievementOnlineData>>(userInfo, PlayerDataKey.AchievementsData, false);
        if(rawAchievementsData == null) {
            rawAchievementsData = new List<AchievementOnlineData>();
        }

        this.rawAchievementsCurrentData = OnlineData.GetPlayerOnlineData<List<AchievementOnlineCurrentData>>(userInfo, PlayerDataKey.AchievementsCurrentData, false);
        if(rawAchievementsCurrentData == null) {
            rawAchievementsCurrentData = new List<AchievementOnlineCurrentData>();
        }

        this.serializedDecks = OnlineData.GetPlayerOnlineData<List<OnlineDeckData>>(userInfo, PlayerDataKey.PlayerDecks, false);
        // The PlayerDecks list is preferred. Without it, the Decks dictionary is used and only its
        // values are kept, so {"a": d1, "b": d2} becomes [d1, d2] in the dictionary's enumeration
        // order.
        if(serializedDecks == null) {
            var deckDictionary = OnlineData.GetPlayerOnlineData<Dictionary<string, OnlineDeckData>>(userInfo, PlayerDataKey.Decks, true);
            if(deckDictionary != null) {
                serializedDecks = deckDictionary.Values.ToList<OnlineDeckData>();
            } else {
                serializedDecks = new List<OnlineDeckData>();
            }
        }

        this.playerEventData = OnlineData.GetPlayerEventData(userInfo);

        this.cosmeticsData = OnlineData.GetPlayerOnlineData<CosmeticsData>(userInfo, PlayerDataKey.CosmeticData, false);

        this.tipsData = OnlineData.GetPlayerOnlineData<TipsData>(userInfo, PlayerDataKey.TipsData, true);
        if(tipsData == null) {
            tipsData = new TipsData();
        }

        this.friendsData = OnlineData.GetPlayerOnlineData<FriendsData>(userInfo, PlayerDataKey.FriendsData, true);
        if(friendsData == null) {
            friendsData = new FriendsData();
        }

        //battle decks
        currentDeckId = OnlineData.GetPlayerOnlineDataString(userInfo, PlayerDataKey.CurrentDeck, true);

        this.dailyLimits = OnlineData.GetPlayerOnlineData<DailyLimits>(userInfo, PlayerDataKey.DailyLimits, false);
        if(dailyLimits == null) {
            dailyLimits = new DailyLimits();
        }

        this.dailyCounters = OnlineData.GetPlayerOnlineData<DailyCounters>(userInfo, PlayerDataKey.DailyCounters, false);
        if(dailyCounters == null) {
            dailyCounters = new DailyCounters();
        }

        this.pendingInAppPurchases = OnlineData.GetPlayerOnlineData<List<InAppPurchaseData>>(userInfo, PlayerDataKey.PendingInAppPurchase, true);
        if(pendingInAppPurchases == null) {
            pendingInAppPurchases = new List<InAppPurchaseData>();
        }

        this.guildData = OnlineData.GetPlayerOnlineData<GuildData>(userInfo, PlayerDataKey.GuildData, false);
        if(guildData == null) {
            guildData = new GuildData();
        }

        var levelData = OnlineData.GetPlayerOnlineData<LevelData>(userInfo, PlayerDataKey.LevelData, false);
        // A missing level record means level 1.
        currentLevel = levelData != null ? levelData.currentLevel : 1;

        var guildInvitesData = OnlineData.GetPlayerOnlineData<GuildInvitesData>(userInfo, PlayerDataKey.GuildInvites, false);
        guildInvites = guildInvitesData != null ? guildInvitesData.invites : new List<Invite>();

        this.battleLogData = OnlineData.GetPlayerOnlineData<List<BattleLogMatch>>(userInfo, PlayerDataKey.BattleLogData, false);
        if(battleLogData == null)
            this.battleLogData = new List<BattleLogMatch>();


        playerSeason = OnlineData.GetPlayerOnlineData<PlayerSeason>(userInfo, PlayerDataKey.PlayerSeason, false);
        if(playerSeason == null) {
            playerSeason = new PlayerSeason();
            // A new season record starts at the current season number. For season 7 this gives
            // LastSeasonLogin 7, and CheckIfSeasonChanged then returns false because 7 < 7 is
            // false. If currentSeason were null, the value would be 0.
            playerSeason.LastSeasonLogin = currentSeason != null ? currentSeason.SeasonNumber : 0;
            playerSeason.LastSeasonPrize = 0;
        }

        lastMessageReadTime = OnlineData.GetPlayerOnlineData<long>(userInfo, PlayerDataKey.LastMessageReadTime, true);

        lastSeasonPosition = OnlineData.GetPlayerOnlineData<int>(userInfo, PlayerDataKey.LastSeasonPosition, false);

        var blockedList = OnlineData.GetPlayerOnlineData<List<string>>(userInfo, PlayerDataKey.BlockedPlayers, false);
        blockedPlayers = blockedList != null ? blockedList : new List<string>();


        userPromotionList = OnlineData.GetPlayerOnlineData<UserPromotionsList>(userInfo, PlayerDataKey.UserPromotions, false);
        if(userPromotionList == null) {
            userPromotionList = new UserPromotionsList();
            userPromotionList.promotionsData = new List<UserPromotionData>();
        }

        CustomDebug.Log("rawAchievementsData count " + rawAchievementsData.Count);
        CustomDebug.Log("rawAchievementsCurrentData count " + rawAchievementsCurrentData.Count);
        CustomDebug.Log("Finished unpacking user data");
    }

	/// <summary>
	/// Enum.Parse throws when currentSeason.PreviousStatisticName is null or does not match an
	/// OnlineStat member name, so the season data must name a real statistic.
	/// </summary>
	private void UnpackUserStats() {
		this.legendPoints = OnlineData.GetOnlineStat(userInfo, OnlineStat.LegendPoints);
		this.currentEloRating = OnlineData.GetOnlineStat(userInfo, OnlineStat.Rating);
		this.previousEloRating = OnlineData.GetOnlineStat(userInfo, (OnlineStat)Enum.Parse(typeof(OnlineStat), currentSeason.PreviousStatisticName));
		this.currentXp = OnlineData.GetOnlineStat(userInfo, OnlineStat.Xp);
		this.maxRating = OnlineData.GetOnlineStat(userInfo, OnlineStat.MaxRating);
		this.eventRating = OnlineData.GetOnlineStat(userInfo, OnlineStat.EventRating);

		// A zero or negative Xp statistic falls back to the "Xp" player data entry. For example, a
		// statistic of 0 with stored data of 350 gives currentXp 350.
		if(currentXp <= 0) {
			currentXp = OnlineData.GetPlayerOnlineData<int>(userInfo, "Xp", false);
		}

        CustomDebug.Log("Finished unpacking user stats");
    }

	private void UnpackInventory() {

		// The currencies are read before SyncGemsAndMoney so the temp copies start equal to the
		// server balances.
		playerCoins = OnlineData.GetCurrency(userInfo, GameCurrency.coins);
		playerGems = OnlineData.GetCurrency(userInfo, GameCurrency.gems);
		playerTickets = OnlineData.GetCurrency(userInfo, GameCurrency.tickets);

		this.SyncGemsAndMoney();

		this.DeserializeInventory(userInfo.UserInventory);

        CustomDebug.Log("Finished unpacking inventory");
    }

	/// <summary>
	/// Copies the real balances into the temp fields. Call it after the real balances change so
	/// that both sets agree again.
	/// </summary>
	public void SyncGemsAndMoney() {
		tempPlayerGems = playerGems;
		tempPlayerCoins = playerCoins;
		tempPlayerTickets = playerTickets;
	}

	private void ProcessUserInfo() {
        CustomDebug.Log("ProcessUserInfo starting");
        // This flag is set first because NeedToSetPromotionData, called at the end of this method,
        // returns false until it is true.
        hasDownloadUserData = true;

		if(cosmeticsData == null) {
			cosmeticsData = CreateDefaultCosmeticsData();
		}

		RefreshTextSpreadsheet();
		ConvertRawAchievements();
		RefreshTimedEvents();

		if(NeedToSetPromotionData()) {
			SetPromotion(firebaseDataManager.deeplinkCode);
		}
	}

	/// <summary>
	/// A server text version of 0 resets the local version to 0 and saves. Otherwise a lower stored
	/// version triggers a download. When the stored version is not lower, the cached sheet is
	/// loaded and its "Version/Live" term is compared with the server version. Example with server
	/// 6: stored 5 downloads; stored 6 with term "5" downloads; term "6" does nothing.
	/// </summary>
	private void RefreshTextSpreadsheet() {
		if(serverVersion.textVersion == 0) {
			GameStaticData.languageVersion = 0;
			SavePlayerData();
		} else {
			if(GameStaticData.languageVersion < serverVersion.textVersion) {
				UpdateLocalTextData(serverVersion.textVersion);
			} else {
				I2.Loc.LocalizationManager.Sources[0].Import_Google_FromCache();
				string term = "Version/Dev";
				term = "Version/Live";
				string version = I2.Loc.LocalizationManager.GetTermTranslation(term);
				if(!string.IsNullOrEmpty(version)) {
					// int.Parse throws a FormatException if the term holds anything other than an
					// integer.
					int versionInt = int.Parse(version);
					CustomDebug.Log("Version term in localization " + versionInt + ", serverVersion " + serverVersion.textVersion);
					if(versionInt < serverVersion.textVersion) {
						UpdateLocalTextData(serverVersion.textVersion);
					}
				}
			}
		}
	}

	/// <summary>
	/// Returns true only when all of these hold: a deep link code exists, user data has been
	/// unpacked, the code matches a server promotion id, and the player's own promotion list does
	/// not already hold that id. string.Equals is an ordinal, case-sensitive comparison.
	/// </summary>
	public bool NeedToSetPromotionData() {
		if(string.IsNullOrEmpty(firebaseDataManager.deeplinkCode))
			return false;

		if(!hasDownloadUserData)
			return false;

		bool foundInServerPromotionList = false;
		for(int i = 0; i < promotions.Count; i++) {
			if(promotions[i].promotionId.Equals(firebaseDataManager.deeplinkCode)) {
				foundInServerPromotionList = true;
				break;
			}
		}
		if(!foundInServerPromotionList)
			return false;

		for(int i = 0; i < userPromotionList.promotionsData.Count; i++) {
			if(userPromotionList.promotionsData[i].promotionId.Equals(firebaseDataManager.deeplinkCode)) {
				return false;
			}
		}

		return true;
	}

	public void InitAssetBundles(Action<AssetBundleManager.DownloadInfo, float> callback) {
        // Unity reports a destroyed component as equal to null, so this stops work on an object
        // that no longer exists.
        if(this == null)
            return;

        // The same callback goes to the bundle manager for progress. When setup completes, the
        // stored decks are deserialized and the callback, if there is one, receives Complete with
        // progress 1f.
        bundlesManager.Setup(this, callback, () => {
            ProcessPlayerDecks(serializedDecks);

            if(callback != null) {
                callback(AssetBundleManager.DownloadInfo.Complete, 1f);
            }
        });
	}

	#endregion


	/// <summary>
	/// Rebuilds both dictionaries from the raw lists on every call and replaces the earlier
	/// instances. A repeated id makes Dictionary.Add throw an ArgumentException.
	/// </summary>
	void ConvertRawAchievements() {
		achievementsData = new Dictionary<string, int>();
        achievementsCurrentData = new Dictionary<string, int>();

        if (rawAchievementsData != null)
        {
            for (int i = 0; i < rawAchievementsData.Count; i++)
            {
                achievementsData.Add(rawAchievementsData[i].id, rawAchievementsData[i].rank);
            }
        }

        if(rawAchievementsCurrentData != null)
        {
            for (int i = 0; i < rawAchievementsCurrentData.Count; i++)
            {
                achievementsCurrentData.Add(rawAchievementsCurrentData[i].id, rawAchievementsCurrentData[i].count);
            }
        }

		CustomDebug.Log("Finished Converting Raw Achievements");
	}

	/// <summary>
	/// Imports the sheet with the library's Google import, persists the new version through
	/// SavePlayerData, and then reloads the source from its cache.
	/// </summary>
	void UpdateLocalTextData(int languageVersion) {
		CustomDebug.LogWarning("Updating text file");
		I2.Loc.LocalizationManager.Sources[0].Import_Google(true, false);

		GameStaticData.languageVersion = languageVersion;
		SavePlayerData();

		I2.Loc.LocalizationManager.Sources[0].Import_Google_FromCache();
	}

	/// <summary>
	/// Requires starterBadge, starterWarcry and starterCardback to be assigned, because it reads
	/// their uniqueId values.
	/// </summary>
	CosmeticsData CreateDefaultCosmeticsData() {
		CustomDebug.Log("Creating default cosmetic data");
		CosmeticsData myData = new CosmeticsData {
			currentBadge = starterBadge.uniqueId,
			currentWarcry = starterWarcry.uniqueId,
			currentCardback = starterCardback.uniqueId
		};
		return myData;
	}

	/// <summary>
	/// Replays the match stored under LastOpponentInfo. OpponentResult mirrors the player's result,
	/// so 1 gives 0 and 0 gives 1. A MatchType of exactly "Event" goes to the event script, and any
	/// other value goes to the ranked script. succesfulCallback is invoked without a null check, so
	/// it must be supplied.
	/// </summary>
	public void ProcessPendingMatch(Action succesfulCallback, Action customActionAfterError = null) {
        OpponentInfo opponentInfo = OnlineData.GetPlayerOnlineData<OpponentInfo>(userInfo, PlayerDataKey.LastOpponentInfo, false);
        CustomDebug.Log("Record ranked match recovered " + opponentInfo.MatchType);

        object functionParameter = new {
            PlayerResult = opponentInfo.Result,
            OpponentResult = 1 - opponentInfo.Result,
            OpponentId = opponentInfo.OpponentId,
            Season = opponentInfo.Season,
            PlayerHeroId = opponentInfo.PlayerHeroId,
            OpponentHeroId = opponentInfo.OpponentHeroId,
            PlayerName = playerName,
            OpponentName = opponentInfo.OpponentName
        };

        if(opponentInfo.MatchType == "Event") {
            cloudscriptHandler.ExecuteCustomCloudscript(CloudHandle.onEventMatchFinished, functionParameter, (PlayFab.ClientModels.ExecuteCloudScriptResult result) => {
                if(this == null)
                    return;

                succesfulCallback();
            }, customActionAfterError);
        } else {
            cloudscriptHandler.ExecuteCustomCloudscript(CloudHandle.onRankedMatchFinished, functionParameter, result => {
                if(this == null)
                    return;

                succesfulCallback();
            }, customActionAfterError);
        }
    }

	/// <summary>
	/// Applies guild changes first, then the season, then asset bundles. The bundle info in the
	/// response is ignored while bundlesManager reports a download in progress. The success
	/// callback is optional.
	/// </summary>
	public void RefreshUserData(Action callbackOnSuccess, Action customActionAfterError = null) {
		object functionParameter = new { };

		cloudscriptHandler.ExecuteCustomCloudscript(CloudHandle.onRefreshUserData, functionParameter, result => {
            if(this == null)
                return;

            ProcessGuildDataChange(result);
			ProcessSeasonChange(result);
			if(!bundlesManager.isDownloading) {
				ProcessAssetBundle(result);
			}

			if(callbackOnSuccess != null) {
				callbackOnSuccess();
			}
		}, customActionAfterError);
	}

	public void UpdateTitleNews(Action resultCallback) {
		// Each news body is parsed as InboxMessageData JSON. resultCallback runs on both success
		// and error, so it must be non-null. A null News list leaves the inbox unchanged.
		PlayFabClientAPI.GetTitleNews(new GetTitleNewsRequest { }, (result) => {
            if(this == null)
                return;

            if (result != null && result.News != null) {
                var messages = new List<InboxMessageData>();
                for(int i = 0; i < result.News.Count; i++) {
                    TitleNewsItem existingTitleNew = result.News[i];
                    var deserializedMessage = JsonWrapper.DeserializeObject<InboxMessageData>(existingTitleNew.Body);
                    messages.Add(deserializedMessage);
                }
                UpdateInboxMessages(messages);
			}
			resultCallback();
		}, (error) => {
            if(this == null)
                return;

            CustomDebug.Log(error.ErrorMessage);
			resultCallback();
		});
	}

	/// <summary>
	/// Adds each incoming message that is not already in the inbox and whose
	/// IsShowTime(currentServerTime) is true. A null list does nothing.
	/// </summary>
	private void UpdateInboxMessages(List<InboxMessageData> messagesToAdd) {
		if(messagesToAdd == null) {
			return;
		}

		for(int i = 0; i < messagesToAdd.Count; i++) {
			InboxMessageData data = messagesToAdd[i];
			if(!CheckIfTitleNewAdded(data) && data.IsShowTime(currentServerTime)) {
				inboxMessages.Add(data);
			}
		}
	}

	/// <summary>
	/// Checks if the title new was added in messages
	/// </summary>
	private bool CheckIfTitleNewAdded(InboxMessageData data) {
		// A Lodge-origin message counts as a duplicate when an inbox entry has the same English
		// text and origin. Any message with a non-empty id counts as a duplicate when an inbox
		// entry has the same id.
		for(int i = 0; i < inboxMessages.Count; i++) {
			if(inboxMessages[i].messageEN == data.messageEN && inboxMessages[i].origin == data.origin && data.origin == InboxMessageOrigin.Lodge) {
				return true;
			} else if(!string.IsNullOrEmpty(data.id) && inboxMessages[i].id == data.id) {
				return true;
			}
		}
		return false;
	}

	public void RefreshLastMessagesReadTime(Action callbackOnSuccess, Action customActionAfterError = null) {
		object functionParameter = new { };

		cloudscriptHandler.ExecuteCustomCloudscript(CloudHandle.updatePlayerLastMessageRead, functionParameter, result => {
            if(this == null)
                return;

            callbackOnSuccess();
		}, customActionAfterError);
	}

	/// <summary>
	/// Reads the "AssetBundles" entry from the cloud script result, converting the untyped object
	/// by serializing it and deserializing it into the typed class. assetBundles is always
	/// overwritten. The manager is updated and the menu prompted only when the new Version is
	/// greater: current 3 with server 4 updates, while server 3 does nothing further.
	/// </summary>
	private void ProcessAssetBundle(ExecuteCloudScriptResult result) {
		if(result != null && result.FunctionResult != null) {
			object bundlesData;
			JsonObject jsonResult = (JsonObject)result.FunctionResult;
			if(jsonResult != null) {
				jsonResult.TryGetValue("AssetBundles", out bundlesData);
                AssetBundleDataPlayfabAll rawBundles = JsonWrapper.DeserializeObject<AssetBundleDataPlayfabAll>(JsonWrapper.SerializeObject(bundlesData));
                assetBundles = rawBundles.AndroidBundles;
                if(assetBundles == null)
					return;

				if(assetBundles.Version > bundlesManager.GetCurrentBundlesVersion()) {
					bundlesManager.UpdateBundleCollectionData(assetBundles);

					if(gameMenuManager != null) {
						gameMenuManager.DownloadPopupShowCheck();
					}
				}
			}
		}
	}

	/// <summary>
	/// Runs the season refresh script and applies its result through ProcessNewSeasonData before
	/// the optional success callback.
	/// </summary>
	public void RefreshPlayerNewSeason(Action callbackOnSuccess, Action customActionAfterError = null) {
		object functionParameter = new { };

		cloudscriptHandler.ExecuteCustomCloudscript(CloudHandle.onRefreshUserSeasonData, functionParameter, result => {
            if(this == null)
                return;

            ProcessNewSeasonData(result);

			if(callbackOnSuccess != null) {
				callbackOnSuccess();
			}
		}, customActionAfterError);
	}

	/// <summary>
	/// Runs the guild name repair script, then reapplies the returned guild data through
	/// ProcessGuildDataChange.
	/// </summary>
	public void FixGuildNameData(Action callbackOnSuccess, Action customActionAfterError = null) {
		object functionParameter = new { };

		cloudscriptHandler.ExecuteCustomCloudscript(CloudHandle.onFixGuildNameData, functionParameter, result => {
            if(this == null)
                return;

            ProcessGuildDataChange(result);

			if(callbackOnSuccess != null) {
				callbackOnSuccess();
			}
		}, customActionAfterError);
	}

    /// <summary>
    /// Sends gameVersion to the login script, and the returned values are applied before the
    /// optional callback runs.
    /// </summary>
    public void ProcessNewLogin(Action callback, Action customActionAfterError = null) {
        object functionParameter = new {
            gameVersion = gameVersion
        };

        cloudscriptHandler.ExecuteCustomCloudscript(CloudHandle.onUserConnected, functionParameter, (PlayFab.ClientModels.ExecuteCloudScriptResult result) => {
            if(this == null)
                return;

            ProcessNewLoginResult(result);

            if(callback != null) {
                callback();
            }
        }, customActionAfterError);
	}

	/// <summary>
	/// Each key in the login result is optional, and a missing or null value keeps the previous
	/// field. ServerTime must be set before DiscardObsoleteGuildInvites, which compares against it.
	/// Guild data is parsed with a null guildDataObj, so guildData itself is kept. A name mismatch
	/// starts the repair script without waiting for it.
	/// </summary>
	private void ProcessNewLoginResult(ExecuteCloudScriptResult result) {
        JsonObject jsonResult = (JsonObject)result.FunctionResult;
        CustomDebug.Log("Deserializing ServerTime");
        object newServerTime;
        jsonResult.TryGetValue("ServerTime", out newServerTime);
        if(newServerTime != null) {
            serverTimeOnLogin = JsonWrapper.DeserializeObject<long>(JsonWrapper.SerializeObject(newServerTime));
            DiscardObsoleteGuildInvites();
        }

        object daily;
        jsonResult.TryGetValue("DailyCounters", out daily);
        if(daily != null) {
            dailyCounters = JsonWrapper.DeserializeObject<DailyCounters>(JsonWrapper.SerializeObject(daily));
        }

        object sgdData;
        jsonResult.TryGetValue("SGDData", out sgdData);
        if(sgdData != null) {
            ProcessNewGuildData(sgdData, null);
            if(CheckIfGuildPlayerNameNotSynced()) {
                FixGuildNameData(delegate {
                    CustomDebug.Log("Guild name fixed");
                }, null);
            }
        }

        object consecutiveLogins;
        jsonResult.TryGetValue("userConsecutiveLogins", out consecutiveLogins);
        if(consecutiveLogins != null) {
            // Convert.ToInt32 accepts any boxed numeric type from the JSON, so a boxed long 5
            // becomes 5. It throws an OverflowException for values outside the int range.
            userConsecutiveLogins = Convert.ToInt32(consecutiveLogins);
        }
	}

	void DiscardObsoleteGuildInvites() {
		CustomDebug.Log("Discard Obsolete Guild Invites");
		// Walks backwards so that RemoveAt does not shift entries that have not been visited yet.
		// An invite with creationTime 1000 is removed when serverTimeOnLogin is 259201001, because
		// 1000 + 259200000 is less than that.
		for(int i = this.guildInvites.Count - 1; i >= 0; i--)
		{
			long inviteCreationTime = this.guildInvites[i].creationTime;
			if (inviteCreationTime + 259200000L < serverTimeOnLogin)
			{
				this.guildInvites.RemoveAt(i);
			}
		}
	}

	/// <summary>
	/// Process the shared group data.
	/// </summary>
	/// <param name="sgdDataObj">Data returned from playfab cloudscript - SGDData</param>
	/// <param name="guildDataObj">Data returned from playfab cloudscript - GuildData</param>
	public void ProcessNewGuildData(object sgdDataObj, object guildDataObj) {
        // A null shared group object resets both guild records to empty instances. Otherwise lodge
        // messages are merged into the inbox, and guildData is replaced only when guildDataObj is
        // given. The UI refresh after this runs in every case, and when guildMenu is present
        // guildChatMenu is used as well.
        if(sgdDataObj == null) {
			guildData = new GuildData();
			guildGroupData = new SharedGroupData();
		} else {
			guildGroupData = JsonWrapper.DeserializeObject<SharedGroupData>(JsonWrapper.SerializeObject(sgdDataObj));
			if(guildGroupData != null && guildGroupData.clanData != null) {
				UpdateInboxMessages(guildGroupData.clanData.lodgeMessages);
			}

			if(guildDataObj != null) {
				guildData = JsonWrapper.DeserializeObject<GuildData>(JsonWrapper.SerializeObject(guildDataObj));
			}
		}

		chatGlobalManager.RefreshFriendsStatusList();

		if(guildMenu != null) {
			guildMenu.RefreshGuildMenu();
			guildChatMenu.SetGlobalChatIfIsInGuild();
		}

		if(activeEventData != null && eventMenu != null) {
			eventMenu.eventInfoUI.guildUI.SetupGuildBar();
		}
	}

	/// <summary>
	/// Returns false unless availableGuildData is true. Otherwise it returns true when this
	/// player's member entry has an empty name or a name different from playerName.
	/// </summary>
	private bool CheckIfGuildPlayerNameNotSynced() {
		if(!availableGuildData) {
			return false;
		}

		for(int i = 0; i < guildGroupData.membersData.members.Count; i++) {
            if(guildGroupData.membersData.members[i].id == playFabId && string.IsNullOrEmpty(guildGroupData.membersData.members[i].name)) {
				return true;
			} else if(guildGroupData.membersData.members[i].id == playFabId && guildGroupData.membersData.members[i].name != playerName) {
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Replaces currentSeason with the result's "UpdateSeason" entry, converted by serializing it
	/// and deserializing it into SeasonData.
	/// </summary>
	private void ProcessSeasonChange(ExecuteCloudScriptResult result) {
		if(result != null && result.FunctionResult != null) {
			object newseasonObj;
			JsonObject jsonResult = (JsonObject)result.FunctionResult;
			if(jsonResult != null) {
				jsonResult.TryGetValue("UpdateSeason", out newseasonObj);
                currentSeason = JsonWrapper.DeserializeObject<SeasonData>(JsonWrapper.SerializeObject(newseasonObj));
			}
		}
	}

	public bool CheckIfSeasonChanged() {
		// For example, LastSeasonLogin 4 with SeasonNumber 5 returns true.
		return playerSeason.LastSeasonLogin < currentSeason.SeasonNumber;
	}

	public void ProcessNewSeasonData(ExecuteCloudScriptResult result) {
		var updateSeason = JsonWrapper.DeserializeObject<OnlineUpdateSeasonResult>(JsonWrapper.SerializeObject(result.FunctionResult));
		playerSeason = updateSeason.PlayerSeason;
		currentSeason = updateSeason.CurrentSeason;
		onlineHighestPosition = updateSeason.HighestPosition;
		// The gain must be computed before legendPoints is overwritten. Old 120 and new 150 give
		// lastGainedLegendPoints 30.
		lastGainedLegendPoints = updateSeason.LegendPoints - legendPoints;
		legendPoints = updateSeason.LegendPoints;
		previousEloRating = updateSeason.PreviousRating;
		currentEloRating = updateSeason.NewRating;
		lastSeasonPosition = updateSeason.LastPosition;

		if(gameMenuManager != null) {
			gameMenuManager.ProcessEndSeason(updateSeason);
		}

		if(battleMenu != null) {
			battleMenu.UpdateAssortedCrateFromRefreshUser();
		}
	}

	/// <summary>
	/// Updates deck data and notifies dependant gameobjects.
	/// </summary>
	public void UpdateDecksAndMenu() {
		ProcessPlayerDecks(serializedDecks);

		if(gameMenuManager != null) {
			gameMenuManager.RefreshHeroImage();
		}
		// The store download runs after the decks are rebuilt and the hero image is refreshed.
		DownloadPlayfabStore();
	}

    /// <summary>
    /// Unserializes decks and picks the current one.
    /// </summary>
    private void ProcessPlayerDecks(List<OnlineDeckData> decks) {
        // Rebuilds customDecks from scratch. A deck that fails to deserialize is skipped and
        // cannot become current. When no deck matches currentDeckId, the first deck is used, and
        // with no decks at all currentPlayerDeck keeps its earlier value.
        bool currentFound = false;
        customDecks = new List<CardDeck>();

        for(int i = 0; i < decks.Count; i++) {
            CardDeck deck = DeserializeDeck(decks[i]);
            if(deck != null) {
                customDecks.Add(deck);
            }

            if(currentDeckId != null && currentDeckId.Equals(decks[i].Id) && deck != null) {
                currentPlayerDeck = deck;
                currentFound = true;
            }
        }

        // Backup for lost current Deck Id reference or any other misscellaneous weirdness
        if(!currentFound) {
            CustomDebug.LogWarning("Current deck not found: " + currentDeckId);
            if(customDecks.Count > 0) {
                currentPlayerDeck = customDecks[0];
            } else {
                CustomDebug.LogWarning("Player has no decks data");
            }
        }
    }

    /// <summary>
    /// The callback receives (true, null) on success, or (false, error) after the error message is
    /// logged, so it must be non-null.
    /// </summary>
    public void ResetPassword(string email, Action<bool, PlayFabError> callback) {
        //The parameters used by the SendAccountRecoveryEmail API
        var sendAccountRecoveryEmailRequest = new SendAccountRecoveryEmailRequest {
            Email = email,
            TitleId = PlayFabSettings.TitleId
        };

        //Call the APIs
        PlayFabClientAPI.SendAccountRecoveryEmail(sendAccountRecoveryEmailRequest,
        response => {
            callback(true, null); //Handle successful response
        },
        error => {
            CustomDebug.LogError(error.ErrorMessage);
            callback(false, error);
        },
        null, null);
    }

    public void ActivateGPGS() {
        CustomDebug.Log("ActivateGPGS");
        googlePlayManager.InitializeGPGS();
    }

    /// <summary>
    /// Requires account info from a completed login, and otherwise reports failure immediately.
    /// Every path shown passes false as the third callback argument. A failed sign-in sets
    /// tipsData.signedOutOfGooglePlayFlag to true.
    /// </summary>
    public void SignInGPGS(Action<bool, string, bool> callback) {
        if(userInfo == null || userInfo.AccountInfo == null) {
            CustomDebug.LogWarning("Stop SignInGPGS due to player not having synced a Playfab account yet");
            callback(false, string.Empty, false);
            return;
        }

        CustomDebug.Log("Starting SignInGPGS, authenticated " + Social.localUser.authenticated);
        if(IsCurrentlySignedInToGPGS()) {
            CustomDebug.Log("Player already signed in, id " + Social.localUser.id + ", saved customId: " + GameStaticData.gpgsId + ", new saved Id: " + googleId);
            ProcessGPGSAccount(callback);
        } else {
            googlePlayManager.SignInGPGS(delegate(bool success, string errorSignIn) {
                if(success) {
                    CustomDebug.Log("SignInGPGS successful. username " + Social.localUser.userName + " and id " + Social.localUser.id);
                    ProcessGPGSAccount(callback);
                } else {
                    CustomDebug.LogError("Error on SignInGPGS " + errorSignIn);
                    tipsData.signedOutOfGooglePlayFlag = true;
                    callback(false, errorSignIn, false);
                }
            });
        }
    }

    /// <summary>
    /// Only whether googleId is empty decides the path: an empty id goes to LinkGPGS, and otherwise
    /// sign-in is reported as successful. Social.localUser.id is logged but not compared with
    /// googleId.
    /// </summary>
    private void ProcessGPGSAccount(Action<bool, string, bool> callback) {
        CustomDebug.Log("ProcessGPGSAccount. Checking if user signed-in " + Social.localUser.id + " corresponds to googleId " + googleId);
        CustomDebug.Log("existing CustomId " + GameStaticData.gpgsId);
        if (string.IsNullOrEmpty(googleId))
        {
            LinkGPGS(callback);
        }
        else
        {
            CustomDebug.Log("Signed in the right GPGS account successfully");
            if(tipsData != null) {
                tipsData.signedOutOfGooglePlayFlag = false;
			}
            callback(true, "Successfully signed in to Google Play Services", false);
        }
    }
}
