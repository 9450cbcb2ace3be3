/*
 * Drives the top-right mission panel as a state machine over one shared mission row, `current`.
 * The constructor finds the panel's child widgets, wires the accept and claim buttons, then enters
 * StateInit. StateInit picks the best mission and routes to the no-mission, new (not yet revealed)
 * or in-progress state. In-progress polls progress and moves to ready once the objective is met;
 * ready raises MISSION_READY; claiming runs a MissionClaimer and returns to StateInit from its
 * callback. While active, the new, in-progress and ready states listen to the row's UPDATE and
 * restart from StateInit when it changes in a fleet or area context.
 */
using System;
using Holoville.HOTween;
using UnityEngine;

public class UIMissionDisplay : StateMachine
{
	private class StateInit : MissionDisplayState
	{
		override public void enter()
		{
			display = _machine as UIMissionDisplay;
			// Re-read on every entry, so returning here after a claim or a row change shows
			// whichever mission is now best.
			display.current = MissionHelpers.bestMission;

			if(display.current == null)
			{
				_machine.toState<StateNoMission>();
			}
			else if(display.getCurrentRevealed())
			{
				// A revealed mission skips the incoming-transmission prompt and goes straight to
				// progress display.
				_machine.toState<StateMission>();
			}
			else
			{
				_machine.toState<StateNewMission>();
			}
		}
	}

	public delegate void ReadyHandler();
	/// <summary>
	/// Raised from StateReady.enter each time that state is entered, and only when at least one
	/// handler is attached.
	/// </summary>
	public event ReadyHandler MISSION_READY;

	private class MissionDisplayState : State
	{
		static int enterCount = 0;
		static int exitCount = 0;
		protected UIMissionDisplay display;

		/// <summary>
		/// The row actually subscribed to is kept so that removal unsubscribes from that same row
		/// even if display.current has since been replaced.
		/// </summary>
		private ParadigmRow _listenTarget;
		/// <summary>
		/// Guards against adding the handler twice or removing one that was never added.
		/// </summary>
		private bool _hasListeners = false;

		override public void enter()
		{
			base.enter();
			display = _machine as UIMissionDisplay;
		}

		override public void exit()
		{
			base.exit();
		}

		protected void setupOnChangeListener()
		{
			if(_hasListeners == false)
			{
				_hasListeners = true;
				_listenTarget = (_machine as UIMissionDisplay).current;
				_listenTarget.UPDATE += updateOnValueChange;
			}
		}

		protected void removeOnChangeListener()
		{
			if(_hasListeners == true)
			{
				_hasListeners = false;
				_listenTarget.UPDATE -= updateOnValueChange;
			}
		}

		/// <summary>
		/// Row changes in any other context are ignored, so the panel keeps its state until it is
		/// next re-entered.
		/// </summary>
		private void updateOnValueChange(object s, ParadigmEventArgs e)
		{
			if(Game.CONTROLLER.context is ContextFleet ||
			   Game.CONTROLLER.context is ContextArea)
			{
				_machine.toState<StateInit>();
			}
		}
	}

	private class StateNewMission : MissionDisplayState
	{
		/// <summary>
		/// Drives tickModalCheck so the orange arrow hides while a modal covers the screen.
		/// </summary>
		private TickingTimer _modalCheckTimer;


		override public void enter()
		{
			base.enter();

			display.setLayoutNew();
			display.setMissionText("INCOMING TRANSMISSION:  New mission available");
			// Restarts the typewriter so the prompt types out afresh on each entry.
			display._missionText.GetComponent<TypewriterEffect>().ResetToBeginning();
			display.flashMissionText();

			_modalCheckTimer = new TickingTimer(0.1f, 0, null, tickModalCheck);

			setupOnChangeListener();
		}

		override public void exit()
		{
			base.exit();

			// Completes the typing immediately so no half-typed text is left for the next state.
			display._missionText.GetComponent<TypewriterEffect>().Finish();

			display.stopMissionTextFlash();
			// The flash tween and the timer are both created in enter, so exit has to stop both or
			// they keep running against the shared labels.
			_modalCheckTimer.dispose();

			removeOnChangeListener();
		}

