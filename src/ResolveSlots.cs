/*
 * Frees inventory slots for the caller, either by buying extra slots with credits or by burning an
 * item. The constructor adds the current slot overage to the request, prices that many slots and
 * shows a three-button dialog. Buy leads to a confirmation and then the server purchase. Burn
 * opens an upgrade dialog for a chosen target. Cancel calls the fail action. Outcomes end in
 * successCallback or failCallback, which skip null actions.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class ResolveSlots {
    private int _needed;
    private Action _success, _failure;
    private CurrencyAmount _c;

    public ResolveSlots(int needed, Action success, Action fail) {
        // E.g. an overage of 2 plus 1 requested makes _needed 3, which takes the plural dialog
        // branch.
        _needed = Game.ME.itemSlotsOverage + needed;
        _success = success;
        _failure = fail;

        // The cost is truncated to an int for the dialogs, but handleBuySlots compares credits
        // with the unrounded float.
        _c = new CurrencyAmount(Currency.CREDITS, (int) cost);

        if(_needed == 1) {
            List<ModalGeneralButton> buttons = new List<ModalGeneralButton> {
                new ModalGeneralButton(Stringuistics.get("ResolveSlots", "buy_slot"), confirmPopUp, "orange"),
                new ModalGeneralButton(Stringuistics.get("ResolveSlots", "burn_slot"), handleBurnCards, "orange"),
                new ModalGeneralButton(Stringuistics.get("ResolveSlots", "cancel_button"), fail, "grey")
            };

            Game.CONTROLLER.modalLauncher.general(Stringuistics.get("ResolveSlots", "burn_card_message"), buttons, _c, Stringuistics.get("ResolveSlots", "burn_card_title"), Stringuistics.get("ResolveSlots", "buy_single_slot"));
        } else {
            List<ModalGeneralButton> buttons = new List<ModalGeneralButton> {
                new ModalGeneralButton(Stringuistics.get("ResolveSlots", "buy_slots"), confirmPopUp, "orange"),
                new ModalGeneralButton(Stringuistics.get("ResolveSlots", "burn_cards"), handleBurnCards, "orange"),
                new ModalGeneralButton(Stringuistics.get("ResolveSlots", "cancel_button"), fail, "grey")
            };

            Game.CONTROLLER.modalLauncher.general(Stringuistics.get("ResolveSlots", "burn_cards_message", _needed.ToString()), buttons, _c, Stringuistics.get("ResolveSlots", "burn_cards_title", _needed.ToString()), Stringuistics.get("ResolveSlots", "buy_many_slots", _needed.ToString()));
        }
    }

    private void handleBuySlotsServerCallback(ServerRequest r) {
        successCallback();
    }


    private void failCallback() {
        if(_failure != null) _failure();
    }

    private void successCallback() {
        if(_success != null) _success();
    }

    private void handleBuySlots() {
        if(Game.ME.currency(Currency.CREDITS) >= cost) {
            int numberOfSlots = Game.ME.itemExtraSlots + _needed;
            Game.CONTROLLER.server.ItemSlotAdd(_needed, (r) => { handleBuySlotsServerCallback(r); });
        } else {
            // They do not have enough credits to pay for the slots; prompt to buy credits.
            ResolveCurrency resCurr = new ResolveCurrency(Currency.CREDITS, (int) cost, () => { handleBuySlots(); }, () => { new ResolveSlots(_needed - Game.ME.itemSlotsOverage, _success, failCallback); }, ResolveCurrency.PromptMode.Prompt);
        }
    }

    private void handleBurnCards() {
        LogicalBurnTarget logicalBurnTarget = new LogicalBurnTarget();
        ParadigmRow target = logicalBurnTarget.get();

        if(target == null) {
            Game.CONTROLLER.modalLauncher.basicMessage(Stringuistics.get("ResolveSlots", "no_burnable_target"), Stringuistics.get("ResolveSlots", "close_button"));

            failCallback();
        } else {
            var mod = Game.CONTROLLER.modalLauncher.inventoryUpgrade(target, null, false);
            mod.CLOSE += burnClose;
        }
    }

    private void burnClose(object sender, EventArgs args) {
        // _needed includes the overage, so burning must leave at least that many slots open to
        // count as success.
        if(Game.ME.itemSlotsOpen < _needed) {
            // if we do not have the slots after we burned, assume failure.
            failCallback();
        } else {
            successCallback();
        }
    }

    private float cost {
        get {
            float totalCost = 0;
            // Sums the level_func of level_functions row 7 over slot indices starting at the
            // current extra-slot count. E.g. 4 extra slots and 3 needed give f(4)+f(5)+f(6). The
            // sum is recomputed on every read.
            for (int i = 0; i < _needed; i ++) {
                var selectLevelFunctions = TypeSelect.select("level_functions");
                Dictionary<string, object> selectLevelFunction = selectLevelFunctions.where("id", 7, "=").first();
                totalCost += Functions.run(selectLevelFunction["level_func"], Convert.ToInt32(i + Game.ME.itemExtraSlots));
            }
            
            return totalCost;
        }
    }

    private void confirmPopUp() {
        List<ModalGeneralButton> buttons = new List<ModalGeneralButton> {
            new ModalGeneralButton(Stringuistics.get("ResolveSlots", "confirm_purchase"), handleBuySlots, "orange"),
            new ModalGeneralButton(Stringuistics.get("ResolveSlots", "cancel_button"), _failure, "grey")
        };

        // Cancel here calls the caller's fail action directly, not through failCallback.
        Game.CONTROLLER.modalLauncher.general(Stringuistics.get("ResolveSlots", "purchase_slot_confirm"), buttons, _c);
    }
}
