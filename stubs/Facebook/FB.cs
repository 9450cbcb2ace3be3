// Stand-in for the Facebook Unity SDK: initialises, records app events, and answers "not signed in" to logins and payments.
using System;
using System.Collections.Generic;

namespace Facebook.Unity
{
    public delegate void FacebookDelegate<T>(T result) where T : IResult;

    public interface IResult { string RawResult { get; } }
    public interface ILoginResult : IResult { }
    public interface IPayResult : IResult { }

    class NotSignedInResult : ILoginResult, IPayResult
    {
        public string RawResult => "{\"error_code\":1,\"error_message\":\"not signed in\"}";
    }

    public class AccessToken
    {
        public static AccessToken CurrentAccessToken { get; private set; }
        public string TokenString { get; private set; }
        public string UserId { get; private set; }
        public IEnumerable<string> Permissions { get; private set; }
    }

    public static class FB
    {
        public static readonly List<(string name, float? value, Dictionary<string, object> parameters)> LoggedEvents = new();
        public static bool IsLoggedIn => AccessToken.CurrentAccessToken != null;

        /// <summary>
        /// This stub calls back at once, while the SDK calls back only once its initialisation
        /// completes.
        /// </summary>
        public static void Init(Action onInitComplete) => onInitComplete?.Invoke();
        public static void ActivateApp() { }
        public static void LogAppEvent(string logEvent, float? valueToSum = null, Dictionary<string, object> parameters = null) => LoggedEvents.Add((logEvent, valueToSum, parameters));
        /// <summary>
        /// Every login here answers the fixed not-signed-in error with no dialog, unlike the SDK,
        /// which asks the user.
        /// </summary>
        public static void LogInWithReadPermissions(IEnumerable<string> permissions = null, FacebookDelegate<ILoginResult> callback = null) => callback?.Invoke(new NotSignedInResult());
        public static void LogInWithPublishPermissions(IEnumerable<string> permissions = null, FacebookDelegate<ILoginResult> callback = null) => callback?.Invoke(new NotSignedInResult());

        public static class Canvas
        {
            public static void Pay(string product, string action = "purchaseitem", int quantity = 1, int? quantityMin = null, int? quantityMax = null,
                string requestId = null, string pricepointId = null, string testCurrency = null, FacebookDelegate<IPayResult> callback = null) => callback?.Invoke(new NotSignedInResult());
        }
    }
}