		private void tickModalCheck()
		{
			if(Modal.AnyOpen)
			{
				display._arrowOrange.alpha = 0;
			}
			else
			{
				display._arrowOrange.alpha = 1;
			}
		}
	}

	private class StateMission : MissionDisplayState
	{
		private TickingTimer _missionCheckTimer;

		override public void enter()
		{
			base.enter();

			// Subscribed before the completeness check because enter may switch straight to
			// StateReady, and the exit that follows then removes this listener.
			setupOnChangeListener();

			display.setLayoutInProgress();
			display.populateWith((_machine as UIMissionDisplay).current);
			display._missionText.GetComponent<TypewriterEffect>().ResetToBeginning();

			if(isComplete())
			{
				_machine.toState<StateReady>();
			}
			else
			{
				// Only created when the mission is not already complete, which is why exit checks
				// it for null.
				_missionCheckTimer = new TickingTimer(1, 0, null, tickValueCheck);
			}
		}

		override public void exit()
		{
			base.exit();

			display._missionText.GetComponent<TypewriterEffect>().Finish();
			if (_missionCheckTimer != null)
			{
				_missionCheckTimer.dispose();
			}

			removeOnChangeListener();
		}

		/// <summary>
		/// The row's "current" field is the target count and missionProgress(type) is the player's
		/// progress; e.g. progress 7 with target 5 is clamped to 5, shows "5/5" and moves to
		/// StateReady.
		/// </summary>
		private void tickValueCheck()
		{
			int current = MissionHelpers.missionProgress((_machine as UIMissionDisplay).current.getInt("type"));
			int objective = (_machine as UIMissionDisplay).current.getInt("current");
			
			current = Math.Min(current, objective);
			
			string progress = current + "/" + objective;
			(_machine as UIMissionDisplay).progressText.text = progress;

			if(current >= objective)
			{
				_machine.toState<StateReady>();
			}
		}

		/// <summary>
		/// Same test as tickValueCheck but without clamping or updating the label; used only to
		/// decide the state on entry.
		/// </summary>
		public bool isComplete()
		{
			int current = MissionHelpers.missionProgress(display.current.getInt("type"));

			if(current >= display.current.getInt("current"))
			{
				return true;
			}

			return false;
		}
	}

	private class StateReady : MissionDisplayState
	{
		private TickingTimer _modalCheckTimer;

		override public void enter()
		{
			base.enter();

			display.setLayoutReady();
			display.populateWith((_machine as UIMissionDisplay).current);
			display._missionText.GetComponent<TypewriterEffect>().ResetToBeginning();

			if ((_machine as UIMissionDisplay).MISSION_READY != null)
			{
				(_machine as UIMissionDisplay).MISSION_READY();
			}

			_modalCheckTimer = new TickingTimer(0.1f, 0, null, tickModalCheck);

			setupOnChangeListener();
		}

		private void tickModalCheck()
		{
			if(Modal.AnyOpen)
			{
				display._arrowBlue.alpha = 0;
			}
			else
			{
				display._arrowBlue.alpha = 1;
			}
		}

		override public void exit()
		{
			_modalCheckTimer.dispose();

			removeOnChangeListener();
		}
	}

	private class StateClaiming : MissionDisplayState
	{
		override public void enter()
		{
			base.enter();

			// Claims by mission id; claimCallback only sends the machine back to StateInit, and
			// this state has no timeout or error path of its own.
			new MissionClaimer(display.current.getInt("id"), claimCallback, "mission2_claim_from_main_screen", false, null, true);

			display._missionText.GetComponent<TypewriterEffect>().Finish();
		}

		override public void exit()
		{
			base.exit();
		}

		private void claimCallback()
		{
			// Going back through StateInit picks the next best mission, or no mission if none
			// remains.
			display.toState<StateInit>();
		}
	}

	private class StateNoMission : MissionDisplayState
	{
		override public void enter()
		{
			base.enter();
			display = _machine as UIMissionDisplay;

			// Only fades the background sprite; the other widgets keep whatever layout the
			// previous state set.
			display.setLayoutNoMission();
		}
	}

