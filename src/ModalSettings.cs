/*
 * Builds the settings modal from four boxes: player identity, account connection, toggles with
 * language, and links with shortcuts. Each toggle shows its state by turning on either its left or
 * its right grey image. The left image means on, or not muted, and the right image means off. The
 * toggle taps write to `ServerBackedPlayerPrefs`, and `close` saves those prefs. Many buttons open
 * another modal through `modalLauncher`, and most of them also close this one.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class ModalSettings : Modal {

	private ParadigmRow users;
	/// <summary>
	/// Counts taps on the version label for the hidden shortcut in `tapVersion`.
	/// </summary>
	private int _vTaps;

	private TextFieldEditor nameEditor;

	public ModalSettings() {
		createVisual();
		setTopBox();
		setLeftBox();
		setRightBox();
		setBottomBox();

		// Sets the sound and music toggle images from the current mute state before the player
		// touches them.
		if(!SoundPlayer.SoundMute)
		   {
			activate("sharedBackgroundLarge/rightBox/sharedToggleButtonSounds/leftGreyImage");
			deactivate("sharedBackgroundLarge/rightBox/sharedToggleButtonSounds/rightGreyImage");
		}
		else
		{
			deactivate("sharedBackgroundLarge/rightBox/sharedToggleButtonSounds/leftGreyImage");
			activate("sharedBackgroundLarge/rightBox/sharedToggleButtonSounds/rightGreyImage");
		}
		if(!RedshiftMusicPlayer.getInstance().MusicMute)
		{
			activate("sharedBackgroundLarge/rightBox/sharedToggleButtonMusic/leftGreyImage");
			deactivate("sharedBackgroundLarge/rightBox/sharedToggleButtonMusic/rightGreyImage");
		}
		else
		{
			deactivate("sharedBackgroundLarge/rightBox/sharedToggleButtonMusic/leftGreyImage");
			activate("sharedBackgroundLarge/rightBox/sharedToggleButtonMusic/rightGreyImage");
		}

		updateRiftInviteIndicator();

		setText("textModalVersion", Helpers.GetVersion());
		UIEventListener.Get(first("textModalVersion")).onClick += tapVersion;
	}

	private void updateRiftInviteIndicator()
	{
		if(Game.ME.riftInvites)
		{
			activate("sharedBackgroundLarge/rightBox/sharedToggleButtonRiftInvite/leftGreyImage");
			deactivate("sharedBackgroundLarge/rightBox/sharedToggleButtonRiftInvite/rightGreyImage");
		}
		else
		{
			deactivate("sharedBackgroundLarge/rightBox/sharedToggleButtonRiftInvite/leftGreyImage");
			activate("sharedBackgroundLarge/rightBox/sharedToggleButtonRiftInvite/rightGreyImage");
		}
	}

	private void tapVersion(GameObject g) {
		_vTaps++;
		// Acts only when the count is exactly 5. Further taps keep counting but never trigger
		// again for this instance, although `close` has already run by then.
		if (_vTaps == 5) {
			Game.CONTROLLER.modalLauncher.rift();
			this.close();
		}
	}

	private void setTopBox() {
		setText("textModalPlayerValue", Game.ME["users"][string.Empty]["name"], first("topBox"));
		setText("textModalUserValue", Game.ME.id, first("topBox"));
		setText("textModalPlayerTitleValue", Game.ME.title, first("topBox"));

		setButton(setPlayerTitle, first("editPlayerName"), "button");

		setupNameEditor();
	}

	private void setPlayerTitle() {
		// With no titles owned, the player gets a message instead of the title picker. The
		// picker's callback rewrites the title label after a change.
		if (Game.ME["titles"].count == 0) {
			Game.CONTROLLER.modalLauncher.basicMessage(Stringuistics.get("ModalSettings", "no_available_title"));
		} else {
			Game.CONTROLLER.modalLauncher.settingsTitle(delegate() {
				setText("textModalPlayerTitleValue", Game.ME.title, first("topBox"));
			});
		}
	}

	private void setupNameEditor() {
		nameEditor = new TextFieldEditor(first("textModalPlayerValue"), first("buttonEditName"));
		// Names of 4 to 20 characters are allowed. A name outside this range raises
		// `LENGTH_INVALID`, which shows a dialog with a single "Okay" button instead of sending
		// the name.
		nameEditor.lengthMax = 20;
		nameEditor.lengthMin = 4;
		nameEditor.SAVE_TEXT += delegate(string savedText) {
			Game.CONTROLLER.server.UserSetName(savedText, changeNameCallback);
		};
		nameEditor.LENGTH_INVALID += delegate(string savedText) {
			List<ModalGeneralButton> buttons = new List<ModalGeneralButton>();
			ModalGeneralButton okay = new ModalGeneralButton("Okay", null, "grey");
			buttons.Add(okay);

			Game.CONTROLLER.modalLauncher.general(Stringuistics.get("ModalSettings", "name_at_least_four_char"), buttons);
		};
	}
	
	private void changeNameCallback(ServerRequest req) {
		// A success message appears only for code 1. Any other code is ignored silently.
		if (Convert.ToInt32(req.parsed["code"]) == 1) {
			Game.CONTROLLER.modalLauncher.basicMessage(Stringuistics.get("ModalSettings", "name_saved", Game.ME.name));
		}
	}

	private void setLeftBox() {
		// Not connected to Facebook: a Kongregate build shows a "connected using Kongregate" text
		// and destroys the grey button, while other builds wire the button to the connect flow.
		// Already connected: the text is set and the button is destroyed.
		if (Config.PUBLISHING_SESSION.getConnectionState(PublishingEngine.AuthenticationPlatform.Facebook) == PublishingSession.ConnectedState.NotConnected) {
			if (Config.DISTRIBUTION_PLATFORM == PublishingEngine.DistributionPlatform.Kongregate) {
				string fbMessage = Stringuistics.get("ModalSettings", "connected_using_kongregate");
				setText("textModalFacebook", fbMessage);
				NGUITools.Destroy(first("sharedGreyButton", first("leftBox")));
			} else {
				setButton(connectToFacebookClick, first("leftBox"), "button");
			}
		} else {
			setText("textModalFacebook", Stringuistics.get("ModalSettings", "connect_fb"));
			NGUITools.Destroy(first("button", first("leftBox")));
		}
	}

	private void connectToFacebookClick() {
		// Closes this modal first, then starts a connection that uses only the Facebook platform.
		close();

		new PublishingEngine(facebookRequested, new List<PublishingEngine.AuthenticationPlatform>() { PublishingEngine.AuthenticationPlatform.Facebook });
	}

	private void facebookRequested(PublishingSession session) {
		// The new session replaces the global user id, auth and session. `Game.ME` is then
		// reloaded for that id, and after `GetMe` returns the game goes back to the last context.
		Config.USER_ID = session.userId;
		Config.AUTH = session.auth;
		Config.PUBLISHING_SESSION = session;
		
		Game.ME = Game.MODEL.get(Config.USER_ID, "user") as User;
		Game.CONTROLLER.server.GetMe(delegate(ServerRequest r) {
			Game.CONTROLLER.toLastContext();
		}, true);
	}

	private void setRightBox() {
		setButton(soundsClick, first("sharedToggleButtonSounds"), "button");
		setButton(musicClick, first("sharedToggleButtonMusic"), "button");
		setButton(riftInviteClick, first("sharedToggleButtonRiftInvite"), "button");


		setButton(changeLangClick, first("buttonChange", first("language")), "supportButton");
		string curLang = ServerBackedPlayerPrefs.GetString("curLang", string.Empty);
		// Finds the stored language code in the languages table and shows that language's local
		// name.
		string langName = TypeSelect.select("languages").where("code", curLang, "=").first().getString("local_name");
		setText("textLanguageValue", langName);

	}

	private void setBottomBox() {
		setButton(codeButtonClick, first("bottomBox"), "codeButton");
		setButton(faqButtonClick, first("bottomBox"), "faqButton");
		setButton(supportButtonClick, first("bottomBox"), "supportButton");
		setButton(encyclopediaButtonClick, first("bottomBox"), "encyclopediaButton");
		
		setButton(privacyClick, first("bottomBox"), "textModalPrivacy");
		setButton(serviceClick, first("bottomBox"), "textModalTerms");

		setButton(tapAutoBurn, null, "autoBurnButton");
		setButton(tapAutoSelect, null, "autoSelectButton");
	}
	
	private void codeButtonClick() {
		Game.CONTROLLER.modalLauncher.bonusCode();
	}
	
	private void changeLangClick() {
		Game.CONTROLLER.modalLauncher.settingsLanguage();
	}

	private void riftInviteClick()
	{
		// Stores the inverse of the current invite setting (1 or 0). The indicator is then redrawn
		// from `Game.ME.riftInvites`.
		ServerBackedPlayerPrefs.SetInt("riftInvites", Game.ME.riftInvites ? 0 : 1);
		updateRiftInviteIndicator();
	}

	private void soundsClick() {
		// Only the images and the stored "soundMute" value change here. Unlike `musicClick`, no
		// player flag is set directly.
		if(SoundPlayer.SoundMute)
		{
			activate("sharedBackgroundLarge/rightBox/sharedToggleButtonSounds/leftGreyImage");
			deactivate("sharedBackgroundLarge/rightBox/sharedToggleButtonSounds/rightGreyImage");
			ServerBackedPlayerPrefs.SetInt("soundMute", 0);
		}
		else
		{
			deactivate("sharedBackgroundLarge/rightBox/sharedToggleButtonSounds/leftGreyImage");
			activate("sharedBackgroundLarge/rightBox/sharedToggleButtonSounds/rightGreyImage");
			ServerBackedPlayerPrefs.SetInt("soundMute",1); 
		}
	}
	
	private void musicClick() {
		if(RedshiftMusicPlayer.getInstance().MusicMute)
		{
			activate("sharedBackgroundLarge/rightBox/sharedToggleButtonMusic/leftGreyImage");
			deactivate("sharedBackgroundLarge/rightBox/sharedToggleButtonMusic/rightGreyImage");
			ServerBackedPlayerPrefs.SetInt("musicMute", 0);
			// The music player's flag is set along with the stored pref, so music changes at once.
			RedshiftMusicPlayer.getInstance().MusicMute=false;
		}
		else
		{
			deactivate("sharedBackgroundLarge/rightBox/sharedToggleButtonMusic/leftGreyImage");
			activate("sharedBackgroundLarge/rightBox/sharedToggleButtonMusic/rightGreyImage");
			ServerBackedPlayerPrefs.SetInt("musicMute",1);
			RedshiftMusicPlayer.getInstance().MusicMute=true;
		}
	}

	
	private void faqButtonClick() {
		// Opens the URL stored in the `level_func` field of `level_functions` row 29. The privacy
		// and terms links below read rows 32 and 33 the same way.
		string url = TypeSelect.select("level_functions", 29)["level_func"] as string;
		Application.OpenURL(url);
	}
	
	private void supportButtonClick() {
		Game.CONTROLLER.modalLauncher.supportMessage();
		close();
	}
	
	private void encyclopediaButtonClick() {
		Game.CONTROLLER.modalLauncher.encyclopedia();
		close();
	}

	private void privacyClick() {
		string url = TypeSelect.select("level_functions", 32)["level_func"] as string;
		Application.OpenURL(url);
	}

	private void serviceClick() {
		string url = TypeSelect.select("level_functions", 33)["level_func"] as string;
		Application.OpenURL(url);
	}

	private void tapAutoBurn() {
		Game.CONTROLLER.modalLauncher.autoBurn();
		close();
	}

	private void tapAutoSelect() {
		Game.CONTROLLER.modalLauncher.inventoryUpgradeSettings();
		close();
	}

	public override void close() {
		base.close();
		// Saves the prefs after closing, which persists toggle and language changes made while the
		// modal was open.
		ServerBackedPlayerPrefs.Save();
	}
}
