/*
 * Shows the player's active events in a modal window and works out how far the current goal of
 * each event has progressed. Goal definitions are parsed from JSON in the "events" type table and
 * cached per event id. Per-player state (current goal index, state, progress array, pin flag)
 * comes from the player's own "events" rows. Progress helpers feed three nested trays: a list of
 * active events, the objectives of the selected goal, and its rewards. A claim button appears once
 * the goal is complete, and server calls for paying, pinning and claiming report back through
 * callbacks that refresh the selected event and the tray counters.
 */
#region

using System;
using System.Collections.Generic;
using DG.Tweening;
using MiniJSON;
using UnityEngine;

#endregion

/// <summary>
/// The static members work from the data alone and are also used by the nested chicklets; the
/// instance members drive one open modal.
/// </summary>
public class ModalEvents : Modal
{
    #region STATIC

    /// <summary>
    /// Signature for the static EVENT_GOAL_CLAIMED event, which is raised after a goal claim
    /// request returns.
    /// </summary>
    public delegate void EventGoalClaimed();

    /// <summary>
    /// Sums the badge counts of all active events, passing each row's "type" as the event id.
    /// </summary>
    public static int getActionCounterTotal()
    {
        var counter = 0;
        foreach (ParadigmRow eventRow in Game.ME["events"].where("state", "active", "="))
        {
            counter += ModalEvents.getActionCounter(eventRow.getInt("type"));
        }
        return counter;
    }

    /// <summary>
    /// Counts what the player can act on right now in one event. A goal already at full progress
    /// counts as exactly 1, for the claim. Otherwise each pay objective that is unfinished and
    /// affordable counts 1, and each other objective that is finished but not yet shown as complete
    /// counts 1. Example: a pay objective of 50 with 80 held, plus a finished but unseen non-pay
    /// objective, gives 2.
    /// </summary>
    public static int getActionCounter(int eventId)
    {
        var row = Game.ME["events"][eventId];
        if (ModalEvents.eventProgress(row.getInt("type")) >= 1)
        {
            return 1;
        }
        var counter = 0;
        var objectives = ModalEvents.getObjectives(eventId, row.getInt("goal"));
        var objectiveIndex = 0;
        foreach (object o in objectives)
        {
            var objective = o as Dictionary<string, object>;
            // Progress is read as a percent without pay look-ahead, so a pay objective stays below
            // 1 until the server has recorded the payment.
            var progress = ModalEvents.objectiveProgress(eventId, objectiveIndex, true);
            if (objective["type"].ToString().Equals("Server_Event") && objective["event"].ToString().Equals("pay"))
            {
                if (progress < 1)
                {
                    // count those actions player can complete
                    var currencyId = ModalEvents.getPayCurrency(objective);
                    if (Game.ME.currency(currencyId) >= Convert.ToInt32(objective["amount"]))
                    {
                        counter++;
                    }
                }
            }
            else
            {
                // Once animateCheckmark flags the objective as seen, it stops adding to the count.
                if (progress >= 1 &&
                    !EventProgressListener.hasSeenProgressFor(eventId, row.getInt("goal"), objectiveIndex))
                {
                    counter++;
                }
            }
            objectiveIndex++;
        }
        return counter;
    }

    /// <summary>
    /// Returns 0 for an unknown event and 1 for a completed one. Otherwise it averages the clamped
    /// progress of every objective in the current goal. Example: three objectives at 1, 0.5 and 0
    /// give 1/3 + 0.5/3 + 0 = 0.5. A goal with no objectives yields 0. With lookAhead, pay
    /// objectives the player can afford count as done.
    /// </summary>
    public static float eventProgress(int eventId, bool lookAhead = false)
    {
        var eventRow = Game.ME["events"][eventId];
        if (eventRow == null)
        {
            return 0;
        }
        if (eventRow.getString("state").Equals("complete"))
        {
            return 1;
        }
        var totalObjectives = ModalEvents.getObjectives(eventId, eventRow.getInt("goal")).Count;
        var totalProgress = 0f;
        for (var i = 0; i < totalObjectives; i++)
        {
            var progress = ModalEvents.objectiveProgress(eventId, i, true, lookAhead);
            // Each term is already clamped to 0..1, so dividing by the objective count keeps the
            // sum within 0..1.
            progress /= totalObjectives;
            totalProgress += progress;
        }
        return totalProgress;
    }

