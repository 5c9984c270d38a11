/*
 * Sends player actions to server cloud scripts and copies what comes back into this manager's
 * state. The actions cover the login bonus, guild management, invites, blocking, reporting,
 * cosmetics, promotions and card selling. Most calls go through
 * cloudscriptHandler.ExecuteCustomCloudscript; a few call PlayFabClientAPI.ExecuteCloudScript
 * directly. Success handlers pull named keys from the JsonObject in FunctionResult and replace
 * fields such as guildInvites, blockedPlayers or cosmeticsData. Spare-card selling queues counts
 * in pendingCardsToSell. A self-restarting coroutine drains that queue in batches, waiting longer
 * after each server operation. The remaining members are local helpers for sharing, tips,
 * achievements, practice matches, duplicate-connection blocking and download messages.
 */
using System.Collections;
using System.Collections.Generic;
using I2.Loc;
using PlayFab;
using PlayFab.ClientModels;
using PlayFab.Json;
using UnityEngine;
using System;

public partial class PlayerDataManager : MonoBehaviour
{
	private enum AccountValidationEmailStatus
	{
		NotSent,
		Pending,
		Validated
	}

	/// <summary>
	/// Calls OnGetLoginBonus with no parameters. On success it refreshes daily counters, reports
	/// the claim to analytics, and hands the parsed reward list to the callback.
	/// customActionAfterError is passed straight to the handler for failures.
	/// </summary>
	public void CollectLoginBonusReward(Action<List<ObtainableItemReward>> callbackOnSuccess, Action customActionAfterError = null)
	{
		CustomDebug.Log("CollectLoginBonusReward");
		object args = new { };
		cloudscriptHandler.ExecuteCustomCloudscript(CloudHandle.OnGetLoginBonus, args, delegate(ExecuteCloudScriptResult result)
		{
			// Unity's overloaded equality makes a destroyed MonoBehaviour compare equal to null. A
			// reply that arrives after this object is gone therefore stops here instead of
			// touching its fields. The same guard appears in most server callbacks below.
			if (this == null)
			{
				return;
			}
			// Daily counters are applied before the reward items are parsed.
			this.ProcessDailyCounters(result);
			this.gameAnalytics.SendClaimLoginBonus();
			List<ObtainableItemReward> rewards = this.ProcessReturnedItemsData(result);
			if (callbackOnSuccess != null)
			{
				callbackOnSuccess(rewards);
			}
		}, customActionAfterError);
	}

	/// <summary>
	/// Reads the DailyCounters key and converts the generic JSON value to a DailyCounters instance
	/// by serializing it and deserializing it again. It then rebuilds crate notifications from the
	/// new counters. FunctionResult is cast directly, so it is expected to be a JsonObject here.
	/// </summary>
	private void ProcessDailyCounters(ExecuteCloudScriptResult result)
	{
		JsonObject jsonObject = (JsonObject)result.FunctionResult;
		object inputObject;
		jsonObject.TryGetValue("DailyCounters", out inputObject);
		dailyCounters = JsonWrapper.DeserializeObject<DailyCounters>(JsonWrapper.SerializeObject(inputObject));
		SetupCrateNotifications();
	}

	public void AddIngameNotification(IngameNotification notification)
	{
		notificationQueue.Enqueue(notification);
	}

	/// <summary>
	/// Checks the Android WRITE_EXTERNAL_STORAGE permission first. If it is missing, the permission
	/// is requested. Both the grant and the denial path continue to FinishShareScreenPicture;
	/// denial only adds a warning log.
	/// </summary>
	public void ShareScreenPicture(string message, ShareLocation shareLocation = ShareLocation.undefined)
	{
		CustomDebug.Log("ShareScreenPicture: " + message);
		if (!UniAndroidPermission.IsPermitted(AndroidPermission.WRITE_EXTERNAL_STORAGE))
		{
			CustomDebug.Log("Trying to get android permission");
			UniAndroidPermission.RequestPremission(AndroidPermission.WRITE_EXTERNAL_STORAGE, delegate
			{
				CustomDebug.Log("Received android permission");
				FinishShareScreenPicture(message, shareLocation);
			}, delegate
			{
				if (this == null)
				{
					return;
				}
				CustomDebug.LogWarning("Trying to ShareScreenPicture in Android without WRITE_EXTERNAL_STORAGE permission");
				FinishShareScreenPicture(message, shareLocation);
			});
		}
		else
		{
			FinishShareScreenPicture(message, shareLocation);
		}
	}

