/*
 * Prepares billing for the configured distribution platform and reports through the success or
 * fail action. Kongregate, Facebook Canvas and Dev succeed at once, and an unrecognised platform
 * fails. AppleAppStore calls neither action. Google Play requires Android, then waits for the
 * billing-support event and for an inventory query, and removes each pair of handlers as soon as
 * either one fires.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class PublishingIAPInitializer {
	private System.Action _success;
	private System.Action _fail;

	public PublishingIAPInitializer( System.Action success, System.Action fail ) {
		_success = success;
		_fail = fail;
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
			_fail();
		}
	}
	
	private void kong_start() {
		_success();
	}

	private void fbc_start() {
		_success();
	}

	private void dev_start() {
		_success();
	}

	private void gpb_start() {
		if (Application.platform != RuntimePlatform.Android) {
			_fail();
			return;
		}
		GoogleIABManager.billingSupportedEvent += gpb_billingSupported;
		GoogleIABManager.billingNotSupportedEvent += gbp_billingNotSupported;
		GoogleIAB.enableLogging(false);
		GoogleIAB.setAutoVerifySignatures(true);
		GoogleIAB.init(Config.PE_PLAY_LICENSE_KEY);
	}
	
	private void gbp_billingNotSupported(string s) {
		GoogleIABManager.billingSupportedEvent -= gpb_billingSupported;
		GoogleIABManager.billingNotSupportedEvent -= gbp_billingNotSupported;
		_fail();
	}

	private void gpb_billingSupported() {
		GoogleIABManager.billingSupportedEvent -= gpb_billingSupported;
		GoogleIABManager.billingNotSupportedEvent -= gbp_billingNotSupported;
		GoogleIABManager.queryInventorySucceededEvent += gpb_queryInventorySuccess;
		GoogleIABManager.queryInventoryFailedEvent += gpb_queryInventoryFail;
		// Queries only the google_play product IDs listed for the "iap" types.
		GoogleIAB.queryInventory(TypeSelect.select("iap").listString("google_play").ToArray());
	}
	
	private void gpb_queryInventoryFail(string s) {
		GoogleIABManager.queryInventorySucceededEvent -= gpb_queryInventorySuccess;
		GoogleIABManager.queryInventoryFailedEvent -= gpb_queryInventoryFail;
		_fail();
	}
	
	private void gpb_queryInventorySuccess (List<GooglePurchase> purchases, List<GoogleSkuInfo> skuInfo) {
		GoogleIABManager.queryInventorySucceededEvent -= gpb_queryInventorySuccess;
		GoogleIABManager.queryInventoryFailedEvent -= gpb_queryInventoryFail;
		// Prices are stored before _success, so they are available once PublishingIAP is Ready.
		PublishingIAP.GPB_SKUS = skuInfo;
		_success();
		// _success has already set Ready; only purchases[0] is processed here, and any further
		// purchases in the list are left untouched.
		if (purchases.Count > 0) {
			PublishingIAP.Process(purchases[0]);
		}
	}
}
