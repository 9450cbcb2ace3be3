/*
 * Drives two overlays on the shop button: a counter badge and a sale countdown. DotManager adds up
 * module slots still buildable and several currency balances into one number, hides the badge at
 * zero, and recomputes it when module or currency data raises events. TimerManager is a state
 * machine that finds the running in-app-purchase or pack sale that ends soonest, shows its
 * remaining time every second, and looks again once that sale runs out. dispose detaches both
 * helpers; tapShop only opens the shop modal.
 */
using System;

public class UIShopIndicator
{
    private UnityEngine.GameObject _button;
    private DotManager _dotManager;
    private TimerManager _timerManager;

    public UIShopIndicator(UnityEngine.GameObject button)
    {
        _button = button;
        _dotManager = new DotManager(_button);
        _timerManager = new TimerManager(_button);
    }

    public void dispose()
    {
        _dotManager.dispose();
        _dotManager = null;

        _timerManager.dispose();
        _timerManager = null;
    }

    public void tapShop()
    {
        Game.CONTROLLER.modalLauncher.shop();
    }

    class DotManager
    {
        private UIWidget _counter;
        private UILabel _counterText;

        public DotManager(UnityEngine.GameObject button)
        {
            _counter = button.transform.Find("sharedCounter").GetComponent<UIWidget>();
            _counterText = _counter.GetComponentInChildren<UILabel>();
            // Called once with null arguments so the badge is correct before any data event fires.
            update(null, null);
            addListeners();
        }

        private void update(object sender = null, EventArgs args = null)
        {
            var e = Game.CONTROLLER.context.mode == Context.CONTEXT_MODE.ME;
            // Module slots count only in the ME context mode. Two currencies are scaled down with
            // a floor: a balance of 4500 in currency 11 adds 2, and 250 in currency 12 adds 2.
            int badges =
                (e ? modulesAvailable : 0) +
                Game.ME.currency(13) +
                Game.ME.currency(43) +
                UnityEngine.Mathf.FloorToInt(Game.ME.currency(11) / 2000f) +
                UnityEngine.Mathf.FloorToInt(Game.ME.currency(12) / 100f);

            _counterText.text = "" + badges;

            // The label is still written when the count is zero; only the alpha hides it.
            _counter.alpha = badges == 0 ? 0 : 1;
        }


        public void dispose()
        {
            removeListeners();
        }

        private int modulesAvailable
        {
            get
            {
                // For each module type, adds the gap between how many the current command center
                // level allows and how many the player owns: allowed 3 and owned 1 adds 2, while
                // owning as many or more adds nothing.
                int count = 0;
                foreach (var type in TypeSelect.select("modules"))
                {
                    int availableAtCommandCenterLevel = Game.ME.maxModuleAvailableAtCurrentCommandCenterLevel(Convert.ToInt32(type["id"]));
                    int owned = Game.ME["modules"].where("type", Convert.ToInt32(type["id"])).count;
                    if (owned < availableAtCommandCenterLevel)
                    {
                        count += availableAtCommandCenterLevel - owned;
                    }
                }
                return count;
            }
        }

        private void addListeners()
        {
            // Besides additions to the modules set, only updates on modules[1] and on currencies
            // trigger a recount; removeListeners detaches the same three.
            Game.ME["modules"].ADD += update;
            Game.ME["modules"][1].UPDATE += update;
            Game.ME["currencies"].UPDATE += update;
        }

        private void removeListeners()
        {
            Game.ME["modules"].ADD -= update;
            Game.ME["modules"][1].UPDATE -= update;
            Game.ME["currencies"].UPDATE -= update;
        }
    }

    class TimerManager : StateMachine
    {
        private UIWidget _sale;
        private UILabel _saleTime;

        public TimerManager(UnityEngine.GameObject button)
        {
            _sale = button.transform.Find("timer").GetComponent<UIWidget>();
            _saleTime = _sale.GetComponentInChildren<UILabel>();
            this.toState<StateInit>();
        }

        private TypeRow<string, object> bestIAPSale
        {
            // Both sale properties take the first row whose sale_start is at or before the current
            // server time and whose sale_end is at or after it.
            get { return TypeSelect.select("iap").where("sale_start", ServerTime.get(), "<=").where("sale_end", ServerTime.get(), ">=").first(); }
        }

        private TypeRow<string, object> bestPackSale
        {
            get { return TypeSelect.select("packs").where("sale_start", ServerTime.get(), "<=").where("sale_end", ServerTime.get(), ">=").first(); }
        }

        public TypeRow<string, object> bestSale()
        {
            var iapSale = bestIAPSale;
            var packSale = bestPackSale;
            if (iapSale == null && packSale == null)
            {
                return null;
            }
            else if (iapSale == null)
            {
                return packSale;
            }
            else if (packSale == null)
            {
                return iapSale;
            }
            else
            {
                // When both sales are running, the one ending sooner is shown; if the end times
                // are equal, the pack sale wins.
                if (iapSale.getInt("sale_end") < packSale.getInt("sale_end"))
                {
                    return iapSale;
                }
                else
                {
                    return packSale;
                }
            }
        }

        public UIWidget sale
        {
            get { return _sale; }
        }

        public UILabel saleTime
        {
            get { return _saleTime; }
        }

        class StateInit : State
        {
            public override void enter()
            {
                base.enter();
                var sale = ((TimerManager)_machine).bestSale();
                // Entry state: moves to StateSale or StateNoSale depending on whether any sale is
                // running right now.
                if (sale == null)
                {
                    _machine.toState<StateNoSale>();
                }
                else
                {
                    _machine.toState<StateSale>();
                }
            }
        }

        class StateNoSale : State
        {
            /// <summary>
            /// Hides the sale timer widget by setting its alpha to zero.
            /// </summary>
            public override void enter()
            {
                ((TimerManager)_machine).sale.alpha = 0f;
            }
        }

        class StateSale : State
        {
            private TypeRow<string, object> _sale;
            private TickingTimer _timer;

            public override void enter()
            {
                ((TimerManager)_machine).sale.alpha = 1f;
                // The sale is queried again on entry instead of being passed from StateInit, and
                // it is kept for every tick.
                _sale = ((TimerManager)_machine).bestSale();
                // A repeating one-second timer calls tick; the direct call fills the label at once
                // instead of after the first second.
                _timer = new TickingTimer(1f, 0, null, tick);
                tick();
            }

            private void tick()
            {
                var remaining = _sale.getInt("sale_end") - ServerTime.get();
                // With sale_end 1000 and server time 940, 60 seconds are shown. At 1001, remaining
                // is -1 and the machine returns to StateInit, which picks the next sale or hides
                // the widget. A remaining time of exactly zero is still shown.
                if (remaining < 0)
                {
                    _machine.toState<StateInit>();
                }
                else
                {
                    ((TimerManager)_machine).saleTime.text = Helpers.TimeToHuman(remaining, 2, false, true);
                }
            }

            public override void exit()
            {
                base.exit();
                // Disposing the timer on exit stops the ticks after any state change, including
                // the change that tick itself requests.
                _timer.dispose();
                _timer = null;
            }
        }
    }
}
