// Stand-in for Google Analytics for Unity (V4): keeps sessions and hits in public static lists.
using System.Collections.Generic;
using UnityEngine;

public class GoogleAnalyticsV4 : MonoBehaviour
{
    public enum DebugMode { ERROR, WARNING, INFO, VERBOSE }

    public static int Sessions;
    public static readonly List<object> Hits = new List<object>();

    public string androidTrackingCode, IOSTrackingCode, otherTrackingCode, productName, bundleIdentifier, bundleVersion;
    public DebugMode logLevel = DebugMode.WARNING;
    public bool sendLaunchEvent;

    /// <summary>
    /// Only counts the call; the real plugin sends a session-start hit.
    /// </summary>
    public void StartSession() => Sessions++;
    /// <summary>
    /// Hits are only kept in memory; the real plugin sends them to Google Analytics.
    /// </summary>
    public void LogEvent(EventHitBuilder builder) => Hits.Add(builder);
    public void LogTransaction(TransactionHitBuilder builder) => Hits.Add(builder);
}

public class EventHitBuilder
{
    public string eventCategory, eventAction;
    public long eventValue;
    public EventHitBuilder SetEventCategory(string v) { eventCategory = v; return this; }
    public EventHitBuilder SetEventAction(string v) { eventAction = v; return this; }
    public EventHitBuilder SetEventValue(long v) { eventValue = v; return this; }
}

public class TransactionHitBuilder
{
    public string transactionID, affiliation, currencyCode;
    public double revenue;
    public TransactionHitBuilder SetTransactionID(string v) { transactionID = v; return this; }
    public TransactionHitBuilder SetAffiliation(string v) { affiliation = v; return this; }
    public TransactionHitBuilder SetRevenue(double v) { revenue = v; return this; }
    public TransactionHitBuilder SetCurrencyCode(string v) { currencyCode = v; return this; }
}
