using System.Collections.Generic;
using UnityEngine;
using System;

/// <summary>
/// Class for finding targets with certain target criteria 
/// and cap when using abilities.
/// </summary>
public class AbilityTargetFinder
{

	#region PRIVATE MEMBERS

	private BaseItem _creator;
	private TypeRow<string, object> _type;
	private int _level = 0;
	private List<BaseItem> _ret = new List<BaseItem>();

	#endregion



	#region CONSTRUCTOR

	/// <summary>
	/// Constructor.
	/// </summary>
	/// <param name="creator">
	/// Creator.
	/// </param>
	/// <param name="type">
	/// Type.
	/// </param>
	/// <param name="level">
	/// Level.
	/// </param>
	/// <param name="otherItem">
	/// An additional item.
	/// </param>
	/// <param name="targetsToSkip">
	/// Used only for bounce abilities.
	/// </param>
	public AbilityTargetFinder(BaseItem creator, TypeRow<string, object> type, int level,
		BaseItem otherItem = null, List<BaseItem> targetsToSkip = null)
	{
		_creator = creator;
		_type = type;
		_level = level;
		_otherItem = otherItem;
		_targetsToSkip = targetsToSkip;
		// A negative range means no range limit. Zero or more is the maximum flat distance from
		// the creator at the time this finder is built.
		_range = Functions.run(_type["target_range"], _level);
		// The creator's position is captured once here. Targets are measured against this
		// snapshot, not the creator's live position. With no creator the origin is used, and
		// addToRet then skips the range test.
		_creatorLocation = (_creator == null) ? Vector3.zero : _creator.transform.position;
		// The cap is floored before conversion, so a level curve giving 2.9 yields 2 targets. A
		// result of 0 is treated as unlimited by the check below.
		_cap = Convert.ToInt32(Math.Floor(Functions.run(_type["target_cap"], _level)));

		// Bounce abilities and a computed cap of zero both become -1, meaning "no cap". addToRet
		// limits results only when the cap is positive, so a bounce ability never truncates here.
		if (_type["impact"].ToString() == "bounce" || _cap == 0)
		{
			_cap = -1;
		}//if
	}//constructor

	#endregion



	#region PRIVATE METHODS

	#region ADD
	// Add to return.
	void addToRet(BaseItem i, bool checkForRange = true, bool checkForCap = true)
	{
		// The target's height is flattened to the creator's height, so range is measured on the
		// horizontal plane only. A unit 5 above and 3 across is 3 away.
		Vector3 positionFlat = i.transform.position;
		positionFlat.y = _creatorLocation.y;

		// The range test is skipped when the creator is null. isInRange has no such guard, so it
		// still measures from the origin snapshot.
		if (checkForRange &&
		    (_range >= 0) &&
		    (_creator != null) &&
		    (Vector3.Distance(positionFlat, _creatorLocation) > _range))
		{

			return;

		}//if

		// The cap counts everything already in _ret. Callers that add a host before its escorts
		// and interceptors therefore spend one cap slot on the host first.
		if (checkForCap && (_cap > 0))
		{
			//Return only limited number of results.
			if (_ret.Count >= _cap)
			{
				return;
			}//if
		}//if

		// Duplicates are not filtered. The same item added twice appears twice and uses two cap
		// slots.
		_ret.Add(i);
	}//addToRet


	// Is target in range?
	private bool isInRange(BaseItem i)
	{
		Vector3 positionFlat = i.transform.position;
		positionFlat.y = _creatorLocation.y;

		if (_range < 0)
		{
			return true;
		}//if

		//Check target range (-1 == no range; 0...+infinity == range).
		if (Vector3.Distance(positionFlat, _creatorLocation) > _range)
		{
			//If not in range, skip.
			return false;
		}//if

		return true;
	}//isInRange



	// Add self.
	void addSelf()
	{
		addToRet(_creator, true, true);
	}//addSelf


	// Add all fleet (friendly).
	void addFleet()
	{
		BaseFleet myFleet = _creator.fleet;
		
		for (int i = 0; i < myFleet.transform.childCount; i++)
		{
			// Every direct child of the fleet transform must carry a BaseItem. A child without one
			// would fail on the vitals access.
			BaseItem item = myFleet.transform.GetChild(i).GetComponent<BaseItem>();

			//Skip everything but alive.
			if (item.vitals.isDestroyed)
			{
				continue;
			}//if

			addToRet(item, true, true);
		}//for
	}//addFleet


	// Add all friendly.
	void addFriendly()
	{
		int count = _creator.alliedList.Count;
		for (int i = 0; i < count; i++)
		{
			BaseItem item = _creator.alliedList[i];

			//Skip everything but alive.
			if (item.vitals.isDestroyed)
			{
				continue;
			}//if

			addToRet(item, true, true);
		}//for
	}//addFriendly


