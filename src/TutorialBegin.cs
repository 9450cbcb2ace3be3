/*
 * Runs the first play session. The player visits a preset spoofed fleet, sees an intro advisor and
 * fights sector 1, deploying ships and using an ability. Then the spoof is unloaded and the player
 * claims the battle rewards. _spoofer is set in the first step and read by unspoof, so SpoofFleet
 * must run before UnloadSpoofData. Steps advance on a context switch, a modal close, a tap or a
 * server reply. The tutorial counts as done when sector 1 has at least one star, or when it was
 * skipped.
 */
using System;
using UnityEngine;

public class TutorialBegin : Tutorial {
	protected UserSpoofer _spoofer = null;

	public TutorialBegin(TutorialManager manager) : base(manager) {
		addStep(new SpoofFleet(this));
		addStep(new TutorialEnsureSkipButton(this));
		addStep(new DisplayAdvisor(this));
		addStep(new DeployRings(this));
		addStep(new IntroduceAbilities(this));
		addStep(new UnloadSpoofData(this));
		addStep(new CollectResources(this));
	}
	
	public override bool isTutorialComplete() {
		if(TutorialManager.skipped) { return true; }
		
		//	the player must have at least one star on sector 1
		return Game.ME["sectors"][1] != null && Game.ME.sectorStars(1) > 0;
	}
	
	//	just a convenience =)
	public void unspoof(Action<ServerRequest> callback) {
		// The defaultFleet preference goes back to 1 straight away, without waiting for
		// unloadFleet to report through the callback.
		_spoofer.unloadFleet(callback);
		PlayerPrefs.SetInt("defaultFleet", 1);
	}
	
	private class SpoofFleet : TutorialStep {
		public SpoofFleet(Tutorial t) : base(t) {}
		
		public override void tutorialStepAction() {
			AnalyticsWrapper.CustomEvent("Tutorial:started");

			// Sets fleet 3 as the default and the fleet-visit context as the last requested one.
			// spoofDoneCallback is handed to the spoofer, and this step continues there.
			PlayerPrefs.SetInt("defaultFleet", 3);
			(_tutorial as TutorialBegin)._spoofer = new UserSpoofer("700", "3", Game.ME.id, "3", true, spoofDoneCallback);
			PlayerPrefs.SetInt("lastRequestedContext", (int)Context.CONTEXT_MODE.FLEET_VISIT);
		}
		
		public void spoofDoneCallback() {
			// Subscribes before requesting the switch so the switch event is not missed. The
			// handler removes itself and then advances.
			ContextLoader.CONTEXT_SWITCH += switchIt;
			ParadigmRowSet slotrow = Game.ME["fleet_slots"];
			Debug.Log("Count before visit: " + slotrow.count);
			Game.CONTROLLER.toContext(Context.CONTEXT_MODE.FLEET_VISIT, null, 0, "700");
		}

		private void switchIt(Context.CONTEXT_MODE mode) {
			ContextLoader.CONTEXT_SWITCH -= switchIt;
			_tutorial.toNextStep();
		}
	}

	private class DisplayAdvisor : TutorialStep {
		public DisplayAdvisor(Tutorial t) : base(t) {}
		
		public override void tutorialStepAction() {
			// Hides the top corners of the visit screen while the intro advisor is shown.
			GameObject screenVisit = GameObject.Find("screenVisit(Clone)");
			screenVisit.transform.Find("topRight").gameObject.SetActive( false );
			screenVisit.transform.Find("topLeft").gameObject.SetActive( false );


			ModalAdvisor ma = Game.CONTROLLER.modalLauncher.advisor(1000);

			ParadigmRowSet slotrow = Game.ME["fleet_slots"];

			ma.CLOSE += advisorDone;
		}
		
		private void advisorDone(object sender, System.EventArgs e) {
			// If the tutorial was skipped while the advisor was open, no battle is started and the
			// tutorial does not advance.
			if(TutorialManager.skipped) { return; }
			// Input is blocked and the waiter is set up before toContext. That way the next step
			// starts only after the switch into the battle for sector 1 with the default fleet.
			TutorialWaiter tw = new TutorialWaiter();
			UIBlocker.block(100);
			tw.waitForContextSwitch(() => { 
				UIBlocker.unblock();
				AnalyticsWrapper.CustomEvent("Tutorial:finishedIntroAdvisor");
				_tutorial.toNextStep();
			},0.05f);

			Game.CONTROLLER.toContext( Context.CONTEXT_MODE.ADVANCED_BATTLE,Game.ME.defaultFleet,1);

		}
	}
	
	private class DeployRings : TutorialStep {
		public DeployRings(Tutorial t) : base(t) {}
		
		public override void tutorialStepAction() {
			// Ship selection, the ability and crew sections and the leave button are all locked
			// here. The player can only deploy. IntroduceAbilities later restores selection and
			// abilities.
			DeploymentManagerSelection.canSelectShip = false;
			Game.CONTROLLER.context.getModule<UIScreenBattleNew>().setAbilitySectionActive(false);
			Game.CONTROLLER.context.getModule<UIScreenBattleNew>().setCrewSectionActive(false);
			Game.CONTROLLER.context.getModule<UIScreenBattleNew>().hideLeaveButton();
			
			// doneShipDeploy advances the tutorial. cameraPanDone only shows advisor 1001 and does
			// not advance.
			DeploymentRingCreator drc = new DeploymentRingCreator(3,20f,-500f, doneShipDeploy, null, cameraPanDone);
		}
		
