/*
 * Drives the events button as a small state machine. StateInit picks StateHidden or StateVisible
 * depending on whether any active event exists. StateVisible binds the best active event row and
 * redraws its badge, step text, progress bar and counter when that row or the events table
 * updates, or when a polled objective value changes. StateHidden deactivates the visual until an
 * active event appears. toNewEvent enters StateNewEvent, which pulses a glow until a tap opens the
 * modal for that event and returns to StateInit.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using Holoville.HOTween;

public class UIEventsManager : StateMachine {
    /// <summary>
    /// The event is static, so every instance shares it. Each StateVisible subscribes updateDot on
    /// enter and removes it on exit. SendForceUpdate does nothing when there are no listeners.
    /// </summary>
    public static event Action ForceUpdate;

    private GameObject _visual;

    public UIEventsManager(GameObject visual) {
        _visual = visual;

        UIEventListener.Get(_visual.transform.Find("buttonEvents").Find("icon").gameObject).onClick	+= delegate(GameObject go) {tapButton(); };
        
        toState<StateInit>();
    }

    public static void SendForceUpdate() {
        if (ForceUpdate != null) {
            ForceUpdate();
        }
    }

    /// <summary>
    /// Keeps rows whose state is active, sorts them on pinned and takes the first. A null result
    /// means there is no active event, and the states treat that as hidden.
    /// </summary>
    private static ParadigmRow displayBest {
        get {
            List<ParadigmRow> sorted	= Game.ME["events"].where("state","active").sort("pinned",true);
            return sorted.Count > 0 ? sorted[0] : null;
        }
    }

    void tapButton() {
        // In StateNewEvent the tap opens the modal for that event and drops back to StateInit,
        // which chooses between hidden and visible again. Otherwise the modal opens with no event
        // given.
        if (_state is StateNewEvent) {
            Game.CONTROLLER.modalLauncher.events((_state as StateNewEvent).which);
            toState<StateInit>();
        } else {
            Game.CONTROLLER.modalLauncher.events();
        }
    }

    public GameObject visual {
        get {
            return _visual;
        }
    }

    public void toNewEvent(ParadigmRow eventRow) {
        (toState<StateNewEvent>() as StateNewEvent).setEvent(eventRow);
    }

    class StateInit : State {
        public override void enter() {
            base.enter();

            if (displayBest == null) {
                _machine.toState<StateHidden>();
            } else {
                _machine.toState<StateVisible>();
            }
        }
    }

    class StateNewEvent : State {
        private ParadigmRow _which;
        private TickingTimer _timer;
        private UISprite _glow;

        public override void enter() {
            base.enter();
            _glow		= (_machine as UIEventsManager).visual.transform.Find("backgroundEvent").Find("backgroundEventGlow").gameObject.GetComponent<UISprite>();
            _timer		= new TickingTimer(0.7f,0,null,tick);

            // The badge is forced visible with "!". StateVisible's updateDot later rewrites it
            // with a count or hides it.
            GameObject counter = (_machine as UIEventsManager).visual.transform.Find("buttonEvents").Find("counter").gameObject;
            counter.GetComponent<UIWidget>().alpha = 1f;
            counter.GetComponentInChildren<UILabel>().text = "!";

            (_machine as UIEventsManager).visual.transform.Find("buttonEvents").GetComponentInChildren<UILabel>().text = "View";
        }

        private void tick() {
            // Each tick tweens the glow over 0.4 seconds toward the opposite alpha: from 0 it
            // heads to 1, otherwise to 0. Repeated ticks therefore make it pulse.
            HOTween.To(_glow,0.4f,"alpha",_glow.alpha == 0f ? 1f : 0f);
        }

        public override void exit() {
            base.exit();
            _timer.dispose();
            HOTween.To(_glow,0.4f,"alpha",0f);
            
            // Every exit from this state spawns the newEvent prefab under the object named UI Root
            // and passes it to Helpers.fixUIParticles. A delayed callback destroys it 2 seconds
            // later.
            GameObject newEventPrefab   = Helpers.resourceLoad("etc/newEvent");
            GameObject UIRoot           = GameObject.Find("UI Root");
            GameObject newEvent         = NGUITools.AddChild(UIRoot,newEventPrefab);
            Helpers.fixUIParticles(newEvent);
            Game.SINGLETON.DelayedCallback(delegate() { NGUITools.Destroy(newEvent);}, 2f);

            (_machine as UIEventsManager).visual.transform.Find("buttonEvents").GetComponentInChildren<UILabel>().text = "Event";
        }

        public void setEvent(ParadigmRow eventRow) {
            _which = eventRow;
            
            GameObject viz = (_machine as UIEventsManager).visual;

            // The badge comes from a chained lookup: giver selects an event_characters row, whose
            // faction selects the event_factions row holding the portrait sprite. fill repeats
            // this chain.
            TypeRow<string,object> eventCharacter   = TypeSelect.select("event_characters",_which.getInt("giver"));
            TypeRow<string,object> eventFaction     = TypeSelect.select("event_factions",eventCharacter.getInt("faction"));
            viz.transform.Find("eventBadge").GetComponent<UISprite>().spriteName = eventFaction.getString("portrait",false);

            viz.transform.Find("textGoal").GetComponent<UILabel>().text = "[ffc549]" + Stringuistics.get("UIEventsManager","new_event") + "[-]";
            viz.transform.Find("timer").GetComponent<UILabel>().text = string.Empty;    // hide timer
        }

        public ParadigmRow which {
            get { 
                return _which;
            }
        }
    }

    class StateVisible : State {
        private ParadigmRow _which;
        private TickingTimer _timer;
        /// <summary>
        /// Maps each Object_Value objective's eval expression, across all active events, to its
        /// last evaluated result, so tick can detect changes by polling.
        /// </summary>
        private Dictionary<string,int> _objectValueKnowns = new Dictionary<string, int>();

        public override void enter() {
            base.enter();
            _which = displayBest;

            // exit mirrors each of these subscriptions. Because _which is captured here, exit
            // detaches from the same row even if displayBest has changed since.
            Game.ME["events"].UPDATE += eventsUpdated;
            _which.UPDATE += whichUpdated;
            ForceUpdate += updateDot;
            
            startTimerIfNeeded();
            fill();
        }

        public override void exit() {
            base.exit();
            Game.ME["events"].UPDATE -= eventsUpdated;
            _which.UPDATE -= whichUpdated;
            ForceUpdate -= updateDot;
            
            endTimer();
        }

        /// <summary>
        /// Rebuilds the cache from scratch, so objectives from events that were added or removed
        /// are picked up or dropped. The timer then restarts only if any Object_Value objectives
        /// remain.
        /// </summary>
        private void resetTimer() {
            _objectValueKnowns = new Dictionary<string, int>();
            endTimer();
            startTimerIfNeeded();
        }

        private void startTimerIfNeeded() {
            foreach (ParadigmRow eventRow in Game.ME["events"]) {
                if (!eventRow.getString("state").Equals("active")) {
                    continue;
                }

                List<object> objectives = ModalEvents.getObjectives(eventRow.getInt("type"),eventRow.getInt("goal"));
                for (var i = 0; i < objectives.Count; ++i) {
                    Dictionary<string,object> o = (objectives[i] as Dictionary<string,object>);

                    if (!o["type"].ToString().Equals("Object_Value")) {
                        continue;
                    }

                    _objectValueKnowns[o["eval"].ToString()] = EvaluateCondition.evaluate(o["eval"].ToString());
                }
            }

            // No timer exists when there are no Object_Value objectives, which is why endTimer
            // checks for null.
            if (_objectValueKnowns.Count > 0) {
                _timer = new TickingTimer(2.0f,0,null,tick);
            }
        }

        private void tick() {
            // Stores and redraws on the first value that differs, then stops. Other changed keys
            // keep their old values and are caught on later ticks.
            foreach (KeyValuePair<string,int> kvp in _objectValueKnowns) {
                int compareValue = EvaluateCondition.evaluate(kvp.Key);
                if (compareValue != kvp.Value) {
                    // this key (which could be anywhere) changed value, so refresh UI
                    _objectValueKnowns[kvp.Key] = compareValue;
                    fill();
                    break;
                }
            }
        }

        private void endTimer() {
            if (_timer != null) {
                _timer.dispose();
                _timer = null;
            }
        }

        private void updateDot() {
            int remaining = ModalEvents.getActionCounterTotal();

            GameObject counter = (_machine as UIEventsManager).visual.transform.Find("buttonEvents").Find("counter").gameObject;
            // A total of zero hides the badge through its alpha rather than deactivating it.
            if (remaining == 0) {
                counter.GetComponent<UIWidget>().alpha = 0f;
            } else {
                counter.GetComponent<UIWidget>().alpha = 1f;
                counter.GetComponentInChildren<UILabel>().text = remaining.ToString();
            }
        }

        private void whichUpdated(object sender,ParadigmEventArgs e) {
            fill();
        }

        private void eventsUpdated(object sender,ParadigmEventArgs e) {
            UIEventsManager machine     = (_machine as UIEventsManager);
            // No active event hides the button. A different best row moves to StateVisible again,
            // whose enter reads displayBest afresh. The same row only rebuilds the polling cache
            // and refreshes the badge.
            ParadigmRow         bestEvent  = UIEventsManager.displayBest;
            if (bestEvent == null) {
                machine.toState<UIEventsManager.StateHidden>();
            } else if (UIEventsManager.displayBest != _which) {
                machine.toState<UIEventsManager.StateVisible>();
            } else {
                resetTimer();
                updateDot();
            }
        }

        private void fill() {
            GameObject viz              = (_machine as UIEventsManager).visual;

            TypeRow<string,object> eventCharacter   = TypeSelect.select("event_characters",_which.getInt("giver"));
            TypeRow<string,object> eventFaction     = TypeSelect.select("event_factions",eventCharacter.getInt("faction"));
            viz.transform.Find("eventBadge").GetComponent<UISprite>().spriteName = eventFaction.getString("portrait",false);

            // figure out what step we're on
            int incompleteIndex = -1;
            // incompleteIndex becomes the first objective whose progress, computed without
            // look-ahead, is below 1; progresses 1, 0.5 and 0 give 1. It stays -1 when the event
            // is inactive or every objective is done, which selects the complete and claim-reward
            // text.
            if (_which.getString("state").Equals("active")) {
                List<object> objectives = ModalEvents.getObjectives(_which.getInt("type"),_which.getInt("goal"));
                for (var i = 0; i < objectives.Count; ++i) {
                    float progress  = ModalEvents.objectiveProgress(_which.getInt("type"),i,payLookAhead:false);
                    if (progress < 1f) {
                        incompleteIndex = i;
                        break;
                    }
                }
            }

            string goalText;
            if (incompleteIndex == -1) {
                goalText = "[00ff00]" + Stringuistics.get("UIEventsManager","complete_event") + "[-]"+Stringuistics.get("UIEventsManager","claim_reward");
            } else {
                Dictionary<string, object>  steps       = ModalEvents.getObjective(_which.getInt("type"),_which.getInt("goal"),incompleteIndex);
                // The shown step is goal plus one, so goal 0 reads as step 1.
                goalText                                = Stringuistics.get("UIEventsManager","event_step",((int)_which.getInt("goal")+1).ToString(),ModalEvents.generateObjectiveText(steps));
            }
            viz.transform.Find("textGoal").GetComponent<UILabel>().text = goalText;
            viz.transform.Find("timer").GetComponent<UILabel>().text = string.Empty;

            float totalProgress                         = ModalEvents.eventProgress(_which.getInt("type"),lookAhead:false);
            viz.GetComponentInChildren<UIProgressBar>().value = totalProgress;

            updateDot();
        }
    }

    class StateHidden : State {
        public override void enter() {
            // While hidden, only an events table update that yields an active event moves on to
            // StateVisible. exit reactivates the visual and unsubscribes.
            base.enter();
            (_machine as UIEventsManager).visual.SetActive(false);
            Game.ME["events"].UPDATE += eventsUpdated;
        }

        private void eventsUpdated(object sender,ParadigmEventArgs e) {
            UIEventsManager machine     = (_machine as UIEventsManager);
            if (UIEventsManager.displayBest != null) {
                machine.toState<StateVisible>();
            }
        }

        public override void exit() {
            base.exit();
            (_machine as UIEventsManager).visual.SetActive(true);
            Game.ME["events"].UPDATE -= eventsUpdated;
        }
    }
}
