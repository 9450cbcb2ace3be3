/*
 * Runs the start-up chain that signs the player in and loads game data before play begins. A
 * static flag makes the full chain run on the first construction only; later constructions go
 * straight to readyToPlay unless Reinitialize resets the flag. Each step starts in the previous
 * step's callback: authentication, then type data, which sets up the user model, monitors,
 * purchases, ratings, the load analytics event and language, then Stringuistics, whose completion
 * requests user data. That final reply starts ads, synced prefs, analytics and achievements, and
 * only then calls readyToPlay.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class BootStrap
{
	/// <summary>
	/// Shared by every instance, so the first constructor call flips it and later calls skip
	/// authentication.
	/// </summary>
	static bool _FIRST_RUN = true;

	public BootStrap() {
		begin();
	}

	private void begin() {
		if (_FIRST_RUN == true) {
			_FIRST_RUN = false;

			if (Config.isBigScreen) {
				// The big-screen UI height is applied once, on the first run only.
				GameObject.Find("UI Root").GetComponent<UIRoot>().manualHeight = 2000;
			}

			authenticate();
		}
		else {
			readyToPlay();
		}
	}

	/// <summary>
	/// Makes the next BootStrap construction run the full authentication and loading chain again.
	/// </summary>
	public static void Reinitialize() {
		_FIRST_RUN = true;
	}
	
	// PublishingEngine
	private void authenticate() {
		new PublishingEngine(authDone, null, noAuths);
	}
	/// <summary>
	/// Shown when authentication fails; its LOGIN button calls authenticate again, so the chain
	/// cannot continue until sign-in succeeds.
	/// </summary>
	private void noAuths() {
		List<ModalGeneralButton> buttons = new List<ModalGeneralButton> ();
		buttons.Add (new ModalGeneralButton ("LOGIN", authenticate, "orange"));
		Game.CONTROLLER.modalLauncher.general ("You must login to play Redshift.", buttons);
	}
	/// <summary>
	/// Stores the session in Config before type data is requested; typesDone later overwrites
	/// USER_ID with the server's value.
	/// </summary>
	private void authDone(PublishingSession session) {
		Config.USER_ID = session.userId;
		Config.AUTH = session.auth;
		Config.PUBLISHING_SESSION = session;

		getTypes();
	}

	// TypeDataLoader
	private void getTypes() {
		new TypeDataLoader(typesDone);
	}
	/// <summary>
	/// The user model is looked up with the corrected id, so the monitors, purchase and ratings
	/// setup all come after that lookup.
	/// </summary>
	private void typesDone(ServerRequest s) {
		// this is necessary because the id in the server request is different
		// than the id in TypeDataLoader (xxx_facebook vs facebook)
		Config.USER_ID = System.Convert.ToString(s.parsed["me"]);
		PublishingAnalytics.setUserId(Config.USER_ID);

		// cache the User model
		Game.ME = Game.MODEL.get(Config.USER_ID, "user") as User;
		new FleetPowerMonitor ();
		new BasePowerMonitor ();

		PublishingIAP.Start (
			IAPMessages.loadingOn,
			IAPMessages.loadingOff,
			IAPMessages.busy,
			IAPMessages.disabled,
			IAPMessages.notReady,
			IAPMessages.notBilled,
			IAPMessages.pending,
			IAPMessages.thankYou
		);

		PublishingRatings.Start (
			RatingsWrapper.promptForRating,
			RatingsWrapper.externalPrompt,
			RatingsWrapper.showSimple,
			RatingsWrapper.ratingMade
		);

		// Load time is the span from Game.LOAD_EVENT_START to the arrival of type data, in
		// milliseconds, sent with each platform's connection state and the connection count.
		TimeSpan duration = DateTime.Now - Game.LOAD_EVENT_START;
		Game.LOAD_EVENT.withMetric ("load time", duration.TotalMilliseconds);
		Game.LOAD_EVENT.withAttribute ("auth_facebook", Config.PUBLISHING_SESSION.getConnectionState (PublishingEngine.AuthenticationPlatform.Facebook));
		Game.LOAD_EVENT.withAttribute ("auth_kongregate", Config.PUBLISHING_SESSION.getConnectionState (PublishingEngine.AuthenticationPlatform.Kongregate));
		Game.LOAD_EVENT.withAttribute ("auth_gamecenter", Config.PUBLISHING_SESSION.getConnectionState (PublishingEngine.AuthenticationPlatform.GameCenter));
		Game.LOAD_EVENT.withAttribute ("auth_googleplay", Config.PUBLISHING_SESSION.getConnectionState (PublishingEngine.AuthenticationPlatform.GooglePlayGameServices));
		Game.LOAD_EVENT.withAttribute ("auth_deviceid", Config.PUBLISHING_SESSION.getConnectionState (PublishingEngine.AuthenticationPlatform.DeviceID));
		Game.LOAD_EVENT.withMetric ("authentications", Config.PUBLISHING_SESSION.connections);
		Game.LOAD_EVENT.withMarketingEventFlag ();
		Game.LOAD_EVENT.submit();

		// getLanguage finishes synchronously, so curLang is settled before strings start loading;
		// getStrings continues the chain.
		getLanguage();
		getStrings();
	}

	// Language
	private void getLanguage() {
		// For example, a stored "fr" that is inactive, together with an unsupported system
		// language, gets replaced by "en"; a stored active code is kept even if the system
		// language differs.
		string lang = "en";
		TypeTable allLangs = TypeSelect.select("languages");

		// get current system language and see if it is supported
		TypeRow<string, object> currentLang = allLangs.where("unity_name", Application.systemLanguage.ToString()).where("status", "active").first(); // make sure it's active
		if (currentLang != null) {
			lang = currentLang.getString ("code");
		}

		// either no language stored to phone or the language is not active -  we pick ish
		string curLang = ServerBackedPlayerPrefs.GetString ("curLang", string.Empty);
		TypeRow<string, object> storedLanguage = allLangs.where("code", curLang).where("status", "active").first();
		if (curLang.Equals (string.Empty) || storedLanguage == null) {
			ServerBackedPlayerPrefs.SetString ("curLang", lang);
		}
	}

	// Stringuistics
	private void getStrings() {
		// When strings are ready, Stringuistics calls getMe, the next link in the chain.
		Stringuistics.Initiate("https://stringuistics.io/api/2/YOUR_STRINGUISTICS_KEY/", getMe);
	}

	// User data call
	private void getMe() {
		Game.CONTROLLER.server.GetMe(getMeDone, true);
	}
	private void getMeDone(ServerRequest s) {
		VideoAds.initialize();

		ServerBackedPlayerPrefs.Sync ();

		// The loading object is removed only if present, and push listening starts only in that
		// case.
		Transform t = GameObject.Find ("UI Root").transform.Find ("loadingThing");
		if (t != null) {
			UnityEngine.Object.Destroy (t.gameObject);
			PushListener.start ();
		}
		
		AnalyticsWrapper.Init();
		AnalyticsWrapper.SetUserId(Game.ME.id);
		new StatTracker();

		Helpers.updateAchCache(null, true);

		PublishingAchievements.start (
			Game.ME.scanAchievement,
			Game.ME.earnedAchievement,
			Game.ME.setAchievementListeners,
			Game.CONTROLLER.tutorialManager.doneTutorials(),
			60
		);

		readyToPlay();
	}

	/// <summary>
	/// Runs on every construction; navigation happens only once the user has stars in sector 1. An
	/// alliance target without an alliance (null or id 0) is replaced by the fleet context, as is a
	/// missing stored context.
	/// </summary>
	private void readyToPlay() {
		Game.CONTROLLER.tutorialManager.run();
		detectWebGlMessage();
		
		if (Game.ME.sectorStars(1) > 0) {
			if (PlayerPrefs.HasKey("lastRequestedContext")) {
				Context.CONTEXT_MODE goTo = Context.getContextModeById(PlayerPrefs.GetInt("lastRequestedContext"));
				if (goTo == Context.CONTEXT_MODE.ALLIANCE && (Game.ME.alliance == null || Convert.ToInt32(Game.ME.alliance.id) == 0)) {
					Game.CONTROLLER.toContext(Context.CONTEXT_MODE.FLEET);
					return;
				}
				Game.CONTROLLER.toLastContext();
			}
			else {
				Game.CONTROLLER.toContext(Context.CONTEXT_MODE.FLEET);
			}
		}
	}

	/// <summary>
	/// On WebGL, a non-empty level_func text from that level_functions row is shown in the message
	/// label; on any other platform, or when the row or text is missing, the label object is
	/// destroyed.
	/// </summary>
	private void detectWebGlMessage() {
		if (Application.platform == RuntimePlatform.WebGLPlayer) {
			TypeRow<string, object> lf = TypeSelect.select ("level_functions", 107);
			if (lf != null) {
				string message = lf.getString ("level_func", true);

				if (message != string.Empty) {
					GameObject g = GameObject.Find("webGlMessage");
					g.GetComponent<UILabel>().text = message;
					return;
				}
			}
		}

		UnityEngine.Object.Destroy (GameObject.Find ("webGlMessage"));
	}

	/// <summary>
	/// Starts a fleet raid with the user's fleets row 1 and sector 1.
	/// </summary>
	private void toSector1() {
		Game.CONTROLLER.toContext(Context.CONTEXT_MODE.FLEETRAID, Game.ME["fleets"][1], 1);
	}
}
