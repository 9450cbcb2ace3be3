/*
 * Wires the leave and next buttons shown during a battle. Next is hidden for good once the battle
 * starts, or when the context is a rift or a battle with a non-zero sector. Leave either
 * surrenders or returns to the default context.
 */
using UnityEngine;

public class UIBattleButtons
{
	GameObject _visual;
	/// <summary>
	/// Guards hideNext so the next button is looked up and deactivated only once.
	/// </summary>
	bool _nextVisible = true;

	public UIBattleButtons(GameObject visual)
	{
		_visual = visual;

		if(Game.CONTROLLER.context.getModule<BattleState>() != null)
		{
			Game.CONTROLLER.context.getModule<BattleState>().STATE_CHANGE += battleStateChanged;
		}
		
		UIEventListener.Get(_visual.transform.Find("leaveButton").Find("button").gameObject).onClick += tapLeave;
		UIEventListener.Get(_visual.transform.Find("nextButton").Find("button").gameObject).onClick += tapNext;
		
		if(Game.CONTROLLER.contextRift != null ||
		   (Game.CONTROLLER.contextBattle != null && Game.CONTROLLER.contextBattle.sector != 0))
		{
			hideNext();
		}
	}

	public void hideLeaveButton()
	{
		_visual.transform.Find("leaveButton").gameObject.SetActive(false);
	}

	void battleStateChanged(BattleState.STATE newState)
	{
		if(newState == BattleState.STATE.BATTLE)
		{
			hideNext();
		}
	}

	void hideNext()
	{
		if(_nextVisible)
		{
			_nextVisible = false;
			_visual.transform.Find("nextButton").gameObject.SetActive(false);
		}
	}

	void tapNext(GameObject g)
	{
		Game.CONTROLLER.context.getModule<BattleState>().actionButton();
	}

	void tapLeave(GameObject g)
	{
		// The rift check comes first. Otherwise, surrender is used only for a fleet raid whose
		// BattleState is already in BATTLE, and every other case just leaves to the default
		// context.
		if(Game.CONTROLLER.context is ContextRift)
		{
			Game.ME.toDefaultContext();
		}
		else if(Game.CONTROLLER.context.getModule<BattleState>().state == BattleState.STATE.BATTLE &&
		   Game.CONTROLLER.context.mode == Context.CONTEXT_MODE.FLEETRAID)
		{
			Game.CONTROLLER.context.getModule<BattleState>().surrenderButton();
		}
		else
		{
			Game.ME.toDefaultContext();
		}  
	}
	
	public void dispose()
	{
		// Unsubscribes only if the current context still has a BattleState.
		if(Game.CONTROLLER.context.getModule<BattleState>() != null)
		{
			Game.CONTROLLER.context.getModule<BattleState>().STATE_CHANGE -= battleStateChanged;
		}
	}
}
