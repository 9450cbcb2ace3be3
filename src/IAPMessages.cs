/*
 * Shows purchase-flow feedback as modal dialogs. Each status method passes a localized IAPMessages
 * string to one shared helper, which opens a modal with a single OK button. thankYou also reports
 * the purchase to analytics. loadingOn and loadingOff keep at most one loading modal in a static
 * field, so they are meant to be called in pairs.
 */
using System;
using UnityEngine;
using System.Collections.Generic;


public class IAPMessages
{
	private static ModalGeneral _LOADING;	
	private static System.Action _callback;
	
	public static void busy()
	{
		quickMessage(Stringuistics.get("IAPMessages", "transaction_in_progress"));
	}
	
	public static void disabled()
	{
		quickMessage(Stringuistics.get("IAPMessages", "transaction_disabled"));
	}
	
	public static void notReady()
	{
		quickMessage(Stringuistics.get("IAPMessages", "cannot_connect_payment_server"));
	}
	
	public static void notBilled()
	{
		quickMessage(Stringuistics.get("IAPMessages", "transaction_canceled"));
	}
	
	public static void thankYou(int packageId)
	{
		quickMessage(Stringuistics.get("IAPMessages", "transaction_complete"));
		TypeRow<string, object> p = TypeSelect.select("iap", packageId);
		// Prices the event with the usd value from the iap row found by packageId, and attaches
		// the power summed over all the player's fleets.
		PublishingAnalyticsEvent.withName("IAP Purchased")
			.withAttribute("type", packageId)
			.withAttribute("usd", p["usd"])
			.withMonetization(Convert.ToSingle(p["usd"]))
			.withMetric("sum_fleet_power", Game.ME["fleets"].sum("power"))
			.withMarketingEventFlag()
			.submit();
	}
	
	public static void pending()
	{
		quickMessage(Stringuistics.get("IAPMessages", "transaction_awaiting_approval"));
	}
	
	private static void quickMessage(string s)
	{
		List<ModalGeneralButton> bl = new List<ModalGeneralButton>();
		bl.Add(new ModalGeneralButton(Stringuistics.get("IAPMessages", "okay_button"), delegate(){ }, "orange"));
		Game.CONTROLLER.modalLauncher.general(s, bl, null, null, null);
	}
	
	public static void loadingOn()
	{
		// Repeated calls while a loading modal is open do nothing, so nested calls share one modal
		// and a single loadingOff closes it.
		if(_LOADING == null)
		{
		    _LOADING = Game.CONTROLLER.modalLauncher.general(Stringuistics.get("IAPMessages", "loading"), null);
		}
	}
	
	public static void loadingOff()
	{
		if(_LOADING != null)
		{
		    _LOADING.close();
		    // Clearing the field lets the next loadingOn open a fresh modal.
		    _LOADING = null;
		}
	}
}