    /// <summary>
    /// Returns the value of the first parameter named "currency" as the currency id, or 0 when the
    /// objective has none.
    /// </summary>
    public static int getPayCurrency(Dictionary<string, object> objective)
    {
        var objectiveParams = objective["params"] as List<object>;
        foreach (var op in objectiveParams)
        {
            var param = op as Dictionary<string, object>;
            if (param["param"].ToString().Equals("currency"))
            {
                return Convert.ToInt32(param["value"]);
            }
        }
        return 0;
    }

    /// <summary>
    /// Server_Event objectives read the progress array the server keeps as JSON on the event row,
    /// one number per objective index. Object_Value objectives evaluate their "eval" expression on
    /// the spot. Any other type reports 0. With asPercent the raw value is divided by the
    /// objective's "amount" and clamped to 0..1.
    /// </summary>
    public static float objectiveProgress(int eventId, int objectiveIndex, bool asPercent = true,
        bool payLookAhead = false)
    {
        var eventRow = Game.ME["events"][eventId];
        if (eventRow == null)
        {
            return 0;
        }
        var currGoal = eventRow.getInt("goal");
        var obj = getObjective(eventId, currGoal, objectiveIndex);
        if (obj["type"].ToString().Equals("Server_Event"))
        {
            var progressRaw = eventRow.getString("progress");
            // An empty progress string means nothing has been recorded yet, so it is parsed as an
            // empty array and every objective reads 0.
            if (progressRaw == string.Empty)
            {
                progressRaw = "[]";
            }
            var progress = Json.Deserialize(progressRaw) as List<object>;
            var value = 0f;
            // Objectives past the end of the array have no recorded progress and keep 0.
            if (progress.Count > objectiveIndex)
            {
                value = Convert.ToSingle(progress[objectiveIndex]);
            }
            // Player can be at NGUC without doing anything at this step of the goal. handle it here
            if (payLookAhead && obj["event"].ToString().Equals("pay"))
            {
                // find current currency
                var currency = ModalEvents.getPayCurrency(obj);
                var objParams = obj["params"] as List<object>;
                foreach (var op in objParams)
                {
                    var param = op as Dictionary<string, object>;
                    if (param["param"].ToString().Equals("currency"))
                    {
                        currency = Convert.ToInt32(param["value"]);
                        break;
                    }
                }
                // Look-ahead counts currency in hand as progress: it takes the larger of the held
                // amount and the recorded value, capped at the required amount. Example: amount
                // 50, recorded 0 and 80 held gives 50, which is 1 as a percent.
                value = Mathf.Max(Game.ME.currency(currency), value);
                value = Mathf.Min(value, Convert.ToInt32(obj["amount"]));
            }
            if (!asPercent)
            {
                return value;
            }
            // Example: amount 40 and a raw value of 10 gives 0.25, and raw values above the amount
            // clamp to 1.
            return Mathf.Clamp01(value / Convert.ToSingle(obj["amount"]));
        }
        if (obj["type"].ToString().Equals("Object_Value"))
        {
            var evaluated = EvaluateCondition.evaluate(obj["eval"].ToString());
            if (!asPercent)
            {
                // The raw evaluated value is not capped here, so it can exceed the amount;
                // ObjectiveChicklet caps it before display.
                return evaluated;
            }
            return Mathf.Clamp01(evaluated / Convert.ToSingle(obj["amount"]));
        }
        return 0;
    }

    /// <summary>
    /// Goal lists are parsed once per event id and kept in the static cache, and later calls return
    /// the same list object. Entries are only ever added, never removed.
    /// </summary>
    public static List<object> getGoals(int eventId)
    {
        if (ModalEvents._EVENTS_CACHE.ContainsKey(eventId))
        {
            return ModalEvents._EVENTS_CACHE[eventId];
        }
        var row = TypeSelect.select("events", eventId);
        var goals = Json.Deserialize(row.getString("goals", true)) as List<object>;
        ModalEvents._EVENTS_CACHE.Add(eventId, goals);
        return goals;
    }

    /// <summary>
    /// goalIndex is the zero-based position in the goal list, and an index past its end throws.
    /// </summary>
    public static Dictionary<string, object> getGoal(int eventId, int goalIndex)
    {
        var goals = getGoals(eventId);
        return goals[goalIndex] as Dictionary<string, object>;
    }

