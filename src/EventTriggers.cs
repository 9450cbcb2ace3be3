using UnityEngine;


/*
 * Class for managing any event whose beginning the player needs to be aware of.
 */
public class EventTriggers : IModule
{
	public delegate void NewEvent();
	public static event NewEvent NEW_EVENT; // for use with the displaying of a context - when new events occur, their display gets updated too

	public EventTriggers()
	{

	}

	public void start()
	{
		foreach (TypeRow<string, object> eventType in TypeSelect.select("events"))
		{
			// Runs once at start; an event the player already has is never triggered again.
			if (!alreadyHas(eventType) && hasRequirements(eventType))
			{
				trigger(eventType);
			}
		}
	}

	private bool alreadyHas(TypeRow<string, object> eventType)
	{
		return (Game.ME["events"][eventType.getInt("id")] != null);
	}

	private bool hasRequirements(TypeRow<string, object> eventType)
	{
		string eval = eventType.getString("trig_eval", false);
		// Event types with no trigger expression never trigger on their own.
		if (eval == string.Empty)
		{
			return false;
		}
		
		int reqifFReval = eventType.getInt("trig_amount");
		// Triggers when the evaluated condition reaches or passes trig_amount.
		return (EvaluateCondition.evaluate(eval) >= reqifFReval);
	}

	private void trigger(TypeRow<string, object> eventType)
	{
		Game.CONTROLLER.server.EventTrigger(eventType.getInt("id"), afterTrigger);
	}

	private void afterTrigger(ServerRequest s)
	{
		// Subscribers such as EventContextDirector react only after the server has confirmed the
		// trigger.
		if (NEW_EVENT != null)
			NEW_EVENT();
	}

	public void dispose()
	{
		// Nothing to dispose
	}
}
