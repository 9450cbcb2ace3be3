// Stand-in for the Unity Ads SDK: no video is available unless a test sets one, then showing it finishes.
using System;

namespace UnityEngine.Advertisements
{
    public enum ShowResult { Failed, Skipped, Finished }

    public class ShowOptions { public Action<ShowResult> resultCallback; }

    public static class Advertisement
    {
        public static bool TestVideoAvailable; // stand-in only: a test sets it to have a video ready
        public static bool isInitialized { get; private set; }

        public static void Initialize(string gameId) => isInitialized = true;
        public static bool IsReady(string placementId) => isInitialized && TestVideoAvailable;
        public static void Show(string placementId, ShowOptions options) => options?.resultCallback?.Invoke(IsReady(placementId) ? ShowResult.Finished : ShowResult.Failed);
    }
}
