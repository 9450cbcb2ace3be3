/*
 * Lets the player choose an alliance gift to attach to a chat post. The tray lists one chicklet
 * for each alliance gift type whose currency the player holds more than zero of. Tapping a
 * chicklet passes a JSON attachment string to the caller's callback and closes the modal. The
 * noGifts text is shown only when the tray counted zero gifts.
 */
using UnityEngine;

public class ModalChatAttach : Modal {
	private bool _firstFill = true;
	private string _currentAttach;
	private TrayGifts _trayGifts;
	private GameObject _noGifts;
	private System.Action<string> _newAttach;

	public ModalChatAttach(string currentAttach, System.Action<string> newAttach) {
		_currentAttach = currentAttach;
		_newAttach = newAttach;
		createVisual();
		fill();
	}

	public override void open() {
		base.open();
	}
	
	public override void close() {
		base.close();
	}

	private void fill() {
		if (_firstFill) {
			_trayGifts = new TrayGifts(first("trayGifts", null), this);
			_noGifts = first("noGifts", null);
		}

		_trayGifts.fill();
		// Alpha 1 shows the no-gifts text when the counter is 0, and alpha 0 hides it otherwise.
		_noGifts.GetComponent<UIWidget>().alpha = _trayGifts.counter == 0 ? 1 : 0;

		_firstFill = false;
	}

	public void attachGift(int typeId) {
		// The attachment is a one-element JSON list. typeId 3 gives [{"type":"gift","subtype":3}],
		// which ModalChat's handleAttachment reads back.
		_newAttach.Invoke("[{\"type\":\"gift\",\"subtype\":" + typeId + "}]");
		this.close();
	}

	private class TrayGifts : Tray {
		private int _counter = 0;

		public TrayGifts(GameObject tray, ModalChatAttach modal) : base(tray, modal) {
		}

		public override void fill() {
			base.fill();
			// The counter is reset on each fill so refills don't add to it.
			this._counter = 0;
			foreach (TypeRow<string, object> giftType in TypeSelect.select("alliance_gifts")) {
				// The player's currency row is indexed by the gift type's currency id. Missing
				// rows and zero amounts are skipped.
				ParadigmRow currency = Game.ME["currencies"][giftType.getInt("currency")];
				if (currency != null && currency.getInt("amount") > 0) {
					this._counter += 1;
					this.addChicklet(new ChickletGifts(currency, this));
				}
			}

			this.afterFill();
		}

		public int counter {
			get { return _counter; }
		}
	}

	private class ChickletGifts : Chicklet {
		private ParadigmRow _currency;
		private TypeRow<string, object> _currencyType;
		private TypeRow<string, object> _giftType;
		private TypeRow<string, object> _rarity;

		public ChickletGifts(ParadigmRow currency, TrayGifts tray) : base("chickletAttachGift", tray) {
			_currency = currency;
			_currencyType = TypeSelect.select("currencies", _currency.getInt("type"));
			// The gift type is matched by this currency type so its rarity can pick the
			// background.
			_giftType = TypeSelect.select("alliance_gifts")
				.where("currency", _currency.getInt("type"), "=")
				.first();
			_rarity = TypeSelect.select("rarities", _giftType.getInt("rarity"));
			setImage("background", _rarity.getString("thin", false), null, false);
			setText("title", _currencyType.getString("name", true), null);
			setText("youHave", Stringuistics.get("ModalChatAttach", "gift_count", _currency.getInt("amount").ToString()), null);
			setImage("icon", _currency.getString("icon"));
			setButton(tapAttach, null, "attachButton");
		}

		private void tapAttach() {
			(_tray.modal as ModalChatAttach).attachGift(_currencyType.getInt("id"));
		}
	}
}
