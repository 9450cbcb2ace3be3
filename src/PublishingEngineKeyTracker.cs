/*
 * Gathers push-notification IDs and platform identity keys and uploads them to the server. The
 * constructor starts OneSignal the first time any tracker is built, then waits one frame before
 * sending. OneSignal's static callbacks relay IDs through static events to the first tracker's
 * idsAvailable, which sends again if the first send already happened. The keys are read from the
 * current session, so a session must already be set, as PublishingEngine does before creating a
 * tracker.
 */
using UnityEngine;
using System.Collections.Generic;
using GooglePlayGames;

/// <summary>
/// Sends notification service keys to the server, including OneSignal and
/// service authentication.
/// </summary>
public class PublishingEngineKeyTracker
{


    public PublishingEngineKeyTracker(){
        setUp ();
        Game.SINGLETON.WaitOneFrame (send);
    }

    /// <summary>
    /// This flag is static, so only the first tracker ever built subscribes its idsAvailable
    /// handler; later trackers send once and never receive ID updates.
    /// </summary>
    static bool _IsSetUp = false;

    public static event OneSignal.IdsAvailableCallback OnOneSingleIdsAvailable;
    public static event OneSignal.NotificationReceived OnOneSignalNotification;

    string _oneSignalPlayerId;
    string _oneSignalPushToken;
    bool _sent;

    void setUp(){
        if (!_IsSetUp) {
            _IsSetUp = true;

            OnOneSingleIdsAvailable += idsAvailable;
            OneSignalSetup ();
        }
    }

    /// <summary>
    /// OneSignal starts only on the Android runtime or on App Store builds; elsewhere no IDs arrive
    /// and the notification keys stay null.
    /// </summary>
    public static void OneSignalSetup(){
        // OneSignal push notifications
        if(Application.platform == RuntimePlatform.Android
            || Config.DISTRIBUTION_PLATFORM == PublishingEngine.DistributionPlatform.AppleAppStore){
            OneSignal.StartInit("YOUR_ONESIGNAL_APP_ID", "YOUR_GOOGLE_PROJECT_NUMBER")
                .HandleNotificationReceived(OneSignalGotNotification)
                .EndInit();
            
            OneSignal.SetLogLevel(OneSignal.LOG_LEVEL.NONE, OneSignal.LOG_LEVEL.NONE);
            OneSignal.IdsAvailable(OneSignalGotIds);
        }
    }

    /// <summary>
    /// Events with no subscribers are null, hence the check before raising.
    /// </summary>
    static void OneSignalGotIds(string playerID, string pushToken){
        if (OnOneSingleIdsAvailable != null) {
            OnOneSingleIdsAvailable (playerID, pushToken);
        }
    }

    static void OneSignalGotNotification(string message, Dictionary<string, object> additionalData, bool isActive){
        if (OnOneSignalNotification != null) {
            OnOneSignalNotification (message, additionalData, isActive);
        }
    }

    /// <summary>
    /// IDs may arrive before or after the one-frame-delayed send; if the send already ran, it runs
    /// again so the server receives the IDs.
    /// </summary>
    void idsAvailable(string playerID, string pushToken){
        _oneSignalPlayerId = playerID;
        _oneSignalPushToken = pushToken;
        if (_sent) {
            send ();
        }
    }

    void send(){
        _sent = true;
        Dictionary<string, string> keys = new Dictionary<string, string> ();
        if (Facebook.Unity.FB.IsLoggedIn) {
            keys ["fb_token"] = Facebook.Unity.AccessToken.CurrentAccessToken.TokenString;
            keys ["fb_uid"] = Facebook.Unity.AccessToken.CurrentAccessToken.UserId;
        }

        // Set even while still null, before OneSignal has reported any IDs.
        keys ["android_notif_token"] = _oneSignalPushToken;
        keys ["android_notif_id"] = _oneSignalPlayerId;

        if (GooglePlayGames.PlayGamesPlatform.Instance.IsAuthenticated ()) {
            keys ["play_name"] = GooglePlayGames.PlayGamesPlatform.Instance.GetUserDisplayName ();
            keys ["play_uid"] = GooglePlayGames.PlayGamesPlatform.Instance.GetUserId ();
        }

        // Checked after the native Play Games check, so the web values replace play_name and
        // play_uid when both are authorized.
        if (PublishingGooglePlayWeb.Authorized ()) {
            keys ["play_name"] = PublishingGooglePlayWeb.GetDisplayName ();
            keys ["play_uid"] = PublishingGooglePlayWeb.GetPlayerId ();
            keys ["play_oauth"] = PublishingGooglePlayWeb.GetToken ();
        }

        if (PublishingEngine.CurrentSession.getConnectionState (PublishingEngine.AuthenticationPlatform.Kongregate) 
            == PublishingSession.ConnectedState.Connected) {
            keys ["kong_uid"] = PublishingEngine.CurrentSession.getForeignId (PublishingEngine.AuthenticationPlatform.Kongregate);
            keys ["kong_token"] = PublishingEngine.CurrentSession.getForeignAuth (PublishingEngine.AuthenticationPlatform.Kongregate);
        }
        if (PublishingEngine.CurrentSession.getConnectionState (PublishingEngine.AuthenticationPlatform.GameCenter) 
            == PublishingSession.ConnectedState.Connected) {
        }

        // The keys become JSON and then Base64 in a single payload field, the same encoding the
        // auth upload uses.
        string encoded = Helpers.Base64Encode (MiniJSON.Json.Serialize (keys));
        new ServerRequest ("PESaveKeys", null, new Dictionary<string, string> () { { "payload", encoded } }, null, true, true);
    }
}
