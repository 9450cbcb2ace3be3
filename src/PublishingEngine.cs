using UnityEngine;
using System;
using System.Collections.Generic;
using Facebook.Unity;

/// <summary>
/// Class than engages the user in a series of necessary authentication processes
/// per distribution platform (Kongregate, Android, Facebook, Apple, Web, etc).
/// 
/// Example: 
/// 
/// new PublishingEngine(this, delegate(PublishingSession ActiveSession){
///     // Session is prepared
/// });
/// </summary>
public class PublishingEngine
{
    #region Reusable Enums

    /// <summary>
    /// Specific set of round robin authentication platforms.
    /// </summary>
    public enum AuthenticationPlatform
    {
        Facebook,
        Kongregate,
        GameCenter,
        GooglePlayGameServices,
        DeviceID
    }

    /// <summary>
    /// Defines a general set of platforms that the game gets published to.
    /// </summary>
    public enum DistributionPlatform
    {
        FacebookCanvas,     // Web
        Kongregate,         // Web + SWF
        GooglePlay,         // Android
        AppleAppStore,      // iOS
        WindowsPhoneStore,  // Windows Phone
        BlackBerryAppWorld, // BlackBerry
        AmazonAppstore,     // Android + HTML5
        ChromeWebStore,     // WebGL
        WebGL,
        WebPlayer,
        Dev
    }

    /// <summary>
    /// Defines a general set of hardware platforms that will have different ways of handling push notifications.
    /// </summary>
    public enum HardwarePlatform
    {
        WebPlayer, // Flash or Unity
        iOS, // Apple
        Android, // Android
        WindowsPhone, // Windows Phone
        BlackBerry            // BlackBerry
    }

	#region Aliasing

    /// <summary>
    /// Gets the current session that was processed in this publishing process.
    /// </summary>
    public static PublishingSession CurrentSession;

    /// <summary>
    /// Shared Unity callback hook
    /// </summary>
    public static GameObject Receiver;

    #endregion


    #endregion

    #region Distribution Processing

    /// <summary>
    /// Map of distribution to hardware platforms.
    /// </summary>
    public static Dictionary <DistributionPlatform, HardwarePlatform> distributionHardwareMap =
        new Dictionary <DistributionPlatform, HardwarePlatform> () {
        { DistributionPlatform.FacebookCanvas, HardwarePlatform.WebPlayer },
        { DistributionPlatform.Kongregate, HardwarePlatform.WebPlayer },
        { DistributionPlatform.GooglePlay, HardwarePlatform.Android },
        { DistributionPlatform.AppleAppStore, HardwarePlatform.iOS },
        { DistributionPlatform.WindowsPhoneStore, HardwarePlatform.WindowsPhone },
        { DistributionPlatform.BlackBerryAppWorld, HardwarePlatform.BlackBerry },
        { DistributionPlatform.AmazonAppstore, HardwarePlatform.Android },
        { DistributionPlatform.ChromeWebStore, HardwarePlatform.WebPlayer },
        { DistributionPlatform.WebGL, HardwarePlatform.Android },
        { DistributionPlatform.WebPlayer, HardwarePlatform.WebPlayer },
        { DistributionPlatform.Dev, HardwarePlatform.Android },
    };

    /// <summary>
    /// Map of distribution to authentication sub processes.
    /// </summary>
    public static Dictionary <DistributionPlatform, List<AuthenticationPlatform>> authenticationPriorities =
        new Dictionary <DistributionPlatform, List<AuthenticationPlatform>> () {
        { DistributionPlatform.FacebookCanvas, new List<AuthenticationPlatform>() { AuthenticationPlatform.Facebook } },
        { DistributionPlatform.Kongregate, new List<AuthenticationPlatform>() { AuthenticationPlatform.Kongregate } },
        { DistributionPlatform.GooglePlay, new List<AuthenticationPlatform>() { AuthenticationPlatform.Facebook, AuthenticationPlatform.GooglePlayGameServices, AuthenticationPlatform.DeviceID } },
        { DistributionPlatform.AppleAppStore, new List<AuthenticationPlatform>() { AuthenticationPlatform.Facebook, AuthenticationPlatform.GameCenter, AuthenticationPlatform.DeviceID} },
        { DistributionPlatform.WindowsPhoneStore, new List<AuthenticationPlatform>() { AuthenticationPlatform.Facebook, AuthenticationPlatform.DeviceID } },
        { DistributionPlatform.BlackBerryAppWorld, new List<AuthenticationPlatform>() { AuthenticationPlatform.Facebook, AuthenticationPlatform.DeviceID } },
        { DistributionPlatform.AmazonAppstore, new List<AuthenticationPlatform>() { AuthenticationPlatform.Facebook, AuthenticationPlatform.DeviceID } },
        { DistributionPlatform.ChromeWebStore, new List<AuthenticationPlatform>() { AuthenticationPlatform.GooglePlayGameServices } },
        { DistributionPlatform.Dev, new List<AuthenticationPlatform>() { AuthenticationPlatform.DeviceID } }
    };

