/*
 * Guides the player through levelling the ship in bay1's host slot. After the camera pan and slot
 * tap, an advisor message shows, then the XP button on the ship sidepanel, then the auto-select
 * and burn buttons of the upgrade modal. Steps run in constructor order, each advancing through
 * toNextStep from a callback. A static filter flag on ModalInventoryUpgrade is switched on at the
 * advisor step and off at the final step, so it spans the whole upgrade flow. Completion means any
 * ship at level 2 or above, or a skipped tutorial.
 */
using UnityEngine;

public class TutorialLevelShip : Tutorial {
	public TutorialLevelShip(TutorialManager manager) : base(manager) {
		addStep(new TutorialEnsureFleetHubContext(this));
		addStep(new TutorialUIHider(this,false));
		addStep(new TutorialEnsureSkipButton(this));
		addStep(new DetermineIfShipSidepanelIsOpen(this));

		addStep(new TutorialBlocker(true, this));
		addStep(new PanToShips(this));
		addStep(new TutorialBlocker(false, this));
		addStep(new ClickShip(this));
		addStep(new AdvisorLevelMessage(this));
		addStep(new ClickXP(this));
		addStep(new Autoselect(this));
		addStep(new TapUpgrade(this));
	}

	public override bool isTutorialComplete () {
		if (TutorialManager.skipped) {
			return true;
		}

		// Uses ">=", so a single ship reaching level 2 is enough.
		return (Game.ME["ships"].where("level",2,">=").count > 0);
	}
	
	class DetermineIfShipSidepanelIsOpen : TutorialStep {
		public DetermineIfShipSidepanelIsOpen(Tutorial t) : base(t) {}
		public override void tutorialStepAction() {
			// An idle hub takes the normal route; otherwise the step waits for, or uses, the ship
			// sidepanel.
			if (Game.CONTROLLER.context.getModule<FleetHubState>().state.ToString() == "FleetHubState+StateIdle") {
				_tutorial.toNextStep();
			} else {
				ModalSidePanelShip m = Modal.GetModal<ModalSidePanelShip>();
				if (m == null) {
					// Subscribes to every new modal, so whichever modal opens next triggers the
					// jump.
					Modal.NEW_MODAL_OPEN += jumpState;
				} else {
					jumpState();
				}
			}
		}

		/// <summary>
		/// Unsubscribes first so it fires once. Counting from 0, index 8 is AdvisorLevelMessage, so
		/// a jump still passes through the step that turns the filter on.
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
				CameraSetterUpper.positionCameraOn(new Vector3(75,0,-75),true,0.5f,true,donePan);
			});
		}
		private void donePan() {
			_tutorial.toNextStep();
		}
	}
	
	class ClickShip : TutorialStep {
		public ClickShip(Tutorial t) : base (t) {}
		public override void tutorialStepAction() {
			GameObject barn = GameObject.Find("bay1");
			GameObject add = barn.transform.Find("fleetHubBay/hostSlot").gameObject;
			GameSceneFocus itemFocus = new GameSceneFocus(add,tapBay,true);
		}
		private void tapBay() {
			_tutorial.toNextStep();
		}
	}

	class AdvisorLevelMessage : TutorialStep {
		private Modal m;

		public AdvisorLevelMessage(Tutorial t) : base (t) {}
		public override void tutorialStepAction() {
			// The filter stays on through ClickXP and Autoselect until TapUpgrade switches it off.
			ModalInventoryUpgrade.TutorialFilter = true;
			// The advisor is kept in a field so advisorClose can unsubscribe from the same
			// instance.
			m = Game.CONTROLLER.modalLauncher.advisor(1016, false);
			m.CLOSE += advisorClose;
		}

		private void advisorClose(object sender, System.EventArgs e) {
			m.CLOSE -= advisorClose;
			_tutorial.toNextStep();
		}
	}
	
	class ClickXP : TutorialStep {
		public ClickXP(Tutorial t) : base(t) {}
		public override void tutorialStepAction() {
			ModalSidePanelShip m = Modal.GetModal<ModalSidePanelShip>();
			// Needs the ship sidepanel open; when it is not, m is null and this throws.
			GameObject filter = m.visual.transform.Find("background/ship/buttonUpgrade").gameObject;
			UIObjectFocus f = new UIObjectFocus(filter,null,tapXpUp);
			f.showPointer(UIObjectPointer.PreferredOrientation.LEFT);
		}
		
		private void tapXpUp() {
			AnalyticsWrapper.CustomEvent("Tutorial:selectedShipUpgradeXPButton");
			_tutorial.toNextStep();
		}
	}
	
	class Autoselect : TutorialStep {
		public Autoselect(Tutorial t) : base (t) {}
		public override void tutorialStepAction() {
			// Waits a frame before looking up the upgrade modal that the XP tap leads to.
			Game.SINGLETON.WaitOneFrame(()=>{
				ModalInventoryUpgrade m = Modal.GetModal<ModalInventoryUpgrade>();
				GameObject auto = m.visual.transform.Find("sharedBackgroundLarge/upgrade/buttonAuto").gameObject;
				UIObjectFocus f = new UIObjectFocus(auto,"button",tapAutoSelect);
				f.showPointer(UIObjectPointer.PreferredOrientation.LEFT);
			});
		}

		private void tapAutoSelect() {
			AnalyticsWrapper.CustomEvent("Tutorial:selectedShipAutoSelect");
			_tutorial.toNextStep();
		}
	}

	class TapUpgrade : TutorialStep {
		private ModalInventoryUpgrade upgrade;

		public TapUpgrade(Tutorial t) : base (t) {}
		public override void tutorialStepAction() {
			// Kept in a field so waitClose can detach from this exact modal.
			upgrade = Modal.GetModal<ModalInventoryUpgrade>();
			upgrade.CLOSE += waitClose;
			GameObject filter = upgrade.visual.transform.Find("sharedBackgroundLarge/upgrade/buttonBurn").gameObject;
			UIObjectFocus f = new UIObjectFocus(filter,"button",null);
			f.showPointer(UIObjectPointer.PreferredOrientation.LEFT);
			// The filter goes off here, as soon as the burn button is pointed at, not when the
			// modal closes.
			ModalInventoryUpgrade.TutorialFilter = false;
		}
		
		private void waitClose(object sender, System.EventArgs e) {
			Debug.Log("tapupgrade?");
			upgrade.CLOSE -= waitClose;
			Game.CONTROLLER.context.getModule<FleetHubState>().deselect();
			AnalyticsWrapper.CustomEvent("Tutorial:selectedShipUpgraded");
			_tutorial.toNextStep();
		}
	}
}
