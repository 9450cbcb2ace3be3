/*
 * Lets the player choose a display name. The input is prefilled with the current name, then a
 * random name is requested from the server right away. `_generating` is true while a random-name
 * request is pending. While it is set, both the random button and the save button do nothing, so a
 * pending reply cannot overwrite the text after a save has been sent.
 */
using System;
using UnityEngine;

public class ModalSetName : Modal {

	private UIInput _input;
	private bool _generating;
	private bool _firstFill = true;

	public ModalSetName() {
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
			this._input = first("box1").GetComponentInChildren<UIInput>();
			this._input.defaultText = Game.ME.nameOnly;
			this._input.value = this._input.defaultText;
			if (Application.isWebPlayer) {
				_input.isSelected = true;
			}

			setButton(tapRandom, null, "randomButton");
			setButton(tapSave, null, "saveButton");

			// Requests a suggestion at once, so the prefilled current name is replaced when the
			// reply arrives.
			tapRandom();
		}

		_firstFill = false;
	}

	private void tapRandom() {
		if (_generating) {
			return;
		}

		_generating = true;
		Game.CONTROLLER.server.RandomName(gotName);
	}

	private void gotName(ServerRequest s) {
		string name = Convert.ToString(s.parsed["name"]);
		// Appends a number from `Random.Range(1000, 9999)`. Unity's integer overload excludes its
		// upper bound, so the number is 1000 to 9998 and the result looks like "Nova4821".
		this._input.value = name + UnityEngine.Random.Range(1000, 9999);
		if (Application.isWebPlayer) {
			_input.isSelected = true;
		}
		_generating = false;
	}

	private void tapSave() {
		if (_generating) {
			return;
		}

		// Sends whatever is in the input at this moment. `afterSave` decides whether the modal
		// closes.
		Game.CONTROLLER.server.UserSetName(_input.value, afterSave);

	}

	private void afterSave(ServerRequest s) {
		// Only code 1 means the name was saved; otherwise the modal stays open for another name.
		if (Convert.ToInt32(s.parsed["code"]) != 1) {
			return;
		}

		// Reports the "playerName" mission event only after the server accepts the name.
		MissionEventTracker.EventOccured("playerName", 1);

		close();
	}

}
