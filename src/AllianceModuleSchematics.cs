/*
 * Drives the status display of an alliance module that decodes schematics, as a state machine
 * keyed by the module row's type. StateInit reads the schematics_decode row for that type. It
 * routes to not-constructed when there is no module row, idle when there is no decode row or busy
 * is 0, ready when skipped is 1 or no time is left, and decoding otherwise. Idle, ready and
 * decoding derive from StateSchematic, which listens to the decode row's UPDATE event and goes
 * back to StateInit on any change. Decoding shows a billboard bar built from timeLeft and
 * progress, and both read decodeTime and the row's start value.
 */
using System;
using UnityEngine;

public class AllianceModuleSchematics : StateMachine
{
    private class StateInit : State
    {
        public StateInit()
        {
        }

        public override void enter()
        {
            base.enter();

            // With no module row there is nothing to decode, so the machine stops in a state that
            // shows nothing.
            if ((_machine as AllianceModuleSchematics).item.row == null)
            {
                _machine.toState<StateNotConstructed>();
            }
            else
            {
                ParadigmRow schematicDecoding = Game.ME["schematics_decode"][(_machine as AllianceModuleSchematics).item.row.getInt("type")];

                if (schematicDecoding == null)
                {
                    _machine.toState<StateIdle>();
                }
                else

                    if (schematicDecoding.getInt("busy") == 0)
                    {
                        _machine.toState<StateIdle>();
                    }
                    else if (schematicDecoding.getInt("skipped") == 1 || (_machine as AllianceModuleSchematics).timeLeft <= 0)
                    {
                        _machine.toState<StateReady>();
                    }
                    else
                    {
                        _machine.toState<StateDecoding>();
                    }
            }
        }
    }

    private class StateNotConstructed : State
    {
        public StateNotConstructed()
        {
        }
    }

    private class StateReady : StateSchematic
    {
        public StateReady()
        {
        }

        public override void enter()
        {
            base.enter();

            (_machine as AllianceModuleSchematics).item.showMessage(Stringuistics.get("AllianceModuleSchematics", "ready"));
        }

        public override void exit()
        {
            base.exit();

            (_machine as AllianceModuleSchematics).item.hideMessage();
        }
    }

    private class StateDecoding : StateSchematic
    {
        /// <summary>
        /// _bar is created in enter and destroyed in exit; _timer calls tick to refresh it while
        /// the state is active.
        /// </summary>
        private GameObject _bar;
        private TickingTimer _timer;

        public StateDecoding()
        {

        }

        public override void enter()
        {
            base.enter();

            makeBar();
            // The bar is filled once right away, so it has text and progress before the timer's
            // first tick.
            updateBar();

            // The timer's tick keeps the bar current until updateBar sees the time run out.
            _timer = new TickingTimer(1, 0, null, tick);
        }

        private void tick()
        {
            updateBar();
        }

        private void makeBar()
        {
            _bar = Helpers.create("etc/bar2d/progressBarHub", null, true);
            _bar.name = "decodeBar";
            _bar.GetComponent<BillboardObject>().trackedObject = (_machine as AllianceModuleSchematics).item.gameObject;
            _bar.GetComponent<BillboardObject>().offset = new Vector3(0, 40, 0);
        }

        private void updateBar()
        {
            int timeLeft = (_machine as AllianceModuleSchematics).timeLeft;

            // Once the time is up, StateInit routes again, normally to StateReady, and returning
            // skips the bar update.
            if (timeLeft <= 0)
            {
                _machine.toState<StateInit>();
                return;
            }

            BillboardObject b = _bar.GetComponent<BillboardObject>();
            // The shared bar prefab has a tagRepair child, which is hidden on each update.
            _bar.transform.Find("tagRepair").gameObject.SetActive(false);

            // The remaining time is passed to Helpers.TimeToHuman as a string, e.g. 80 becomes
            // "80".
            b.text = Helpers.TimeToHuman(timeLeft.ToString());
            b.progress = (_machine as AllianceModuleSchematics).progress;
        }

