/*
 * Holds the ordered chain of tutorials and drives it. The chain restarts at the index saved in the
 * player's current_tutorial value, and each finished tutorial starts the next through
 * doNextTutorial. Overall completion is judged only by the last tutorial in the list. The static
 * skipped flag is shared with every tutorial and step: once it is set, runs return early and
 * completion checks report true. Skipping asks for confirmation, tells the server, and on success
 * tears the game down and reloads the active scene.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

public class TutorialManager {
	private List<Tutorial> _tutorials = new List<Tutorial>();
	private int _currentTutorial;
	public static bool skipped = false;

	public TutorialManager() {
		//put the tutorials in a list here and create the constructors for the phases
		_tutorials = new List<Tutorial> ();
		// The list position is the index stored in current_tutorial, so reordering entries changes
		// which tutorial a saved value resumes.
		_tutorials.Add (new TutorialBegin(this));
		_tutorials.Add (new TutorialEquipShip(this, "bay1", 1, 1007, true));
		_tutorials.Add (new TutorialLevelShip(this));
		_tutorials.Add (new TutorialEquipInter(this));
		_tutorials.Add (new TutorialLevelInterceptor(this));
		_tutorials.Add (new TutorialBattleSector(this,2, 1011, false));
		_tutorials.Add (new TutorialEquipCaptain(this));
		_tutorials.Add (new TutorialLevelCaptain(this));
		_tutorials.Add (new TutorialEquipShip(this, "bay2", 2, 1008, false));
		_tutorials.Add (new TutorialBattleSector(this,3, 1026, false));
		_tutorials.Add (new TutorialSelectEventBeacon(this));
		_tutorials.Add (new TutorialCompleteEvent(this));
		_tutorials.Add (new TutorialBattleSector(this,4, 1029, true));
	}

	public bool doneTutorials() {
		if (skipped) {
			return true;
		}

		// Only the last tutorial's check decides this; earlier ones are not consulted.
		return _tutorials[_tutorials.Count-1].isTutorialComplete();
	}
	
	public void run() {
		if (skipped) {
			return;
		}

		// An index at or past the list length runs nothing.
		_currentTutorial = System.Convert.ToInt32(Game.ME.val("current_tutorial"));
		
		if (_currentTutorial < _tutorials.Count) {
			//is this last tutorial complete?
			if (_tutorials[_tutorials.Count-1].isTutorialComplete()) {
				Debug.Log("complete");
				_currentTutorial = _tutorials.Count;
				skipTutorial();
			} else {
				Debug.Log("Not complete, running " + _currentTutorial);
				_tutorials[_currentTutorial].run(0);
			}
		}
	}

	public void doNextTutorial() {
		if (skipped) {
			return;
		}

		// Past the end of the list nothing more runs.
		_currentTutorial ++;
		if (_currentTutorial < _tutorials.Count) {
			_tutorials[_currentTutorial].run(0);
		}
	}

	public void skipTutorial() {
		var buttons = new List<ModalGeneralButton> ();
		
		buttons.Add(new ModalGeneralButton("No",
			()=>{
			},
			"grey"));
		
		buttons.Add (new ModalGeneralButton ("Yes",
			() => {
			skipped = true;
			_currentTutorial = 100;
			// The server is sent 100, while the local index ends at the list length.
			Game.CONTROLLER.server.SkipTutorial(100, skipTutorialDone);
			_currentTutorial = _tutorials.Count;
		}, "orange"));
		
		var m = Game.CONTROLLER.modalLauncher.general(Stringuistics.get("TutorialManager", "skip_tutorial_confirm"), buttons, null, null);
		// Raises the dialog's panel depth so it draws above other NGUI panels.
		m.visual.GetComponentInParent<UIPanel>().depth = 200001;
	}

	private void skipTutorialDone(ServerRequest r) {
		// Only a result code of "1" triggers the reset and reload. Any other code leaves the local
		// skipped flag set without reloading.
		if (r.parsed["code"].ToString() == "1") {
			//reload, whole thing
			BootStrap.Reinitialize();
			ContextLoader.ClearAllContextSwitches();
			Game.CONTROLLER.context.dispose();
			Game.CONTROLLER.context = null;
			BaseItem.ClearAllDictionaries();
			Game.ME.reset();

			SoundPlayer.ClearQueue();
			SceneManager.LoadScene(SceneManager.GetActiveScene().buildIndex);
		}
	}
}
