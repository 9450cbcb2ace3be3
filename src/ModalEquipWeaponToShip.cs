/*
 * Shows a modal of weapon types to equip on one ship and sends the chosen weapon to the server.
 * The constructor titles the modal with the ship's type name and level, then builds one chicklet
 * per weaponry row. populate fills each chicklet for normal (i == 1) or boosted equipping. A click
 * sends ShipWeaponryEquip; success runs the callback and closes the modal, failure frees the click
 * guard.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class ModalEquipWeaponToShip : Modal
{
    private ParadigmRow _ship;
    private bool _clicked = false;
    private Action<Dictionary<string, object>> _callback;

    public ModalEquipWeaponToShip(ParadigmRow ship, Action<Dictionary<string, object>> callback = null)
    {
        _callback = callback;
        _ship = ship;
        createVisual();

        setText("textModalTitle", Stringuistics.get("ModalEquipWeaponToShip", "equip_weapon", new string[] { _ship.type()["name"].ToString(), ship["level"].ToString() }));

        tray2CreateChicklets
            (TypeSelect.select("weaponry")
            , "chickletEquipWeaponToShip"
            , (GameObject c, Dictionary<string, object> t) => { populate(c, t, 1); }
            , first("sharedTrayH")
            );

        trayLift(first("sharedTrayH"));
    }

    private void populate(GameObject chicklet, Dictionary<string, object> c, int i)
    {
        // Mode 1 shows level 1 and currency row 6; any other value shows level 5 and currency row
        // 1.
        int level = (i == 1 ? 1 : 5);
        int cur = (i == 1 ? 6 : 1);
        // Shows "+", the value of the row's impact function at that level, "% ", then the impacts
        // text.
        chicklet.transform.Find("textChickletDescription").GetComponent<UILabel>().text = "+" + Functions.run(c["impact_func_p"] as string, new object[] { level }) + "% " + c["impacts"];
        // With i == 1 and a max_upgrade of 10, the title reads "name [1/10]".
        chicklet.transform.Find("sharedMedBlueFrameEmblemTitle/background/emblemTitle/textChickletTitle").GetComponent<UILabel>().text = (c["name"] as string) + " [" + level + "/" + c["max_upgrade"] + "]";
        chicklet.transform.Find("image").GetComponent<UISprite>().spriteName = c["image"] as string;
        // In normal mode the cost is the cost function at that level, rounded down; otherwise the
        // fixed boost_cost is used.
        int cost = (i == 1 ? (int)Mathf.Floor(Functions.run(c["cost_func"] as string, new object[] { level })) : System.Convert.ToInt32(c["boost_cost"]));
        chicklet.transform.Find("sharedIconWidget/textChickletCost").GetComponent<UILabel>().text = cost.ToString();
        if(i == 1)
            UIEventListener.Get(chicklet.transform.Find("sharedMedBlueFrameEmblemTitle/sharedGreyButton/button").gameObject).onClick += (new ClickWrap<Dictionary<String, object>>(clicked, c)).run;
        else
            UIEventListener.Get(chicklet.transform.Find("sharedMedBlueFrameEmblemTitle/sharedGreyButton/button").gameObject).onClick += (new ClickWrap<Dictionary<String, object>>(clickedBoosted, c)).run;
        chicklet.transform.Find("sharedIconWidget/icon").GetComponent<UISprite>().spriteName = TypeSelect.select("currencies", cur)["icon"] as string;
    }

    void clicked(Dictionary<string, object> o)
    {
        // Stops a second normal equip request while one is pending.
        if (!_clicked)
        {
            _clicked = true;
            Game.CONTROLLER.server.ShipWeaponryEquip(_ship, Convert.ToInt32(o["id"]), false, (s) =>
            {
                // The callback gets the weapon's own data row, not the server response.
                if (_callback != null) { _callback(o); }
                close();
            }, clickedBoostedFailedCallback);
        }
    }

    void clickedBoosted(Dictionary<string, object> o)
    {
        if (!_clicked)
        {
            // Sends with the boosted flag set; on success it only closes, without calling the
            // callback.
            Game.CONTROLLER.server.ShipWeaponryEquip(_ship, Convert.ToInt32(o["id"]), true, (s) => {
                close();
            },clickedBoostedFailedCallback);
        }
    }

    void clickedBoostedFailedCallback()
    {
        // Clears the guard after a failed request so the player can pick again.
        _clicked = false;
    }
}