	public void FinishShareScreenPicture(string message, ShareLocation shareLocation)
	{
		// The screenshot is always written to the same file name in the persistent data folder, so
		// each share overwrites the previous image.
		string filePath = System.IO.Path.Combine(Application.persistentDataPath, "share.png");
		ScreenCapture.CaptureScreenshot(filePath);
		// ScreenCapture.CaptureScreenshot writes the file at the end of the frame, not
		// immediately. The coroutine therefore waits 0.3 seconds before handing the file path to
		// NativeShare.
		StartCoroutine(ShareWhenCaptured());
		IEnumerator ShareWhenCaptured()
		{
			yield return new WaitForSeconds(0.3f);
			NativeShare.Share(message, filePath);
		}
	}

	/// <summary>
	/// Uses the same permission flow as ShareScreenPicture, ending in FinishShareURL on both the
	/// grant and the denial path.
	/// </summary>
	public void ShareURL(string message, ShareLocation shareLocation = ShareLocation.undefined)
	{
		CustomDebug.Log("ShareURL: " + message);
		if (!UniAndroidPermission.IsPermitted(AndroidPermission.WRITE_EXTERNAL_STORAGE))
		{
			CustomDebug.Log("Trying to get android permission");
			UniAndroidPermission.RequestPremission(AndroidPermission.WRITE_EXTERNAL_STORAGE, delegate
			{
				CustomDebug.Log("Received android permission");
				FinishShareURL(message, shareLocation);
			}, delegate
			{
				if (this == null)
				{
					return;
				}
				CustomDebug.LogWarning("Trying to ShareScreenPicture in Android without WRITE_EXTERNAL_STORAGE permission");
				FinishShareURL(message, shareLocation);
			});
		}
		else
		{
			FinishShareURL(message, shareLocation);
		}
	}

	public void FinishShareURL(string message, ShareLocation shareLocation)
	{
	}

	/// <summary>
	/// Returns the stored progress for the key, or 0 when the key has never been recorded.
	/// </summary>
	public int GetAchievementProgress(string achievementKey)
	{
		return achievementsCurrentData.ContainsKey(achievementKey) ? achievementsCurrentData[achievementKey] : 0;
	}

	/// <summary>
	/// Ranks are keyed by the enum member's name, from ToString. An achievement with no entry
	/// reports rank 0.
	/// </summary>
	public int GetAchievementRank(AvailableAchievements achievement)
	{
		return achievementsData.ContainsKey(achievement.ToString()) ? achievementsData[achievement.ToString()] : 0;
	}

	/// <summary>
	/// Picks the Tips group with the highest maxHeroLevel among groups whose maxHeroLevel is at
	/// least heroLevel, which is fixed at 1. For example, groups with maxHeroLevel 0, 5 and 10 give
	/// 10. Ties keep the first group found because the comparison is strict. A random string is
	/// returned from the chosen group, or an empty string when no group qualifies.
	/// </summary>
	public string GetRandomTip()
	{
		int heroLevel = 1;
		int bestMaxHeroLevel = -1;
		Tips chosenTips = null;
		foreach (Tips candidate in this.tips)
		{
			if (candidate.maxHeroLevel >= heroLevel && candidate.maxHeroLevel > bestMaxHeroLevel)
			{
				bestMaxHeroLevel = candidate.maxHeroLevel;
				chosenTips = candidate;
			}
		}
		if (chosenTips != null)
		{
			// The int overload of Random.Range excludes the upper bound, so the index stays within
			// 0 to Count-1.
			return chosenTips.tips[global::UnityEngine.Random.Range(0, chosenTips.tips.Count)];
		}
		return string.Empty;
	}

	public void OnGuildCreate(string guildName, string guildDescription, bool openedClan, int selectedBadge, int selectedRegion, Action callbackOnSuccess, Action customActionAfterError = null)
	{
		// Open guilds are sent as type 0 and closed guilds as type 1.
		int guildType = ((!openedClan) ? 1 : 0);
		object args = new
		{
			SgdName = guildName,
			SgdDescription = guildDescription,
			Type = guildType,
			SgdBadge = selectedBadge,
			SgdRegion = selectedRegion,
			NewGuild = true,
			TitleId = PlayFabSettings.TitleId
		};
		cloudscriptHandler.ExecuteCustomCloudscript(CloudHandle.createGuild, args, delegate(ExecuteCloudScriptResult result)
		{
			if (this == null)
			{
				return;
			}
			this.ProcessGuildDataChange(result);
			// The coin balance is reduced locally by a fixed 100 rather than from a value read out
			// of the result.
			playerCoins -= 100;
			if (callbackOnSuccess != null)
			{
				callbackOnSuccess();
			}
		}, customActionAfterError);
	}

	/// <summary>
	/// Only the TitleId is sent to leaveGuild. On success the local guild state is cleared through
	/// RemoveGuildData.
	/// </summary>
	public void OnGuildLeave(string guildID, Action callbackOnSuccess, Action customActionAfterError = null)
	{
		object args = new
		{
			TitleId = PlayFabSettings.TitleId
		};
		cloudscriptHandler.ExecuteCustomCloudscript(CloudHandle.leaveGuild, args, delegate
		{
			if (this == null)
			{
				return;
			}
			this.RemoveGuildData();
			if (callbackOnSuccess != null)
			{
				callbackOnSuccess();
			}
		}, customActionAfterError);
	}

