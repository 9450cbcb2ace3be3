/*
 * Shows who referred the player, which friends the player referred, and a privacy toggle whose
 * state comes from the server's referral info reply. Toggling sends the flipped value and then
 * refetches everything through fill.
 */
using System;
using UnityEngine;

public class ModalReferSettings : Modal {

    private UILabel _refBy;
    private UILabel _refCount;
    private UISprite _check;

    private bool _privacy;

    private bool _firstFill = true;

    public ModalReferSettings() {
        createVisual();

        fill();
    }

    /// <summary>
    /// Label lookups and button wiring run only on the first call, but every call sends a new
    /// ReferralInfo request.
    /// </summary>
    private void fill() {
        if (_firstFill) {
            _refBy = first("textModalReferredBy").GetComponent<UILabel>();
            _refCount = first("textModalReferredYou").GetComponent<UILabel>();
            _check = first ("check").GetComponent<UISprite>();

            setButton(tapPrivacy,null,"privacyMode");
        }

        Game.CONTROLLER.server.ReferralInfo(postFill);
        _firstFill = false;
    }

    private void postFill(ServerRequest s) {
        int refBy = Convert.ToInt32(Game.ME.val("referred_by"));
        if (refBy == 0) {
            _refBy.text = Stringuistics.get("ModalReferSettings","referred_by_no_one");
        }else{
            _refBy.text = Stringuistics.get("ModalReferSettings","referred_by_player",new string[]{(Game.MODEL.get(refBy+string.Empty,"user") as User).name});
        }

        ParadigmRowSet refs = Game.ME["friends"].where("referred",1);
        if (refs.count == 0) {
            _refCount.text = Stringuistics.get("ModalReferSettings","friends_referred_none");
        }else{
            // Each name is followed by a comma, then the last character is cut off before the
            // bracket closes, so friends A and B give the count text followed by (A,B).
            _refCount.text = Stringuistics.get("ModalReferSettings","friends_referred_count",new string[]{refs.count.ToString()}) + " (";
            foreach (ParadigmRow row in refs) {
                _refCount.text += (Game.MODEL.get(row.getString("id"),"user") as User).name + ",";
            }

            _refCount.text = _refCount.text.Substring(0,_refCount.text.Length-1) + ")";
        }

        // The check sprite is shown at alpha 1 and hidden at alpha 0, matching a privacy value of
        // 1 in the reply.
        _privacy = Convert.ToInt32(s.parsed["privacy"]) == 1;
        _check.alpha = _privacy ? 1 : 0;
    }

    private void tapPrivacy() {
        Game.CONTROLLER.server.ReferralPrivacySet(!_privacy,postPrivacy);
    }

    private void postPrivacy(ServerRequest s) {
        fill();
    }
}
