/*
 * Keeps the shop's item instances in memory and fills them from three sources. InitializeLocalData
 * seeds allItems from the player data's gems, tickets and basic crate definitions and stores the
 * in-app purchase proxy. DownloadOnlineStore requests a daily store and a matching special store
 * from PlayFab and merges their items into allItems, dailyItems and allDeckItems.
 * DownloadInAppPurchaseProducts attaches store products to real-money items. InitializeLocalData
 * must come before the other two, which read inAppPurchase, and the ready flags are raised inside
 * asynchronous callbacks, so callers poll them.
 */
using System.Collections.Generic;
using UnityEngine;
using PlayFab.ClientModels;

public class ShopDatabase
{
    /// <summary>
    /// Items of the latest downloaded daily store, in store order; rebuilt on each successful
    /// download.
    /// </summary>
    public List<ShopItemInstance> dailyItems = new List<ShopItemInstance>();
    /// <summary>
    /// Keyed by item id. Local seeding overwrites a repeated id, while the downloads keep whatever
    /// instance was stored first.
    /// </summary>
    public Dictionary<string, ShopItemInstance> allItems = new Dictionary<string, ShopItemInstance>();

    /// <summary>
    /// Special store items keyed by storeId rather than id; the first instance per storeId is kept.
    /// </summary>
    public Dictionary<string, ShopItemInstance> allDeckItems = new Dictionary<string, ShopItemInstance>();

    public SpecialOffer currentSpecialOffer;
    private PlayerDataManager playerData { get; set; }
    private InAppPurchaseProxy inAppPurchase;
    public bool databaseReady { get; private set; }
    public bool dailyDealsReady { get; private set; }
    public bool specialOfferReady { get; private set; }
    /// <summary>
    /// Set true as soon as any special store item is flagged as a special offer; nothing here sets
    /// it back.
    /// </summary>
    public bool specialOffersInShop { get; private set; }

    public ShopDatabase(PlayerDataManager playerData)
    {
        this.playerData = playerData;
    }

    /// <summary>
    /// Later collections overwrite earlier ones on a shared id, so a basic crate item would replace
    /// a gems item with the same id.
    /// </summary>
    public void InitializeLocalData(InAppPurchaseProxy inAppPurchase)
    {
        CustomDebug.Log("InitializeLocalData for ShopDatabase");
        this.inAppPurchase = inAppPurchase;
        foreach (ShopItemDefinition item in playerData.gemsShopItems.itemCollection) 
        {
            ShopItemInstance shopItem = new ShopItemInstance(item.itemData);
            allItems[shopItem.id] = shopItem;
        }
        foreach (ShopItemDefinition item in playerData.ticketsShopItems.itemCollection) 
        {
            ShopItemInstance shopItem = new ShopItemInstance(item.itemData);
            allItems[shopItem.id] = shopItem;
        }
        foreach (ShopItemDefinition item in playerData.basicCratesShopItems.itemCollection) 
        {
            ShopItemInstance shopItem = new ShopItemInstance(item.itemData);
            allItems[shopItem.id] = shopItem;
        }
    }

    /// <summary>
    /// Wraps PlayFab's GetStoreItems for the configured catalog version and folds both outcomes
    /// into one callback: (true, result, null) on success, (false, null, error) on failure. The two
    /// trailing nulls are PlayFab's customData and extra headers.
    /// </summary>
    private void DownloadPlayFabStore(string storeName, System.Action<bool, GetStoreItemsResult, PlayFab.PlayFabError> callback)
    {
        CustomDebug.Log("Starting DownloadPlayFabStore, store " + storeName);

        PlayFab.PlayFabClientAPI.GetStoreItems(new GetStoreItemsRequest(){CatalogVersion = GameStaticData.playFabCatalog, StoreId = storeName}, 
            (GetStoreItemsResult dowloadedStore) =>
            {
                if (this == null)
                {
                    return;
                }

                if (callback != null)
                {
                    callback(true, dowloadedStore, null);
                }
                
            },
            (PlayFab.PlayFabError error) =>
            {
                if (this == null)
                {
                    return;
                }
                 if (callback != null)
                {
                    callback(false, null, error);
                }
            }, null, null);
    }

    /// <summary>
    /// On an error the message is only logged and callback is not called, so the caller hears of
    /// neither success nor failure.
    /// </summary>
    private void DownloadDailyStore(string storeName, System.Action<bool> callback)
    {
        CustomDebug.Log("Starting DownloadDailyStore, store " + storeName);
        DownloadPlayFabStore(storeName, 
            (bool success, GetStoreItemsResult result, PlayFab.PlayFabError error) =>
        {
            if (this == null)
            {
                return;
            }
            if (error != null)
            {
                CustomDebug.LogError("Error in DownloadDailyStore " + error.ErrorMessage);
                return;
            }
            // Cleared only after a result has arrived, so a failed request leaves the previous
            // daily list in place.
            dailyItems.Clear();
            for (int i = 0; i < result.Store.Count; i++)
            {
                ShopItemInstance instance = new ShopItemInstance(result.Store[i], playerData);
                // Instances built without an id are dropped.
                if (string.IsNullOrEmpty(instance.id))
                {
                    continue; // skip broken item definitions
                }
                ShopItemInstance shopItem = instance;
                // An item already known by id takes the place of the downloaded copy, so
                // dailyItems and allItems share one object and an inAppItem attached to it is
                // visible from both. For example, if gems item X was seeded locally, the daily
                // list holds that local instance and the copy built from the store is discarded.
                if (allItems.ContainsKey(shopItem.id))
                {
                    shopItem = allItems[shopItem.id];
                }
                else
                {
                    allItems[shopItem.id] = shopItem;
                }
                
                dailyItems.Add(shopItem);
            }

            callback(true);
            
        });
    }

