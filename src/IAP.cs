/*
 * Runs the Google Play in-app purchase flow as a static state machine: initialize starts billing,
 * whose events query the product inventory and then move the state to READY. purchase shows a
 * modal and returns when billing is DISABLED or still LOADING, and starts a purchase only when
 * READY. Store events and the server reply then close the wait modal, show a result modal, reset
 * the state to READY and run the caller's stored callback once.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class IAP
{
    /// <summary>
    /// Starts at NOT_LOADED, the enum default, and only the methods in this class change it.
    /// </summary>
    private static IAP.STATE _STATE;
    private static IAP.PLATFORM _PLATFORM = PLATFORM.GOOGLE_PLAY;
    private static ModalGeneral _loadingModal;
    private static Action _successCallback;
    private static Action _failCallback;
    private static List<GoogleSkuInfo> _googleSkuInfo;

    private enum STATE { NOT_LOADED, LOADING, READY, BILLING, PROCESSING, DISABLED }
    private enum PLATFORM { GOOGLE_PLAY }

    public static void initialize()
    {
        // Only the first call does anything, because every later call finds the state already
        // moved on from NOT_LOADED.
        if(_STATE == STATE.NOT_LOADED)
        {
            if(_PLATFORM == PLATFORM.GOOGLE_PLAY)
            {
                _STATE = STATE.LOADING;
                GoogleIAB.enableLogging(false);
                GoogleIAB.setAutoVerifySignatures(true);
                GoogleIAB.init("YOUR_GOOGLE_PLAY_PUBLIC_KEY");
                // The billing result comes back asynchronously through these events, which then
                // move the state to READY or DISABLED.
                GoogleIABManager.billingSupportedEvent += googleBillingReady;
                GoogleIABManager.billingNotSupportedEvent += googleBillingFailed;
            }
            else
            {
                _STATE = STATE.DISABLED;
            }
        }
    }

    public static void purchase(int iapId, Action successCallback = null, Action failCallback = null)
    {
        // The callbacks live in shared static fields, so a second purchase call replaces the first
        // call's callbacks.
        _successCallback = successCallback;
        _failCallback = failCallback;

        List<ModalGeneralButton> _closeButtons = new List<ModalGeneralButton>();
        _closeButtons.Add(new ModalGeneralButton(Stringuistics.get("IAP","okay_button"), delegate() {}, "orange"));

        // In NOT_LOADED, BILLING or PROCESSING no branch matches, so no modal is shown and no
        // purchase starts.
        if(_STATE == STATE.DISABLED)
        {
            Game.CONTROLLER.modalLauncher.general(Stringuistics.get("IAP","iap_disabled"), _closeButtons);
            return;
        }
        else if(_STATE == STATE.LOADING)
        {
            Game.CONTROLLER.modalLauncher.general(Stringuistics.get("IAP","no_connection"), _closeButtons);
            return;
        }
        else if(_STATE == STATE.READY && _PLATFORM == PLATFORM.GOOGLE_PLAY)
        {
            _STATE = STATE.BILLING;
            // The product id comes from the "pid" field of the "iap" entry selected by iapId.
            GoogleIAB.purchaseProduct(Convert.ToString(TypeSelect.select("iap",iapId)["pid"]), Game.ME.id);
            _loadingModal = Game.CONTROLLER.modalLauncher.general(Stringuistics.get("IAP","please_wait"));
        }
    }

    #region GooglePlay
    private static void googleBillingReady()
    {
        // Asks the store about every "pid" in the "iap" table so that pending purchases can be
        // found.
        GoogleIAB.queryInventory(TypeSelect.select("iap").listString("pid").ToArray());
        GoogleIABManager.queryInventoryFailedEvent += googleBillingFailed;
        GoogleIABManager.queryInventorySucceededEvent += googleSKUsReady;
    }
    private static void googleSKUsReady(List<GooglePurchase> purchases, List<GoogleSkuInfo> skuInfo)
    {
        GoogleIABManager.purchaseSucceededEvent += googlePurchaseSucceed;
        GoogleIABManager.purchaseFailedEvent += googlePurchaseFailed;
        _googleSkuInfo = skuInfo;

        // When pending purchases exist, only the first is processed here.
        if(purchases.Count > 0)
        {
            _STATE = STATE.BILLING;
            _loadingModal = Game.CONTROLLER.modalLauncher.general(Stringuistics.get("IAP","please_wait_processing"));
            googleProcess(purchases[0]);
        }
        else
        {
            _STATE = STATE.READY;
        }
    }
    /// <summary>
    /// Any billing or inventory failure makes later purchase calls show the disabled message.
    /// </summary>
    private static void googleBillingFailed(string s)
    {
        _STATE = STATE.DISABLED;
    }
    private static void googlePurchaseSucceed(GooglePurchase p)
    {
        googleProcess(p);
    }
    private static void googlePurchaseFailed(String s, int i)
    {
        if(_loadingModal != null)
        {
            _loadingModal.close();
            _loadingModal = null;
        }

        List<ModalGeneralButton> _closeButtons = new List<ModalGeneralButton>();
        _closeButtons.Add(new ModalGeneralButton(Stringuistics.get("IAP","okay_button"), delegate() {}, "orange"));
        _loadingModal = Game.CONTROLLER.modalLauncher.general(Stringuistics.get("IAP","transaction_canceled"),_closeButtons);
        Debug.Log(s);
        // Going back to READY lets purchase start a new transaction.
        _STATE = STATE.READY;
        if(_failCallback != null)
        {
            _failCallback();
        }
        _failCallback = null;
        _successCallback = null;
    }
    private static void googleProcess(GooglePurchase p)
    {
        _STATE = STATE.PROCESSING;
        // The product is consumed before the server is told, and googleIAPDone runs when the
        // server request returns.
        GoogleIAB.consumeProduct(p.productId);
        Game.CONTROLLER.server.IAPAndroid(p,googleIAPDone);
    }
    private static void googleIAPDone(ServerRequest s)
    {
        if(_loadingModal != null)
        {
            _loadingModal.close();
            _loadingModal = null;
        }
        List<ModalGeneralButton> _closeButtons = new List<ModalGeneralButton>();
        _closeButtons.Add(new ModalGeneralButton(Stringuistics.get("IAP","okay_button"), delegate() {}, "orange"));

        // The result modal is stored in the wait-modal field, so the next close step closes it
        // instead.
        _loadingModal = Game.CONTROLLER.modalLauncher.general(Stringuistics.get("IAP","transaction_complete"),_closeButtons);
        _STATE = STATE.READY;
        if(_successCallback != null)
        {
            _successCallback();
        }
        _failCallback = null;
        _successCallback = null;
    }
    #endregion

}