	/// <summary>
	/// Passes null for both the shared group data and the guild data to ProcessNewGuildData. This
	/// is the same routine that ProcessGuildDataChange feeds after every guild update.
	/// </summary>
	public void RemoveGuildData()
	{
		CustomDebug.Log("Leaving guild. Saving data");
		ProcessNewGuildData(null, null);
	}

	/// <summary>
	/// Sends the askForGuildLeader request for the given guild and applies the returned guild data.
	/// OnGuildForceAskLeadership differs only in calling changeGuildLeader.
	/// </summary>
	public void OnGuildAskLeadership(string guildID, Action callbackOnSuccess, Action customActionAfterError = null)
	{
		object args = new
		{
			SGDID = guildID,
			TitleId = PlayFabSettings.TitleId
		};
		cloudscriptHandler.ExecuteCustomCloudscript(CloudHandle.askForGuildLeader, args, delegate(ExecuteCloudScriptResult result)
		{
			if (this == null)
			{
				return;
			}
			this.ProcessGuildDataChange(result);
			if (callbackOnSuccess != null)
			{
				callbackOnSuccess();
			}
		}, customActionAfterError);
	}

	public void OnGuildForceAskLeadership(string guildID, Action callbackOnSuccess, Action customActionAfterError = null)
	{
		object args = new
		{
			SGDID = guildID,
			TitleId = PlayFabSettings.TitleId
		};
		cloudscriptHandler.ExecuteCustomCloudscript(CloudHandle.changeGuildLeader, args, delegate(ExecuteCloudScriptResult result)
		{
			if (this == null)
			{
				return;
			}
			this.ProcessGuildDataChange(result);
			if (callbackOnSuccess != null)
			{
				callbackOnSuccess();
			}
		}, customActionAfterError);
	}

	/// <summary>
	/// Reports how many member slots are free: guildMaxUsers minus the member count in the returned
	/// SGDData. For example, a limit of 30 with 27 members gives 3. If the result or its
	/// FunctionResult is null, 0 is reported.
	/// </summary>
	public void GuildCheckSpots(string guildID, Action<int> callbackOnSuccess, Action customActionAfterError = null)
	{
		object args = new
		{
			SGDID = guildID
		};
		cloudscriptHandler.ExecuteCustomCloudscript(CloudHandle.onCheckOtherGuild, args, delegate(ExecuteCloudScriptResult result)
		{
			if (this == null)
			{
				return;
			}
			object inputObject = null;
			if (result != null && result.FunctionResult != null)
			{
				JsonObject jsonObject = (JsonObject)result.FunctionResult;
				if (jsonObject != null)
				{
					jsonObject.TryGetValue("SGDData", out inputObject);
					SharedGroupData sharedGroupData = JsonWrapper.DeserializeObject<SharedGroupData>(JsonWrapper.SerializeObject(inputObject));
					callbackOnSuccess(GameStaticData.guildMaxUsers - sharedGroupData.membersData.members.Count);
					return;
				}
			}
			callbackOnSuccess(0);
		}, customActionAfterError);
	}

	public void OnGuildJoin(string guildID, bool fromInvite, Action callbackOnSuccess, Action customActionAfterError = null)
	{
		object args = new
		{
			SGDID = guildID,
			FromInvite = fromInvite
		};
		cloudscriptHandler.ExecuteCustomCloudscript(CloudHandle.joinGuild, args, delegate(ExecuteCloudScriptResult result)
		{
			if (this == null)
			{
				return;
			}
			// eventRating is cleared before the new guild data and invites are applied.
			eventRating = 0;
			this.ProcessGuildDataChange(result);
			this.ProcessInvites(result);
			// The analytics call reads guildGroupData.clanData.name, so that data must be present
			// once the guild data has been processed.
			gameAnalytics.SendJoinLodge(guildID, guildGroupData.clanData.name);
			if (callbackOnSuccess != null)
			{
				callbackOnSuccess();
			}
		}, customActionAfterError);
	}

	/// <summary>
	/// Replaces guildInvites from the GuildInvites key. If deserialization yields null, an empty
	/// list is stored instead. If the result carries no FunctionResult, the existing list is left
	/// unchanged.
	/// </summary>
	private void ProcessInvites(ExecuteCloudScriptResult result)
	{
		if (result != null && result.FunctionResult != null)
		{
			JsonObject jsonObject = (JsonObject)result.FunctionResult;
			if (jsonObject != null)
			{
				object inputObject;
				jsonObject.TryGetValue("GuildInvites", out inputObject);
				GuildInvitesData guildInvitesData = JsonWrapper.DeserializeObject<GuildInvitesData>(JsonWrapper.SerializeObject(inputObject));
				guildInvites = ((guildInvitesData != null) ? guildInvitesData.invites : new List<Invite>());
			}
		}
	}

