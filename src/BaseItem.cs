/*
 * Registers game items in static lists and, in battle, rift and rush contexts, in one of two
 * spatial hash grids chosen by team, so that each item can query its nearest allies or enemies.
 * Start places the item, Update moves its grid entry, and becomeDestroyed and OnDestroy take it
 * out again. Team 0 uses AlliedGrid and ALLIED_SHIPS, and any other team uses the enemy pair,
 * while the alliedGrid and enemyGrid properties flip that view per item. Vitals and the ability
 * collection are created lazily and disposed on destroy, and non-forced explosion effects are
 * throttled per item.
 */
using System;
using UnityEngine;
using System.Collections.Generic;

public class BaseItem : MonoBehaviour
{

	//---------------------
	// ALL
	//---------------------

	public static List<BaseItem> ALL = new List<BaseItem>();

	public static List<BaseItem> ALLIED_SHIPS = new List<BaseItem>();
	public static List<BaseItem> ENEMY_SHIPS = new List<BaseItem>();

	/// <summary>
	/// Both grids cover the same square, from -1350 to 1350 on each axis. Team 0 items are added to
	/// AlliedGrid and all others to EnemyGrid.
	/// </summary>
	public static SpatialHashGrid EnemyGrid = new SpatialHashGrid(new Rect(-1350, -1350, 2700, 2700), 10, 10);
	public static SpatialHashGrid AlliedGrid = new SpatialHashGrid(new Rect(-1350, -1350, 2700, 2700), 10, 10);

	/// <summary>
	/// This is the handle returned by the grid's add. Null means the item was never placed in a
	/// grid, and the update, remove and team-change code all check for that.
	/// </summary>
	SpatialHashGrid.GridPosition _gridPosition;

	// Vitals
	VitalStats _vitals;
	AbilityCollection _abilityCollection;

	// Is the ship currently destroyed?
	protected bool _destroyed = false;
	protected bool _forceFriendly = false;

	/// <summary>
	/// Only 0 counts as the allied side, and the team-relative properties below treat every other
	/// value as the enemy side.
	/// </summary>
	private int _team = 0;

	public bool boss = false;

	public Player player;
	public BaseFleet fleet;
	public Dictionary<string, DateTime> OneUpLog;




	//---------------------
	// LIFE CYCLE
	//---------------------



	void Awake()
	{
		// Awake runs in every context, so ALL holds items even where Start adds nothing to the
		// team lists or grids.
		ALL.Add(this);
	}

	/// <summary>
	/// Subclasses must still reach this method (BaseModule and BasePylon call base.Start),
	/// otherwise the item never joins a team list or grid.
	/// </summary>
	protected virtual void Start()
	{
		// Team lists and grids are only filled in battle, rift and rush contexts.
		if (Game.CONTROLLER.context is ContextBattle || Game.CONTROLLER.context is ContextRift || Game.CONTROLLER.context is ContextRush)
		{
			// Sort teams
			if (_team == 0)
			{
				// A team set before Start only changes _team, because the setter skips grid work
				// while _gridPosition is null. That value decides the list and grid here.
				ALLIED_SHIPS.Add(this);
				_gridPosition = AlliedGrid.add(this);
			}
			else
			{
				ENEMY_SHIPS.Add(this);
				_gridPosition = EnemyGrid.add(this);
			}
		}
	}

	/// <summary>
	/// Empties the three static lists and logs a warning if any still held items. The grids are
	/// left untouched.
	/// </summary>
	[Obsolete("This should theoretically not need to be called anymore")]
	public static void ClearAllDictionaries()
	{
		if (ALL.Count > 0 || ENEMY_SHIPS.Count > 0 || ALLIED_SHIPS.Count > 0)
		{
			Debug.LogWarning("There should be nothing to clear at this point");
		}
		ALL.Clear();
		ENEMY_SHIPS.Clear();
		ALLIED_SHIPS.Clear();
	}

