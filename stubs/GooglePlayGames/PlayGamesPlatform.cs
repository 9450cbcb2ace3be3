// Stand-in for Google Play Games Services: the player is never signed in; reports answer false.
using System;

namespace GooglePlayGames
{
    public class PlayGamesPlatform
    {
        public static bool DebugLogEnabled;
        public static PlayGamesPlatform Instance { get; } = new PlayGamesPlatform();

        public bool IsAuthenticated() => false;
        public void Authenticate(Action<bool> callback, bool silent) => callback(false);
        public string GetUserId() => "0";
        public string GetUserDisplayName() => string.Empty;
        public void ReportProgress(string achievementID, double progress, Action<bool> callback) => callback?.Invoke(false);
        public void ReportScore(long score, string board, Action<bool> callback) => callback?.Invoke(false);
    }
}