	public void OnGuildDataChange(string announcement, string description, int badgeId, int region, int accesibility, Action callbackOnSuccess, Action customActionAfterError = null)
	{
		object args = new
		{
			SGDAnnouncement = announcement,
			SGDDescription = description,
			SGDBadge = badgeId,
			SGDRegion = region,
			TypeGuild = accesibility,
			TitleId = PlayFabSettings.TitleId
		};
		cloudscriptHandler.ExecuteCustomCloudscript(CloudHandle.changeGuildData, args, delegate(ExecuteCloudScriptResult result)
		{
			if (this == null)
			{
				return;
			}
			this.ProcessGuildDataChange(result);
			if (callbackOnSuccess != null)
			{
				callbackOnSuccess();
			}
		}, customActionAfterError);
	}

	/// <summary>
	/// Extracts SGDData and GuildData and forwards both to ProcessNewGuildData. When the result or
	/// either key is missing, null is forwarded for it. An empty result is therefore passed along
	/// the same way RemoveGuildData passes its nulls.
	/// </summary>
	private void ProcessGuildDataChange(ExecuteCloudScriptResult result)
	{
		object sgdDataJson = null;
		object guildDataJson = null;
		if (result != null && result.FunctionResult != null)
		{
			JsonObject jsonObject = (JsonObject)result.FunctionResult;
			if (jsonObject != null)
			{
				jsonObject.TryGetValue("SGDData", out sgdDataJson);
				jsonObject.TryGetValue("GuildData", out guildDataJson);
			}
		}
		ProcessNewGuildData(sgdDataJson, guildDataJson);
	}

	/// <summary>
	/// Overwrites blockedPlayers from the BlockedPlayers key on every call, even when the result
	/// has no FunctionResult. ProcessInvites, by contrast, keeps its old value in that case.
	/// </summary>
	private void ProcessBlockResult(ExecuteCloudScriptResult result)
	{
		object inputObject = null;
		if (result != null && result.FunctionResult != null)
		{
			JsonObject jsonObject = (JsonObject)result.FunctionResult;
			if (jsonObject != null)
			{
				jsonObject.TryGetValue("BlockedPlayers", out inputObject);
			}
		}
		blockedPlayers = JsonWrapper.DeserializeObject<List<string>>(JsonWrapper.SerializeObject(inputObject));
	}

	/// <summary>
	/// Calls the cloud script by name directly through PlayFabClientAPI. An error raised inside the
	/// script is only logged: acceptingGuildInvites is still updated and Success is reported. Only
	/// a failed API call passes its error code to the callback.
	/// </summary>
	public void OnChangeAcceptInvites(bool accept, Action<PlayFabErrorCode> callback)
	{
		CustomExecuteCloudScriptRequest customExecuteCloudScriptRequest = new CustomExecuteCloudScriptRequest("changeAcceptInvites");
		customExecuteCloudScriptRequest.SetParams(new
		{
			AcceptInvites = accept
		});
		PlayFabClientAPI.ExecuteCloudScript(customExecuteCloudScriptRequest, delegate(ExecuteCloudScriptResult result)
		{
			SupportMethods.DisplayCloudScriptLogs(result);
			if (result != null && result.Error != null)
			{
				CustomDebug.LogError("changeAcceptRequest error " + result.Error.Message + "\n" + result.Error.StackTrace);
			}
			acceptingGuildInvites = accept;
			callback(PlayFabErrorCode.Success);
		}, delegate(PlayFabError error)
		{
			callback(error.Error);
		});
	}

	public void OnPositionChange(int newPosition, string playerId, string playerName, bool promoted, Action callbackOnSuccess, Action customActionAfterError = null)
	{
		object args = new
		{
			TargetPlayFabId = playerId,
			NewRole = newPosition,
			TitleId = PlayFabSettings.TitleId
		};
		cloudscriptHandler.ExecuteCustomCloudscript(CloudHandle.changePlayerRole, args, delegate(ExecuteCloudScriptResult result)
		{
			if (this == null)
			{
				return;
			}
			// The rank-change chat message is sent before the returned guild data is processed, so
			// it uses the guild ID held at that moment.
			chatGlobalManager.SendGuildRankChange(playerName, guildData.guildID, promoted, newPosition);
			this.ProcessGuildDataChange(result);
			if (callbackOnSuccess != null)
			{
				callbackOnSuccess();
			}
		}, customActionAfterError);
	}