    public static List<object> getObjectives(int eventId, int goalIndex)
    {
        return getGoal(eventId, goalIndex)["objectives"] as List<object>;
    }

    public static Dictionary<string, object> getObjective(int eventId, int goalIndex, int objectiveIndex)
    {
        return ModalEvents.getObjectives(eventId, goalIndex)[objectiveIndex] as Dictionary<string, object>;
    }

    /// <summary>
    /// Replaces each %name placeholder with its parameter value, using the display name for a
    /// currency id, and then replaces %amount with the required amount. Example: "Pay %amount
    /// %currency" with currency 3 and amount 50 becomes "Pay 50 " followed by the name of currency
    /// 3. Objectives without "text" get a fixed placeholder string.
    /// </summary>
    public static string generateObjectiveText(Dictionary<string, object> objective)
    {
        string text;
        if (objective.ContainsKey("text"))
        {
            text = objective["text"].ToString();
            var objectiveParams = objective.ContainsKey("params")
                ? objective["params"] as List<object>
                : new List<object>();
            foreach (var op in objectiveParams)
            {
                var param = op as Dictionary<string, object>;
                var pid = param["param"].ToString();
                var pval = param["value"].ToString();
                if (pid == "currency")
                {
                    // pass in id and return a string
                    pval = TypeSelect.select("currencies", pval).getString("name", true);
                }
                text = text.Replace("%" + pid, pval);
            }
            text = text.Replace("%amount", objective["amount"].ToString());
        }
        else
        {
            text = "GENERATED OBJECTIVE TEXT";
        }
        return text;
    }

    #endregion

    /// <summary>
    /// The optional row chooses which event is shown first; fill passes it on to autoSelect, which
    /// uses it once.
    /// </summary>
    public ModalEvents(ParadigmRow inputRow = null)
    {
        _inputRow = inputRow;
        createVisual();
        fill();
    }

    private class PayoutTray : Tray
    {
        public PayoutTray(GameObject tray, Modal m) : base(tray, m)
        {
        }

        public void fill(List<object> rewards)
        {
            // The reward list is serialized back to JSON because Dropper is built from text. Each
            // chicklet then reads its amount and icon from the Dropper by index, so chicklet i
            // matches reward i.
            var rewardsText = Json.Serialize(rewards);
            var d = new Dropper(rewardsText);
            base.fill();
            clear();

            for (var i = 0; i < rewards.Count; i++)
            {
                addChicklet(new PayoutChicklet(d, i, this));
            }
            afterFill();
        }
    }

    private class PayoutChicklet : Chicklet
    {
        public PayoutChicklet(Dropper d, int index, Tray t) : base("chickletEventsPayout", t)
        {
            setText("textChickletIconValue", "x" + d.getAmount(index));
            setAtlasAndSprite(d.selectAtlasAndSprite(index), first("icon"));
        }
    }

    private class ObjectiveTray : Tray
    {
        public ObjectiveTray(GameObject tray, Modal m) : base(tray, m)
        {
        }

        /// <summary>
        /// Adds one chicklet per objective of the row's current goal and passes each its position,
        /// since progress lookups and seen flags are keyed by that index.
        /// </summary>
        public void fill(ParadigmRow eventRow)
        {
            base.fill();
            clear();

            var goalIndex = eventRow.getInt("goal");
            var objectives = ModalEvents.getObjectives(eventRow.getInt("type"), goalIndex);
            var o = 0;
            foreach (var obj in objectives)
            {
                addChicklet(new ObjectiveChicklet(eventRow, o, obj as Dictionary<string, object>, this));
                o++;
            }

            afterFill();
        }
    }

    private class ObjectiveChicklet : Chicklet
    {
        private readonly ParadigmRow _eventRow;
        private readonly int _objectiveIndex;
        private readonly Dictionary<string, object> _objective;
        /// <summary>
        /// True only during the constructor's fill, so the pay or help button is set up once and
        /// later refills leave it alone.
        /// </summary>
        private bool _firstFill = true;

        public ObjectiveChicklet(ParadigmRow eventRow, int objectiveIndex, Dictionary<string, object> objective, Tray t)
            : base("chickletEventsObjective", t)
        {
            _eventRow = eventRow;
            _objectiveIndex = objectiveIndex;
            _objective = objective;
            fill();
        }

