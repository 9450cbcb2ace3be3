/*
 * Works out the premium cost of rerolling a salvage module, a schematic or a crew entry. Each type
 * maps to a VIP benefit that grants some free rerolls. Once the row's reroll count reaches that
 * number, the surplus is fed into a type-specific level function and the result is floored.
 */
using System;
using UnityEngine;

public class RerollManager
{
    public enum RerollType
    {
        SalvageModule = 0,
        Schematic = 1,
        Crew = 2,
    }

    public static int freeRerolls(User u, RerollType rerollType)
    {
        int vipBenefitId = 0;

        // Crew, SalvageModule and Schematic map to VIP benefits 17, 15 and 16; any other value
        // gets no free rerolls.
        if (rerollType == RerollType.Crew)
        {
            vipBenefitId = 17;
        }
        else if (rerollType == RerollType.SalvageModule)
        {
            vipBenefitId = 15;
        }
        else if (rerollType == RerollType.Schematic)
        {
            vipBenefitId = 16;
        }

        if (vipBenefitId == 0)
            return 0;

        // A missing benefit value means no free rerolls; otherwise the value is floored.
        float? value = u.quickVipFunction(vipBenefitId);
        if (!value.HasValue)
            return 0;

        return Mathf.FloorToInt(value.Value);
    }

    public static int getRerollCost(RerollType type, ParadigmRow target)
    {
        User u = null;
        if (type == RerollType.SalvageModule)
        {
            // Salvage modules find their owner by userid through the model, while the other types
            // use the row set's owning object.
            u = Game.MODEL.get(target.getString("userid"), "user") as User;
            int rerolls = target.getInt("rerolls");
            int freeR = freeRerolls(u, type);
            if (rerolls < freeR) return 0;
            int cost = Math.Max(0, target.getInt("rerolls") - freeR);
            return Mathf.FloorToInt(Functions.run(quickStr(77), cost));
        }

        if (type == RerollType.Schematic)
        {
            u = target.rowSet.paradigmObject as User;
            int rerolls = target.getInt("rerolls");
            int freeR = freeRerolls(u, type);
            if (rerolls < freeR) return 0;
            int cost = Math.Max(0, rerolls - freeR);
            return Mathf.FloorToInt(Functions.run(quickStr(55), cost));
        }

        if (type == RerollType.Crew)
        {
            u = target.rowSet.paradigmObject as User;
            // Crew rows count total rolls, so one is subtracted. Example: 4 rolls with 2 free
            // gives 3 rerolls and a cost input of 1.
            int rerolls = target.getInt("rolls") - 1;
            int freeR = freeRerolls(u, type);
            if (rerolls < freeR) return 0;
            int cost = Math.Max(0, rerolls - freeR);
            return Mathf.FloorToInt(Functions.run(quickStr(6), cost));
        }

        // Fallback for a type not handled above.
        return 1000;
    }

    protected static string quickStr(int id) { return TypeSelect.select("level_functions", id)["level_func"] as string; }
}
