/*
 * A small state machine that decides whether an alliance module that is not yet built can be
 * constructed. The constructor stores the module and enters StateInit at once. StateInit compares
 * the alliance's hq_level value with the hq_req value of the module's placement type. It then
 * moves to StateConstructable, which shows a message on the module until its exit hides it, or to
 * StateNonConstructable, which shows nothing.
 */
using System;
using UnityEngine;

public class AllianceModuleNotConstructed : StateMachine
{
    private class StateInit : State
    {
        public StateInit()
        {
        }

        public override void enter()
        {
            base.enter();

            if (constructable() == true)
            {
                _machine.toState<StateConstructable>();
            }
            else
            {
                _machine.toState<StateNonConstructable>();
            }
        }

        private bool constructable()
        {
            // An hq_level equal to hq_req counts as constructable.
            return Convert.ToInt32(Game.ME.alliance.val("hq_level")) >= (_machine as AllianceModuleNotConstructed).item.placementType.getInt("hq_req");
        }
    }

    private class StateConstructable : State
    {
        public StateConstructable()
        {
        }

        public override void enter()
        {
            base.enter();

            (_machine as AllianceModuleNotConstructed).item.showMessage(Stringuistics.get("AllianceModuleNotConstructable", "constructable"));
        }

        public override void exit()
        {
            base.exit();

            (_machine as AllianceModuleNotConstructed).item.hideMessage();
        }
    }

    private class StateNonConstructable : State
    {
        public StateNonConstructable()
        {
        }
    }





    private BaseAllianceModule _item;




    public AllianceModuleNotConstructed(BaseAllianceModule item)
    {
        _item = item;

        // Entering StateInit runs the check immediately, so _item must be assigned before this
        // call.
        toState<StateInit>();
    }

    public BaseAllianceModule item
    {
        get
        {
            return _item;
        }
    }
}
