/*
 * Tracks a module's timed resource extraction and shows it as a progress bar above the module. Row
 * updates recompute the end time from the stored start time, the payout and an hourly rate, and
 * stateUnknown then picks idle, extracting or ready. While extracting, the state re-checks itself
 * every second until time runs out. collect is accepted only when ready and skip only while
 * extracting; each sends a server request, and on reply the state is re-derived and a per-currency
 * reward display plays from a payout snapshot taken before the request.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class PlanetaryExtraction
{
    public bool isReady { get { return _state == STATE.READY; } }
    public bool extracting { get { return _state == STATE.EXTRACTING; } }
    
    enum STATE
    {
        UNKNOWN,
        IDLE,
        EXTRACTING,
        READY,
        COLLECTING,
        SKIPPING
    };

    STATE _state;
    BaseModule _module;
    GameObject _bar;
    /// <summary>
    /// Seconds until the end time by server clock; zero or negative once the extraction is due.
    /// </summary>
    int timeLeft { get { return _endTime - ServerTime.get(); } }
    string _rateFunction;
    bool _disposed;
    /// <summary>
    /// Prevents a second one-second tick chain from starting when stateExtracting is re-entered,
    /// for example from rowUpdated.
    /// </summary>
    bool _tickScheduled;

    float _ratePerHour;
    int _resTotal;
    int _secondsNeeded;
    int _startTime;
    int _endTime;
    Dictionary<string, object> _parsedPayout;
    Dictionary<string, object> _parsedPayoutPrev;

    public PlanetaryExtraction(BaseModule module)
    {
        _module = module;

        // The hourly rate formula comes from the modules entry with id 6 and is evaluated for the
        // upgrade level in rowUpdated.
        _rateFunction = Convert.ToString(TypeSelect.select("modules", 6)["impact1_func"]);
        
        _module.row.UPDATE += rowUpdated;
        rowUpdated();
        
        stateUnknown();
    }
    
    void rowUpdated(object sender = null, ParadigmEventArgs e = null)
    {
        _startTime = Convert.ToInt32(_module.row["ex_time_start"]);
        _ratePerHour = Functions.run(_rateFunction, _module.row["upgrade"]);
        _resTotal = 0;
        _secondsNeeded = 0;
        _endTime = 0;
        
        // A start time of zero means no extraction is running, so the totals stay zero.
        if (_startTime > 0)
        {
            string d = Convert.ToString(_module.row["ex_payout_ml"]);
            _parsedPayout = MiniJSON.Json.Deserialize(d) as Dictionary<string, object>;
            foreach (KeyValuePair<string, object> currency in _parsedPayout)
            {
                _resTotal += Convert.ToInt32(currency.Value);
            }

            // Payout units divided by the hourly rate, converted to seconds: 500 units at 250 per
            // hour need 7200 seconds.
            _secondsNeeded = (int)((_resTotal / _ratePerHour) * 3600);
            _endTime = _startTime + _secondsNeeded;
        }
        
        stateUnknown();
    }
    
    public void collect()
    {
        stateCollecting();
    }
    
    void tick()
    {
        // Cleared first so that stateExtracting can schedule the next tick.
        _tickScheduled = false;
        if (_disposed) { return; }
        if (_state == STATE.EXTRACTING) { stateExtracting(); }
    }
    
    public void dispose()
    {
        _disposed = true;
        _module.row.UPDATE -= rowUpdated;
        destroyBar();
    }
    
    void doneCollecting(ServerRequest s)
    {
        stateUnknown();
        showOffGoods();
    }
    
    public void skip()
    {
        // The cost is based on the seconds still left.
        int cost = Functions.skipCost(timeLeft);
        if (Game.ME.currency(1) < cost)
        {
            // When currency 1 falls short, the shortfall goes through a prompt, with skip passed
            // in to run again.
            new ResolveCurrency(1, cost, () => { skip(); }, () => { /* nothing */ }, ResolveCurrency.PromptMode.Prompt);
        }
        else
        {
            Action goAction = () =>
            {
                stateSkipping();
            };
            List<ModalGeneralButton> buttons = new List<ModalGeneralButton>();
            buttons.Add(new ModalGeneralButton(Stringuistics.get("PlanetaryExtraction", "no_button"), () => { }, "grey"));
            buttons.Add(new ModalGeneralButton(Stringuistics.get("PlanetaryExtraction", "yes_button"), goAction, "orange"));
            Game.CONTROLLER.modalLauncher.general(Stringuistics.get("PlanetaryExtraction", "extract_now"), buttons, new CurrencyAmount(1, cost));
        }
    }
    
    void doneSkipping(ServerRequest s)
    {
        stateUnknown();
        showOffGoods();
    }
    
    void stateUnknown()
    {
        _state = STATE.UNKNOWN;
        // Order matters: an unstarted extraction has an end time of 0, so its timeLeft is
        // negative, but it must be idle rather than ready.
        if (_startTime == 0)
        {
            stateIdle();
        }
        else if (timeLeft <= 0)
        {
            stateReady();
        }
        else
        {
            stateExtracting();
        }
    }
    
    void stateIdle()
    {
        _state = STATE.IDLE;
        destroyBar();
    }
    
    void stateExtracting()
    {
        if (_disposed) { return; }
        _state = STATE.EXTRACTING;
        updateBar();

        if (timeLeft <= 0)
        {
            stateReady();
        }
        else if(_tickScheduled == false)
        {
            _tickScheduled = true;
            // The one-second tick re-enters this method, which reschedules itself until timeLeft
            // reaches zero.
            Helpers.Socket.DelayedCallback(tick, 1.0f);
        }
    }
    
    void stateReady()
    {
        _state = STATE.READY;
        updateBar();
    }
    
    void stateCollecting()
    {
        // Only a ready extraction can be collected; any other state ignores the call, which also
        // blocks a second collect while one is pending.
        if (_state == STATE.READY)
        {
            _state = STATE.COLLECTING;
            updateBar();
            
            // Snapshot read by showOffGoods after the reply, so it is unaffected if rowUpdated
            // replaces _parsedPayout in the meantime.
            _parsedPayoutPrev = _parsedPayout;

            Game.CONTROLLER.server.ModulePlanetaryCollect(_module.row, doneCollecting);
        }
    }

    void stateSkipping()
    {
        // Only a running extraction can be skipped.
        if (_state == STATE.EXTRACTING)
        {
            _state = STATE.SKIPPING;
            updateBar();

            _parsedPayoutPrev = _parsedPayout;

            Game.CONTROLLER.server.ExtractionSkip(_module.row, doneSkipping);
        }
    }
    
    void updateBar()
    {
        GameObject bar = getBar();
        // Share of time elapsed, clamped to 0..1: with 1800 of 7200 seconds left it gives 0.75.
        float ratio = Math.Min(1f, Math.Max(0f, 1 - (float)timeLeft / (float)_secondsNeeded));

        BillboardObject billBoard = bar.GetComponent<BillboardObject>();
        if (_state == STATE.SKIPPING)
        {
            billBoard.text = Stringuistics.get("PlanetaryExtraction", "skipping");
        }
        else if (timeLeft <= 0)
        {
            if (_state == STATE.READY)
            {
                billBoard.text = Stringuistics.get("PlanetaryExtraction", "ready");
            }
            else if (_state == STATE.COLLECTING)
            {
                billBoard.text = Stringuistics.get("PlanetaryExtraction", "collecting");
            }
        }
        else
        {
            billBoard.text = Helpers.TimeToHuman(timeLeft.ToString(), 2, false, true);
        }
        

        billBoard.progress = ratio;
    }
    
    void destroyBar()
    {
        if (getBar(false)) { GameObject.Destroy(_bar); }
    }
    
    /// <summary>
    /// Creates the bar lazily unless create is false, so destroyBar can test for a bar without
    /// making one.
    /// </summary>
    GameObject getBar(bool create = true)
    {
        if (_bar == null && create)
        {
            _bar = Helpers.create("etc/bar2d/progressBarHub");
            _bar.name = "extractionBar";
            _bar.transform.Find("tagRepair").gameObject.SetActive(false);
            _bar.GetComponent<BillboardObject>().trackedObject = _module.gameObject;
        }
        return _bar;
    }
    
    void showOffGoods()
    {
        float secondsDelay = 0;
        
        // Each currency's display is staggered by one more second than the last, with the first at
        // zero delay.
        foreach (KeyValuePair<string, object> currencyObj in _parsedPayoutPrev)
        {
            int currency = Convert.ToInt32(currencyObj.Key);
            int amount = Convert.ToInt32(currencyObj.Value);
            
            Action action = () =>
            {
                // if the level is ever deallocated before this scheduled task kicks off,
                // the planetary module will get deallocated too. if so, don't proceed,
                // it would break.
                if (_module == null || _module.gameObject == null) { return; }
                
                Action oneUpAction = () =>
                {
                    if (_module == null || _module.gameObject == null) { return; }
                    ModelOneUp.Create(_module.gameObject, currency);
                };
                
                // x20 horrifically agonizing loop because the particle never shows up
                // with an emission rate of < 5000.
                for (int i = 0; i < 20; i++)
                {
                    // The delays run from 0 to 0.95 seconds in steps of 0.05.
                    Game.SINGLETON.DelayedCallback(oneUpAction, i/(float)20);
                }
                
                SoundPlayer.PlaySound ("extract");
                Dictionary<string, object> data = TypeSelect.select("currencies", currency);
                // The currency's display name comes from its currencies entry.
                oneUpText("+ " + amount + " " + Convert.ToString(data["name"]));
            };
            
            Helpers.Socket.DelayedCallback(action, secondsDelay++);
        }
    }
    
    void oneUpText(string s)
    {
        // Each level of the chain is checked, so a missing context or ItemFactory quietly skips
        // the text.
        if (this != null)
        {
            if (Game.CONTROLLER.context != null)
            {
                if (Game.CONTROLLER.context.getModule<ItemFactory>() != null)
                {
                    Game.CONTROLLER.context.getModule<ItemFactory>().createOneUpText(_module.gameObject, s, Color.white);
                }
            }
        }
    }
}
