/*
 * Formats an IAP type's price for display: Kreds on Kongregate, the queried SKU price and currency
 * code on Google Play, and the type's "usd" value in dollars everywhere else.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class PublishingIAPLocalCurrency {
	public static string get(int typeId) {
		var type = TypeSelect.select("iap", typeId);
		if ((Config.DISTRIBUTION_PLATFORM == PublishingEngine.DistributionPlatform.Kongregate)) return kong(type);
		if ((Config.DISTRIBUTION_PLATFORM == PublishingEngine.DistributionPlatform.GooglePlay)) return play(type);
		if ((Config.DISTRIBUTION_PLATFORM == PublishingEngine.DistributionPlatform.AppleAppStore)) return aapl(type);
		return "$" + type["usd"] + " USD";
	}

	private static string aapl(Dictionary<string,object> type) {
		return "$" + type["usd"] + " USD";
	}

	private static string play(Dictionary<string,object> type) {
		string pid = Convert.ToString(type["google_play"]);
		// Falls back to the USD text when no SKU matches the type's google_play ID.
		foreach (GoogleSkuInfo x in PublishingIAP.GPB_SKUS) {
			if (x.productId == pid) {
				return x.price + " " + x.priceCurrencyCode;
			}
		}
		return "$" + type["usd"] + " USD";
	}

	private static string kong(Dictionary<string,object> type) {
		// Example: usd 4.99 rounds to 5 and shows as "50 Kreds"; Mathf.RoundToInt rounds halves to
		// even, so 2.5 gives "20 Kreds".
		float price = Convert.ToSingle(type["usd"]);
		int roundedPrice = Mathf.RoundToInt(price);
		return (roundedPrice * 10).ToString() + " Kreds";
	}
}