    /// <summary>
    /// Certain platforms request immediate, interactive authorization, like GameCenter.
    /// </summary>
    public static Dictionary <DistributionPlatform, List<AuthenticationPlatform>> authenticationPromptingDefaults =
        new Dictionary <DistributionPlatform, List<AuthenticationPlatform>> () {
        { DistributionPlatform.FacebookCanvas, new List<AuthenticationPlatform>() { AuthenticationPlatform.Facebook } },
        { DistributionPlatform.Kongregate, new List<AuthenticationPlatform>() { AuthenticationPlatform.Kongregate } },
        { DistributionPlatform.GooglePlay, new List<AuthenticationPlatform>() { AuthenticationPlatform.GooglePlayGameServices } },
        { DistributionPlatform.AppleAppStore, new List<AuthenticationPlatform>() { AuthenticationPlatform.GameCenter } },
        { DistributionPlatform.WindowsPhoneStore, new List<AuthenticationPlatform>() { AuthenticationPlatform.Facebook } },
        { DistributionPlatform.BlackBerryAppWorld, new List<AuthenticationPlatform>() { AuthenticationPlatform.Facebook } },
        { DistributionPlatform.AmazonAppstore, new List<AuthenticationPlatform>() },
        { DistributionPlatform.ChromeWebStore, new List<AuthenticationPlatform>() { AuthenticationPlatform.GooglePlayGameServices } },
        { DistributionPlatform.Dev, new List<AuthenticationPlatform>() }
    };
	#endregion

    #region Instanced Variabales

	public PublishingEngine(Action<PublishingSession> callback,
	                        List<AuthenticationPlatform> promptFor=null,
	                        Action noAuthentications=null){

        // The receiver object is shared by every engine instance and created only once.
        if (Receiver == null) {
            Receiver = new GameObject ("PublishingReceiver");
            Receiver.AddComponent<PublishingReceiver> ();
        }

		_callback = callback;
        // Both lookups throw KeyNotFoundException for a platform missing from the maps, such as
        // WebGL or WebPlayer.
        _promptFor = promptFor == null ? 
            authenticationPromptingDefaults[Config.DISTRIBUTION_PLATFORM]
            : promptFor;
		_authenticationPlatforms = authenticationPriorities [Config.DISTRIBUTION_PLATFORM];
		_noAuthentications = noAuthentications;
		// Authentication starts right away in the constructor, so the callbacks may fire before
		// the caller has stored this instance.
		authNext ();

	}

    #endregion

    #region Distribution Detection

    /// <summary>
    /// Detects the distribution platform based on global game variables.
    /// </summary>
    /// <returns>The distribution platform.</returns>
    public static DistributionPlatform DetectDistributionPlatform ()
    {
        if (Application.platform == RuntimePlatform.Android)
            return DistributionPlatform.GooglePlay;
        if (Application.platform == RuntimePlatform.IPhonePlayer)
            return DistributionPlatform.AppleAppStore;
        if (Application.platform == RuntimePlatform.WebGLPlayer) {
            // WebGL, detect if it's Kongregate instead
            string[] urlParams = Application.absoluteURL.Split ('?');
            if (urlParams.Length >= 2 && urlParams [1].Contains ("kongregate")) {
                return DistributionPlatform.Kongregate;
            }

            return DistributionPlatform.FacebookCanvas;
        }

        // Dev
        return DistributionPlatform.Dev;
    }

    /// <summary>
    /// Gets the hardware platform for the distribution platform of the current build.
    /// </summary>
    /// <value>The current hardware platform.</value>
    public static HardwarePlatform currentHardwarePlatform {
        get {
            return distributionHardwareMap [Config.DISTRIBUTION_PLATFORM];
        }
    }
    #endregion

    #region Authentication

    /// <summary>
    /// Tracker for individual authentication states.
    /// </summary>
    Dictionary<AuthenticationPlatform, AuthenicationState> _authenticationStates = 
        new Dictionary<AuthenticationPlatform, AuthenicationState>();


