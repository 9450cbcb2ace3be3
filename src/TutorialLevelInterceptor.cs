/*
 * Guides the player through upgrading an interceptor in bay1. After the camera pan, the player
 * taps the interceptor slot and reads an advisor message, then goes through the sidepanel upgrade
 * button, the plus button and the final upgrade button. Steps run in constructor order and each
 * advances through toNextStep from a callback. The steps share one static level cap on
 * ModalUpgradeGeneral: the cap is set while the upgrade modal is being reached and cleared on the
 * last step. Completion means any interceptor with upgrade above 2, or a skipped tutorial.
 */
using UnityEngine;

public class TutorialLevelInterceptor : Tutorial {
	public TutorialLevelInterceptor(TutorialManager manager) : base(manager) {
		addStep(new TutorialEnsureContext(this));
		addStep(new TutorialUIHider(this,false));
		addStep(new TutorialEnsureSkipButton(this));
		addStep(new DetermineIfInterceptorSidepanelIsOpen(this));
		
		addStep(new TutorialBlocker(true, this));
		addStep(new PanToShips(this));
		addStep(new TutorialBlocker(false, this));
		addStep(new ClickShip(this));
		addStep(new AdvisorLevelMessage(this));
		addStep(new TapUpgradeOnSidepanel(this));
		addStep(new TapPlusUpgrade(this));
		addStep(new TapUpgrade(this));
	}
	
	public override bool isTutorialComplete () {
		if (TutorialManager.skipped) {
			return true;
		}

		// Any single interceptor at upgrade 3 or more completes the tutorial; upgrade 2 does not.
		return (Game.ME["interceptors"].where("upgrade",2,">").count > 0);
	}

	class DetermineIfInterceptorSidepanelIsOpen : TutorialStep {
		public DetermineIfInterceptorSidepanelIsOpen(Tutorial t) : base(t) {}
		public override void tutorialStepAction() {
			// An idle hub goes through the normal pan and slot tap; otherwise the step waits for,
			// or uses, the interceptor sidepanel.
			if (Game.CONTROLLER.context.getModule<FleetHubState>().state.ToString() == "FleetHubState+StateIdle") {
				_tutorial.toNextStep();
			} else {
				ModalSidePanelInter m = Modal.GetModal<ModalSidePanelInter>();
				if (m == null) {
					// Any modal opening next triggers the jump, not only the interceptor
					// sidepanel.
					Modal.NEW_MODAL_OPEN += jumpState;
				} else {
					jumpState();
				}
			}
		}

		/// <summary>
		/// Unsubscribes before jumping so the handler fires once. Counting from 0, index 8 is
		/// AdvisorLevelMessage, which skips the pan and the slot tap.
		/// </summary>
		private void jumpState(Modal m = null) {
			Modal.NEW_MODAL_OPEN -= jumpState;
			_tutorial.run(8);
		}
	}
	
	class PanToShips : TutorialStep {
		public PanToShips(Tutorial t) : base (t) {}
		public override void tutorialStepAction() {
			Game.SINGLETON.WaitOneFrame(()=>{
				CameraSetterUpper.positionCameraOn(new Vector3(65,0,-300),true,0.5f,true,donePan);
			});
		}
		private void donePan() {
			_tutorial.toNextStep();
		}
	}
	
	class ClickShip : TutorialStep {
		public ClickShip(Tutorial t) : base (t) {}
		public override void tutorialStepAction() {
			// The bay and the slot are fixed names here, so this step always targets interSlot1 of
			// bay1.
			GameObject barn = GameObject.Find("bay1");
			GameObject add = barn.transform.Find("fleetHubBay/interSlot1").gameObject;
			GameSceneFocus itemFocus = new GameSceneFocus(add,tapBay,true);
		}
		private void tapBay() {
			_tutorial.toNextStep();
		}
	}

	class AdvisorLevelMessage : TutorialStep {
		public AdvisorLevelMessage(Tutorial t) : base (t) {}
		public override void tutorialStepAction() {
			var m = Game.CONTROLLER.modalLauncher.advisor(1018,false);
			m.CLOSE += advisorClose;
		}

		private void advisorClose(object sender, System.EventArgs e) {
			_tutorial.toNextStep();
		}
	}
	
	class TapUpgradeOnSidepanel : TutorialStep {
		public TapUpgradeOnSidepanel(Tutorial t) : base(t) {}
		public override void tutorialStepAction() {
			ModalSidePanelInter m = Modal.GetModal<ModalSidePanelInter>();
			GameObject filter = m.visual.transform.Find("background/ship/buttonUpgrade").gameObject;
			UIObjectFocus f = new UIObjectFocus(filter,null,tapXpUp);
			f.showPointer(UIObjectPointer.PreferredOrientation.LEFT);
			// Sets a static cap that outlives this step. TapUpgrade, two steps later, sets it back
			// to 0.
			ModalUpgradeGeneral.levelLimit = 4;
		}
		
		private void tapXpUp() {
			AnalyticsWrapper.CustomEvent("Tutorial:selectedInterceptorUpgradeButton");
			_tutorial.toNextStep();
		}
	}
	
	class TapPlusUpgrade : TutorialStep {
		public TapPlusUpgrade(Tutorial t) : base(t) {}
		public override void tutorialStepAction() {
			ModalUpgradeGeneral m = Modal.GetModal<ModalUpgradeGeneral>();
			GameObject plusFocus = m.visual.transform.Find("background/upgradePlus").gameObject;
			UIObjectFocus f = new UIObjectFocus(plusFocus,null,tapXpUp);
			f.showPointer(UIObjectPointer.PreferredOrientation.LEFT);
		}
		
		private void tapXpUp() {
			AnalyticsWrapper.CustomEvent("Tutorial:selectedInterceptorTapUpgrade");
			_tutorial.toNextStep();
		}
	}

	class TapUpgrade : TutorialStep {
		public TapUpgrade(Tutorial t) : base (t) {}
		public override void tutorialStepAction() {
			ModalUpgradeGeneral m = Modal.GetModal<ModalUpgradeGeneral>();
			m.CLOSE += waitClose;
			GameObject filter = m.visual.transform.Find("background/upgradeButton").gameObject;
			// No tap callback is given; progress comes from the upgrade modal's CLOSE event.
			UIObjectFocus f = new UIObjectFocus(filter,"button",null);
			f.showPointer(UIObjectPointer.PreferredOrientation.LEFT);
			// The cap is cleared as soon as the upgrade button is pointed at, before the player
			// taps it.
			ModalUpgradeGeneral.levelLimit = 0;
		}
		
		private void waitClose(object sender, System.EventArgs e) {
			Game.CONTROLLER.context.getModule<FleetHubState>().deselect();
			AnalyticsWrapper.CustomEvent("Tutorial:selectedInterceptorUpgradeComplete");
			_tutorial.toNextStep();
		}
	}
}
