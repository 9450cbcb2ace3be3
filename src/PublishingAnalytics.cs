/*
 * Fans analytics events out to third-party services behind one static entry point. start runs
 * once: it fills in default capacities per platform and creates a wrapper for each platform whose
 * capacity is not NotEnabled. submitEvent then walks those wrappers and forwards an event only
 * where the platform's capacity allows it. Each wrapper adapts the event to its service: the
 * Facebook one waits for SDK initialization, the Google Analytics one builds a transaction or
 * event hit, and the Mobile App Tracker one forwards nothing.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

/// <summary>
/// Wrapper around analytics platforms, normalizing interactions. **you should not interact with anything outside of this class when working on normal model/game changes**
/// </summary>
public class PublishingAnalytics
{
    #region ANALYTICS_WRAPPERS
    /// <summary>
    /// Some analytics platforms, like Facebook, store general accumulating session data - don't generate events to support in a retention funnel, these require 
    /// vocals submissions (ex, turn in puzzle = event).
    /// </summary>
    public enum Capacity
    {
        /// <summary>
        /// NotEnabled keeps start from creating a wrapper; SessionOnly still gets a wrapper, but
        /// submitEvent sends it no events.
        /// </summary>
        NotEnabled = 0,
        SessionOnly = 1,
        SessionAndEvents = 2,
        /// <summary>
        /// Platforms with this capacity receive only events flagged as marketing events.
        /// </summary>
        SessionAndMarketing = 3
    }

    /// <summary>
    /// Wrapper class around third-party analytics procesor
    /// </summary>
    private class ThirdPartyAnalyticsWrapper
    {
        protected Capacity _capacity;
        public ThirdPartyAnalyticsWrapper(Capacity capacity)
        {
            _capacity = capacity;
        }
        public virtual void sumbitEvent(PublishingAnalyticsEvent e) { }
    }
    /// <summary>
    /// Wrapper for Facebook Third-Party Analytics, which adjusts for its lazy injection.
    /// </summary>
    private class FacebookAnalyticsWrapper : ThirdPartyAnalyticsWrapper
    {
        private bool _ready = false;
        public FacebookAnalyticsWrapper(Capacity capacity) : base (capacity) 
        {
            // FbInit gets ready as its completion callback, so _ready flips once the SDK finishes
            // starting.
            PublishingEngine.FbInit(ready);
        }
        private void ready()
        {
            _ready = true;
        }

        public override void sumbitEvent(PublishingAnalyticsEvent e)
        {
            // Until the SDK is ready, each event is re-queued after a 0.1 delay and checked again.
            // Events are therefore held rather than dropped, and keep retrying for as long as
            // initialization takes.
            if (!_ready)
            {
                Game.SINGLETON.DelayedCallback(delegate ()
                {
                    sumbitEvent(e);
                }, 0.1f);
                return;
            }
            // The event name and the attributes-and-metrics dictionary go to the SDK; the null
            // argument leaves the value-to-sum empty.
            Facebook.Unity.FB.LogAppEvent(e.eventName, null, e.attributesAndMetrics);
        }
    }

    /// <summary>
    /// Wrapper for Mobile App Tracker
    /// </summary>
    private class MobileAppTrackingWrapper : ThirdPartyAnalyticsWrapper
    {
        public MobileAppTrackingWrapper(Capacity capacity) : base(capacity) { }
        public override void sumbitEvent(PublishingAnalyticsEvent e) { }
    }

    /// <summary>
    /// Wrapper for Google Analytics
    /// </summary>
    private class GoogleAnalyticsWrapper : ThirdPartyAnalyticsWrapper
    {

        private GameObject _gameObject;
        private GoogleAnalyticsV4 _gav4;

        public GoogleAnalyticsWrapper(Capacity capacity) : base(capacity) 
        {
            // A new GameObject hosts the tracker component, since AddComponent needs a scene
            // object to attach to.
            _gameObject = new GameObject();
            _gav4 = _gameObject.AddComponent<GoogleAnalyticsV4>();
            _gav4.logLevel = GoogleAnalyticsV4.DebugMode.ERROR;
            // The same tracking code, picked by distribution platform, fills all three platform
            // slots. A caller that passes an explicit GoogleAnalytics capacity must make sure a
            // code exists for that platform, or this lookup throws.
            _gav4.androidTrackingCode = Config.PE_ANALYTICS_GOOGLE_CODES[Config.DISTRIBUTION_PLATFORM];
            _gav4.IOSTrackingCode = Config.PE_ANALYTICS_GOOGLE_CODES[Config.DISTRIBUTION_PLATFORM];
            _gav4.otherTrackingCode = Config.PE_ANALYTICS_GOOGLE_CODES[Config.DISTRIBUTION_PLATFORM];
            _gav4.productName = "Redshift";
            _gav4.bundleIdentifier = "com.ralnorexgames.redshift";
            _gav4.bundleVersion = Config.VERSION + Config.VERSION_BUILD;
            _gav4.sendLaunchEvent = true;
            _gav4.StartSession();
        }

        public override void sumbitEvent(PublishingAnalyticsEvent e)
        {
            // Monetization events become US-dollar transactions keyed by their translation id,
            // with primaryAction as affiliation. All other events become event hits, with
            // eventName as category, primaryAction as action and primaryValue converted to a whole
            // number as the value.
            if (e.isMonetizationEvent)
            {
                TransactionHitBuilder transaction = new TransactionHitBuilder();
                transaction.SetTransactionID(e.monetizationTranslationId);
                transaction.SetAffiliation(e.primaryAction);
                transaction.SetRevenue(e.monetizationValue);
                transaction.SetCurrencyCode("USD");
                _gav4.LogTransaction(transaction);
            }
            else
            {
                EventHitBuilder eventB = new EventHitBuilder();
                eventB.SetEventCategory(e.eventName);
                eventB.SetEventAction(e.primaryAction);
                eventB.SetEventValue(Convert.ToInt64(e.primaryValue));
                _gav4.LogEvent(eventB);
            }
        }
    }
    #endregion

    #region PROPERTIES
    private static bool _started = false;
    /// <summary>
    /// Holds only the platforms whose capacity was enabled at start. It stays empty before start,
    /// so submitEvent then sends nothing.
    /// </summary>
    private static Dictionary<Platform, ThirdPartyAnalyticsWrapper> _wrappers = new Dictionary<Platform, ThirdPartyAnalyticsWrapper>();
    public enum Platform
    {
        FacebookAnalytics,
        MobileAppTracker,
        GoogleAnalytics
    }
    /// <summary>
    /// Set once by setDefaultCapacities. When the caller passed a dictionary, this is that same
    /// dictionary, so it gains the default entries.
    /// </summary>
    private static Dictionary<Platform, Capacity> _capacities;
    #endregion

    #region FUNCTIONS
    /// <summary>
    /// Can be extended to do more things later, but wrapper class around 3rd party analytics platforms like
    /// Facebook that need a start call.  Creates a wrapper for every platform whose capacity is enabled.
    /// </summary>
    /// <param name="capacities">Capacity per platform; platforms left out get their default capacity.</param>
    public static void start(Dictionary<Platform, Capacity> capacities = null)
    {
        // Later calls, including ones with different capacities, are ignored.
        if (!_started)
        {
            setDefaultCapacities(capacities);
            _started = true;
            if (_capacities.ContainsKey(Platform.FacebookAnalytics) && _capacities[Platform.FacebookAnalytics] != Capacity.NotEnabled)
            {
                _wrappers[Platform.FacebookAnalytics] = new FacebookAnalyticsWrapper(_capacities[Platform.FacebookAnalytics]);
            }
            if (_capacities.ContainsKey(Platform.MobileAppTracker) && _capacities[Platform.MobileAppTracker] != Capacity.NotEnabled)
            {
                _wrappers[Platform.MobileAppTracker] = new MobileAppTrackingWrapper(_capacities[Platform.MobileAppTracker]);
            }
            if (_capacities.ContainsKey(Platform.GoogleAnalytics) && _capacities[Platform.GoogleAnalytics] != Capacity.NotEnabled)
            {
                _wrappers[Platform.GoogleAnalytics] = new GoogleAnalyticsWrapper(_capacities[Platform.GoogleAnalytics]);
            }
            
        }
    }
    private static void setDefaultCapacities(Dictionary<Platform, Capacity> capacities)
    {
        if (capacities == null)
        {
            capacities = new Dictionary<Platform, Capacity>();
        }
        // Facebook is never on by default: without an explicit entry it is NotEnabled.
        if (!capacities.ContainsKey(Platform.FacebookAnalytics))
        {
            capacities[Platform.FacebookAnalytics] = Capacity.NotEnabled;
        }
        // Mobile App Tracker and Google Analytics default to on only when Config holds a key or
        // code for the current distribution platform and the caller gave no entry. Otherwise they
        // stay absent and start skips them.
        if (Config.PE_ANALYTICS_KEYS_MAT.ContainsKey(Config.DISTRIBUTION_PLATFORM) && !capacities.ContainsKey(Platform.MobileAppTracker))
        {
            capacities[Platform.MobileAppTracker] = Capacity.SessionAndMarketing;
        }
        if (Config.PE_ANALYTICS_GOOGLE_CODES.ContainsKey(Config.DISTRIBUTION_PLATFORM) && !capacities.ContainsKey(Platform.GoogleAnalytics))
        {
            capacities[Platform.GoogleAnalytics] = Capacity.SessionAndEvents;
        }
        _capacities = capacities;
    }
    public static void setGlobalAttribute(string key, string value)
    {
        
    }
    public static void setGlobalMetric(string key, double value)
    {
        
    }

    public static void setUserId(string userId)
    {
        setGlobalAttribute("userId", userId);
    }

    public static void submitEvent(PublishingAnalyticsEvent e)
    {
        foreach (KeyValuePair<Platform, ThirdPartyAnalyticsWrapper> kvp in _wrappers)
        {
            // Example: with Google Analytics at SessionAndEvents and Mobile App Tracker at
            // SessionAndMarketing, a non-marketing event goes only to Google Analytics, while a
            // marketing event goes to both.
            if (_capacities[kvp.Key] == Capacity.SessionAndEvents || (_capacities[kvp.Key] == Capacity.SessionAndMarketing && e.isMarketingEvent))
            {
                kvp.Value.sumbitEvent(e);
            }
        }
    }
    #endregion
}
