/*
 * Sends the player's match, purchase and event outcomes to PlayFab cloud scripts and folds the
 * returned values back into the manager's local state. Purchases go through ClaimDeckPurchase
 * (deck items only), then ReallyFinalizePurchase, which rewrites the stored pending-purchase list
 * before granting the prize. Match results enter through SaveMatchResult or RecordMatchResult,
 * which pick a per-mode recorder. The ranked, unranked and campaign recorders share a result
 * parser that updates XP, rating, guild rating and rank notifications. Server callbacks check
 * `this == null`, Unity's test for a destroyed component, and return without calling the caller
 * back once the manager is gone.
 */
using UnityEngine;
using PlayFab;
using PlayFab.ClientModels;
using System.Collections.Generic;
using I2.Loc;
using PlayFab.Json;
using TMPro;

public partial class PlayerDataManager : MonoBehaviour
{
	/// <summary>
	/// Callers get one result through resultCallback: success flag, an error object (a PlayFabError
	/// or null) and the granted rewards.
	/// </summary>
	void FinalizePurchase(InAppPurchaseData inAppData, ShopItemInstance shopItem, System.Action<bool, object, List<ObtainableItemReward>> resultCallback)
	{
		CustomDebug.Log("FinalizePurchase " + shopItem.id);
		// A deck purchase must first be claimed on the server. Only after that succeeds is the
		// pending purchase removed and the prize granted.
		if (shopItem.itemData.itemCategory == ShopItemCategory.DeckIAP)
		{
			ClaimDeckPurchase(shopItem.itemData.storeId, () =>
			{
				if (this == null)
					return;
				
				ReallyFinalizePurchase(inAppData, shopItem, resultCallback);
			},
			() =>
			{
				if (this == null)
					return;

				// On a failed claim the pending purchase list is left as it was, and the caller
				// only gets false with no rewards.
				CustomDebug.LogError("Error claiming deck purchased");
				resultCallback.Invoke(false, null, null);
			});
		}
		else
		{
			ReallyFinalizePurchase(inAppData, shopItem, resultCallback);
		}
	}

	/// <summary>
	/// Order: drop the purchase from the local pending list, upload the shortened list, and grant
	/// the prize only after the upload succeeds. If the upload fails, the caller gets the PlayFab
	/// error and no prize is granted.
	/// </summary>
	void ReallyFinalizePurchase(InAppPurchaseData inAppData, ShopItemInstance shopItem, System.Action<bool, object, List<ObtainableItemReward>> resultCallback)
	{
		pendingInAppPurchases.Remove(inAppData);
		UpdateIapData(updateRemoveResult =>
		{
			GrantPrize(shopItem.itemData, (bool success, PlayFabError error, List<ObtainableItemReward> rewards) =>
			{
				if (this == null)
					return;

				// The error from GrantPrize is not passed on; the second argument is always null
				// here.
				resultCallback.Invoke(success, null, rewards);
			});
		},
		updateRemoveError =>
		{
			if (this == null)
				return;

			CustomDebug.LogError("Fail to remove purchase data" + updateRemoveError.ErrorMessage);
			resultCallback.Invoke(false, updateRemoveError, null);
		});

		// Runs as soon as the requests are sent, without waiting for the upload or the grant to
		// finish.
		CheckShowRateGame();
	}

	/// <summary>
	/// Tells the onDeckPurchased cloud script which deck was bought. callbackOnSuccess may be null.
	/// customActionAfterError is passed straight to the handler and may also be null.
	/// </summary>
	void ClaimDeckPurchase(string deckId, System.Action callbackOnSuccess, System.Action customActionAfterError = null)
	{
		object methodParams = new DeckPurchaseParams(deckId);
		cloudscriptHandler.ExecuteCustomCloudscript(
			CloudHandle.onDeckPurchased,
			methodParams,
			(ExecuteCloudScriptResult result) =>
			{
				if (this == null)
					return;

				if (callbackOnSuccess != null)
					callbackOnSuccess.Invoke();
			},
			customActionAfterError
		);
	}

	/// <summary>
	/// Uploads the whole pending list, not a diff. It is serialized to JSON under the single
	/// user-data key "PendingInAppPurchase", so an empty list overwrites the stored value with an
	/// empty collection.
	/// </summary>
	void UpdateIapData(System.Action<UpdateUserDataResult> resultCallback, System.Action<PlayFabError> errorCallback)
	{
		// Only the first pending entry is logged, and only when one exists, so indexing [0] is
		// never reached on an empty list.
		if (pendingInAppPurchases.Count > 0)
			CustomDebug.Log("Update iap data with productId " + pendingInAppPurchases[0].productId + ", specificId " + pendingInAppPurchases[0].specificId + ", purchaseState " + pendingInAppPurchases[0].purchaseState + ", transcationId " + pendingInAppPurchases[0].transactionIdentifier);

		var request = new UpdateUserDataRequest();
		request.Data = new Dictionary<string, string>();
		request.Data.Add("PendingInAppPurchase", JsonWrapper.SerializeObject(this.pendingInAppPurchases));
		PlayFabClientAPI.UpdateUserData(request, resultCallback, errorCallback);
	}

