/*
 * Drives achievement unlocking through static state. start stores a progress checker and an earned
 * callback, but only on its first call. scan compares each configured achievement's progress with
 * its threshold and asks the server to claim every one that is met. On a successful claim,
 * claimCallback passes the response to the caller and unlocks the matching Google Play
 * achievement. Scans run on demand through forceScan or listenerForceScan, or repeatedly through
 * scanTick, and start must run first to supply the checker.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using GooglePlayGames;

public class PublishingAchievements
{ 
    /// <summary>
    /// Maps an achievement id to the player's current progress; scan compares its result with the
    /// config's threshold.
    /// </summary>
    private static Func<int, float> _checker = null;
    private static Action<ServerRequest> _earnedCallback;
    private static int _scanFrequency;
    private static bool _canScan;
    private static bool _claimInProgress;
    private static bool _started;

    public PublishingAchievements() { }

    /// <summary>
    /// Only the first call has any effect: later calls return before setListeners runs or any field
    /// changes. scanTick passes scanFrequency to DelayedCallback as the gap between scans.
    /// </summary>
    public static void start(Func<int, float> checker, Action<ServerRequest> earnedCallback, Action setListeners = null, bool canScan = true, int scanFrequency = 60)
    {
        if (_started)
        {
            return;
        }
        if (setListeners != null)
        {
            setListeners();
        }
        _started = true;
        _checker = checker;
        _earnedCallback = earnedCallback;
        _canScan = canScan;
        _scanFrequency = scanFrequency;

        if (PublishingEngine.CurrentSession.getConnectionState(PublishingEngine.AuthenticationPlatform.GameCenter) == PublishingSession.ConnectedState.Connected)
        {
        }
    }

    /// <summary>
    /// Event-handler form of a scan. It defers the scan to the next frame and, unlike forceScan,
    /// does not switch scanning on, so it does nothing while _canScan is false.
    /// </summary>
    public static void listenerForceScan(object sender, ParadigmEventArgs args)
    {
        Game.SINGLETON.WaitOneFrame(scan);
    }

    /// <summary>
    /// Switches scanning on for good, so later scans from scanTick or listeners also run.
    /// </summary>
    public static void forceScan()
    {
        if (!_canScan)
        {
            _canScan = true;
        }
        scan();
    }

    /// <summary>
    /// Reschedules itself after every scan, so one call starts an endless loop at _scanFrequency
    /// intervals.
    /// </summary>
    private static void scanTick()
    {
        scan();
        Game.SINGLETON.DelayedCallback(scanTick, _scanFrequency);
    }

    /// <summary>
    /// Scan for achievements, comparing the target on a config-by-config basis.  Award the client!
    /// </summary>
    private static void scan()
    {
        if (!_canScan)
        {
            return;
        }
        foreach (Dictionary<string,object> config in Helpers.loadAchievements)
        {
            float currentValue = _checker(Convert.ToInt32(config["id"]));
            float targetValue = Convert.ToSingle(config["threshold"]);
            // Example: a config with id 3 and threshold 10 claims when the checker returns 10 or
            // more for id 3; with 9.5 it is skipped.
            if (currentValue >= targetValue)
            {
                claim(config);
            }
        }
    }

    /// <summary>
    /// Process the achievement check.  Returns true only if there is a record of the achievement and it is claimed.
    /// </summary>
    private static bool hasAchievement(Dictionary<string, object> type)
    {
        ParadigmRow loadedAchievement = Game.ME["achievements"][Convert.ToInt32(type["id"])];
        // A missing achievement row, or any claimed value other than 1, counts as not earned.
        if (loadedAchievement == null)
        {
            return false;
        }
        if (loadedAchievement.getInt("claimed") == 1)
        {
            return true;
        }
        return false;
    }

    private static void claim(Dictionary<string, object> type)
    {
        _claimInProgress = true;
        Dictionary<string, string> args = new Dictionary<string, string>();
        args["achType"] = Convert.ToString(type["id"]);  
        new ServerRequest("PEAchievementClaim", claimCallback, args, null, true, true);
    }

    private static void claimCallback(ServerRequest r)
    {
        // Only code 1 counts as a successful claim. The earned callback runs before the platform
        // unlock, and _claimInProgress is cleared whatever the code.
        int code = Convert.ToInt32(r.parsed["code"]);
        if (code == 1)
        {
            int typeId = Convert.ToInt32(r.parsed["type"]);
            _earnedCallback(r);
            authClientAward(typeId);
        }
        _claimInProgress = false;
    }

    private static void authClientAward(int typeId)
    {
        // The google_play column of the achievements type row holds the platform achievement id
        // used by both unlock paths.
        Dictionary<string, System.Object> dict = TypeSelect.select("achievements", typeId);
        if (PublishingEngine.CurrentSession.getConnectionState(PublishingEngine.AuthenticationPlatform.GooglePlayGameServices) == PublishingSession.ConnectedState.Connected)
        {
            
            string token = Convert.ToString(dict["google_play"]);
            if (PublishingEngine.currentHardwarePlatform == PublishingEngine.HardwarePlatform.WebPlayer)
            {
                // Escapes backslashes first, then single quotes, so the token can sit inside the
                // single-quoted path string of the evaluated script. Doing the quotes first would
                // make the backslash pass double the escapes it just added.
                string safeToken = token.Replace("\\", "\\\\").Replace("'", "\\'");
                string script = @"
					var args = {};
					args['path'] = '/games/v1/achievements/" + safeToken + @"/unlock';
					args['method'] = 'POST';
					args['callback'] = function(r) { console.log(r); };
					gapi.client.request(args);
				";
                Application.ExternalEval(script);
            }
            else
            {
                // Progress 100.0 unlocks the achievement outright; the result flag is ignored.
                PlayGamesPlatform.Instance.ReportProgress(token, 100.0, delegate (bool b) { });
            }
        }
        if (PublishingEngine.CurrentSession.getConnectionState(PublishingEngine.AuthenticationPlatform.GameCenter) == PublishingSession.ConnectedState.Connected)
        {
        }
    }
}
