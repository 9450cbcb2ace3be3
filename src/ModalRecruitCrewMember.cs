/*
 * Shows a tray of convertible captain badges, each with the player's count and a recruit button,
 * and turns a tap into a crew recruit request to the server. A tap sets _recruiting, which blocks
 * further taps until refill rebuilds the tray or a successful recruit closes the modal. When the
 * tapped badge has none left but another convertible badge does, a yes/no prompt offers that badge
 * instead, and yes runs the same pick path with it.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class ModalRecruitCrewMember : Modal {

    private bool _recruiting = false;

    private static Action aid;

    public ModalRecruitCrewMember() {
        createVisual();

        fillTray();

        setButton(delegate() {
            Game.CONTROLLER.modalLauncher.shop(ModalShop.ShopCategory.Packs);
        },null,"sharedGreyButton");
    }

    /// <summary>
    /// The button is wired whatever the count, so a tap at zero still reaches pick. Only the look
    /// differs: white text on grey at zero or below, black text on orange otherwise.
    /// </summary>
    private void populate(GameObject c, Dictionary<string,object> badge) {
        setRarity ("background",badge["rarity"],c,true);
        setText("textChickletTitle",TypeSelect.select("rarities",badge["rarity"])["name"],c);
        int amount = Game.ME.badgeAmount(Convert.ToInt32(badge["id"]));
        setText("textChickletAmount",Stringuistics.get("ModalRecruitCrewMember","badges",new string[]{amount.ToString()}),c);

        setImage("picture",Convert.ToString(badge["flat"]),c,false);

        setButton (delegate() {
            if (!_recruiting) {
                _recruiting = true;
                pick (badge);
            }
        }  ,c,"sharedOrangeButton");

        if (amount <= 0) {
            fillButton(first("sharedOrangeButton",c),Stringuistics.get("ModalRecruitCrewMember","recruit"),new Color(1.0f,1.0f,1.0f),"greyLongButtonUp");
        }else{
            fillButton(first("sharedOrangeButton",c),Stringuistics.get("ModalRecruitCrewMember","recruit"),new Color(0.0f,0.0f,0.0f),"orangeLongButtonUp");
        }
    }

    private void fillButton(GameObject button, string text, Color color,string spriteName) {
        button.GetComponentInChildren<UILabel>().text = text;
        button.GetComponentInChildren<UILabel>().color = color;
        button.GetComponentInChildren<UISprite>().spriteName = spriteName;
    }

    /// <summary>
    /// The alternate prompt appears only when this badge's own row is missing or at zero. If no
    /// other convertible badge has stock either, the request goes to the server anyway. refill is
    /// passed to CrewRecruit as the second callback; it clears the lock and redraws the tray.
    /// </summary>
    private void pick(Dictionary<string,object> badge) {
        ParadigmRow row = Game.ME["captain_badges"][Convert.ToInt32(badge["id"])];
        bool otherExists = hasOtherType();

        if ((row == null || Convert.ToInt32(row["amount"]) == 0) &&  otherExists) {
            autoSelect(badge);
        }else{
            //Crew recruit
            Game.CONTROLLER.server.CrewRecruit(Convert.ToInt32(badge["id"]), recruited, refill);
        }
    }

    /// <summary>
    /// Clearing before fillTray keeps a rebuild from stacking a second set of chicklets on the old
    /// ones.
    /// </summary>
    private void refill() {
        _recruiting = false;
        trayClear(first("sharedTrayH"));
        fillTray();
    }

    private void fillTray() {
        tray2CreateChicklets(TypeSelect.select("captain_badges").where("convertable",1), "chickletRecruitCrewMember", populate,first("sharedTrayH"));
    }

    /// <summary>
    /// Skips rows whose badge type isn't convertible and returns true on the first convertible row
    /// with a positive amount.
    /// </summary>
    private bool hasOtherType() {
        ParadigmRowSet rows = Game.ME["captain_badges"];

        foreach (ParadigmRow row in rows) {
            if (Convert.ToInt32(row.type()["convertable"]) == 0) {
                continue;
            }

            if (Convert.ToInt32(row["amount"])>0) {
                return true;
            }
        }

        return false;
    }

    private void autoSelect(Dictionary<string,object> notAvailable) {

        Dictionary<string,object> alternate = getAlternate();

        List<ModalGeneralButton> buttons = new List<ModalGeneralButton>();
        // Declining goes through refill, which releases the _recruiting lock set by the original
        // tap.
        buttons.Add(new ModalGeneralButton(Stringuistics.get("ModalRecruitCrewMember","no_button"),refill,"grey"));
        buttons.Add(new ModalGeneralButton(Stringuistics.get("ModalRecruitCrewMember","yes_button"),delegate() { pick(alternate); },"orange"));

        Game.CONTROLLER.modalLauncher.general (Stringuistics.get ("ModalRecruitCrewMember", "no_crew_of_type", new string[]{notAvailable["name"].ToString (), alternate ["name"].ToString ()}),buttons);
    }

    /// <summary>
    /// Falls back to the badge type with id 3 when no owned convertible badge with stock is found.
    /// </summary>
    private Dictionary<string,object> getAlternate() {
        ParadigmRowSet rows = Game.ME["captain_badges"];

        foreach (ParadigmRow row in rows) {
            if (Convert.ToInt32(row.type()["convertable"]) == 1 && Convert.ToInt32(row["amount"]) > 0) {
                return row.type();
            }
        }

        return TypeSelect.select("captain_badges",3);
    }

    /// <summary>
    /// The reply names the new crew row by new_crew_id; that row is passed to the crew recruit
    /// modal before this one closes.
    /// </summary>
    private void recruited(ServerRequest s) {
        Game.CONTROLLER.modalLauncher.crewRecruit(Game.ME["crew"][Convert.ToInt32(s.parsed["new_crew_id"])]);
        close();
    }
}
