/*
 * A waiting screen shown while a rift match assembles; its owner updates it through setState and
 * appendText. The start button runs one of two actions depending on the flag from the last
 * setState. The invite button opens the rift invite modal.
 */
using UnityEngine;
using System;

public class ModalRiftWaiting : Modal 
{
	private UILabel _waitingLabel;
	private GameObject _startButton;
	private GameObject _inviteButton;

	private Action _startNow;
	private Action _startRequest;

	private bool _start = true;
	private bool _firstFill = true;

	public ModalRiftWaiting(Action startNow, Action startRequest)
	{
		_startNow = startNow;
		_startRequest = startRequest;
		createVisual ();
		fill ();
	}

	private void fill()
	{
		if (_firstFill) 
		{
			_waitingLabel = first ("waitingLabel").GetComponent<UILabel> ();
			_startButton = first ("startNow");
			_inviteButton = first ("inviteButton");
			setButton (tapStartNow, null, "startNow");
			setButton (tapInviteButton, null, "inviteButton");
		}
		_firstFill = false;
	}

	public override void open ()
	{
		// _usePanel is cleared before the base open runs.
		_usePanel = false;
		base.open ();
	}

	public void appendText(string s)
	{
		// Text already contained in the label is not appended again, so repeated status fragments
		// do not stack.
		if (_waitingLabel.text.Contains (s) == false) 
		{
			_waitingLabel.text += s;
		}
	}

	public void setState(string s, bool startButton, bool inviteButton, bool replaceText = false) 
	{
		_waitingLabel.text = s;
		_start = startButton;
		// When replaceText is set, the start button is forced visible and relabelled "READY",
		// ignoring startButton's visibility. _start is still set from startButton: setState(s,
		// false, x, true) shows "READY", and a tap calls _startRequest.
		if (replaceText) {
			if (_startButton.GetActive() == false)
				_startButton.SetActive (true);
			_startButton.GetComponentInChildren<UILabel>().text = "READY";
		}
		else 
		{
			_startButton.SetActive(startButton);
		}

		_inviteButton.SetActive (inviteButton);
	}

	/// <summary>
	/// The choice between the two actions uses the flag from the most recent setState.
	/// </summary>
	private void tapStartNow()
	{
		if (_start) 
		{
			_startNow();
		}
		else 
		{
			_startRequest();
		}
	}

	private void tapInviteButton()
	{
		Game.CONTROLLER.modalLauncher.riftInvite ();
	}


}
