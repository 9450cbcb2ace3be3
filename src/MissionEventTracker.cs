/*
 * Keeps per-name event counters in a static dictionary that lasts only while the process runs. It
 * also keeps a per-mission flag in PlayerPrefs under "url_" plus the mission id, which survives
 * restarts.
 */
using UnityEngine;
using System.Collections.Generic;
public class MissionEventTracker
{
    static Dictionary<string, int> _data = new Dictionary<string, int>();
    public static void EventOccured(string name, int amount = 1)
    {
        if(!_data.ContainsKey(name)) _data[name] = 0;
        _data[name] += amount;
    }

    public static int EventCount(string name)
    {
        if (!_data.ContainsKey(name)) return 0;
        return _data[name];
    }

    public static void visitedUrl(int missionId)
    {
        PlayerPrefs.SetInt("url_" + missionId, 1);
    }

    public static int didVisitUrl(int missionId)
    {
        // Returns 1 once visitedUrl has run for the id, else 0.
        return PlayerPrefs.GetInt("url_" + missionId , 0);
    }

    
}
