/*
 * Module that checks once per second whether any ship or fleet repair has finished and, if so,
 * asks the server to sync repairs. A ship is under repair while its destroy_time is above zero.
 * The time needed comes from a level function applied to the ship's level, and a fleet's remaining
 * time is the longest of its ships'. The _busy flag keeps a second sync request from starting
 * while one is in flight.
 */
using System;
using UnityEngine;
public class Repairs : IModule
{
    private bool _busy = false;
    private bool _live = true;

    public Repairs()
    {
    }

    public void start()
    {
        tick();
    }

    private void tick()
    {
        if (readyForSync) sync();
        // Reschedules itself until dispose clears _live.
        if (_live) Helpers.Socket.DelayedCallback(tick, 1.0f);
    }

    public void dispose()
    {
        _live = false;
    }

    public bool readyForSync
    {
        get
        {
            // check for inividual ships
            bool localMightRepair = false;
            // True as soon as one repairing ship has no time left. Fleets are consulted only when
            // no ship is repairing, and then any repairing fleet counts as ready.
            ParadigmRowSet repairS = Game.ME["ships"].where("destroy_time", 0, ">");
            foreach (ParadigmRow repairShip in repairS)
            {
                localMightRepair = true;
                int time = shipTimeLeft(repairShip);
                if (time <= 0) return true;
            }
            // if we don't find any individual ships look for fleets
            if (localMightRepair == false)
            {
                ParadigmRowSet repairF = Game.ME["fleets"].where("destroy_time", 0, ">");
                if (repairF.count > 0) return true;
            }
            return false;
        }
    }

    public bool repairInProgress
    {
        get
        {
            return Game.ME["ships"].where("destroy_time", 0, ">").count > 0 ||
                   Game.ME["fleets"].where("destroy_time", 0, ">").count > 0;
        }
    }

    public void sync()
    {
        if (_busy) return;
        _busy = true;
        Game.CONTROLLER.server.RepairSync2(
          delegate (ServerRequest s)
          {
              _busy = false;
          }
        );
    }

    public static int shipTimeNeeded(ParadigmRow ship)
    {
        string funcStr = Convert.ToString(TypeSelect.select("level_functions", 4)["level_func"]);
        return (int)Functions.run(funcStr, ship.getInt("level"));
    }

    public static int shipTimeLeft(ParadigmRow ship)
    {
        if (Convert.ToInt32(ship["destroy_time"]) == 0) return 0; // idle, no time left
        int timeNeeded = shipTimeNeeded(ship);
        int diff = ship.getInt("destroy_time");
        // Example: 600 s needed, destroyed at 1000, now 1400 gives 600 - 400 = 200 seconds left;
        // the value goes negative once the repair is overdue.
        int timeSince = ServerTime.get() - diff;

        return timeNeeded - timeSince;
    }

    public static int timeLeft(ParadigmRow inFleet)
    {
        int time = 0;
        ParadigmRowSet fleetShips = inFleet.rowSet.paradigmObject["ships"].where("fleet", inFleet.getInt("id"));
        foreach (ParadigmRow fleetShip in fleetShips)
        {
            time = Math.Max(time, shipTimeLeft(fleetShip));
        }
        return time;
    }

    public static int repairCost(ParadigmRow fleet)
    {
        // The VIP level sets a free-completion window; when the fleet's remaining time falls
        // within it, the cost is zero.
        int freeTimeToComplete = Mathf.FloorToInt(Functions.run(TypeSelect.select("vip_benefits", 1).getString("impact_func1"), Game.ME.vip));
        int cost = Functions.skipCost(timeLeft(fleet));
        if (timeLeft(fleet) <= freeTimeToComplete)
            cost = 0;
        return cost;
    }
}
