// Replacement for the Stringuistics localization client: fetches the strings of a language from the strings service
// (the game-server stand-in, at the address that the GAME_SERVER_URL setting names) and looks them up by section and key.
using System;
using System.Collections;
using System.Collections.Generic;
using MiniJSON;
using UnityEngine;

public static class Stringuistics
{
    private static Dictionary<string, object> _strings = new Dictionary<string, object>();

    /// <summary>
    /// The string at section and key with {0}, {1} ... replaced by args; on a miss, "section.key".
    /// </summary>
    public static string get(string section, string key, params string[] args)
    {
        object found;
        Dictionary<string, object> strings = _strings.TryGetValue(section, out found) ? found as Dictionary<string, object> : null;
        if (strings == null || !strings.TryGetValue(key, out found) || !(found is string))
        {
            return section + "." + key;
        }
        string text = (string)found;
        for (int i = 0; args != null && i < args.Length; i++)
        {
            text = text.Replace("{" + i + "}", args[i]);
        }
        return text;
    }

    /// <summary>
    /// Loads the strings of the current language (PlayerPrefs "curLang", else "en") from below the given address's
    /// path, then calls back.
    /// </summary>
    public static void Initiate(string url, Action callback)
    {
        loadDifferentLang(url + PlayerPrefs.GetString("curLang", "en") + "/json", callback);
    }

    /// <summary>
    /// Replaces the strings with those at the given address's path on the strings service, then calls back. The
    /// strings kept so far stay when the service fails.
    /// </summary>
    public static void loadDifferentLang(string url, Action callback)
    {
        string server = Environment.GetEnvironmentVariable("GAME_SERVER_URL");
        if (string.IsNullOrEmpty(server))
        {
            throw new InvalidOperationException("GAME_SERVER_URL is not set: the strings service has no address");
        }
        Uri given = new Uri(url);
        WWW request = new WWW(server.TrimEnd('/') + given.AbsolutePath);
        Loader.run(fetch(request, callback));
    }

    private static IEnumerator fetch(WWW request, Action callback)
    {
        yield return request;
        Dictionary<string, object> strings = string.IsNullOrEmpty(request.error) ? Json.Deserialize(request.text) as Dictionary<string, object> : null;
        if (strings != null)
        {
            _strings = strings;
        }
        else
        {
            Debug.LogError("Stringuistics: strings not loaded from " + request.url + ": " + request.error);
        }
        if (callback != null)
        {
            callback();
        }
    }

    /// <summary>
    /// The hidden object that runs the fetches on the engine's frames.
    /// </summary>
    private class Loader : MonoBehaviour
    {
        private static Loader _instance;

        public static void run(IEnumerator work)
        {
            if (_instance == null)
            {
                GameObject holder = new GameObject("Stringuistics");
                UnityEngine.Object.DontDestroyOnLoad(holder);
                _instance = holder.AddComponent<Loader>();
            }
            _instance.StartCoroutine(work);
        }
    }
}