        /// <summary>
        /// Computes progress twice. The look-ahead value, which counts affordable payments, drives
        /// the bar; the plain value decides whether the objective is really done. A finished
        /// objective not yet flagged as seen plays the completion animation, which sets the flag;
        /// otherwise the check icon and the bar are set directly.
        /// </summary>
        private void fill()
        {
            var currentValue = ModalEvents.objectiveProgress(_eventRow.getInt("type"), _objectiveIndex, true, true); // look ahead
            var currentValueNoLookAhead = ModalEvents.objectiveProgress(_eventRow.getInt("type"), _objectiveIndex,
                true, false);

            if (currentValueNoLookAhead >= 1 &&
                !EventProgressListener.hasSeenProgressFor(_eventRow.getInt("type"), _eventRow.getInt("goal"),
                    _objectiveIndex))
            {
                this.animateProgressComplete();
            }
            else
            {
                first("iconCheck").GetComponent<UISprite>().alpha = currentValueNoLookAhead >= 1 ? 1 : 0;
                first("barObjective").GetComponentInChildren<UIProgressBar>().value = currentValue;
            }
            // A single-unit objective shows no count; the others show the look-ahead raw value
            // capped at the amount, e.g. "30/50".
            if (_objective["amount"].ToString().Equals("1"))
            {
                setText("textObjectiveCount", string.Empty);
            }
            else
            {
                var unclampedProgress = ModalEvents.objectiveProgress(_eventRow.getInt("type"), _objectiveIndex,
                    false, true);

                var goal = Convert.ToInt32(_objective["amount"]);
                if (unclampedProgress > goal)
                {
                    unclampedProgress = goal;
                }
                setText("textObjectiveCount", unclampedProgress + "/" + _objective["amount"]);
            }
            this.updatePayButton(currentValueNoLookAhead, currentValue);
            this.setObjectiveText();
            this._firstFill = false;
        }

        private void setObjectiveText()
        {
            // The key combines player, event type, goal and objective index. The first time it is
            // missing from PlayerPrefs, the flag is stored and the text is typed out by animation
            // instead of being set at once.
            var key = "fo_" + Game.ME.id + "_" + _eventRow.getInt("type") + "_" + _eventRow.getInt("goal") + "_" + _objectiveIndex;
            if (PlayerPrefs.GetInt(key, 0) == 0)
            {
                PlayerPrefs.SetInt(key, 1);
                animateNew();
            }
            else
            {
                setText("textObjective", ModalEvents.generateObjectiveText(_objective));
            }
        }

        /// <summary>
        /// Three-step intro: after 0.1 s the "new objective" notice is typed in green, then
        /// animateNew2 waits one second, then animateNew3 types the objective text. Each step
        /// returns early if the chicklet's visual is gone, since it may have been removed while the
        /// delays were pending.
        /// </summary>
        private void animateNew()
        {
            Game.SINGLETON.DelayedCallback(delegate
                {
                    if (this._visual == null)
                        return;
                    new TeletypeBetter(
                    first("textObjective").GetComponent<UILabel>(),
                    Stringuistics.get("ModalEvents", "new_objective"),
                    0.04f,
                    10,
                    "[00FF00]",
                    "[-]",
                    animateNew2);
                }, 0.1f);
        }

        private void animateNew2()
        {
            if (this._visual == null)
                return;
            Game.SINGLETON.DelayedCallback(
                () => { animateNew3(); },
                1);
        }

        private void animateNew3()
        {
            if (this._visual == null)
                return;
            new TeletypeBetter(
            first("textObjective").GetComponent<UILabel>(),
            ModalEvents.generateObjectiveText(_objective),
            0.03f,
            10,
            "[00FF00]" + Stringuistics.get("ModalEvents", "new_text") + "[-]");
        }

        /// <summary>
        /// Acts only on the first fill, and the order of checks decides the button. An "action"
        /// objective gets the pay button. A "help" objective swaps the icon and opens its help
        /// text. An unpaid pay objective gets the pay button, with a counter shown when the player
        /// can already afford it. All others lose the button.
        /// </summary>
        private void updatePayButton(float progressNoLookAhead, float progress)
        {
            if (_firstFill)
            {
                if (this._objective.ContainsKey("action") && progress < 1)
                {
                    setButton(tapPay, null, "buttonPay");
                }
                else if (this._objective.ContainsKey("help") && progress < 1)
                {
                    first("iconAdd").GetComponent<UIWidget>().alpha = 0;
                    first("iconHow").GetComponent<UIWidget>().alpha = 1;
                    setButton(tapHelp, null, "buttonPay");
                }
                else if (
                    this._objective["type"].ToString().Equals("Server_Event") &&
                    this._objective["event"].ToString().Equals("pay") &
                    (progressNoLookAhead < 1))
                {
                    // This progress includes look-ahead, so 1 means the held currency covers the
                    // amount.
                    first("counter", first("buttonPay")).GetComponent<UIWidget>().alpha = (progress == 1 ? 1 : 0);
                    setButton(tapPay, null, "buttonPay");
                }
                else
                {
                    NGUITools.Destroy(first("buttonPay"));
                }
            }
        }

