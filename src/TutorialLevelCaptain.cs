/*
 * Guides the player through levelling a captain. The player pans to the hub, taps it and reads an
 * advisor message, then opens the first crew member's upgrade view and uses the auto-select and
 * burn buttons of the upgrade modal. Steps run in the order added in the constructor, and each
 * hands control on through toNextStep, often after waiting one frame. A check step jumps straight
 * to the advisor message when the hub is not idle. Completion means any crew member above level 7,
 * or a skipped tutorial.
 */
using UnityEngine;

public class TutorialLevelCaptain : Tutorial {
	public TutorialLevelCaptain(TutorialManager manager) : base(manager) {
		addStep(new TutorialEnsureFleetHubContext(this));
		addStep(new TutorialUIHider(this,false));
		addStep(new TutorialEnsureSkipButton(this));

		addStep(new DetermineIfFleetPanelOpen(this));

		addStep(new TutorialBlocker(true, this));
		addStep(new PanToHub(this));
		addStep(new TutorialBlocker(false, this));
		addStep(new TapHub(this));
		addStep(new AdvisorLevelMessage(this));
		addStep(new TapPage2(this));
		addStep(new TapXP(this));
		addStep(new Autoselect(this));
		addStep(new TapUpgrade(this));
	}
	
	public override bool isTutorialComplete () {
		if (TutorialManager.skipped) {
			return true;
		}

		return (Game.ME["crew"].where("level",7,">").count > 0);
	}

	class DetermineIfFleetPanelOpen : TutorialStep {
		public DetermineIfFleetPanelOpen(Tutorial t) : base(t) {}
		public override void tutorialStepAction() {
			// Compares the hub state's string form with the idle state's name. An idle hub takes
			// the normal route through the camera pan and the hub tap.
			if (Game.CONTROLLER.context.getModule<FleetHubState>().state.ToString() == "FleetHubState+StateIdle") {
				_tutorial.toNextStep();
			} else {
				ModalSidePanelFleet m = Modal.GetModal<ModalSidePanelFleet>();
				// When the hub is busy but the fleet panel is not up yet, the next modal of any
				// type that opens triggers the jump.
				if (m == null) {
					Modal.NEW_MODAL_OPEN += jumpState;
				} else {
					jumpState();
				}
			}
		}

		/// <summary>
		/// The default argument lets this serve both as the NEW_MODAL_OPEN handler and as a direct
		/// call, and it unsubscribes first so it fires once. Counting from 0, index 8 in the
		/// constructor's list is AdvisorLevelMessage, so the pan and the hub tap are passed over.
		/// </summary>
		private void jumpState(Modal m = null) {
			Modal.NEW_MODAL_OPEN -= jumpState;
			_tutorial.run(8);
		}
	}
	
	class PanToHub : TutorialStep {
		public PanToHub(Tutorial t) : base (t) {}
		public override void tutorialStepAction() {
			Game.SINGLETON.WaitOneFrame(()=>{
				CameraSetterUpper.positionCameraOn(new Vector3(0,0,0),true,0.5f,true,donePan);
			});
		}
		private void donePan() {
			_tutorial.toNextStep();
		}
	}
	
	class TapHub : TutorialStep {
		public TapHub(Tutorial t) : base (t) {}
		public override void tutorialStepAction() {
			Debug.Log("level captain?");
			GameObject itemPrefab = GameObject.Find("Hub");
			GameSceneFocus itemFocus = new GameSceneFocus(itemPrefab,tapped,true);
			GameObject.Find("bottomMid").GetComponent<UIWidget>().alpha = 1;
		}
		
		private void tapped() {
			Game.SINGLETON.WaitOneFrame(()=>{
				_tutorial.toNextStep();
			});
		}
	}

	class AdvisorLevelMessage : TutorialStep {
		public AdvisorLevelMessage(Tutorial t) : base (t) {}
		public override void tutorialStepAction() {
			var m = Game.CONTROLLER.modalLauncher.advisor(1020, false);
			m.CLOSE += advisorClose;
		}

