/*
 * Walks the player through putting a ship into a named fleet-hub bay, as a chain of steps added in
 * order in the constructor. Each step ends by calling toNextStep on the shared tutorial, usually
 * from a tap, camera-pan or modal-close callback. The nested steps read the bay name, advisor
 * message id and congrats flag from the outer instance by casting _tutorial. The tutorial counts
 * as done once enough ships sit in fleet 1, or once the whole tutorial run has been skipped.
 */
using UnityEngine;

public class TutorialEquipShip : Tutorial {
	private int _shipCount;
	private int _advisorMessageId;
	private bool _showCongrats;
	private string _baySlot = string.Empty;
	
	/// <summary>
	/// The manager builds this twice: "bay1" needing 1 ship with congrats on, and "bay2" needing 2
	/// ships with congrats off. The blocker pairs bracket the camera pan and the sidepanel pick.
	/// </summary>
	public TutorialEquipShip(TutorialManager manager,string baySlot, int shipCount, int advisorMessage, bool showCongrats) : base(manager) {
		_baySlot = baySlot;

		_shipCount = shipCount;	
		_advisorMessageId = advisorMessage;
		_showCongrats = showCongrats;
		addStep(new TutorialEnsureFleetHubContext(this));
		addStep(new TutorialUIHider(this,false));
		addStep(new TutorialEnsureSkipButton(this));
		addStep(new AdvisorCongrats(this));
		addStep(new TutorialBlocker(true, this));
		addStep(new PanToShips(this));
		addStep(new TutorialBlocker(false, this));
		addStep(new AddShip(this));
		addStep(new TutorialBlocker(true, this));
		addStep(new SelectShipFromSidepanel(this));
		addStep(new TutorialBlocker(false, this));
	}
	
	public override bool isTutorialComplete () {
		if (TutorialManager.skipped) {
			return true;
		}

		// Counts ships whose fleet field equals 1. With _shipCount 2, one such ship leaves the
		// tutorial incomplete and a second one completes it.
		return (Game.ME["ships"].where("fleet",1,"=").count >= _shipCount);
	}
	
	class AdvisorCongrats : TutorialStep {
		public AdvisorCongrats(Tutorial t) : base (t) {}
		public override void tutorialStepAction() {
			// With congrats off the step advances at once; otherwise it waits for advisor 1004 to
			// close.
			if ((_tutorial as TutorialEquipShip)._showCongrats) {
				var m = Game.CONTROLLER.modalLauncher.advisor(1004,false);
				m.CLOSE += advisorClose;
			} else {
				_tutorial.toNextStep();
			}
		}
		
		private void advisorClose(object sender, System.EventArgs e) {
			_tutorial.toNextStep();
		}
	}
	
	class PanToShips : TutorialStep {
		public PanToShips(Tutorial t) : base (t) {}
		public override void tutorialStepAction() {
			CameraSetterUpper.positionCameraOn(new Vector3(75,0,-75),true,0.5f,true,donePan);
		}
		private void donePan() {
			_tutorial.toNextStep();
		}
	}

	class AddShip : TutorialStep {
		public AddShip(Tutorial t) : base (t) {}
		public override void tutorialStepAction() {
			ModalAdvisor m = Game.CONTROLLER.modalLauncher.advisor((_tutorial as TutorialEquipShip)._advisorMessageId,true);
			GameObject barn = GameObject.Find((_tutorial as TutorialEquipShip)._baySlot);
			// The bay is looked up by the name held in _baySlot, and its hostSlot child becomes
			// the tap target. If either object is missing, Find returns null and the next member
			// access throws.
			GameObject add = barn.transform.Find("fleetHubBay/hostSlot").gameObject;
			GameSceneFocus itemFocus = new GameSceneFocus(add,tapBay,true);
			GameObject.Find("bottomMid").GetComponent<UIWidget>().alpha = 1;
		}
		private void tapBay() {
			AnalyticsWrapper.CustomEvent("Tutorial:selectedShipBay_"+ (_tutorial as TutorialEquipShip)._baySlot);
			_tutorial.toNextStep();
		}
	}
	
	class PressAddButton : TutorialStep {
		private UIObjectFocus focus;
		public PressAddButton(Tutorial t) : base (t) {}
		public override void tutorialStepAction() {
			GameObject toast = GameObject.Find("sharedToaster(Clone)");
			Game.SINGLETON.WaitOneFrame(()=>{
				GameObject add = toast.transform.Find("buttonContainer/sharedScreenButton(Clone)").gameObject;
				UIObjectFocus f = new UIObjectFocus(add,"background",clickCallback);
				f.showPointer(UIObjectPointer.PreferredOrientation.RIGHT);
			});
		}

		private void clickCallback() {
			AnalyticsWrapper.CustomEvent("Tutorial:tapAddShipButton_"+ (_tutorial as TutorialEquipShip)._baySlot);
			_tutorial.toNextStep();
		}
	}
	
	class SelectShipFromSidepanel : TutorialStep {
		public SelectShipFromSidepanel(Tutorial t) : base (t) {}
		public override void tutorialStepAction() {
			ModalInventory modal = Modal.GetModal<ModalInventory>();
			if (modal == null) {
				// Re-runs this method every 0.1 seconds until the inventory modal exists; the
				// pointer is placed only once it does.
				Game.SINGLETON.DelayedCallback(tutorialStepAction,0.1f);
				return;
			}
			GameObject inventory = GameObject.Find("modalInventory(Clone)");
			// Targets the "full" child of whatever entry is in first place in the armory grid, so
			// that item is the one the player is pointed at.
			GameObject first = inventory.transform.Find("sharedBackgroundLarge/gridBackground/gridArmoryPanel/gridArmory").GetChild(0).Find("full").gameObject;
			UIObjectFocus f = new UIObjectFocus(first,null,clickCallback);
			f.showPointer(UIObjectPointer.PreferredOrientation.BOTTOM);
		}

		private void clickCallback() {
			AnalyticsWrapper.CustomEvent("Tutorial:equippedShipToBay_"+ (_tutorial as TutorialEquipShip)._baySlot);
			_tutorial.toNextStep();
		}
	}
}
