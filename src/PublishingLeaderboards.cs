/*
 * Reports a pushed score to a leaderboard. When Google Play Games is connected, the web player
 * posts through the gapi client injected into the page, and other hardware uses PlayGamesPlatform.
 * If Google Play Games is not connected and Game Center is not connected either, the method only
 * calls back.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class PublishingLeaderboards {
	public static void processPush(Dictionary<string,object> message, Action callback) {
		int newRecord = Convert.ToInt32(message["score"]);
		Dictionary<string,object> lb = TypeSelect.select("leaderboards", message["board"]);
		if (PublishingEngine.CurrentSession.getConnectionState(PublishingEngine.AuthenticationPlatform.GooglePlayGameServices) == PublishingSession.ConnectedState.Connected) {
			string playLeaderboardId = Convert.ToString(lb["google_play"]);
			if (PublishingEngine.currentHardwarePlatform == PublishingEngine.HardwarePlatform.WebPlayer) {
				// This web path never calls callback.
				string code = @"
					var args = {};
					args['path'] = '/games/v1/leaderboards/" + playLeaderboardId + @"/scores';
					args['params'] = {'score':'" + newRecord + @"'};
					args['method'] = 'POST';
					gapi.client.request(args);
				";
				Application.ExternalEval(code);
			} else {
				// callback runs whether or not the report succeeded.
				GooglePlayGames.PlayGamesPlatform.Instance.ReportScore(newRecord, playLeaderboardId, (bool success) => {
					callback();
				});
			}
			return;
		}
		// When Game Center is connected, nothing more runs and callback is not called.
		if (PublishingEngine.CurrentSession.getConnectionState(PublishingEngine.AuthenticationPlatform.GameCenter) != PublishingSession.ConnectedState.Connected) {
			callback();
			return;
		}
	}
}