		private void advisorClose(object sender, System.EventArgs e) {
			_tutorial.toNextStep();
		}
	}
	
	class TapPage2 : TutorialStep {
		public TapPage2(Tutorial t) : base(t) {}
		public override void tutorialStepAction() {
			ModalSidePanelFleet m = Modal.GetModal<ModalSidePanelFleet>();
			// Points at the upgrade button of the first crew entry on page1 of the fleet panel.
			// The fleet panel must be open by now, or m is null and this throws.
			GameObject filter = m.visual.transform.Find("background/trayMaster/container/page1/trayCrew/grid").GetChild(0).Find("full/buttonUpgrade").gameObject;
			UIObjectFocus f = new UIObjectFocus(filter,null,tapXpUp);
			f.showPointer(UIObjectPointer.PreferredOrientation.LEFT);
		}

		private void tapXpUp() {
			AnalyticsWrapper.CustomEvent("Tutorial:tapCaptainInfo");
			_tutorial.toNextStep();
		}
	}

	class TapXP : TutorialStep {
		public TapXP(Tutorial t) : base (t) {}
		public override void tutorialStepAction() {
			Game.SINGLETON.WaitOneFrame(()=>{
				ModalSidePanelFleet m = Modal.GetModal<ModalSidePanelFleet>();
				GameObject autoSelect = m.visual.transform.Find("background/trayMaster/container/page2/crew/buttonUpgrade").gameObject;
				UIObjectFocus f = new UIObjectFocus(autoSelect,null,tapped);
				f.showPointer(UIObjectPointer.PreferredOrientation.LEFT);
				// The page2 upgrade button is brought forward, then switched off for 0.25 seconds
				// and back on, so it cannot be clicked for that moment after the pointer appears.
				NGUITools.BringForward(autoSelect);
				autoSelect.SetActive(false);
				Game.SINGLETON.DelayedCallback(()=>{
					autoSelect.SetActive(true);
				},0.25f);
			});
		}

		private void tapped() {
			Game.SINGLETON.WaitOneFrame(()=>{
				AnalyticsWrapper.CustomEvent("Tutorial:tapCaptainXpUpgrade");
				_tutorial.toNextStep();
			});
		}
	}
	
	class Autoselect : TutorialStep {
		public Autoselect(Tutorial t) : base (t) {}
		public override void tutorialStepAction() {
			Game.SINGLETON.WaitOneFrame(()=>{
				// Waits a frame before looking up the upgrade modal that the previous step's tap
				// leads to.
				ModalInventoryUpgrade m = Modal.GetModal<ModalInventoryUpgrade>();
				GameObject auto = m.visual.transform.Find("sharedBackgroundLarge/upgrade/buttonAuto").gameObject;
				UIObjectFocus f = new UIObjectFocus(auto,"button",tapAutoSelect);
				f.showPointer(UIObjectPointer.PreferredOrientation.LEFT);
			});
		}

		private void tapAutoSelect() {
			AnalyticsWrapper.CustomEvent("Tutorial:selectedCaptainAutoSelect");
			_tutorial.toNextStep();
		}
	}

	class TapUpgrade : TutorialStep {
		public TapUpgrade(Tutorial t) : base (t) {}
		public override void tutorialStepAction() {
			ModalInventoryUpgrade m = Modal.GetModal<ModalInventoryUpgrade>();
			m.CLOSE += waitClose;
			GameObject filter = m.visual.transform.Find("sharedBackgroundLarge/upgrade/buttonBurn").gameObject;
			// The burn button gets no tap callback. Instead the step advances when the upgrade
			// modal closes, after clearing the hub selection.
			UIObjectFocus f = new UIObjectFocus(filter,"button",null);
			f.showPointer(UIObjectPointer.PreferredOrientation.LEFT);
		}
		
		private void waitClose(object sender, System.EventArgs e) {
			Game.CONTROLLER.context.getModule<FleetHubState>().deselect();
			AnalyticsWrapper.CustomEvent("Tutorial:selectedCaptainTapUpgrade");
			_tutorial.toNextStep();
		}
	}
}
