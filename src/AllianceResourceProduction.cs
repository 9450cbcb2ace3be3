/*
 * Tracks resource production for one alliance module with an enum state machine driven by plain
 * methods. Each toX method calls enterState, which first runs the previous state's ender and then
 * records the new state and its ender. This is how cleanup, such as disposing the timer or hiding
 * the indicator, happens on every transition. toInitializer looks up the module's
 * alliance_production row and routes to NotProducing, which asks the server to begin; to NotReady,
 * which polls through a timer; or to Ready, which shows an indicator. collect acts only in Ready,
 * asks the server to collect, and re-initializes when the server answers.
 */
using System;
using UnityEngine;

public class AllianceResourceProduction
{
    private enum State
    {
        Initializer,
        NotProducing,
        NotReady,
        Ready,
        Collecting,
        Disposed,
    }




    private BaseAllianceModule _module;
    private ParadigmRow _row;

    private State _state;
    private State _prevState;
    /// <summary>
    /// Cleanup for the current state; enterState runs it and clears it before switching.
    /// </summary>
    private System.Action _stateEnder;
    private TickingTimer _timer;
    private GameObject _indicator;

    public AllianceResourceProduction(BaseAllianceModule module)
    {
        _module = module;

        toInitializer();
    }

    private void enterState(State newState, System.Action ender = null)
    {
        if (_stateEnder != null)
        {
            _stateEnder();
            _stateEnder = null;
        }

        _prevState = _state;
        _state = newState;
        _stateEnder = ender;
    }

    public void dispose()
    {
        hideIndicator();
        toDisposed();
    }

    public void collect()
    {
        toCollecting();
    }

    public bool ready
    {
        get
        {
            return _state == State.Ready;
        }
    }

    /// <summary>
    /// Amount ready to collect. The module's impact1_func value at its upgrade level is divided by
    /// 3600 to get a per-second rate, then multiplied by the seconds since last_extract and the VIP
    /// multiplier for the extracted currency. The result is capped at impact2_func's value scaled
    /// by the alliance bonus, then scaled by that bonus. E.g. 3600 over 100 seconds with multiplier
    /// 1 gives 100, and a bonus value of 20 turns that into 120.
    /// </summary>
    private int pending
    {
        get
        {
            int lastExtract = _row.getInt("last_extract");
            int passed = ServerTime.get() - lastExtract;
            float number = (float)Functions.run(_module.allianceModuleType.getString("impact1_func"), _module.row.getInt("upgrade"));
            float rate = number / (float)3600;

            float extractBonus =
                Functions.run(TypeSelect.select("alliance_modules", 1).getString("impact1_func"),
                Convert.ToInt32(Game.ME.alliance.val("hq_level")));
            // The bonus value is treated as a percentage, so 20 becomes a multiplier of 1.2.
            extractBonus = extractBonus / 100 + 1;

            int amount = Mathf.FloorToInt(rate * passed * Game.ME.vipResourceBonusMultipler(_module.allianceModuleType.getInt("extracts")));
            int max = Mathf.FloorToInt((float)Functions.run(_module.allianceModuleType.getString("impact2_func"), _module.row.getInt("upgrade")));

            max = Convert.ToInt32(max * extractBonus);

            if (max < amount)
            {
                amount = max;
            }

            amount = Mathf.FloorToInt(amount * extractBonus);

            return amount;
        }
    }

    private void timerOver()
    {
        toInitializer();
    }

    private void toInitializer()
    {
        // Entering Initializer first ends the active state, e.g. disposing NotReady's timer or
        // hiding Ready's indicator.
        enterState(State.Initializer, endInitializer);

        // The row is read again on every initialization, so it reflects the alliance_production
        // data after each server callback.
        _row = Game.ME["alliance_production"][_module.row.getInt("type")];

        if (_row == null)
        {
            toNotProducing();
        }
        else if (pending == 0)
        {
            toNotReady();
        }
        else
        {
            toReady();
        }
    }

    private void endInitializer()
    {

    }

    private void toNotProducing()
    {
        enterState(State.NotProducing, endNotProducing);

        beginProducing();
    }

    private void endNotProducing()
    {

    }

    private void toNotReady()
    {
        enterState(State.NotReady, endNotReady);

        hideIndicator();

        // When the timer calls timerOver the state is checked again, so NotReady keeps polling
        // until something is pending.
        _timer = new TickingTimer(
            5,
            1,
            timerOver
        );
    }

    private void endNotReady()
    {
        if (_timer != null)
        {
            _timer.dispose();
            _timer = null;
        }
    }

    private void toReady()
    {
        enterState(State.Ready, endReady);
        showIndicator();
    }

    private void endReady()
    {
        hideIndicator();
    }

    private void toCollecting()
    {
        // Calls outside Ready are ignored, so a second collect request can't start while one is
        // waiting in Collecting.
        if (_state == State.Ready)
        {
            enterState(State.Collecting, endCollecting);

            SoundPlayer.PlaySound("resourceCollect2");
            hideIndicator();
            string resource = TypeSelect.select("currencies", _module.allianceModuleType.getInt("extracts")).getString("name", true);
            // The floating text shows the locally computed pending amount, before the server has
            // answered.
            oneUpText("+" + pending + " " + resource);

            Game.CONTROLLER.server.AllianceProductionCollect(_row.getInt("type"), (ServerRequest s) =>
            {
                toInitializer();
            });
        }
    }

    private void endCollecting()
    {

    }

    /// <summary>
    /// Entering Disposed still runs the previous state's ender, so a NotReady timer is disposed.
    /// </summary>
    private void toDisposed()
    {
        enterState(State.Disposed, endDisposed);
    }

    private void endDisposed()
    {

    }

    private void beginProducing()
    {
        Game.CONTROLLER.server.AllianceProductionBegin(_module.row.getInt("type"), (ServerRequest s) =>
        {
            toInitializer();
        });
    }

    private void showIndicator()
    {
        // Only one indicator exists at a time, and none is created when the module has no
        // transform.
        if (_indicator == null && _module != null && _module.transform != null)
        {
            int i = _module.allianceModuleType.getInt("extracts");
            string extractName = "remnant";

            // Extract values 15 and 16 get their own indicator names; any other value uses
            // remnant.
            if (i == 15)
            {
                extractName = "titanium";
            }
            else if (i == 16)
            {
                extractName = "selenium";
            }

            _indicator = ResourceIndicator.CreateResourceIndicator(extractName, _module.gameObject);
        }
    }

    private void hideIndicator()
    {
        if (_indicator != null)
        {
            UnityEngine.Object.Destroy(_indicator);
            _indicator = null;
        }
    }

    private void oneUpText(string s)
    {
        Game.CONTROLLER.context.getModule<ItemFactory>().createOneUpText(_module.gameObject, s, Color.white);
    }
}
