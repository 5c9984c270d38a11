/*
 * Logging in stores the combined-info payload PlayFab returns, and UnpackUserInfo later spreads it
 * across title data, profile, user data, statistics and inventory. Saved credentials and settings
 * pass through GameStaticData and a JSON file under Application.persistentDataPath; SavePlayerData
 * writes it, and LoadPlayerData reads it back only when the file's device id matches this device.
 * Reward calls run a cloud script, turn the granted ids into ObtainableItems and apply each one
 * locally through AddObtainedItem. Each callback defined here returns early once this component
 * has been destroyed.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using I2.Loc;
using PlayFab;
using PlayFab.ClientModels;
using PlayFab.Json;
using UnityEngine;
using UnityEngine.Networking;

/// <summary>
/// Account and session: PlayFab login and registration, the local save, the login payload,
/// and the reward calls that hand back granted items.
/// </summary>
public partial class PlayerDataManager : MonoBehaviour
{
    /// <summary>
    /// All three file methods build the same path from this name under
    /// Application.persistentDataPath.
    /// </summary>
    private const string localDataFile = "PlayerData.dat";

    #region LOGIN

    /// <summary>
    /// True only after FinishLogin has run and while the PlayFab client reports a session;
    /// LogoutPlayfab resets the flag.
    /// </summary>
    public bool IsLoggedIn
    {
        get { return finishedLogin && PlayFabClientAPI.IsClientLoggedIn(); }
    }

    /// <summary>
    /// Logs in with the saved email and password, or as a guest by this device's id when no login name is saved.
    /// </summary>
    public void LoginToPlayFab(string loginName, string password, Action<bool, PlayFabError> callback)
    {
        // A null or empty name picks the guest path, and the password is then ignored.
        bool guest = string.IsNullOrEmpty(loginName);
        CustomDebug.Log("LoginToPlayFab, guest " + guest);

        Action<LoginResult> onLogin = loginResult =>
        {
            // Unity's overloaded == reports a destroyed component as null, so a reply that arrives
            // after this object is gone does nothing and never calls back.
            if (this == null)
            {
                return;
            }

            // FinishLogin runs before the callback so callers already see userInfo and playFabId
            // set.
            FinishLogin(loginResult, guest);
            callback(true, null);
        };
        Action<PlayFabError> onError = error =>
        {
            CustomDebug.LogWarning("Failed LoginToPlayFab with error " + error.ErrorMessage);
            if (this == null)
            {
                return;
            }

            // A failed login drops the session flag and PlayFab's stored credentials, so
            // IsLoggedIn is false and the next attempt starts clean.
            LogoutPlayfab();
            callback(false, error);
        };

        if (guest)
        {
            // With CreateAccount, the first guest login from a device id opens a new account, and
            // later logins with the same id return to it.
            PlayFabClientAPI.LoginWithAndroidDeviceID(new LoginWithAndroidDeviceIDRequest()
            {
                TitleId = GameConfigData.PlayfabTitleId,
                AndroidDeviceId = GameStaticData.DeviceId,
                CreateAccount = true,
                InfoRequestParameters = GetInfoRequestParams()
            }, onLogin, onError);
        }
        else
        {
            // This request has no CreateAccount option, so it only reaches an existing account.
            PlayFabClientAPI.LoginWithEmailAddress(new LoginWithEmailAddressRequest()
            {
                TitleId = GameConfigData.PlayfabTitleId,
                Email = loginName,
                Password = password,
                InfoRequestParameters = GetInfoRequestParams()
            }, onLogin, onError);
        }
    }

    /// <summary>
    /// Makes the login reply carry the whole starting state that UnpackUserInfo later reads from
    /// userInfo; display name and tags are the only profile fields asked for.
    /// </summary>
    GetPlayerCombinedInfoRequestParams GetInfoRequestParams()
    {
        return new GetPlayerCombinedInfoRequestParams()
        {
            GetUserAccountInfo = true,
            GetUserInventory = true,
            GetUserVirtualCurrency = true,
            GetUserData = true,
            GetUserReadOnlyData = true,
            GetPlayerStatistics = true,
            GetTitleData = true,
            GetPlayerProfile = true,
            ProfileConstraints = new PlayerProfileViewConstraints() { ShowDisplayName = true, ShowTags = true }
        };
    }

    void FinishLogin(LoginResult loginResult, bool guest)
    {
        // userInfo keeps this payload until the next login; UnpackUserInfo and IsTherePendingMatch
        // read from it.
        userInfo = loginResult.InfoResultPayload;
        playFabId = loginResult.PlayFabId;
        isGuestAccount = guest;
        // An account with no title display name counts as not having chosen one;
        // SetPlayfabDisplayName sets this to true on success.
        accountNameChosen = userInfo.AccountInfo != null && userInfo.AccountInfo.TitleInfo != null &&
                            !string.IsNullOrEmpty(userInfo.AccountInfo.TitleInfo.DisplayName);
        // DateTime.Now is the device's local clock, not PlayFab server time.
        localLoginTime = DateTime.Now;
        finishedLogin = true;

        CustomDebug.Log("Logged in to PlayFab as " + playFabId + ", newly created " + loginResult.NewlyCreated);
        gameAnalytics.SetupAnalytics(gameVersion, playFabId, loginResult.NewlyCreated);
    }

    void LogoutPlayfab()
    {
        finishedLogin = false;
        PlayFabClientAPI.ForgetAllCredentials();
    }

    /// <summary>
    /// Turns the guest account into a registered one: the PlayFab id becomes its user name.
    /// </summary>
    public void RegisterToPlayFab(string username, string password, string email, Action<bool, PlayFabError> callback)
    {
        // AddUsernamePassword attaches these credentials to the account currently logged in, so a
        // session must exist first.
        PlayFabClientAPI.AddUsernamePassword(new AddUsernamePasswordRequest()
        {
            Username = username,
            Email = email,
            Password = password
        },
        result =>
        {
            if (this == null)
            {
                return;
            }

            // The email replaces the saved login name and is written to disk at once, so the name
            // is no longer empty, which LoginToPlayFab treats as the guest case.
            playFabEmail = email;
            isGuestAccount = false;
            SetLoginData(email, password, false);
            SavePlayerData();
            callback(true, null);
        },
        error =>
        {
            CustomDebug.LogWarning("RegisterToPlayFab error " + error.ErrorMessage);
            if (this == null)
            {
                return;
            }

            callback(false, error);
        });
    }

    public void SetPlayfabDisplayName(string displayName, Action<bool, PlayFabError> callback)
    {
        PlayFabClientAPI.UpdateUserTitleDisplayName(new UpdateUserTitleDisplayNameRequest() { DisplayName = displayName },
        result =>
        {
            if (this == null)
            {
                return;
            }

            // Stores the name PlayFab returns, not the one that was requested.
            playerName = result.DisplayName;
            accountNameChosen = true;
            callback(true, null);
        },
        error =>
        {
            CustomDebug.LogWarning("SetPlayfabDisplayName error " + error.ErrorMessage);
            if (this == null)
            {
                return;
            }

            callback(false, error);
        });
    }

    public void UnlinkGPGS()
    {
        // Saved right after sign-out so the local file matches the new login state.
        SignOutGPGS();
        SavePlayerData();
    }

    #endregion

    #region LOCAL DATA

    public void SetLoginData(string loginName, string password, bool withGoogle)
    {
        // These static fields are what SavePlayerData writes and LoadPlayerData restores.
        GameStaticData.loginName = loginName;
        GameStaticData.loginPassword = password;
        GameStaticData.loginWithGoogle = withGoogle;
    }

    public void SavePlayerData()
    {
        // The file holds login details and settings only; no collection or currency is saved
        // locally.
        LocalPlayerData data = new LocalPlayerData();
        data.playFabId = playFabId;
        data.loginName = GameStaticData.loginName;
        data.loginPassword = GameStaticData.loginPassword;
        data.loginWithGoogle = GameStaticData.loginWithGoogle;
        // The device id is stamped so that LoadPlayerData rejects a file saved on another device.
        data.deviceId = SystemInfo.deviceUniqueIdentifier;
        data.musicOn = GameStaticData.musicOn;
        data.soundFxOn = GameStaticData.soundFxOn;
        data.languageVersion = GameStaticData.languageVersion;
        data.disableParticles = GameStaticData.disableParticles;
        data.notificationsOn = GameStaticData.notificationsOn;
        data.crateNotificationsOn = GameStaticData.crateNotificationsOn;
        data.chatInvisibleModeOn = GameStaticData.chatInvisibleModeOn;
        data.friendlyBattle = GameStaticData.friendlyBattle;

        // WriteAllText replaces the whole file each time, and an IO exception isn't caught here.
        File.WriteAllText(Path.Combine(Application.persistentDataPath, localDataFile), JsonUtility.ToJson(data));
    }

    void LoadPlayerData()
    {
        string filePath = Path.Combine(Application.persistentDataPath, localDataFile);
        LocalPlayerData data = null;
        if (File.Exists(filePath))
        {
            try
            {
                // Malformed JSON throws and is handled below; JSON that parses but lacks fields
                // leaves those fields at their defaults.
                data = JsonUtility.FromJson<LocalPlayerData>(File.ReadAllText(filePath));
            }
            catch (Exception)
            {
                CustomDebug.LogError("Corrupted player data file. Deleting it");
                // The bad file is removed so it isn't read again on the next start; data stays
                // null, and the default path below runs.
                File.Delete(filePath);
            }
        }

        // Only accept data saved on this same device
        if (data == null || data.deviceId != SystemInfo.deviceUniqueIdentifier)
        {
            // A missing file, a bad file and another device's file all end here and leave
            // GameStaticData untouched.
            CustomDebug.Log("Can't load player data. Loading default data");
            return;
        }

        // Restores the same settings SavePlayerData writes; playFabId and deviceId are saved but
        // not restored.
        SetLoginData(data.loginName, data.loginPassword, data.loginWithGoogle);
        GameStaticData.musicOn = data.musicOn;
        GameStaticData.soundFxOn = data.soundFxOn;
        GameStaticData.languageVersion = data.languageVersion;
        GameStaticData.disableParticles = data.disableParticles;
        GameStaticData.notificationsOn = data.notificationsOn;
        GameStaticData.crateNotificationsOn = data.crateNotificationsOn;
        GameStaticData.chatInvisibleModeOn = data.chatInvisibleModeOn;
        GameStaticData.friendlyBattle = data.friendlyBattle;
    }

    public void ClearLocalPlayerData()
    {
        GameStaticData.ClearLoginDetails();
        // File.Delete doesn't throw when the file is absent, so this also works with no save.
        File.Delete(Path.Combine(Application.persistentDataPath, localDataFile));
    }

    #endregion

    #region LOGIN PAYLOAD

    public void UnpackUserInfo()
    {
        // Reads the payload stored by FinishLogin, so it needs a successful login first;
        // ProcessUserInfo comes last, after every unpack step.
        UnpackTitleData();
        UnpackUserProfile();
        UnpackUserData();
        UnpackUserStats();
        UnpackInventory();
        // Assigned after all unpack steps, so it takes whatever value they left in serverFlags.
        activePromotions = serverFlags;
        ProcessUserInfo();
    }

    public bool IsTherePendingMatch()
    {
        // Works on the login payload, so it reflects the state at login, not later changes.
        return OnlineData.IsTherePendingMatch(userInfo);
    }

    public void RefreshGuildInvites()
    {
        cloudscriptHandler.ExecuteCustomCloudscript(CloudHandle.onRefreshUserData, new EmptyParams(), result =>
        {
            if (this == null)
            {
                return;
            }

            ProcessInvites(result);
        });
    }

    /// <summary>
    /// Subscribes the registered email to the game's newsletter list.
    /// </summary>
    public IEnumerator SendAccountConfirmationEmail()
    {
        MailchimpData data = new MailchimpData(playFabEmail, playerName, LocalizationManager.CurrentLanguageCode);
        UnityWebRequest request = UnityWebRequest.Post("https://api.mailchimp.com/3.0/lists/" + mailchimpListId + "/members", JsonUtility.ToJson(data));
        request.SetRequestHeader("Content-Type", "application/json");
        UnityWebRequestAsyncOperation operation = request.SendWebRequest();
        // Waits one frame at a time until the request finishes, so it must run as a coroutine
        // through StartCoroutine.
        while (!operation.isDone)
        {
            yield return null;
        }

        // Checked after the wait, since the object may have been destroyed meanwhile.
        if (this == null)
        {
            yield break;
        }

        // On failure the tips flag stays unset and nothing is uploaded.
        if (!string.IsNullOrEmpty(request.error))
        {
            CustomDebug.LogWarning("Newsletter subscription failed: " + request.error);
            yield break;
        }

        // Set locally first, then sent to the server by UploadOnlineTipsStatus.
        tipsData.suscribedGameFlag = true;
        UploadOnlineTipsStatus();
    }

    #endregion

    #region COLLECTION

    public CosmeticItem GetCosmeticItem(string cosmeticId)
    {
        // Returns the first match; null entries are skipped instead of throwing.
        return fullCosmeticCollection.Find(x => x != null && x.uniqueId == cosmeticId);
    }

    public void InitializeOwnedCards()
    {
        // Replaces any earlier collection with one built from GetEmptyOwnedCardsList.
        ownedCardsCollection = new FullOwnedCardCollection(GetEmptyOwnedCardsList());
    }

    /// <summary>
    /// Adds the cards that the asset bundles brought to the owned collection, with no copies.
    /// </summary>
    public void UpdateCardCollection()
    {
        // Does nothing until InitializeOwnedCards has run.
        if (ownedCardsCollection == null)
        {
            return;
        }

        foreach (OwnedCard card in GetEmptyOwnedCardsList())
        {
            // Cards are matched by card script, so a card already present keeps its entry and only
            // new ones are appended.
            if (!ownedCardsCollection.ownedCards.Exists(x => x.cardScript == card.cardScript))
            {
                ownedCardsCollection.ownedCards.Add(card);
            }
        }
    }

    public int GetCurrentTier()
    {
        // The tier is derived from currentEloRating on each call and never stored.
        return GetTierFromElo(currentEloRating);
    }

    public int GetTierFromElo(int eloRating)
    {
        return globalVars.GetPlayerDivision(eloRating);
    }

    bool ShouldSellCardsFromCrate()
    {
        // True only while isOpeningCrates is false and crateContainerIdsToOpen is empty.
        return !isOpeningCrates && crateContainerIdsToOpen.Count == 0;
    }

    /// <summary>
    /// Reads the "Items" a reward call granted ({originalId, changedAmount}; changedAmount is the gems given for a duplicate)
    /// and adds them to the local collection.
    /// </summary>
    List<ObtainableItemReward> ProcessReturnedItemsData(ExecuteCloudScriptResult result)
    {
        List<ObtainableItemReward> rewards = new List<ObtainableItemReward>();
        // No result, a null FunctionResult, no "Items" key or a null "Items" value all give an
        // empty list.
        JsonObject jsonResult = result != null ? (JsonObject)result.FunctionResult : null;
        object itemsObj;
        if (jsonResult == null || !jsonResult.TryGetValue("Items", out itemsObj) || itemsObj == null)
        {
            return rewards;
        }

        // The untyped JSON is serialized back to text and parsed again to get typed
        // ItemRewardResponse entries.
        List<ItemRewardResponse> items = JsonWrapper.DeserializeObject<List<ItemRewardResponse>>(JsonWrapper.SerializeObject(itemsObj));
        for (int i = 0; i < items.Count; i++)
        {
            ObtainableItem item = GetObtainableItem(items[i].originalId);
            // Unknown ids are logged and skipped, so the returned list can be shorter than what
            // was granted.
            if (item == null)
            {
                CustomDebug.LogError("Granted item not found: " + items[i].originalId);
                continue;
            }

            // For example, {originalId: some card, changedAmount: 40} adds 40 gems and not the
            // card, because AddObtainedItem credits gems whenever the amount is above zero.
            rewards.Add(AddObtainedItem(item, items[i].changedAmount));
        }

        return rewards;
    }

    /// <summary>
    /// Adds items the server granted (a deck bundle) to the local collection; duplicates are sold for their sell value.
    /// </summary>
    List<ObtainableItemReward> GrantItemsCrate(List<string> itemIds)
    {
        List<ObtainableItemReward> rewards = new List<ObtainableItemReward>();
        Dictionary<string, int> spareCards = new Dictionary<string, int>();
        for (int i = 0; i < itemIds.Count; i++)
        {
            ObtainableItem item = GetObtainableItem(itemIds[i]);
            if (item == null)
            {
                CustomDebug.LogError("Granted item not found: " + itemIds[i]);
                continue;
            }

            // A cosmetic is a duplicate when already owned, and a card is one when its owned
            // copies already reach its maximum; currency items are never duplicates.
            bool duplicate = item.itemType == ObtainableItemType.cosmetic
                ? ownedCosmetics.Contains((CosmeticItem)item)
                : item.itemType == ObtainableItemType.card &&
                  ownedCardsCollection.GetOwnedCopies((RawCardScript)item) >= GameStaticData.GetMaxCopiesObtainableItem(item);
            // For example, if sellValues[2] is 20, a duplicate of rarity 2 is credited as 20 gems;
            // a rarity at or past the end of sellValues gives 0.
            int sellValue = duplicate && item.cardRarity < sellValues.Count ? sellValues[item.cardRarity] : 0;
            if (duplicate)
            {
                // Counts duplicates per item id: two spare copies of one card make spareCards[id]
                // 2, and all are passed on in one call afterwards.
                spareCards[item.uniqueId] = spareCards.ContainsKey(item.uniqueId) ? spareCards[item.uniqueId] + 1 : 1;
            }

            rewards.Add(AddObtainedItem(item, sellValue));
        }

        if (spareCards.Count > 0)
        {
            // SellSpareCards only runs when at least one item was a duplicate.
            SellSpareCards(spareCards);
        }

        return rewards;
    }

    ObtainableItem GetObtainableItem(string itemId)
    {
        // Searches cards, then cosmetics, then currencies, and returns the first hit, so an id
        // found among cards never reaches the others; null if it is in none.
        ObtainableItem item = GetRawCardFromId(itemId);
        if (item == null)
        {
            item = GetCosmeticItem(itemId);
        }

        // Currencies are searched only when allCurrency and its collection exist.
        if (item == null && allCurrency != null && allCurrency.currencyCollection != null)
        {
            item = allCurrency.currencyCollection.Find(x => x != null && x.uniqueId == itemId);
        }

        return item;
    }

    ObtainableItemReward AddObtainedItem(ObtainableItem item, int changedAmount)
    {
        // A positive changedAmount means the item arrived as gems, so only playerGems changes and
        // the item itself isn't added, whatever its type.
        if (changedAmount > 0)
        {
            playerGems += changedAmount;
        }
        else if (item.itemType == ObtainableItemType.card)
        {
            RawCardScript card = (RawCardScript)item;
            // Heroes go through AddHero and every other card type through AddCard.
            if (card.cardType == CardTypeOptions.Hero)
            {
                ownedCardsCollection.AddHero(card);
            }
            else
            {
                ownedCardsCollection.AddCard(card, true);
            }
        }
        else if (item.itemType == ObtainableItemType.cosmetic)
        {
            // A cosmetic is kept once; granting an owned one again changes nothing here.
            if (!ownedCosmetics.Contains((CosmeticItem)item))
            {
                ownedCosmetics.Add((CosmeticItem)item);
            }
        }
        else
        {
            // Any item that is neither a card nor a cosmetic must be a CurrencyItem, or this cast
            // throws.
            CurrencyItem currency = (CurrencyItem)item;
            // Any currency type other than gems, coins or ticket adds nothing.
            switch (currency.currencyType)
            {
                case CurrencyType.gems:
                    playerGems += currency.amount;
                    break;
                case CurrencyType.coins:
                    playerCoins += currency.amount;
                    break;
                case CurrencyType.ticket:
                    playerTickets += currency.amount;
                    break;
            }
        }

        // changedAmount is the value passed in, not what was credited: a 50-coin currency item
        // added with 0 yields a reward whose changedAmount is 0.
        return new ObtainableItemReward() { originalItem = item, changedAmount = changedAmount };
    }

    #endregion

    #region CLOUDSCRIPT

    /// <summary>
    /// Buys a card or cosmetic of the daily store at its rarity's price, in gems (the big card's price box checks and shows gems).
    /// </summary>
    public void BuyCard(ShopCard shopCard, Action<bool, PlayFabError> callback)
    {
        // A shop card with a card UI sells its card data; otherwise it sells its itemData.
        ObtainableItem item = shopCard.cardUI != null ? (ObtainableItem)shopCard.rawCardData : shopCard.itemData;
        // The price comes from cardBuyValue at the shop card's rarity; the same number is sent as
        // Price, which PlayFab requires to match the store's price, and is later taken from
        // playerGems.
        int price = GameStaticData.cardBuyValue[shopCard.rarity];

        PlayFabClientAPI.PurchaseItem(new PurchaseItemRequest()
        {
            CatalogVersion = GameStaticData.playFabCatalog,
            StoreId = dailyStore,
            ItemId = item.uniqueId,
            VirtualCurrency = GameStaticData.GetCurrencyKey(GameCurrency.gems),
            Price = price
        },
        result =>
        {
            if (this == null)
            {
                return;
            }

            // The local gem balance drops by the same price and the item is added straight away,
            // without reloading the inventory.
            playerGems -= price;
            // Passing 0 makes AddObtainedItem add the item itself rather than gems.
            AddObtainedItem(item, 0);
            gameAnalytics.SendCoinsPurchase(price, item.uniqueId);
            callback(true, null);
        },
        error =>
        {
            CustomDebug.LogError("BuyCard error " + error.ErrorMessage);
            if (this == null)
            {
                return;
            }

            callback(false, error);
        });
    }

    public void ClaimNewLevel(int level, Action<List<ObtainableItemReward>, int> callbackOnSuccess, Action customActionAfterError = null)
    {
        cloudscriptHandler.ExecuteCustomCloudscript(CloudHandle.claimNewLevel, new GenericCloudscriptId<int>(level), result =>
        {
            if (this == null)
            {
                return;
            }

            // currentLevel changes only after the server accepts the claim.
            currentLevel = level;
            // Every tenth level uses levelUpCrate10: level 20 gives 20 % 10 == 0, while level 21
            // gets levelUpCrate; the chosen crate's tier goes to the callback with the rewards.
            CrateItem crate = level % 10 == 0 ? levelUpCrate10 : levelUpCrate;
            callbackOnSuccess(ProcessReturnedItemsData(result), (int)crate.tier);
        }, customActionAfterError);
    }

    /// <summary>
    /// Claims the prize of the finished event run; the run is over afterwards.
    /// </summary>
    public void ClaimArenaPrize(Action<List<ObtainableItemReward>, int> callbackOnSuccess, Action customActionAfterError = null)
    {
        cloudscriptHandler.ExecuteCustomCloudscript(CloudHandle.claimArenaPrize, new EmptyParams(), result =>
        {
            if (this == null)
            {
                return;
            }

            // FunctionResult is re-serialized and parsed as OnlineUpdateClosedDeckResponse to read
            // the max wins, run count and win count.
            OnlineUpdateClosedDeckResponse response = JsonWrapper.DeserializeObject<OnlineUpdateClosedDeckResponse>(JsonWrapper.SerializeObject(result.FunctionResult));
            arenaMaxWins = response.ArenaMaxWins;
            arenaRuns = response.ArenaRuns;
            // A new PlayerTimedEventData replaces the finished run's data.
            playerEventData = new PlayerTimedEventData();
            callbackOnSuccess(ProcessReturnedItemsData(result), response.WinCount);
        }, customActionAfterError);
    }

    public void ClaimGuildArenaPrize(Action<List<ObtainableItemReward>, int> callbackOnSuccess, Action customActionAfterError = null)
    {
        cloudscriptHandler.ExecuteCustomCloudscript(CloudHandle.claimGuildArenaPrize, new EmptyParams(), result =>
        {
            if (this == null)
            {
                return;
            }

            // Unlike ClaimArenaPrize, only WinCount is read; the arena counters and
            // playerEventData stay as they were.
            OnlineUpdateClosedDeckResponse response = JsonWrapper.DeserializeObject<OnlineUpdateClosedDeckResponse>(JsonWrapper.SerializeObject(result.FunctionResult));
            callbackOnSuccess(ProcessReturnedItemsData(result), response.WinCount);
        }, customActionAfterError);
    }

    /// <summary>
    /// Gets back the tickets paid for an event run that was never played.
    /// </summary>
    public void ClaimTicketRefund(Action callbackOnSuccess, Action customActionAfterError = null)
    {
        cloudscriptHandler.ExecuteCustomCloudscript(CloudHandle.claimRefundTickets, new EmptyParams(), result =>
        {
            if (this == null)
            {
                return;
            }

            // The refund is taken from the locally stored AmountPaid, not from the server's reply,
            // and the run data is reset afterwards.
            playerTickets += playerEventData.AmountPaid;
            playerEventData = new PlayerTimedEventData();
            callbackOnSuccess();
        }, customActionAfterError);
    }

    void ProcessPlayerEventData(ExecuteCloudScriptResult result)
    {
        ProcessPlayerEventDataObject(result.FunctionResult);
    }

    void ProcessPlayerEventDataObject(object eventDataObj)
    {
        PlayerTimedEventData eventData = JsonWrapper.DeserializeObject<PlayerTimedEventData>(JsonWrapper.SerializeObject(eventDataObj));
        // A null parse result keeps the current event data instead of clearing it.
        if (eventData != null)
        {
            playerEventData = eventData;
        }
    }

    #endregion
}
