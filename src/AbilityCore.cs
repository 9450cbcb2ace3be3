/*
 * Turns ability type rows from the "abilities" table into executions. instantiateAbility reads
 * "auto_event": "none" or an unknown value runs the ability now, while "death", "half_health" and
 * "timer" put a closure on the creator's AbilityCollection. executeAbility sends active abilities
 * through AbilityFactory and registers other abilities with AbilityPassiveManager, then charges
 * the plating cost against the creator. The helper objects are built with this core, and bestOf
 * reaches the context through it. Both public instantiate methods return null, so callers never
 * receive the deliveries.
 */
using UnityEngine;
using System.Collections.Generic;

// Core level of the Ability system.
public class AbilityCore : IModule
{
	public void start()
	{

	}

	public AbilityCore(Context context)
	{
		_context = context;

		_abilityFactory = new AbilityFactory(this);
		_abilityPassiveApplicator = new AbilityPassiveApplicator(this);
		_abilityPassiveManager = new AbilityPassiveManager(this);
	}

	/// <summary>
	/// When onlyIfActive is true, any ability whose nature is not "active" is skipped.
	/// </summary>
	public List<AbilityDelivery> instantiateAbility(int typeId, int level, BaseItem creator = null, ParadigmRow rowCreator = null, BaseItem otherItem = null, bool onlyIfActive = true)
	{
		TypeRow<string, object> type = TypeSelect.select("abilities", typeId);

		if (onlyIfActive && !type.getString("nature").Equals("active"))
		{
			return null;
		}

		string autoEvent = type.getString("auto_event");
		if (autoEvent == "none")
		{
			executeAbility(typeId, level, creator, rowCreator, otherItem);
		}
		else if (autoEvent == "death")
		{
			if (creator == null)
			{
				// Loosen restrictions if no craft does creation.
				creator = _abilityFactory.bestOf(rowCreator.rowSet.paradigmObject as User);
			}

			if (creator != null)
			{
				// The closure captures the creator and the arguments. It runs when the
				// collection's playOnDeath is called.
				creator.abilityCollection.scheduleOnDeath(
					delegate()
					{
						executeAbility(typeId, level, creator, rowCreator, otherItem);
					});
			}
		}
		else if (autoEvent == "half_health")
		{
			if (creator == null)
			{
				// Loosen restrictions if no craft does creation.
				creator = _abilityFactory.bestOf(rowCreator.rowSet.paradigmObject as User);
			}

			if (creator != null)
			{
				creator.abilityCollection.scheduleOnHalfHealth(
					delegate()
					{
						executeAbility(typeId, level, creator, rowCreator, otherItem);
					});
			}
		}
		else if (autoEvent == "timer")
		{
			// The "auto_cast" formula is evaluated at this level to give the timer frequency.
			// "ticks" caps how many times the ability fires.
			float freqency = Functions.run(type.getString("auto_cast"), level);
			int ticks = System.Convert.ToInt32(type.getString("ticks"));

			if (creator == null)
			{
				// Loosen restrictions if no craft does creation.
				creator = _abilityFactory.bestOf(rowCreator.rowSet.paradigmObject as User);
			}

			if (creator != null)
			{
				creator.abilityCollection.scheduleTimed(
					delegate()
					{
						executeAbility(typeId, level, creator, rowCreator, otherItem);
					}, freqency, ticks);
			}
		}
		else
		{
			executeAbility(typeId, level, creator, rowCreator, otherItem);
		}

		return null;
	}

	/// <summary>
	/// The deliveries made by executeBounceAbility are discarded here.
	/// </summary>
	public List<AbilityDelivery> instantiateBounceAbility(int typeId, int level, int bouncesRemaining, List<BaseItem> targetsToSkip, BaseItem creator = null, ParadigmRow rowCreator = null, BaseItem otherItem = null)
	{
		TypeRow<string, object> type = TypeSelect.select("abilities", typeId);
		executeBounceAbility(typeId, level, bouncesRemaining, targetsToSkip, creator, rowCreator, otherItem);
		return null;
	}