	public void OnKickMember(string kickedPlayerId, string kickedPlayerName, Action callbackOnSuccess, Action customActionAfterError = null)
	{
		object args = new
		{
			AccountId = kickedPlayerId
		};
		cloudscriptHandler.ExecuteCustomCloudscript(CloudHandle.kickMember, args, delegate(ExecuteCloudScriptResult result)
		{
			if (this == null)
			{
				return;
			}
			// The kick notice is announced to chat using the current playerGuildId before the
			// refreshed guild data is applied.
			chatGlobalManager.SendKicked(kickedPlayerId, kickedPlayerName, playerGuildId);
			this.ProcessGuildDataChange(result);
			if (callbackOnSuccess != null)
			{
				callbackOnSuccess();
			}
		}, customActionAfterError);
	}

	/// <summary>
	/// Sends the message with no success or error callback, so the outcome is not observed here.
	/// </summary>
	public void OnSendChatMessage(string guildId, string text)
	{
		object args = new
		{
			Id = guildId,
			Message = text
		};
		cloudscriptHandler.ExecuteCustomCloudscript(CloudHandle.onChatMessageSend, args);
	}

	public void OnBlockPlayer(string playerId, Action callbackOnSuccess, Action customActionAfterError = null)
	{
		object args = new
		{
			AccountId = playerId
		};
		cloudscriptHandler.ExecuteCustomCloudscript(CloudHandle.onBlockPlayer, args, delegate(ExecuteCloudScriptResult result)
		{
			if (this == null)
			{
				return;
			}
			this.ProcessBlockResult(result);
			if (callbackOnSuccess != null)
			{
				callbackOnSuccess();
			}
		}, customActionAfterError);
	}

	/// <summary>
	/// The server result is ignored; only the caller's callback runs on success.
	/// </summary>
	public void OnReportPlayer(string playerId, Action callbackOnSuccess, Action customActionAfterError = null)
	{
		object args = new
		{
			AccountId = playerId
		};
		cloudscriptHandler.ExecuteCustomCloudscript(CloudHandle.onReportPlayer, args, delegate
		{
			if (this == null)
			{
				return;
			}
			if (callbackOnSuccess != null)
			{
				callbackOnSuccess();
			}
		}, customActionAfterError);
	}

	/// <summary>
	/// Looks up an account by its title display name. The callback receives Success and the
	/// PlayFabId when an account is returned, AccountNotFound with an empty string when none is, or
	/// the PlayFab error code with an empty string on failure. A null callback makes the lookup
	/// have no effect.
	/// </summary>
	public void OnCheckDisplayNameInvite(string displayname, Action<PlayFabErrorCode, string> callback)
	{
		PlayFabClientAPI.GetAccountInfo(new GetAccountInfoRequest
		{
			TitleDisplayName = displayname
		}, delegate(GetAccountInfoResult result)
		{
			if (this == null)
			{
				return;
			}
			if (callback == null)
			{
				return;
			}
			if (result != null && result.AccountInfo != null)
			{
				callback(PlayFabErrorCode.Success, result.AccountInfo.PlayFabId);
			}
			else
			{
				callback(PlayFabErrorCode.AccountNotFound, string.Empty);
			}
		}, delegate(PlayFabError error)
		{
			if (this == null)
			{
				return;
			}
			if (callback == null)
			{
				return;
			}
			callback(error.Error, string.Empty);
		});
	}

	public void OnInviteUserToGuild(string playerId, string playerName, Action callbackOnSuccess, Action customActionAfterError = null)
	{
		object args = new
		{
			AccountId = playerId
		};
		cloudscriptHandler.ExecuteCustomCloudscript(CloudHandle.invitePlayerToGuild, args, delegate
		{
			if (this == null)
			{
				return;
			}
			// The invited player receives a RefreshInvites private message, and a separate notice
			// goes to the inviter's guild chat.
			chatGlobalManager.SendPrivateMessage(playerId, new PrivateMessageData(PrivateMessages.RefreshInvites));
			chatGlobalManager.SendInviting(playerName, playerGuildId);
			if (callbackOnSuccess != null)
			{
				callbackOnSuccess();
			}
		}, customActionAfterError);
	}