        /// <summary>
        /// Hides the check icon, tweens the bar to full over 0.1 s, and then calls
        /// animateCheckmark.
        /// </summary>
        private void animateProgressComplete()
        {
            first("iconCheck").GetComponent<UISprite>().alpha = 0;

            new ProgressBarTween(
            first("barObjective").GetComponentInChildren<UIProgressBar>(),
                0.1f, 1, new Action(animateCheckmark));
        }

        /// <summary>
        /// The objective must be flagged as seen before updateCounters runs, because
        /// getActionCounter stops counting it only once the flag is set.
        /// </summary>
        private void animateCheckmark()
        {
            this.first("iconCheck").GetComponent<UISprite>().alpha = 1;
            this._visual.GetComponentInChildren<TweenScale>().enabled = true;
            EventProgressListener.flagSeenProgressFor(_eventRow.getInt("type"), _eventRow.getInt("goal"),
                _objectiveIndex);
            (this._tray.modal as ModalEvents)._eventTray.updateCounters();
            UIEventsManager.SendForceUpdate();
        }

        private void tapHelp()
        {
            Game.CONTROLLER.modalLauncher.basicMessage(this._objective["help"].ToString());
        }

        /// <summary>
        /// A "setName" action opens the name dialog and, when it closes, refreshes this chicklet
        /// and the claim button. A pay objective checks the player's balance first and calls the
        /// server only when it is enough. The button is removed before the request goes out, so it
        /// cannot be tapped again while the request is pending.
        /// </summary>
        private void tapPay()
        {
            if (this._objective.ContainsKey("action"))
            {
                if (this._objective["action"].ToString().Equals("setName"))
                {
                    var mset = Game.CONTROLLER.modalLauncher.setName();
                    mset.CLOSE += delegate
                    {
                        this.fill();
                        (this._tray.modal as ModalEvents).updateClaimButton();
                    };
                }
            }
            else
            {
                var currency_id = ModalEvents.getPayCurrency(this._objective);
                var count = Convert.ToInt32(this._objective["amount"]);
                if (Game.ME.currency(currency_id) < count)
                {
                    Game.CONTROLLER.modalLauncher.basicMessage(Stringuistics.get("ModalEvents",
                        "currency_required", count.ToString(), TypeSelect.select("currencies", currency_id).getString("name", true)));
                }
                else
                {
                    NGUITools.Destroy(first("buttonPay"));
                    Game.CONTROLLER.server.EventPay(this._eventRow.getInt("type"), this._objectiveIndex, count,
                        afterPay);
                }
            }
        }

        /// <summary>
        /// Runs when the pay request returns: the objective animates to complete, the claim button
        /// is re-evaluated and the event tray badges recount.
        /// </summary>
        private void afterPay(ServerRequest s)
        {
            this.animateProgressComplete();
            (this._tray.modal as ModalEvents).updateClaimButton();
            (this._tray.modal as ModalEvents)._eventTray.updateCounters();
        }
    }

    private class EventTray : Tray
    {
        public EventTray(GameObject tray, Modal m) : base(tray, m)
        {
        }

        public void pinChanged()
        {
            foreach (EventChicklet c in this._chicklets)
            {
                c.updatePin();
            }
        }

        public void setHighlight(ParadigmRow eventRow)
        {
            foreach (EventChicklet c in _chicklets)
            {
                c.setHighlight(eventRow);
            }
        }

        public void updateCounters()
        {
            foreach (EventChicklet c in _chicklets)
            {
                c.updateCounter();
            }
        }

        public void updateProgressBars()
        {
            foreach (EventChicklet c in _chicklets)
            {
                c.updateProgress();
            }
        }