	private UIManager _uiManager;
	private GameObject _missionDisplay;
	/// <summary>
	/// Mission row being shown; set by StateInit and read by every other state.
	/// </summary>
	private ParadigmRow current;
	private Tweener _missionFlashTween;
	private GameObject _newMissionButton;
	private GameObject _helpButton;
	private GameObject _claimButton;

	private UISprite _arrowBlue;
	private UISprite _arrowOrange;

	private UILabel _missionText;
	private UILabel _progressText;

	private EventDelegate claimButtonDelegate;

	private static Color missionReadyColor = new Color(0.8431f, 0.4196f, 0.0758f);
	private static Color missionNormalColor = new Color(1f, 1f, 1f);
	private static Color missionFlashColor = new Color(1f, 0.7804f, 0.6039f);

	/// <summary>
	/// All widgets are looked up before toState&lt;StateInit&gt;() at the end, because entering a
	/// state immediately uses them.
	/// </summary>
	public UIMissionDisplay (UIManager uiManager)
	{
		_uiManager = uiManager;

		_missionDisplay = _uiManager.transform.Find("topRight").Find("mission").gameObject;


		_missionDisplay.GetComponentInChildren<TypewriterEffect>().redrawOnEnable = false;

		_newMissionButton = _missionDisplay.transform.Find("newMissionButton").gameObject;
		_helpButton = _missionDisplay.transform.Find("greyButton").gameObject;
		_claimButton = _missionDisplay.transform.Find("orangeButton").gameObject;

		_arrowBlue = _missionDisplay.transform.Find("arrowBlue").gameObject.GetComponent<UISprite>();
		_arrowOrange = _missionDisplay.transform.Find("arrowOrange").gameObject.GetComponent<UISprite>();

		_missionText = _missionDisplay.transform.Find("text").GetComponent<UILabel>();
		_progressText = _missionDisplay.transform.Find("progress").GetComponent<UILabel>();

		UIButton newMissionButtonUIButton = _newMissionButton.GetComponentInChildren<UIButton>();
		newMissionButtonUIButton.onClick.Add(new EventDelegate(tapNewMissionAccept));

		UIButton claimButtonButton = _claimButton.GetComponentInChildren<UIButton>();
		claimButtonButton.onClick.Add(new EventDelegate(tapClaimButton));

		toState<StateInit>();
	}

	private void tapClaimButton()
	{
		// Ignores repeat taps while a claim is running, so only one MissionClaimer is started at a
		// time.
		if(_state is StateClaiming == false)
		{
			toState<StateClaiming>();
		}
	}

	private void tapNewMissionAccept()
	{
		// Saved before switching so that a later StateInit sees the mission as revealed and goes
		// to StateMission instead of the prompt.
		saveCurrentRevealed();
		toState<StateMission>();
		SoundPlayer.PlaySound("teletype");
	}

	public void finishTypewriterEffect()
	{
		_missionText.GetComponent<TypewriterEffect>().Finish();
	}

	public bool isClaimable()
	{
		return (_state is StateReady);
	}

	private UILabel progressText
	{
		get {
			return _progressText;
		}
	}

	public void setMissionText(string text)
	{
		_missionText.text = text;
	}

	public void populateWith(ParadigmRow row)
	{
		GameObject layout = _missionDisplay;

		// The text read from the row's type here is replaced by the MissionSpecialFunctions text
		// for the mission id.
		string text = Convert.ToString(row.type()["text"]);
		string objective = row.getString("current");
		int current = MissionHelpers.missionProgress(row.getInt("type"));
		int maximum = row.getInt("current");

		text = MissionSpecialFunctions.getMissionTextSpecialFunction(row.getInt("id"));

		// Rarity objectives store a rarity key in "current", which is swapped for the localised
		// rarity name; other types insert the raw value.
		if(row.getString("objective_type").Equals("rarity"))
		{
			text = text.Replace("%OBJECTIVE", TypeSelect.select("rarities", objective).getString("name", true));
		}
		else
		{
			text = text.Replace("%OBJECTIVE", objective);
		}

		// e.g. progress 3 of 10 gives "3/10" and the "mission" prefix; progress 12 of 10 gives
		// "10/10" and "mission_complete".
		current = Math.Min(current, maximum);
		
		string progress = current + "/" + maximum;
		
		if(_missionText != null)
		{
			_missionText.text = (current >= maximum ? Stringuistics.get("UIMissionDisplay", "mission_complete") : Stringuistics.get("UIMissionDisplay", "mission")) + text;
		}
		
		layout.transform.Find("progress").GetComponent<UILabel>().text = progress;
	}