	/// <summary>
	/// Reports the start of a match to the server, using the same MatchInfo summary that the result
	/// calls send.
	/// </summary>
	public void SaveMatchStarted(MatchData matchData, System.Action callbackOnSuccess, System.Action customActionAfterError = null)
	{
		object methodParams = new MatchStartedParams(GetMatchInfo(matchData));

		cloudscriptHandler.ExecuteCustomCloudscript(
			CloudHandle.onMatchStarted,
			methodParams,
			(ExecuteCloudScriptResult result) =>
			{
				if (this == null)
					return;

				if (callbackOnSuccess != null)
					callbackOnSuccess.Invoke();
			},
			customActionAfterError
		);
	}

	/// <summary>
	/// Builds the match summary the server receives. ClosedDeck and ClosedDeckBot are labelled
	/// "Event", and every other type, EventAI included, is labelled "Ranked". Each hero id is the
	/// warlord's reference card id when a reference card exists, otherwise the warlord's own
	/// uniqueId.
	/// </summary>
	MatchInfo GetMatchInfo(MatchData matchData)
	{
		return new MatchInfo
		{
			opponentId = matchData.opponentId,
			matchType = matchData.matchType == MatchType.ClosedDeck || matchData.matchType == MatchType.ClosedDeckBot ? "Event" : "Ranked",
			opponentName = matchData.enemyRawBattleData.deckName,
			playerHeroId = matchData.playerRawBattleData.deckWarlord.referenceCard == null ? matchData.playerRawBattleData.deckWarlord.uniqueId : matchData.playerRawBattleData.deckWarlord.referenceCard.uniqueId,
			opponentHeroId = matchData.enemyRawBattleData.deckWarlord.referenceCard == null ? matchData.enemyRawBattleData.deckWarlord.uniqueId : matchData.enemyRawBattleData.deckWarlord.referenceCard.uniqueId
		};
	}

	/// <summary>
	/// Only the five listed match types reach the server. Any other type succeeds at once with no
	/// request. matchWon is a float; callers use 1 for a win.
	/// </summary>
	public void RecordMatchResult(float matchWon, MatchData matchData, System.Action callbackOnSuccess, System.Action callbackAfterError)
	{
		CustomDebug.Log("Save match result " + matchData.matchType + ", won " + matchWon);
		switch (matchData.matchType)
		{
			case MatchType.Ranked:
			case MatchType.RankedBot:
			case MatchType.EventAI:
			case MatchType.ClosedDeck:
			case MatchType.ClosedDeckBot:
				RecordMatchResultInServer(matchWon, matchData, callbackOnSuccess, callbackAfterError);
				break;
			default:
                // Local-only modes still report success, so callers can use one continuation for
                // every match type.
                if (callbackOnSuccess != null)
				    callbackOnSuccess.Invoke();
				break;
		}
	}

	/// <summary>
	/// Sends the win value with the match summary to the saveMatchWinner script. On failure it runs
	/// callbackAfterError and does not call the success callback.
	/// </summary>
	private void RecordMatchResultInServer(float matchwon, MatchData matchData, System.Action callbackOnSuccess, System.Action callbackAfterError)
	{
		CustomDebug.Log("Record match result " + matchwon);
		object methodParams = new MatchResultParams(matchwon, GetMatchInfo(matchData));

		cloudscriptHandler.ExecuteCustomCloudscript(
			CloudHandle.saveMatchWinner,
			methodParams,
			(ExecuteCloudScriptResult result) =>
			{
				if (this == null)
					return;

				if (callbackOnSuccess != null)
					callbackOnSuccess.Invoke();
			},
			callbackAfterError
		);
	}
    