        /// <summary>
        /// Rebuilds the list with one chicklet per active event, in the order of the player's event
        /// rows.
        /// </summary>
        public override void fill()
        {
            base.fill();
            clear();

            foreach (ParadigmRow row in Game.ME["events"].where("state", "active", "="))
            {
                var chicklet = new EventChicklet(row, this);
                addChicklet(chicklet);
                declareCollidable(chicklet.visual);
            }

            afterFill();
        }
    }

    private class EventChicklet : Chicklet
    {
        private readonly ParadigmRow _eventRow;

        public EventChicklet(ParadigmRow eventRow, Tray t) : base("chickletEventsSmall", t)
        {
            _eventRow = eventRow;
            setButton(tapMe, null, "background");
            fill();
        }

        private void tapMe()
        {
            (this._tray.modal as ModalEvents).setEvent(this._eventRow);
        }

        /// <summary>
        /// The timer text is cleared. The badge comes from the event's giver character, whose
        /// faction supplies the portrait.
        /// </summary>
        private void fill()
        {
            setText("eventTimer", string.Empty);
            setText("eventTitle", _eventRow.type().getString("name", true));

            this.updatePin();
            this.updateProgress();
            this.updateCounter();

            var eventGiver = TypeSelect.select("event_characters", this._eventRow.getInt("giver"));
            var eventFaction = TypeSelect.select("event_factions", eventGiver.getInt("faction"));
            setImage("factionBadge", eventFaction.getString("portrait"));
        }

        /// <summary>
        /// Only the chicklet for the selected row gets the blue frame; rows are compared with ==.
        /// </summary>
        public void setHighlight(ParadigmRow eventRow)
        {
            this.first("background").GetComponent<UISprite>().spriteName = (eventRow == this._eventRow)
                ? "FRAME_BLUE"
                : "ICON_BG_DARK";
        }

        /// <summary>
        /// The pinned value is used directly as alpha, so 1 shows the pin and 0 hides it.
        /// </summary>
        public void updatePin()
        {
            this.first("pin").GetComponent<UISprite>().alpha = this._eventRow.getInt("pinned");
        }

        /// <summary>
        /// The shared badge shows getActionCounter's count and is hidden when the count is 0.
        /// </summary>
        public void updateCounter()
        {
            var counter = ModalEvents.getActionCounter(_eventRow.getInt("type"));
            if (counter > 0)
            {
                this.first("sharedCounter").GetComponent<UIWidget>().alpha = 1;
                this.first("number").GetComponent<UILabel>().text = counter.ToString();
            }
            else
            {
                this.first("sharedCounter").GetComponent<UIWidget>().alpha = 0;
            }
        }

        public void updateProgress()
        {
            this.first("eventProgressBar").GetComponentInChildren<UIProgressBar>().value =
                ModalEvents.eventProgress(_eventRow.getInt("type"));
        }
    }

    /// <summary>
    /// Parsed goal lists keyed by event id, shared by every modal instance.
    /// </summary>
    private static Dictionary<int, List<object>> _EVENTS_CACHE = new Dictionary<int, List<object>>();
    /// <summary>
    /// Guards the one-time widget lookup and the automatic event selection in fill.
    /// </summary>
    private bool _firstFill = true;
    private UILabel _eventGoal;
    private UILabel _overview;
    private UILabel _eventTitle;
    private UILabel _textObjectives;
    private UILabel _textRewards;
    private UILabel _textSuggestedFP;
    private UILabel _textTitleModal;
    private UILabel _textNoQuests;
    private UILabel _textTip;
    private GameObject _buttonFinish;
    private GameObject _buttonPin;
    private PayoutTray _payoutTray;
    private ObjectiveTray _objectiveTray;
    private EventTray _eventTray;

    /// <summary>
    /// Row requested by the caller; autoSelect clears it after using it.
    /// </summary>
    private ParadigmRow _inputRow;
    /// <summary>
    /// The event currently displayed. Most handlers read it, so they depend on setCurrentEvent
    /// having run first.
    /// </summary>
    private ParadigmRow _eventRow;

    public static event EventGoalClaimed EVENT_GOAL_CLAIMED;