	// Execute a particular ability creation. If creator is null, the best craft of the row's owner is used.
	private List<AbilityDelivery> executeAbility(int typeId, int level, BaseItem creator = null, ParadigmRow rowCreator = null, BaseItem otherItem = null)
	{
		List<AbilityDelivery> list = null;

		// On a rift client that is not the master client, only rows and crafts owned by Game.ME
		// execute here. Any other caller gets null back.
		if (Game.CONTROLLER.context is ContextRift && !PhotonNetwork.isMasterClient)
		{
			if (rowCreator != null && rowCreator.rowSet.paradigmObject != Game.ME)
			{
				return list;
			}
			if (creator != null && creator is BaseCraft && (creator as BaseCraft).row.rowSet.paradigmObject != Game.ME)
			{
				return list;
			}
		}

		TypeRow<string, object> type = TypeSelect.select("abilities", typeId);
		if (type.getString("nature") == "active") // We can have AI autoexecute passive.
		{
			// An active ability in an area context with no BattleState produces nothing, but the
			// plating cost below is still charged.
			if (context is ContextArea && context.getModule <BattleState>() == null)
			{
				// If the context has not preceded battle start, do not activate abilities.
			}
			else if (creator == null)
			{
				list = _abilityFactory.instantiateAbility(rowCreator.rowSet.paradigmObject as User, typeId, level, otherItem);
			}
			else
			{
				list = _abilityFactory.instantiateAbility(creator, typeId, level, otherItem);
			}
		}
		else
		{
			// Passive abilities will be activated by line item.
			_abilityPassiveManager.register(new AbilityPassiveManager.PassiveAbility(typeId, level, rowCreator, otherItem));
		}
		// plating_cost is a percentage of the creator's current plating, dealt to the creator by
		// itself. For example, plating 200 and a cost of 15 give 200 * 0.15 = 30 damage. It is
		// skipped when creator is null.
		float plateCost = Functions.run(type.getString("plating_cost"), level);
		if (plateCost > 0)
		{
			if (creator != null)
			{
				float plateDam = creator.vitals.plating.value*(plateCost/100);
				new DamageDealer(new DamageAmount(plateDam, false), creator.gameObject, creator.gameObject);
			}
		}
		return list;
	}

	/// <summary>
	/// Unlike executeAbility, this has no rift ownership filter. A passive nature only logs a
	/// warning.
	/// </summary>
	public List<AbilityDelivery> executeBounceAbility(int typeId, int level, int bouncesRemaining, List<BaseItem> targetsToSkip, BaseItem creator = null, ParadigmRow rowCreator = null, BaseItem otherItem = null)
	{
		List<AbilityDelivery> list = null;

		TypeRow<string, object> type = TypeSelect.select("abilities", typeId);
		if (type.getString("nature") == "active") // We can have AI autoexecute passive.
		{
			if (context is ContextBase && context.getModule <BattleState>() == null)
			{
				// If the context has not preceded battle start, do not activate abilities.
				Debug.Log("Warning, active ability launched PRIOR to match!! "+typeId);
			}
			else if (creator == null)
			{
				list = _abilityFactory.instantiateBounceAbility(rowCreator.rowSet.paradigmObject as User, typeId, level, bouncesRemaining, targetsToSkip, otherItem);
			}
			else
			{
				list = _abilityFactory.instantiateBounceAbility(creator, typeId, level, bouncesRemaining, targetsToSkip, otherItem);
			}
		}
		else
		{
			UnityEngine.Debug.LogWarning("Bounce abilities cannot be of nature = {passive}.");
		}
		float plateCost = Functions.run(type.getString("plating_cost"), level);
		if (plateCost > 0)
		{
			if (creator != null)
			{
				float plateDam = creator.vitals.plating.value*(plateCost/100);
				new DamageDealer(new DamageAmount(plateDam, false), creator.gameObject, creator.gameObject);
			}
		}
		return list;
	}

	public void instantiatePassivesFor(BaseCraft item)
	{
		_abilityPassiveApplicator.applyTo(item);
	}

	/// <summary>
	/// Only the passive manager is disposed.
	/// </summary>
	public void dispose()
	{
		_abilityPassiveManager.dispose();
	}

	public Context context
	{
		get { return _context; }
	}

	public AbilityFactory abilityFactory
	{
		get { return _abilityFactory; }
	}

	public AbilityPassiveManager abilityPassiveManager
	{
		get { return _abilityPassiveManager; }
	}

    private Context _context;

    // For ease of access for common methods.
    private AbilityFactory 			_abilityFactory;
    private AbilityPassiveManager 	_abilityPassiveManager;
    private AbilityPassiveApplicator 	_abilityPassiveApplicator;
}