    Action<PublishingSession> _callback; // Full callback, once the session is 'fully' ready
    List<AuthenticationPlatform> _promptFor; // When authenticating, forcefully prompt user if possible
    List<AuthenticationPlatform> _authenticationPlatforms; // Which authentication platforms to check
    int _authIndex = 0; // Round robin authentication cursor
    Action _noAuthentications; // Forward session request error if no authentication methods succeed


    /// <summary>
    /// Go to the next authentication platform. If there are no auth platforms left,
    /// process the collected information and pass it back.
    /// </summary>
    void authNext(){

		// Each platform is tried in list order, and each handler must call authNext exactly once,
		// or the chain stalls or skips a platform.
		if (_authIndex < _authenticationPlatforms.Count) {
            _authIndex += 1;
            // A fresh state is stored before authFor, because the handlers read it from the
            // dictionary.
            _authenticationStates [_authenticationPlatforms [_authIndex - 1]] 
                = new AuthenicationState ();
            authFor (_authenticationPlatforms [_authIndex - 1]);
		} else {
			// No more platforms available
			authDone();
		}
	}

    /// <summary>
    /// According to an authentication platform enum, initiate the correct authentication process.
    /// </summary>
    /// <param name="a">The authentication platform.</param>
    void authFor(AuthenticationPlatform a){
		if(a == AuthenticationPlatform.Facebook){
			facebook_auth();
		} else if(a == AuthenticationPlatform.GooglePlayGameServices){
			gpgs_auth();
		} else if(a == AuthenticationPlatform.DeviceID){
			did_auth();
		} else if(a == AuthenticationPlatform.Kongregate){
			kong_auth();
		} else if(a == AuthenticationPlatform.GameCenter){
		}
	}


    /// <summary>
    /// Callback for when all authentications have completed. 
    /// Uploads proof of successful authentication with a unique session key.
    /// </summary>
    void authDone(){

        bool sessionValid = false;
        Dictionary<string, object> authData = new Dictionary <string, object> ();

        // One logged-in platform is enough to make the session valid; states that are not logged
        // in are still sent, flagged with 0.
        foreach (KeyValuePair<AuthenticationPlatform, AuthenicationState> authPair in _authenticationStates) {

            if(authPair.Value.isLoggedIn){
                sessionValid = true;
            }

            authData [authPair.Key.ToString ()] = authPair.Value.asDictionary ();
        }

        string json = MiniJSON.Json.Serialize (authData);
        string encoded = Helpers.Base64Encode (json);

        if (sessionValid) {
            // The request is only built here; its callback carries on the flow.
            ServerRequest r = new ServerRequest (string.Empty, authServerCallback, new Dictionary<string, string>() {
            { "payload", encoded } }, Config.AUTH_ENDPOINT, false, true);
        } else {
            // No valid sessions
            if (_noAuthentications != null) {
                _noAuthentications.Invoke();
            }
        }
    }

    /// <summary>
    /// Callback for when we receive information from the AUTH server regarding
    /// the onboard process.
    /// </summary>
    /// <param name="r">A reference to the request instance.</param>
    void authServerCallback(ServerRequest r){

        // The server can still reject the session even when a platform on this side is logged in.
        if (r.parsed.ContainsKey ("no_auths") && Convert.ToInt32 (r.parsed ["no_auths"]) == 1) {
            if (_noAuthentications != null) {
                _noAuthentications.Invoke ();
            }
        } else {
            PublishingSession session = new PublishingSession (r.parsed);
            PublishingEngine.CurrentSession = session;
            _callback.Invoke (session);

            // KEY ONBOARD
            PublishingEngineKeyTracker tracker = new PublishingEngineKeyTracker ();
        }



    }

    #endregion

    #region Kongregate

    /// <summary>
    /// Initiates the Kongregate auth process. Requests the user's session token from
    /// the Kongregate API bridge (for Flash+Unity)
    /// </summary>
    void kong_auth ()
    {
        PublishingReceiver.KongregateLoginListener = kong_authCallback;

        Application.ExternalCall ("sendKongregateAuth");
    }

    void kong_authCallback (Dictionary<string, object> login)
    {
        AuthenicationState s = _authenticationStates[AuthenticationPlatform.Kongregate];
        s.isLoggedIn = true;
        // A missing "userId" or "token" key throws here; a value that is not a string becomes
        // null.
        s.userId = login["userId"] as string;
        s.authKey = login["token"] as string;

        PublishingReceiver.KongregateLoginListener = null;
        // authNext runs before the stat call is scheduled; the stat fires 20 seconds later
        // whatever the outcome.
        authNext ();

        // Initial stat event. Has to be here due to some race conditions
        Game.SINGLETON.DelayedCallback(kong_initStat, 20f);
    }

