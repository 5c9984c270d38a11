/*
 * Runs player actions that need the PlayFab backend: granting items, choosing and entering timed
 * events, paying with gems or real money, opening crates and refilling decks. Most methods first
 * check local state, then send a CloudScript or client API request, and apply the reply to shared
 * fields such as playerCoins, playerTickets, playerEventData and activeEventData inside the
 * callback. activeEventData is set by RefreshTimedEvents, which GetEventToDisplay calls, and the
 * event methods below expect it to be set. Real-money purchases move through a fixed chain of
 * started, purchased, receipt validated and consumed states, and the pending record is saved with
 * UpdateIapData after each change.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using PlayFab.ClientModels;
using PlayFab;
using I2.Loc;
using System;
using Firebase.Messaging;
using PlayFab.Json;

public partial class PlayerDataManager : MonoBehaviour
{
	/// <summary>
	/// Adds one copy of each catalogue item the player doesn't own yet to the local collection,
	/// then asks the server to grant the same set. A target of "heroes" switches both the local
	/// list (fullHeroCollection) and the CloudScript function name. Any other target, including
	/// null, takes the card path. The local adds happen before the server replies and are kept
	/// whatever it returns; a server error is only logged.
	/// </summary>
	public void unlockAllCards (string target)
	{
		string functionName = "grantAllCardItems";

		if (target == "heroes") {
			functionName = "grantAllHeroItems"; 
			for (int i = 0; i < fullHeroCollection.Count; i++) {
				// Only items with zero copies are added, so calling this again adds nothing new.
				if (ownedCardsCollection.GetHeroOwnedCopies (fullHeroCollection [i]) == 0) {

					ownedCardsCollection.AddHero (fullHeroCollection [i]);

				}

			}

		} else {
			for (int i = 0; i < fullCardCollection.Count; i++) {
				if (ownedCardsCollection.GetOwnedCopies (fullCardCollection [i]) == 0) {
					ownedCardsCollection.AddCard (fullCardCollection [i], false, false);
				}
			}
			functionName = "grantAllCardItems";
		}
		CustomExecuteCloudScriptRequest grantCardsRequest = new CustomExecuteCloudScriptRequest (functionName);
		// Asks PlayFab to emit a PlayStream event for this CloudScript run.
		grantCardsRequest.GeneratePlayStreamEvent = true;
		PlayFabClientAPI.ExecuteCloudScript (grantCardsRequest, (response) => {
			SupportMethods.DisplayCloudScriptLogs (response);
			// A CloudScript runtime error arrives in this success callback with response.Error
			// set; the second lambda only receives API or transport failures.
			if ((response != null) && (response.Error != null)) {
				CustomDebug.LogError ("grantCardsRequest error " + response.Error.Message + "\n" + response.Error.StackTrace);
				return;
			} else {
				CustomDebug.Log ("Done grantCardsRequest");
				return;
			}
		}, (error) => {
			CustomDebug.LogError (error.ErrorMessage);
			return;
		});
	}

	/// <summary>
	/// Prefers the event the player already joined (playerEventData.TimedEventID) if it is still in
	/// eventsData, otherwise falls back to activeEventData as left by RefreshTimedEvents. Example:
	/// the player joined "A", A is still listed, and B is now active, so A is returned.
	/// </summary>
	public TimedEventMainData GetEventToDisplay ()
	{
		RefreshTimedEvents ();
		if (playerEventData != null && !string.IsNullOrEmpty (playerEventData.TimedEventID)) {
			TimedEventMainData playerEvent = eventsData.Find ((x) => x.UniqueId == playerEventData.TimedEventID);
			if (playerEvent != null) {
				return playerEvent;
			}
		}
		return activeEventData;
	}

	/// <summary>
	/// Scans every event whose date window contains the server time and keeps the one with the
	/// highest CurrentEventVersion; because of &lt;=, the later list entry wins a tie.
	/// activeEventData is not cleared first, so it keeps its old value when nothing is available.
	/// Example: versions [3, 5, 5], all available, start null: i=0 picks 3, i=1 picks index 1, i=2
	/// picks index 2, and lastActiveEventData ends as eventsData[1]. timedEventsSynced is false
	/// only while the scan runs.
	/// </summary>
	void RefreshTimedEvents ()
	{
		timedEventsSynced = false;
		for (int i = 0; i < eventsData.Count; i++) {
			if (IsEventAvailableByDate (eventsData [i]) == true) {
				if ((activeEventData == null) ||
				    (activeEventData.CurrentEventVersion <= eventsData [i].CurrentEventVersion)) {
					activeEventData = eventsData [i];
				}
				if (i > 0) {
					lastActiveEventData = eventsData [i - 1];
				} else {
					lastActiveEventData = eventsData [i];
				}
			}
		}
		timedEventsSynced = true;
	}

	/// <summary>
	/// Searches regular cards first, then heroes, and returns null if neither has the id; if an id
	/// is in both lists, the card wins.
	/// </summary>
	public RawCardScript GetRawCardFromId (string uniqueId)
	{
		RawCardScript cardfoundRawCard = fullCardCollection.Find ((x) => x.uniqueId == uniqueId);
		if (cardfoundRawCard == null) {
			cardfoundRawCard = fullHeroCollection.Find ((x) => x.uniqueId == uniqueId);
		}
		return cardfoundRawCard;
	}

	/// <summary>
	/// An event is available when start &lt;= now &lt;= end, so both ends count, with server time
	/// converted to UTC. A null event is never available.
	/// </summary>
	public bool IsEventAvailableByDate (TimedEventMainData timedEvent)
	{
		if (timedEvent == null) {
			return false;
		}
		DateTime currentServerDate = CurrentServerDateTime ();
		if (timedEvent.EndDate.GetNormalDate ().CompareTo (currentServerDate.ToUniversalTime ()) < 0) {
			return false;
		}
		if (currentServerDate.ToUniversalTime ().CompareTo (timedEvent.StartDate.GetNormalDate ()) < 0) {
			return false;
		}
		return true;
	}

	/// <summary>
	/// The result turns negative once the end date has passed; null data logs an error and gives
	/// zero.
	/// </summary>
	public TimeSpan EventTimeLeft (TimedEventMainData eventData)
	{
		if (eventData == null) {
			CustomDebug.LogError ("No event data defined");
			return TimeSpan.Zero;
		}
		DateTime currentServerDate = CurrentServerDateTime ();
		return eventData.EndDate.GetNormalDate () - currentServerDate;
	}

	/// <summary>
	/// Sends up to three of this hero's decks from both factions of the active event, in random
	/// order, together with the chosen faction. The server reply replaces the player's event data
	/// through ProcessPlayerEventDataObject before callbackOnSuccess runs. With no matching deck it
	/// logs and returns without calling either callback.
	/// </summary>
	public void SelectEventWarlord (string warlordId, int faction, Action callbackOnSuccess, Action customActionAfterError = null)
	{
		List<string> potentialDecks = new List<string> ();
		List<string> randomizedDecks = GetWarlordDecksRandomized (warlordId);
		if (randomizedDecks == null || randomizedDecks.Count == 0) {
			CustomDebug.LogError ("No decks available");
			return;
		}
		// These three checks take the first min(3, count) entries; for example, five shuffled
		// decks send the first three.
		if (randomizedDecks.Count > 0) {
			potentialDecks.Add (randomizedDecks [0]);
		}

		if (randomizedDecks.Count > 1) {
			potentialDecks.Add (randomizedDecks [1]);
		}

		if (randomizedDecks.Count > 2) {
			potentialDecks.Add (randomizedDecks [2]);
		}

		var data = new {
			TimedEventId = activeEventData.UniqueId,
			HeroId = warlordId,
			DeckIds = potentialDecks,
			Faction = faction
		};

		cloudscriptHandler.ExecuteCustomCloudscript (CloudHandle.selectEventHero, data, (ExecuteCloudScriptResult result) => {
			// Unity's overloaded == makes a destroyed component compare equal to null, so the
			// reply is dropped if this manager was destroyed while the request was pending.
			if (this == null) {
				return;
			}
			ProcessPlayerEventDataObject (result.FunctionResult);
			if (callbackOnSuccess != null) {
				callbackOnSuccess ();
			}
		}, customActionAfterError);
	}

	/// <summary>
	/// Sends the chosen deck for the active event; as in SelectEventWarlord, the server reply is
	/// stored before the success callback runs.
	/// </summary>
	public void SelectEventDeck (string deckId, Action callbackOnSuccess, Action customActionAfterError = null)
	{
		var data = new {
			TimedEventId = activeEventData.UniqueId,
			DeckId = deckId
		};

		cloudscriptHandler.ExecuteCustomCloudscript (CloudHandle.selectEventDeck, data, (ExecuteCloudScriptResult result) => {
			if (this == null) {
				return;
			}
			ProcessPlayerEventDataObject (result.FunctionResult);
			if (callbackOnSuccess != null) {
				callbackOnSuccess ();
			}
		}, customActionAfterError);
	}

	/// <summary>
	/// Collects the ids of decks in both factions of the active event whose hero matches heroId,
	/// player faction first, then shuffles them with SupportMethods.RandomizeList. Decks that
	/// GetClosedDeckById can't resolve, or that have no hero, are skipped. Returns an empty list
	/// when no event is active.
	/// </summary>
	List<string> GetWarlordDecksRandomized (string heroId)
	{
		List<string> decks = new List<string> ();
		if (activeEventData == null) {
			CustomDebug.LogError ("Can't find active event data");
			return decks;
		}
		FactionData playerFactionData, rivalFactionData;
		playerFactionData = activeEventData.faction1Data;
		rivalFactionData = activeEventData.faction2Data;
		for (int i = 0; i < playerFactionData.Decks.Count; i++) {
			PrebuiltDeck closedPrebuiltDeck = GetClosedDeckById (playerFactionData.Decks [i]);
			if ((closedPrebuiltDeck != null) && (closedPrebuiltDeck.deckHero != null)) {
				if (closedPrebuiltDeck.deckHero.uniqueId == heroId) {
					decks.Add (playerFactionData.Decks [i]);
				}
			}
		}

		for (int i = 0; i < rivalFactionData.Decks.Count; i++) {
			PrebuiltDeck closedPrebuiltDeck = GetClosedDeckById (rivalFactionData.Decks [i]);
			if ((closedPrebuiltDeck != null) && (closedPrebuiltDeck.deckHero != null)) {
				if (closedPrebuiltDeck.deckHero.uniqueId == heroId) {
					decks.Add (rivalFactionData.Decks [i]);
				}
			}
		}
		return SupportMethods.RandomizeList (decks);
	}

	/// <summary>
	/// Same search as GetWarlordDecksRandomized, but over the given event, returning the first
	/// matching hero card instead of deck ids; faction 1 is searched before faction 2, and the
	/// result is null if nothing matches.
	/// </summary>
	public RawCardScript GetEventHeroCard (TimedEventMainData eventData, string heroId)
	{
		FactionData playerFactionData, rivalFactionData;
		playerFactionData = eventData.faction1Data;
		rivalFactionData = eventData.faction2Data;
		for (int i = 0; i < playerFactionData.Decks.Count; i++) {
			PrebuiltDeck closedPrebuiltDeck = GetClosedDeckById (playerFactionData.Decks [i]);
			if ((closedPrebuiltDeck != null) && (closedPrebuiltDeck.deckHero != null)) {
				if (closedPrebuiltDeck.deckHero.uniqueId == heroId) {
					return closedPrebuiltDeck.deckHero;
				}
			}
		}

		for (int i = 0; i < rivalFactionData.Decks.Count; i++) {
			PrebuiltDeck closedPrebuiltDeck = GetClosedDeckById (rivalFactionData.Decks [i]);
			if ((closedPrebuiltDeck != null) && (closedPrebuiltDeck.deckHero != null)) {
				if (closedPrebuiltDeck.deckHero.uniqueId == heroId) {
					return closedPrebuiltDeck.deckHero;
				}
			}
		}
		return null;
	}

	/// <summary>
	/// Compares multiplier × CostInGems with playerTickets before calling the server. For example,
	/// multiplier 2 with cost 5 needs at least 10 tickets; otherwise the InsuffientTickets error
	/// path runs and no request is sent. The heroes offered are picked on the client, two per
	/// faction, and a null FunctionResult is reported as an unhandled error.
	/// </summary>
	public void PayEventEntrance (int multiplier, Action SuccesfulCallback, Action CustomActionAfterError = null)
	{
		if ((multiplier * activeEventData.CostInGems) > playerTickets) {
			CustomDebug.LogWarning ("Trying to start event " + activeEventData.UniqueId + " costing " + activeEventData.CostInGems + " tickets, but only " + playerTickets + " available");
			cloudscriptHandler.CustomErrorCallback (CustomError.InsuffientTickets, CustomActionAfterError, string.Empty);
			return;
		}
		// Entering a different event than the stored one resets eventRating locally; re-entering
		// the same event keeps it.
		if (playerEventData != null) {
			if (playerEventData.TimedEventID != activeEventData.UniqueId) {

				eventRating = 0;
			}
		}
		List<string> availableHeroes = GetEventSelectableHeroes ();
		var data = new {
			TimedEventId = activeEventData.UniqueId,
			Multiplier = multiplier,
			DeckIds = availableHeroes
		};
		cloudscriptHandler.ExecuteCustomCloudscript (CloudHandle.payEventEntrance, data, (ExecuteCloudScriptResult result) => {
			if (this == null) {
				return;
			}
			if (result.FunctionResult != null) {
				ProcessPaidEventEntrance (result.FunctionResult);
				SuccesfulCallback ();
			} else {
				cloudscriptHandler.CustomErrorCallback (CustomError.UnhandledError, CustomActionAfterError, string.Empty);
			}
		}, CustomActionAfterError);
	}

	/// <summary>
	/// Round-trips the generic CloudScript result through JSON to get a PlayerTimedEventData,
	/// copies it into the existing playerEventData, and subtracts the AmountPaid the server
	/// reported from the local ticket count instead of the cost checked earlier.
	/// </summary>
	void ProcessPaidEventEntrance (object result2)
	{
		PlayerTimedEventData timedEventTempData = PlayFab.Json.JsonWrapper.DeserializeObject<PlayerTimedEventData> (JsonWrapper.SerializeObject (result2));

		playerEventData.CopyDataFromTempEvent (timedEventTempData);
		playerTickets -= timedEventTempData.AmountPaid;
		gameAnalytics.SendEventStarted (activeEventData.UniqueId, timedEventTempData.AmountPaid);
	}

	/// <summary>
	/// Up to two hero ids from faction 1 followed by up to two from faction 2, so at most four
	/// entries.
	/// </summary>
	List<string> GetEventSelectableHeroes ()
	{
		List<string> decks = new List<string> ();
		decks.AddRange (GetFactionHeroesRandomized (true));
		decks.AddRange (GetFactionHeroesRandomized (false));
		return decks;
	}

	/// <summary>
	/// Builds the distinct hero ids of the faction's resolvable decks, shuffles them and keeps the
	/// first two. Example: deck heroes [X, Y, X, Z] give {X, Y, Z}, and two of these, in random
	/// order, are returned.
	/// </summary>
	List<string> GetFactionHeroesRandomized (bool firstFaction)
	{
		FactionData factionData = firstFaction ? activeEventData.faction1Data : activeEventData.faction2Data;
		List<string> fixedDecks = new List<string> ();
		for (int i = 0; i < factionData.Decks.Count; i++) {
			PrebuiltDeck closedPrebuiltDeck = GetClosedDeckById (factionData.Decks [i]);
			if ((closedPrebuiltDeck != null) && (!fixedDecks.Contains (closedPrebuiltDeck.deckHero.uniqueId))) {
				fixedDecks.Add (closedPrebuiltDeck.deckHero.uniqueId);
			}
		}
		fixedDecks = SupportMethods.RandomizeList (fixedDecks);
		List<string> selectedDecks = new List<string> ();
		if ((fixedDecks != null) && (fixedDecks.Count > 0)) {
			selectedDecks.Add (fixedDecks [0]);
		}
		if ((fixedDecks != null) && (fixedDecks.Count > 1)) {
			selectedDecks.Add (fixedDecks [1]);
		}
		return selectedDecks;
	}

	/// <summary>
	/// Measures against the device clock (DateTime.Now in UTC), not CurrentServerDateTime; the
	/// result is negative once the event has ended.
	/// </summary>
	public double GetTimedEventMinsLeft (DisplayedEvent timedEvent)
	{
		//return the distance between event's endTime and currentTime
		TimeSpan timediff;
		DateTime endDateTime = timedEvent.eventMainData.EndDate.GetNormalDate ();
		timediff = endDateTime.Subtract (DateTime.Now.ToUniversalTime ());
		double diffMins = timediff.TotalMinutes;
		return diffMins;
	}

	/// <summary>
	/// Linear search by deckId over fullEventAvailableDecks that skips null entries; returns the
	/// first match, or logs and returns null.
	/// </summary>
	public PrebuiltDeck GetEnemyAIDeck (string deckId)
	{
		for (int i = 0; i < fullEventAvailableDecks.Count; i++) {
			if ((fullEventAvailableDecks [i] != null) &&
			    (deckId == fullEventAvailableDecks [i].deckId)) {
				return fullEventAvailableDecks [i];
			}
		}
		CustomDebug.LogError ("Can't find enemy AI deck for event; searching for " + deckId);
		return null;
	}

	public void RegisterNotifications ()
	{
		CustomDebug.Log ("£££ Register Local Notifications");
	}

	/// <summary>
	/// Applies a bought shop item locally. Coins and tickets are not added directly:
	/// RefreshUserCurrency reloads both balances from the server and then calls callback. A deck
	/// bundle grants its hero, cardback and cards through GrantItemsCrate, adds a custom deck if
	/// there is room, equips the cardback and records the purchase. Any other category only logs
	/// and reports success with no rewards.
	/// </summary>
	void GrantPrize (ItemData shopItemData, Action<bool, PlayFabError, List<ObtainableItemReward>> callback)
	{
		CustomDebug.Log ("GrantPrize " + shopItemData.itemCategory);
		switch (shopItemData.itemCategory) {
			case ShopItemCategory.Coins:
				CustomDebug.Log ("Adding coins: " + shopItemData.itemQuantity + " to initial quantity " + playerCoins);
				RefreshUserCurrency (shopItemData, callback);
				break;
			case ShopItemCategory.Tickets:
				CustomDebug.Log ("Adding tickets: " + shopItemData.itemQuantity + " to initial quantity " + playerTickets);
				RefreshUserCurrency (shopItemData, callback);
				break;
			case ShopItemCategory.DeckIAP:
				CustomDebug.Log ("Grant deck bundle crate deck");
				// Card ids are added after the hero id and the cardback id.
				List<string> allCardItems = new List<string> ();
				allCardItems.Add (shopItemData.deckItem.prebuiltDeckItem.deckHero.uniqueId);
				allCardItems.Add (shopItemData.deckItem.prebuiltDeckItem.cardbackId);
				for (int j = 0; j < shopItemData.deckItem.prebuiltDeckItem.GetCardLibrary (fullCardCollection).Count; j++) {
					allCardItems.Add (shopItemData.deckItem.prebuiltDeckItem.GetCardLibrary (fullCardCollection) [j].uniqueId);
				}
				List<ObtainableItemReward> decksGranted = GrantItemsCrate (allCardItems);
				// A custom deck is only created while the player has fewer than
				// GameStaticData.totalCustomDecks. When the limit is reached, the items are still
				// granted and the cardback is still equipped, but no deck is added.
				if (customDecks.Count < GameStaticData.totalCustomDecks) {
					currentPlayerDeck = new CardDeck (shopItemData.deckItem.prebuiltDeckItem.deckName,
						shopItemData.deckItem.prebuiltDeckItem.deckHero,
						shopItemData.deckItem.prebuiltDeckItem.GetCardLibrary (fullCardCollection));

					// The new deck also becomes currentPlayerDeck and is uploaded with no
					// completion callback.
					customDecks.Add (currentPlayerDeck);
					currentPlayerDeck.syncedToServer = false;
					UploadUnsyncedDeck (currentPlayerDeck, null);
					UpdateCurrentDeck (null);
				}
				cosmeticsData.currentCardback = shopItemData.deckItem.prebuiltDeckItem.cardbackId;
				OnChangeCosmetics (cosmeticsData.currentBadge, cosmeticsData.currentCardback, cosmeticsData.currentWarcry, null, null);
				purchasedDecks.Add (shopItemData.deckItem.uniqueId);
				// Called right away with the crate rewards; it does not wait for the deck upload
				// or the cosmetics change.
				callback (true, null, decksGranted);
				break;
			default:
				CustomDebug.LogWarning ("Trying to buy unrecognized shopItem: " + shopItemData.itemCategory);
				callback (true, null, null);
				break;
		}
	}

	/// <summary>
	/// Reads both balances from the server inventory, putting key C1 into playerCoins and C3 into
	/// playerTickets. If the request fails, the item's quantity is added locally to the matching
	/// balance instead. The callback reports success on both paths.
	/// </summary>
	void RefreshUserCurrency (ItemData shopItemData, Action<bool, PlayFabError, List<ObtainableItemReward>> callback)
	{
		GetUserInventoryRequest request = new GetUserInventoryRequest ();
		PlayFabClientAPI.GetUserInventory (request, result => {
			playerCoins = result.VirtualCurrency ["C1"];
			playerTickets = result.VirtualCurrency ["C3"];
			callback (true, null, null);
		}, error => {
			CustomDebug.LogError ("Error refreshing inventory data");
			switch (shopItemData.itemCategory) {
				case ShopItemCategory.Coins:
					playerCoins = playerCoins + shopItemData.itemQuantity;
					break;
				case ShopItemCategory.Tickets:
					playerTickets = playerTickets + shopItemData.itemQuantity;
					break;
				default:
					break;
			}
			callback (true, null, null);
		}, null);
	}

	/// <summary>
	/// Sends the code to CloudScript. On success, ProcessReturnedItemsData parses the granted items
	/// and analytics records the redemption before the caller receives the list; errors go to
	/// customActionAfterError through the handler.
	/// </summary>
	public void RedeemCoupon (string coupon, Action<List<ObtainableItemReward>> callbackOnSuccess, Action customActionAfterError = null)
	{
		var data = new {
			CouponCode = coupon
		};

		cloudscriptHandler.ExecuteCustomCloudscript (CloudHandle.redeemCoupon, data, (ExecuteCloudScriptResult result) => {
			if (this == null) {
				return;
			}
			List<ObtainableItemReward> listGrantedItems = ProcessReturnedItemsData (result);
			gameAnalytics.SendRedeemCoupon (coupon, true);
			if (callbackOnSuccess != null) {
				callbackOnSuccess (listGrantedItems);
			}
		}, customActionAfterError);
	}

	/// <summary>
	/// Buys a catalog item with currency C1, checking the price against playerCoins. A low balance
	/// fails at once with a localized message and no request is sent. The store id depends on the
	/// buy type: the daily store, the current special offer's store, or MainStore.
	/// </summary>
	public void BuyWithGems (ShopItemInstance shopItem, StoreBuyType shopType, Action<bool, PlayFabError, List<ObtainableItemReward>, List<RawCardScript>> resultCallback)
	{

		CustomDebug.Log ("BuyWithGems " + shopItem.itemData.storeId);

		if (shopItem.itemData.gemsPrice > playerCoins) {
			CustomDebug.LogWarning ("Trying to buy item " + shopItem.itemData.storeId + " costing " + shopItem.itemData.gemsPrice + " gems, but only " + playerCoins + " available");
			resultCallback (false, null, null, null);
			if (gameMenuManager) {
				gameMenuManager.DisplayMessage (LocalizationManager.GetTranslation ("CustomErrors/InsuffientGems"), null);
			}
			return;
		}
		PurchaseItemRequest purchaseItemRequest = new PurchaseItemRequest ();

		purchaseItemRequest.CatalogVersion = GameStaticData.playFabCatalog;
		purchaseItemRequest.Price = shopItem.itemData.gemsPrice; //playerCoins can't be updated until process happens
		purchaseItemRequest.ItemId = shopItem.itemData.storeId;

		switch (shopType) {
			case StoreBuyType.Daily:
				purchaseItemRequest.StoreId = dailyStore;
				break;
			case StoreBuyType.Special:
				var specialOffer = shopDatabase.currentSpecialOffer;
				purchaseItemRequest.StoreId = specialOffer.storeName;
				break;
			default:
				purchaseItemRequest.StoreId = "MainStore";
				break;

		}

		CustomDebug.Log ("PurchaseItem request with Gems for ItemId " + purchaseItemRequest.ItemId);
		purchaseItemRequest.VirtualCurrency = "C1";
		PlayFabClientAPI.PurchaseItem (
			purchaseItemRequest,
			result2 => {
				if (this == null) {
					return;
				}
				// An empty Items list counts as failure even though the API call itself succeeded.
				if (result2.Items != null && result2.Items.Count > 0) {
					// Crates are not opened here: each granted CrateContainer instance is queued
					// in crateContainerIdsToOpen to be opened later.
					if (shopItem.itemData.itemCategory == ShopItemCategory.BasicCrate)
					{
						CustomDebug.Log ("Successful BuyWithGems bundle");
						for (int item = 0; item < result2.Items.Count; item++) {
							if (result2.Items [item].ItemClass == "CrateContainer") {
								CrateContainerId newCrate = new CrateContainerId ();
								newCrate.instanceId = result2.Items [item].ItemInstanceId;
								newCrate.itemId = result2.Items [item].ItemId;
								crateContainerIdsToOpen.Add (newCrate);
							}
						}
						resultCallback (true, null, null, null);
					} else if (shopItem.itemData.itemCategory == ShopItemCategory.DeckIAP) {
						// Deck bundles report back with GrantPrize's rewards, and the caller is
						// not called if GrantPrize reports failure.
						GrantPrize (shopItem.itemData, (success, error, rewards) => {
							if (success) {
								resultCallback (true, null, rewards, null);
							}
						});

					} else {
						// For other categories the result is reported at once, while GrantPrize's
						// currency refresh finishes later.
						GrantPrize (shopItem.itemData, (success, error, rewards) => {
						});
						resultCallback (true, null, null, null);
					}

					// Each branch above has already called resultCallback before this runs, so
					// callers see the balance before the deduction. For Coins or Tickets items,
					// the later RefreshUserCurrency reply overwrites playerCoins with the server
					// balance.
					playerCoins -= shopItem.itemData.gemsPrice;
					gameAnalytics.SendCoinsPurchase (shopItem.itemData.gemsPrice, shopItem.itemData.storeId);
				} else {
					resultCallback (false, null, null, null);
				}
			},
			error => {
				CustomDebug.LogError (error.ErrorMessage);
				resultCallback (false, error, null, null);
			});
	}

	/// <summary>
	/// Fills the current deck from the owned collection. For each owned card, the inner loop runs
	/// numberOfCopies times and checks the deck count on each pass. Example: 3 owned and 1 in the
	/// deck gives two successful adds, then 3 &gt; 3 stops. Only adds that AddCard accepts are
	/// counted, and the deck is uploaded only if something was added.
	/// </summary>
	public void RefillDeck ()
	{
		CustomDebug.Log (
			"RefillDeck. Cards in collection = " + ownedCardsCollection.GetCardsOwnedCount () + ", cards in deck " + currentPlayerDeck.CardCount ());
		int totalCardsAdded = 0;
		for (int i = 0; i < ownedCardsCollection.ownedCards.Count; i++) {
			for (int j = 0; j < ownedCardsCollection.ownedCards [i].numberOfCopies; j++) {
				if (ownedCardsCollection.ownedCards [i].numberOfCopies >
				    currentPlayerDeck.CardCopiesInDeck (ownedCardsCollection.ownedCards [i].cardScript)) {
					bool cardAdded = currentPlayerDeck.AddCard (ownedCardsCollection.ownedCards [i].cardScript);
					if (cardAdded) {

						CustomDebug.Log ("added " + ownedCardsCollection.ownedCards [i].cardScript.cardName);
						totalCardsAdded++;
					}
				}
			}
		}
		if (totalCardsAdded > 0) {
			currentPlayerDeck.syncedToServer = false;
			UploadUnsyncedDeck (currentPlayerDeck, null);
		}
		CustomDebug.Log ("Cards in deck after refill " + currentPlayerDeck.CardCount ());
	}

	/// <summary>
	/// Coroutine that waits on halfSecDelay while isSellingCards is set, so opening doesn't start
	/// during a card sale. isOpeningCrates is then held true for the server call and cleared on
	/// both the success and the error path.
	/// </summary>
	public IEnumerator OpenCrate (string instanceId, Action<List<ObtainableItemReward>> callbackOnSuccess, Action customActionAfterError = null)
	{
		while (isSellingCards) {
			yield return halfSecDelay;
		}
		if (this == null) {
			yield break;
		}
		isOpeningCrates = true;
		var data = new {
			instanceId = instanceId
		};
		cloudscriptHandler.ExecuteCustomCloudscript (CloudHandle.UnlockCrateContainer, data, (ExecuteCloudScriptResult result) => {
			if (this == null) {
				return;
			}
			isOpeningCrates = false;

			List<ObtainableItemReward> listGrantedItems = ProcessReturnedItemsData (result);

			if (callbackOnSuccess != null) {
				callbackOnSuccess (listGrantedItems);
			}
		}, () => {
			isOpeningCrates = false;
			if (customActionAfterError != null) {
				customActionAfterError ();
			}
		});
	}

	/// <summary>
	/// Real-money purchase. Beta builds and items without an in-app SKU are rejected first. The
	/// record goes to the front of pendingInAppPurchases as Started and is saved before the store
	/// is contacted. On success it becomes Purchased with the transaction id, is saved again, and
	/// moves on to ProcessPurchase.
	/// </summary>
	public void BuyWithMoney (ShopItemInstance shopItem, Action<List<ObtainableItemReward>> successCallback, Action<string> errorCallback)
	{
		string unhandledErrorString = LocalizationManager.GetTermTranslation ("CustomErrors/UnhandledError");

		if (GameConfigData.IsBetaVersion ()) {
			CustomDebug.LogError ("Can´t buy with money in beta version");
			errorCallback ("Can´t use purchases in beta version");
			return;
		}

		if (shopItem.inAppItem == null || string.IsNullOrEmpty (shopItem.inAppItem.Sku)) {
			errorCallback (unhandledErrorString);
			return;
		}
		CustomDebug.Log ("BuyWithMoney " + shopItem.itemData.storeId);
		CustomDebug.Log ("inAppItem " + shopItem.inAppItem);
		InAppPurchaseData inAppData = new InAppPurchaseData (shopItem, InAppPurchaseData.PurchaseState.Started, currentServerTime);
		pendingInAppPurchases.Insert (0, inAppData);
		gameAnalytics.SendInitiateCheckout (shopItem);
		UpdateIapData (
			(updatePurchaseResult) => {
				if (this == null) {
					return;
				}
				inAppPurchase.Purchase (shopItem, shopItem.inAppItem, (result, error, transactionId) => {
					if (this == null) {
						return;
					}
					if (result) {
						inAppData.purchaseState = (int)InAppPurchaseData.PurchaseState.Purchased;
						inAppData.transactionIdentifier = transactionId;
						UpdateIapData (
							(updatePurchaseResult2) => {
								ProcessPurchase (shopItem, inAppData, (success, purchaseError, rewards) => {
									if (this == null) {
										return;
									}
									if (success) {
										successCallback (rewards);
									} else {
										errorCallback (unhandledErrorString);
									}
								});
							}, (updatePurchaseError2) => {
								if (this == null) {
									return;
								}
								errorCallback (unhandledErrorString);
							}
						);
					} else {
						CustomDebug.LogWarning ("Purchase call failed " + error);
						// Only a user cancel, or error code -1005 handled the same way, removes
						// the pending record and saves the list again; any other failure leaves it
						// in pendingInAppPurchases.
						if ((error == BillingResult.BILLING_RESPONSE_RESULT_USER_CANCELED) ||
						    ((int)error == -1005)) {
							pendingInAppPurchases.Remove (inAppData);
							UpdateIapData (null, null);
							errorCallback (LocalizationManager.GetTermTranslation ("MenuShop/Error/UserCancelled"));
						} else {
							errorCallback (unhandledErrorString);
						}
					}
				});
			},
			(updatePurchaseError) => {
				if (this == null) {
					return;
				}
				CustomDebug.LogError ("Fail to update purchase data" + updatePurchaseError.ErrorMessage);
				errorCallback (unhandledErrorString);
			}
		);
	}

	/// <summary>
	/// Unlinks Unity's deviceUniqueIdentifier as the Android device id; no callbacks are passed, so
	/// the outcome is not reported here.
	/// </summary>
	public void UnlinkDeviceID ()
	{
		UnlinkAndroidDeviceIDRequest unlinkAndroidDevicesRequest = new UnlinkAndroidDeviceIDRequest ();
		unlinkAndroidDevicesRequest.AndroidDeviceId = SystemInfo.deviceUniqueIdentifier;

		PlayFabClientAPI.UnlinkAndroidDeviceID (unlinkAndroidDevicesRequest, null, null);
	}

	/// <summary>
	/// Validates the receipt. A failed validation whose error is ReceiptAlreadyUsed still
	/// continues, so a receipt the backend has already seen can move on to consumption. The state
	/// is set to ReceiptValidated and saved before ConsumePurchase, so the stored state matches the
	/// last completed step.
	/// </summary>
	void ProcessPurchase (ShopItemInstance shopItem, InAppPurchaseData inAppData, Action<bool, object, List<ObtainableItemReward>> resultCallback)
	{
		CustomDebug.Log ("Processing purchase " + shopItem.id);
		inAppPurchase.ValidatePurchase (shopItem, inAppData.transactionIdentifier, (validationResult, error) => {
			if (!validationResult && error.Error != PlayFabErrorCode.ReceiptAlreadyUsed) {
				resultCallback (false, error, null);
				return;
			}
			CustomDebug.Log ("Successful purchase " + shopItem.id);
			gameAnalytics.SendRealPurchase (shopItem, inAppData);
			inAppData.purchaseState = (int)InAppPurchaseData.PurchaseState.ReceiptValidated;
			UpdateIapData (
				(updatePurchaseResult) => {
					ConsumePurchase (inAppData, shopItem, resultCallback);
				},
				(updateError) => {
					CustomDebug.LogError ("Fail to update purchase data" + updateError.ErrorMessage);
					resultCallback (false, updateError, null);
				}
			);
		});
	}

	/// <summary>
	/// Consumes the SKU with the store. On success the record is marked Consumed and saved before
	/// FinalizePurchase receives the caller's callback. A failed consume reports failure with no
	/// error object and leaves the state at ReceiptValidated.
	/// </summary>
	void ConsumePurchase (InAppPurchaseData inAppData, ShopItemInstance shopItem, Action<bool, object, List<ObtainableItemReward>> resultCallback)
	{
		CustomDebug.Log ("ConsumePurchase " + shopItem.id);
		inAppPurchase.ConsumePurchase (shopItem.inAppItem.Sku, (consumeResult) => {
			CustomDebug.Log ("ConsumePurchase consumeResult " + consumeResult);
			if (consumeResult) {
				inAppData.purchaseState = (int)InAppPurchaseData.PurchaseState.Consumed;
				UpdateIapData (
					(updateConsumeResult) => {
						FinalizePurchase (inAppData, shopItem, resultCallback);
					},
					(updateConsumeError) => {
						CustomDebug.LogError ("Fail to update purchase data" + updateConsumeError.ErrorMessage);
						resultCallback (false, updateConsumeError, null);
					}
				);
			} else {
				resultCallback (false, null, null);
			}
		});
	}
}
