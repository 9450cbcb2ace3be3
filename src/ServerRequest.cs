using System;
using System.Collections;
using System.Collections.Generic;
using MiniJSON;
using UnityEngine;

/// <summary>
/// One call to the game server: a POST of the action, the session and the args, polled on the engine's frames. The
/// reply's "time" sets ServerTime and its paradigm changes are applied to Game.MODEL before the callback runs; a failed
/// call reaches the callback with error set.
/// </summary>
public class ServerRequest
{
    private static int _IN_FLIGHT;

    /// <summary>
    /// True while any request waits for its reply.
    /// </summary>
    public static bool BUSY
    {
        get { return _IN_FLIGHT > 0; }
    }

    public Dictionary<string, object> parsed = new Dictionary<string, object>();
    public string raw;
    public string error;

    private string _action;
    private Action<ServerRequest> _callback;
    private bool _applyChanges;

    /// <summary>
    /// endPoint null is the game's API; sendSession adds the session's user id and auth key; applyChanges takes the
    /// reply's "changes" into Game.MODEL.
    /// </summary>
    public ServerRequest(string action, Action<ServerRequest> callback, Dictionary<string, string> args = null, string endPoint = null, bool sendSession = true, bool applyChanges = true)
    {
        _action = action == string.Empty ? "login" : action;
        _callback = callback;
        _applyChanges = applyChanges;
        WWWForm form = new WWWForm();
        form.AddField("action", action);
        if (sendSession)
        {
            form.AddField("user_id", Config.USER_ID);
            form.AddField("auth", Config.AUTH);
        }
        if (args != null)
        {
            foreach (KeyValuePair<string, string> arg in args)
            {
                form.AddField(arg.Key, arg.Value);
            }
        }
        _IN_FLIGHT++;
        Game.SINGLETON.StartCoroutine(send(new WWW(endPoint ?? Config.END_POINT, form)));
    }

    private IEnumerator send(WWW www)
    {
        yield return www;
        _IN_FLIGHT--;
        raw = www.text;
        parsed = Json.Deserialize(raw) as Dictionary<string, object>;
        error = www.error ?? (parsed == null ? "invalid reply" : null);
        parsed = parsed ?? new Dictionary<string, object>();
        if (parsed.ContainsKey("error"))
        {
            error = Convert.ToString(parsed["error"]);
        }
        Debug.Log("server: " + _action + (error == null ? string.Empty : " failed: " + error));
        if (parsed.ContainsKey("time"))
        {
            ServerTime.set(Convert.ToInt64(parsed["time"]));
        }
        if (_applyChanges && parsed.ContainsKey("changes"))
        {
            Game.MODEL.apply(parsed["changes"] as List<object>);
        }
        if (_callback != null)
        {
            _callback(this);
        }
    }
}