    void kong_initStat() {
        Application.ExternalCall ("k.stats.submit", "init", 1);
    }

    #endregion

    #region Device ID

    void did_auth ()
    {
        AuthenicationState s = _authenticationStates [AuthenticationPlatform.DeviceID];
        s.isLoggedIn = true;

        string deviceID = SystemInfo.deviceUniqueIdentifier;
        // The device id is hashed with salts so the raw identifier is not sent to the server.
        string hashedID = Helpers.MD5 (Helpers.MD5 (deviceID + "23r2r232rg") + Helpers.MD5 (deviceID + "23r2"));
        s.userId = hashedID;
        authNext ();
    }

    #endregion

    #region Google Play Games Services

    void gpgs_auth() {

        // HOTFIX
        if(currentHardwarePlatform == HardwarePlatform.WebPlayer) {
            PublishingGooglePlayWeb.Run (gpgs_webAuthDone);
        } else{
            GooglePlayGames.PlayGamesPlatform.DebugLogEnabled = false;
            if (GooglePlayGames.PlayGamesPlatform.Instance.IsAuthenticated ()) {
                gpgs_authDone (true);
            } else {
                GooglePlayGames.PlayGamesPlatform.Instance.Authenticate (gpgs_authDone, 
                    !_promptFor.Contains (AuthenticationPlatform.GooglePlayGameServices));
            }
        }
    }

    void gpgs_webAuthDone (bool success) {
        AuthenicationState s = _authenticationStates [AuthenticationPlatform.GooglePlayGameServices];

        if (!success) {
            s.isLoggedIn = false;
        } else {
            s.isLoggedIn = true;
            s.authKey = PublishingGooglePlayWeb.GetToken ();
            s.userId = PublishingGooglePlayWeb.GetPlayerId ();
        }
        authNext ();
    }

    void gpgs_authDone(bool success){

        AuthenicationState s = _authenticationStates [AuthenticationPlatform.GooglePlayGameServices];

        if (success) {
            s.isLoggedIn = true;
            s.userId = GooglePlayGames.PlayGamesPlatform.Instance.GetUserId ();
        } else {
            s.isLoggedIn = false;
        }

        authNext ();
    }

    #endregion

    #region Facebook

    static bool _facebook_initialed = false;

    const int FB_INIT_NONE = 0;
    const int FB_INIT_IN_PROGRESS = 1;
    const int FB_INIT_COMPLETE = 2;

    static int _fbInitState = FB_INIT_NONE;
    static List<Action> _fbInitCallback;

    public static void FbInit(Action callback = null) {
        // FB.Init is only called once; callers that arrive while it is running are queued, and
        // later callers run at once.
        if(_fbInitState == FB_INIT_NONE) {
            _fbInitState = FB_INIT_IN_PROGRESS;
            _fbInitCallback = new List<Action>();
            if(callback != null) {
                _fbInitCallback.Add(callback);
            }
            FB.Init(FbInitDone);
        } else if(_fbInitState == FB_INIT_IN_PROGRESS) {
            if(callback != null) {
                _fbInitCallback.Add(callback);
            }
        } else if(_fbInitState == FB_INIT_COMPLETE) {
            if(callback != null) {
                callback();
            }
        }
    }

    private static void FbInitDone() {
        _fbInitState = FB_INIT_COMPLETE;
        foreach(Action a in _fbInitCallback) {
            a();
        }
        // The list is cleared because every later call takes the complete branch.
        _fbInitCallback = null;
    }

    void facebook_auth(){
        // This flag is static, so only the first engine goes through FbInit; later engines assume
        // the SDK is already set up.
        if(!_facebook_initialed) {
            _facebook_initialed = true;
            
            FbInit(this.facebook_initDone);
            

        } else {
            this.facebook_initDone();
        }
    }