	// Add fleet except self.
	void addFleetNotSelf()
	{
		BaseFleet myFleet = _creator.fleet;

		for (int i = 0; i < myFleet.transform.childCount; i++)
		{
			BaseItem item = myFleet.transform.GetChild(i).GetComponent<BaseItem>();

			//Skip everything but alive.
			if (item.vitals.isDestroyed || (item == _creator))
			{
				continue;
			}//if

			addToRet(item, true, true);
		}//for
	}//addFleetNotSelf


	// Add dead from fleet.
	void addDeadFleet()
	{
		BaseFleet myFleet = _creator.fleet;

		for (int i = 0; i < myFleet.transform.childCount; i++)
		{
			BaseItem item = myFleet.transform.GetChild(i).GetComponent<BaseItem>();

			//Skip everything but dead.
			if (!item.vitals.isDestroyed || item.vitals.resurrected)
			{
				continue;
			}//if

			addToRet(item, true, true);
		}//for
	}//addDeadFleet


	// Add interceptors.
	void addInterceptors()
	{
		BaseFleet myFleet = _creator.fleet;
		
		for (int i = 0; i < myFleet.transform.childCount; i++)
		{
			BaseItem item = myFleet.transform.GetChild(i).GetComponent<BaseItem>();

			//Check if interceptors.
			if (!(item is BaseInterceptor) || (item.vitals.isDestroyed))
			{
				continue;
			}//if

			addToRet(item, true, true);
		}//for
	}//addInterceptors


	// Add dead interceptors.
	void addDeadInterceptors()
	{
		BaseFleet myFleet = _creator.fleet;
		
		for (int i = 0; i < myFleet.transform.childCount; i++)
		{
			BaseItem item = myFleet.transform.GetChild(i).GetComponent<BaseItem>();

			//Check if interceptors.
			if (!(item is BaseInterceptor) || !(item.vitals.isDestroyed) || item.vitals.resurrected)
			{
				continue;
			}//if

			addToRet(item, true, true);
		}//for
	}//addDeadInterceptors
	
	// Add dead escorts.
	void addDeadEscorts()
	{
		BaseFleet myFleet = _creator.fleet;
		
		for (int i = 0; i < myFleet.transform.childCount; i++)
		{
			BaseItem item = myFleet.transform.GetChild(i).GetComponent<BaseItem>();

			//Check if escorts.
			if (!(item is BaseEscort) || !(item.vitals.isDestroyed) || item.vitals.resurrected)
			{
				continue;
			}//if

			addToRet(item, true, true);
		}//for
	}//addDeadEscorts


	// Add dead hosts.
	void addDeadHosts()
	{
		BaseFleet myFleet = _creator.fleet;
		
		for (int i = 0; i < myFleet.transform.childCount; i++)
		{
			BaseItem item = myFleet.transform.GetChild(i).GetComponent<BaseItem>();

			//Check if hosts.
			if (!(item is BaseShip) || !(item.vitals.isDestroyed) ||
				item.vitals.resurrected)
			{
				continue;
			}//if

			addToRet(item, true, true);
		}//for
	}//addDeadHosts
	// Add hosts.
	void addHosts()
	{
		BaseFleet myFleet = _creator.fleet;
		
		for (int i = 0; i < myFleet.transform.childCount; i++)
		{
			BaseItem item = myFleet.transform.GetChild(i).GetComponent<BaseItem>();

			//Check if hosts.
			if (!(item is BaseShip) || (item.vitals.isDestroyed) || 
				item.vitals.resurrected)
			{
				continue;
			}//if

			addToRet(item, true, true);
		}//for
	}//addHosts


	// Add escorts.
	void addEscorts()
	{
		BaseFleet myFleet = _creator.fleet;
		
		for (int i = 0; i < myFleet.transform.childCount; i++)
		{
			BaseItem item = myFleet.transform.GetChild(i).GetComponent<BaseItem>();

			//Check if escort.
			if (!(item is BaseEscort) || (item.vitals.isDestroyed) || 
				item.vitals.resurrected)
			{
				continue;
			}//if

			addToRet(item, true, true);
		}//for
	}//addEscorts


	// Add nearest friend.
	void addNearestFriend()
	{
		BaseItem found = null;
		float currentDist = 0;

		int count = _creator.alliedList.Count;
		for (int i = 0; i < count; i++)
		{
			BaseItem item = _creator.alliedList[i];

			// Self is excluded here, unlike "fleet" and "friendly_items", which can include the
			// creator.
			if (item.vitals.isDestroyed)
			{
				continue;
			}//if

			if (_creator == item)
			{
				continue;
			}//if

			float distance = Vector3.Distance(_creator.transform.position, item.transform.position);

			// The first in-range candidate is always taken while found is null. After that, only a
			// strictly closer unit replaces it, so ties keep list order.
			if (isInRange(item) && (found == null || 
				distance < currentDist))
			{
				currentDist = distance;
				found = item;
			}//if
		}//for

		if (found != null) addToRet(found, true, true);
	}//addNearestFriend