    /// <summary>
    /// Main post-match entry point. It routes each match type to its recorder, and each recorder
    /// eventually calls callbackOnSuccess with an optional rating result and battle log. Several
    /// branches invoke callbackOnSuccess without a null check, so callers must supply one.
    /// </summary>
    public void SaveMatchResult(float matchWon, MatchData matchData, System.Action<OnlineRankedMatchResult, List<BattleLogMatch>> callbackOnSuccess, System.Action callbackAfterError)
    {
        CustomDebug.Log("Save match result " + matchData.matchType);
        switch (matchData.matchType)
        {
            case MatchType.Ranked:
            case MatchType.RankedBot:
                RecordRankedMatchFinished(matchWon, matchData, callbackOnSuccess, callbackAfterError);
                break;
            case MatchType.Unranked:
            case MatchType.UnrankedBot:
                RecordUnrankedMatchFinished(matchWon, matchData, callbackOnSuccess, callbackAfterError);
                break;
            case MatchType.Practice:
                // A win is exactly matchWon == 1. Only a practice win posts a chat notice about
                // the beaten deck, and it does so before the server recording starts.
                if (matchWon == 1)
                    chatGlobalManager.SendPracticeMatchEnd(matchData.opponentId, matchData.enemyRawBattleData.deckName);
                RecordPracticeMatchFinished(matchWon, matchData, callbackOnSuccess);
                break;
            case MatchType.Duel:
                RecordPracticeMatchFinished(matchWon, matchData, callbackOnSuccess);
                break;
            case MatchType.EventAI:
            case MatchType.ClosedDeck:
            case MatchType.ClosedDeckBot:
                RecordEventMatchFinished(matchWon, matchData, callbackOnSuccess, callbackAfterError);
                break;
            case MatchType.PracticeOffline:
            case MatchType.TutorialReplay:
                callbackOnSuccess(null, null);
                break;
            case MatchType.Tutorial:
                // A tutorial win sets rating 30 and XP 90 locally and notifies the server without
                // waiting for it. The result given to the caller is built locally, so it does not
                // depend on the server reply.
                if (matchWon == 1)
                {
                    currentEloRating = 30;
                    currentXp = 90;
                    RecordTutorialFinished();
                }
                callbackOnSuccess(CreateTutorialResult(matchWon), null);
                break;
            // Campaign results do not take matchData; the stage comes from
            // tipsData.campaignStageIndex.
            case MatchType.Campaign:
                RecordCampaignMatchFinished(matchWon, callbackOnSuccess, callbackAfterError);
                break;
            default:
                CustomDebug.LogError("Not recording yet match results for playMode " + matchData.matchType);
                callbackOnSuccess(null, null);
                break;
        }

        // Runs right after the dispatch, before any asynchronous recorder has answered, so the
        // counter is reset whatever the server later replies.
        inventoryOpsThisSession = 0;
    }

    /// <summary>
    /// Fire-and-forget upload of the battle recording under recordName. No success or error
    /// callback is passed, so the caller never learns the outcome.
    /// </summary>
    public void SaveMatchRecording(BattleRecordData battleRecord, string recordName, bool matchCancelled = false)
    {
        CustomDebug.Log("Record match data");
        object methodParams = new MatchRecordParams(recordName, battleRecord, matchCancelled);
        cloudscriptHandler.ExecuteCustomCloudscript(
           CloudHandle.saveMatchRecording,
           methodParams
        );
    }

    /// <summary>
    /// Fetches a stored recording. A null or empty targetPlayerId means the local player's own
    /// playFabId. callback receives null when the reply carries no function result.
    /// </summary>
    public void RecoverMatchRecording(string recordName, System.Action<BattleRecordData> callback, string targetPlayerId = "")
    {
        CustomDebug.Log("Recover recording " + recordName);
        string playerId = string.IsNullOrEmpty(targetPlayerId) ? playFabId : targetPlayerId;
        object methodParams = new RecoverRecordingData(recordName, playerId);

        cloudscriptHandler.ExecuteCustomCloudscript(
            CloudHandle.recoverMatchRecording,
            methodParams,
            (ExecuteCloudScriptResult result) =>
            {
                if (this == null)
                    return;

                BattleRecordData data = ProcessMatchRecording(result);
                callback(data);
            }
        );
    }

    /// <summary>
    /// The reply's FunctionResult is expected to be a JsonObject. Its "Recording" entry is turned
    /// back into text and deserialized to get a typed BattleRecordData from the generic JSON tree.
    /// </summary>
    BattleRecordData ProcessMatchRecording(ExecuteCloudScriptResult result)
    {
        if (result != null && result.FunctionResult != null)
        {
            object fResult;
            JsonObject jsonResult = (JsonObject)result.FunctionResult;

            if (jsonResult != null)
            {
                jsonResult.TryGetValue("Recording", out fResult);
                // A missing entry is only logged; deserialization still runs on the serialized
                // null.
                if (fResult == null)
                    CustomDebug.LogError("Missing recordingData");

                string jsonString = JsonWrapper.SerializeObject(fResult);
                CustomDebug.Log(jsonString);
                return JsonWrapper.DeserializeObject<BattleRecordData>(jsonString);
            }
        }
        return null;
    }

