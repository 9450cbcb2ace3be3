/*
 * Resolves a shortfall of one currency by the route its currency row allows. Credits get a
 * buy-credits dialog that leads to the shop. A currency with a positive top_up rate gets an offer
 * to buy the amount with credits through the server. Any other currency gets only a not-enough
 * message whose button reports failure. Every route ends in the success or fail wrapper, which
 * calls the stored action only when it is non-null. With NoPrompt none of this runs and only
 * creditCost is useful.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class ResolveCurrency {
    private Action _success, _fail;
    private bool _forceYes;
    private int _currency, _amount, _preshopBalance;
    private Dictionary<string, object> _type;
    public enum PromptMode { Prompt, NoPrompt, ForceYes }

    public ResolveCurrency(int currency, int amount, Action success, Action fail, PromptMode promptMode = PromptMode.Prompt) {
        _success = success;
        _fail = fail;
        _currency = currency;
        _amount = amount;
        _type = TypeSelect.select("currencies", _currency);

        // ForceYes takes the same path as Prompt, but lets topUp skip its spend confirmation.
        if(promptMode == PromptMode.Prompt || promptMode == PromptMode.ForceYes) {
            _forceYes = (promptMode == PromptMode.ForceYes);
            resolve(false);
        }
    }
    
    private void success() {
        if(_success != null) _success();
    }

    /// <summary>
    /// These one-argument overloads ignore their argument, so they fit callbacks that pass a value.
    /// </summary>
    private void success(System.Object a) {
        if(_success != null) _success();
    }

    private void fail() {
        if(_fail != null) _fail();
    }

    private void fail(System.Object a) {
        if(_fail != null) _fail();
    }

    private void resolve(bool forceYes = false) {
        if(_currency == Currency.CREDITS) handleCreditsBuy();
        else if(Convert.ToSingle(_type["top_up"]) > 0) topUp();
        else displayMessage();
    }

    private void handleCreditsBuy() {
        List<ModalGeneralButton> buttons = new List<ModalGeneralButton> {
            new ModalGeneralButton(Stringuistics.get("ResolveCurrency", "cancel_button"), fail, "grey"),
            new ModalGeneralButton(Stringuistics.get("ResolveCurrency", "buy_credits_button"), openShop, "orange")
        };

        string message = Stringuistics.get("ResolveCurrency", "need_currency_buy", _amount.ToString(), _type["name"].ToString(), _type["name"].ToString());
        Game.CONTROLLER.modalLauncher.general(message, buttons, new CurrencyAmount(Currency.CREDITS, _amount));
    }

    private void openShop() {
        // The balance is recorded before the shop opens so that shopClosed can tell whether
        // credits were bought.
        _preshopBalance = Game.ME.currency(Currency.CREDITS);
        ModalShop shop = Game.CONTROLLER.modalLauncher.shop(ModalShop.ShopCategory.Credits, true);
        shop.CLOSE += shopClosed;
    }

    private void shopClosed(object sender, EventArgs args) {
        // Any rise in credits counts as success, even if the new balance is still below _amount.
        // No purchase, or closing the shop, counts as failure.
        if(_preshopBalance < Game.ME.currency(Currency.CREDITS)) {
            success();
        } else {
            fail();
        }
    }

    private void displayMessage() {
        List<ModalGeneralButton> buttons = new List<ModalGeneralButton> {
            new ModalGeneralButton(Stringuistics.get("ResolveCurrency", "okay_button"), fail, "orange")
        };

        string message = Stringuistics.get("ResolveCurrency", "no_enough_currency", _type["name"].ToString());
        Game.CONTROLLER.modalLauncher.general(message, buttons);
    }

    public int creditCost { 
        get { 
            // Returns -1 for credits or for a currency with no top-up rate. Otherwise it returns
            // the rate times the amount, rounded up, e.g. rate 0.5 and amount 7 give 3.5, then 4.
            if(_currency == Currency.CREDITS || Convert.ToSingle(_type["top_up"]) == 0) return -1;
            return Mathf.CeilToInt(Convert.ToSingle(_type["top_up"]) * Convert.ToSingle(_amount));
        }
    }
    private void topUp() {
        string currencyName = _type["name"] + "";
        if(totalGreaterThanStorage) {
            // When the request alone exceeds the storage cap, no top-up can fit, so only a message
            // with the excess over the cap is shown.
            if(amountGreaterThanStorage) {
                List<ModalGeneralButton> buttons = new List<ModalGeneralButton>();
                buttons.Add(new ModalGeneralButton(Stringuistics.get("ResolveCurrency", "okay_button"), fail, "orange"));

                string message = Stringuistics.get("ResolveCurrency", "no_storage_space", currencyName, (_amount - Game.ME.currencyStorage(_currency)).ToString(), currencyName);
                Game.CONTROLLER.modalLauncher.general(message, buttons);
            } else {
                int diff = _amount - Game.ME.currency(_currency);

                // Starts a new resolver for the amount minus the current balance. It is always in
                // Prompt mode, so a ForceYes request is asked to confirm again there.
                ResolveCurrency resCurr = new ResolveCurrency(_currency, diff, _success, _fail, PromptMode.Prompt);
            }
        } else {
            if(_forceYes) {
                topUpGo();
            } else {
                // Uses the same rounding as creditCost. The figure is shown on the dialog, and the
                // okay button starts the server top-up.
                int cost = Mathf.CeilToInt(Convert.ToSingle(_type["top_up"]) * Convert.ToSingle(_amount));
                List<ModalGeneralButton> costButtons = new List<ModalGeneralButton>();
                costButtons.Add(new ModalGeneralButton(Stringuistics.get("ResolveCurrency", "cancel_button"), fail, "grey"));
                costButtons.Add(new ModalGeneralButton(Stringuistics.get("ResolveCurrency", "okay_button"), topUpGo, "orange"));
                CurrencyAmount costCurrency = new CurrencyAmount(Currency.CREDITS, cost);

                string message = Stringuistics.get("ResolveCurrency", "spend_credits", currencyName, cost.ToString());
                Game.CONTROLLER.modalLauncher.general(message, costButtons, costCurrency);
            }
        }
    }

    private void topUpGo() {
        Game.CONTROLLER.server.TopUp(_currency, _amount, success, fail);
    }

    // Helper functions
    private bool totalGreaterThanStorage { get { 
        // Both storage checks apply only to currencies whose storage flag is 1; any other currency
        // is never over the cap.
        return Convert.ToInt32(_type["storage"]) == 1 && _amount + Game.ME.currency(_currency) > Game.ME.currencyStorage(_currency); 
    } }
    private bool amountGreaterThanStorage { get { 
        return Convert.ToInt32(_type["storage"]) == 1 && _amount > Game.ME.currencyStorage(_currency); 
    } }
}
