/*
 * Handles the case where all extractors are busy by offering to finish the cheapest one for
 * credits. The fastestExtractor getter picks that module and, as a side effect, sets
 * _fastestIsUpgrade. That flag chooses both the pricing method and the server skip call.
 * Confirming pays at once, or buys credits through ResolveCurrency and retries. Cancel calls the
 * caller's fail action.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class ResolveExtractor {
    
    private int _lowestCost;
    private ParadigmRow _extractor;
    private Action _success;
    private bool _fastestIsUpgrade;

    public ResolveExtractor(Action success, Action fail) {
        // Must be read before _fastestIsUpgrade is used, because the getter is what sets it.
        _extractor = fastestExtractor;
        
        if (_fastestIsUpgrade) {
            _lowestCost = costUpgrade(_extractor);
        } else {
            _lowestCost = costExtract(_extractor);
        }
        
        _success = success;
        
        List<ModalGeneralButton> buttons = new List<ModalGeneralButton> {
            new ModalGeneralButton(Stringuistics.get("ResolveExtractor", "cancel_button"), fail, "grey"),
            new ModalGeneralButton(Stringuistics.get("ResolveExtractor", "okay_button"), handleFreeExtractor, "orange")
        };

        CurrencyAmount cost = new CurrencyAmount(Currency.CREDITS, _lowestCost);

        Game.CONTROLLER.modalLauncher.general(Stringuistics.get("ResolveExtractor", "extractors_busy_message"), buttons, cost);
    }

    private void handleFreeExtractor() {
        // Needs strictly more credits than the price. After credits are bought, the lambda retries
        // this method; declining does nothing more.
        if(Game.ME.currency(Currency.CREDITS) > _lowestCost) {
            if (_fastestIsUpgrade) {
                Game.CONTROLLER.server.ModuleUpgradeSkip(_extractor.getInt("id"), handleFreeExtractorServerCallback, false);

            } else {
                Game.CONTROLLER.server.ExtractionSkip(_extractor, handleFreeExtractorServerCallback);
            }
        } else {
            ResolveCurrency resCurr = new ResolveCurrency(Currency.CREDITS, _lowestCost, 
                () => { 
                    handleFreeExtractor(); 
                }, 
                () => { 
                }, 
                ResolveCurrency.PromptMode.Prompt);
        }
    }

    private void handleFreeExtractorServerCallback(ServerRequest r) {
        if(_success != null)
            _success();
    }

    private int costUpgrade(ParadigmRow module) {
        int maxDuration = (int) Math.Floor((double) Functions.run(module.type()["duration_func"] as string, Convert.ToInt32(module["upgrade"])));
        // Time left is the floored upgrade duration minus the seconds since cons_start.
        int timeCompleted = (int) (ServerTime.get() - module.getFloat("cons_start"));
        int timeLeft = maxDuration - timeCompleted;
        return Functions.skipCost(timeLeft);
    }

    private int costExtract(ParadigmRow module) {
        string formula = Convert.ToString(TypeSelect.select("modules", 6)["impact1_func"]);
        // timeLeft is read from ex_time_start and is used as the extraction's starting point in
        // the final formula.
        int timeLeft = Convert.ToInt32(module["ex_time_start"]);
        float maxDuration = Functions.run(formula, Convert.ToSingle(module["upgrade"]));
        int returnResources = 0;
        int returnResourceAmount = 0;

        if(timeLeft > 0) {
            string payoutString = Convert.ToString(module["ex_payout_ml"]);
            Dictionary<string, object> payout = MiniJSON.Json.Deserialize(payoutString) as Dictionary<string, object>;
            foreach(KeyValuePair<string, object> k in payout) {
                returnResources += Convert.ToInt32(k.Value);
            }

            // The payout total is divided by maxDuration and scaled by 3600, e.g. payouts 100 and
            // 200 with maxDuration 600 give 300/600*3600 = 1800.
            returnResourceAmount = (int) (returnResources / maxDuration * 3600);
        }

        // Prices the span from that starting value plus the derived duration to the current server
        // time.
        return Functions.skipCost(timeLeft + returnResourceAmount - ServerTime.get());
    }

    private ParadigmRow fastestExtractor {
        get {
            ParadigmRow fastest = null;
            ParadigmRowSet extractors = Game.ME.getRowSet("modules").where("type", 6, "=");

            foreach(ParadigmRow m in extractors) {
                // The first row is compared with itself. If it is upgrading, the >= test fires and
                // sets the flag; if it is extracting, the flag keeps its default of false.
                if(fastest == null) fastest = m;

                int mCost = 0;
                bool mIsUpgrade = false;
                if(m.getInt("cons_start") > 0) {
                    mIsUpgrade = true;
                    mCost = costUpgrade(m);
                } else {
                    mCost = costExtract(m);
                }

                if(fastest.getInt("cons_start") > 0) {
                    int fastestCost = costUpgrade(fastest);
                    // Upgrades compare with >=, so a later module of equal cost replaces the pick.
                    // Extractions compare with >, so on a tie the earlier module stays.
                    if(costUpgrade(fastest) >= mCost) {
                        _fastestIsUpgrade = mIsUpgrade;
                        fastest = m;
                    }
                } else {
                    int fastestCost = costExtract(fastest);
                    if(fastestCost > mCost) {
                        _fastestIsUpgrade = mIsUpgrade;
                        fastest = m;
                    }
                }
            }

            return fastest;
        }
    }
}
