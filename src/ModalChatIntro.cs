/*
 * Collects two answers for an alliance introduction post and sends them to the server, closing
 * when the server responds. A field counts as empty when it holds nothing or only its default
 * text. The first empty field gets a message and is focused again. _posting blocks repeat sends
 * after the first valid tap and is never cleared.
 */
using UnityEngine;

public class ModalChatIntro : Modal {
	private bool _firstFill = true;
	private bool _posting;
	private UIInput _input1;
	private UIInput _input2;

	public ModalChatIntro() {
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
			_input1 = first("box1", null).GetComponentInChildren<UIInput>();
			_input2 = first("box2", null).GetComponentInChildren<UIInput>();
			_input1.defaultText = Stringuistics.get("ModalChatIntro", "default_text");
			_input2.defaultText = Stringuistics.get("ModalChatIntro", "default_text");
			// The first box gets focus when the modal opens.
			_input1.isSelected = true;
			setButton(tapPost, null, "postButton");
		}

		_firstFill = false;
	}

	private void tapPost() {
		if (!_posting) {
			string location = _input1.value;
			string locationDefaultText = _input1.defaultText;

			string about = _input2.value;
			string aboutDefaulText = _input2.defaultText;

			if (location == locationDefaultText || location == string.Empty) {
				Game.CONTROLLER.modalLauncher.basicMessage(Stringuistics.get("ModalChatIntro", "location_answer"));
				// Refocusing waits one frame, after the message modal has opened.
				Game.SINGLETON.WaitOneFrame(() => _input1.isSelected = true);
			} else if (about == aboutDefaulText || about == string.Empty) {
				Game.CONTROLLER.modalLauncher.basicMessage(Stringuistics.get("ModalChatIntro", "ask_us_anything"));
				Game.SINGLETON.WaitOneFrame(() => _input2.isSelected = true);
			} else {
				_posting = true;
				Game.CONTROLLER.server.AllianceIntroPost(location, about, postCallback);
			}
		}
	}

	private void postCallback(ServerRequest s) {
		close();
	}
}
