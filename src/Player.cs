/*
 * Represents one user in the scene and groups that user's fleets and ships as child objects.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class Player : MonoBehaviour
{
    public int team = 0;
    public string userId = "0";
    
    Dictionary<int, BaseFleet> _fleets = new Dictionary<int, BaseFleet>();
    
    
    /// <summary>
    /// Instantiates the Player prefab and names its object after the user id.
    /// </summary>
    public static Player Create(string userId)
    {
        GameObject g = Helpers.create("etc/Player");
        g.name = userId;

        Player p = g.GetComponent<Player>();
        p.userId = userId;
        return p;
    }
    
    /// <summary>
    /// Ids are converted to int, so "7" and 7 return the same fleet. An unseen id creates a fleet
    /// object under this player and caches it.
    /// </summary>
    public BaseFleet getFleet(object fleetId)
    {
        int i = Convert.ToInt32(fleetId);
        if (!_fleets.ContainsKey(i))
        {
            GameObject g = Helpers.create("etc/Fleet");
            g.transform.SetParent(this.transform);
            g.name = "Fleet_" + i;
            _fleets[i] = g.AddComponent<BaseFleet>();
            _fleets[i].fleetId = i;
        }
        return _fleets[i];
    }
    
    /// <summary>
    /// Concatenates each fleet's ships in dictionary order; with no fleets the list is empty.
    /// </summary>
    public List<BaseCraft> getShipsInFleets()
    {
        List<BaseCraft> ships = new List<BaseCraft>();
        foreach (KeyValuePair<int, BaseFleet> pair in _fleets)
        {
            ships.AddRange(pair.Value.shipsInFleet);
        }
        return ships;
    }
    
    public BaseShip findShip(ParadigmRow ship)
    {
        // Searches every active BaseShip below this player, including those inside fleets, and
        // returns the first whose row matches, or null.
        BaseShip[] ships = this.transform.GetComponentsInChildren<BaseShip>();
        for (int i = 0; i < ships.Length; ++i)
        {
            if (ships[i].row == ship)
            {
                return ships[i];
            }
        }
        return null;
    }
}
