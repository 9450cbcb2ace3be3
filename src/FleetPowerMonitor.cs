using System.Collections.Generic;

/// <summary>
/// Shows the power-up toast when one of the player's fleets gains power. A fleet's first reading only sets what is
/// known of it.
/// </summary>
public class FleetPowerMonitor
{
    private Dictionary<ParadigmRow, int> _knownPower = new Dictionary<ParadigmRow, int>();

    public FleetPowerMonitor()
    {
        foreach (ParadigmRow fleet in Game.ME["fleets"])
        {
            _knownPower[fleet] = fleet.getInt("power");
        }
        Game.ME["fleets"].UPDATE += fleetUpdate;
    }

    private void fleetUpdate(object sender, ParadigmEventArgs args)
    {
        int power = args.row.getInt("power");
        int known;
        if (_knownPower.TryGetValue(args.row, out known) && power > known)
        {
            new PowerUpIndicator(known, power);
        }
        _knownPower[args.row] = power;
    }
}