    void facebook_initDone() {
        if (FB.IsLoggedIn) {
            // Token already exists

            // Weekly scope refresh check
            string lastRefreshRaw = PlayerPrefs.GetString("facebook_last_scope", DateTime.Now.ToString());
            DateTime lastRefresh = Convert.ToDateTime(lastRefreshRaw);
            TimeSpan ts = DateTime.Now - lastRefresh;
            // The stamp is written only on the first run or after more than 7 days, so the weekly
            // window is measured from the last re-prompt.
            if(ts.TotalSeconds < 1 || ts.TotalDays > 7) {
                PlayerPrefs.SetString("facebook_last_scope", DateTime.Now.ToString());
            }
            if(ts.TotalDays > 7) {
                // After more than 7 days the permissions are checked again and the user is
                // prompted for any that are missing.
                new FacebookLoggerInner(facebook_promptCallback);
            } else{
                this.facebook_promptCallback();
            }
        } else {

            if (_promptFor.Contains (AuthenticationPlatform.Facebook)) {
                new FacebookLoggerInner (facebook_promptCallback);
                // Needs new token
            } else {
                // No token and no prompt requested: Facebook is skipped and its state stays not
                // logged in.
                authNext ();
            }
        }

    }

    void facebook_promptCallback () {
        AuthenicationState s = _authenticationStates [AuthenticationPlatform.Facebook];

        if (FB.IsLoggedIn) {
            FB.ActivateApp ();

            s.isLoggedIn = true;
            s.userId = AccessToken.CurrentAccessToken.UserId;
            s.authKey = AccessToken.CurrentAccessToken.TokenString;
            authNext ();
        } else {
            authNext ();
        }
    }
	#endregion
}

/// <summary>
/// Abstract simple tracker for authentication states.
/// </summary>
internal class AuthenicationState
{
    public bool isLoggedIn = false;
    public string userId = string.Empty;
    public string authKey = string.Empty;

    /// <summary>
    /// Returns authentication state in a serializable format.
    /// </summary>
    /// <returns>The dictionary.</returns>
    public Dictionary<string, object> asDictionary(){
        Dictionary<string, object> d = new Dictionary<string, object> ();
        // The flag is sent as 1 or 0, and the ids are left out entirely when the user is not
        // logged in.
        d ["isLoggedIn"] = isLoggedIn ? 1 : 0;
        if (isLoggedIn) {
            d ["userId"] = userId;
            d ["authKey"] = authKey;
        }

        return d;
    }
    public override string ToString ()
    {
        // This string contains the auth key in plain text.
        return "Authentication State [Logged In: " + (isLoggedIn ? "YES" : "NO") + "] [User ID: " + userId + "] [Key: " + authKey + "]";
    }
}

/// <summary>
/// Processes Facebook authentication in a reasonable way,
/// allowing for multiple scope permissions and publish/read scopes
/// as needed.
/// </summary>
internal class FacebookLoggerInner
{

    Action _callback;

    public FacebookLoggerInner(Action callback){
        _callback = callback;
        askForRead();
    }

    void askForRead(){
        // Read permissions are asked for before publish permissions, each in a separate login
        // prompt.
        if (missingReadPermission) {
            promptForRead ();
        } else {
            askForPublish ();
        }
    }

    bool missingReadPermission {
        get {
            // Without a token, every permission counts as missing, so a prompt follows.
            if (AccessToken.CurrentAccessToken == null) {
                return true;
            }

            List<string> havePermissions = new List<string> ();
            foreach (string permission in AccessToken.CurrentAccessToken.Permissions) {
                havePermissions.Add (permission);
            }

            foreach (string requirement in Config.PE_FACEBOOK_SCOPE_READ) {
                if (!havePermissions.Contains (requirement)) {
                    return true;
                }
            }
            return false;
        }
    }

    void promptForRead(){
        FB.LogInWithReadPermissions (Config.PE_FACEBOOK_SCOPE_READ, afterPromptForRead);
    }

    void afterPromptForRead(IResult result){
        // The result is ignored; whether the login succeeded is decided later from FB.IsLoggedIn.
        askForPublish ();
    }

	void askForPublish(){

        if (missingPublishPermission) {
            promptForPublish ();
        } else {
            done ();
        }
    }

    bool missingPublishPermission {
        get {
            if (AccessToken.CurrentAccessToken == null) {
                return true;
            }

            List<string> havePermissions = new List<string> ();
            foreach (string permission in AccessToken.CurrentAccessToken.Permissions) {
                havePermissions.Add (permission);
            }

            foreach (string requirement in Config.PE_FACEBOOK_SCOPE_PUBLISH) {
                if (!havePermissions.Contains (requirement)) {
                    return true;
                }
            }
            return false;
        }
    }

    void promptForPublish(){
        FB.LogInWithPublishPermissions (Config.PE_FACEBOOK_SCOPE_PUBLISH, afterPromptForPublish);
    }

    void afterPromptForPublish(IResult result){
        done ();
    }

    void done(){
        _callback ();
    }
}
