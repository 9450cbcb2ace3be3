/*
 * Runs a chain of pre-battle checks and, when they all pass, switches the game into a battle
 * context. Each check either calls the next one directly or hands the next step and fail as
 * callbacks to a modal or resolver, so the chain can pause for user input. The order is: extractor
 * present, free extractor, chances, ship in fleet, item slots, repairs, then toBattle. Either
 * constructor starts the chain at once, and the optional callbacks report the outcome.
 */
using UnityEngine;
using System.Collections.Generic;

public class BattleLauncher
{
    bool _isSector;
    Context.CONTEXT_MODE _mode;
    ParadigmRow _fleet;
    int _sector;
    int _defense;
    Dictionary<string, object> _sectorType;
    System.Action _successCallback;
    System.Action _failCallback;
    RiftMatchSettings _riftSettings;
    /// <summary>
    /// Takes the mode directly; _sector stays 0, so toContext receives sector 0.
    /// </summary>
    public BattleLauncher(Context.CONTEXT_MODE mode, ParadigmRow fleet, System.Action successCallback = null, System.Action failCallback = null, RiftMatchSettings riftSettings = null)
    {
        _isSector = false;
        _mode = mode;
        _fleet = fleet;
        _successCallback = successCallback;
        _failCallback = failCallback;
        _riftSettings = riftSettings;
        begin();
    }
    /// <summary>
    /// Derives the mode from the sector type string; a type matching no branch leaves _mode at the
    /// enum's default value. A null fleet falls back to the player's default fleet.
    /// </summary>
    public BattleLauncher(int sector, ParadigmRow fleet = null, System.Action successCallback = null, System.Action failCallback = null)
    {
        _isSector = true;
        _sector = sector;
        _sectorType = TypeSelect.select("sectors2", _sector);
        string type = System.Convert.ToString(_sectorType["type"]);
        if (type.Equals("baseraid"))
            _mode = Context.CONTEXT_MODE.BASERAID;
        else if (type.Equals("fleetraid"))
            _mode = Context.CONTEXT_MODE.FLEETRAID;
        else if (type.Equals("advancedbattle"))
            _mode = Context.CONTEXT_MODE.ADVANCED_BATTLE;
        else if (type.Equals("rush"))
            _mode = Context.CONTEXT_MODE.RUSH;
        _successCallback = successCallback;
        _failCallback = failCallback;
        _fleet = fleet;
        if(_fleet == null)
            _fleet = Game.ME.defaultFleet;
        begin();
    }
    void begin()
    {
        checkForExtractor();
        return;
    }
    void checkForExtractor()
    {
        // A planet raid needs at least one type 6 module.
        if (_mode == Context.CONTEXT_MODE.PLANETRAID && Game.ME["modules"].where("type", 6).count == 0)
        {
            Game.CONTROLLER.modalLauncher.basicMessage(Stringuistics.get("BattleLauncher", "no_free_extractor"), Stringuistics.get("BattleLauncher", "close_button"));
            fail();
        }
        else
        {
            checkForAvailableExtractor();
        }
        return;
    }
    void checkForAvailableExtractor()
    {
        if (_mode == Context.CONTEXT_MODE.PLANETRAID)
        {
            // When no type 6 module has both ex_time_start and cons_start at 0, ResolveExtractor
            // is given checkForChances and fail to resume or abort the chain.
            if (Game.ME["modules"].where("type", 6).where("ex_time_start", 0, "=").where("cons_start", 0, "=").count == 0)
            {
                new ResolveExtractor(checkForChances, fail);
            }
            else checkForChances();
        }
        else checkForChances();
        return;
    }
    void checkForChances()
    {
        // Only non-sector fleet raids with a currency 8 balance of 0 go through ResolveChances.
        if (_mode == Context.CONTEXT_MODE.FLEETRAID && Game.ME.currency(8) == 0 && !_isSector)
        {
            new ResolveChances(checkForShip, fail);
        }
        else checkForShip();
        return;
    }
    void checkForShip()
    {
        // The fleet must have at least one ship or one capital ship join.
        if (Game.ME["ships"].where("fleet", System.Convert.ToInt32(_fleet["id"])).count == 0
            && Game.ME["capital_ship_joins"].where("fleet", System.Convert.ToInt32(_fleet["id"])).count == 0)
        {
            Game.CONTROLLER.modalLauncher.basicMessage(Stringuistics.get("BattleLauncher", "no_ship_in_fleet"), Stringuistics.get("BattleLauncher", "close_button"));
            fail();
        }
        else
        {
            checkForSlots();
        }
        return;
    }
    void checkForSlots()
    {
        // Rift mode needs 10 open slots and every other mode needs 3; e.g. a rift with 5 open
        // warns about 10. slotsWarn either continues to checkRepairStatus or fails.
        if (_mode == Context.CONTEXT_MODE.RIFT && Game.ME.itemSlotsOpen < 10)
        {
            Game.CONTROLLER.modalLauncher.slotsWarn(10, checkRepairStatus, fail, false);
        }
        else if (Game.ME.itemSlotsOpen < 3)
        {
            Game.CONTROLLER.modalLauncher.slotsWarn(3, checkRepairStatus, fail, false);
        }
        else checkRepairStatus();
        return;
    }
    void checkRepairStatus()
    {
        // A fleet still under repair opens the repair modal, whose bool answer repairCallback
        // turns into battle or failure.
        if (Repairs.timeLeft(_fleet) > 0)
        {
            Game.CONTROLLER.modalLauncher.repairFleet(_fleet, repairCallback);
        }
        else
        {
            toBattle();
        }
        return;
    }
    void repairCallback(bool engage)
    {
        if (engage)
        {
            toBattle();
        }
        else
        {
            fail();
        }
    }
    void toBattle()
    {
        // The success callback runs before the context switch is requested.
        success();
        Game.CONTROLLER.toContext(_mode, _fleet, _sector, null, _defense, _riftSettings);
        return;
    }
    void success()
    {
        if (_successCallback != null)
            _successCallback();
        
    }
    void fail()
    {
        if (_failCallback != null)
            _failCallback();
    }
}
