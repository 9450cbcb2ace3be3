/*
 * Handles hitting the construction limit. The constructor picks the module whose construction
 * finishes soonest and derives its name, time left and rush cost from it. It then either shows a
 * confirm dialog (Prompt) or rushes straight away (ForceYes); with NoPrompt it does nothing, and
 * only creditCost is read. Confirming rushes that module's construction bar, and the server
 * callback calls the success action. Cancel calls the fail action directly.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class ResolveConstruction {
    private int _typeId;
    private int _remainingTime;
    private string _remainingTimeText;
    private Dictionary<string, object> _typeRow;
    private string _buildingName;
    private int _rushCost;
    private Action _success, _fail;
    /// <summary>
    /// The module row chosen by gatherBuildingData; handleYes rushes this one.
    /// </summary>
    private ParadigmRow _best;
    public enum PromptMode { Prompt, NoPrompt, ForceYes }

    public ResolveConstruction(Action success, Action fail, PromptMode promptMode = PromptMode.Prompt) {
        _success = success;
        _fail = fail;
        // Must run before prompt or handleYes, because both read _rushCost and _best, which are
        // set here.
        gatherBuildingData();

        switch(promptMode) {
            case PromptMode.Prompt:
                prompt();
                break;
            case PromptMode.ForceYes:
                handleYes();
                break;
        }
    }

    private void prompt() {
        CurrencyAmount cost = new CurrencyAmount(1, _rushCost);
        List<ModalGeneralButton> buttons = new List<ModalGeneralButton> {
            new ModalGeneralButton(Stringuistics.get("ResolveConstruction", "yes_button"), handleYes, "orange"),
            new ModalGeneralButton(Stringuistics.get("ResolveConstruction", "cancel_button"), _fail, "grey")
        };

        Game.CONTROLLER.modalLauncher.general(
            Stringuistics.get("ResolveConstruction", "maximum_constructions_reached", _buildingName, _remainingTimeText, _rushCost.ToString()), buttons, cost
        );
    }

    public int creditCost { get { return _rushCost; } }

    private void handleYes() {
        // Needs strictly more of currency 1 than the rush cost. Otherwise ResolveCurrency is
        // opened, and on its success handleYes runs again.
        if(Game.ME.currency(1) > _rushCost) {
            BaseModule module = Game.CONTROLLER.context.getModule<PlayerManager>().rowToModule(_best).GetComponent<BaseModule>();
            module.cBar.rush(yesServerCallback, false);
        } else {
            ResolveCurrency resCred = new ResolveCurrency(Currency.CREDITS, _rushCost, handleYes, null);
        }
    }

    private void gatherBuildingData() {
        //1. Get first finishing building
        //2. Grab time left and module type ID
        //3. Get all required data
        ParadigmRow fastest = null;
        int fastestTime = 0;

        ParadigmRowSet constructions = Game.ME["modules"].where("cons_start", 0, ">");
        foreach(ParadigmRow m in constructions) {
            // Total build time is duration_func at the module's upgrade level, floored. Left is
            // that total minus the seconds since cons_start, e.g. 600 total and 450 elapsed give
            // 150.
            int buildingConstructionTotalTime = (int)Mathf.Floor(Functions.run(m.type()["duration_func"], Convert.ToSingle(m["upgrade"])));
            int finish = ServerTime.get() - m.getInt("cons_start");
            int left = buildingConstructionTotalTime - finish;
            // Keeps the row with the smallest time left; on a tie the earlier row stays.
            if(fastest == null || left < fastestTime) {
                fastest = m;
                fastestTime = left;
            }
        }
        _best = fastest;

        int id = fastest.getInt("id");
        ParadigmRow typeRow = fastest;
        _typeId = Convert.ToInt32(typeRow["type"]);
        _typeRow = TypeSelect.select("modules").where("id", _typeId, "=").first();

        _buildingName = Convert.ToString(_typeRow["name"]);
        _remainingTime = fastestTime;
        _remainingTimeText = Helpers.TimeToHuman(_remainingTime, 2, false, true);
        _rushCost = Functions.skipCost(_remainingTime);
    }

    private void yesServerCallback() {
        _success();
    }
}
