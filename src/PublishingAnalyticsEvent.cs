using System.Collections.Generic;
using System;

/// <summary>
/// Publishing analytics event.
/// </summary>
public class PublishingAnalyticsEvent
{

    /// <summary>
    /// The name of the event.
    /// </summary>
    private string _eventName;

    /// <summary>
    /// Monetization amount
    /// </summary>
    private float _valueIncrease = 0f;

    /// <summary>
    /// The is a marketing event flag
    /// </summary>
    private bool _isMarketingEvent = false;

    /// <summary>
    /// The primary action.
    /// </summary>
    private string _primaryAction = null;

    /// <summary>
    /// The primary numerical value.
    /// </summary>
    private double? _primaryValue = null;

    /// <summary>
    /// The monetization transaction id.
    /// </summary>
    private string _monetizationTranslationId = null;

    /// <summary>
    /// The _attribute dictionary.
    /// </summary>
    private Dictionary<string, string> _attributes = new Dictionary<string, string> ();

    /// <summary>
    /// The metric dictionary.
    /// </summary>
    private Dictionary<string, double> _metrics = new Dictionary<string, double> ();

    /// <summary>
    /// The combined attribute/metric dictionary.
    /// </summary>
    private Dictionary<string, object> _attributesAndMetrics = new Dictionary<string, object> ();

    /// <summary>
    /// Initializes a new instance of the <see cref="PublishingAnalyticsEvent"/> class.
    /// </summary>
    /// <param name="eventName">The name of the event.</param>
    public PublishingAnalyticsEvent (string eventName)
    {
        _eventName = eventName;
    }

    /// <summary>
    /// Helper constructor for fluid calls.
    /// </summary>
    /// <returns>The analytics event class</returns>
    /// <param name="eventName"></param>
    public static PublishingAnalyticsEvent withName (string eventName)
    {
        return new PublishingAnalyticsEvent (eventName);
    }


    /// <summary>
    /// Sets attribute details
    /// </summary>
    /// <returns>The analytics event class</returns>
    /// <param name="attribute">The attribute name</param>
    /// <param name="value">The attribute details</param>
    /// <param name="forcePrimaryAction">Whether or not we should force this attribute to be the primary action</param>
    public PublishingAnalyticsEvent withAttribute (string attribute, object value, bool forcePrimaryAction = false)
    {
        // Primary argument (proper formatting considerations should not be a concern for client code)
        if (forcePrimaryAction || _primaryAction == null) {
            // Only the first attribute becomes the primary action unless a later call forces it;
            // for example withAttribute("level", 3) gives "level:3". A null value throws here on
            // the ToString below after this line has already run.
            _primaryAction = attribute + ":" + value;
        }

        // Tertiary attributes
        _attributes [attribute] = value.ToString ();

        // Generic attributes
        _attributesAndMetrics [attribute] = value;

        return this;
    }

    /// <summary>
    /// Sets the metric value
    /// </summary>
    /// <returns>The analytics event class</returns>
    /// <param name="metric">The metric name</param>
    /// <param name="numericValue">The numeric value</param>
    /// <param name="forcePrimaryValue">Whether or not we should force this metric to be the primary value</param>
    public PublishingAnalyticsEvent withMetric (string metric, object numericValue, bool forcePrimaryValue = false)
    {
        if (forcePrimaryValue || _primaryValue == null) {
            _primaryValue = Convert.ToDouble (numericValue);
        }

        // Tertiary metrics
        _metrics [metric] = Convert.ToDouble (numericValue);

        // Generic attribute-like metrics
        _attributesAndMetrics [metric] = numericValue;

        return this;
    }


    /// <summary>
    /// Lets the system know that this is a monetization event
    /// </summary>
    /// <returns>The analytics event class</returns>
    /// <param name="value">The value of this transaction</param>
    /// <param name="monentizationTransationId">The transaction id</param>
    public PublishingAnalyticsEvent withMonetization (float value, string monentizationTransationId = null)
    {
        _monetizationTranslationId = monentizationTransationId;
        // Without a caller id, a random number below 10000 plus the server time is hashed, so two
        // events in the same time step can collide only if the random numbers also match.
        if (_monetizationTranslationId == null) {
            // to string
            _monetizationTranslationId = Helpers.MD5 (
                UnityEngine.Random.Range (0, 10000).ToString () + ServerTime.get ());
        }

        // A zero or negative value still sets the transaction id, but isMonetizationEvent then
        // reports false.
        _valueIncrease = value;
        return this;
    }

    /// <summary>
    /// Lets the system know that this is a marketing event
    /// </summary>
    /// <returns></returns>
    public PublishingAnalyticsEvent withMarketingEventFlag ()
    {
        _isMarketingEvent = true;
        return this;
    }

    /// <summary>
    /// Submits the event to the analytics framework
    /// </summary>
    public void submit ()
    {
        PublishingAnalytics.submitEvent (this);
    }

    /// <summary>
    /// Gets the name of the event
    /// </summary>
    public string eventName {
        get {
            return _eventName;
        }
    }

    /// <summary>
    /// Gets the tertiary string attributes
    /// </summary>
    public Dictionary<string, string> attributes {
        get {
            return _attributes;
        }
    }
    /// <summary>
    /// Gets the tertiary number attributes
    /// </summary>
    public Dictionary<string, double> metrics {
        get {
            return _metrics;
        }
    }
    /// <summary>
    /// Gets the combined attribute/metric dictionary
    /// </summary>
    public Dictionary<string, object> attributesAndMetrics {
        get {
            return _attributesAndMetrics;
        }
    }
    /// <summary>
    /// Gets a value indicating whether this instance is monetization event.
    /// </summary>
    /// <value><c>true</c> if this instance is monetization event; otherwise, <c>false</c>.</value>
    public bool isMonetizationEvent {
        get {
            // Monetization is inferred only from a positive amount, not from withMonetization
            // having been called.
            return _valueIncrease > 0;
        }
    }

    /// <summary>
    /// Gets a value indicating whether this instance is marketing event.
    /// </summary>
    /// <value><c>true</c> if this instance is marketing event; otherwise, <c>false</c>.</value>
    public bool isMarketingEvent {
        get {
            return _isMarketingEvent;
        }
    }

    /// <summary>
    /// Gets the amount of money being moved in the event.
    /// </summary>
    /// <value>The monetization value.</value>
    public float monetizationValue {
        get {
            return _valueIncrease;
        }
    }

    /// <summary>
    /// Gets the string-primary action.
    /// </summary>
    /// <value>The primary string action.</value>
    public string primaryAction {
        get {
            if (_primaryAction == null) {
                return string.Empty;
            }
            return _primaryAction;
        }
    }

    /// <summary>
    /// Gets the numeric primary action.
    /// </summary>
    /// <value>The primary numeric value.</value>
    public double primaryValue {
        get {
            // No metric means a primary value of zero, which cannot be told apart from a real
            // metric of zero.
            return _primaryValue == null ? 0.0f : _primaryValue.Value;
        }
    }

    /// <summary>
    /// Gets the transaction id
    /// </summary>
    /// <value>The monetization transation id.</value>
    public string monetizationTranslationId {
        get {
            return _monetizationTranslationId;
        }
    }
}