	/// <summary>
	/// Updates guildInvites the same way ProcessInvites does, but uses an `as` cast so a missing or
	/// non-object result is skipped. Script errors are logged, and Success is still reported.
	/// </summary>
	public void OnCancelInvite(string clanId, Action<PlayFabErrorCode> callback)
	{
		CustomExecuteCloudScriptRequest customExecuteCloudScriptRequest = new CustomExecuteCloudScriptRequest("cancelInvite");
		customExecuteCloudScriptRequest.SetParams(new
		{
			ClanId = clanId
		});
		PlayFabClientAPI.ExecuteCloudScript(customExecuteCloudScriptRequest, delegate(ExecuteCloudScriptResult result)
		{
			SupportMethods.DisplayCloudScriptLogs(result);
			if (result != null && result.Error != null)
			{
				CustomDebug.LogError("cancel inviteRequest error " + result.Error.Message + "\n" + result.Error.StackTrace);
			}
			JsonObject jsonObject = (result != null) ? (result.FunctionResult as JsonObject) : null;
			if (jsonObject != null)
			{
				object inputObject;
				jsonObject.TryGetValue("GuildInvites", out inputObject);
				GuildInvitesData guildInvitesData = JsonWrapper.DeserializeObject<GuildInvitesData>(JsonWrapper.SerializeObject(inputObject));
				guildInvites = ((guildInvitesData != null) ? guildInvitesData.invites : new List<Invite>());
			}
			callback(PlayFabErrorCode.Success);
		}, delegate(PlayFabError error)
		{
			callback(error.Error);
		});
	}

	public void OnSendRally(string title, string message, Action callbackOnSuccess, Action customActionAfterError = null)
	{
		object args = new
		{
			MessageContainer = message,
			Title = title
		};
		// The server result is ignored; only the caller's callback runs on success.
		cloudscriptHandler.ExecuteCustomCloudscript(CloudHandle.onSendRally, args, delegate
		{
			if (this == null)
			{
				return;
			}
			if (callbackOnSuccess != null)
			{
				callbackOnSuccess();
			}
		}, customActionAfterError);
	}

	public void OnChangeCosmetics(string badge, string cardback, string warcry, Action callbackOnSuccess, Action customActionAfterError = null)
	{
		object args = new
		{
			Badge = badge,
			Cardback = cardback,
			Warcry = warcry
		};
		cloudscriptHandler.ExecuteCustomCloudscript(CloudHandle.changeCosmetics, args, delegate(ExecuteCloudScriptResult result)
		{
			if (this == null)
			{
				return;
			}
			this.ProcessChangedCosmetics(result);
			if (callbackOnSuccess != null)
			{
				callbackOnSuccess();
			}
		}, customActionAfterError);
	}

	/// <summary>
	/// Replaces cosmeticsData from the CosmeticData key when the result has a FunctionResult.
	/// </summary>
	private void ProcessChangedCosmetics(ExecuteCloudScriptResult result)
	{
		if (result != null && result.FunctionResult != null)
		{
			JsonObject jsonObject = (JsonObject)result.FunctionResult;
			if (jsonObject != null)
			{
				object inputObject;
				jsonObject.TryGetValue("CosmeticData", out inputObject);
				cosmeticsData = JsonWrapper.DeserializeObject<CosmeticsData>(JsonWrapper.SerializeObject(inputObject));
			}
		}
	}

	/// <summary>
	/// Queues cards to sell and starts the selling loop only if it was idle. The session-start
	/// request (fromInit) is honoured once per instance through initialDuplicatesAlreadyProcessed.
	/// </summary>
	public void SellSpareCards(Dictionary<string, int> cardsToSell, bool fromInit = false)
	{
		CustomDebug.Log("Sell All Spare");
		if (fromInit)
		{
			if (initialDuplicatesAlreadyProcessed)
			{
				CustomDebug.LogWarning("initialDuplicatesAlreadyProcessed");
				return;
			}
			initialDuplicatesAlreadyProcessed = true;
		}
		// Idle status is measured before merging the new cards. If a batch is in flight or cards
		// are already queued, the running loop picks up the merged counts and no second coroutine
		// is started.
		bool sellingWasIdle = pendingCardsToSell.Keys.Count == 0 && !isSellingCards;
		AddMoreDuplicatesToSell(cardsToSell);
		if (sellingWasIdle)
		{
			StartCoroutine(SellSpareCardsRecursive(fromInit));
		}
	}

	/// <summary>
	/// Adds counts per card id into the pending queue. For example, pending {A:2} plus {A:3, B:1}
	/// becomes {A:5, B:1}.
	/// </summary>
	private void AddMoreDuplicatesToSell(Dictionary<string, int> cardsToSell)
	{
		foreach (string key in cardsToSell.Keys)
		{
			if (pendingCardsToSell.ContainsKey(key))
			{
				pendingCardsToSell[key] += cardsToSell[key];
			}
			else
			{
				pendingCardsToSell.Add(key, cardsToSell[key]);
			}
		}
	}