    /// <summary>
    /// Calls onTutorialFinished directly through PlayFabClientAPI with an empty parameter string.
    /// Script-level errors (result.Error) and request failures are only logged, and nothing is
    /// reported back.
    /// </summary>
    void RecordTutorialFinished()
    {
        var request = new CustomExecuteCloudScriptRequest("onTutorialFinished");
        request.SetParams(string.Empty);
        PlayFabClientAPI.ExecuteCloudScript(request, (ExecuteCloudScriptResult result) =>
        {
            SupportMethods.DisplayCloudScriptLogs(result);

            if (result != null && result.Error != null)
            {
                CustomDebug.LogError("onTutorialFinished error " + result.Error.Message + "\n" + result.Error.StackTrace);
            }
        },
        error =>
        {
            CustomDebug.LogError("Error on TutorialFinished for " + playerName + ": " + error.Error);
        },
        null);
    }

    /// <summary>
    /// Event modes need activeEventData. Without it, the caller still gets a success callback with
    /// nulls, so the post-match flow goes on without a server record.
    /// </summary>
    void RecordEventMatchFinished(float matchWon, MatchData matchData, System.Action<OnlineRankedMatchResult, List<BattleLogMatch>> callbackOnSuccess, System.Action callbackAfterError)
    {
        CustomDebug.Log("Record event match finished; won? " + matchWon);

        if (activeEventData == null)
        {
            CustomDebug.LogError("No event data");
            callbackOnSuccess(null, null);
            return;
        }

        // Set before the request goes out, so the dungeon list is flagged for reload even if
        // recording later fails.
        GameMenuManager.reloadDungeonsAfterMatch = true;

        int xp = GetXPFromMatch(matchData.matchType, matchWon);
        object methodParams = new EventMatchFinishedParams(matchWon, playerName);

        cloudscriptHandler.ExecuteCustomCloudscript(
            CloudHandle.onEventMatchFinished,
            methodParams,
            (ExecuteCloudScriptResult result) =>
            {
                if (this == null)
                    return;

                // The reply is parsed by a JSON round trip into EventMatchResult. The local event
                // state is updated before the caller receives the battle log, and the rating
                // result slot is always null for events.
                EventMatchResult newResult = JsonWrapper.DeserializeObject<EventMatchResult>(JsonWrapper.SerializeObject(result.FunctionResult));

                ProcessEventAfterRecordingResult(matchWon, newResult);

                callbackOnSuccess(null, newResult.BattleLogData);
            },
            callbackAfterError
        );
    }

    /// <summary>
    /// Reports practice and duel results with opponent and both hero ids. Both the reply path and
    /// the error path end in callbackOnSuccess, so the caller is never left waiting on failure.
    /// </summary>
    void RecordPracticeMatchFinished(float matchWon, MatchData matchData, System.Action<OnlineRankedMatchResult, List<BattleLogMatch>> callbackOnSuccess)
    {
        CustomDebug.Log("Record practice match finished; won? " + matchWon);
        object methodParams = new PracticeMatchFinishedParams(
            matchWon,
            playerName,
            matchData.opponentId,
            matchData.enemyRawBattleData.deckName,
            matchData.enemyRawBattleData.deckWarlord.referenceCard == null ? matchData.enemyRawBattleData.deckWarlord.uniqueId : matchData.enemyRawBattleData.deckWarlord.referenceCard.uniqueId,
            matchData.playerRawBattleData.deckWarlord.referenceCard == null ? matchData.playerRawBattleData.deckWarlord.uniqueId : matchData.playerRawBattleData.deckWarlord.referenceCard.uniqueId
        );

        cloudscriptHandler.ExecuteCustomCloudscript(
            CloudHandle.onPracticeMatchFinished,
            methodParams,
            (ExecuteCloudScriptResult result) =>
            {
                if (this == null)
                    return;

                if (result != null && result.FunctionResult != null)
                {
                    object fResult;
                    JsonObject jsonResult = (JsonObject)result.FunctionResult;

                    if (jsonResult != null)
                    {
                        // A missing BattleLogData is logged, but the stored battleLogData is still
                        // overwritten with whatever deserializes from the missing value.
                        jsonResult.TryGetValue("BattleLogData", out fResult);
                        if (fResult == null)
                            CustomDebug.LogError("Missing BattleLogData");
                        
                        battleLogData = JsonWrapper.DeserializeObject<List<BattleLogMatch>>(JsonWrapper.SerializeObject(fResult));

                        callbackOnSuccess(null, battleLogData);
                    }
                }
                else
                    callbackOnSuccess(null, null);

                CustomDebug.Log("Finished recording practice match");
            },
            () =>
            {
                CustomDebug.LogWarning("Error recording practice match");
                callbackOnSuccess(null, null);
            }
        );
    }