	// Add nearest friendly interceptor.
	void addNearestFriendInterceptor()
	{
		BaseItem found = null;
		float currentDist = 0;

		int count = _creator.alliedList.Count;
		for (int i = 0; i < count; i++)
		{
			BaseItem item = _creator.alliedList[i];

			if (item.vitals.isDestroyed)
			{
				continue;
			}//if

			if (_creator == item)
			{
				continue;
			}//if

			if (!(item is BaseInterceptor))
			{
				continue;
			}//if

			float distance = Vector3.Distance(_creator.transform.position, item.transform.position);
			
			if (isInRange(item) && (found == null || 
				distance < currentDist))
			{
				currentDist = distance;
				found = item;
			}//if
		}//for
		
		if (found != null) 
			addToRet(found, true, true);
	}//addNearestFriendInterceptor
	
	
	// Add nearest friendly escort.
	void addNearestFriendEscort()
	{
		BaseItem found = null;
		float currentDist = 0;

		int count = _creator.alliedList.Count;
		for (int i = 0; i < count; i++)
		{
			BaseItem item = _creator.alliedList[i];
			
			if (item.vitals.isDestroyed)
			{
				continue;
			}//if
			
			if (_creator == item)
			{
				continue;
			}//if
			
			if (!(item is BaseEscort))
			{
				continue;
			}//if
			
			float distance = Vector3.Distance(_creator.transform.position, item.transform.position);
			
			if (isInRange(item) && (found == null || 
				distance < currentDist))
			{
				currentDist = distance;
				found = item;
			}//if
		}//for
		
		if (found != null) 
			addToRet(found, true, true);
	}//addNearestFriendEscort
	
	
	// Add nearest friendly host.
	void addNearestFriendHost()
	{
		BaseItem found = null;
		float currentDist = 0;

		int count = _creator.alliedList.Count;
		for (int i = 0; i < count; i++)
		{
			BaseItem item = _creator.alliedList[i];
			
			if (item.vitals.isDestroyed)
			{
				continue;
			}//if
			
			if (_creator == item)
			{
				continue;
			}//if
			
			if (!(item is BaseShip))
			{
				continue;
			}//if

			float distance = Vector3.Distance(_creator.transform.position, item.transform.position);
			
			if (isInRange(item) && (found == null || 
				distance < currentDist))
			{
				currentDist = distance;
				found = item;
			}//if
		}//for
		
		if (found != null) 
			addToRet(found, true, true);
	}//addNearestFriendHost


	// Add host.
	void addHost()
	{
		if (_creator is BaseInterceptor)
		{
			GameObject obj = (_creator as BaseInterceptor).hostShipObject;
			// hostShipObject must be set and carry a BaseItem. A destroyed host yields no target.
			if (!obj.GetComponent<BaseItem>().vitals.isDestroyed)
			{
				// An interceptor's host is added directly, ignoring range and cap. The escort
				// branch below goes through addToRet and can be range-limited.
				_ret.Add(obj.GetComponent<BaseItem>());
			}//if
		}//if
		else if (_creator is BaseEscort)
		{
			GameObject obj = (_creator as BaseEscort).hostShipObject;
			if (!obj.GetComponent<BaseItem>().vitals.isDestroyed)
			{
				addToRet(obj.GetComponent<BaseItem>(), true, true);
			}//if
		}//if
	}//addHost


	// Add dead friend.
	void addDeadFriend()
	{
		BaseItem found = null;
		// This starts at the lowest value, so any destroyed, unresurrected unit can be selected.
		float currentArmor = float.MinValue;
		
		BaseFleet myFleet = _creator.fleet;
		for (int i = 0; i < myFleet.transform.childCount; i++)
		{
			BaseItem item = myFleet.transform.GetChild(i).GetComponent<BaseItem>();
			
			//Skip if already resurrected.
			if (item.vitals.resurrected)
			{
				continue;
			}//if
			
			// Among the dead, unresurrected fleet members, the one with the most plating wins.
			if (item.vitals.isDestroyed && item.vitals.plating.value > currentArmor)
			{
				found = item;
				currentArmor = item.vitals.plating.value;
			}//if
		}//for
		
		if (found != null) 
			addToRet(found, true, true);
	}//addDeadFriend


