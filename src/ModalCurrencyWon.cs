/*
 * Announces a currency reward and counts the shown amount up from 0 over 50 frames, then fades in
 * the collect button, which closes the modal. Each frame schedules the next through the Socket
 * object's WaitOneFrame, and the chain stops once _visual is null.
 */
using System;
using System.Collections.Generic;

public class ModalCurrencyWon : Modal {
	private int _currencyTypeId;
	private int _amount;
	private int _step;
	private int _steps = 50;

	private Dictionary<string, object> _currencyType;
	private Socket _socket;

	private UnityEngine.GameObject _button;
	private UnityEngine.GameObject _icon;

	private bool _firstFill = true;

	public ModalCurrencyWon(int currencyTypeId, int amount) {
		_currencyTypeId = currencyTypeId;
		_amount = amount;
		createVisual();
		_currencyType = TypeSelect.select("currencies", _currencyTypeId);
		_socket = UnityEngine.GameObject.Find("Socket").GetComponent<Socket>();
		_button = first("collectButton", null);
		_icon = first("currencyIcon", null);
		fill();
	}

	public override void close() {
		base.close();
	}

	private void fill() {
		// title
		setText("textModalTitle", Convert.ToString(_currencyType["name"]).ToUpper() + " WON!");
		setImage("currencyIcon", Convert.ToString(_currencyType["icon"]));
		// The prestigeToken icon is drawn from a second atlas.
		if (_currencyType["name"].ToString() == "prestigeToken") {
			_icon.GetComponent<UISprite>().atlas = getAtlas2();
		}
		setText("text", "x0");

		this.animate();

		// button
		if (_firstFill) {
			setButton(close, null, "collectButton");
		}

		_firstFill = false;
	}

	private void animate() {
		// The shown value is the fraction of steps done times the amount. Step 10 of 50 with
		// amount 200 shows x40, and the last step shows the exact amount.
		int amt = (int)(((float)_step) / ((float)_steps) * _amount);
		setText("text", "x" + amt);
		_step += 1;

		if (_step >= _steps) {
			setText("text", "x" + _amount);
			animate1();
		} else {
			_socket.WaitOneFrame(() => {
				// The count stops once the visual is gone.
				if (_visual != null) {
					this.animate();
				}
			});
		}
	}

	private void animate1() {
		TweenAlpha.Begin(_button, 0.5f, 1.0f);
	}
}
