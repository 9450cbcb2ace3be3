/*
 * Tracks a battle's phase (PRE_BATTLE, BATTLE, COLLECT, POST_BATTLE) and raises STATE_CHANGE on
 * every transition through setState. A ship deployment moves the battle from PRE_BATTLE to BATTLE,
 * and while in BATTLE the surrender button raises SURRENDER. endBattle enters COLLECT only when
 * the current context is a ContextRush whose droppable tracker is pending; otherwise it goes
 * straight to POST_BATTLE. Two seconds after the tracker reports all items picked, the state
 * becomes POST_BATTLE and a BattleSummaryReporter is created.
 */
using UnityEngine;
using System;

public class BattleState : IModule
{
	private STATE _state;
	public enum STATE
	{
		PRE_BATTLE,
		BATTLE,
		COLLECT,
		POST_BATTLE
	}
	public delegate void StateChange(STATE newState);
	public event StateChange STATE_CHANGE;
	public event EventHandler<EventArgs> SURRENDER;
	private ContextArea _context;
	/// <summary>
	/// Set once the action button requests a context change, so repeated presses don't request it
	/// again; nothing here clears it.
	/// </summary>
	private bool _pending;
	public BattleState(ContextArea context)
	{
		_context = context;
	}
	public void start()
	{
		if(_context.getModule<UIScreenBattleNew>() != null)
		{
			// ADVANCED_BATTLE starts the battle at once instead of waiting for a deployment.
			if(_context.mode == Context.CONTEXT_MODE.ADVANCED_BATTLE)
			{
				shipDeployed();
			}
			_context.getModule<UIScreenBattleNew>().displayAbilityText(string.Empty);
			if(_context.sector != 0)
			{
				_context.getModule<UIScreenBattleNew>().actionButtonVisible(false);
			}
		}
	}
	public void actionButton()
	{
		if(_state == STATE.PRE_BATTLE)
		{
			if(Game.CONTROLLER.contextArea.sector == 0)
			{
				if(!_pending)
				{
					_pending = true;
					Action action = ()=>
					{
						Game.CONTROLLER.toContext(_context.mode, _context.fleet);
					};
					// PLANETRAID delays the context switch by 0.1 seconds through the socket
					// helper; other modes switch immediately.
					if(_context.mode == Context.CONTEXT_MODE.PLANETRAID)
					{
						Helpers.Socket.DelayedCallback(action, 0.1f);
					}
					else
					{
						action();
					}
				}
			}
		}
	}
	public void surrenderButton()
	{
		if(_state == STATE.BATTLE && SURRENDER != null)
		{
			SURRENDER(this, new EventArgs());
		}
	}
	public void shipDeployed()
	{
		// Only the first deployment acts; once the state has left PRE_BATTLE, further calls do
		// nothing.
		if(_state == STATE.PRE_BATTLE)
		{
			if(_context.sector != 0)
			{
				// For example, sector 7 always shows the button, while sector 3 shows it only when
				// sectorStars(3) is nonzero.
				if(_context.sector > 5 || Game.ME.sectorStars(_context.sector) != 0)
				{
					_context.getModule<UIScreenBattleNew>().actionButtonVisible(true);
				}
			}
			toBattleState();
			if(_context.host.id == "101")
			{
				Game.ME.tutorialPhase(400);
				_context.ignoreAllDamage = false;
			}
			if(_context.sector == 0 && _context.mode == Context.CONTEXT_MODE.FLEETRAID)
			{
				Game.CONTROLLER.server.UseFleetRaidChance();
			}
			if(_context.mode == Context.CONTEXT_MODE.ADVANCED_BATTLE)
			{
				_context.getModule<PauseManager>().unpause(PauseManager.PauseType.Damage);
			}
		}
	}
	public void toBattleState()
	{
		setState(STATE.BATTLE);
		_context.getModule<UIScreenBattleNew>().actionButtonText = Stringuistics.get("BattleState", "surrender");
	}
	public void stop()
	{
		AIBase[] ai = _context.getModule<PlayerManager>().gameObject.GetComponentsInChildren<AIBase>();
		foreach(AIBase robot in ai)
		{
			robot.stop();
		}
		BaseItem[] abilities = _context.getModule<PlayerManager>().gameObject.GetComponentsInChildren<BaseItem>();
		foreach(BaseItem ability in abilities)
		{
			ability.abilityCollection.dispose();
		}
	}
	public void endBattle()
	{
		//BATTLE SUMMARY & END STATE
		if(Game.CONTROLLER.context is ContextRush && ((ContextRush)(Game.CONTROLLER.context)).getModule<Droppables>().tracker.pending)
		{
			toCollecting();
		}
		else
		{
			toPostBattle();
		}
	}
	private void toCollecting()
	{
		setState(STATE.COLLECT);
		((ContextRush)(Game.CONTROLLER.context)).getModule<Droppables>().tracker.ALL_ITEMS_PICKED += allPicked;
		// If the state is still COLLECT after six seconds, autoCollect picks all remaining items.
		Game.SINGLETON.DelayedCallback(autoCollect, 6f);
	}
	private void autoCollect()
	{
		if(_state == STATE.COLLECT)
		{
			((ContextRush)(Game.CONTROLLER.context)).getModule<Droppables>().tracker.pickAll();
		}
	}
	private void allPicked()
	{
		((ContextRush)(Game.CONTROLLER.context)).getModule<Droppables>().tracker.ALL_ITEMS_PICKED -= allPicked;
		Game.SINGLETON.DelayedCallback(toPostBattle, 2f);
	}
	private void toPostBattle()
	{
		setState(STATE.POST_BATTLE);
		new BattleSummaryReporter();
	}
	private void setState(STATE s)
	{
		_state = s;
		if(STATE_CHANGE != null)
		{
			STATE_CHANGE(s);
		}
	}
	public STATE state
	{
		get{return _state;}
	}
	public void dispose()
	{
	}
}
