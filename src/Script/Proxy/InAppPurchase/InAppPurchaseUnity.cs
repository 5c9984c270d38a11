/*
 * Runs the billing base on Unity IAP. Init reads product ids from the gem and ticket shop items
 * plus two prebuilt-deck ids, then either starts Unity Purchasing or, if a controller already
 * exists, reports billing support at once. When Unity calls OnInitialized, the controller is kept
 * and any pending inventory query is answered by rebuilding the product list. Purchase starts a
 * store purchase whose outcome arrives through ProcessPurchase or OnPurchaseFailed. Receipts stay
 * in a local purchases list until ConsumePurchase removes them, and ValidatePurchase sends a
 * parsed Google Play receipt to PlayFab.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Purchasing;
using System.Linq;

public class InAppPurchaseUnity : InAppPurchaseProxy, IStoreListener
{
    private IStoreController m_StoreController;
    private IExtensionProvider m_StoreExtensionProvider;
    private string currentBuyingItem;

    private List<string> productsIds = new List<string>();
    /// <summary>
    /// Store products with receipts not yet consumed. hasPurchases and GetPurchases read this list,
    /// and ValidatePurchase looks receipts up in it by store-specific id.
    /// </summary>
    private List<UnityEngine.Purchasing.Product> purchases = new List<UnityEngine.Purchasing.Product>();

    public InAppPurchaseUnity() : base() { }

    public override bool hasPurchases { get { return this.purchases.Count > 0; } }

    public override List<string> GetPurchases()
    {
        return this.purchases.Select(x => x.definition.storeSpecificId).ToList();
    }

    public override void Init()
    {
        CustomDebug.Log("InAppPurchaseUnity Init");
        this.ReadProductIds();
        if (this.m_StoreController == null)
        {
            this.InitializePurchasing();
        }
        else
        {
            this.OnBillingSupported();
        }
        // Set even while store initialization is still pending, so it does not mean the store is
        // ready; IsInitialized checks that.
        InAppPurchaseProxy.initialized = true;
    }

    public void InitializePurchasing()
    {
        CustomDebug.Log("InAppPurchaseUnity InitializePurchasing");

        if (IsInitialized())
        {
            this.OnBillingSupported();
            return;
        }
        // Every id is registered as consumable, so an item can be bought again after its purchase
        // is completed.
        var builder = ConfigurationBuilder.Instance(StandardPurchasingModule.Instance());
        foreach (ShopItemDefinition item in this.playerData.gemsShopItems.itemCollection)
        {
            builder.AddProduct(item.itemData.inAppPurchaseId, ProductType.Consumable);
        }
        foreach (ShopItemDefinition item in this.playerData.ticketsShopItems.itemCollection)
        {
            builder.AddProduct(item.itemData.inAppPurchaseId, ProductType.Consumable);
        }
        builder.AddProduct("prebuilt_deck_normal", ProductType.Consumable);
        builder.AddProduct("prebuilt_deck_premium", ProductType.Consumable);
        // Initialization is asynchronous: Unity later calls OnInitialized or OnInitializeFailed on
        // this instance.
        UnityPurchasing.Initialize(this, builder);
    }

    private bool IsInitialized()
    {
        // Both are assigned together in OnInitialized.
        return (this.m_StoreController != null && this.m_StoreExtensionProvider != null);
    }

    private void ReadProductIds()
    {
        foreach (ShopItemDefinition item in this.playerData.gemsShopItems.itemCollection)
        {
            this.productsIds.Add(item.itemData.inAppPurchaseId);
        }
        foreach (ShopItemDefinition item in this.playerData.ticketsShopItems.itemCollection)
        {
            this.productsIds.Add(item.itemData.inAppPurchaseId);
        }
        this.productsIds.Add("prebuilt_deck_normal");
        this.productsIds.Add("prebuilt_deck_premium");
    }

    public override void QueryInventory(Action<bool, string> callback, string[] productIds = null)
    {
        CustomDebug.Log("InAppPurchaseUnity QueryInventory");
        base.QueryInventory(callback, null);
        // Before the store is initialized, the stored callback is answered later from
        // OnInitialized.
        if (this.m_StoreController != null)
        {
            this.SetInventoryAndPurchases();
        }
    }

    public override void Purchase(ShopItemInstance item, object ProviderData,
        Action<bool, BillingResult, string> result)
    {
        CustomDebug.Log("InAppPurchaseUnity Purchase " + item.inAppItem.Sku + " result: " + result.ToString());
        base.Purchase(item, ProviderData, result);
        this.purchaseResult = result;
        this.BuyProductID(item.inAppItem.Sku);
    }

    public override void ValidatePurchase(ShopItemInstance item, string receiptId,
        Action<bool, PlayFab.PlayFabError> result)
    {
        base.ValidatePurchase(item, receiptId, result);
        CustomDebug.Log("InAppPurchaseUnity ValidatePurchase " + receiptId);
        // A receipt saved from the store for this item takes precedence; the receiptId argument is
        // used only if no such receipt exists.
        UnityEngine.Purchasing.Product purchasedItem = this.purchases.Find(x => x.definition.storeSpecificId == item.itemData.inAppPurchaseId);
        GooglePurchase googleReceipt = string.IsNullOrEmpty(receiptId) ? null : GooglePurchase.FromJson(receiptId);
        if (purchasedItem != null)
        {
            CustomDebug.Log("InAppPurchaseUnity ValidatePurchase start");
            GooglePurchase purchaseData = GooglePurchase.FromJson(purchasedItem.receipt);
            this.ValidateWithReceipt(purchaseData);
        }
        else if (googleReceipt != null)
        {
            this.ValidateWithReceipt(googleReceipt);
        }
        else
        {
            // With neither receipt available, validation fails locally with a PlayFab error naming
            // the missing product id.
            this.OnValidatePurchaseFail(new PlayFab.PlayFabError()
            {
                Error = (PlayFab.PlayFabErrorCode)1178,
                ErrorMessage = "Unable to find product id " + item.itemData.inAppPurchaseId
            });
        }
    }

    private void ValidateWithReceipt(GooglePurchase googleReceipt)
    {
        // Sends the inner Google json and signature; either PlayFab callback ends in the stored
        // validation callback through the base class.
        PlayFab.PlayFabClientAPI.ValidateGooglePlayPurchase(new PlayFab.ClientModels.ValidateGooglePlayPurchaseRequest()
        {
            ReceiptJson = googleReceipt.PayloadData.json,
            Signature = googleReceipt.PayloadData.signature
        }, (PlayFab.ClientModels.ValidateGooglePlayPurchaseResult validationResult) =>
        {
            CustomDebug.Log("InAppPurchaseUnity ValidatePurchase success");
            this.OnValidatePurchaseSuccessful();
        }, (PlayFab.PlayFabError error) =>
        {
            CustomDebug.Log("InAppPurchaseUnity ValidatePurchase error");
            this.OnValidatePurchaseFail(error);
        });
    }

    public override void ConsumePurchase(string inAppProductId, Action<bool> result)
    {
        CustomDebug.Log("InAppPurchaseUnity ConsumePurchase " + inAppProductId);
        base.ConsumePurchase(inAppProductId, result);
        // Consuming is only local: ProcessPurchase already returned Complete to the store, so this
        // removes every saved receipt for the id and reports success.
        purchases.RemoveAll(x => x.definition.storeSpecificId == inAppProductId);
        this.OnConsumePurchaseSucceeded();
    }

    private void PopulateProducts(UnityEngine.Purchasing.Product[] inventory)
    {
        // The product list is rebuilt from scratch, and any product still carrying a receipt is
        // also recorded in purchases, which makes hasPurchases true.
        this.ClearProducts();
        if (inventory == null)
        {
            CustomDebug.LogError("Inventory null in PopulateProducts");
            return;
        }
        for (int i = 0; i < inventory.Length; i++)
        {
            this.AddProduct(new InAppProductDetail(inventory[i].definition.type.ToString(), inventory[i].definition.storeSpecificId, inventory[i].definition.type.ToString(), inventory[i].metadata.localizedPriceString, inventory[i].metadata.localizedTitle, inventory[i].metadata.localizedDescription, string.Empty, inventory[i].metadata.isoCurrencyCode, inventory[i].metadata.localizedPrice.ToString()));
            if (inventory[i].hasReceipt)
            {
                CustomDebug.Log("PopulateProducts receipt product: " + inventory[i].receipt);
                this.purchases.Add(inventory[i]);
            }
        }
        // An empty store inventory is only logged; SetInventoryAndPurchases still reports the
        // query as succeeded.
        if (inventory.Length == 0)
        {
            CustomDebug.LogError("No in app products found");
        }
    }

    private void BuyProductID(string productId)
    {
        // An uninitialized store fails with code 3 and a missing or unavailable product with code
        // 4; both go to the base as BillingResult values.
        if (this.IsInitialized())
        {
            UnityEngine.Purchasing.Product product = this.m_StoreController.products.WithID(productId);
            if ((product != null) && product.availableToPurchase)
            {
                Debug.Log(string.Format("Purchasing product asychronously: '{0}'", product.definition.id));
                this.m_StoreController.InitiatePurchase(product);
            }
            else
            {
                Debug.Log("BuyProductID: FAIL. Not purchasing product, either is not found or is not available for purchase");
                this.OnPurchaseFailed(4, string.Empty);
            }
        }
        else
        {
            Debug.Log("BuyProductID FAIL. Not initialized.");
            this.OnPurchaseFailed(3, string.Empty);
        }
    }

    public void OnInitialized(IStoreController controller, IExtensionProvider extensions)
    {
        Debug.Log("OnInitialized: PASS");
        this.m_StoreController = controller;
        this.m_StoreExtensionProvider = extensions;
        this.OnBillingSupported();
        // Inventory is loaded here only if a query is already waiting; otherwise QueryInventory
        // loads it later, now that the controller exists.
        if (this.queryInventoryCallback != null)
        {
            this.SetInventoryAndPurchases();
        }
    }

    private void SetInventoryAndPurchases()
    {
        this.PopulateProducts(this.m_StoreController.products.all);
        this.OnQueryInventorySucceeded();
    }

    public void OnInitializeFailed(InitializationFailureReason error)
    {
        Debug.Log("OnInitializeFailed InitializationFailureReason:" + error);
        // Any initialization failure is reported as billing not supported, and the controller
        // stays null, so a later Init tries again.
        this.OnBillingNotSupported(null);
    }

    public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs args)
    {
        CustomDebug.Log(String.Format("ProcessPurchase. Product: '{0}', Receipt: {1}",
          args.purchasedProduct.definition.storeSpecificId, args.purchasedProduct.receipt));
        if (args.purchasedProduct == null)
        {
            Debug.LogWarning("Attempted to process purchasewith unknown product. Ignoring");
            OnPurchaseFailed(6, string.Empty);
            return PurchaseProcessingResult.Complete;
        }
        if (string.IsNullOrEmpty(args.purchasedProduct.receipt))
        {
            Debug.LogWarning("Attempted to process purchase with no receipt: ignoring");
            OnPurchaseFailed(6, string.Empty);
            return PurchaseProcessingResult.Complete;
        }
        // Every branch returns Complete, which tells Unity IAP the transaction is finished; after
        // that the receipt lives on only in purchases.
        purchases.Add(args.purchasedProduct);
        if (purchaseResult != null)
        {
            // The full receipt string goes to the caller as the transaction id, and
            // ValidatePurchase can parse it as a Google receipt.
            purchaseResult(true, BillingResult.BILLING_RESPONSE_RESULT_OK, args.purchasedProduct.receipt);
            return PurchaseProcessingResult.Complete;
        }
        else
        {
            return PurchaseProcessingResult.Complete;
        }
    }

    public void OnPurchaseFailed(UnityEngine.Purchasing.Product product, PurchaseFailureReason failureReason)
    {
        Debug.Log(String.Format("OnPurchaseFailed: FAIL. Product: '{0}', PurchaseFailureReason: {1}", product.definition.storeSpecificId, failureReason));
        switch (failureReason)
        {
            case PurchaseFailureReason.UserCancelled:
                // A cancel is reported as code 1 only when no unconsumed purchase is held,
                // otherwise the callback is not called; other reasons report code 6.
                if (!this.hasPurchases)
                {
                    this.OnPurchaseFailed(1, string.Empty);
                }
                break;
            default:
                OnPurchaseFailed(6, string.Empty);
                break;
        }
    }
}