	// Add best enemy.
	void addEnemyBest()
	{
		BaseItem found = null;
		// Starting at 0 means units with zero or negative plating are never chosen. A strict
		// greater-than keeps the earliest unit on ties.
		float currentArmor = 0;

		int count = _creator.enemyList.Count;
		for (int i = 0; i < count; i++)
		{
			BaseItem item = _creator.enemyList[i];
			
			// Modules and mind-controlled units are never chosen as the best target.
			if (item is BaseModule)
			{
				continue;
			}//if
			
			AIBase ai = item.GetComponent<AIBase>();
			if (ai && ai.isMindControl())
			{
				continue;
			}//if
			
			if (item.vitals.isDestroyed)
			{
				continue;
			}//if

			if (isInRange(item) && item.vitals.plating.value > currentArmor)
			{
				found = item;
				currentArmor = item.vitals.plating.value;
			}//if
		}//for
		
		if (found != null) 
			addToRet(found, true, true);
	}//addEnemyBest
	
	
	// Add a group of best enemy - all his squadrons and his escorts.
	void addEnemyBestGroup()
	{
		BaseShip found = null;
		float currentArmor = 0;

		// The candidate host is searched in enemyList.
		// The chosen host's live escorts and interceptors are then added with range and cap.
		int count = _creator.enemyList.Count;
		for (int i = 0; i < count; i++)
		{
			BaseItem item = _creator.enemyList[i];

			if (!(item is BaseShip))
			{
				continue;
			}//if
			
			AIBase ai = item.GetComponent<AIBase>();
			if (ai && ai.isMindControl())
			{
				continue;
			}//if

			if (item.vitals.isDestroyed)
			{
				continue;
			}//if

			if (isInRange(item) && item.vitals.plating.value > currentArmor)
			{
				found = item as BaseShip;
				currentArmor = item.vitals.plating.value;
			}//if
		}//for
		
		if (found != null) 
		{
			addToRet(found, true, true);
			
			BaseShip ship = found;
			
			count = ship.escortsList.Count;
			for (int i = 0; i < count; i++)
			{
				if (ship.escortsList[i].vitals.isDestroyed) continue;
				addToRet(ship.escortsList[i], true, true);
			}//for

			count = ship.interceptorsList.Count;
			for (int i = 0; i < count; i++)
			{
				if (ship.interceptorsList[i].vitals.isDestroyed) continue;
				addToRet(ship.interceptorsList[i], true, true);
			}//for
		}//if
	}//addEnemyBestGroup
	
	
	// Add best friend.
	void addFriendBest()
	{
		BaseItem found = null;
		float currentArmor = 0;

		int count = _creator.alliedList.Count;
		for (int i = 0; i < count; i++)
		{
			BaseItem item = _creator.alliedList[i];

			if (item is BaseModule)
			{
				continue;
			}//if
			
			AIBase ai = item.GetComponent<AIBase>();
			if (ai && ai.isMindControl())
			{
				continue;
			}//if
			
			if (item.vitals.isDestroyed)
			{
				continue;
			}//if

			if (isInRange(item) && item.vitals.plating.value > currentArmor)
			{
				found = item;
				currentArmor = item.vitals.plating.value;
			}//if
		}//for
		
		if (found != null) 
			addToRet(found, true, true);
	}//addFriendBest
	
	
	// Add nearest enemy.
	void addNearestEnemy()
	{
		BaseItem found = null;
		// With this start value, enemies 1000000 or more away are never picked, even when range is
		// unlimited.
		float nearestDist = 1000000;

		int count = _creator.enemyList.Count;
		for (int i = 0; i < count; i++)
		{
			BaseItem item = _creator.enemyList[i];
			
			AIBase ai = item.GetComponent<AIBase>();
			if (ai && ai.isMindControl())
			{
				continue;
			}//if
			
			if (item.vitals.isDestroyed)
			{
				continue;
			}//if

			// Nearest-unit ranking uses full 3D distance, but isInRange uses flattened distance. A
			// unit can rank nearest in 3D yet fail range, or the reverse.
			float distance = Vector3.Distance(_creator.transform.position, item.transform.position);

			if (isInRange(item) && distance < nearestDist)
			{
				found = item;
				nearestDist = distance;
			}//if
		}//for

		if (found != null) addToRet(found, true, true);
	}//addNearestEnemy
	
	
	// Add nearest enemy interceptor.
	void addNearestEnemyInterceptor()
	{
		BaseItem found = null;
		float nearestDist = 1000000;

		int count = _creator.enemyList.Count;
		for (int i = 0; i < count; i++)
		{
			BaseItem item = _creator.enemyList[i];
			
			//Check if interceptor.
			if (!(item is BaseInterceptor))
			{
				continue;
			}//if
			
			AIBase ai = item.GetComponent<AIBase>();
			if (ai && ai.isMindControl())
			{
				continue;
			}//if
			
			if (item.vitals.isDestroyed)
			{
				continue;
			}//if

			float distance = Vector3.Distance(_creator.transform.position, item.transform.position);

			if (isInRange(item) && distance < nearestDist)
			{
				found = item;
				nearestDist = distance;
			}//if
		}//for

		if (found != null) addToRet(found, true, true);
	}//addNearestEnemyInterceptor
	
	
	// Add nearest enemy escort.
	void addNearestEnemyEscort()
	{
		BaseItem found = null;
		float nearestDist = 1000000;

		int count = _creator.enemyList.Count;
		for (int i = 0; i < count; i++)
		{
			BaseItem item = _creator.enemyList[i];
			
			//Check if escort.
			if (!(item is BaseEscort))
			{
				continue;
			}//if
			
			AIBase ai = item.GetComponent<AIBase>();
			if (ai && ai.isMindControl())
			{
				continue;
			}//if
			
			if (item.vitals.isDestroyed)
			{
				continue;
			}//if

			float distance = Vector3.Distance(_creator.transform.position, item.transform.position);

			if (isInRange(item) && distance < nearestDist)
			{
				found = item;
				nearestDist = distance;
			}//if
		}//for

		if (found != null) addToRet(found, true, true);
	}//addNearestEnemyEscort
	
	
	// Add nearest enemy host.
	void addNearestEnemtHost()
	{
		BaseItem found = null;
		float nearestDist = 1000000;

		int count = _creator.enemyList.Count;
		for (int i = 0; i < count; i++)
		{
			BaseItem item = _creator.enemyList[i];

			//Check if host.
			if (!(item is BaseShip))
			{
				continue;
			}//if
			
			AIBase ai = item.GetComponent<AIBase>();
			if (ai && ai.isMindControl())
			{
				continue;
			}//if
			
			if (item.vitals.isDestroyed)
			{
				continue;
			}//if

			float distance = Vector3.Distance(_creator.transform.position, item.transform.position);

			if (isInRange(item) && distance < nearestDist)
			{
				found = item;
				nearestDist = distance;
			}//if
		}//for

		if (found != null) addToRet(found, true, true);
	}//addNearestEnemtHost


