/*
 * Lets the player rename the default fleet. The constructor builds the visual and fills it once.
 * Confirm sends the label text to the server, and cancel closes without a request.
 */
using UnityEngine;
using System;

public class ModalSidePanelFleetName:Modal
{
	bool _firstFill = true;
	private UILabel _fleetName;
	private Action _callback;

	public ModalSidePanelFleetName (Action nameChangeCallback = null)
	{
		_callback = nameChangeCallback;
		createVisual ();
		fill ();
	}
	private void fill()
	{
		if (_firstFill)
		{
			_fleetName = first("textNameInput").GetComponent<UILabel>();
			_fleetName.text = Game.ME.defaultFleet.getString("name");
			_visual.transform.Find("sharedBackgroundLarge/background/confirmButton/button").GetComponent<UIButton>().onClick.Add(new EventDelegate(tapConfirm));
			_visual.transform.Find("sharedBackgroundLarge/background/cancelButton/button").GetComponent<UIButton>().onClick.Add(new EventDelegate(tapCancel));
		}
	
		_firstFill = false;
	}
	private void tapConfirm()
	{
		Debug.Log ("CONFIRM");
		Game.CONTROLLER.server.FleetRename(Game.ME.defaultFleet, _fleetName.text, acceptedNameCallback);
	}
	private void tapCancel()
	{
		close ();
	}
	/// <summary>
	/// Runs only after the server answers the rename, so the caller's callback runs before the
	/// modal closes. With a null callback the modal just closes.
	/// </summary>
	private void acceptedNameCallback(ServerRequest req)
	{
		if (_callback != null)
		{
			_callback ();
			
		}
		close ();
	}
}
