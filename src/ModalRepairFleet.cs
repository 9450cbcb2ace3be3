/*
 * Before a fleet goes out, shows each of its ships as ready or repairing, describes the damage
 * level, and lets the player pay to repair now, go ahead anyway, or back out. The caller gets the
 * outcome through the callback: true for continue or a finished repair, false for backing out or
 * closing. A recurring tick re-runs fill, which recomputes the fleet state and refreshes the
 * chicklets and buttons made on the first fill. _sent ensures only the first result is delivered.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class ModalRepairFleet: Modal {

    private ParadigmRow _fleet;
    private Action<bool> _callback;

    private int _fleetId;

    private List<ParadigmRow> _destroyed;
    private List<ParadigmRow> _healthy;
    private float _percentDestroyed;
    private State _state;

    private bool _sent = false;
    private int _skipCost;

    /// <summary>
    /// Filled during the first fill by fillShipChicklet, keyed by ship row. Later fills use it to
    /// refresh those same chicklets without recreating them.
    /// </summary>
    private Dictionary<ParadigmRow,GameObject> _chicklets = new Dictionary<ParadigmRow, GameObject>();
    private bool _ticking = true;
    private bool _firstFill = true;
    private int _freeRepairTime;

    private enum State {
        AllDestroyed = 0,
        SomeDestroyed = 1,
        NoneDestroyed = 2
    }

    public ModalRepairFleet(ParadigmRow fleet,Action<bool> callback) {
        _fleet = fleet;
        _callback = callback;

        createVisual();
        fill();
    }

    public override void open() {
        base.open();
    }

    /// <summary>
    /// The false result is deferred one frame so that tapContinue, which closes and then sends true
    /// at once, delivers its true first; _sent then drops the late false. A close from anywhere
    /// else still reports false.
    /// </summary>
    public override void close() {
        Game.SINGLETON.WaitOneFrame(delegate() {
            sendResult (false);
        });
        // Stops tick from scheduling itself again.
        _ticking = false;
        base.close();
    }

    private void updateCache() {
        if (_firstFill) {
            // The free repair allowance comes from the VIP benefit function only while VIP time
            // remains. It is worked out on the first fill and kept for the life of the modal.
            if (Game.ME.vipTimeLeft <= 0) {
                _freeRepairTime = 0;
            }else{
                _freeRepairTime = Mathf.FloorToInt(Functions.run(TypeSelect.select("vip_benefits",1).getString("impact_func1"),new object[]{Game.ME.vip}));
            }
        }

        _fleetId = _fleet.getInt("id");

        _destroyed = new List<ParadigmRow>();
        _healthy = new List<ParadigmRow>();
        // Regular ships in this fleet are split by remaining repair time. Capital ships joined to
        // the fleet are then counted as healthy without a time check.
        var shipsInFleet = Game.ME["ships"].where("fleet",_fleetId,Context.COMPARE.EQUAL).sort("level",true);
        foreach (ParadigmRow ship in shipsInFleet) {
            int repairTimeLeft = Repairs.shipTimeLeft(ship);

            if (repairTimeLeft <= 0) {
                _healthy.Add(ship);
            }else{
                _destroyed.Add(ship);
            }
        }

        foreach (ParadigmRow row in Game.ME["capital_ship_joins"].where("fleet",_fleetId)) {
            _healthy.Add(Game.ME["capital_ships"][row.getInt("capital_ship")]);
        }

        float destroyed = _destroyed.Count;
        float total = _destroyed.Count + _healthy.Count;

        // Example: 3 damaged out of 4 gives 0.75 and SomeDestroyed; 0 gives NoneDestroyed and 1
        // gives AllDestroyed. A fleet with no ships gives 0/0 = NaN, which matches neither test
        // and stays SomeDestroyed.
        _percentDestroyed = destroyed/total;

        _state = State.SomeDestroyed;
        if (_percentDestroyed == 0) {
            _state = State.NoneDestroyed;
        }
        if (_percentDestroyed == 1) {
            _state = State.AllDestroyed;
        }

        // The skip costs nothing when the fleet's remaining repair time fits within the VIP
        // allowance.
        _skipCost = Functions.skipCost(Repairs.timeLeft(_fleet));
        if (Repairs.timeLeft(_fleet) <= _freeRepairTime) {
            _skipCost = 0;
        }
    }

    private void fill() {
        updateCache();

        // 2 damaged out of 3 is 0.667, just over 0.666, so it reads as heavy damage; NaN fails
        // both tests and also lands on heavy.
        if (_percentDestroyed <= 0.333f) {
            setText("textModalDescription",Stringuistics.get("ModalRepairFleet","light_damage"));
        }else if (_percentDestroyed <= 0.666f) {
            setText("textModalDescription",Stringuistics.get("ModalRepairFleet","medium_damage"));
        }else{
            setText("textModalDescription",Stringuistics.get("ModalRepairFleet","heavy_damage"));
        }

        // Damaged ships are added ahead of healthy ones. The tick loop is started only here, so
        // one loop runs per modal.
        if (_firstFill) {
            foreach (ParadigmRow row in _destroyed) {
                tray2CreateChicklet(row,"chickletRepairFleet",fillShipChicklet,first("sharedTrayH"));
            }

            foreach (ParadigmRow row in _healthy) {
                tray2CreateChicklet(row,"chickletRepairFleet",fillShipChicklet,first("sharedTrayH"));
            }

            Game.SINGLETON.DelayedCallback(tick,1);
        }else{
            // Later fills keep the chicklet set from the first fill, so a ship that finishes
            // repairing updates its own chicklet in place rather than moving in the list.
            foreach (KeyValuePair<ParadigmRow,GameObject> pair in _chicklets) {
                fillShipChicklet(pair.Value,pair.Key);
            }
        }

        if (_firstFill) {
            setButton(tapRepairNow,first("sharedGreyButtonL"),"button");
            setButton(tapContinue,first("sharedGreyButtonM"),"button");
            setButton(tapGoBack,first("sharedGreyButtonR"),"button");
            setButton(tapContinue,first("sharedGreyButtonReady"),"button");
            setButton(tapRepairNow,first("sharedGreyButtonDamaged"),"button");

            setImage("iconDamaged","credits",first("sharedGreyButtonDamaged"));
            setImage("icon","credits",first("sharedGreyButtonL"));
        }

        string repairText = " x" + _skipCost;
        if (_skipCost == 0) {
            repairText = Stringuistics.get("ModalRepairFleet","skip_cost_free");
        }
        setText("iconTextDamaged",repairText,first("sharedGreyButtonDamaged"));
        setText("iconText",repairText,first("sharedGreyButtonL"));

        // All destroyed leaves only the paid repair button; none destroyed leaves only the ready
        // button; a mix shows repair now and continue together.
        if (_state == State.AllDestroyed) {
            deactivate(first("sharedBlueLineLeft"));
            deactivate(first("sharedGreyButtonL"));
            deactivate(first("sharedGreyButtonM"));
            deactivate(first("sharedGreyButtonReady"));

            activate(first("sharedGreyButtonDamaged"));
        }else if (_state == State.NoneDestroyed) {
            deactivate(first("sharedBlueLineLeft"));
            deactivate(first("sharedGreyButtonL"));
            deactivate(first("sharedGreyButtonM"));
            activate(first("sharedGreyButtonReady"));

            deactivate(first("sharedGreyButtonDamaged"));
        }else if (_state == State.SomeDestroyed) {
            activate(first("sharedBlueLineLeft"));
            activate(first("sharedGreyButtonL"));
            activate(first("sharedGreyButtonM"));
            deactivate(first("sharedGreyButtonReady"));

            deactivate(first("sharedGreyButtonDamaged"));
        }

        // Set last because fillShipChicklet, called above, reads _firstFill to decide whether to
        // register the chicklet and draw its static parts.
        _firstFill = false;
    }

    private void fillShipChicklet(GameObject chicklet,ParadigmRow row) {
        // Capital ship rows take their art from capital_ship_rarities and the alliance atlas;
        // other ships take theirs from their ship type and the flats atlas.
        bool isCapital = row.rowSet.name == "capital_ships";

        TypeRow<string,object> shipType = null;
        TypeRow<string,object> rarityType = null;

        if (isCapital) {
            shipType = TypeSelect.select("capital_ship_rarities",row.getInt("rarity"));
            rarityType = TypeSelect.select("rarities",row.getInt("rarity"));
        }else{
            shipType = TypeSelect.select("ships",Convert.ToInt32(row["type"]));
            rarityType = TypeSelect.select("rarities",shipType.getInt("rarity"));
        }

        if (_firstFill) {
            _chicklets[row] = chicklet;

            setText("textChickletLevel",Stringuistics.get("ModalRepairFleet","ship_level",new string[]{row["level"].ToString()}),chicklet);

            Socket s = GameObject.Find("Socket").GetComponent<Socket>();
            UIAtlas atlas = isCapital ? s.AtlasAlliance : s.AtlasFlats;

            setAtlasAndSprite(atlas,shipType["flat"] + string.Empty,first("icon",chicklet),false);
            first ("sharedPlaceHolderImageBox",chicklet).GetComponent<UISprite>().spriteName = rarityType["thin"] as string;
            tray2DeclareCollidable(first("sharedTrayH"),first("icon",chicklet));
        }

        // Runs on every fill, so the check mark or remaining time follows the tick.
        int repairTimeLeft = Repairs.shipTimeLeft(row);
        if (repairTimeLeft <= 0) {
            setImage("xImage","check",chicklet,false);
            setText("textChickletTime",Stringuistics.get("ModalRepairFleet","ship_ready"),chicklet);
        }else{
            setImage("xImage","remove",chicklet,false);
            setText("textChickletTime",Stringuistics.get("ModalRepairFleet","ship_reapiring",new string[]{Helpers.TimeToHuman(repairTimeLeft)}),chicklet);
        }
    }

    private void tick() {
        if (_ticking) {
            fill();
            Game.SINGLETON.DelayedCallback(tick,1);
        }
    }

    private void tapRepairNow() {
        // A free repair skips the confirmation prompt.
        if (_skipCost <= 0) {
            tapRepairNowConfirm();
        }else{
            List<ModalGeneralButton> buttons = new List<ModalGeneralButton>();
            // Cancel in the prompt goes to tapGoBack, which also closes this modal and reports
            // false.
            ModalGeneralButton button1 = new ModalGeneralButton(Stringuistics.get("ModalRepairFleet","cancel_button"),tapGoBack,"grey");
            buttons.Add (button1);
            ModalGeneralButton button2 = new ModalGeneralButton(Stringuistics.get("ModalRepairFleet","confirm_button"),tapRepairNowConfirm,"orange");
            buttons.Add(button2);

            CurrencyAmount amounts = new CurrencyAmount(1,_skipCost);
            string prompt = Stringuistics.get("ModalRepairFleet","repair_question",new string[]{_fleet["name"].ToString()});

            ModalLauncher _ml = Game.CONTROLLER.modalLauncher;

            ModalGeneral general = _ml.general(prompt,buttons,amounts);
        }
    }

    private void tapRepairNowConfirm() {
        Game.CONTROLLER.server.FleetRepairSkip2(_fleet,repairRequestDone);
    }

    /// <summary>
    /// Any reply leads on to tapContinue and a true result.
    /// </summary>
    private void repairRequestDone(ServerRequest s) {
        tapContinue();
    }

    private void tapContinue() {
        close();
        sendResult(true);
    }

    private void tapGoBack() {
        close();
        sendResult (false);
    }

    private void sendResult(bool r) {
        if (!_sent) {
            _sent = true;
            _callback (r);
        }
    }
}