	// Asuming creator is an escort or interceptor, this will return a host and
	// all his escorts and interceptors.
	void addHostTotal()
	{
		// The creator's host is resolved from its own type. A creator that is none of the three
		// leaves ship null, and it must not be null here.
		BaseShip ship = null;
		if (_creator is BaseShip) ship = _creator.gameObject.GetComponent<BaseShip>();
		if (_creator is BaseEscort) ship = (_creator as BaseEscort).hostShipObject.GetComponent<BaseShip>();
		if (_creator is BaseInterceptor) ship = (_creator as BaseInterceptor).hostShipObject.GetComponent<BaseShip>();
		
		// The host is added first, so under a cap it takes priority over its escorts, then
		// interceptors. Destroyed members are not filtered in this method.
		addToRet(ship, true, true);

		int count = ship.escortsList.Count;
		for (int i = 0; i < count; i++)
		{
			addToRet(ship.escortsList[i], true, true);
		}//for

		count = ship.interceptorsList.Count;
		for (int i = 0; i < count; i++)
		{
			addToRet(ship.interceptorsList[i], true, true);
		}//for
	}//addHostTotal


	// Add escorts of a host.
	void addHostsEscortsTotal()
	{
		BaseShip ship = null;
		if (_creator is BaseShip) ship = _creator.gameObject.GetComponent<BaseShip>();
		if (_creator is BaseEscort) ship = (_creator as BaseEscort).hostShipObject.GetComponent<BaseShip>();
		if (_creator is BaseInterceptor) ship = (_creator as BaseInterceptor).hostShipObject.GetComponent<BaseShip>();

		int count = ship.escortsList.Count;
		for (int i = 0; i < count; i++)
		{
			BaseEscort item = ship.escortsList[i];
			// Destroyed escorts are skipped. Resurrected ones are still included.
			if (item.vitals.isDestroyed)
			{
				continue;
			}//if

			addToRet(item, true, true);
		}//for
	}//addHostsEscortsTotal


	// Add interceptors of a host.
	void addSquadronInterceptors()
	{
		BaseShip ship = null;
		if (_creator is BaseShip) ship = _creator.gameObject.GetComponent<BaseShip>();
		if (_creator is BaseEscort) ship = (_creator as BaseEscort).hostShipObject.GetComponent<BaseShip>();
		if (_creator is BaseInterceptor) ship = (_creator as BaseInterceptor).hostShipObject.GetComponent<BaseShip>();

		int count = ship.interceptorsList.Count;
		for (int i = 0; i < count; i++)
		{
			BaseInterceptor item = ship.interceptorsList[i];

			if (item.vitals.isDestroyed)
			{
				continue;
			}//if

			addToRet(item, true, true);
		}//for
	}//addSquadronInterceptors


