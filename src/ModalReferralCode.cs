/*
 * Reads a referral code from a text input and checks it locally. If the check passes, it sends the
 * decoded user id to the server, shows a confirmation and closes. Pressing submit in the input and
 * tapping the submit button both lead to tapSubmit.
 */
using System;
using UnityEngine;

public class ModalReferralCode : Modal {

    private UILabel _input;
    private string _userId;

    private bool _firstFill = true;

    public ModalReferralCode() {
        createVisual();

        fill();
    }

    private void updateCache() {
        if (_firstFill) {
            _input = first("codeText").GetComponentInChildren<UILabel>();
            first("codeText").GetComponentInChildren<UIInput>().onSubmit.Add(new EventDelegate(delegate(){tapSubmit();}));
        }
    }

    private void fill() {
        updateCache();

        if (_firstFill) {
            setButton(close,null,"skipButton");
            setButton(tapSubmit,null,"submitButton");
        }

        _firstFill = false;
    }

    private void tapSubmit() {
        if (!validate()) {
            Game.CONTROLLER.modalLauncher.basicMessage(Stringuistics.get("ModalReferralCode","invalid_code"),Stringuistics.get("ModalReferralCode","okay_button"));
            return;
        }

        // No callback is passed, so the success message that follows rests on the local check
        // alone.
        Game.CONTROLLER.server.ReferralCode(_userId);

        Game.CONTROLLER.modalLauncher.basicMessage(Stringuistics.get("ModalReferralCode","valid_code"),Stringuistics.get("ModalReferralCode","okay_button"));

        close();
    }

    /// <summary>
    /// A code is the user id in hex followed by one decimal check digit equal to the id mod 10. For
    /// example, 7B3 splits into 7B = 123 and 3, and 123 % 10 = 3 passes, setting _userId to 123.
    /// Fewer than three characters, a non-digit last character or a non-hex body fail.
    /// </summary>
    private bool validate() {
        string raw = _input.text;
        if (raw.Length <= 2) {
            return false;
        }

        string checksum = raw.Substring(raw.Length-1);
        string r = raw.Substring(0,raw.Length-1);

        int check = 0;
        try {
            check = Convert.ToInt32(checksum);
        }catch (Exception) {
            return false;
        }

        int id = 0;
        try {
            id = int.Parse(r,System.Globalization.NumberStyles.HexNumber);
        }catch (Exception) {
            return false;
        }

        _userId = Convert.ToString(id);
        return (id%10 == check);
    }
}
