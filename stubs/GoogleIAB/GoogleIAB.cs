// Stand-in for the Prime31 Google Play billing plugin: billing is supported, the store lists the asked SKUs, purchases fail unless a test sets them paid.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using UnityEngine;

public class GoogleIAB
{
    public static bool TestPurchasesSucceed; // stand-in only: a test sets it to have purchases paid

    public static void enableLogging(bool shouldEnable) { }
    public static void setAutoVerifySignatures(bool shouldVerify) { }
    /// <summary>
    /// Always reports billing supported, where the real plugin asks Google Play and can raise
    /// billingNotSupportedEvent.
    /// </summary>
    public static void init(string publicKey) => GoogleIABManager.Raise(() => GoogleIABManager.billingSupportedEvent?.Invoke());

    public static void queryInventory(string[] skus)
    {
        // Each asked SKU gets one fixed price and no owned purchases are returned, unlike the
        // store's listing.
        var info = skus.Select(s => new GoogleSkuInfo { productId = s, price = "$0.99", priceCurrencyCode = "USD" }).ToList();
        GoogleIABManager.Raise(() => GoogleIABManager.queryInventorySucceededEvent?.Invoke(new List<GooglePurchase>(), info));
    }

    public static void purchaseProduct(string sku, string developerPayload = "")
    {
        if (!TestPurchasesSucceed) { GoogleIABManager.Raise(() => GoogleIABManager.purchaseFailedEvent?.Invoke("User canceled. (response: 1)", 1)); return; }
        var json = JsonSerializer.Serialize(new Dictionary<string, object> {
            { "orderId", Guid.NewGuid().ToString() }, { "productId", sku }, { "purchaseState", 0 },
            { "developerPayload", developerPayload }, { "purchaseToken", Guid.NewGuid().ToString("N") } });
        var p = new GooglePurchase { productId = sku, originalJson = json, signature = string.Empty };
        GoogleIABManager.Raise(() => GoogleIABManager.purchaseSucceededEvent?.Invoke(p));
    }

    /// <summary>
    /// Consumes nothing, unlike the real plugin.
    /// </summary>
    public static void consumeProduct(string sku) { }
}

public class GoogleIABManager : MonoBehaviour
{
    public static Action billingSupportedEvent;
    public static Action<string> billingNotSupportedEvent, queryInventoryFailedEvent;
    public static Action<List<GooglePurchase>, List<GoogleSkuInfo>> queryInventorySucceededEvent;
    public static Action<GooglePurchase> purchaseSucceededEvent;
    public static Action<string, int> purchaseFailedEvent;

    static GoogleIABManager _instance;
    readonly Queue<Action> _pending = new Queue<Action>();

    // The plugin answers on a later frame, as the store does.
    internal static void Raise(Action a)
    {
        if (_instance == null) { var go = new GameObject("GoogleIABManager"); DontDestroyOnLoad(go); _instance = go.AddComponent<GoogleIABManager>(); }
        _instance._pending.Enqueue(a);
    }

    void Update() { for (int n = _pending.Count; n > 0; n--) _pending.Dequeue()(); }
}

public class GooglePurchase { public string productId, originalJson, signature; }

public class GoogleSkuInfo { public string productId, price, priceCurrencyCode; }
