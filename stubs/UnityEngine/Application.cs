// Stand-in for the Unity engine: Application, as an Android player; URLs opened and browser calls are printed.
using System;

namespace UnityEngine
{
    public enum RuntimePlatform { IPhonePlayer = 8, Android = 11, WebGLPlayer = 17 }
    public enum SystemLanguage { English = 10 }

    public static class Application
    {
        public static RuntimePlatform platform => RuntimePlatform.Android;
        public static SystemLanguage systemLanguage => SystemLanguage.English;
        public static bool isWebPlayer => false;
        public static bool isMobilePlatform => true;
        public static string absoluteURL => "";
        public static string identifier => "com.game.android";

        public static void OpenURL(string url) => Console.WriteLine("OpenURL: " + url);
        public static void ExternalCall(string functionName, params object[] args) { }
        public static void ExternalEval(string script) { }
    }
}
