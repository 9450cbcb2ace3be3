/*
 * Sends a finished purchase's receipt to the server as a "PEIAP" request tagged with its provider,
 * then passes the server's iapTypeId to the complete action. Each run method builds the parameters
 * for one provider, and the Google Play one also consumes the product.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class PublishingIAPProcess {
	private Action<int> _complete;
	
	public PublishingIAPProcess(Action<int> complete) {
		_complete = complete;
	}
	
	private void sendToServer(Dictionary<string,string> iapParams) {
		new ServerRequest("PEIAP",serverDone,iapParams);
	}

	private void serverDone(ServerRequest s) {
		int packageType = Convert.ToInt32(s.parsed["iapTypeId"]);
		_complete(packageType);
	}

	public void kong_run(string orderId) {
		Dictionary<string, string> p = new Dictionary<string, string>();
		p["order_id"] = orderId;
		p["provider"] = "kongregate";
		sendToServer(p);
	}
	
	public void fbc_run(string paymentId) {
		Dictionary<string, string> p = new Dictionary<string, string>();
		p["payment_id"] = paymentId;
		p["provider"] = "facebookCanvas";
		sendToServer(p);
	}

	public void dev_run(string data) {
		Dictionary<string, string> p = new Dictionary<string, string>();
		p["data"] = data;
		p["provider"] = "dev";
		sendToServer(p);
	}

	public void gpb_run(GooglePurchase p) {
		// Consumes the product before the server request, so the same product can be bought again.
		GoogleIAB.consumeProduct (p.productId);
		Dictionary<string, string> iapParams = new Dictionary<string, string>();
		// The purchase JSON is Base64-encoded, and the signature is sent unchanged.
		iapParams["json"] = Helpers.Base64Encode(p.originalJson);
		iapParams["play_signature"] = p.signature;
		iapParams["provider"] = "googlePlay";
		sendToServer(iapParams);
	}
}
