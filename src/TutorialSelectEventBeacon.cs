/*
 * Guides the player to the event beacon. The camera pans and zooms to the beacon, the player taps
 * it, and the step chain ends when the event dialog that follows is closed. Steps advance through
 * toNextStep from the zoom, tap and close callbacks. Completion means the event at index 2 exists
 * with a state other than "new", or a skipped tutorial.
 */
using UnityEngine;

public class TutorialSelectEventBeacon : Tutorial {
	public TutorialSelectEventBeacon(TutorialManager manager) : base (manager) {
		addStep(new TutorialEnsureFleetHubContext(this));
		addStep(new TutorialEnsureSkipButton(this));
		addStep(new TutorialUIHider(this,false));
		addStep(new TutorialBlocker(true, this));
		addStep(new PanToBeacon(this));
		addStep(new TutorialBlocker(false, this));
		addStep(new SelectBeacon(this));
		addStep(new WaitForEventModal(this));
	}
	
	public override bool isTutorialComplete () {
		if (TutorialManager.skipped) {
			return true;
		}

		// Null checks guard the events list and its entry 2 before the state is read.
		return (Game.ME["events"] != null && Game.ME["events"][2] != null && Game.ME["events"][2].getString("state") != "new");
	}
	
	public class PanToBeacon : TutorialStep {
		public PanToBeacon(Tutorial t) : base (t) {}
		public override void tutorialStepAction() {
			CameraSetterUpper.positionCameraOn(new Vector3(100,0,100),false,0.5f,false,null);
			// The reposition is given no callback; the step advances when the zoom tween finishes.
			CameraSetterUpper.tweenZoom(0.2f,true,donePan);
		}
		private void donePan() {
			_tutorial.toNextStep();
		}
	}

	public class SelectBeacon : TutorialStep {
		public SelectBeacon(Tutorial t) : base (t) {}
		public override void tutorialStepAction() {
			// The advisor message is not awaited; the beacon is focused at the same time.
			var m = Game.CONTROLLER.modalLauncher.advisor(1027,false);
			GameObject eventBeacon = GameObject.Find("eventBeacon(Clone)");
			GameSceneFocus b = new GameSceneFocus(eventBeacon,tapped,true);
		}
		
		public void tapped() {
			AnalyticsWrapper.CustomEvent("Tutorial:selectedEventBeacon");
			_tutorial.toNextStep();
		}
	}
	
	public class WaitForEventModal : TutorialStep {
		public WaitForEventModal(Tutorial t) : base (t) {}
		public override void tutorialStepAction() {
			// Waits a frame, then looks up the dialog and advances when it closes.
			Game.SINGLETON.WaitOneFrame(()=>{
				ModalDialog m = Modal.GetModal<ModalDialog>();
				m.CLOSE += onClose;
			});
		}
		private void onClose(object sender, System.EventArgs e) {
			Debug.Log("dialog closed");
			_tutorial.toNextStep();
		}
	}
}
