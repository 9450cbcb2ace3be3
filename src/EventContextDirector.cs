using MiniJSON;
using System;
using System.Collections.Generic;
using UnityEngine;

/*
 * Can trigger new events, and start them right away. Basically, logic + follow up to EventTriggers
 */
public class EventContextDirector : IModule { 
	/// <summary>
	/// Holds at most one placement, since placeNewEvents adds one and breaks; empty means no giver
	/// is currently shown.
	/// </summary>
	private List<NewEventPlacement> _newEventPlacements = new List<NewEventPlacement>();

	public EventContextDirector()
	{
	}

	public void start()
	{
		// Placed before subscribing, so a trigger firing during start cannot add a second
		// placement.
		placeNewEvents();

		EventTriggers.NEW_EVENT    += newEvent;
	}

	public void placeNewEvents()
	{
		// We only permit one at a time when starting them. This avoids them falling over on each
		// other, should just add a "try" if nothing starts. 
		foreach (ParadigmRow e in Game.ME["events"].where("state", "new").sort("priority", false))
		{
			// Only the highest-priority "new" event gets a giver; nothing is added when there are
			// no new events.
			_newEventPlacements.Add(new NewEventPlacement(e, eventStarted));
			break;
		}
	}

	private void newEvent()
	{
		// Skips while a giver is already waiting, keeping the one-at-a-time rule.
		if (_newEventPlacements.Count == 0)
		{
			placeNewEvents();
		}
	}

	private void eventStarted(NewEventPlacement p)
	{
		// Removing before placing again lets the next new event get its giver.
		_newEventPlacements.Remove(p);
		placeNewEvents();
	}

	public void dispose()
	{
		EventTriggers.NEW_EVENT    -= newEvent;
	}

	private class NewEventPlacement
	{
		private ParadigmRow _e;
		private GameObject _g;
		private Action<NewEventPlacement> _startedCallback;

		public NewEventPlacement(ParadigmRow e, Action<NewEventPlacement> startedCallback)
		{
			_e = e;
			_g = Game.CONTROLLER.context.getModule<ItemFactory>().createNewEventGiver(begin);
			_startedCallback = startedCallback;
		}

		private void begin()
		{
			// Reads the dialog of goal 0 for this event type and serializes it into the script the
			// modal launcher expects.
			string script = MiniJSON.Json.Serialize(ModalEvents.getGoal(_e.getInt("type"), 0)["dialog"]);
			Game.CONTROLLER.modalLauncher.dialog(script, afterDialog, ModalDialog.Mode.EventSystem);
			// The giver is destroyed as soon as it is tapped, so it cannot start the same event
			// twice.
			GameObject.DestroyImmediate(_g);
		}

		private void afterDialog()
		{
			Game.CONTROLLER.server.EventStarted(_e.getInt("type"), afterStarted);
		}

		private void afterStarted(ServerRequest s)
		{
			// forcing button update in both contexts, because mismatch can happen
			if (Game.CONTROLLER.context is ContextFleet)
			{
				Game.CONTROLLER.context.getModule<UIManagerFleet>().eventsManager.toNewEvent(_e); 
			}
			else if (Game.CONTROLLER.context is ContextBase)
			{
				Game.CONTROLLER.context.getModule<UIManagerBase>().eventsManager.toNewEvent(_e); 
			}
			// Only after the server confirms the start does the director move on to the next
			// event.
			_startedCallback(this);
		}
	}
}