		private void doneShipDeploy() {
			AnalyticsWrapper.CustomEvent("Tutorial:deployedShips");
			_tutorial.toNextStep();
		}

		private void cameraPanDone() {
			Game.CONTROLLER.modalLauncher.advisor(1001);
		}
	}
	
	private class IntroduceAbilities : TutorialStep {
		public IntroduceAbilities(Tutorial t) : base(t) {}
		
		public override void tutorialStepAction() {
			// unlock
			DeploymentManagerSelection.canSelectShip = true;
			// Four seconds into the battle, this clears any selection and pauses. It then points
			// at the first ship frame and opens advisor 1002.
			Game.SINGLETON.DelayedCallback(delegate {
				Game.CONTROLLER.context.getModule<DeploymentManager>().selection.removeAllSelections();
				Game.CONTROLLER.context.getModule<DeploymentManager>().chicklets.becomeUISelected(null);
				Game.CONTROLLER.context.getModule<PauseManager>().pause();
				
				UIScreenBattleNew battle_screen = Game.CONTROLLER.context.getModule<UIScreenBattleNew>();
				battle_screen.setAbilitySectionActive(true);
				
				UIGrid ship_grid = battle_screen.screenVisual.transform.Find("bottom/bottomLeft/lineGuideShip/ship/trayShip/grid").GetComponent<UIGrid>();
				GameObject first_frame = ship_grid.GetChild(0).gameObject;
				//	move rarity frame to the back
					Transform[] all_frames = ship_grid.GetComponentsInChildren<Transform>();
					// Every frameRarity child is pushed back so the rarity frames draw behind the
					// focused ship frame.
					foreach(Transform t in all_frames) {
						if(t.name == "frameRarity") { NGUITools.PushBack(t.gameObject); }
					}
				
				UIObjectFocus f = new UIObjectFocus(first_frame, null, buttonClickCB, 0.3f, true, false, true);
				f.showPointer(UIObjectPointer.PreferredOrientation.RIGHT);
				
				ModalAdvisor ma = Game.CONTROLLER.modalLauncher.advisor(1002);
				ma.CLOSE += onAdvisorClose;
			}, 4f);
		}
		
		/// <summary>
		/// Closing the advisor lifts only the Fire pause. Tapping the focused frame calls
		/// unpauseOverride and advances.
		/// </summary>
		private void onAdvisorClose(object sender, System.EventArgs e) { Game.CONTROLLER.context.getModule<PauseManager>().unpause(PauseManager.PauseType.Fire); }
		
		private void buttonClickCB() {
			Game.CONTROLLER.context.getModule<PauseManager>().unpauseOverride();
			AnalyticsWrapper.CustomEvent("Tutorial:usedAbilityInBattle");
			_tutorial.toNextStep();
		}
	}
	
	private class UnloadSpoofData : TutorialStep {
		public UnloadSpoofData(Tutorial t) : base(t) {}
		
		public override void tutorialStepAction() {
			(_tutorial as TutorialBegin).unspoof(unspoofCB);
		}
		private void unspoofCB(ServerRequest r) { _tutorial.toNextStep(); }
	}
	
	private class CollectResources : TutorialStep {
		public CollectResources(Tutorial t) : base(t) {}
		
		public override void tutorialStepAction() {
			ModalBattleSummary m = Modal.GetModal<ModalBattleSummary>();
			// Polls every 0.5 seconds until the battle summary modal exists, then hooks its claim
			// button.
			if(m == null) { Game.SINGLETON.DelayedCallback(tutorialStepAction, 0.5f); }
			else {
				m.visual.transform.Find("claimButton/button").GetComponent<UIButton>().onClick.Add( new EventDelegate(claimTapped) );
			}
		}
		
		/// <summary>
		/// The claim tap puts a pointer on the continue button. The next tap there points at the
		/// same button again, and only the tap after that advances the tutorial.
		/// </summary>
		private void claimTapped() {
			ModalBattleSummary m = Modal.GetModal<ModalBattleSummary>();
			var obl = m.visual.transform.Find("continueButton");
			UIObjectFocus f = new UIObjectFocus( obl.gameObject, "button", collectTapped, 0.3f, true, false, true );
			f.showPointer(UIObjectPointer.PreferredOrientation.BOTTOM);
		}
		
		private void collectTapped() {
			ModalBattleSummary m = Modal.GetModal<ModalBattleSummary>();
			var obl = m.visual.transform.Find("continueButton");
			UIObjectFocus f = new UIObjectFocus( obl.gameObject, "button", continueTapped, 0.3f, true, false, true );
			f.showPointer(UIObjectPointer.PreferredOrientation.BOTTOM);
		}
		
		private void continueTapped() {
			AnalyticsWrapper.CustomEvent("Tutorial:completedSector1");
			_tutorial.toNextStep();
		}
	}
}
