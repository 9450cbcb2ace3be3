/*
 * Offers to skip the player's remaining defense cooldown. The constructor at once shows a dialog
 * with the time left and its credit skip cost. Wait reports failure at once. Skip asks the server
 * to clear the cooldown: its success callback ignores its argument and calls success, and the
 * server's failure path goes to fail.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class ResolveDefenseCooldown {

    private Action _success, _fail;

    public ResolveDefenseCooldown(Action success, Action fail) {
        _success = success;
        _fail = fail;
        resolve();
    }

    private void success() {
        if(_success != null) _success();
    }

    private void fail() {
        if(_fail != null) _fail();
    }

    private void resolve() {
        int timeLeft = Game.ME.defenseCooldownLeft;
        int skipCost = Functions.skipCost(timeLeft);

        string message = Stringuistics.get("ResolveDefenseCooldown", "repair_base", Helpers.TimeToHuman(timeLeft, 2, false, true), skipCost.ToString());
        List<ModalGeneralButton> buttons = new List<ModalGeneralButton> {
            new ModalGeneralButton(Stringuistics.get("ResolveDefenseCooldown", "wait_button"), resolveWait, "grey"),
            new ModalGeneralButton(Stringuistics.get("ResolveDefenseCooldown", "skip_button"), resolveSkip, "orange" )
        };

        Game.CONTROLLER.modalLauncher.general(message, buttons, new CurrencyAmount(Currency.CREDITS, skipCost));
    }

    private void resolveWait() {
        fail();
    }

    private void resolveSkip() {
        Game.CONTROLLER.server.DefenseSkipCooldown((s) => { success(); }, fail);
    }
}
