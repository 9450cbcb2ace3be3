/*
 * Checks whether moving a module would leave the module grid disconnected. The module is moved in
 * the map for the check and then put back. A depth-first walk starts from the first entry valued 1
 * and follows each offset in ModuleMover.ADJECENTS. The result is true when some entry is not
 * reached, and also when the target cell is already taken.
 */
using System.Collections.Generic;
using System;
using UnityEngine;

public static class ModuleMoverFilter
{
    /// <summary>
    /// Shared by visit across the recursion; each checkForGapOnMap call resets it.
    /// </summary>
    private static List<Vector3> _visited;

    public static bool checkForGap(BaseModule moduleBeingMoved, Vector3 newLocation, Dictionary<Vector3, int> moduleMap)
    {
        // An occupied target counts as a gap, so the move is rejected before the map is touched.
        if (moduleMap.ContainsKey(newLocation))
        {
            return true;
        }
        
        Vector3 movingModuleLocation = new Vector3(moduleBeingMoved.row.getFloat("x"),
            0,moduleBeingMoved.row.getFloat("z"));
        
        bool isPod = moduleBeingMoved.row.getInt("type") == 1;
        
        //Replace module location with the new location
        moduleMap[newLocation] = isPod ? 1 : 2;
        moduleMap.Remove(movingModuleLocation);
        
        bool check = checkForGapOnMap(moduleMap);
        
        //Restore old location & remove new module location
        moduleMap[movingModuleLocation] = isPod ? 1 : 2;
        // Running this restore after the check leaves the caller's map holding the same keys as
        // before.
        moduleMap.Remove(newLocation);
        
        return check;
    }
    
    private static bool checkForGapOnMap(Dictionary<Vector3, int> moduleMap)
    {
        // If no entry has value 1, nothing is visited and any non-empty map reports a gap.
        _visited = new List<Vector3>();

        foreach (KeyValuePair<Vector3, int> item in moduleMap)
        {
            if (item.Value == 1)
            {
                visit(item.Key, moduleMap);
                break;
            }
        }

        // Example: with 4 entries and 3 reached, 3 != 4 gives true.
        return _visited.Count != moduleMap.Count;
    }

    private static void visit(Vector3 location, Dictionary<Vector3, int> moduleMap)
    {
        // The visited check stops revisits, so every location is added at most once.
        if (_visited.Contains(location))
        {
            return;
        }

        _visited.Add(location);

        foreach (Vector3 neighbor in ModuleMover.ADJECENTS)
        {
            Vector3 next = neighbor + location;
            if (moduleMap.ContainsKey(next))
            {
                visit(next, moduleMap);
            }
        }
    }
}