    /// <summary>
    /// Copies the server's view of the event (attempts, stage, completion flag, prizes and XP) over
    /// the local copy. The server is the source of truth for these fields.
    /// </summary>
    void ProcessEventAfterRecordingResult(float matchWon, EventMatchResult matchResult)
    {
        battleLogData = matchResult.BattleLogData;
        currentXp = matchResult.XP;
        playerEventData.AttemptsLeft = matchResult.attempts;
        playerEventData.CurrentStage = matchResult.CurrentStage;
        playerEventData.EventCompletedFlag = matchResult.EventCompleted;
        playerEventData.PrizeArray = matchResult.Prize;
        playerEventData.PrizeQty = matchResult.PrizeQty;
        if (matchWon == 1)
        {
            // Event rating and the best-stage record only change on a win. For example, with
            // maxEventVictories 3 and a reply at stage 4, the record becomes 4 and the achievement
            // is updated with 4. At stage 3 nothing changes.
            eventRating += matchResult.GainedEventRating;

            if (maxEventVictories < playerEventData.CurrentStage)
            {
                maxEventVictories = playerEventData.CurrentStage;
                UpdateEventMatchGPGSAchievement(maxEventVictories);
            }

            RecordFactionPoints();
        }
		if (matchResult.EventCompleted)
		{
			// playerEventData is dereferenced above, so this fallback to "undefined" only matters
			// if that earlier access did not throw.
			string playerDeck = playerEventData != null ? playerEventData.PlayerDeckId : "undefined";
			gameAnalytics.SendEventCompleted(activeEventData.UniqueId, playerDeck, matchResult.CurrentStage);
		}
    }

    /// <summary>
    /// Ranked and unranked matches share ProcessRankedMatchResult, so an unranked reply also
    /// overwrites rating and XP and increments the ranked played/won counters.
    /// </summary>
    void RecordRankedMatchFinished(float matchWon, MatchData matchData, System.Action<OnlineRankedMatchResult, List<BattleLogMatch>> callbackOnSuccess, System.Action callbackAfterError)
    {
        CustomDebug.Log("Record ranked match finished " + tipsData.campaignStageIndex + "; won? " + matchWon);
        object methodParams = new RankedMatchFinishedParams(matchWon, playerName, GetMatchInfo(matchData));
        cloudscriptHandler.ExecuteCustomCloudscript(
            CloudHandle.onRankedMatchFinished,
            methodParams,
            (ExecuteCloudScriptResult result) =>
            {
                if (this == null)
                    return;

                OnlineRankedMatchResult newResult = ProcessRankedMatchResult(result, matchWon);

                callbackOnSuccess(newResult, newResult.BattleLogData);
            },
            callbackAfterError
        );
    }

    void RecordUnrankedMatchFinished(float matchWon, MatchData matchData, System.Action<OnlineRankedMatchResult, List<BattleLogMatch>> callbackOnSuccess, System.Action callbackAfterError)
    {
        CustomDebug.Log("Record ranked match friendly finished " + tipsData.campaignStageIndex + "; won? " + matchWon);
        object methodParams = new UnrankedMatchFinishedParams(
            matchWon, GetMatchInfo(matchData), playerName, matchData.opponentId,
            matchData.enemyRawBattleData.deckName,
            matchData.enemyRawBattleData.deckWarlord.referenceCard == null ? matchData.enemyRawBattleData.deckWarlord.uniqueId : matchData.enemyRawBattleData.deckWarlord.referenceCard.uniqueId,
            matchData.playerRawBattleData.deckWarlord.referenceCard == null ? matchData.playerRawBattleData.deckWarlord.uniqueId : matchData.playerRawBattleData.deckWarlord.referenceCard.uniqueId
        );
        cloudscriptHandler.ExecuteCustomCloudscript(
            CloudHandle.onUnrankedMatchFinished,
            methodParams,
            (ExecuteCloudScriptResult result) =>
            {
                if (this == null)
                    return;

                OnlineRankedMatchResult newResult = ProcessRankedMatchResult(result, matchWon);

                callbackOnSuccess(newResult, newResult.BattleLogData);
            },
            callbackAfterError
        );
    }

    /// <summary>
    /// A campaign loss is settled locally and sends no request. Any value below 1 counts as a loss
    /// here, matching the == 1 win test used elsewhere.
    /// </summary>
    void RecordCampaignMatchFinished(float matchWon, System.Action<OnlineRankedMatchResult, List<BattleLogMatch>> callbackOnSuccess, System.Action callbackAfterError)
    {
        CustomDebug.Log("Record Campaign match finished " + tipsData.campaignStageIndex + "; won? " + matchWon);

        if (matchWon < 1)
        {
            callbackOnSuccess(CreateLostCampaignResult(), null);
            return;
        }

        // Only a win reaches the server, with the stage index that was just beaten. The index
        // itself is advanced later, in ProcessCampaignMatchResult.
        object methodParams = new CampaignMatchFinishedParams(matchWon, tipsData.campaignStageIndex);
        cloudscriptHandler.ExecuteCustomCloudscript(
            CloudHandle.onCampaignMatchFinished,
            methodParams,
            (ExecuteCloudScriptResult result) =>
            {
                if (this == null)
                    return;

                OnlineRankedMatchResult newResult = ProcessCampaignMatchResult(result);

                callbackOnSuccess(newResult, newResult.BattleLogData);
            },
            callbackAfterError
        );
    }

