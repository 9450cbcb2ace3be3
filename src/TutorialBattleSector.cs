/*
 * Guides the player through winning the battle on one sector. The constructor queues shared setup
 * steps, then an advisor message, then pointers to the sector button and to that sector's entry,
 * and finally a wait on the sector's record. Nested steps read _sectorID and _advisorMessageId by
 * casting their owning tutorial to this class. The tutorial counts as done once the player has at
 * least one star on the sector, or when the tutorial was skipped.
 */
using UnityEngine;

public class TutorialBattleSector : Tutorial {
	private int _sectorID;
	private int _advisorMessageId;
	
	public TutorialBattleSector(TutorialManager manager, int sectorID, int advisorMessageId, bool uiVisible = false) : base(manager) {
		_sectorID = sectorID;
		_advisorMessageId = advisorMessageId;
		
		addStep(new TutorialEnsureContext(this));
		addStep(new TutorialUIHider(this, uiVisible));
		addStep(new TutorialEnsureSkipButton(this));
		addStep(new ShowAdvisor(this));
		addStep(new ShowSectorButton(this));
		addStep(new TapSector(this));
		addStep(new CompleteBattle(this));
	}
	
	public override bool isTutorialComplete() {
		if(TutorialManager.skipped) { return true; }
		
		//	the player must have at least 1 star on this sector
		return Game.ME["sectors"][_sectorID] != null && Game.ME["sectors"][_sectorID].getInt("most_stars") > 0;
	}
	
	private class ShowAdvisor : TutorialStep {
		public ShowAdvisor(Tutorial t) : base(t) {}
		
		public override void tutorialStepAction() {
			var a = Game.CONTROLLER.modalLauncher.advisor((_tutorial as TutorialBattleSector)._advisorMessageId, true);
			a.CLOSE += close;
		}
		
		/// <summary>
		/// Closing the advisor is what moves the tutorial on.
		/// </summary>
		private void close(object sender, System.EventArgs e) { _tutorial.toNextStep(); }
	}
	
	private class ShowSectorButton : TutorialStep {
		public ShowSectorButton(Tutorial t) : base(t) {}
		
		public override void tutorialStepAction() {
			afterWait();
			Game.SINGLETON.DelayedCallback(() => {}, 0.75f); 
		}
		
		private void afterWait() {
			// Deselects in the fleet hub, then waits a frame before looking up UI objects. The
			// bottom-right group is set fully opaque so the focused sector button is visible.
			Game.CONTROLLER.context.getModule<FleetHubState>().deselect();
			Game.SINGLETON.WaitOneFrame(() => {
				GameObject g = GameObject.Find("bottomRight");
				g.GetComponent<UIWidget>().alpha = 1;
				UIObjectFocus f = new UIObjectFocus( GameObject.Find("sectorButton"), "button", buttonTapped, 0.3f, true, false, true );
				f.showPointer(UIObjectPointer.PreferredOrientation.LEFT);
			});
		}
		
		private void buttonTapped() {
			AnalyticsWrapper.CustomEvent("Tutorial:selectedSectorButton_"+(_tutorial as TutorialBattleSector)._sectorID);
			_tutorial.toNextStep(); 
		}
	}
	
	private class TapSector : TutorialStep {
		public TapSector(Tutorial t) : base (t) {}
		
		public override void tutorialStepAction() {
			Modal m = ModalSector.GetModal<ModalSector>();
			// If no sector modal is open yet, this waits for the next one to open. The handler
			// unsubscribes itself first, so it runs once.
			if(m == null) {
				ModalSector.NEW_MODAL_OPEN += pointToSectorChicklet;
			}
			else {
				pointToSectorChicklet(m);
			}
		}
		
		private void pointToSectorChicklet(Modal m) {
			ModalSector.NEW_MODAL_OPEN -= pointToSectorChicklet;
			int sectorID = (_tutorial as TutorialBattleSector)._sectorID;
			UIGrid grid = m.visual.transform.Find("sharedBackgroundLarge/background/sharedTrayV/grid").GetComponent<UIGrid>();
			// Grid children are zero-based while sector ids start at 1, so sector 3 maps to child
			// index 2.
			var a = grid.GetChild(sectorID - 1);
			GameObject tracker = a.transform.Find("background/sharedOrangeButton").gameObject;
			UIObjectFocus fr = new UIObjectFocus(tracker, "button", buttonTapped, 0.3f, true, false, true);
			fr.showPointer(UIObjectPointer.PreferredOrientation.LEFT);
		}
		
		private void buttonTapped() {
			AnalyticsWrapper.CustomEvent("Tutorial:selectedSectorChickletButton_"+(_tutorial as TutorialBattleSector)._sectorID);
			_tutorial.toNextStep(); 
		}
	}
	
	private class CompleteBattle : TutorialStep {
		public CompleteBattle(Tutorial t) : base(t) {}
		
		public override void tutorialStepAction() {
			// Outside the area context, the step waits for the next context switch and then reruns
			// itself, which reaches the branch below.
			if(!(Game.CONTROLLER.context is ContextArea)) {
				ContextLoader.CONTEXT_SWITCH += cSwitch;
			}
			else {
				// remove the leave button to force the player to win
				Game.CONTROLLER.contextArea.getModule<UIScreenBattleNew>().hideLeaveButton();
				//	listen for completion
				int sectorID = (_tutorial as TutorialBattleSector)._sectorID;
				// A sector with no record yet is watched for additions to the sectors set. An
				// existing record is watched for its own updates, such as a new star count.
				if(Game.ME["sectors"][sectorID] == null) {
					Game.ME["sectors"].ADD += sectorAdded;
				} else {
					Game.ME["sectors"][sectorID].UPDATE += sectorUpdated;
				}	
			}
		}

		private void cSwitch(Context.CONTEXT_MODE obj) {
			ContextLoader.CONTEXT_SWITCH -= cSwitch;
			tutorialStepAction();
		}
		
		private void sectorAdded(object sender, ParadigmEventArgs e) {
			Game.ME["sectors"].ADD -= sectorAdded;
			AnalyticsWrapper.CustomEvent("Tutorial:selectedSectorCompleted_"+(_tutorial as TutorialBattleSector)._sectorID);
			_tutorial.toNextStep();
		}
		
		private void sectorUpdated(object sender, ParadigmEventArgs e) {
			int sectorID = (_tutorial as TutorialBattleSector)._sectorID;
			Game.ME["sectors"][sectorID].UPDATE -= sectorUpdated;

			// Sector ids 4 and above log the whole tutorial as complete and force an achievement
			// scan. Lower ids log a per-sector completion event.
			if (sectorID >= 4)
			{
				AnalyticsWrapper.CustomEvent("Tutorial:complete");
				PublishingAchievements.forceScan();
			}
			else
			{
				AnalyticsWrapper.CustomEvent("Tutorial:selectedSectorCompleted_" + sectorID);
			}
			_tutorial.toNextStep();
		}
	}
}
