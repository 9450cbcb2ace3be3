/*
 * Runs one purchase attempt on the configured platform and reports the outcome twice: to the
 * caller's success or fail action, and to PublishingIAP through the complete action with a
 * PaymentStatus. Each platform path shows the loading modal while it waits and hides it when its
 * callback arrives. On success it then hands the order or receipt to PublishingIAP for server
 * processing. Dev fakes a purchase after a two-second delay.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class PublishingIAPPayment {
	public enum PaymentStatus
	{
		Complete,
		Failed,
		Pending
	};

	private int _iapTypeId;
	private Action _success;
	private Action _fail;
	private Action<PaymentStatus> _complete;
	private Dictionary<string,object> _iapType;

	public PublishingIAPPayment(int iapTypeId, Action success, Action fail, Action<PaymentStatus> complete) {
		_iapTypeId = iapTypeId;
		_success = success;
		_fail = fail;
		_complete = complete;
		_iapType = TypeSelect.select("iap", _iapTypeId);

		if (Config.DISTRIBUTION_PLATFORM == PublishingEngine.DistributionPlatform.GooglePlay) {
			gpb_start();
		}else if (Config.DISTRIBUTION_PLATFORM == PublishingEngine.DistributionPlatform.FacebookCanvas) {
			fbc_start();
		}else if (Config.DISTRIBUTION_PLATFORM == PublishingEngine.DistributionPlatform.Kongregate) {
			kong_start();
		}else if (Config.DISTRIBUTION_PLATFORM == PublishingEngine.DistributionPlatform.AppleAppStore) {
			//nothing to do
		}else if (Config.DISTRIBUTION_PLATFORM == PublishingEngine.DistributionPlatform.Dev) {
			dev_start();
		}else {
			fail();
		}
	}

	private void fail() {
		_fail();
		_complete(PaymentStatus.Failed);
	}

	private void success() {
		_success();
		_complete(PaymentStatus.Complete);
	}

	/// <summary>
	/// Pending calls the caller's fail action, so the caller sees an unfinished Facebook payment as
	/// not bought, while PublishingIAP shows PENDING.
	/// </summary>
	private void pending() {
		_fail();
		_complete(PaymentStatus.Pending);
	}

	private void kong_start() {
		PublishingIAP.showLoading();
		// buy is a page-side function, and its reply returns through PublishingReceiver's
		// Kongregate listener.
		Application.ExternalCall("buy", _iapTypeId);
		PublishingReceiver.KongregatePaymentListener = kong_callback;
	}

	private void kong_callback(Dictionary<string,object> data) {
		PublishingIAP.hideLoading();
		PublishingReceiver.KongregatePaymentListener = null;
		int result = Convert.ToInt32(data["success"]);
		if (result == 1) {
			// success() runs first, so purchaseDone sets Ready and then ProcessKongregate moves
			// the state to Processing.
			success();
			PublishingIAP.ProcessKongregate(Convert.ToString(data["order_id"]));
		} else {
			fail();
		}
	}

	private void dev_start() {
		PublishingIAP.showLoading();
		Game.SINGLETON.DelayedCallback(dev_callback,2f);
	}

	private void dev_callback() {
		PublishingIAP.hideLoading();
		
		// Builds the dev receipt as a JSON object with the type ID as a string, for example
		// {"iap":"7"}.
		string data = MiniJSON.Json.Serialize(new Dictionary<string,string>(){
			{"iap",""+_iapTypeId}
		});
		PublishingIAP.ProcessDev(data);
		success();
	}

	private void fbc_start() {
		PublishingIAP.showLoading();
		string end = Config.END_POINT;
		// Keeps the endpoint up to its first ".com" and replaces the rest with the Facebook IAP
		// script path, passing the type ID as p.
		var split = end.Split(new string[]{".com"},StringSplitOptions.None);
		end = split[0]+".com/clients/Facebook/iap.php?p="+_iapTypeId;
		Facebook.Unity.FB.Canvas.Pay(end, "purchaseitem", 1, 1, 1, null, null, null, fbc_paymentCallback);
	}
	
	private void fbc_paymentCallback(Facebook.Unity.IPayResult result) {
		PublishingIAP.hideLoading();
		var x = MiniJSON.Json.Deserialize(result.RawResult) as Dictionary<string,object>;
		// An error_code means failure, status "completed" succeeds and starts processing with
		// payment_id, and "initiated" is pending; any other reply calls neither action.
		if (x.ContainsKey("error_code")) {
			fail ();
		} else if (x.ContainsKey("status")) {
			string status = Convert.ToString(x["status"]);
			if (status == "completed") {
				success();
				PublishingIAP.ProcessFacebook(Convert.ToString(x["payment_id"])); 
			} else if (status == "initiated") {
				pending();
			}
		}
	}
	
	private void gpb_start() {
		PublishingIAP.showLoading();
		GoogleIABManager.purchaseSucceededEvent += gpb_success;
		GoogleIABManager.purchaseFailedEvent += gpb_failed;
		GoogleIAB.purchaseProduct(Convert.ToString(_iapType["google_play"]), Game.ME.id);
	}
	
	/// <summary>
	/// Both event handlers are removed here, so this payment stops receiving later purchase
	/// results; both handlers call this first.
	/// </summary>
	private void gpb_end() {
		PublishingIAP.hideLoading();
		GoogleIABManager.purchaseSucceededEvent -= gpb_success;
		GoogleIABManager.purchaseFailedEvent -= gpb_failed;
	}
	
	private void gpb_success(GooglePurchase p) {
		gpb_end();
		success();
		PublishingIAP.Process(p);
	}
	
	private void gpb_failed(String s, int i) {
		gpb_end();
		fail();
	}
}
