// Stand-in for Prime31's Google In-App Billing plug-in (outside SDK): a billing service that is not
// rebuilt. It answers unpaid: the inventory holds no purchase, every purchase fails, and there is
// nothing to consume.
using System;
using System.Collections.Generic;

/// <summary>
/// Answers each billing call at once: init raises billingSupportedEvent, queryInventory passes
/// queryInventorySucceededEvent two empty lists, each purchase raises purchaseFailedEvent and each
/// consume raises consumePurchaseFailedEvent, naming the sku; the other five events are never
/// raised.
/// </summary>
public class GooglePurchase
{
    public string productId;
    public string purchaseToken;
    public string signature;
    public string originalJson;
}

public class GoogleSkuInfo
{
    public string productId;
    public string price;
    public string priceCurrencyCode;
}

public static class GoogleIABManager
{
    public static event Action billingSupportedEvent;
    public static event Action<string> billingNotSupportedEvent;
    public static event Action<List<GooglePurchase>, List<GoogleSkuInfo>> queryInventorySucceededEvent;
    public static event Action<string> queryInventoryFailedEvent;
    public static event Action<string, string> purchaseCompleteAwaitingVerificationEvent;
    public static event Action<GooglePurchase> purchaseSucceededEvent;
    public static event Action<string> purchaseFailedEvent;
    public static event Action<GooglePurchase> consumePurchaseSucceededEvent;
    public static event Action<string> consumePurchaseFailedEvent;

    internal static void BillingSupported()
    {
        if (billingSupportedEvent != null)
            billingSupportedEvent();
    }

    internal static void InventoryQueried()
    {
        if (queryInventorySucceededEvent != null)
            queryInventorySucceededEvent(new List<GooglePurchase>(), new List<GoogleSkuInfo>());
    }

    internal static void PurchaseFailed(string error)
    {
        if (purchaseFailedEvent != null)
            purchaseFailedEvent(error);
    }

    internal static void ConsumeFailed(string error)
    {
        if (consumePurchaseFailedEvent != null)
            consumePurchaseFailedEvent(error);
    }
}

public static class GoogleIAB
{
    public static void init(string publicKey, bool sendBackgroundPush)
    {
        GoogleIABManager.BillingSupported();
    }

    public static void queryInventory(string[] skus)
    {
        GoogleIABManager.InventoryQueried();
    }

    public static void purchaseProduct(string sku, string developerPayload)
    {
        GoogleIABManager.PurchaseFailed("Purchase of " + sku + " was not paid");
    }

    public static void consumeProduct(string sku)
    {
        GoogleIABManager.ConsumeFailed("No purchase of " + sku + " to consume");
    }

    public static void consumeProducts(string[] skus)
    {
        foreach (string sku in skus)
            consumeProduct(sku);
    }
}
