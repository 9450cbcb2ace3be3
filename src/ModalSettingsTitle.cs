/*
 * Lets the player pick one owned title or none, and reports a change through an optional callback.
 * The nested tray adds a "No Title" chicklet and then one chicklet per row of the player's titles.
 * Each chicklet checks itself against the user's "active_title" and sends the matching server
 * request when tapped. On success the callback runs, the modal closes and a message names the new
 * title.
 */
using System;
using UnityEngine;

public class ModalSettingsTitle : Modal {

	private class TrayTitle : Tray {

		public TrayTitle(GameObject tray, Modal m) : base(tray, m) { 
			fill();
		}

		public override void fill() {
			base.fill();

			clear();
			// The "No Title" entry goes first and has no row. Its `_noTitle` flag keeps code from
			// reading the null row.
			addChicklet(new ChickletTitle(null, this, true));
			foreach (ParadigmRow titleRow in ((ModalSettingsTitle)this.ans)._titleTable) {
				addChicklet(new ChickletTitle(titleRow, this));
			}

			afterFill();
		}
	}

	private class ChickletTitle : Chicklet {

		private ParadigmRow _titleRow;
		private bool _noTitle;

		public ChickletTitle(ParadigmRow titleRow, Tray t, bool noTitle = false) : base("chickletModalSettingsTitle", t) {
			_titleRow = titleRow;
			_noTitle = noTitle;
			
			fill();
		}

		private void fill() {
			// A title row is unchecked unless its id equals "active_title". The "No Title" row is
			// unchecked when "active_title" is above 0. With "active_title" 7, only the row with
			// id 7 is checked, and with 0 only "No Title" is checked.
			if (!_noTitle && Convert.ToInt32(Game.ME.val("active_title")) != _titleRow.getInt("id")) {
				NGUITools.SetActive(first("iconCheck"), false);
			}
			else if (Convert.ToInt32(Game.ME.val("active_title")) > 0 && _noTitle) {
				NGUITools.SetActive(first("iconCheck"), false);
			}
			
			first("textTitleName").GetComponent<UILabel>().text = formatTitleName();

			setButton(changeTitle, _visual, "background");
		}

		private string formatTitleName() {
			if (_noTitle) {
				return "No Title";
			}
			else {
				string name = _titleRow.type().getString("name");
				// Puts the type's name into its format wherever "{0}" appears, so the format
				// "Grand {0}" with the name "Admiral" gives "Grand Admiral".
				string title = _titleRow.type().getString("format").Replace("{0}", name);
				return title;
			}
		}

		private void changeTitle() {
			// Tapping the title that is already active does nothing. Tapping "No Title" always
			// sends a request.
			if (!_noTitle && Convert.ToInt32(Game.ME.val("active_title")) == _titleRow.getInt("id")) {
				return;
			}
			
			if (_noTitle) {
				Game.CONTROLLER.server.setNoTitle(changeTitleCallback);
			}
			else {
				Game.CONTROLLER.server.setActiveTitle(_titleRow.getInt("id"), changeTitleCallback);
			}
		}

		private void changeTitleCallback(ServerRequest req) {
			// Only code 1 runs the caller's callback, if one was given, and then closes the modal
			// and shows a message with the new title.
			if (Convert.ToInt32(req.parsed["code"]) == 1) {
				if (((ModalSettingsTitle)((TrayTitle)this.tray).modal)._changeCallback != null) {
					((ModalSettingsTitle)((TrayTitle)this.tray).modal)._changeCallback();
				}
				((ModalSettingsTitle)((TrayTitle)this.tray).modal).close();
				Game.CONTROLLER.modalLauncher.basicMessage(Stringuistics.get("ModalSettingsTitle", "title_set", Game.ME.title));
			}
		}
		

		private void getMeCallback(ServerRequest req) {
			if (Convert.ToInt32(req.parsed["code"]) == 1) {
				if (((ModalSettingsTitle)((TrayTitle)this.tray).modal)._changeCallback != null) {
					((ModalSettingsTitle)((TrayTitle)this.tray).modal)._changeCallback();
				}
				((ModalSettingsTitle)((TrayTitle)this.tray).modal).close();
				Game.CONTROLLER.modalLauncher.basicMessage(Stringuistics.get("ModalSettingsTitle", "title_set", Game.ME.title));
			}
		}
	}

	private ParadigmRowSet _titleTable;
	private TrayTitle _trayTitle;

	/// <summary>
	/// May be null. It is called only after a successful title change.
	/// </summary>
	private Action _changeCallback;

	private bool _firstFill = true;

	public ModalSettingsTitle(Action changeCallback) {
		_changeCallback = changeCallback;

		createVisual();
		this.fill();
	}

	private void fill() {
		if (_firstFill) {
			_titleTable = Game.ME["titles"];
			_trayTitle = new TrayTitle(first("title"), this);
		}

		_firstFill = false;
	}
}