	/// <summary>
	/// Sells one batch per run and then restarts itself. The wait before a batch is 1000 × min(15,
	/// 1 + inventoryOpsThisSession / 2) ms: 1000 ms after 0 operations, 3000 ms after 4, and capped
	/// at 15000 ms from 28 on.
	/// </summary>
	private IEnumerator SellSpareCardsRecursive(bool spareAtSessionStart)
	{
		float millisToWait = 1000f * Mathf.Min(15f, 1f + (float)inventoryOpsThisSession / 2f);
		// Polls in wait2s steps until enough time has passed since the last inventory operation,
		// or ShouldSellCardsFromCrate allows selling at once.
		while (!ShouldSellCardsFromCrate() && currentMillis() - lastInventoryOperationTime < millisToWait)
		{
			yield return wait2s;
			if (this == null)
			{
				yield break;
			}
		}
		// Removes up to cardsPerCall card ids from the queue. These ids form this run's batch.
		Dictionary<string, int> filteredCardsToSell = GetFilteredSpareCardsToSell(cardsPerCall, ref pendingCardsToSell);
		CustomDebug.Log("Sell spare cards, filteredCardsToSell count " + filteredCardsToSell.Keys.Count + ", remaining " + pendingCardsToSell.Keys.Count);
		if (spareAtSessionStart && gameMenuManager != null)
		{
			gameMenuManager.SetGemsLoading();
		}
		// An empty batch ends the loop. This is the only exit that clears the gems loading display
		// through FinishSellingBulk.
		if (filteredCardsToSell.Keys.Count == 0)
		{
			FinishSellingBulk();
			yield break;
		}
		// Selling is held back while crates are being opened.
		while (isOpeningCrates)
		{
			yield return halfSecDelay;
		}
		if (this == null)
		{
			yield break;
		}
		isSellingCards = true;
		// The completion delegate runs after both success and error from SellBulkCard. It clears
		// isSellingCards, stamps the operation time and increments the operation count, so the
		// next run waits longer before continuing with the queue.
		SellBulkCard(filteredCardsToSell, spareAtSessionStart, delegate
		{
			if (this == null)
			{
				return;
			}
			isSellingCards = false;
			lastInventoryOperationTime = currentMillis();
			inventoryOpsThisSession++;
			StartCoroutine(SellSpareCardsRecursive(spareAtSessionStart));
		});
	}

	/// <summary>
	/// When not logged in, this returns before any server call and does not invoke the callback.
	/// Otherwise the callback is invoked after both a successful and a failed sellCard call.
	/// </summary>
	public void SellBulkCard(Dictionary<string, int> cardsToSell, bool spareAtSessionStart, Action callback)
	{
		if (!IsLoggedIn)
		{
			CustomDebug.LogWarning("Trying to Sell Bulk Card when !IsLoggedIn");
			return;
		}
		object args = new
		{
			CardsToSell = cardsToSell
		};
		cloudscriptHandler.ExecuteCustomCloudscript(CloudHandle.sellCard, args, delegate(ExecuteCloudScriptResult result)
		{
			if (this == null)
			{
				return;
			}
			this.ProcessCardsSold(spareAtSessionStart, result);
			if (callback != null)
			{
				callback();
			}
		}, delegate
		{
			if (callback != null)
			{
				callback();
			}
		});
	}

	/// <summary>
	/// Reads the Amount key as an integer. For any positive amount a gems transaction is sent to
	/// analytics. The local playerGems balance is raised only for session-start sales.
	/// </summary>
	private void ProcessCardsSold(bool spareAtSessionStart, ExecuteCloudScriptResult result)
	{
		if (result != null && result.FunctionResult != null)
		{
			JsonObject jsonObject = (JsonObject)result.FunctionResult;
			if (jsonObject != null)
			{
				object inputObject;
				jsonObject.TryGetValue("Amount", out inputObject);
				int gemsEarned = JsonWrapper.DeserializeObject<int>(JsonWrapper.SerializeObject(inputObject));
				if (gemsEarned > 0)
				{
					if (spareAtSessionStart)
					{
						playerGems += gemsEarned;
					}
					gameAnalytics.SendGemsTransaction(gemsEarned, playerGems, true, string.Empty);
				}
			}
		}
	}

	/// <summary>
	/// Ends the gems loading indicator and refreshes the displayed currencies, if a menu manager
	/// exists.
	/// </summary>
	private void FinishSellingBulk()
	{
		if (gameMenuManager != null)
		{
			gameMenuManager.FinishGemsLoading();
			gameMenuManager.SetGemsAndMoney();
		}
	}

	/// <summary>
	/// Takes the first numberOfCardsToInclude entries, in the dictionary's enumeration order, into
	/// a new batch. The limit counts distinct card ids, not quantities. For example, a limit of 2
	/// on {A:5, B:1, C:3} moves two entries out and leaves one.
	/// </summary>
	private Dictionary<string, int> GetFilteredSpareCardsToSell(int numberOfCardsToInclude, ref Dictionary<string, int> wholeList)
	{
		int taken = 0;
		Dictionary<string, int> batch = new Dictionary<string, int>();
		foreach (string key in wholeList.Keys)
		{
			if (taken >= numberOfCardsToInclude)
			{
				break;
			}
			batch.Add(key, wholeList[key]);
			taken++;
		}
		// Removal happens in a second loop because changing wholeList while enumerating its Keys
		// would throw InvalidOperationException.
		foreach (string cardId in batch.Keys)
		{
			wholeList.Remove(cardId);
		}
		return batch;
	}

