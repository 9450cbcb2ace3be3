// Stand-in for Unity Analytics: every call is recorded in Analytics.Recorded and answers Ok; nothing is sent.
using System.Collections.Generic;

namespace UnityEngine.Analytics
{
    /// <summary>
    /// Only Ok exists in this stub, while Unity's AnalyticsResult also names failures such as
    /// NotInitialized and TooManyItems.
    /// </summary>
    public enum AnalyticsResult { Ok }
    public enum Gender { Male, Female, Unknown }

    public static class Analytics
    {
        public class Call
        {
            public string method;
            public object[] args;
        }

        public static readonly List<Call> Recorded = new List<Call>();

        static AnalyticsResult Record(string method, params object[] args)
        {
            Recorded.Add(new Call { method = method, args = args });
            return AnalyticsResult.Ok;
        }

        public static AnalyticsResult CustomEvent(string customEventName) => Record("CustomEvent", customEventName);
        public static AnalyticsResult CustomEvent(string customEventName, Vector3 position) => Record("CustomEvent", customEventName, position);
        public static AnalyticsResult CustomEvent(string customEventName, IDictionary<string, object> eventData) => Record("CustomEvent", customEventName, eventData);
        public static AnalyticsResult Transaction(string productId, decimal amount, string currency, string receiptPurchaseData, string signature) =>
            Record("Transaction", productId, amount, currency, receiptPurchaseData, signature);
        public static AnalyticsResult SetUserId(string userId) => Record("SetUserId", userId);
        public static AnalyticsResult SetUserGender(Gender gender) => Record("SetUserGender", gender);
        public static AnalyticsResult SetUserBirthYear(int birthYear) => Record("SetUserBirthYear", birthYear);
    }
}