    /// <summary>
    /// The first call caches widgets, wires buttons and creates the trays. Every call rebuilds the
    /// event list, but only the first call picks an event to show.
    /// </summary>
    private void fill()
    {
        if (_firstFill)
        {
            _eventGoal = first("eventGoal").GetComponent<UILabel>();
            _overview = first("overview").GetComponent<UILabel>();
            _eventTitle = first("eventTitle").GetComponent<UILabel>();
            _textObjectives = first("textObjectives").GetComponent<UILabel>();
            _textRewards = first("textRewards").GetComponent<UILabel>();
            _textSuggestedFP = first("textSuggestedFP").GetComponent<UILabel>();
            _textTitleModal = first("textTitleModal").GetComponent<UILabel>();
            _textNoQuests = first("textNoQuests").GetComponent<UILabel>();
            _textTip = first("textTip").GetComponent<UILabel>();

            setButton(tapBackground, null, "background");
            setButton(tapButtonDialog, null, "buttonDialog");
            setButton(tapButtonFinish, null, "buttonFinish");

            _payoutTray = new PayoutTray(first("payoutTray"), this);
            _objectiveTray = new ObjectiveTray(first("objectiveTray"), this);
            _eventTray = new EventTray(first("eventTray"), this);

            _buttonFinish = first("buttonFinish");
            _buttonPin = first("buttonPin");

            _textNoQuests.alpha = 0;
        }

        _eventTray.fill();

        // don't auto if player says they want what is input
        if (_firstFill)
        {
            autoSelect();
        }

        _firstFill = false;
    }

    /// <summary>
    /// Selecting the row already shown does nothing, so tapping the current event does not reload
    /// its trays.
    /// </summary>
    public void setEvent(ParadigmRow eventRow)
    {
        if (this._eventRow != eventRow)
        {
            setCurrentEvent(eventRow);
        }
    }

    /// <summary>
    /// Hides the pin button at once and asks the server to pin the current event; pinChanged then
    /// refreshes the modal's pin button and every event chicklet's pin.
    /// </summary>
    private void tapBackground()
    {
        this._buttonPin.SetActive(false);
        Game.CONTROLLER.server.EventPin(this._eventRow.getInt("type"), pinChanged);
    }

    private void pinChanged(ServerRequest s)
    {
        this.updatePin();
        this._eventTray.pinChanged();
    }

    private void tapButtonDialog()
    {
        // The current goal's "dialog" entry is serialized back to JSON for the dialog modal, and
        // the modal's close callback does nothing.
        var goal = ModalEvents.getGoal(this._eventRow.getInt("type"), this._eventRow.getInt("goal"));
        Game.CONTROLLER.modalLauncher.dialog(Json.Serialize(goal["dialog"]), delegate { }, ModalDialog.Mode.EventSystem);
    }

    private void tapButtonFinish()
    {
        Game.CONTROLLER.server.EventGoalClaim(_eventRow.getInt("type"), afterFinish);
    }

    /// <summary>
    /// Listeners of EVENT_GOAL_CLAIMED are notified before the received-items modal opens; when
    /// that modal closes, afterItemsReceived continues.
    /// </summary>
    private void afterFinish(ServerRequest s)
    {
        if (EVENT_GOAL_CLAIMED != null)
        {
            EVENT_GOAL_CLAIMED();
        }
        var items = Game.CONTROLLER.modalLauncher.itemsReceived(s);
        items.CLOSE += afterItemsReceived;
    }

    /// <summary>
    /// Checks the event row's state after the claim. If it is still active, the row is shown again
    /// with refreshed counters and bars, and its goal dialog opens. If it is complete, the
    /// completion effect plays, the list is rebuilt and another active event is picked; the modal
    /// closes when none remain.
    /// </summary>
    private void afterItemsReceived(object sender, EventArgs e)
    {
        if (this._eventRow.getString("state") == "active")
        {
            setCurrentEvent(this._eventRow);
            this._eventTray.updateCounters();
            this._eventTray.updateProgressBars();
            this.tapButtonDialog();
        }
        else if (this._eventRow.getString("state") == "complete")
        {
            eventCompleteAnimation();
            this._eventTray.fill();
            if (!autoSelect())
            {
                this.close();
            }
        }
    }

    /// <summary>
    /// Plays a sound and adds the completion effect under the "UI Root" object, then destroys it
    /// after 5 seconds.
    /// </summary>
    private void eventCompleteAnimation()
    {
        SoundPlayer.PlaySound("missionComplete");
        var prefab = Helpers.resourceLoad("etc/eventComplete");
        var uiRoot = GameObject.Find("UI Root");
        var fe = NGUITools.AddChild(uiRoot, prefab);
        Helpers.fixUIParticles(fe);
        Game.SINGLETON.DelayedCallback(
            () => { NGUITools.Destroy(fe); }, 5);
    }

