using System;
using System.Collections.Generic;
using MiniJSON;
using UnityEngine;

/// <summary>
/// Player settings kept in PlayerPrefs under their own keys and backed up on the server, so that they follow the
/// player to another device: Save sends the ones set since the last save, Sync takes the server's copy (the player's
/// "prefs" rows, key = setting, column "value") into PlayerPrefs.
/// </summary>
public static class ServerBackedPlayerPrefs
{
    private static Dictionary<string, object> _unsaved = new Dictionary<string, object>();

    public static int GetInt(string key, int defaultValue = 0)
    {
        return PlayerPrefs.GetInt(key, defaultValue);
    }

    public static string GetString(string key, string defaultValue = "")
    {
        return PlayerPrefs.GetString(key, defaultValue);
    }

    public static void SetInt(string key, int value)
    {
        PlayerPrefs.SetInt(key, value);
        _unsaved[key] = value;
    }

    public static void SetString(string key, string value)
    {
        PlayerPrefs.SetString(key, value);
        _unsaved[key] = value;
    }

    /// <summary>
    /// Sends the settings set since the last save to the server; nothing is sent when there are none.
    /// </summary>
    public static void Save()
    {
        PlayerPrefs.Save();
        if (_unsaved.Count == 0)
        {
            return;
        }
        Dictionary<string, string> args = new Dictionary<string, string>();
        args["prefs"] = Json.Serialize(_unsaved);
        _unsaved = new Dictionary<string, object>();
        new ServerRequest("SavePrefs", null, args);
    }

    /// <summary>
    /// Takes the server's copy of the settings into PlayerPrefs; a setting set here and not saved yet keeps its value.
    /// </summary>
    public static void Sync()
    {
        foreach (ParadigmRow pref in Game.ME["prefs"])
        {
            string key = pref.getString("key");
            if (_unsaved.ContainsKey(key))
            {
                continue;
            }
            object value = pref["value"];
            if (value is string)
            {
                PlayerPrefs.SetString(key, (string)value);
            }
            else
            {
                PlayerPrefs.SetInt(key, Convert.ToInt32(value));
            }
        }
        Save();
    }
}
