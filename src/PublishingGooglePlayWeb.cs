/*
 * Signs the player into Google Play Games from a web page by injecting JavaScript that loads the
 * Google API client, authorizes, fetches the player's profile and sends a JSON reply to the
 * PublishingReceiver object. Run stores the caller's callback and registers GotReply as the
 * receiver's listener before any script runs, so the asynchronous reply has a handler. GotReply
 * keeps the reply in static state, and Authorized and the getters read that state later.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class PublishingGooglePlayWeb {
	/// <summary>
	/// Stays true until the first Run, because the script that defines googleAuthorize is injected
	/// once and later runs only call that function again.
	/// </summary>
	private static bool FirstRun = true;

	private static Dictionary<string, object> _data;
	private static Action<bool> _callback;

	public static void Run(Action<bool> callback) {
		_callback = callback;
		// Set before the script starts, because the reply arrives asynchronously through
		// PublishingReceiver.
		PublishingReceiver.GooglePlayWebReadyListener = GotReply;
		if (FirstRun) {
			FirstRun = false;
			appendJavaScript();
		} else {
			quickJavaScript();
		}
	}

	private static void GotReply(Dictionary<string, object> o) {
		// Cleared on the first reply, so a later reply is not routed here until Run registers the
		// listener again.
		PublishingReceiver.GooglePlayWebReadyListener = null;
		_data = o;
		// The script sends success as the string "1" or "0", and Convert.ToInt32 parses either, so
		// the callback gets true only for "1".
		int success = Convert.ToInt32(o["success"]);
		_callback.Invoke(success == 1);
	}

	/// <summary>
	/// Returns false before any reply and after a failed one; the getters below are meaningful only
	/// once this returns true.
	/// </summary>
	public static bool Authorized() {
		if (_data == null) return false;
		if (!_data.ContainsKey("success")) return false;
		if (Convert.ToInt32(_data["success"]) != 1) return false;
		return true;
	}

	/// <summary>
	/// A failure reply has no playerId key, so indexing the dictionary would throw; call this only
	/// after Authorized returns true.
	/// </summary>
	public static string GetPlayerId() {
		return Convert.ToString(_data["playerId"]);
	}

	public static string GetToken() {
		return Convert.ToString(_data["token"]);
	}

	public static string GetDisplayName() {
		return Convert.ToString(_data["displayName"]);
	}

	private static void appendJavaScript() {
		// The script polls every 500 ms until gapi.auth exists and then tries silent
		// authorization. On 'immediate_failed' it retries with a popup, and any other error sends
		// success "0". On success it requests /games/v1/players/me and sends playerId,
		// displayName, token and success "1".
		string code = @"
			var gApiDone = false;
			var gClientId = '" + Config.PE_PLAY_WEB_CLIENT_ID + @"';
			var gScopes = 'https://www.googleapis.com/auth/games https://www.googleapis.com/auth/gcm_for_chrome';
			var gWindow;
			var gAccessToken;
			var gPlayerId;
			var gDisplayName;

			function doneGAPI()
			{
				if (gApiDone == false)
				{
					gApiDone = true;
					googleAuthorize();
				}
			}

			function googleAuthorize()
			{
				if (gapi == null || gapi.auth == null)
				{
					setTimeout(googleAuthorize, 500);
				}else
				{
					gapi.auth.authorize({client_id: gClientId, scope: gScopes, immediate: true}, googleLoginCallback);
				}
			}

			var gHead = document.getElementsByTagName('head')[0];
			var gScript= document.createElement('script');
			gScript.type= 'text/javascript';
			gScript.onreadystatechange= function () { if (this.readyState == 'complete') doneGAPI(); }
			gScript.onload = doneGAPI;
			gScript.src= 'https://apis.google.com/js/client.js';
			gHead.appendChild(gScript);

			function googleLoginCallback(r)
			{
				if (r.error != null)
				{
					if (r.error == 'immediate_failed')
					{
						gWindow = gapi.auth.authorize({client_id: gClientId, scope: gScopes, immediate: false}, googleLoginCallback);
					}else
					{
						googleLoginFailed();
					}
				}else
				{
					googleReady(r);
				}
			}
		
			function googleLoginFailed()
			{
				var jsonString = '{""success"": ""0""}';
				UnityObject2.instances[0].getUnity().SendMessage('PublishingReceiver','GooglePlayWebReady',jsonString);
			}
		
			function googleReady(r)
			{
				gAccessToken = r.access_token;
				var args = {};
				args['path'] = '/games/v1/players/me';
				args['callback'] = googleGotMe;
				gapi.client.request(args);
			}
		
			function googleGotMe(r)
			{
				gPlayerId = r.playerId;
				gDisplayName = r.displayName;
				var jsonString = '{""playerId"": ""'+gPlayerId+'"",""displayName"": ""'+gDisplayName+'"",""token"": ""'+gAccessToken+'"", ""success"": ""1""}';
				UnityObject2.instances[0].getUnity().SendMessage('PublishingReceiver','GooglePlayWebReady',jsonString);
			}
		";
		// ExternalEval runs the script in page scope, so googleAuthorize stays defined for
		// quickJavaScript's ExternalCall on later runs.
		Application.ExternalEval(code);
	}

	private static void quickJavaScript() {
		Application.ExternalCall("googleAuthorize");
	}
}
