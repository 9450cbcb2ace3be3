/*
 * Coordinates in-app purchases as a static state machine. Start installs optional UI callbacks and
 * begins platform initialization. Purchase checks the state before it creates a
 * PublishingIAPPayment, and the Process methods send receipts to the server through
 * PublishingIAPProcess. The state goes from NotLoaded to Loading and then to Ready or Disabled,
 * then from Ready to Billing and back to Ready for each purchase. A shared counter in showLoading
 * and hideLoading makes overlapping payment and processing steps show a single loading modal.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class PublishingIAP {
	private enum State
	{
		NotLoaded,
		Loading,
		Ready,
		Billing,
		Processing,
		Disabled,
	};
	private static State _state = State.NotLoaded;

	/// <summary>
	/// Filled by PublishingIAPInitializer from the Google Play inventory query;
	/// PublishingIAPLocalCurrency reads it for localized prices.
	/// </summary>
	public static List<GoogleSkuInfo> GPB_SKUS;

	/// <summary>
	/// Each default only logs; Start replaces only those whose argument is non-null.
	/// </summary>
	public static Action SHOW_LOADING = delegate() {
		Debug.Log("show loading modal");
	};
	public static Action HIDE_LOADING = delegate() {
		Debug.Log("hide loading modal");
	};
	public static Action BUSY = delegate() {
		Debug.Log("show busy modal");
	};
	public static Action DISABLED = delegate() {
		Debug.Log("show disabled modal");
	};
	public static Action NOT_READY = delegate() {
		Debug.Log ("show not ready modal");
	};
	public static Action NOT_BILLED = delegate() {
		Debug.Log("display the you have not been billed method");
	};
	public static Action PENDING = delegate() {
		Debug.Log("display hte pending message");
	};
	public static Action<int> TRANSACTION_COMPLETE = delegate(int iapTypeId) {
		Debug.Log("Thank you for buying " + iapTypeId);
	};
		
	public static void Start(
		Action showLoadingMethod = null, 
		Action hideLoadingMethod = null,
		Action busyError = null, 
		Action disabledError = null, 
		Action notReadyError = null, 
		Action notBilledError = null,
		Action pendingError = null,
		Action<int> transactionCompleteMessage = null) {
		
		if (showLoadingMethod != null) SHOW_LOADING = showLoadingMethod;
		if (hideLoadingMethod != null) HIDE_LOADING = hideLoadingMethod;
		if (busyError != null) BUSY = busyError;
		if (disabledError != null) DISABLED = disabledError;
		if (notReadyError != null) NOT_READY = notReadyError;
		if (notBilledError != null) NOT_BILLED = notBilledError;
		if (pendingError != null) PENDING = pendingError;
		if (transactionCompleteMessage != null) TRANSACTION_COMPLETE = transactionCompleteMessage;
		// Set before the initializer is built, because Kongregate, Facebook Canvas and Dev call
		// initOkay inside its constructor, and that Ready must not be overwritten.
		_state = State.Loading;
		new PublishingIAPInitializer(initOkay, initFailed);
	}

	private static void initOkay() {
		_state = State.Ready;
	}

	private static void initFailed() {
		_state = State.Disabled;
	}

	public static void Purchase(int iapTypeId, System.Action success, System.Action fail) {
		// Checked in order, and each case shows one modal and starts no payment.
		if (_state == State.NotLoaded || _state == State.Loading) {
			NOT_READY();
			return;
		}
		if (_state == State.Billing || _state == State.Processing) {
			BUSY();
			return;
		}
		if (_state == State.Disabled) {
			DISABLED();
			return;
		}
		showLoading();
		// While Billing, any second Purchase shows BUSY until purchaseDone runs.
		_state = State.Billing;
		new PublishingIAPPayment(iapTypeId, success, fail, purchaseDone);
	}

	private static void purchaseDone(PublishingIAPPayment.PaymentStatus status) {
		hideLoading();
		if (status == PublishingIAPPayment.PaymentStatus.Failed) {
			NOT_BILLED();
		} else if (status == PublishingIAPPayment.PaymentStatus.Pending) {
			PENDING();
		} else if (status == PublishingIAPPayment.PaymentStatus.Complete) {
			//purchased!
		}
		// Ready is set for every status. For Google Play, success() reaches this line before
		// Process sets Processing, so the final state is Processing until the server replies.
		_state = State.Ready;
	}

	public static void Process(GooglePurchase p) {
		showLoading();
		_state = State.Processing;
		var proc = new PublishingIAPProcess(processDone);
		proc.gpb_run(p);
	}

	public static void ProcessFacebook(string paymentId) {
		showLoading();
		_state = State.Processing;
		var proc = new PublishingIAPProcess(processDone);
		proc.fbc_run(paymentId);
	}

	public static void ProcessKongregate(string orderId) {
		showLoading();
		_state = State.Processing;
		var proc = new PublishingIAPProcess(processDone);
		proc.kong_run(orderId);
	}

	public static void ProcessDev(string data) {
		showLoading();
		_state = State.Processing;
		var proc = new PublishingIAPProcess(processDone);
		proc.dev_run(data);
	}
	
	/// <summary>
	/// packageTypeId is the iapTypeId returned by the server.
	/// </summary>
	private static void processDone(int packageTypeId) {
		hideLoading();
		_state = State.Ready;
		TRANSACTION_COMPLETE(packageTypeId);
	}
	
	/// <summary>
	/// Counts open loading requests. In a Kongregate purchase, Purchase raises it to 1 and the
	/// payment to 2, the payment's callback drops it to 1, and purchaseDone drops it to 0, which
	/// runs HIDE_LOADING; ProcessKongregate then raises it to 1 again.
	/// </summary>
	private static int _LOADING_BOX_COUNT = 0;
	public static void showLoading() {
		_LOADING_BOX_COUNT++;
		if (_LOADING_BOX_COUNT == 1) {
			SHOW_LOADING();
		}
	}
	public static void hideLoading() {
		_LOADING_BOX_COUNT--;
		if (_LOADING_BOX_COUNT == 0) {
			HIDE_LOADING();
		}
	}
}