    /// <summary>
    /// Fire-and-forget with no parameters or callbacks; called only after an event win.
    /// </summary>
    void RecordFactionPoints()
    {
        CustomDebug.Log("Record faction points");
        cloudscriptHandler.ExecuteCustomCloudscript(
            CloudHandle.onRecordFactionPoints,
            null
        );
    }
    
    /// <summary>
    /// A lost campaign keeps the current rating and earns no rating. XP is GetXPFromMatch(Campaign,
    /// 0), which is 0, and doubling under a boost still gives 0.
    /// </summary>
    OnlineRankedMatchResult CreateLostCampaignResult()
    {
        return new OnlineRankedMatchResult
        {
            XP = GetXPFromMatch(MatchType.Campaign, 0),
            NewRating = currentEloRating,
            EarnedRating = 0
        };
    }

    /// <summary>
    /// A tutorial win gives 30 rating and 90 XP, or 180 XP with an active boost. A loss gives 0 for
    /// both. NewRating equals EarnedRating, which matches the 30 that SaveMatchResult stores
    /// locally on a win.
    /// </summary>
    OnlineRankedMatchResult CreateTutorialResult(float matchWon)
    {
        int earnedRating = matchWon == 1 ? 30 : 0;
        return new OnlineRankedMatchResult
        {
            XP = GetXPFromMatch(MatchType.Tutorial, matchWon),
            NewRating = earnedRating,
            EarnedRating = earnedRating
        };
    }

    /// <summary>
    /// Adopts the server's XP, rating and daily counters, then keeps derived state in step: the
    /// guild total, rank notifications, played/won counters and coins.
    /// </summary>
    OnlineRankedMatchResult ProcessRankedMatchResult(ExecuteCloudScriptResult result, float matchWon)
    {
        OnlineRankedMatchResult newResult = JsonWrapper.DeserializeObject<OnlineRankedMatchResult>(JsonWrapper.SerializeObject(result.FunctionResult));

        battleLogData = newResult.BattleLogData;
        currentXp = newResult.XP;
        dailyCounters = newResult.DailyCounters;
        currentEloRating = newResult.NewRating;

        #region update guild rating
        // The guild rating is recomputed as the sum of member ratings, with the local player's
        // entry replaced by the new rating. For example, members at 100 and 200 plus the player
        // moving to 150 gives 450. If the player is not in the list, their rating is not included.
        if (isInGuild)
        {
            int guildRating = 0;
            for (int i = 0; i < guildMembers.Count; i++)
            {
                if (guildMembers[i].id == playFabId)
                {
                    guildMembers[i].rating = currentEloRating;
                    guildRating += currentEloRating;
                }
                else
                    guildRating += guildMembers[i].rating;
            }
            guildGroupData.clanData.rating = guildRating;          
        }
        #endregion

        // Must run after currentEloRating is updated, because it compares the new rating with the
        // old maxRating.
        CheckAndAddRankNotification();

		rankedMatchesPlayed++;
		if (matchWon == 1)
        {
			rankedMatchesWon++;
            // Coins are only added on a win, by the server-given Reward.
            playerCoins += newResult.Reward;
        }
		UpdateRankedMatchGPGSAchievement(rankedMatchesPlayed, matchWon == 1, rankedMatchesWon);

        return newResult;
    }

    /// <summary>
    /// Same state update as the ranked parser, except that battleLogData, match counters and coins
    /// are not touched. It also advances the campaign.
    /// </summary>
    OnlineRankedMatchResult ProcessCampaignMatchResult(ExecuteCloudScriptResult result)
    {
        OnlineRankedMatchResult newResult = JsonWrapper.DeserializeObject<OnlineRankedMatchResult>(JsonWrapper.SerializeObject(result.FunctionResult));

        currentXp = newResult.XP;
        currentEloRating = newResult.NewRating;
        dailyCounters = newResult.DailyCounters;
        #region update guild rating
        if (isInGuild)
        {
            int guildRating = 0;
            for (int i = 0; i < guildMembers.Count; i++)
            {
                if (guildMembers[i].id == playFabId)
                {
                    guildMembers[i].rating = currentEloRating;
                    guildRating += currentEloRating;
                }
                else
                    guildRating += guildMembers[i].rating;
            }
            guildGroupData.clanData.rating = guildRating;
        }
        #endregion

        // Completion only triggers when the index lands exactly on the stage count. With 5 stages,
        // beating index 4 moves it to 5 and marks the campaign completed.
        tipsData.campaignStageIndex++;
        if (tipsData.campaignStageIndex == campaignStages.Length)
        {
            tipsData.campaignCompleted = true;
            gameAnalytics.SendCampaignFinished();
            CustomDebug.LogWarning("Campaign finished!!");
        }

        // The tips status and player data are saved after the stage index changes, so the new
        // stage persists.
        UploadOnlineTipsStatus();

        CheckAndAddRankNotification();
        SavePlayerData();

        return newResult;
    }