	/// <summary>
	/// New mission: only the accept button and the orange arrow are shown, progress is hidden and
	/// the background is blue.
	/// </summary>
	public void setLayoutNew()
	{
		_newMissionButton.SetActive(true);
		_helpButton.SetActive(false);
		_claimButton.SetActive(false);

		_arrowBlue.alpha = 0;
		_arrowOrange.alpha = 1;

		_missionText.gameObject.SetActive(true);
		_progressText.gameObject.SetActive(false);
		_missionText.color = missionReadyColor;

		_missionDisplay.GetComponent<UISprite>().spriteName = "ICON_BG_BLUE";
	}

	/// <summary>
	/// Ready: the claim button and the blue arrow are shown, with the text and progress in the
	/// ready colour.
	/// </summary>
	public void setLayoutReady()
	{
		_newMissionButton.SetActive(false);
		_helpButton.SetActive(false);
		_claimButton.SetActive(true);
		
		_arrowBlue.alpha = 1;
		_arrowOrange.alpha = 0;

		_missionText.gameObject.SetActive(true);
		_progressText.gameObject.SetActive(true);
		_missionText.color = missionReadyColor;
		_progressText.color = missionReadyColor;

		_missionDisplay.GetComponent<UISprite>().spriteName = "ICON_BG_DARK";
	}

	/// <summary>
	/// In progress: no buttons or arrows, with text and progress in the normal white.
	/// </summary>
	public void setLayoutInProgress()
	{
		_newMissionButton.SetActive(false);
		_helpButton.SetActive(false);
		_claimButton.SetActive(false);

		_arrowBlue.alpha = 0;
		_arrowOrange.alpha = 0;
		
		_missionText.gameObject.SetActive(true);
		_progressText.gameObject.SetActive(true);
		_missionText.color = missionNormalColor;
		_progressText.color = missionNormalColor;

		_missionDisplay.GetComponent<UISprite>().spriteName = "ICON_BG_DARK";
	}

	public void setLayoutNoMission()
	{
		_missionDisplay.GetComponent<UISprite>().alpha = 0;
	}

	public void flashMissionText()
	{
		// Tweens the text colour to the flash colour over 2 and back endlessly (loops -1, yoyo)
		// until stopMissionTextFlash kills it.
		_missionFlashTween = HOTween.To(_missionText, 2, "color", missionFlashColor);
		_missionFlashTween.loops = -1;
		_missionFlashTween.loopType = LoopType.Yoyo;
	}

	public void stopMissionTextFlash()
	{
		_missionFlashTween.Kill();
	}

	private string missionStateKey
	{
		get {
			return MissionHelpers.getMissionStateKey(current.getInt("id"));
		}
	}

	/// <summary>
	/// Looks up the player's count for this mission id in mission2_lines, using 0 when there is no
	/// entry, and asks MissionHelpers whether that id and count pair is revealed;
	/// saveCurrentRevealed stores the same pair, so both must read the count the same way.
	/// </summary>
	private bool getCurrentRevealed()
	{
		int tempCurrent = 0;
		int id = current.getInt("id");

		if (Game.ME["mission2_lines"][id] != null)
		{
			tempCurrent = Game.ME["mission2_lines"][id].getInt("current");
		}

		return MissionHelpers.getRevealed(id, tempCurrent);
	}

	public void saveCurrentRevealed()
	{
		int current = 0;
		int id = this.current.getInt("id");

		
		if (Game.ME["mission2_lines"][id] != null)
		{
			current = Game.ME["mission2_lines"][id].getInt("current");
		}
		
		MissionHelpers.saveRevealed(id, current);
	}
}
