/*
 * A sale popup for one "iap" row. It shows the time left until "sale_end", the regular credits,
 * the sale credits and the bonus between them, the local price and the package image. The buy
 * button purchases by the row's id, with close passed as a callback.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Holoville.HOTween;

public class ModalSalePop : Modal 
{
	private int _iapId;
	private TypeRow<string,object> _iapType;
	private bool _firstFill = true;
	
	public ModalSalePop(int iapId)
	{
		_iapId = iapId;
		createVisual ();
		fill ();
	}
	public override void open()
	{
		base.open();
	}
	public override void close()
	{
		base.close();
	}
	private void updateCache()
	{
		_iapType = TypeSelect.select("iap", _iapId);
	}
	
	private void fill()
	{
		updateCache ();
		// Seconds left is sale_end minus the current server time: a sale_end of 1000 at server
		// time 400 leaves 600 seconds.
		int endSecsRemaining = _iapType.getInt ("sale_end") - ServerTime.get ();
		setText ("textModalTime", "SALE ENDS: " + Helpers.TimeToHuman (endSecsRemaining, 2, false, true));
		setText ("textModalRegularValue", _iapType.getInt("credits"));
		setText ("textModalWithBonusValue", _iapType.getInt("sale_credits"));
		// The bonus is the difference in credits: 150 sale credits against 100 regular shows a
		// bonus of 50.
		setText ("textModalBonusValue", _iapType.getInt("sale_credits") - _iapType.getInt ("credits"));
		setText ("textModalCost", PublishingIAPLocalCurrency.get (_iapId));

		setImage ("creditsPackage", _iapType.getString ("image"), null, false);
		
		// The delegate passes the row loaded by updateCache during this fill.
		setButton(delegate { tapBuyCredits(_iapType);},null,"button");
	}
	
	private void tapBuyCredits(Dictionary<string, object> creditType) 
	{
		PublishingIAP.Purchase (Convert.ToInt32(creditType["id"]), close, delegate { });
	}
}