    public void ResetTutorial()
    {
        tutorialStageIndex = 0;
    }

    /// <summary>
    /// Acts only when the new rating reaches or passes the best rating so far. A lower tier number
    /// means a higher rank, so a tier below the one of the old maxRating adds a RankUp
    /// notification. Reaching tier 4 without an online account also queues a localized request to
    /// register.
    /// </summary>
    void CheckAndAddRankNotification()
    {
        CustomDebug.Log("CheckAndAddRankNotification with currentEloRating " + currentEloRating + ", and maxRating " + maxRating + ", new tier " + GetCurrentTier() + "; previous tier " + GetTierFromElo(maxRating));
        if (currentEloRating < maxRating)
        {
            CustomDebug.Log("currentEloRating " + currentEloRating + " doesn't exceed previous maxRating " + maxRating);
            return;
        }

        if (GetCurrentTier() < GetTierFromElo(maxRating))
        {
            AddIngameNotification(new IngameNotification(IngameNotification.EType.RankUp, GetCurrentTier()));

            if (GetCurrentTier() == 4 && !hasOnlineAccount)
                AddIngameNotification(new IngameNotification(IngameNotification.EType.PleaseRegisterMessage, LocalizationManager.GetTranslation("MainMenu/Register/PleaseRegister")));
        }

        // Updated last, so the tier comparison above still sees the previous best. Equal ratings
        // also pass through and rewrite the same value.
        maxRating = currentEloRating;
    }

    /// <summary>
    /// The analytics event is sent before the server request and whatever its outcome. The script
    /// receives the opponent id as a plain string, and failures are only logged.
    /// </summary>
    public void CancelMatch(string opponentId, bool matchStarted, string uiState)
    {
        CustomDebug.Log("Cancelling match");

        var request = new CustomExecuteCloudScriptRequest("onMatchCancelled");
        request.SetParams(opponentId);
        gameAnalytics.SendMatchCancelled(opponentId, matchStarted, uiState);

        PlayFabClientAPI.ExecuteCloudScript(request, (ExecuteCloudScriptResult result) =>
        {
            SupportMethods.DisplayCloudScriptLogs(result);

            if (result != null && result.Error != null)
            {
                CustomDebug.LogError("onMatchCancelled error " + result.Error.Message + "\n" + result.Error.StackTrace);
            }
        },
        error =>
        {
            CustomDebug.LogError("Error on CancelMatch for " + playerName + ": " + error.Error);
        },
        null);
    }

    /// <summary>
    /// Tells the server the local player won because the opponent cancelled. Unlike CancelMatch,
    /// the id is wrapped in MatchCancelParams. Errors are only logged.
    /// </summary>
    public void RecordMatchWonByCancel(string opponentId)
    {
        CustomDebug.Log("Recording match won by cancel against " + opponentId);
        var request = new CustomExecuteCloudScriptRequest("onMatchCancelledByEnemy");
        request.SetParams(new MatchCancelParams(opponentId));
        PlayFabClientAPI.ExecuteCloudScript(request, (ExecuteCloudScriptResult result) =>
        {
            SupportMethods.DisplayCloudScriptLogs(result);

            if (result != null && result.Error != null)
            {
                CustomDebug.LogError("onMatchCancelledByEnemy error " + result.Error.Message + "\n" + result.Error.StackTrace);
            }
        },
        error =>
        {
            CustomDebug.LogError("Error on onMatchCancelledByEnemy for " + playerName + ": " + error.Error);
        },
        null);
    }

