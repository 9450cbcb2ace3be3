/*
 * Forwards game analytics calls to Unity Analytics and, when Init finds a Tune key for the current
 * distribution platform, also sends them to the Tune SDK. Init must run first: MAT_ENABLED stays
 * false until then, so earlier calls reach Unity Analytics only. Each event and user method
 * returns the Unity Analytics result, and the Tune calls add nothing to that result.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Analytics;
using TuneSDK;

public class AnalyticsWrapper
{
	/// <summary>
	/// Set only by Init. Every wrapper method reads it to decide whether Tune also gets the call.
	/// </summary>
	private static bool MAT_ENABLED = false;
	
	// Add new analytics services to this class
	public static void Init()
	{
		if (Config.PE_ANALYTICS_KEYS_MAT.ContainsKey(Config.DISTRIBUTION_PLATFORM))
		{
			MAT_ENABLED = true;
			Tune.Init(Config.PE_ANALYTICS_MAT_ADVERTISER_ID, Config.PE_ANALYTICS_KEYS_MAT[Config.DISTRIBUTION_PLATFORM]);
			// The session is measured as soon as Tune is initialised.
			Tune.MeasureSession();
		}
	}
	
	public static AnalyticsResult CustomEvent(string customEventName)
	{
		if (MAT_ENABLED)
		{
			TuneEvent tuneEvent = new TuneEvent(customEventName);
			Tune.MeasureEvent(tuneEvent);
		}
		
		return Analytics.CustomEvent(customEventName);
	}

	public static AnalyticsResult CustomEvent(string customEventName, Vector3 position)
	{
		if (MAT_ENABLED)
		{
			// Tune receives the position as text in attribute1, e.g. (1, 2, 3) becomes "position:
			// {1,2,3}".
			Tune.MeasureEvent(new TuneEvent(customEventName) {
				attribute1 = "position: {" + position.x + "," + position.y + "," + position.z + "}"});
		}
		
		return Analytics.CustomEvent(customEventName, position);
	}

	public static AnalyticsResult CustomEvent(string customEventName, IDictionary<string, object> eventData)
	{
		if (MAT_ENABLED) 
		{
			TuneEvent tuneEvent = new TuneEvent(customEventName);
			SetAttributes(tuneEvent, eventData);
			Tune.MeasureEvent(tuneEvent);
		}
		
		return Analytics.CustomEvent(customEventName, eventData);
	}

	public static AnalyticsResult Transaction(string productId, decimal amount, string currency)
	{
		// The null receipt and signature reach Unity Analytics as null, while the Tune event gets
		// them as empty strings.
		return Transaction(productId, amount, currency, null, null);
	}

	public static AnalyticsResult Transaction(
		string productId, 
		decimal amount, 
		string currency, 
		string receiptPurchaseData, 
		string signature)
	{
		// This custom event goes through the wrapper itself, so Tune also receives it when
		// enabled, and its result is discarded. A null productId is sent as an empty package.
		AnalyticsWrapper.CustomEvent("userTransaction", new Dictionary<string, object>
		{
			{ "package", productId ?? string.Empty},
			{ "cost", amount}
		});
		
		if (MAT_ENABLED)
		{
			// Each purchase counts as quantity 1, with the decimal amount converted to a double
			// revenue.
			Tune.MeasureEvent(new TuneEvent("purchaseTransaction") {
				receipt = (receiptPurchaseData == null ? string.Empty : receiptPurchaseData),
				receiptSignature = (signature == null ? string.Empty : signature),
				quantity = 1,
				currencyCode = currency,
				revenue = Convert.ToDouble(amount),
				attribute1 = productId});
		}

		return Analytics.Transaction(productId, amount, currency, receiptPurchaseData, signature);
	}

	public static AnalyticsResult SetUserBirthYear(int birthYear)
	{
		if (MAT_ENABLED) 
		{
			// Tune takes an age, computed as the current year minus birthYear.
			Tune.SetAge(DateTime.Now.Year - birthYear);
		}
		return Analytics.SetUserBirthYear(birthYear);
	}

	public static AnalyticsResult SetUserGender(Gender gender)
	{
		if (MAT_ENABLED) 
		{
			// Tune receives the Gender enum's integer value.
			Tune.SetGender((int)gender);
		}
		return Analytics.SetUserGender(gender);
	}

	public static AnalyticsResult SetUserId(string userId)
	{
		if (MAT_ENABLED) 
		{
			Tune.SetUserId(userId);
		}
		return Analytics.SetUserId(userId);
	}

	/// <summary>
	/// Packs the first five dictionary entries, in enumeration order, into attribute1 to attribute5
	/// as "key:value" text. Any further entries are dropped. For example, {package: "gold", cost:
	/// 5} gives attribute1 "package:gold" and attribute2 "cost:5".
	/// </summary>
	private static TuneEvent SetAttributes(TuneEvent @event, IDictionary<string, object> data)
	{
		int i = 1;
		foreach (var entry in data)
		{
			if (i > 5)
			{
				break;
			}
			
			switch (i)
			{
				case 1:
					@event.attribute1 = entry.Key + ":" + entry.Value.ToString();
					break;
				case 2:
					@event.attribute2 = entry.Key + ":" + entry.Value.ToString();
					break;
				case 3:
					@event.attribute3 = entry.Key + ":" + entry.Value.ToString();
					break;
				case 4:
					@event.attribute4 = entry.Key + ":" + entry.Value.ToString();
					break;
				case 5:
					@event.attribute5 = entry.Key + ":" + entry.Value.ToString();
					break;
			}
			
			i++;
		}
		
		return @event;
	}
}