    /// <summary>
    /// A caller-supplied row wins and is used only once. Otherwise, among active events the first
    /// one found is chosen, and any later pinned row replaces it, so the last pinned active event
    /// wins. Example: active rows A, B pinned and C pinned select C; A, B and C all unpinned select
    /// A. Returns false when no event is active.
    /// </summary>
    private bool autoSelect()
    {
        if (this._inputRow != null)
        {
            setCurrentEvent(this._inputRow);
            this._inputRow = null;
            return true;
        }
        ParadigmRow toSet = null;
        foreach (ParadigmRow row in Game.ME["events"])
        {
            // find one that isn't complete
            if (row.getString("state").Equals("active"))
            {
                if ((toSet == null) || (row.getInt("pinned") == 1))
                {
                    toSet = row;
                }
            }
        }
        if (toSet == null)
        {
            return false;
        }
        setCurrentEvent(toSet);
        return true;
    }

    // set the title, objectives, rewards, claim button
    private void setCurrentEvent(ParadigmRow eventRow)
    {
        this._eventRow = eventRow;
        var currGoal = eventRow.getInt("goal");
        // The goal's own giver supplies the speaker name in the overview, while the row's giver
        // supplies the faction colour and badge.
        var goal = ModalEvents.getGoal(eventRow.getInt("id"), currGoal);
        var row = TypeSelect.select("event_characters", goal["giver"]);
        var giver = TypeSelect.select("event_characters", this._eventRow.getInt("giver"));
        var faction = TypeSelect.select("event_factions", giver.getInt("faction"));
        _eventTitle.text = eventRow.type().getString("name", true);
        // The goal index is zero-based, so goal 0 is shown as step 1.
        _eventGoal.text = Stringuistics.get("ModalEvents", "current_step", goal["name"].ToString(), (currGoal + 1).ToString());
        _overview.text = "[" + faction.getString("color") + "]" + row.getString("name", true) + ":[-] " +
                         goal["overview"];
        _textSuggestedFP.alpha = 0;

        this.updatePin();

        setImage("factionBadge", faction.getString("portrait"));

        _objectiveTray.fill(eventRow);
        updateClaimButton();

        // The tip line is filled only when the goal has a non-empty tip, and is cleared otherwise.
        if (goal.ContainsKey("tip") && !goal["tip"].Equals(string.Empty))
        {
            _textTip.text = "[FFBD3AFF]" + Stringuistics.get("ModalEvents", "tip_title") + "[-]" + goal["tip"];
        }
        else
        {
            _textTip.text = string.Empty;
        }

        _payoutTray.fill(goal["reward"] as List<object>);
        _eventTray.setHighlight(this._eventRow);
    }

    /// <summary>
    /// The pin button is shown only for unpinned events and is brought to the front one frame
    /// later.
    /// </summary>
    private void updatePin()
    {
        this._buttonPin.SetActive(this._eventRow.getInt("pinned") != 1);
        if (this._eventRow.getInt("pinned") != 1)
        {
            Game.SINGLETON.WaitOneFrame(delegate { NGUITools.BringForward(this._buttonPin); });
        }
    }

    /// <summary>
    /// The claim button is shown once event progress, without look-ahead, reaches 1. Its label
    /// reads finish when the goal index is at or past the goal count, for example index 3 of 3
    /// goals, and next otherwise. The button is brought forward only on the call where it first
    /// appears.
    /// </summary>
    public void updateClaimButton()
    {
        var wasActive = this._buttonFinish.GetActive();
        var progress = eventProgress(this._eventRow.getInt("type"));
        this._buttonFinish.SetActive(progress >= 1);
        if (progress >= 1)
        {
            var finalGoal = this._eventRow.getInt("goal") >= getGoals(this._eventRow.getInt("type")).Count;
            this._buttonFinish.GetComponentInChildren<UILabel>().text = finalGoal
                ? Stringuistics.get("ModalEvents", "finish_text")
                : Stringuistics.get("ModalEvents", "next_text");
        }
        if ((progress >= 1) && !wasActive)
        {
            Game.SINGLETON.WaitOneFrame(delegate { NGUITools.BringForward(this._buttonFinish); });
        }
    }
}
