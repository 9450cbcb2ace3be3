/// <summary>
/// Claims a mission on the server as soon as it is constructed. Legacy missions go through
/// MissionComplete, which can report failure to failCallback; other missions go through
/// Mission2Claim, which gets no failure handler. When the reply arrives and showRewards is true,
/// displayRewards logs an analytics event, runs the success callback, plays a sound, and adds the
/// mission-complete art under "UI Root", destroying it two seconds later. It then shows the
/// received items: when the mission's show_modal is 0 it uses ItemsReceivedSyncronous, otherwise
/// the modal launcher. With showRewards false, the success callback does not run.
/// </summary>
public class MissionClaimer {

    System.Action _callback;
    System.Action _failCallback;
	string _method;
	int _missionTypeId;
    bool _legacy;
    bool _showRewards;

    public MissionClaimer (int missionTypeId, System.Action callback, string method, bool legacyMission = true, System.Action failCallback = null, bool showRewards = true){
        _callback = callback;
        _failCallback = failCallback;
	    _method = method;
		_missionTypeId = missionTypeId;
        _legacy = legacyMission;
        _showRewards = showRewards;
        if (legacyMission)
            Game.CONTROLLER.server.MissionComplete(missionTypeId, displayRewards, failed);
        else
            Game.CONTROLLER.server.Mission2Claim(missionTypeId, displayRewards);
	}

	void displayRewards (ServerRequest s) {
        if (_showRewards)
        {
            PublishingAnalyticsEvent.withName("Mission Claimed").withAttribute("type", _missionTypeId).withAttribute("method", _method).submit();
            modalClosed();



            SoundPlayer.PlaySound("missionComplete");
            UnityEngine.GameObject goPrefab = Helpers.resourceLoad("etc/missionComplete");
            UnityEngine.GameObject parent = UnityEngine.GameObject.Find("UI Root");
            UnityEngine.GameObject mission = NGUITools.AddChild(parent, goPrefab);
            Helpers.fixUIParticles(mission);

            Game.SINGLETON.DelayedCallback(() =>
            {
                destroyArt(mission);
            }, 2f);

            if (TypeSelect.select(_legacy ? "missions" : "mission2_lines", _missionTypeId).getInt("show_modal") == 0) {
                ItemsReceivedSyncronous r = new ItemsReceivedSyncronous(s);
            }
            else {
                var test = Game.CONTROLLER.modalLauncher.itemsRecievedWithModalReturned(s);                
            }
        }
    }

    void failed ()
    {
        if(_failCallback!=null)
            _failCallback();
    }

	void modalClosed () {
		_callback();
	}

	void destroyArt (UnityEngine.GameObject c) {
		NGUITools.Destroy (c);
	}
}
