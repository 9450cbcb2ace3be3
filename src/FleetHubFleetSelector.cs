using System;
using UnityEngine;

/// <summary>
/// Holds the fleet being shown in the hub and raises events when that fleet, its captain or its
/// size limit changes.
/// </summary>
public class FleetHubFleetSelector : IModule
{
	// BEFORE_FLEET_CHANGED should only be used if the current fleet must be referenced inside the code somehow.
	public event EventHandler<EventArgs> BEFORE_FLEET_CHANGED;
	public event EventHandler<EventArgs> FLEET_CHANGED;
	
	public delegate void FleetCaptainChanged();
	public event FleetCaptainChanged FLEET_CAPTAIN_CHANGED;
	
	public delegate void FleetSizeLimitChanged();
	public event FleetCaptainChanged FLEET_SIZE_LIMIT_CHANGED;

	private GameObject  _hub;
	private ParadigmRow _current;
	private User _me;
	private const int maxFleetSize = 8;
	private ParadigmRow _knownCaptain;
	private int _knownLimit;
	
	public FleetHubFleetSelector()
	{
	}

	public void start()
	{
		_hub = Game.CONTROLLER.context.getModule<ItemFactory>().createFleetHub();
		_current = Game.CONTROLLER.contextFleet.isViewing
			       ? Game.CONTROLLER.contextFleet.who.getRowSet("fleets").first()
			       : Game.ME.defaultFleet;

		autoDetectFleet();
		
		Game.CONTROLLER.contextFleet.who["crew"].UPDATE += crewUpdate;
	}

	/// <summary>
	/// When viewing someone else's base, picks the fleet with the highest "power". If there are no
	/// fleets, maxFleet stays null and setFleet is not called.
	/// </summary>
	private void autoDetectFleet()
	{
		if (Game.CONTROLLER.contextFleet.who == Game.ME)
		{			
			// In my own base so go with default
			setFleet(Game.ME.defaultFleet);
		}
		else
		{
			// Find the strongest fleet in the field
			ParadigmRow maxFleet = null;
			// Starts at the lowest value, so any fleet can be picked. Ties keep the first
			// fleet found.
			int maxPower = int.MinValue;
			foreach (ParadigmRow f in Game.CONTROLLER.contextFleet.who.getRowSet("fleets"))
			{
				int tempPower = f.getInt("power");
				if (tempPower > maxPower)
				{
					maxPower = tempPower;
					maxFleet = f;
				}
			}
			if (maxFleet != null)
			{
				setFleet(maxFleet);
			}
		}
	}

	/// <summary>
	/// The owner, captain and size limit are read from the fleet's own row set before FLEET_CHANGED
	/// fires. That way listeners already see the new state.
	/// </summary>
	public void setFleet(ParadigmRow fleet)
	{
		this._me = fleet.rowSet.paradigmObject as User;
		_knownCaptain = this._me["crew"].where("is_captain", 1, "=").where("fleet", fleet.getInt("id"), "=").first();
		_knownLimit = this._me.fleetSize(fleet.getInt("id"));
				
		this._current = fleet;
		// The chosen fleet is stored as the default only in the player's own base, so viewing
		// another player never overwrites it.
		if (!Game.CONTROLLER.contextFleet.isViewing)
		{
			PlayerPrefs.SetInt("defaultFleet", _current.getInt("id"));
		}		
		
		if (FLEET_CHANGED != null)
		{
			this.FLEET_CHANGED(this, new EventArgs());
		}
	}	

	public int fleetSize
	{
		get { return _me.fleetSize(current.getInt("id")); }
	}
	
	
	/// <summary>
	/// Two cases are handled. If the known captain's row changed, the limit event fires only when
	/// the size actually differs. If another row became captain of this fleet, the captain event
	/// fires and the new captain and limit are cached.
	/// </summary>
	void crewUpdate(object sender, ParadigmEventArgs args)
	{		
		ParadigmRow capt = args.row;
		
		if (capt != null)
		{
			if (capt == _knownCaptain)
			{
				int s = _me.fleetSize(_current.getInt("id"));
				if (s != _knownLimit)
				{
					_knownLimit = s;
					if (FLEET_SIZE_LIMIT_CHANGED != null)
					{
						FLEET_SIZE_LIMIT_CHANGED();
					}
				}
			}
			else if (capt.getInt("is_captain") == 1 && capt.getInt("fleet") == _current.getInt("id") && _knownCaptain != capt)
			{
				// New captain
				if (FLEET_CAPTAIN_CHANGED != null)
				{
					FLEET_CAPTAIN_CHANGED();
				}
				// Now remember the change or repeat events
				_knownCaptain = capt;
				_knownLimit = _me.fleetSize(_current.getInt("id"));
			}
		}
	}
	
	
	
	public GameObject hub
	{
		get { return _hub; }
	}

	public ParadigmRow current
	{
		get { return _current; }
	}

	/// <summary>
	/// Unsubscribes from the same crew set subscribed to in start, so contextFleet.who must still
	/// be the same user here.
	/// </summary>
	public void dispose()
	{
		Game.CONTROLLER.contextFleet.who["crew"].UPDATE -= crewUpdate;
	}
}
