/*
 * Lists the selectable languages and switches the game to the one tapped. The modal reads the
 * languages table and the user's translator flag. Its nested tray makes one chicklet per language
 * row that may be shown, and each chicklet handles its own tap. Choosing a different language
 * stores the code, closes this modal and shows a loading message. It then loads the strings for
 * that code and, when they are ready, closes all modals and returns to the fleet context.
 */
using System;
using UnityEngine;

public class ModalSettingsLanguage : Modal {
	
	private class TrayLanguage : Tray {
		
		public TrayLanguage(GameObject tray, Modal m) : base(tray, m) { 
			fill();
		}
		
		public override void fill() {
			base.fill();
			
			clear();
			// Rows are looked up by the keys "1" through the row count. Disabled rows are always
			// skipped. Rows marked "testing" are kept only when `translator` is 1.
			for (int i = 0; i < ((ModalSettingsLanguage)this.ans)._langTable.getCount(); i++) {
				TypeRow<string, object> langRow = ((ModalSettingsLanguage)this.ans)._langTable.row((i + 1).ToString());
				//testing languages are only accessible to translators
				if (((ModalSettingsLanguage)this.ans).translator == 1)
				{
					if (langRow.getString("status").Equals("disabled")) continue;
				}
				else if (langRow.getString("status").Equals("disabled") || langRow.getString("status").Equals("testing")) continue;
				
				addChicklet(new ChickletLanguage(langRow, this));
			}
			
			afterFill();
		}
	}
	
	private class ChickletLanguage : Chicklet {
		
		private TypeRow<string, object> _langRow;
		
		public ChickletLanguage(TypeRow<string, object> langRow, Tray t) : base("chickletModalSettingsLanguage", t) {
			_langRow = langRow;
			
			fill();
		}
		
		private void fill() {
			// The check icon stays visible only on the row whose code matches the stored
			// "curLang".
			if (ServerBackedPlayerPrefs.GetString("curLang", string.Empty) != _langRow.getString("code")) {
				NGUITools.SetActive(first("iconCheck"), false);
			}

			first("textLanguageName").GetComponent<UILabel>().text = _langRow.getString("local_name");

			setButton(changeLang, _visual, "background");
		}
		
		private void changeLang() {
			// Here a missing "curLang" is read as "en", so tapping English with no stored language
			// counts as choosing the current language.
			if (ServerBackedPlayerPrefs.GetString("curLang", "en") == _langRow.getString("code")) {
				Game.CONTROLLER.modalLauncher.basicMessage(Stringuistics.get("ModalSettingsLanguage", "already_current_language"));
				return;
			}

			// The new code is stored before the strings are loaded. When loading finishes,
			// `contextSwitch` closes every modal, including the loading message.
			ServerBackedPlayerPrefs.SetString("curLang", _langRow.getString("code"));
	
			((ModalSettingsLanguage)((TrayLanguage)this._tray).modal).close();
			Game.CONTROLLER.modalLauncher.general(Stringuistics.get("ModalSettingsLanguage", "loading"));

			Stringuistics.loadDifferentLang("https://stringuistics.io/api/2/YOUR_STRINGUISTICS_API_KEY/" + _langRow.getString("code") + "/json", contextSwitch);

		}

		private void contextSwitch() {
			Modal.closeAllModals();
			Game.CONTROLLER.toContext(Context.CONTEXT_MODE.FLEET);
		}
	}
	
	private TypeTable _langTable;
	private TrayLanguage _trayLanguage;

	/// <summary>
	/// Read from the user's "translator" value. A value of 1 unlocks languages marked "testing".
	/// </summary>
	public int translator;

	private bool _firstFill = true;
	
	public ModalSettingsLanguage() {
		translator = Convert.ToInt32(Game.ME.val("translator"));
		createVisual();
		fill();
	}
	
	private void fill() {
		if (_firstFill) {
			_langTable = TypeSelect.select("languages");
			_trayLanguage = new TrayLanguage(first("language"), this);
		}
		_firstFill = false;
	}
	
	public override void close() {
		base.close();
		ServerBackedPlayerPrefs.Save();
	}

}