        public override void exit()
        {
            base.exit();

            // Both objects are released on exit, so entering the state again builds a fresh bar
            // and timer.
            UnityEngine.Object.Destroy(_bar);
            _timer.dispose();
        }
    }

    private class StateIdle : StateSchematic
    {
        public StateIdle()
        {
        }

        public override void enter()
        {
            base.enter();

            (_machine as AllianceModuleSchematics).item.showMessage(Stringuistics.get("AllianceModuleSchematics", "idle"));
        }

        public override void exit()
        {
            base.exit();

            (_machine as AllianceModuleSchematics).item.hideMessage();
        }
    }

    /// <summary>
    /// Base for the states that react to decode changes; subclasses must call base.enter and
    /// base.exit so the UPDATE handler is added and removed in pairs.
    /// </summary>
    private class StateSchematic : State
    {
        public StateSchematic()
        {
        }

        public override void enter()
        {
            base.enter();
            // decode is null when no schematics_decode row exists for the type, as in the idle
            // case, so there is nothing to subscribe to.
            if ((_machine as AllianceModuleSchematics).decode != null)
            {
                (_machine as AllianceModuleSchematics).decode.UPDATE += change;
            }
        }

        public override void exit()
        {
            base.exit();
            if ((_machine as AllianceModuleSchematics).decode != null)
            {
                (_machine as AllianceModuleSchematics).decode.UPDATE -= change;
            }
        }

        /// <summary>
        /// Any update to the decode row runs StateInit again, so the state keeps following the row.
        /// </summary>
        private void change(object sender, EventArgs e)
        {
            _machine.toState<StateInit>();
        }
    }





    private BaseAllianceModule _item;

    public AllianceModuleSchematics(BaseAllianceModule item)
    {
        _item = item;

        toState<StateInit>();
    }

    /// <summary>
    /// Total decode duration: impact1_func of alliance_modules entry 4 is run on the module's
    /// upgrade level and multiplied by impact2_func run on the decode's rarity, then floored, e.g.
    /// 120.0 × 1.5 gives 180. Rarity 1 instead uses level_func of level_functions entry 64, so the
    /// upgrade level has no effect there.
    /// </summary>
    private int decodeTime
    {
        get
        {
            var allianceModules = TypeSelect.select("alliance_modules", 4);
            ParadigmRow curDecode = Game.ME["schematics_decode"][item.row.getInt("type")];
            int rarity = curDecode.getInt("rarity");

            string impactFunc1 = allianceModules.getString("impact1_func");
            string impactFunc2 = allianceModules.getString("impact2_func");

            int cost = Mathf.FloorToInt(
                (float)Functions.run(impactFunc1, _item.row.getInt("upgrade"))
                * (float)Functions.run(impactFunc2, rarity)
            );

            if (rarity == 1)
            {
                var commonFunc = TypeSelect.select("level_functions", 64).getString("level_func");
                cost = (int)Functions.run(commonFunc);
            }

            return cost;
        }
    }

    public int timeLeft
    {
        get
        {
            // The end time minus the server time, clamped at 0; e.g. start 1000, total 180 and now
            // 1100 give 80, while now 1200 gives 0. It reads decode, so it needs a decode row to
            // exist.
            int total = decodeTime;
            int start = decode.getInt("start");
            int end = start + total;

            return Mathf.Max(
                0,
                end - ServerTime.get()
            );
        }
    }

    public float progress
    {
        get
        {
            // The fraction of decodeTime that has passed, capped at 1 but not clamped at 0; e.g.
            // 90 passed out of 180 gives 0.5.
            int total = decodeTime;
            int passed = ServerTime.get() - decode.getInt("start");

            return Mathf.Min(1f, (float)passed / (float)total);
        }
    }

    public ParadigmRow decode
    {
        get
        {
            // The row is looked up again on each read, so it reflects the current
            // schematics_decode data for the module's type and is null when there is none.
            return Game.ME["schematics_decode"][_item.row.getInt("type")];
        }
    }

    public BaseAllianceModule item
    {
        get
        {
            return _item;
        }
    }
}
