/*
 * Shows a badge counting ladders that the server reports as active but that have no matching id in
 * the local ladders table. The server is queried on construction and on each ladders table update,
 * and updateCounter does the counting when the reply arrives. dispose detaches the update handler.
 */
using UnityEngine;
public class UILadderIndicator {
	private GameObject _visual;
	private UISprite _counter;
	private UILabel _counterText;

	public UILadderIndicator(GameObject visual) {
		_visual				= visual;
		_counter			= _visual.transform.Find("icon/sharedCounter").gameObject.GetComponent<UISprite>();
		_counterText		= _counter.transform.Find("number").gameObject.GetComponent<UILabel>();
		checkInLadder();
		
		Game.ME["ladders"].UPDATE += checkInLadder;
	}
	private void checkInLadder(object sender = null, ParadigmEventArgs args = null) {
		Game.CONTROLLER.server.LadderGetActiveIDs(updateCounter);
	}
	private void updateCounter(ServerRequest r) {
		var data = r.parsed;
		var inLadders = data["ladders"] as System.Collections.Generic.List<object>;
		if (inLadders.Count == 0) {
			_counter.alpha = 0f;
			return ;
		}

		int inModal = 0;
		if (Game.ME["ladders"] != null) {
			foreach (object ladderID in inLadders) {
				var lad = Game.ME["ladders"].where("id", ladderID.ToString(), "=");
				if (lad.count > 0)
					inModal ++;
			}
		}

		// Subtracts the local matches from the server list: 3 server ids with 2 local matches
		// shows 1. A result of zero hides the badge.
		inModal = inLadders.Count - inModal;
		if (inModal == 0) {
			_counter.alpha = 0f;
		} else {
			_counter.alpha = 1f;
			_counterText.text = inModal.ToString();
		}

	}

    public void dispose() {
        Game.ME["ladders"].UPDATE -= checkInLadder;
    }

}