    private void DownloadSpecialStore(string storeName, System.Action<bool, SpecialOfferCustomData> callback)
    {
        CustomDebug.Log("Starting DownloadSpecialStore, store " + storeName);
        DownloadPlayFabStore(storeName, 
            (bool success, GetStoreItemsResult result, PlayFab.PlayFabError error) =>
            {
                if (this == null)
                {
                    return;
                }
                // Same error handling as the daily download: the message is logged and callback is
                // not called.
                if (error != null)
                {
                    CustomDebug.LogError("Error in DownloadSpecialStore " + error.ErrorMessage);
                    return;
                }
                // Offer-level data is read from the whole store result, and the itemData of every
                // item is appended to its collection.
                SpecialOfferCustomData soCustomData = new SpecialOfferCustomData();
                soCustomData.SetCustomData(result);
                soCustomData.itemsCollection = new List<ItemData>();
                for (int i = 0; i < result.Store.Count; i++)
                {
                    ShopItemInstance instance = new ShopItemInstance(result.Store[i], playerData);
                    // Real-money items get their product from the proxy right away, so
                    // inAppPurchase must already have been set by InitializeLocalData.
                    if (instance.itemData.realMoneyFlag)
                    {
                        instance.inAppItem = inAppPurchase.GetInAppPurchaseItem(instance.itemData.inAppPurchaseId);
                    }
                    // Unlike the daily download, an existing entry is not swapped in: the new
                    // instance is still used for the offer and allDeckItems, while allItems keeps
                    // the older one.
                    if (!allItems.ContainsKey(instance.id))
                    {
                        allItems[instance.id] = instance;
                    }
                    if (!allDeckItems.ContainsKey(instance.itemData.storeId))
                    {
                        allDeckItems[instance.itemData.storeId] = instance;
                    }
                    soCustomData.itemsCollection.Add(instance.itemData);
                    if (instance.itemData.isSpecialOffer)
                    {
                        specialOffersInShop = true;
                        // The menu's special offer sign is refreshed for each such item when a
                        // menu manager exists.
                        if (playerData.gameMenuManager != null)
                        {
                            playerData.gameMenuManager.UpdateSpecialOfferSign();
                        }
                    }
                }
                callback(true, soCustomData);
            }
            );
    }

    /// <summary>
    /// A null or empty name does nothing. Both requests go out at once and can finish in either
    /// order. The special store name is the daily name with a Special prefix, so Daily pairs with
    /// SpecialDaily.
    /// </summary>
    public void DownloadOnlineStore (string storeName)
    {
        if (!string.IsNullOrEmpty(storeName))
        {
            DownloadDailyStore(storeName, 
                (bool success) => 
                {
                    if (this == null)
                    {
                        return;
                    }
                    CustomDebug.Log("** Finished DownloadPlayFabStore with success " + success);
                    if (!success)
                    {
                        CustomDebug.LogError("Unable to dl playfab store items");
                    }
                    else
                    {
                        // dailyDealsReady goes up once the daily list has been rebuilt.
                        dailyDealsReady = true;
                    }
                }
            );

            DownloadSpecialStore("Special" + storeName, 
                (bool success, SpecialOfferCustomData result) =>
                {
                    if (this == null)
                    {
                        return;
                    }
                    if (success)
                    {
                        SpecialOfferCustomData soCustomData = result;
                        CustomDebug.Log("Downloaded special deal " + soCustomData.id);
                        // Each successful special download replaces the current offer.
                        currentSpecialOffer = new SpecialOffer(soCustomData);
                        specialOfferReady = true;
                    }
                }
            );
        }
        
    }

    /// <summary>
    /// Without billing support the callback gets false and databaseReady stays false. Otherwise the
    /// proxy's inventory is queried, and on success every real-money item in allItems gets its
    /// product looked up, including downloaded items merged before the query returned. On failure
    /// the callback receives false and the error text.
    /// </summary>
    public void DownloadInAppPurchaseProducts(System.Action<bool, object> callback)
    {
        if (!inAppPurchase.billingSupportEnable)
        {
            CustomDebug.LogError("** !inAppPurchase.billingSupportEnable");
            if (callback != null)
            {
                callback(false, null);
            }
            return;
        }
        CustomDebug.Log("** Calling DownloadInAppPurchaseProducts");
        inAppPurchase.QueryInventory((bool success, string error) =>
        {
            if (this == null)
            {
                return;
            }
            if (success)
            {
                CustomDebug.Log("** QueryInventory is success");
                foreach (string key in allItems.Keys)
                {
                    if (allItems[key].itemData.realMoneyFlag)
                    {
                        allItems[key].inAppItem = inAppPurchase.GetInAppPurchaseItem(allItems[key].itemData.inAppPurchaseId);
                        if (allItems[key].inAppItem == null)
                        {
                            CustomDebug.LogError("Unable to get in app product for item " + allItems[key].itemData.storeId + " InAppId " + allItems[key].itemData.inAppPurchaseId);
                        }
                    }
                    else
                    {
                        CustomDebug.Log(key + " is not realMoneyFlag");
                    }
                }
                // Set even when some products were not found, since those are only logged.
                databaseReady = true;
                if (callback != null)
                {
                    callback(true, null);
                }
            }
            else
            {
                CustomDebug.Log("** QueryInventory is !success");
                CustomDebug.LogError(error);
                if (callback != null)
                {
                    callback(false, error);
                }
                
            }
        }, null);
    }
}
