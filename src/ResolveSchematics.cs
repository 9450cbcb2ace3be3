/*
 * Reports that the player lacks schematics of a given rarity. The constructor looks up the
 * schematic type row for that rarity and at once shows a message naming it. The dialog's only
 * button calls the fail action. No code in the class calls success, so this resolver can end only
 * in failure, and only once the dialog is dismissed.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class ResolveSchematics {

    private Action _success, _fail;
    private int _rarity;
    private Dictionary<string, object> _type;

    public ResolveSchematics(int rarity, Action success, Action fail) {
        _success = success;
        _fail = fail;
        _rarity = rarity;

        _type = TypeSelect.select("schematics", _rarity);

        resolve();
    }

    private void success() {
        if(_success != null) _success();
    }

    private void success(System.Object a) {
        if(_success != null) _success();
    }

    private void fail() {
        if(_fail != null)
            _fail();
    }

    private void fail(System.Object a) {
        if(_fail != null)
            _fail();
    }


    private void resolve() {
        displayMessage();
    }

    private void displayMessage() {
        List<ModalGeneralButton> buttons = new List<ModalGeneralButton> {
            new ModalGeneralButton(Stringuistics.get("ResolveSchematics", "okay_button"), fail, "orange")
        };

        string name = _type["name"].ToString();
        string message = Stringuistics.get("ResolveSchematics", "not_enough_schematics", name);
        Game.CONTROLLER.modalLauncher.general(message, buttons);
    }
}
