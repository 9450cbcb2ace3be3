/*
 * Walks the player through finishing an event. It ensures the fleet hub, shows a congratulation
 * advisor, and points at the events button and then the finish button. It then waits for the
 * items-received modal and a following dialog to close. Several steps poll every 0.1 seconds until
 * their UI exists. The tutorial counts as done when events entry 2 has a goal of at least 1, or
 * when it was skipped.
 */
using UnityEngine;
public class TutorialCompleteEvent : Tutorial {
	public TutorialCompleteEvent(TutorialManager m) : base(m) {
		addStep(new TutorialEnsureFleetHubContext(this));
		addStep(new TutorialEnsureSkipButton(this));
		addStep(new TutorialUIHider(this, true));
		addStep(new AdvisorCongrats(this));
		addStep(new TapEventNotice(this));
		addStep(new CompleteEvent(this));
		addStep(new WaitForModalClose(this));
		addStep(new WaitForEventModal(this));
	}
	
	public override bool isTutorialComplete() {
		if(TutorialManager.skipped) { return true; }
		// Checks the events set before indexing entry 2, so a missing set yields false.
		return Game.ME["events"] != null && Game.ME["events"][2] != null && Game.ME["events"][2].getInt("goal") >= 1;
	}
	
	private class AdvisorCongrats : TutorialStep {
		public AdvisorCongrats(Tutorial t) : base(t) {}
		
		public override void tutorialStepAction() {
			ModalAdvisor ma = Game.CONTROLLER.modalLauncher.advisor(1028,false);
			ma.CLOSE += advisorClose;
		}
		
		private void advisorClose(object sender, System.EventArgs e) {
			_tutorial.toNextStep();
		}
	}

    public class TapEventNotice : TutorialStep
    {
        public TapEventNotice(Tutorial t) : base(t) { }

        public override void tutorialStepAction()
        {
			var obj = GameObject.Find("buttonEvents");
			if(obj == null) {
				Game.SINGLETON.DelayedCallback(tutorialStepAction, 0.1f);
			} else {
				UIObjectFocus f = new UIObjectFocus(obj, "icon", tapped, 0.3f, true, false, true);
				f.showPointer(UIObjectPointer.PreferredOrientation.BOTTOM);
			}
        }

        private void tapped()
        {
			// Waits a frame before advancing, so the tap is handled before CompleteEvent looks up
			// the events modal.
			Game.SINGLETON.WaitOneFrame( () => {
				_tutorial.toNextStep();
			} );
        }

    }

    public class CompleteEvent : TutorialStep
    {
        public CompleteEvent(Tutorial t) : base(t) { }

        public override void tutorialStepAction()
        {
			Debug.Log("complete event");
			ModalEvents m = Modal.GetModal<ModalEvents>();
			var obj = m.visual.transform.Find("background/right/buttonFinish").gameObject; 
			UIObjectFocus f = new UIObjectFocus(obj, "button", tapped, 0.3f, true, false, true);
			f.showPointer(UIObjectPointer.PreferredOrientation.BOTTOM);
        }

        private void tapped()
        {
			AnalyticsWrapper.CustomEvent("Tutorial:completeEvent");
			_tutorial.toNextStep();
        }
    }
	
	public class WaitForModalClose : TutorialStep
    {
        public WaitForModalClose(Tutorial t) : base(t) { }

        public override void tutorialStepAction()
        {
			// Polls every 0.1 seconds until the items-received modal exists.
			ModalItemsReceived m = Modal.GetModal<ModalItemsReceived>();
			if(m == null) {
				Game.SINGLETON.DelayedCallback(tutorialStepAction, 0.1f);
			} else {
				m.CLOSE += M_CLOSE;
			}
        }

        private void M_CLOSE(object sender, System.EventArgs e)
        {
			// close the events modal
			ModalEvents m = Modal.GetModal<ModalEvents>();
			// Closing the items modal also closes the events modal if it is still open, and only
			// then advances.
			if(m != null) {
				m.close();
			}
			_tutorial.toNextStep();
        }
    }

    public class WaitForEventModal : TutorialStep
    {
        public WaitForEventModal(Tutorial t) : base(t) { }

        public override void tutorialStepAction()
        {
			// Looks up the dialog one frame later, after the previous step closed the events
			// modal.
			Game.SINGLETON.WaitOneFrame( () => {
				ModalDialog m = Modal.GetModal<ModalDialog>();
				m.CLOSE += onClose;
			} );
        }

        private void onClose(object sender, System.EventArgs e)
        {
			Debug.Log("dialog closed");
			_tutorial.toNextStep();
        }
    }
}