	// Add enemy fleet.
	void addEnemyFleet()
	{
		int count = _creator.enemyList.Count;
		for (int i = 0; i < count; i++)
		{
			BaseItem item = _creator.enemyList[i];

			// Only BaseCraft enemies qualify, so non-craft items in enemyList are ignored.
			if (!(item is BaseCraft))
			{
				continue;
			}//if
			
			if (item.vitals.isDestroyed)
			{
				continue;
			}//if
			
			addToRet(item, true, true);
		}//for
	}//addEnemyFleet


	// Add enemy interceptors.
	void addEnemyInterceptors()
	{
		int count = _creator.enemyList.Count;
		for (int i = 0; i < count; i++)
		{
			BaseItem item = _creator.enemyList[i];

			//Check if interceptor.
			if (!(item is BaseInterceptor))
			{
				continue;
			}//if
			
			if (item.vitals.isDestroyed)
			{
				continue;
			}//if

			addToRet(item, true, true);
		}//for
	}//addEnemyInterceptors


	// Add enemy escorts.
	void addEnemyEscorts()
	{
		int count = _creator.enemyList.Count;
		for (int i = 0; i < count; i++)
		{
			BaseItem item = _creator.enemyList[i];

			//Check if escort.
			if (!(item is BaseEscort))
			{
				continue;
			}//if
			
			if (item.vitals.isDestroyed)
			{
				continue;
			}//if

			addToRet(item, true, true);
		}//for
	}//addEnemyEscorts


	// Add enemy hosts.
	void addEnemyHosts()
	{
		int count = _creator.enemyList.Count;
		for (int i = 0; i < count; i++)
		{
			BaseItem item = _creator.enemyList[i];

			//Check if host.
			if (!(item is BaseShip))
			{
				continue;
			}//if
			
			if (item.vitals.isDestroyed)
			{
				continue;
			}//if

			addToRet(item, true, true);
		}//for
	}//addEnemyHosts



	// Add interceptors from all of the globe.
	void addInterceptorsGlobal()
	{
		int count = BaseItem.ALL.Count;
		for (int i = 0; i < count; i++)
		{
			// This searches every registered item regardless of side. Only range and cap narrow
			// the result.
			BaseItem item = BaseItem.ALL[i];

			//If not interceptor, skip.
			if (!(item is BaseInterceptor))
			{
				continue;
			}//if
			
			if (item.vitals.isDestroyed)
			{
				continue;
			}//if

			addToRet(item, true, true);
		}//for
	}//addInterceptorsGlobal
	#endregion

	#endregion



	#region PUBLIC METHODS

	/// <summary>
	/// Finds the targets.
	/// </summary>
	/// <returns>
	/// targets.
	/// </returns>
	public List<BaseItem> getTargets()
	{
		// The "targets" value selects exactly one strategy. Each strategy fills _ret, and range
		// and cap are enforced inside addToRet unless noted.
		string target = Convert.ToString(_type["targets"]);

		if (target == "self")
		{
			addSelf();
		}
		else if (target == "fleet")
		{
			addFleet();
		}
		else if (target == "fleet_not_self")
		{
			addFleetNotSelf();
		}
		else if (target == "dead_fleet")
		{
			addDeadFleet();
		}//else if
		else if (target == "interceptors")
		{
			addInterceptors();
		}//else if
		else if (target == "dead_interceptors")
		{
			addDeadInterceptors();
		}//else if
		else if (target == "dead_escorts")
		{
			addDeadEscorts();
		}//else if
		else if (target == "dead_hosts")
		{
			addDeadHosts();
		}//else if
		else if (target == "hosts")
		{
			addHosts();
		}//else if
		else if (target == "escorts")
		{
			addEscorts();
		}//else if
		else if (target == "nearest_friend")
		{
			addNearestFriend();
		}//else if
		else if (target == "nearest_friend_interceptor")
		{
			addNearestFriendInterceptor();
		}
		else if (target == "nearest_friend_escort")
		{
			addNearestFriendEscort();
		}
		else if (target == "nearest_friend_host")
		{
			addNearestFriendHost();
		}
		else if (target == "host")
		{
			addHost();
		}//else if
		else if (target == "dead_friend")
		{
			addDeadFriend();
		}//else if
		else if (target == "enemy_best")
		{
			addEnemyBest();
		}//else if
		else if (target == "best_enemy_group")
		{
			addEnemyBestGroup();
		}//else if
		else if (target == "friend_best")
		{
			addFriendBest();
		}//else if
		else if (target == "nearest_enemy")
		{
			addNearestEnemy();
		}
		else if (target == "nearest_enemy_interceptor")
		{
			addNearestEnemyInterceptor();
		}
		else if (target == "nearest_enemy_escort")
		{
			addNearestEnemyEscort();
		}
		else if (target == "nearest_enemy_host")
		{
			addNearestEnemtHost();
		}
		else if (target == "host_total")
		{
			addHostTotal();
		}//else if
		else if (target == "host_escorts_total")
		{
			addHostsEscortsTotal();
		}//else if
		else if (target == "squadron_interceptors")
		{
			addSquadronInterceptors();
		}//else if
		else if (target == "enemy_fleet")
		{
			addEnemyFleet();
		}//else if
		else if (target == "enemy_inters")
		{
			addEnemyInterceptors();
		}//else if
		else if (target == "enemy_escorts")
		{
			addEnemyEscorts();
		}//else if
		else if (target == "enemy_hosts")
		{
			addEnemyHosts();
		}//else if
		else if (target == "inters_global")
		{
			addInterceptorsGlobal();
		}//else if
		else if (target == "friendly_items")
		{
			addFriendly();
		}//else if
		else if (target == "other_item")
		{
			// The other item goes straight into the result. It bypasses both range and cap, and
			// only a missing or destroyed item is dropped.
			if (_otherItem != null && !_otherItem.vitals.isDestroyed)
			{
				_ret.Add(_otherItem);
			}//if
		}//else if
		else
		{
			// An unknown target kind is logged and an empty list is returned, so the ability
			// simply affects nothing.
			Debug.LogWarning("Target type = {" + target + "} is unsupported by abilities.");
		}//else

		// _ret accumulates on this instance. Calling getTargets twice on the same finder appends a
		// second set, so a new finder is needed for each query.
		return _ret;
	}//getTargets


