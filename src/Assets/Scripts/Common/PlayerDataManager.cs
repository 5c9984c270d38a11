/*
 * Connects the player's Google Play Games account to PlayFab, mirrors achievement progress to
 * Google Play Games, grants the starter deck, resumes interrupted in-app purchases, rebuilds the
 * owned card and cosmetic collections from the PlayFab inventory, and uploads user data. Google
 * login signs in to Google Play Games first when needed and then logs in to PlayFab with the
 * server auth code. Pending purchases are resumed one at a time: each finished attempt removes the
 * entry or marks it analyzed, then starts the next until none remain, and finally uploads the IAP
 * data. Uploads of user data go through a coroutine queue guarded by uploadingDataFlag, so only
 * one UpdateUserData sequence is in flight at a time. Many asynchronous callbacks first test `this
 * == null`, which in Unity is true once the MonoBehaviour has been destroyed, so late responses
 * are ignored.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using PlayFab;
using PlayFab.ClientModels;
using PlayFab.Json;
using UnityEngine;
using UnityEngine.SocialPlatforms;
using UnityEngine.SocialPlatforms.GameCenter;
using UnityEngine.Purchasing;
using System;
using I2.Loc;

public partial class PlayerDataManager : MonoBehaviour
{
    /// <summary>
    /// The callback receives success, a PlayFab error (set only when the PlayFab call itself
    /// failed) and a sign-in error string (set only when Google Play Games sign-in failed).
    /// </summary>
    public void LoginToPlayfabWithGoogle(Action<bool, PlayFabError, string> callback)
    {
        CustomDebug.Log("Login to playfab with google. Already signed in? " + IsCurrentlySignedInToGPGS());

        //if the user is signed in to gpgs
        if (IsCurrentlySignedInToGPGS())
        {
            // Already authenticated, so skip the interactive sign-in and go straight to PlayFab.
            LoginWithGoogle(callback);
        }
        else
        {
            googlePlayManager.SignInGPGS((bool success, string errorSignIn) =>
            {
                if (success)
                {
                    CustomDebug.Log("SignInGPGS successful. username " + Social.localUser.userName + " and id " + Social.localUser.id);
                    LoginWithGoogle(callback);
                }
                else
                {
                    CustomDebug.LogError("Error on SignInGPGS " + errorSignIn);
                    // A failed sign-in raises signedOutOfGooglePlayFlag in tipsData, and LinkGPGS
                    // clears it again after a successful link.
                    if (tipsData != null)
                    {
                        tipsData.signedOutOfGooglePlayFlag = true;
                    }
                    // The PlayFab error is null here because PlayFab was never contacted.
                    callback(false, null, errorSignIn);
                }
            });
        }
    }


    /// <summary>
    /// CreateAccount is false, so PlayFab rejects the login when no PlayFab account is linked to
    /// this Google account; the auth code comes from googlePlayManager.
    /// </summary>
    private void LoginWithGoogle(Action<bool, PlayFabError, string> callback)
    {
        CustomDebug.Log("Login with google");

        PlayFabClientAPI.LoginWithGoogleAccount(new LoginWithGoogleAccountRequest()
        {
            ServerAuthCode = googlePlayManager.GetGoogleToken(),
            CreateAccount = false,

            TitleId = GameConfigData.PlayfabTitleId,
            InfoRequestParameters = GetInfoRequestParams()
        },
        (LoginResult loginResult) =>
        {
            // FinishLogin runs before the callback so the caller sees the logged-in state when it
            // continues.
            FinishLogin(loginResult, false);

            callback(true, null, string.Empty);
        },
        (error) =>
        {
            CustomDebug.LogWarning("Failed LoginWithPlayFab with error " + error.ErrorMessage);
            // On failure the PlayFab session is cleared before the error is reported, so no
            // partial login state remains.
            LogoutPlayfab();
            callback(false, error, string.Empty);
        });
    }


    public bool IsCurrentlySignedInToGPGS()
    {
        // True only while the Unity Social API reports the local user as authenticated.
        return Social.localUser.authenticated;
    }

    /// <summary>
    /// ForceLink is false, so linking fails when the Google account already belongs to another
    /// PlayFab account. The third callback argument is true only for LinkedAccountAlreadyClaimed or
    /// AccountAlreadyLinked, and the second carries the localized error text.
    /// </summary>
    void LinkGPGS(Action<bool, string, bool> callback)
    {
        CustomDebug.LogWarning("Linking GPGS id " + Social.localUser.id);

        PlayFabClientAPI.LinkGoogleAccount(new LinkGoogleAccountRequest()
        {
            ForceLink = false,
            ServerAuthCode = googlePlayManager.GetGoogleToken()
        },
        (LinkGoogleAccountResult linkResult) =>
        {
            // The PlayFab response can arrive after this object was destroyed; Unity's overloaded
            // equality makes a destroyed MonoBehaviour compare equal to null.
            if (this == null)
            {
                return;
            }

            CustomDebug.Log("Link Google successful. Syncing achievements now");
            // Linking requires an authenticated Social user, so it is a point where achievement
            // state can be pushed to Google Play Games.
            SyncAllGPGSAchievements();

            GameStaticData.gpgsId = Social.localUser.id;
            googleId = Social.localUser.id;
            CustomDebug.LogWarning("googleId set to " + googleId);
            // Only when no player name exists yet is the Google user name stored, and it goes into
            // playerNameSocial, not playerName.
            if (string.IsNullOrEmpty(playerName))    //if google account hasn't been linked to a profile
            {
                CustomDebug.Log("Changing player name from "+ playerName+" to "+ Social.localUser.userName);

                playerNameSocial = Social.localUser.userName;
            }

            tipsData.signedOutOfGooglePlayFlag = false;
            callback(true, string.Empty, false);
        },
        (errorLinkAccount) =>
        {
            if (this == null)
            {
                return;
            }

            CustomDebug.LogError("Link Google error " + errorLinkAccount.ErrorMessage + ". " + errorLinkAccount.Error);

            if (errorLinkAccount != null && errorLinkAccount.ErrorDetails != null)
            {
                foreach (KeyValuePair<string, List<string>> v in errorLinkAccount.ErrorDetails)
                {
                    foreach (string s in v.Value)
                    {
                        CustomDebug.Log(s);
                    }
                }
            }

            // These two errors mean the Google account is already tied to a PlayFab account, which
            // the caller gets as the forceLinkDialog flag.
            bool forceLinkDialog = errorLinkAccount.Error == PlayFabErrorCode.LinkedAccountAlreadyClaimed || errorLinkAccount.Error == PlayFabErrorCode.AccountAlreadyLinked;

            callback(false, GameStaticData.GetLocalizedPlayfabError(errorLinkAccount.Error), forceLinkDialog);
        });
    }


    public void SignOutGPGS()
    {
        CustomDebug.Log("SignOutGPGS");
        // Signs out of Google Play Games, clears the cached Google id and the static
        // loginWithGoogle flag so later logins do not take the Google path automatically.
        googlePlayManager.SignOutGPGS();
        googleId = string.Empty;
        GameStaticData.loginWithGoogle = false;
    }

    /// <summary>
    /// For each of the three ranks, a rank gets a +1 increment only while the count is at or below
    /// that rank's target. For example, if the targets were 10, 50 and 100 and matchesPlayed is 12,
    /// rank 0 is skipped and ranks 1 and 2 each get one step.
    /// </summary>
    private void UpdateRankedMatchGPGSAchievement(int matchesPlayed, bool matchWon, int matchesWon)
    {
        if (Social.localUser == null || !Social.localUser.authenticated)
        {
            return;
        }

        CustomDebug.Log("GrantRankedMatchAchievement, matchesPlayed " + matchesPlayed + ", matchWon " + matchWon + " matchesWon " + matchesWon);

        //check if should unlock a matches played achievement
        for (int i = 0; i < 3; i++)
        {
            int target = Achievements.GetAchievementTarget(AvailableAchievements.PlayRank, i);

            if (matchesPlayed <= target)
            {
                googlePlayManager.ReportGPGSIncrementAchievement(Achievements.GetGlobalAchievementId(AvailableAchievements.PlayRank, i), 1);
            }
        }

        // Lost matches still count toward the played ranks above but never toward the won ranks.
        if (!matchWon)
            return;

        //check if should unlock a matches won achievement
        for (int i = 0; i < 3; i++)
        {
            int target = Achievements.GetAchievementTarget(AvailableAchievements.WinRank, i);
            if (matchesWon <= target)
            {
                googlePlayManager.ReportGPGSIncrementAchievement(Achievements.GetGlobalAchievementId(AvailableAchievements.WinRank, i), 1);
            }
        }
    }

    /// <summary>
    /// Same per-rank rule as the ranked version, applied to event wins: ranks whose target is below
    /// matchesWon get no increment.
    /// </summary>
    private void UpdateEventMatchGPGSAchievement(int matchesWon)
    {
        if (Social.localUser == null || !Social.localUser.authenticated)
        {
            return;
        }

        CustomDebug.Log("GrantEventMatchAchievement, matchesWon " + matchesWon);

        //check if should unlock a matches won achievement
        for (int i = 0; i < 3; i++)
        {
            int target = Achievements.GetAchievementTarget(AvailableAchievements.Events, i);
            if (matchesWon <= target)
            {
                googlePlayManager.ReportGPGSIncrementAchievement(Achievements.GetGlobalAchievementId(AvailableAchievements.Events, i), 1);
            }
        }
    }

    /// <summary>
    /// Reports the whole rank named by achievementGranted.currentRank as complete in one call,
    /// rather than stepping it.
    /// </summary>
    private void GrantCompleteGPGSAchievement(AchievementProgress achievementGranted)
    {
        if (Social.localUser == null || !Social.localUser.authenticated)
        {
            return;
        }

        CustomDebug.Log("GrantCompleteGPGSAchievement, achievementGranted " + achievementGranted.achievement + ", rank " + achievementGranted.currentRank);
        googlePlayManager.ReportGPGSAchievementComplete(Achievements.GetGlobalAchievementId(achievementGranted.achievement, achievementGranted.currentRank));
    }

    /// <summary>
    /// For every achievement, completes each rank below currentRank, then, for stepped achievements
    /// with progress, adds currentProgress to every rank from currentRank up to rank 2. Example:
    /// currentRank 1 and currentProgress 7 completes rank 0 and increments ranks 1 and 2 by 7 each.
    /// </summary>
    private void SyncAllGPGSAchievements()
    {
        if (Social.localUser == null || !Social.localUser.authenticated)
        {
            return;
        }

        CustomDebug.LogWarning("SyncAllGPGSAchievements");

        List<AchievementProgress> achievementProgressList = Achievements.GetAchievementProgressList(this);
        
        foreach (AchievementProgress player_achievement in achievementProgressList)
        {
            if (player_achievement.currentRank > 0) //if already has at least one rank in the achievement, report it for each of them
            {
                // Ranks are indexed from 0, so currentRank 2 reports ranks 0 and 1.
                for (int i = 0; i < player_achievement.currentRank; i++)
                {
                    googlePlayManager.ReportGPGSAchievementComplete(Achievements.GetGlobalAchievementId(player_achievement.achievement, i));
                }
            }

            //Now also report the progress on an already started achievement
            CustomDebug.Log("Report progress on stepped achievements");
            if (Achievements.IsSteppedGPGSAchievement(player_achievement.achievement))
            {
                // Zero progress sends nothing, so ranks not yet started are left untouched.
                if (player_achievement.currentProgress > 0) //if the player has played this at least 1 time
                {
                    for (int i = player_achievement.currentRank; i < 3; i++)
                    {
                        googlePlayManager.ReportGPGSIncrementAchievement(Achievements.GetGlobalAchievementId(player_achievement.achievement, i), player_achievement.currentProgress);
                    }
                }
            }            
        }
    }
    
    public RawCardScript GetHeroCard(string heroID)
    {
        // Returns the first hero whose uniqueId matches, or null when none does.
        return fullHeroCollection.Where(chosenHero => chosenHero.uniqueId == heroID).FirstOrDefault();
    }


    /// <summary>
    /// The deck is built locally from starterDeck, marked unsynced and made current at once, before
    /// the server grant finishes. The granted card and cosmetic ids are then added to the owned
    /// collections, and the callback always runs with the grant's own result.
    /// </summary>
    public void CreateDefaultDeck(Action<bool, PlayFabError> callback)
    {
        CustomDebug.Log("CreateDefaultDeck");

        CardDeck defaultDeck = new CardDeck(starterDeck, fullCardCollection);
        defaultDeck.syncedToServer = false;
        customDecks.Add(defaultDeck);
        currentPlayerDeck = defaultDeck;
        
        GrantStarterDeck((bool grantDeckSuccess, List<string> cardsGranted, List<string> cosmeticsGranted, PlayFabError grantDeckError) =>
        {

            if (cardsGranted != null) //if did grant the cards
            {
                CustomDebug.Log("$$$ Adding starter deck cards to collection");
                foreach (string cardId in cardsGranted)
                {
                    // Ids are looked up in the regular card collection first; any id not found
                    // there is looked up among the heroes and added as a hero.
                    RawCardScript cardScript = fullCardCollection.Find(x => x.uniqueId == cardId);
                    if (cardScript != null)
                    {
                        ownedCardsCollection.AddCard(cardScript);
                    }
                    else
                    {
                        cardScript = fullHeroCollection.Find(x => x.uniqueId == cardId);
                        ownedCardsCollection.AddHero(cardScript);
                    }
                }

                foreach (string cosmeticId in cosmeticsGranted)
                {
                    // Cosmetic ids that GetCosmeticItem cannot resolve are skipped.
                    CosmeticItem cosmetic = GetCosmeticItem(cosmeticId);
                    if (cosmetic != null)
                    {
                        ownedCosmetics.Add(cosmetic);
                    }
                }

                // Default cosmetics data is created only after the grant returned card ids.
                cosmeticsData = CreateDefaultCosmeticsData();
            }
            else
            {
                CustomDebug.LogError("$$$ GrantStarterDeck returned no cards");
            }

            // Runs whether or not cards were added, so the caller must check grantDeckSuccess
            // itself.
            callback(grantDeckSuccess, grantDeckError);
        });

    }

    /// <summary>
    /// Runs the grantStarterDeck cloud script and reads the string lists under "Cards" and
    /// "Cosmetics" from its result. Success is reported whenever the function result is present,
    /// even when response.Error was set, since that error is only logged.
    /// </summary>
    private void GrantStarterDeck(Action<bool, List<string>, List<string>, PlayFabError> callback)
    {
        CustomExecuteCloudScriptRequest request = new CustomExecuteCloudScriptRequest("grantStarterDeck");
        request.GeneratePlayStreamEvent = true;

        CustomDebug.Log("@@ GrantStarterDeck");

        PlayFabClientAPI.ExecuteCloudScript(request, (ExecuteCloudScriptResult response) =>
        {
            if (this == null)
            {
                return;
            }

            SupportMethods.DisplayCloudScriptLogs(response);

            if (response != null && response.Error != null)
            {
                CustomDebug.LogError("GrantStarterDeck error " + response.Error.Message + "\n" + response.Error.StackTrace);
            }

            // FunctionResult must be a JsonObject for this cast to work.
            JsonObject jsonResult = (JsonObject)response.FunctionResult;

            if (jsonResult != null)
            {
                CustomDebug.Log("Deserializing starter deck cards");

                object objCards;
                // A missing key leaves objCards null; the value is serialized and deserialized
                // again to turn the loose JSON value into a List<string>.
                jsonResult.TryGetValue("Cards", out objCards);
                List<string> cardsGranted = JsonWrapper.DeserializeObject<List<string>>(JsonWrapper.SerializeObject(objCards));

                object objCosmetics;
                jsonResult.TryGetValue("Cosmetics", out objCosmetics);
                List<string> cosmeticsGranted = JsonWrapper.DeserializeObject<List<string>>(JsonWrapper.SerializeObject(objCosmetics));
                
                if (callback != null)
                {
                    callback(true, cardsGranted, cosmeticsGranted, null);
                }
            }
            else
            {
                CustomDebug.LogWarning("Can't deserialize starter deck cards");
                // A null function result reports failure with no PlayFabError, so callers cannot
                // tell it apart from a script that granted nothing.
                callback(false, null, null, null);
            }

        }, (PlayFabError error) =>
        {
            if (this == null)
            {
                return;
            }

            CustomDebug.LogError("GrantStarterDeck error: " + error.ErrorMessage);
            if (callback != null)
            {
                callback(false, null, null, error);
            }
        });
    }



    #region IAP
    /// <summary>
    /// Resumes a single pending purchase per call, picking the next one for the current platform
    /// that is not yet analyzed. Each state resumes the purchase pipeline at its next step, and
    /// each of those steps ends in FinalizePurchaseRestored, which calls back here for the next
    /// entry.
    /// </summary>
    private void RestorePurchases()
    {
        if (this == null)
        {
            return;
        }

        CustomDebug.Log("Starting RestorePurchases");

        // Logs every pending entry, including those for other platforms, before filtering.
        for (int i = 0; i < pendingInAppPurchases.Count; ++i)
        {
            CustomDebug.Log(i + ") platform:" + pendingInAppPurchases[i].platform + ", productId: " + pendingInAppPurchases[i].productId + ", purchaseState: " + pendingInAppPurchases[i].purchaseState);
        }

        CustomDebug.Log("Filtering RestorePurchases for " + Application.platform);

        //Iterate through pendingInAppPurchases to look for iaps that can be restored
        InAppPurchaseData inAppData = GetNextPendingIap();

        if (inAppData == null)
        {
            return;
        }

        // These early returns do not call FinalizePurchaseRestored, so the entry stays pending and
        // no further entries are processed in this pass.
        if (!shopDatabase.allItems.ContainsKey(inAppData.productId))
        {
            CustomDebug.LogError("Shop db doesn't contain iap id " + inAppData.productId);
            return;
        }

        //Get ShopItem for inAppData
        ShopItemInstance item = shopDatabase.allItems[inAppData.productId];

        if (item == null || item.itemData == null || item.inAppItem == null || string.IsNullOrEmpty(item.inAppItem.Sku))
        {
            CustomDebug.LogError("Can`t find restore item in shopdatabase");
            return;
        }
        // Deck purchases share a product id, so the specific deck is chosen by specificId.
        if (item.itemData.itemCategory == ShopItemCategory.DeckIAP)
        {
            if (!shopDatabase.allDeckItems.ContainsKey(inAppData.specificId))
            {
                CustomDebug.LogWarning("Specific deck id not found in shopDatabase.allDeckItems");
                return;
            }
            // The item is the object held in shopDatabase.allItems, so this assignment also
            // changes what later lookups of that product id return.
            item.itemData = shopDatabase.allDeckItems[inAppData.specificId].itemData;
        }


        string newInAppProductId = item.inAppItem.Sku;
        // Only used for the log line below; it does not affect which branch runs.
        string previousInAppProductId = inAppPurchase.GetPurchases().Find(x => x == item.inAppItem.Sku);
        CustomDebug.Log("Previous inAppProductId: " + previousInAppProductId);

        //Get state for inAppData        
        InAppPurchaseData.PurchaseState purchaseState = (InAppPurchaseData.PurchaseState)inAppData.purchaseState;

        //If there is no new product id on server simply remove iap and look for other IAPS
        if (string.IsNullOrEmpty(newInAppProductId))
        {
            // With no SKU, the entry is closed as a failed restore and the loop moves on.
            FinalizePurchaseRestored(inAppData, false);
            return;
        }

        switch (purchaseState)
        {
            // Started and Purchased both resume from purchase processing, which presumably
            // includes receipt validation.
            case InAppPurchaseData.PurchaseState.Started:
            case InAppPurchaseData.PurchaseState.Purchased:
                ProcessPurchase(item, inAppData, (bool result, object shopItem, List<ObtainableItemReward> inAppDataObject) =>
                {
                    FinalizePurchaseRestored(inAppData, result);
                });
                break;
            // The receipt is already validated, so only consumption and finalizing remain.
            case InAppPurchaseData.PurchaseState.ReceiptValidated:
                ConsumePurchase(inAppData, item, (bool result, object shopItem, List<ObtainableItemReward> inAppDataObject) =>
                {
                    FinalizePurchaseRestored(inAppData, result);
                });
                break;
            case InAppPurchaseData.PurchaseState.Consumed:
                FinalizePurchase(inAppData, item, (bool result, object shopItem, List<ObtainableItemReward> inAppDataObject) =>
                {
                    FinalizePurchaseRestored(inAppData, result);
                });
                break;
            // ProductGranted does nothing and does not call FinalizePurchaseRestored, so the
            // restore loop stops here with the entry still pending.
            case InAppPurchaseData.PurchaseState.ProductGranted:
                break;
        }
    }

    private InAppPurchaseData GetNextPendingIap()
    {
        if (pendingInAppPurchases == null)
        {
            return null;
        }

        // Platform is compared as the string form of Application.platform, and analyzedIap
        // excludes entries already tried in this pass.
        return pendingInAppPurchases.Find(x => x.platform == Application.platform.ToString() && !analyzedIap.Contains(x));
    }

    /// <summary>
    /// True only when a pending entry exists for the current platform that has not been analyzed
    /// yet.
    /// </summary>
    private bool ArePendingIap()
    {
        if (pendingInAppPurchases == null || pendingInAppPurchases.Count == 0)
        {
            return false;
        }

        InAppPurchaseData pending = GetNextPendingIap();

        return (pending != null);
    }

    /// <summary>
    /// A pending entry is removed when the restore succeeded, when it has no transaction date (0 or
    /// less), or when the server time is more than 7 days past its transaction date in
    /// milliseconds. For example, an entry dated T and checked at T plus 8 days is dropped even on
    /// failure. Otherwise it is only marked analyzed, so it is skipped for the rest of this pass
    /// but retried later.
    /// </summary>
    private void FinalizePurchaseRestored(InAppPurchaseData inAppData, bool successfulRestore)
    {
        if (successfulRestore)
        {
            RestorePurchasePopup();
        }
        else
        {
            CustomDebug.LogError("Fail to restore purchase " + inAppData.productId + " Step " + inAppData.purchaseState);
        }

        if (pendingInAppPurchases.Contains(inAppData))
        {
            if (successfulRestore || inAppData.transactionDate <= 0 || currentServerTime > inAppData.transactionDate + 7 * GameStaticData.millisPerDay)
            {
                CustomDebug.Log("Remove pending IAP");

                pendingInAppPurchases.Remove(inAppData);
            }
            else
            {
                analyzedIap.Add(inAppData);
            }
        }

        // Recursion continues until every current-platform entry is removed or analyzed, and only
        // then is the IAP data uploaded once.
        if (ArePendingIap())
        {
            RestorePurchases();
        }
        else
        {
            // The upload outcome is only logged; nothing retries on failure.
            UpdateIapData((UpdateUserDataResult updateUserDataResult) =>
            {
                CustomDebug.Log("Finished restoring IAP");
            }, (errorCallback) =>
            {
                CustomDebug.LogWarning("Couldn't finish restoring IAP");
            });
        }
    }

    private void RestorePurchasePopup()
    {
        if (gameMenuManager != null)
        {
            // The gem and money display is refreshed when the message is closed, because restored
            // purchases change those values.
            gameMenuManager.DisplayMessage(LocalizationManager.GetTranslation("MenuShop/HUD/PurchaseRestored"), () =>
            {
                //Recharge gems hud as they change when buying IAP.
                gameMenuManager.SetGemsAndMoney();
            });
        }
    }
    #endregion

    #region deserialize local data from login
    /// <summary>
    /// One OwnedCard for each entry of fullCardCollection, leaving out cards marked notInAlbum; it
    /// serves as the blank album that inventory items are added into.
    /// </summary>
    private List<OwnedCard> GetEmptyOwnedCardsList()
    {
        List<OwnedCard> list = new List<OwnedCard>();

        for (int i = 0; i < fullCardCollection.Count; ++i)
        {
            if (fullCardCollection[i] != null && fullCardCollection[i].notInAlbum)
            {
                continue;
            }

            list.Add(new OwnedCard(fullCardCollection[i]));
        }										   

        return list;
    }
    	
    /// <summary>
    /// Rebuilds the owned cards and cosmetics from the PlayFab inventory, keeping the previous
    /// collection only to carry over each card's isNewCard flag. It also sets the XP boost expiry,
    /// queues crates and records bought decks. Copies beyond the obtainable maximum are counted per
    /// id and sold at the end.
    /// </summary>
    private void DeserializeInventory(List<ItemInstance> inventory)
    {
        FullOwnedCardCollection localCollectionWithAmount = ownedCardsCollection;

        //If cards are server only there is no local cards and a fulllist is needed
        if (localCollectionWithAmount == null )
        {
            // Without an existing collection, an empty album stands in so the isNewCard lookups
            // below find entries with the flag unset.
            localCollectionWithAmount = new FullOwnedCardCollection(GetEmptyOwnedCardsList());
        }

        // The collections are replaced rather than merged, so anything not in this inventory is no
        // longer owned.
        ownedCardsCollection = new FullOwnedCardCollection(GetEmptyOwnedCardsList());
        ownedCosmetics = new List<CosmeticItem>();

        //Remove null cards
        localCollectionWithAmount.ownedCards.RemoveAll(x => x == null || x.cardScript == null);

        ItemInstance itemInstance = null;
        Dictionary<string, int> spareCards = new Dictionary<string, int>();

        //Add cards from inventory to ownedCardCollection
        for (int j = 0; j < inventory.Count; ++j)
        {
            if (inventory[j] == null)
            {
                CustomDebug.Log("Missing inventory item in pos: " + j);
                continue;
            }
            else
            {
                itemInstance = inventory[j];
            }

            if (itemInstance.ItemClass == "Card")
            {
                RawCardScript card = fullCardCollection.Find(x => x.uniqueId == itemInstance.ItemId);
                if (card != null)
                {
                    OwnedCard ownedCard = localCollectionWithAmount.ownedCards.Find(x => x.cardScript.uniqueId == card.uniqueId);

                    // RemainingUses is the number of copies. With a maximum of 3 and RemainingUses
                    // 5, the fourth and fifth AddCard calls exceed the limit, so this id ends with
                    // 2 spares.
                    for (int i = 0; i < itemInstance.RemainingUses; ++i)
                    {
                        //Add card n times
                        ownedCardsCollection.AddCard(card, ownedCard != null && ownedCard.isNewCard);

                        if (ownedCardsCollection.GetOwnedCopies(card) > GameStaticData.GetMaxCopiesObtainableItem(card))
                        {
                            if (spareCards.ContainsKey(card.uniqueId))
                            {
                                spareCards[card.uniqueId]++;
                            }
                            else
                            {
                                spareCards.Add(card.uniqueId, 1);
                            }
                        }
                    }
                }
            }
            else if (itemInstance.ItemClass == "Hero")
            {
                RawCardScript card = fullHeroCollection.Find(x => x.uniqueId == itemInstance.ItemId);

                if (card != null)
                {
                    // A hero is added once, and every use beyond the maximum is a spare. Example:
                    // RemainingUses 3 with a maximum of 1 gives 2 spares.
                    ownedCardsCollection.AddHero(card);

                    int spares = (int)itemInstance.RemainingUses - GameStaticData.GetMaxCopiesObtainableItem(card);
                    if (spares > 0)
                    {
                        spareCards.Add(card.uniqueId, spares);
                    }
                }
            }
            else if (itemInstance.ItemClass == "XpBoost")
            {
                CustomDebug.LogWarning("Found xpBoost!");
                if (itemInstance.Expiration != null)
                {
                    // The boost end is taken from the item's expiration; the last XpBoost item in
                    // the inventory wins.
                    xpBoostUntil = (System.DateTime)itemInstance.Expiration;
                    CustomDebug.LogWarning("xpBoostUntil " + itemInstance.Expiration + ", compared to now " + System.DateTime.UtcNow);
                }
                else
                {
                    CustomDebug.LogError("xpBoost found but Expiration field is null");
                }
            }
            else if (itemInstance.ItemClass == "Cosmetic")
            {
                CosmeticItem c = GetCosmeticItem(itemInstance.ItemId);

                if (c != null)
                {
                    // The first copy of a cosmetic is owned, and every further copy is counted as
                    // a spare under the cosmetic's id.
                    for (int i = 0; i < itemInstance.RemainingUses; ++i)
                    {
                        if (ownedCosmetics.Contains(c))
                        {
                            if (spareCards.ContainsKey(c.uniqueId))
                            {
                                spareCards[c.uniqueId]++;
                            }
                            else
                            {
                                spareCards.Add(c.uniqueId, 1);
                            }
                        }
                        else
                        {
                            ownedCosmetics.Add(c);
                        }
                    }
                }
            }
            else if (itemInstance.ItemClass == "CrateContainer")
            {
                if (itemInstance.RemainingUses >= 1)
                {
                    // The same CrateContainerId object is added once per use, so 3 uses give 3
                    // list entries that share one instance id.
                    CrateContainerId aux = new CrateContainerId();
                    aux.instanceId = itemInstance.ItemInstanceId;
                    aux.itemId = itemInstance.ItemId;
                    for (int i = 0; i < itemInstance.RemainingUses; ++i)
                    {
                        crateContainerIdsToOpen.Add(aux);
                    }
                }
            }
            else if (itemInstance.ItemClass == "DeckBundle")
            {
                if (itemInstance.RemainingUses >= 1)
                {
                    // Only the deck item id is kept, no matter how many uses remain.
                    purchasedDecks.Add(itemInstance.ItemId);
                }
            }
        }

        CustomDebug.Log("Checking duplicates to sell " + spareCards.Keys.Count);
        //If there are spare cards sell them
        if (spareCards.Keys.Count > 0)
        {
            // Spare cards, heroes and cosmetics share one dictionary, so a single sell call
            // handles all of them.
            SellSpareCards(spareCards, true);
        }
    }
    #endregion

    #region Methods used to check new trades/decks/achievements
    public bool IsXpBoostActive()
    {
        // Active only while the stored expiry is later than the current UTC time.
        if (xpBoostUntil.CompareTo(DateTime.UtcNow) > 0)
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Zero once the boost has expired, never a negative span.
    /// </summary>
    public TimeSpan GetXpBoostTimeRemaining()
    {
        if (IsXpBoostActive())
        {
            return xpBoostUntil - DateTime.UtcNow;
        }
        return TimeSpan.Zero;
    }


    /// <summary>
    /// Card counts are expanded into a flat id list; for example {"a": 2, "b": 1} becomes a, a, b
    /// in the dictionary's enumeration order. Returns null when any card id fails to resolve to a
    /// card.
    /// </summary>
    private CardDeck DeserializeDeck(OnlineDeckData onlineDeckData)
    {
        CustomDeckData customDeck = new CustomDeckData();
        customDeck.heroID = onlineDeckData.Hero;
        customDeck.deckName = onlineDeckData.Name;
        customDeck.uniqueId = onlineDeckData.Id;
        customDeck.badgeID = onlineDeckData.Badge;
        customDeck.cardbackID = onlineDeckData.Cardback;
        customDeck.warcryID = onlineDeckData.Warcry;        
        List<string> aux = new List<string>();

        foreach (string key in onlineDeckData.Cards.Keys)
        {
            for(int i = 0; i < onlineDeckData.Cards[key]; ++i)
            {
                aux.Add(key);
            }
        }
        customDeck.cardID = aux.ToArray();

        RawCardScript hero = fullHeroCollection.Find(x => x.uniqueId == onlineDeckData.Hero);
        if (hero == null)
        {
            // With no matching hero, the deck is returned at once without the card check and
            // without lastEditTime.
            return new CardDeck(customDeck, hero, fullCardCollection, customDeck.cardID.Length);
        }

        CardDeck newDeck = new CardDeck(customDeck, hero, fullCardCollection, customDeck.cardID.Length);

        for (int i = 0; i < newDeck.cardLibrary.Count; ++i)
        {
            if (newDeck.cardLibrary[i] == null)
            {
                return null;
            }
        }
        // LastEditTime is read as ticks, which is what this DateTime constructor takes.
        newDeck.lastEditTime = new DateTime(onlineDeckData.LastEditTime);

        return newDeck;
    }
    #endregion

    #region upload data to playfab
    /// <summary>
    /// When not logged in, the data is dropped with only a warning; nothing is stored for a later
    /// retry.
    /// </summary>
    public void UpdateOnlineUserData(Dictionary<string, string> values, List<string> keysToRemove = null)
    {
        if (!IsLoggedIn)
        {
            CustomDebug.LogWarning("Trying to UpdateOnlineUserData but !IsLoggedIn");
            return;
        }
        StartCoroutine(UpdateOnlineUserDataQueue(values, keysToRemove));
    }

    /// <summary>
    /// Waits until no other upload holds uploadingDataFlag, then sends the values. When
    /// keysToRemove is given, a second request removes those keys only after the first succeeds.
    /// The flag is cleared in every final callback.
    /// </summary>
    private IEnumerator UpdateOnlineUserDataQueue(Dictionary<string, string> values, List<string> keysToRemove)
    {
        // Coroutines run on the main thread, so the check of the flag after the loop and the
        // assignment below cannot be interleaved by another queued call.
        while (uploadingDataFlag)
        {
            yield return new WaitForSeconds(0.2f);
        }

        // The object may have been destroyed while this coroutine was waiting.
        if (this == null)
        {
            yield break;
        }

        uploadingDataFlag = true;

        //Update player data online
        UpdateUserDataRequest request = new UpdateUserDataRequest();
        request.Data = values;

        PlayFabClientAPI.UpdateUserData(request, (UpdateUserDataResult response) =>
        {
            if (this == null)
            {
                return;
            }

            if (keysToRemove == null)
            {
                uploadingDataFlag = false;
            }
            else
            {
                // Removal is a separate request sent after the write succeeds, so keys are never
                // removed if the write fails.
                request = new UpdateUserDataRequest();
                CustomDebug.LogWarning("UpdateOnlineUserDataQueue removing keys. 0: "+keysToRemove[0]);
                request.KeysToRemove = keysToRemove;

                PlayFabClientAPI.UpdateUserData(request, (UpdateUserDataResult secondResponse) =>
                {
                    uploadingDataFlag = false;
                }, (error) =>
                {
                    uploadingDataFlag = false;
                });
            }
        }, (error) =>
        {
            if (this == null)
            {
                return;
            }

            // A failed write releases the flag without attempting the key removal.
            uploadingDataFlag = false;
        });
    }




    /// <summary>
    /// Copies the deck's badge, warcry and cardback into the current cosmetics whenever the deck
    /// defines them, then sends the deck id and cosmetics to the updateCurrentDeck cloud script.
    /// Empty deck fields keep the current cosmetic. The callback runs only from the success
    /// handler.
    /// </summary>
    public void UpdateCurrentDeck(System.Action callback = null)
    {
        //the commander of the deck always has to have the same cosmetics as the deck
        if (!string.IsNullOrEmpty(currentPlayerDeck.badgeId))
        {
            cosmeticsData.currentBadge = currentPlayerDeck.badgeId;
        }

        if (!string.IsNullOrEmpty(currentPlayerDeck.warcryId))
        {
            cosmeticsData.currentWarcry = currentPlayerDeck.warcryId;
        }

        if (!string.IsNullOrEmpty(currentPlayerDeck.cardbackId))
        {
            cosmeticsData.currentCardback = currentPlayerDeck.cardbackId;
        }
        // An anonymous object carries the cloud script arguments; its property names become the
        // argument keys.
        object args = new {
                deckId = currentPlayerDeck.deckId,
                badgeId = cosmeticsData.currentBadge,
                cardbackId = cosmeticsData.currentCardback,
                warcryId = cosmeticsData.currentWarcry
            };
        cloudscriptHandler.ExecuteCustomCloudscript(CloudHandle.updateCurrentDeck, args, (ExecuteCloudScriptResult result) =>
        {
            if (this == null)
            {
                return;
            }

            CustomDebug.Log("Deck updated");

            if (gameMenuManager)
            {
                // Refreshes the experience display after the server confirms the deck change.
                gameMenuManager.SetExperience();
            }
            if (callback != null)
            {
                callback();
            }
        });
    }

    public void CreatePlayerSeason()
    {        
        // The script takes no arguments, so an empty anonymous object is sent.
        object args = new { };
        cloudscriptHandler.ExecuteCustomCloudscript(CloudHandle.createPlayerSeason, args, (ExecuteCloudScriptResult result) =>
        {
            if (this == null)
            {
                return;
            }

            CustomDebug.Log("Player season created");
        });
    }

    /// <summary>
    /// Serializes the whole tipsData object as JSON under the "TipsData" key and sends it through
    /// the upload queue, so it waits behind any upload already running.
    /// </summary>
    public void UploadOnlineTipsStatus()
    {
        if (!IsLoggedIn || tipsData == null)
        {
            return;
        }

        Dictionary<string, string> dataToUpload = new Dictionary<string, string>();
        string serializedTipsData = JsonWrapper.SerializeObject(tipsData);
        CustomDebug.Log("Uploading serializedTipsData: " + serializedTipsData);

        dataToUpload.Add("TipsData", serializedTipsData);
        UpdateOnlineUserData(dataToUpload);
    }

    /// <summary>
    /// A friend is refused only once the list already holds more than maxFriends entries, so with a
    /// limit of 50 a list of 50 still accepts one more. The duplicate check relies on Friend's
    /// equality.
    /// </summary>
    public void AddFriendToList(string name, string id)
    {
        if (friendsData.friendList.Count > (GameStaticData.maxFriends))
        {
            if (gameMenuManager != null)
            {
                gameMenuManager.DisplayMessage(LocalizationManager.GetTermTranslation("MainMenu/Friends/TooManyFriends"));
            }
            return;
        }
        Friend newFriend = new Friend();
        newFriend.name = name;
        newFriend.id = id;
        if (friendsData.friendList.Contains(newFriend))
        {
            return;
        }
        friendsData.friendList.Add(newFriend);
        // The friend list is uploaded before the chat status list is refreshed to include the new
        // friend.
        UploadOnlineFriendsData();
        chatGlobalManager.RefreshFriendsStatusList();
    }

    #endregion
}
