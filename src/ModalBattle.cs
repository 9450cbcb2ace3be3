/*
 * Hub for starting raids with a chosen fleet: fleet, base and planet raids, fleet selection, and
 * refilling daily chances. CURRENT points to this instance from open until close. The first fill
 * wires buttons and starts a TickingTimer. The timer updates the countdown to the next chance sync
 * and requests a sync when it is due; close disposes it. fill also sets the idle extractor badge
 * and the chances display, and sets the fleet to the default.
 */
using System;
using UnityEngine;

public class ModalBattle : Modal
{
    private bool _firstFill = true;

    private int _chancesMax;
    private ParadigmRow _chosenFleet;

    private GameObject _planetaryCounter;
    private TickingTimer _nextCurrencyTimer;
    private UILabel _timerLabel;
    private int _updateFreq;

    /// <summary>
    /// Set by open and cleared by close.
    /// </summary>
    public static ModalBattle CURRENT;


    public ModalBattle()
    {
        _chosenFleet = Game.ME.defaultFleet;
        createVisual();
        // Cap read once from currency type 68; only chancesResolved shows it.
        _chancesMax= Game.ME["currencies"].where("type", 68).first().getInt("amount");
        fill();
    }

    public override void open()
    {
        base.open();
        CURRENT = this;
    }

    public override void close()
    {
        base.close();
        CURRENT = null;
        // The constructor's fill creates the timer, so it exists by the time close runs.
        _nextCurrencyTimer.dispose();
    }

    private void fill()
    {
        if (_firstFill)
        {
            setButton(clickFleetRaid, first("sharedOrangeButton", first("labe1")), "button");
            setButton(clickBaseRaid, first("sharedOrangeButton", first("label2")), "button");
            setButton(clickPlanetRaid, first("sharedOrangeButton", first("label3")), "button");
            setButton(clickSelectFleetButton, first("sharedGreyButton", first("lowerBanner")), "button");
            setButton(clickChancesRefill, first("sharedGreyButton", first("label1")), "button");

            _planetaryCounter = first("counter", first("label3"));

            // Found by its full path so that it is the label under label1.
            _timerLabel = _visual.transform.Find("sharedBackgroundLarge/label1/textPanelTimeTilNextChance").GetComponent<UILabel>();
            _updateFreq = TypeSelect.select("currency_syncs", 2).getInt("freq");
            // Run once right away so the label is filled before the timer first fires.
            updateTime();
            _nextCurrencyTimer = new TickingTimer(1, 0, null, updateTime);
        }

       
        _firstFill = false;

        updatePlanetaryCounter();
        fillChancesDisplay();

        // Sets the label text too, which the constructor's assignment alone does not.
        autoPickFleet();
    }

    private void updateTime()
    {
        int lastSync = Game.ME["currencies"].get("8").getInt("last_sync");
        int currentTime = ServerTime.get();
        // Time left: last_sync plus the sync frequency minus now. For example, 1000 + 600 - 1450
        // gives 150.
        int warningTime = lastSync + _updateFreq - currentTime;
        _timerLabel.text = Stringuistics.get("ModalBattle", "next_chance", Helpers.TimeToHuman(warningTime, 2));
        // A sync is requested each time this runs while the countdown is at or below zero.
        if (warningTime <= 0)
        {
            Game.CONTROLLER.server.CurrencySyncs(syncCb);
        }
    }

    private void syncCb(ServerRequest r)
    {
        fillChancesDisplay();
    }

    private void fillChancesDisplay()
    {
        // The default is the orange button with a visible timer. Zero chances swap in the grey
        // refill button, and 10 or more hide the timer through alpha.
        deactivate("sharedBackgroundLarge/label1/sharedGreyButton");
        activate("sharedBackgroundLarge/label1/sharedOrangeButton");
        setText("textPanelChances", Stringuistics.get("ModalBattle", "chances_today", Convert.ToString(Game.ME["currencies"][8]["amount"])));
        _timerLabel.alpha = 1;
        if (Game.ME.currency(8) == 0)
        { // What if chances == 0 -----------------------------------------------------------------------------------------
            activate("sharedBackgroundLarge/label1/sharedGreyButton");
            deactivate("sharedBackgroundLarge/label1/sharedOrangeButton");
        }
        else if (Game.ME.currency(8) >= 10)
        {
            _timerLabel.alpha = 0;
        }
    }

    private void clickFleetRaid()
    {
        // Every raid launches with the chosen fleet. A successful start closes this modal, and a
        // failed start does nothing.
        new BattleLauncher(Context.CONTEXT_MODE.FLEETRAID, _chosenFleet,  battleStarted, battleFailedToStart, null);
    }

    private void clickBaseRaid()
    {
        new BattleLauncher(Context.CONTEXT_MODE.BASERAID,_chosenFleet, battleStarted, battleFailedToStart, null);
    }

    private void clickPlanetRaid()
    {
        new BattleLauncher(Context.CONTEXT_MODE.PLANETRAID, _chosenFleet, battleStarted, battleFailedToStart, null);
    }

    private void clickSelectFleetButton()
    {
        Game.CONTROLLER.modalLauncher.selectFleet(fleetChanged, false);
    }

    private void fleetChanged(ParadigmRow fleet)
    {
        // The fleet from the selector replaces the current choice and the label.
        _chosenFleet = fleet;
        setText("textModalFleet", Stringuistics.get("ModalBattle", "using_fleet", _chosenFleet["name"].ToString())); // We can just pass an object here and let .ToString handle the conversion
    }
    
    private void clickChancesRefill()
    {
        new ResolveChances(chancesResolved);
    }

    private void chancesResolved()
    {
        // After a refill the text also receives the cap, and the orange button replaces the grey
        // one. The timer's alpha is left as it was.
        setText("textPanelChances", Stringuistics.get("ModalBattle", "chances_today", Convert.ToString(Game.ME["currencies"][8]["amount"]), Convert.ToString(_chancesMax)));
        deactivate("sharedBackgroundLarge/label1/sharedGreyButton");
        activate("sharedBackgroundLarge/label1/sharedOrangeButton");
    }

    private void battleStarted()
    {
        this.close();
    }

    private void battleFailedToStart()
    {
    }

    private void autoPickFleet()
    {
        _chosenFleet = Game.ME.defaultFleet;
        setText("textModalFleet", Stringuistics.get("ModalBattle", "using_fleet", Convert.ToString(_chosenFleet["name"])));
    }

    #region Planetary Stuff
    private void updatePlanetaryCounter()
    {
        int count = Game.ME.idlePlanetaryExtractors;
        // The badge is hidden through alpha when no extractor is idle; otherwise it shows the
        // count.
        if (count == 0)
        {
            _planetaryCounter.GetComponent<UISprite>().alpha = 0;
        }
        else
        {
            _planetaryCounter.GetComponent<UISprite>().alpha = 1;
            _planetaryCounter.GetComponentInChildren<UILabel>().text = Convert.ToString(count);
        }
    }
    #endregion
}
