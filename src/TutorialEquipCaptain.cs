/*
 * Teaches the player to assign a captain. After the shared hub, UI and skip-button steps, it shows
 * the referral-code modal. It then blocks while the camera pans to the world origin, and points
 * the player at the hub, the first crew slot and the first inventory entry. The tutorial counts as
 * done when any crew row has fleet 1, or when it was skipped.
 */
using UnityEngine;

public class TutorialEquipCaptain : Tutorial {
	public TutorialEquipCaptain(TutorialManager m) : base(m) {
		addStep(new TutorialEnsureFleetHubContext(this));
		addStep(new TutorialUIHider(this, false));
		addStep(new TutorialEnsureSkipButton(this));
		addStep(new ShowReferral(this));
		// Blocker steps set to true and then false bracket the camera pan.
		addStep(new TutorialBlocker(true, this));
		addStep(new PanToHub(this));
		addStep(new TutorialBlocker(false, this));
		addStep(new TapHub(this));
		addStep(new TapAddButton(this));
		addStep(new SelectCaptain(this));
	}
	
	public override bool isTutorialComplete() {
		if(TutorialManager.skipped) { return true; }
		
		return Game.ME["crew"].where("fleet", 1, "=").count > 0;
	}
	
	private class PanToHub : TutorialStep {
		public PanToHub(Tutorial t) : base(t) {}
		
		public override void tutorialStepAction() {
			Debug.Log("Tutorial Equip Captain");
			// Pans to the world origin over half a second. donePan advances once the pan finishes.
			CameraSetterUpper.positionCameraOn(new Vector3(0,0,0), true, 0.5f, true, donePan);
		}
		
		private void donePan() {
			_tutorial.toNextStep();
		}
	}
	
	private class TapHub : TutorialStep {
		public TapHub(Tutorial t) : base(t) {}
		
		public override void tutorialStepAction() {
			Game.CONTROLLER.modalLauncher.advisor(1005);
			GameObject hub = GameObject.Find("Hub");
			// GameSceneFocus targets a scene object rather than a UI widget. bottomMid is made
			// fully opaque alongside the advisor.
			GameSceneFocus f = new GameSceneFocus(hub, tapped, true);
			
			GameObject g = GameObject.Find("bottomMid");
			g.GetComponent<UIWidget>().alpha = 1;
		}
		
		private void tapped() {
			// Waits a frame before advancing, so TapAddButton looks up the side panel after the
			// tap has been handled.
			Game.SINGLETON.WaitOneFrame( () => {
				AnalyticsWrapper.CustomEvent("Tutorial:tapOnFleetHub");
				_tutorial.toNextStep();
			} );
		}
	}
	
	private class TapAddButton : TutorialStep {
		public TapAddButton(Tutorial t) : base(t) {}
		
		public override void tutorialStepAction() {
			ModalSidePanelFleet modalSidePanel = Modal.GetModal<ModalSidePanelFleet>();
            // Takes the empty marker of the first slot in the side panel's crew grid. This assumes
            // the panel is already open.
            GameObject gameObj = modalSidePanel.visual.transform.Find("background/trayMaster/container/page1/trayCrew/grid").GetChild(0).Find("empty").gameObject;
			
			UIObjectFocus f = new UIObjectFocus(gameObj, "buttonUpgrade", tapped, 0.3f, true, false, true);
			f.showPointer(UIObjectPointer.PreferredOrientation.BOTTOM);
		}
		
		private void tapped() {
			Game.SINGLETON.WaitOneFrame( () => {
				AnalyticsWrapper.CustomEvent("Tutorial:tapAddCaptain");
				_tutorial.toNextStep();
			} );
		}
	}
	
	private class SelectCaptain : TutorialStep {
		public SelectCaptain(Tutorial t) : base(t) {}
		
		public override void tutorialStepAction() {

			ModalInventory inv = Modal.GetModal<ModalInventory>();
            // Takes the filled marker of the first entry in the inventory grid as the captain to
            // pick.
            GameObject selectIcon = inv.visual.transform.Find("sharedBackgroundLarge/gridBackground/gridArmoryPanel/gridArmory").GetChild(0).Find("full").gameObject;

			UIObjectFocus f = new UIObjectFocus(selectIcon, null, tapped, 0.3f, true, false, true);
			f.showPointer(UIObjectPointer.PreferredOrientation.RIGHT);
		}
		
		private void tapped() {
			Debug.Log("Tapped equip captain");
			AnalyticsWrapper.CustomEvent("Tutorial:tapCrewMemberToAdd");
			_tutorial.toNextStep();
		}
	}
	
	public class ShowReferral : TutorialStep {
		public ShowReferral(Tutorial t) : base(t) {}
		
		public override void tutorialStepAction() {
			Modal m = Game.CONTROLLER.modalLauncher.referralCode();
			m.CLOSE += referClose;
		}
		
		private void referClose(object sender, System.EventArgs e) { _tutorial.toNextStep(); }
	}
}