	/// <summary>
	/// Keeps the grid entry current as the item moves. The update is skipped once the item is
	/// destroyed, because becomeDestroyed has already taken it out of the grid.
	/// </summary>
	void doGridCheck()
	{
		if (Game.CONTROLLER.context is ContextBattle || Game.CONTROLLER.context is ContextRift || Game.CONTROLLER.context is ContextRush)
		{
			if (!_destroyed && _gridPosition != null)
			{
				alliedGrid.updateItem(this, _gridPosition);
			}
		}

		
	}

	public virtual void Update()
	{		
		doGridCheck();
		
		// After a non-forced explosion, explosionPlaying stays true until 2.0 seconds of deltaTime
		// have built up. Only then may PlayExplosion return another effect.
		if (explosionPlaying)
		{
			currentTimeBetweenExplosions += Time.deltaTime;
			if (currentTimeBetweenExplosions >= timeBetweenExplosions)
			{
				currentTimeBetweenExplosions = 0;
				explosionPlaying = false;
			}
		}

	}

	/// <summary>
	/// Searches the opposing grid around this item's own grid position and depends on Start having
	/// set _gridPosition. A filter, when given, narrows the result.
	/// </summary>
	public List<BaseItem> closestEnemies(Func<BaseItem, bool> filter = null)
	{

		return enemyGrid.closestItemsFromPoint(_gridPosition, filter);
	}

	public List<BaseItem> closestAllies(Func<BaseItem, bool> filter = null)
	{
		return alliedGrid.closestItemsFromPoint(_gridPosition, filter);
	}

	/// <summary>
	/// A single healing effect is shared by all items. It is pulled from the pool once, then moved
	/// and re-emitted on every call.
	/// </summary>
	private static GameObject healing = null;

	float timeBetweenExplosions = 2.0f;
	bool explosionPlaying = false;
	float currentTimeBetweenExplosions = 0.0f;

	static ParticleSystem[] healingSystems;
	/// <summary>
	/// There are three outcomes. "healing" re-emits the shared effect and returns null. A forced
	/// explosion always returns a new pooled effect. Otherwise an effect is returned only while no
	/// throttled explosion is running on this item, and null is returned if one is.
	/// </summary>
	public GameObject PlayExplosion(string explosion, Vector3 position, bool forceExplosion = false)
	{
		if (explosion == "healing")
		{
			if (healing == null)
			{
				healing = Game.CONTROLLER.context.getModule<ParticlePool>().getFromPool("projectiles/", explosion);
				healingSystems = healing.GetComponentsInChildren<ParticleSystem>();
			}
			healing.transform.position = position;
			for (int i = 0; i < healingSystems.Length; ++i)
			{
				healingSystems[i].Emit(1);
			}
			return null;
		}

		if (forceExplosion)
		{
			return Game.CONTROLLER.context.getModule<ParticlePool>().getFromPool("projectiles/", explosion);
		}

		if (!explosionPlaying && !forceExplosion)
		{

			explosionPlaying = true;
			return Game.CONTROLLER.context.getModule<ParticlePool>().getFromPool("projectiles/", explosion);
		}
		return null;
	}



	/// <summary>
	/// These properties are relative to the item: for a team 1 item, enemyGrid is AlliedGrid.
	/// "Enemy" therefore always means the side opposite this item.
	/// </summary>
	public SpatialHashGrid enemyGrid
	{
		get
		{
			return (_team == 0) ? EnemyGrid : AlliedGrid;
		}
	}

	public SpatialHashGrid alliedGrid
	{
		get
		{
			return (_team == 0) ? AlliedGrid : EnemyGrid;
		}
	}

	public List<BaseItem> enemyList
	{
		get
		{
			return (_team == 0) ?  ENEMY_SHIPS : ALLIED_SHIPS;
		}
	}

	public List<BaseItem> alliedList
	{
		get
		{
			return (_team == 0) ?  ALLIED_SHIPS : ENEMY_SHIPS;
		}
	}




	void OnDestroy()
	{
		OnDestroyCalled();

	}