    /// <summary>
    /// Local XP table: Tutorial 90/0, Campaign 130/0, ranked and unranked 100/30, events from
    /// activeEventData, and 0 for any other type. An active boost doubles the final value; for
    /// example, a boosted ranked loss gives 60.
    /// </summary>
    public int GetXPFromMatch(MatchType playMode, float matchWon)
    {
        int xp = 0;

        switch (playMode)
        {
            case MatchType.Tutorial:
                xp = matchWon == 1 ? 90 : 0;
                break;
            case MatchType.TutorialReplay:
                xp = 0;
                break;
            case MatchType.Campaign:
                xp = matchWon == 1 ? 130 : 0;
                break;
            case MatchType.Ranked:
            case MatchType.RankedBot:
            case MatchType.Unranked:
            case MatchType.UnrankedBot:
                xp = matchWon == 1 ? 100 : 30;
                break;
            case MatchType.EventAI:
            case MatchType.ClosedDeck:
            case MatchType.ClosedDeckBot:
                // Event modes read activeEventData without a null check, so it must be set before
                // they are called.
                xp = matchWon == 1 ? activeEventData.XpPerVictory : activeEventData.XpPerDefeat;
                // A negative configured event XP is replaced by the ranked values, 100 for a win
                // and 30 for a loss.
                if (xp < 0)
                {
                    CustomDebug.LogError("Getting negative XP " + xp + " for event " + activeEventData.UniqueId);
                    xp = matchWon == 1 ? 100 : 30;
                }
                break;
            default:
                CustomDebug.LogWarning("GetXPFromMatch undefined for playMode " + playMode);
                break;
        }

        if (IsXpBoostActive())
        {
            xp *= 2;
            CustomDebug.Log("Grant double Xp due to boost available: " + xp);
        }

        return xp;
    }

	/// <summary>
	/// Tactic and Whispers cards count as spells, and Minion cards as minions. Other card types are
	/// not counted.
	/// </summary>
	public void PlayedCard(PlayModes playMode, RawCardScript cardPlayed)
	{
        switch (cardPlayed.cardType)
		{
			case CardTypeOptions.Tactic:
			case CardTypeOptions.Whispers:
				AddSpellPlayed(playMode);
				break;
			case CardTypeOptions.Minion:
				AddMinionPlayed(playMode);
				break;
		}
	}

	public void KilledUnit(PlayModes playMode, RawCardScript cardKilled)
	{
		switch (cardKilled.cardType)
		{
			case CardTypeOptions.Minion:
				AddMinionKilled(playMode);
				break;
		}
	}

	/// <summary>
	/// This counter and the two below only grow in Ranked and RankedFriendly play modes. In any
	/// other mode the call does nothing.
	/// </summary>
	void AddSpellPlayed(PlayModes playMode)
	{
		switch (playMode)
		{
			case PlayModes.Ranked:
			case PlayModes.RankedFriendly:
				rankedSpellsPlayed++;
				break;
		}
    }

	void AddMinionPlayed(PlayModes playMode)
	{
		switch (playMode)
		{
			case PlayModes.Ranked:
			case PlayModes.RankedFriendly:
				rankedMinionsPlayed++;
				break;
		}
    }

	void AddMinionKilled(PlayModes playMode)
	{
		switch (playMode)
		{
			case PlayModes.Ranked:
			case PlayModes.RankedFriendly:
				rankedMinionsKilled++;
				break;
		}
    }

	/// <summary>
	/// Asks the server to reset the event state, then rebuilds local event data from the reply
	/// before calling back.
	/// </summary>
	public void ResetPlayerEventData(System.Action callbackOnSuccess, System.Action customActionAfterError = null)
	{
        object methodParams = new EmptyParams();
        cloudscriptHandler.ExecuteCustomCloudscript(
			CloudHandle.resetPlayerEventData,
            methodParams,
			(ExecuteCloudScriptResult result) =>
			{
				if (this == null)
					return;

				ProcessPlayerEventData(result);

                if (callbackOnSuccess != null)
					callbackOnSuccess.Invoke();
            },
			customActionAfterError
		);
    }

	/// <summary>
	/// Asks the server to settle the current event stage prize. The reply is parsed the same way as
	/// a reset.
	/// </summary>
	public void ResolveArenaPrize(System.Action callbackOnSuccess, System.Action customActionAfterError = null)
	{
        object methodParams = new EmptyParams();
        cloudscriptHandler.ExecuteCustomCloudscript(
			CloudHandle.resolveEventStagePrize,
			methodParams,
			(ExecuteCloudScriptResult result) =>
			{
				if (this == null)
					return;

				ProcessPlayerEventData(result);

                if (callbackOnSuccess != null)
					callbackOnSuccess.Invoke();
			},
			customActionAfterError
		);
	}

    /// <summary>
    /// Both callbacks are optional. The reply is treated as guild data and applied before
    /// callbackOnSuccess runs.
    /// </summary>
    public void CheckGuildArenaPrize(System.Action callbackOnSuccess = null, System.Action customActionAfterError = null)
    {
        CustomDebug.Log("Trying to check guild reward");
        object methodParams = new EmptyParams();
        cloudscriptHandler.ExecuteCustomCloudscript(
            CloudHandle.checkGuildArenaPrize,
            methodParams,
            (ExecuteCloudScriptResult result) =>
            {
                if (this == null)
                    return;

                ProcessGuildDataChange(result);

                if (callbackOnSuccess != null)
                    callbackOnSuccess.Invoke();
            },
            customActionAfterError
        );
    }
}
