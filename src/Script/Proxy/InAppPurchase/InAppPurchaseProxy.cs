/*
 * Base for store billing back ends: it keeps the product list and the caller's callbacks and turns
 * store events into callback calls. Purchase, ConsumePurchase, ValidatePurchase and QueryInventory
 * only store their callback here. A subclass starts the actual store work and later calls the
 * protected On methods, which invoke the stored callback. Billing-support events set the static
 * initialized flag, and a supported store also triggers an in-app purchase download if the shop
 * database is not ready.
 */
using System;
using System.Collections.Generic;
using PlayFab;

public abstract class InAppPurchaseProxy
{
    /// <summary>
    /// Each callback field holds only the latest caller, so a second request before the first
    /// finishes replaces the first callback.
    /// </summary>
    protected Action<bool, string> queryInventoryCallback;
    protected Action<bool, BillingResult, string> purchaseResult;
    private Action<bool> consumePurchaseResult;
    private Action<bool, PlayFab.PlayFabError> validatePurchaseResult;
    protected List<InAppProductDetail> products = new List<InAppProductDetail>();

    public PlayerDataManager playerData { get; set; }
    public bool billingSupportEnable { get; protected set; }
    /// <summary>
    /// Static, so it is shared by all instances and becomes true once any instance reports billing
    /// as supported or not.
    /// </summary>
    public static bool initialized { get; protected set; }
    public abstract bool hasPurchases { get; }

    public abstract void Init();

    public virtual List<string> GetPurchases()
    {
        return new List<string>();
    }

    public virtual void Purchase(ShopItemInstance item, object ProviderData,
        Action<bool, BillingResult, string> result)
    {
        this.purchaseResult = result;
    }

    public virtual void ConsumePurchase(string inAppProductId, Action<bool> result)
    {
        this.consumePurchaseResult = result;
    }

    public virtual void ValidatePurchase(ShopItemInstance item, string transactionId,
        Action<bool, PlayFab.PlayFabError> result)
    {
        this.validatePurchaseResult = result;
    }

    public InAppProductDetail GetInAppPurchaseItem(string shopItem)
    {
        // List.Find returns the type's default when no product's Sku matches, as happens before
        // any inventory is loaded.
        return this.products.Find(x => x.Sku == shopItem);
    }

    public void LogProducts()
    {
        if (this.products == null)
        {
            return;
        }
    }

    public virtual void QueryInventory(Action<bool, string> callback, string[] productIds = null)
    {
        this.queryInventoryCallback = callback;
        // Products already loaded are reported at once; otherwise the callback waits for a
        // subclass to call OnQueryInventorySucceeded or OnQueryInventoryFailed.
        if (this.products.Count > 0)
        {
            this.OnQueryInventorySucceeded();
        }
    }

    protected void AddProduct(InAppProductDetail product)
    {
        this.products.Add(product);
    }

    protected void ClearProducts()
    {
        this.products.Clear();
    }

    protected void OnRestoreFailed(string obj)
    {
        CustomDebug.LogError(obj);
    }

    protected void OnConsumePurchaseFailed(string obj)
    {
        CustomDebug.LogError("Error " + obj);
        consumePurchaseResult.Invoke(false);
    }

    protected void OnConsumePurchaseSucceeded()
    {
        if (this.consumePurchaseResult == null)
        {
            CustomDebug.LogError("Error consumePurchaseResult null");
            return;
        }
        this.consumePurchaseResult.Invoke(true);
    }

    protected void OnPurchaseFailed(int arg1, string arg2)
    {
        CustomDebug.LogError("Error " + arg1 + " " + arg2);
        // The int code is cast straight to BillingResult, so subclasses pass BillingResult values
        // as ints; a failure carries an empty transaction id.
        this.purchaseResult.Invoke(false, (BillingResult)arg1, string.Empty);
    }

    protected void OnValidatePurchaseSuccessful()
    {
        if (this.validatePurchaseResult == null)
        {
            CustomDebug.LogError("Error validatePurchaseResult null");
            return;
        }
        this.validatePurchaseResult.Invoke(true, null);
    }

    protected void OnValidatePurchaseFail(PlayFab.PlayFabError error)
    {
        CustomDebug.LogError(error.ErrorMessage);
        this.validatePurchaseResult.Invoke(false, error);
    }

    protected void OnPurchaseSuccessful(string transactionIdentifier)
    {
        if (this.purchaseResult == null)
        {
            CustomDebug.LogError("Error purchaseResult null");
            return;
        }
        // On success the store's transaction identifier is handed to the caller for later
        // validation.
        this.purchaseResult.Invoke(true, BillingResult.BILLING_RESPONSE_RESULT_OK, transactionIdentifier);
    }

    protected void OnQueryInventorySucceeded()
    {
        if (this.queryInventoryCallback != null)
        {
            this.queryInventoryCallback.Invoke(true, "noError");
        }
    }

    protected void OnQueryInventoryFailed(string obj)
    {
        if (this.queryInventoryCallback != null)
        {
            this.queryInventoryCallback.Invoke(false, obj);
        }
    }

    protected void OnBillingNotSupported(string obj)
    {
        billingSupportEnable = false;
        initialized = true;
        CustomDebug.LogWarning("Billing not supported");
    }

    protected void OnBillingSupported()
    {
        billingSupportEnable = true;
        initialized = true;
        CustomDebug.Log("Billing Supported");
        // The download happens only while the shop database is not ready, so repeated support
        // events do not fetch it again.
        if (!playerData.shopDatabase.databaseReady)
        {
            playerData.DownloadInAppPurchases();
        }
    }
}