	/// <summary>
	/// Replaces userPromotionList from the UserPromotions key on success. No error action is passed
	/// to the handler.
	/// </summary>
	public void SetPromotion(string promotionId)
	{
		object args = new
		{
			PromotionId = promotionId
		};
		cloudscriptHandler.ExecuteCustomCloudscript(CloudHandle.onSetPromotion, args, delegate(ExecuteCloudScriptResult result)
		{
			if (this == null)
			{
				return;
			}
			if (result != null && result.FunctionResult != null)
			{
				JsonObject jsonObject = (JsonObject)result.FunctionResult;
				if (jsonObject != null)
				{
					object inputObject;
					jsonObject.TryGetValue("UserPromotions", out inputObject);
					userPromotionList = JsonWrapper.DeserializeObject<UserPromotionsList>(JsonWrapper.SerializeObject(inputObject));
				}
			}
		});
	}

	/// <summary>
	/// Removes only the first entry with a matching playerId; nothing happens when none matches.
	/// </summary>
	public void RemovePracticeMatch(string playerId)
	{
		for (int i = 0; i < practiceMatchesList.Count; i++)
		{
			if (practiceMatchesList[i].playerId == playerId)
			{
				practiceMatchesList.RemoveAt(i);
				break;
			}
		}
	}

	public void AddPracticeMatch(ChatMessageData chatEvent)
	{
		practiceMatchesList.Add(chatEvent);
	}

	public void ResetFactionPoints()
	{
		faction0Points = 0;
		faction1Points = 0;
	}

	/// <summary>
	/// Shows the duplicate-connection state on whichever of the login, menu and battle managers
	/// exist, cancelling any match search. It then always starts the blocking overlay spinner.
	/// </summary>
	public void BlockGame()
	{
		if (loginMenuManager != null)
		{
			loginMenuManager.DuplicateConnection();
		}
		if (gameMenuManager != null)
		{
			gameMenuManager.CancelSearch();
			gameMenuManager.DisplayMessageNoButtons(LocalizationManager.GetTranslation("CustomErrors/DuplicateConnection"));
		}
		if (battleManager != null)
		{
			battleManager.DisplayMessageNoButtons(LocalizationManager.GetTranslation("CustomErrors/DuplicateConnection"));
		}
		blockingOverlay.StartSpinning(true, true, false);
	}

	/// <summary>
	/// The rated flag is set and uploaded before the rate menu opens, so the prompt is offered
	/// once. Without a menu manager the flag is left untouched and a later call can still show it.
	/// </summary>
	public void CheckShowRateGame()
	{
		if (!tipsData.ratedGameFlag && gameMenuManager != null)
		{
			tipsData.ratedGameFlag = true;
			UploadOnlineTipsStatus();
			gameMenuManager.OpenRateMenu();
		}
	}

	/// <summary>
	/// Counts translation taps until maxTranslateTaps is reached, then sets and uploads the flag.
	/// Once the flag is set, further taps are ignored.
	/// </summary>
	public void AddTapTranslation()
	{
		if (!tipsData.translateTapFlag)
		{
			translateTapCount++;
			if (translateTapCount >= GameStaticData.maxTranslateTaps)
			{
				tipsData.translateTapFlag = true;
				UploadOnlineTipsStatus();
			}
		}
	}

	/// <summary>
	/// Shows a localized tip for insufficient space, a download error or completion. Other
	/// DownloadInfo values and the progress value are ignored.
	/// </summary>
	public void DownloadCallback(AssetBundleManager.DownloadInfo downloadInfo, float progress)
	{
		if (this == null)
		{
			return;
		}
		switch (downloadInfo)
		{
		case AssetBundleManager.DownloadInfo.NotEnoughFreeSpace:
			ShowMiniTip(LocalizationManager.GetTermTranslation("MenuLogin/Intro/SpaceError"));
			break;
		case AssetBundleManager.DownloadInfo.DownloadError:
			ShowMiniTip(LocalizationManager.GetTermTranslation("MenuLogin/Intro/DownloadError"));
			break;
		case AssetBundleManager.DownloadInfo.Complete:
			ShowMiniTip(LocalizationManager.GetTermTranslation("MainMenu/AssetBundles/Completed"));
			break;
		}
	}

	/// <summary>
	/// The text is dropped when no menu manager is present.
	/// </summary>
	private void ShowMiniTip(string text)
	{
		if (gameMenuManager != null)
		{
			gameMenuManager.ShowMenuTipPopup(text);
		}
	}
}
