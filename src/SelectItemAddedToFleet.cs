using System;
using UnityEngine;

/// <summary>
/// if an craft is added to the fleet or a component is added to a cs or a module is added to an item
/// pass it in and it will drive the user to the changed item
/// </summary>
public class SelectItemAddedToFleet
{
	private ParadigmRow _row;
	private ParadigmRow _component;
	private TickingTimer _timer;
	private Action _callback;
	private int _fleet;

	public SelectItemAddedToFleet(ParadigmRow item, bool capitalShipComponent, Action callback = null) 
	{
		_callback = callback;

		if(capitalShipComponent)
		{
			_row = Game.ME["capital_ships"].where("id", item.getInt("host"), "=").first();
			_component = item;
			// The fleet is read through _row only once the null check passes, so a missing capital
			// ship is skipped.
			if (_row != null)
			{
				_fleet = Game.ME["capital_ship_joins"].where("capital_ship", _row.getInt("id"), "=").first().getInt("fleet");
				selectItem();
			}
		}
		else
		{
			_row = item;
			_fleet = _row.getInt("fleet");
			// A craft that is not in a fleet directly takes the fleet of its host ship. Without a
			// host it is not selected.
			if (_fleet == 0)
			{
				if (_row.getInt("host_ship")	!= 0)	{ _fleet = Game.ME["ships"].where("id", _row.getString("host_ship"), "=").first().getInt("fleet"); }
				else							{ Debug.Log("Given ship is not in the fleet"); return; } //we should only get ships/craft in the fleet
			}

			selectItem();
		}
	}
	/// <summary>
	/// finds the game object of a crew or craft row in the fleet view. returns null when not in the fleet view or not found
	/// </summary>
	/// <param name="crewOrCraft"></param>
	/// <returns></returns>
	public static GameObject findObjectInFleet(ParadigmRow crewOrCraft)
	{
		if (Game.CONTROLLER.context.mode == Context.CONTEXT_MODE.FLEET)
		{
			if (crewOrCraft.rowSet.name == "crew")
			{
				if (crewOrCraft.getInt("fleet") == Game.ME.defaultFleet.getInt("id"))
				{
					return GameObject.Find("Hub");
				}
			}
			else //crafts have to be found with FindObject
			{
				BaseCraft[] crafts = UnityEngine.Object.FindObjectsOfType<BaseCraft>();
				foreach (BaseCraft craft in crafts)
				{
					if (crewOrCraft.Equals(craft.row))
					{
						// The selectable object is the Animator parent of the craft, not the craft
						// itself.
						return craft.transform.gameObject.GetComponentInParent<Animator>().gameObject;
					}
				}
			}
		}
		return null;
	}

	private void selectItem()
	{
		if (Game.CONTROLLER.context.mode != Context.CONTEXT_MODE.FLEET)
		{
			Game.CONTROLLER.toContext(Context.CONTEXT_MODE.FLEET);
		}
		Game.CONTROLLER.contextFleet.getModule<FleetHubFleetSelector>().setFleet(Game.ME["fleets"][_fleet]);
		if(_row.rowSet.name.Equals("crew"))
		{
			// Crew live in the hub, so they are selected at once. Craft wait for the fleet view to
			// spawn.
			Game.CONTROLLER.contextFleet.getModule<FleetHubState>().tapped(GameObject.Find("hubCollider"));
			if (_callback != null)	{ _callback(); }
		}
		else
			_timer = new TickingTimer(0.1f, 0, null, checkForItem);
		
	}

	private void checkForItem()
	{
		BaseCraft[] crafts = UnityEngine.Object.FindObjectsOfType<BaseCraft>();
		foreach (BaseCraft craft in crafts)
		{
			if (_row.Equals(craft.row))
			{
				GameObject gobj = craft.transform.gameObject.GetComponentInParent<Animator>().gameObject;
				Game.CONTROLLER.contextFleet.getModule<FleetHubState>().tapped(gobj);
				
				//position the camera on
				CameraSetterUpper.positionCameraOn(gobj.transform.position, true, 0.5f, false);

				// The timer is stopped only on a match, so polling continues until the craft
				// appears.
				_timer.dispose();

				if (_callback != null)	{ _callback(); }
				return;
			}
		}
		return;
	}
}
