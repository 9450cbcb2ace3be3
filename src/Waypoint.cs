/*
 * Gives a move target to a craft and, if the craft is a ship, to each of its escorts and
 * interceptors that is still alive. It also owns the marker object shown for that target.
 */
using UnityEngine;

public class Waypoint{
	private Vector3 _location;
	private BaseItem _item; //ship to move
	/// Var for debug representation of waypoints, let's us clean them up
	private GameObject _indicator;

	public Waypoint(Vector3 location, BaseItem item){
		_location = location;
		_item = item;

		// The marker is made first, so it exists, at least briefly, even when no craft takes the
		// waypoint.
		_indicator = Game.CONTROLLER.context.getModule<ItemFactory>().createWaypointIndicator(this);

		bool hasWaypoint = false;

		if (!_item.vitals.isDestroyed) {
			_item.GetComponent<AIRiftCraft>().setWaypoint(this);
			hasWaypoint = true;
		}

		if (_item is BaseShip) {
			BaseShip ship = _item as BaseShip;

			int i = 0;
			int l = ship.escortsList.Count;
			BaseEscort escort = null;
			for (; i < l; i++) {
				escort = ship.escortsList[i];
				if (escort.vitals.isDestroyed) {
					continue;
				}
				escort.GetComponent<AIRiftCraft>().setWaypoint(this);

				hasWaypoint = true;
			}

			l = ship.interceptorsList.Count;
			BaseInterceptor i2 = null;
			i = 0;
			for(; i < l; i++) {
				i2 = ship.interceptorsList[i];
				if (i2.vitals.isDestroyed) {
					continue;
				}
				i2.GetComponent<AIRiftCraft>().setWaypoint(this);
				hasWaypoint = true;
			}

		}

		// When no craft took the waypoint, only the marker is removed.
		if (!hasWaypoint) {
			clear();
		}
	}

	public void clear(){
		// Setting the field to null makes a second clear do nothing.
		if (_indicator != null) {
			UnityEngine.Object.Destroy(_indicator);
			_indicator = null;
		}
	}

	public Vector3 location {
		get {
			return _location;
		}
	}

	public BaseItem ship {
		get {
			return _item;
		}
	}
}