	/// <summary>
	/// These are the same as getTargets but limited to edge cases because
	/// of the nature of bounce abilities.
	/// </summary>
	/// <returns>
	/// targets.
	/// </returns>
	public List<BaseItem> getBounceTargets()
	{
		// Only the "nearest_*" target kinds are supported for bounces. Friend and enemy variants
		// share one branch, because the search runs over the creator's Player hierarchy in both
		// cases.
		string target = Convert.ToString(_type["targets"]);

		if (target == "nearest_enemy" || target == "nearest_friend")
		{
			BaseItem found = null;
			// The zero start value is never compared against, because the first live candidate is
			// always taken while found is null.
			float nearestDist = 0;
			
			// Bounce candidates come from the creator's parent Player hierarchy, not from
			// alliedList or enemyList. Range and cap are not applied in this method.
			// _targetsToSkip must be non-null here.
			Player player = _creator.GetComponentInParent<Player>();
			BaseItem[] tempArray = player.GetComponentsInChildren<BaseItem>();

			for (int i = 0; i < tempArray.Length; i++)
			{
				//If dead, skip.
				if (tempArray[i].vitals.isDestroyed)
				{
					continue;
				}//if
				
				//Skip self.
				if (_creator == tempArray[i])
				{
					continue;
				}//if
				
				bool skip = false;
				// Only live skip-list entries block a candidate in this branch. A dead unit listed
				// in _targetsToSkip does not exclude a matching candidate. Candidates are
				// dead-filtered above, though, so this matters only if vitals change between
				// checks.
				for (int j = 0; j < _targetsToSkip.Count; j++)
				{
					//Skip those who are dead.
					if (_targetsToSkip[j].vitals.isDestroyed) continue;

					// The comparison uses the hash codes of the GameObjects. In Unity this is the
					// object's instance identity, so it works as an identity check.
					if (_targetsToSkip[j].gameObject.gameObject.GetHashCode() == tempArray[i].gameObject.gameObject.GetHashCode())
					{
						skip = true;
					}//if
				}//for

				if (skip) continue;

				float distance = Vector3.Distance(_creator.transform.position, tempArray[i].transform.position);
				
				if (found == null || 
				    distance < nearestDist)
				{
					nearestDist = distance;
					found = tempArray[i];
				}//if
			}//for
			
			// At most one target is added per call, so each bounce step asks for exactly the next
			// hop.
			if (found != null) 
				_ret.Add(found);

		}//if
		else if (target == "nearest_enemy_interceptor" || target == "nearest_friend_interceptor")
		{
			BaseInterceptor found = null;
			float nearestDist = 0;
			
			Player player = _creator.GetComponentInParent<Player>();
			BaseInterceptor[] tempArray = player.GetComponentsInChildren<BaseInterceptor>();
			
			for (int i = 0; i < tempArray.Length; i++)
			{
				//If dead, skip.
				if (tempArray[i].vitals.isDestroyed)
				{
					continue;
				}//if
				
				//Skip self.
				if (_creator == tempArray[i])
				{
					continue;
				}//if
				
				bool skip = false;
				// Unlike the general branch above, dead entries in the skip list also match here.
				// For these unit kinds, every listed target blocks a repeat regardless of its
				// state.
				for (int j = 0; j < _targetsToSkip.Count; j++)
				{
					if (_targetsToSkip[j].gameObject.gameObject.GetHashCode() == tempArray[i].gameObject.gameObject.GetHashCode())
					{
						skip = true;
					}//if
				}//for

				if (skip) continue;
				
				float distance = Vector3.Distance(_creator.transform.position, tempArray[i].transform.position);
				
				if (found == null || 
				    distance < nearestDist)
				{
					nearestDist = distance;
					found = tempArray[i];
				}//if
			}//for
			
			if (found != null) 
				_ret.Add(found);
		}//if
		else if (target == "nearest_enemy_escort" || target == "nearest_friend_escort")
		{
			BaseEscort found = null;
			float nearestDist = 0;
			
			Player player = _creator.GetComponentInParent<Player>();
			BaseEscort[] tempArray = player.GetComponentsInChildren<BaseEscort>();
			
			for (int i = 0; i < tempArray.Length; i++)
			{
				//If dead, skip.
				if (tempArray[i].vitals.isDestroyed)
				{
					continue;
				}//if
				
				//Skip self.
				if (_creator == tempArray[i])
				{
					continue;
				}//if
				
				bool skip = false;
				for (int j = 0; j < _targetsToSkip.Count; j++)
				{
					if (_targetsToSkip[j].gameObject.gameObject.GetHashCode() == tempArray[i].gameObject.gameObject.GetHashCode())
					{
						skip = true;
					}//if
				}//for

				if (skip) continue;
				
				float distance = Vector3.Distance(_creator.transform.position, tempArray[i].transform.position);
				
				if (found == null || 
				    distance < nearestDist)
				{
					nearestDist = distance;
					found = tempArray[i];
				}//if
			}//for
			
			if (found != null) 
				_ret.Add(found);
		}//if
		else if (target == "nearest_enemy_host" || target == "nearest_friend_host")
		{
			BaseShip found = null;
			float nearestDist = 0;
			
			Player player = _creator.GetComponentInParent<Player>();
			BaseShip[] tempArray = player.GetComponentsInChildren<BaseShip>();
			
			for (int i = 0; i < tempArray.Length; i++)
			{
				//If dead, skip.
				if (tempArray[i].vitals.isDestroyed)
				{
					continue;
				}//if
				
				//Skip self.
				if (_creator == tempArray[i])
				{
					continue;
				}//if
				
				bool skip = false;
				for (int j = 0; j < _targetsToSkip.Count; j++)
				{
					if (_targetsToSkip[j].gameObject.gameObject.GetHashCode() == tempArray[i].gameObject.gameObject.GetHashCode())
					{
						skip = true;
					}//if
				}//for

				if (skip) continue;
				
				float distance = Vector3.Distance(_creator.transform.position, tempArray[i].transform.position);
				
				if (found == null || 
				    distance < nearestDist)
				{
					nearestDist = distance;
					found = tempArray[i];
				}//if
			}//for
			
			if (found != null) 
				_ret.Add(found);
		}//if
		else
		{
			Debug.LogWarning("Target type = {" + target + "} is unsupported by bounce abilities.");
		}//else

		return _ret;
	}//getBounceTargets



