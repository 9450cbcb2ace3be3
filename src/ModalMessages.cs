/*
 * Shows the player's inbox as a modal with three tabs: system messages that can carry a claimable
 * gift, and attack and defense battle logs. The constructor finds the shared tray, the tab objects
 * and the empty-state label, then opens the defense tab or the messages tab. switchTab is the
 * single entry point that repaints the tab sprites and rebuilds the tray for the chosen tab.
 * Battle-log entries become raid chicklets, and logChickletHelper fills in their stars, texts,
 * sort key and a nested tray of loot chicklets. Claiming a gift goes to the server, and the
 * messages tab is rebuilt when the reply arrives.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class ModalMessages : Modal {
	private Tab _tab;
	private GameObject _tray;
	bool _firstFill = true;
	/// <summary>
	/// Maps each tab to its tab object so setTabColors can recolour them all; it is filled in the
	/// constructor before the first switchTab.
	/// </summary>
	private Dictionary<Tab, GameObject> _tabs = new Dictionary<Tab, GameObject>();
	private GameObject _emptyText;
	private int _counter;

	/// <summary>
	/// Set while a gift claim is waiting for the server, and cleared in acceptGiftComplete.
	/// </summary>
	private bool _accepting;
	private bool _toDefense;

	private enum Tab {
		NONE,
		MESSAGES,
		ATTACK_LOG,
		DEFENSE_LOG
	}

	/// <summary>
	/// Turns a log row's "mode" value into a localized title; a mode that is not a key here makes
	/// the lookup in logChickletHelper throw.
	/// </summary>
	static public Dictionary<string, string> MODE_NAME_MAP = new Dictionary<string, string> () {
		{"fleetraid", Stringuistics.get("ModalMessages", "fleet_raid")},
		{"planetraid", Stringuistics.get("ModalMessages", "planet_raid")},
		{"baseraid", Stringuistics.get("ModalMessages", "base_raid")},
		{"advancedbattle", Stringuistics.get("ModalMessages", "advanced_battle")}
	};

	public ModalMessages (bool toDefense = false) {
		_firstFill = true;
		_toDefense = toDefense;

		createVisual ();
		_tray = first ("sharedTrayV");
		_tabs [Tab.MESSAGES] = first ("tab_messages");
		_tabs [Tab.DEFENSE_LOG] = first ("tab_defense");
		_tabs [Tab.ATTACK_LOG] = first ("tab_attack");
		_emptyText = first ("textModalEmpty");
		// The tray and tab objects must be looked up before fill, because switchTab paints and
		// fills them right away.
		fill ();
	}

	private void fill () {
		if (_toDefense) {
			switchTab (Tab.DEFENSE_LOG);
		} else {
			switchTab (Tab.MESSAGES);
		}

		// Tab buttons are wired only on the first fill, so a later fill does not add their
		// handlers a second time.
		if (_firstFill) {
			linkTabButtons ();
		}
		_firstFill = false;
	}

	private void fillMessages () {
		trayClear (_tray, true);
		// Picks the system messages whose window is open now, with a start time before the server
		// time and an end time after it.
		TypeTable messages = TypeSelect
			.select("system_messages")
			.where("time", ServerTime.get(), "<")
			.where("end_time", ServerTime.get(), ">");

		if (messages.getCount () == 0) {
			_emptyText.SetActive(true);
			setText("emptyText", Stringuistics.get ("ModalMessages", "no_current_message"));
		} else {
			_emptyText.SetActive(false);
		}

		tray2CreateChicklets (messages, "chickletSystemMessage", fillChickletSystemMessage, _tray);

		if (messages.getCount () == 0) {
			setText("emptyText", Stringuistics.get ("ModalMessages", "no_current_message"));
		}
		fixSubPanels ();
		trayFix (_tray);
	}

	#region attacklog

	private void fillAttackLog() {
		trayClear (_tray, true);
		if (Game.ME ["log_offense"].count == 0) {
			_emptyText.SetActive(true);
			setText("emptyText", Stringuistics.get ("ModalMessages", "no_current_attack_message"));
		} else {
			_emptyText.SetActive(false);
		}
		List<ParadigmRow> rowsOffense = Game.ME ["log_offense"].sort("time", true);
		List<ParadigmRow> rowsReduced = new List<ParadigmRow> ();
		// Shows at most 30 rows, taken from the front of the log after it is sorted by time.
		for (int i = 0; i < 30 && i < rowsOffense.Count; i++) {
			ParadigmRow row = rowsOffense [i];
			rowsReduced.Add (row);
		}
		tray2CreateChicklets (rowsReduced, "chickletMessagesRaid", populateAttackChicklet, _tray);

		if (Game.ME ["log_offense"].count == 0) {
			setText("emptyText", Stringuistics.get ("ModalMessages", "no_current_attack_message"));
		}
		fixSubPanels ();
		trayFix (_tray);
		// Unlike the messages tab, both log tabs also call trayLift after trayFix.
		trayLift (_tray);
	}

	#endregion attacklog

	#region defenselog

	private void fillDefenseLog() {
		trayClear (_tray, true);
		if (Game.ME ["log_defense"].count == 0) {
			_emptyText.SetActive(true);
			setText("textModalEmpty", Stringuistics.get ("ModalMessages", "no_current_defense_message"));
		} else {
			_emptyText.SetActive(false);
		}
		List<ParadigmRow> rowsDefense = Game.ME ["log_defense"].sort("time", true);
		List<ParadigmRow> rowsReduced = new List<ParadigmRow> ();
		for (int i = 0; i < 30 && i < rowsDefense.Count; i++) {
			ParadigmRow row = rowsDefense [i];
			rowsReduced.Add (row);
		}
		tray2CreateChicklets (rowsReduced, "chickletMessagesRaid", populateDefenseChicklet, _tray);
		if (Game.ME ["log_defense"].count == 0) {
			setText("textModalEmpty", Stringuistics.get ("ModalMessages", "no_current_defense_message"));
		}
		fixSubPanels ();
		trayFix (_tray);
		trayLift (_tray);
	}

	private void populateDefenseChicklet (GameObject chicklet, ParadigmRow row) {
		GameObject background = first ("background", chicklet);
		int stars = System.Convert.ToInt32 (row ["stars"]);
		// The defense log reads stars the other way round from the attack log: zero stars is shown
		// as victory and any other count as defeat.
		if (stars == 0) {
			setText("victoryTitle", Stringuistics.get ("ModalMessages", "victory"), background);
		} else {
			setText("victoryTitle", Stringuistics.get ("ModalMessages", "defeat"), background);
		}
		logChickletHelper (stars, chicklet, row);
		tray2DeclareCollidable (_tray, first ("sharedTrayH", chicklet));

	}

	#endregion defenselog

	private void populateAttackChicklet (GameObject chicklet, ParadigmRow row) {
		GameObject background = first ("background", chicklet);
		int stars = System.Convert.ToInt32 (row ["stars"]);
		if (stars >= 1) {
			setText("victoryTitle", Stringuistics.get ("ModalMessages", "victory"), background);
		} else {
			setText("victoryTitle", Stringuistics.get ("ModalMessages", "defeat"), background);
		}
		logChickletHelper (stars, chicklet, row);
		tray2DeclareCollidable (_tray, first ("sharedTrayH", chicklet));
	}

	private void fillChickletSystemMessage(GameObject chicklet, Dictionary<string, object> message) {
		Dropper reward = new Dropper(System.Convert.ToString(message["reward"]));
		// A gift counts as claimed when the player's system_messages set already has a row with
		// this message's id.
		bool claimed = Game.ME ["system_messages"][System.Convert.ToInt32(message["id"])] != null;
		setText("description", message["message"], chicklet);
		// Only the first reward of the Dropper is shown, as its amount and its icon.
		setText("iconText", "x" + reward.getAmount(0), chicklet);

		object[] atlasAndSprite = reward.atlasAndSprite;

		setAtlasAndSprite (atlasAndSprite, first ("icon", chicklet));

		if (claimed) {
			// A claimed message loses its claim button; an unclaimed one loses the "claimed"
			// marker and gets a button that calls acceptGift.
			Object.Destroy (first ("sharedGreyButton", chicklet));
		} else {
			setButton (() => acceptGift (message), chicklet, "sharedGreyButton");
			Object.Destroy (first ("claimed", chicklet));
		}

		string link = System.Convert.ToString (message ["url"]);
		string linkText = System.Convert.ToString (message ["url_text"]);
		// With an empty url the link button is destroyed; otherwise it shows url_text and opens
		// the url.
		if (link == string.Empty) {
			NGUITools.Destroy (first ("linkButton", chicklet));
		} else {
			setText ("text", linkText, first ("linkButton", chicklet));
			setButton (() => Helpers.OpenURL (link), first ("linkButton", chicklet), "button");
		}

		// The name works as a sort key: claimed messages all get "1", and unclaimed ones get "0_"
		// followed by their start time.
		chicklet.name = claimed ? "1" : "0_" + System.Convert.ToString(message ["time"]);
	}

	private void switchTab (Tab t) {
		// Picking the tab that is already open does nothing. _tab starts as NONE, the enum's
		// default, so the first call from fill always fills a tab.
		if (_tab == t) {
			return;
		}
		_tab = t;
		setTabColors ();
		if (_tab == Tab.MESSAGES) {
			fillMessages ();
		} else if (_tab == Tab.ATTACK_LOG) {
			fillAttackLog ();
		} else if (_tab == Tab.DEFENSE_LOG) {
			fillDefenseLog ();
		}
	}

	private void acceptGift (Dictionary<string, object> message) {
		_accepting = true;
		int id = System.Convert.ToInt32 (message ["id"]);
		// The server reply comes to acceptGiftComplete, and the analytics event records the
		// message id as its type.
		Game.CONTROLLER.server.MessageAcceptGift (id, acceptGiftComplete);
		PublishingAnalyticsEvent.withName("System Message Claimed")
			.withAttribute("type", id)
			.submit();
	}

	private void acceptGiftComplete (ServerRequest s) {
		_accepting = false;
		// The list is rebuilt only if the player is still on the messages tab when the reply
		// arrives, so the claim shows as done.
		if (_tab == Tab.MESSAGES) {
			fillMessages ();
		}
	}

	private void setTabColors() {
		foreach (KeyValuePair<Tab, GameObject> kvp in _tabs) {
			// The selected tab gets the dark sprite and every other tab the medium one.
			kvp.Value.GetComponentInChildren<UIButton>().normalSprite = kvp.Key == _tab ? "tabDarkBlue" : "tabMedBlue";
		}
	}

	private void linkTabButtons () {
		setButton (() => switchTab (Tab.MESSAGES), _visual, "tab_messages");
		setButton (() => switchTab (Tab.ATTACK_LOG), _visual, "tab_attack");
		setButton (() => switchTab (Tab.DEFENSE_LOG), _visual, "tab_defense");
	}

	#region gift

	private void logChickletHelper (int stars, GameObject chicklet, ParadigmRow row) {
		GameObject background = first ("background", chicklet);
		fillStar (stars, background);

		bool offense = false;
		// A row counts as offense when it belongs to the player's log_offense set; any other row
		// is treated as defense.
		if (row.rowSet == Game.ME ["log_offense"]) {
			offense = true;
		} 
		// "percent" is a fraction. For example, 0.756 becomes 75.6, which Convert.ToInt32 rounds
		// to 76 for the damage text.
		float damageCent = System.Convert.ToSingle (row ["percent"]) * 100f;
		int damageCentInt = System.Convert.ToInt32 (damageCent);
		string damage = Stringuistics.get ("ModalMessages", "damage", System.Convert.ToString(damageCentInt));

		setText ("damageText", damage, background);
		if (offense) {
			setText ("title", Stringuistics.get ("ModalMessages", "attack", System.Convert.ToString (MODE_NAME_MAP [row.getString ("mode")])), background);
		} else {
			setText ("title", Stringuistics.get ("ModalMessages", "attack", System.Convert.ToString (MODE_NAME_MAP [row.getString ("mode")])), background);
		}
		string attacker = System.Convert.ToString (row ["attacker"]);
		string defender = System.Convert.ToString (row ["defender"]);
		// Attacker and defender are JSON strings. If a string does not parse to an object, or has
		// no "name", the localized "opponent" word is shown.
		IDictionary attackerJson = MiniJSON.Json.Deserialize (attacker) as Dictionary<string, object>;
		IDictionary defenderJson = MiniJSON.Json.Deserialize (defender) as Dictionary<string, object>;
		string opponent = Stringuistics.get ("ModalMessages", "attacked_to") + (defenderJson != null && defenderJson.Contains("name") ? System.Convert.ToString (defenderJson ["name"]) : Stringuistics.get ("ModalMessages", "opponent"));
		if (!offense) {
			opponent = Stringuistics.get ("ModalMessages", "attacked_by") + (attackerJson != null && attackerJson.Contains ("name") ? System.Convert.ToString(attackerJson ["name"]) : Stringuistics.get ("ModalMessages", "opponent"));
		}
		setText ("opponentText", opponent, background);
		string losses = Stringuistics.get("ModalMessages", "you_lost");
		if (offense) {
			losses = Stringuistics.get ("ModalMessages", "you_won");
		}
		setText ("lossesText", losses, chicklet);
		float timeAgoNum = ServerTime.get () - System.Convert.ToSingle (row ["time"]);

		string timeAgo = Stringuistics.get ("ModalMessages", "time_ago", Helpers.TimeToHuman(timeAgoNum, 2));
		setText ("timeText", timeAgo, background);
		// Builds a 12-digit name that falls as the time rises, so later battles get smaller names.
		// For example, time 1000000000 gives "008999999999".
		chicklet.name = (9999999999 - row.getInt ("time")).ToString ().PadLeft(12, '0');
		string rewardResources = System.Convert.ToString (row ["loot"]);
		// "loot" is a JSON object of currency id to amount. If it does not parse to an object, the
		// chicklet gets no reward icons.
		Dictionary<string, object> rewards = MiniJSON.Json.Deserialize (rewardResources) as Dictionary<string, object>;
		if (rewards == null) {
			return;
		}

		GameObject tray = first ("sharedTrayH", chicklet);
		List<Dictionary<string, object>> trayData = new List<Dictionary<string, object>> ();
		// Each loot pair is put in its own one-entry dictionary, so each currency gets its own
		// reward chicklet.
		foreach (KeyValuePair<string, object> pair in rewards) {
			Dictionary<string, object> subdata = new Dictionary<string, object> ();
			subdata.Add (pair.Key, pair.Value);
			trayData.Add (subdata);
		}
		tray2CreateChicklets (trayData, "chickletMessageReward", populateResourceChicklet, tray);

	}

	private void populateResourceChicklet (GameObject chicklet, Dictionary<string, object> currency) {
		// Expects a single entry whose key is a currency type id and whose value is the amount;
		// with more entries, the last one would overwrite the icon and text.
		foreach (KeyValuePair<string, object> kvp in currency) {
			int currencyTypeId = System.Convert.ToInt32 (kvp.Key);
			int currencyAmount = System.Convert.ToInt32 (kvp.Value);
			setImage ("icon", currencyIcon (currencyTypeId), chicklet, false);
			setText ("iconText", currencyAmount, chicklet);
		}
	}

	#endregion gift

	private void fillStar (int stars, GameObject background) {
		GameObject smallStarGrid = first ("smallStarGrid", background);
		GameObject left = first ("starLeft", smallStarGrid);
		GameObject right = first ("starRight", smallStarGrid);
		GameObject mid = first ("starMid", smallStarGrid);
		// All three stars are reset to the empty sprite first, so any count other than 1, 2 or 3
		// shows no filled star.
		left.GetComponent<UISprite> ().spriteName = "starSmallInset";
		mid.GetComponent<UISprite> ().spriteName = "starSmallInset";
		right.GetComponent<UISprite> ().spriteName = "starSmallInset";
		if (stars == 0) {
			return;
		} else if (stars == 1) {
			left.GetComponent<UISprite> ().spriteName = "starSmall";
		} else if (stars == 2) {
			left.GetComponent<UISprite> ().spriteName = "starSmall";
			mid.GetComponent<UISprite> ().spriteName = "starSmall";
		} else if (stars == 3) {
			left.GetComponent<UISprite> ().spriteName = "starSmall";
			mid.GetComponent<UISprite> ().spriteName = "starSmall";
			right.GetComponent<UISprite> ().spriteName = "starSmall";
		}
	}
}
