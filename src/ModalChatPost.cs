/*
 * Writes a chat post, or a reply to post id replyTo when that is nonzero, with an optional gift
 * attachment string from the attach modal. Posting is refused while the input is empty or holds
 * only its default text. The server response closes the modal, and a post that carried an
 * attachment sets userPostedGift.
 */
using System;
using UnityEngine;

public class ModalChatPost : Modal {
	private bool _firstFill = true;
	private bool _posting;
	private string _attachment = string.Empty;
	private UIInput _input;
	private int _replyTo;
	private UIWidget _hasAttachment;

	/// <summary>
	/// replyTo 0 means a top-level post; ModalChat's post button passes 0.
	/// </summary>
	public ModalChatPost(int replyTo = 0) {
		_replyTo = replyTo;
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
			_input = first("input", null).GetComponent<UIInput>();
			setButton(post, null, "postButton");
			setButton(tapAttach, null, "attachButton");
			_hasAttachment = first("hasAttachment", null).GetComponentInChildren<UIWidget>();
			grantFocus();
		}

		_firstFill = false;
	}

	private void post() {
		if (!_posting) {
			if (isEmpty) {
				Game.CONTROLLER.modalLauncher.basicMessage(Stringuistics.get("ModalChatPost", "ask_for_message"));
				this.grantFocus();
			} else {
				_posting = true;
				// The text is read from the UILabel on the input object rather than from
				// _input.value.
				Game.CONTROLLER.server.AllianceChatPost(
					first("input", null).GetComponent<UILabel>().text,
					this._replyTo,
					_attachment,
					callbackPost
				);
			}
		}
	}

	private void callbackPost(ServerRequest s) {
		if (!_attachment.Equals(string.Empty)) {
			Game.ME.alliance.userPostedGift = true;
		}

		close();
	}

	private void tapAttach() {
		Game.CONTROLLER.modalLauncher.chatAttach(_attachment, callbackAttach);
	}

	private void callbackAttach(string s) {
		_attachment = s;
		// The attachment indicator is visible only when the attachment string is not empty.
		_hasAttachment.alpha = s == string.Empty ? 0 : 1;

		// An empty message is filled with the welcome-gift text, so a gift alone passes the
		// isEmpty check.
		if (s != string.Empty && isEmpty) {
			_input.value = Stringuistics.get("ModalChatPost", "welcome_gift");
		}
	}

	private bool isEmpty {
		get {
			string content = _input.value;
			string defaultText = _input.defaultText;
			return content == defaultText || content == string.Empty;
		}
	}

	private void grantFocus() {
		Game.SINGLETON.WaitOneFrame(() => _input.GetComponent<UIInput>().isSelected = true);
	}
}