	#endregion



	#region PRIVATE VARIABLES

	private BaseItem _otherItem;
	private List<BaseItem> _targetsToSkip;
	private float _range = 0;
	private Vector3 _creatorLocation;
	private int _cap = 0;

	#endregion



	#region HELPER METHODS

	/// <summary>
	/// Returns a list of players who are not on my team. This is used
	/// only for bounce abilities.
	/// </summary>
	/// <param name="current">
	/// Reference to current item.
	/// </param>
	/// <returns>
	/// The other players.
	/// </returns>
	private List<Player> getOtherPlayers(BaseItem current)
	{
		List<Player> ret = new List<Player>();

		// In a Rift context, opponents are every player on a different team, so teammates are
		// excluded. Otherwise, every player other than the current one counts as an opponent.
		if (Game.CONTROLLER.context is ContextRift) {
			// The current item must sit under a Player, or the team lookup fails.
			int myTeamID = current.GetComponentInParent<Player>().team;
			var manager = Game.CONTROLLER.context.getModule<PlayerManager> ();
			for (int i = 0; i < manager.transform.childCount; i++) 
			{
				var p = manager.transform.GetChild(i).GetComponent<Player>();
				if (p.team != myTeamID)
				{
					ret.Add(p);
				}//if
			}//for
		} else {
			var myPlayer = current.GetComponentInParent<Player>();
			var manager = Game.CONTROLLER.context.getModule<PlayerManager> ();
			for (int i = 0; i < manager.transform.childCount; i++) 
			{
				var p = manager.transform.GetChild(i).GetComponent<Player>();
				if (p != myPlayer)
				{
					ret.Add(p);
				}//if
			}//for
		}

		return ret;
	}//getOtherPlayers

	#endregion

}//AbilityTargetFinder