	/// <summary>
	/// Removes the item from the grid of its current team. The team setter calls this before
	/// changing _team, so the removal hits the grid the item was added to.
	/// </summary>
	void clearFromGrid()
	{
		if (_gridPosition != null)
		{
			alliedGrid.remove(this, _gridPosition);
		}
	}

	/// <summary>
	/// Undoes the registrations: the static lists, the vitals bar, the grid entry and the
	/// abilities. Subclass overrides call this first.
	/// </summary>
	protected virtual void OnDestroyCalled()
	{
		ALL.Remove(this);
		ALLIED_SHIPS.Remove(this);
		ENEMY_SHIPS.Remove(this);

		if (_vitals != null)
		{
			// Vitals
			_vitals.bar.dispose();
			_vitals = null;
		}

		clearFromGrid();
		disposeAbilityCollection();
	}



	public void disposeAbilityCollection ()
	{
		if (_abilityCollection != null)
		{
			_abilityCollection.dispose();
		}
	}


	/// <summary>
	/// The _destroyed flag makes destruction effects and victim tracking run once, even if the item
	/// is hit again. The item leaves the grid at once, so closest queries stop returning it while
	/// its GameObject still exists.
	/// </summary>
	public virtual void becomeDestroyed(BaseItem byWho)
	{
		if (!_destroyed)
		{
			// Make sure it's not destroyed twice
			_destroyed = true;

			new TheDestroyer(this, byWho, TheDestroyer.DESTRUCTION_TYPE.STANDARD);
			
			Game.CONTROLLER.context.getModule<DestroyedItemTracker>().addVictim(this, byWho);

			clearFromGrid();
		}
	}



	public void startVitals()
	{
		if (_vitals == null)
		{
			_vitals = new VitalStats(this); // ships
		}
	}

	public VitalStats vitals
	{
		get
		{
			if (_vitals == null)
			{
				startVitals(); // If it weren't for the Carrier's interceptors this would not be necessary
			}
			return _vitals;
		}
	}

	public AbilityCollection abilityCollection
	{
		get
		{
			if (_abilityCollection == null)
			{
				_abilityCollection = new AbilityCollection(gameObject);
			}
			return _abilityCollection;
		}
	}


	/// <summary>
	/// lifeSteal is a percentage. For example, lifeSteal 25 with 40 damage restores 40 * 0.25 = 10
	/// plating.
	/// </summary>
	public void damageWasDealt(GameObject target, float amount)
	{
		if (vitals.lifeSteal.value > 0f)
		{
			float lifeStealAmount = amount * (vitals.lifeSteal.value / 100f);
			vitals.restorePlating(lifeStealAmount);
		}
	}

	public virtual bool friendly
	{
		get
		{
			if (_forceFriendly)
			{
				return true;
			}
			return false;
		}
	}

	/// <summary>
	/// Reads _vitals directly, so vitals must already exist when this is called.
	/// </summary>
	public void becomeFriendly()
	{
		_forceFriendly = true;

		// Also reset friendly UI
		_vitals.bar.reset();
	}

	/// <summary>
	/// Projects the world position onto the ground plane: world x stays x, and world z becomes y.
	/// </summary>
	public Vector2 GetPosition()
	{
		return new Vector2(transform.position.x, transform.position.z);
	}


	public void switchTeam()
	{
		team = (team == 0 ? 1 : 0);
	}


	public int team
	{
		get
		{
			return _team;
		}

		// An item that is in a grid is removed from the old team's grid and added to the new
		// team's grid. A value other than 0 or 1 adds it to neither grid. ALLIED_SHIPS and
		// ENEMY_SHIPS keep their existing entry.
		set
		{
			// Only items already placed in a grid are moved to the other grid.
			if (_gridPosition != null)
			{
				clearFromGrid();
				_team = value;

				if (_team == 0)
				{
					_gridPosition = AlliedGrid.add(this);
				}
				else if (_team == 1)
				{
					_gridPosition = EnemyGrid.add(this);
				}
			}
			
			_team = value;
			// Goes through vitals, which creates it if needed, so the bar can be reset for the new
			// side.
			vitals.bar.reset();
		}
	}

}
