/*
 * Teaches the player to mount an interceptor. After the shared setup steps, it blocks while the
 * camera pans to the ship bays. It then points at the first interceptor slot of bay1 and at the
 * first inventory entry. The tutorial counts as done when any interceptor has a nonzero host_ship,
 * or when it was skipped.
 */
using UnityEngine;

public class TutorialEquipInter : Tutorial {
	public TutorialEquipInter(TutorialManager manager) : base(manager) {
		addStep(new TutorialEnsureFleetHubContext(this));
		addStep(new TutorialUIHider(this, false));
		addStep(new TutorialEnsureSkipButton(this));
		addStep(new TutorialBlocker(true, this));
		addStep(new PanToShips(this));
		addStep(new TutorialBlocker(false, this));
		addStep(new AddShip(this));
		addStep(new SelectShipFromSidepanel(this));
	}
	
	public override bool isTutorialComplete() {
		if(TutorialManager.skipped) { return true; }

		// A host_ship of 0 means unmounted, so any row with another value counts.
		var interceptors = Game.ME["interceptors"].where("host_ship", 0, "!=");
		
		return interceptors.count > 0;
	}
	
	private class PanToShips : TutorialStep {
		public PanToShips(Tutorial t) : base(t) {}
		
		public override void tutorialStepAction() {
			// Pans to a fixed point over the bays in half a second, then advances.
			CameraSetterUpper.positionCameraOn(new Vector3(65,0,-300), true, 0.5f, true, donePan);
		}
		
		private void donePan() { _tutorial.toNextStep(); }
	}
	
	private class AddShip : TutorialStep {
		public AddShip(Tutorial t) : base(t) {}
		
		public override void tutorialStepAction() {
			Game.CONTROLLER.modalLauncher.advisor(1009);
			GameObject bay = GameObject.Find("bay1");
            GameObject iconAdd = bay.transform.Find("fleetHubBay/interSlot1").gameObject;
			
			// GameSceneFocus targets the bay's first interceptor slot in the scene. bottomMid is
			// made fully opaque alongside advisor 1009.
			GameSceneFocus f = new GameSceneFocus(iconAdd, tapBay, true);
			
			GameObject g = GameObject.Find("bottomMid");
			g.GetComponent<UIWidget>().alpha = 1;
		}
		
		private void tapBay() {
			AnalyticsWrapper.CustomEvent("Tutorial:selectInterceptorBaySlot");
			_tutorial.toNextStep();
		}
	}
	
	private class PressAddButton : TutorialStep {
		private UIObjectFocus focus = null;
		
		public PressAddButton(Tutorial t) : base(t) {}
		
		public override void tutorialStepAction() {
			GameObject toast = GameObject.Find("sharedToaster(Clone)");
			Game.SINGLETON.WaitOneFrame(() => {
                GameObject bkg = toast.transform.Find("buttonContainer/sharedScreenButton(Clone)").gameObject;
				UIObjectFocus f = new UIObjectFocus(bkg, "background", clickCallback, 0.3f, true, false, true);
				f.showPointer(UIObjectPointer.PreferredOrientation.RIGHT);
			});
		}
		
		private void clickCallback() {
			AnalyticsWrapper.CustomEvent("Tutorial:tapAddInterceptorButton");
			_tutorial.toNextStep();
		}
	}
	
	private class SelectShipFromSidepanel : TutorialStep {
		public SelectShipFromSidepanel(Tutorial t) : base(t) {}
		
		public override void tutorialStepAction() {
			ModalInventory modInv = Modal.GetModal<ModalInventory>();
			// Polls every 0.1 seconds until the inventory modal exists. It then finds the modal's
			// object by name and points at its first entry.
			if(modInv == null) {
				Game.SINGLETON.DelayedCallback(tutorialStepAction, 0.1f);
			} else {
				GameObject modelInv = GameObject.Find("modalInventory(Clone)");

				GameObject slotAssignmentObj =  modelInv.transform.Find("sharedBackgroundLarge/gridBackground/gridArmoryPanel/gridArmory").GetChild(0).Find("full").gameObject;
				UIObjectFocus f = new UIObjectFocus(slotAssignmentObj, null, clickCallback, 0.3f, true, false, true);
				f.showPointer(UIObjectPointer.PreferredOrientation.BOTTOM);
			}
		}
		
		private void clickCallback() {
			AnalyticsWrapper.CustomEvent("Tutorial:equippedInterceptorToBay");
			_tutorial.toNextStep();
		}
	}
}
