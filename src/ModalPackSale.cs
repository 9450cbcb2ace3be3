/*
 * Presents one shop pack offer and buys it through the server. A sale counts as active while
 * server time lies between sale_start and sale_end, both inclusive. During a sale the sale cost,
 * the old price and a countdown are shown; otherwise the sale widgets are destroyed and the price
 * block moves down. Pack type id 4 gets its own guarantee art and text and, after buying, the
 * items-received modal instead of the pack opener.
 */
using System;
using System.Collections.Generic;

public class ModalPackSale : Modal {
	
	private Dictionary<string, object> _packType;
	
	private UnityEngine.GameObject _chicklet;

	
	private bool _firstFill = true;
	
	//----------------------------------------------------------------------------------------------
	
	public ModalPackSale(Dictionary<string, object> packType) {
		_packType = packType;
		createVisual();
		fill();
	}
	
	public override void open() {
		base.open();
	}
	
	public override void close() {
		base.close();
	}

	private void updateCache() {
		_chicklet = first("chickletShopPack");
	}

	private void fill() {
		updateCache();
		UnityEngine.GameObject target = _chicklet;

		Dictionary<string, object> packType = _packType;

		bool onSale = Convert.ToInt32(packType["sale_start"]) <= ServerTime.get() && Convert.ToInt32(packType["sale_end"]) >= ServerTime.get();

		int packsFree = Convert.ToInt32(packType["packs_free"]);
		
		int currencyType = Convert.ToInt32(packType["currency"]);
		string currency = "" + TypeSelect.select("currencies", currencyType)["icon"];
		
		int startCost = Convert.ToInt32(packType["cost"]);
		int cost = startCost;
		if (onSale) {
			cost = Convert.ToInt32(packType["sale_cost"]);
		}

		int timeRemaining = 0;
		if (onSale) {
			// E.g. a sale_end of 5000 at server time 3000 leaves 2000 for the countdown; outside a
			// sale it stays 0.
			timeRemaining = Convert.ToInt32(packType["sale_end"]) - ServerTime.get();
		}

		setText("textModalPacks", "" + packType["name"], target);

		setImage("priceMain", currency, target);
		setText("priceText", "" + cost, target);
		setImage("art", "" + packType["flat"], target);

		setButton(tapBuyPack, target, "buyButton");


		if (packsFree == 0) {
			NGUITools.Destroy(first("freePacks", target));
		} else {
			// One free pack takes the singular text and any other count the plural; with none, the
			// free-packs block is removed.
			setText("textModalFreeValue", packsFree + (packsFree == 1 ? Stringuistics.get("ModalPackSale", "pack_singular") : Stringuistics.get("ModalPackSale", "pack_plural")), target);
		}


		if (!onSale) {
			NGUITools.Destroy(first("saleTopLeft", target));
			NGUITools.Destroy(first("saleEnds", target));
			NGUITools.Destroy(first("saleTag", target));

			// With the sale widgets gone, the price block is placed at a fixed position.
			first("pricer", target).transform.localPosition = new UnityEngine.Vector3(0, -302, 0);
		} else {
			setText("textModalEnds", Stringuistics.get("ModalPackSale", "sale_ends_in") + Helpers.TimeToHuman(timeRemaining, 2), target);

			setText("saleTagAmount", "" + cost, target);
			setText("saleTagWasAmount", "" + startCost, target);
		}


		if (Convert.ToInt32(packType["id"]) == 4) {
			setImage("guaranteedEpic", "itemImmortal", target);
			NGUITools.Destroy(first("guaranteedLegendary", target));
			NGUITools.Destroy(first("guaranteedImmortal", target));
			
			setText("guarenteedItems", "Guaranteed", target);
			NGUITools.Destroy(first("guarenteedCores", target));
		}
		
		_firstFill = false;
	}
	
	private void tapBuyPack() {
		int packTypeId = Convert.ToInt32(_packType["id"]);
		// The id is captured before the request so that the callback branches on the same pack.
		Game.CONTROLLER.server.PacksBuy(packTypeId, (ServerRequest s) => {
			buyPackCallback(s, packTypeId);
		});
	}

	private void buyPackCallback(ServerRequest s, int packTypeId) {
		if (packTypeId == 4) {
			Game.CONTROLLER.modalLauncher.itemsReceived(s, true);
		} else {
			// Other packs open the pack opener and close this offer; the id 4 branch leaves this
			// modal open.
			new PackOpener(null);
			close();
		}
	}

}
