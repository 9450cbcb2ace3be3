/*
 * Owns the deployment panel's UI chicklets: one ChickletShip per ship row and one ChickletCrew per
 * crew row, placed on the battle screen's trays and indexed by row. The manager forwards
 * deployment, undeployment, crew use, cooldown and craft-link events here, and crew taps go back
 * to the manager's requestCrewAbility. One selected ship chicklet is tracked so its highlight can
 * be moved when the selection changes.
 */
using System.Collections.Generic;
using UnityEngine;

public class DeploymentManagerChicklets
{
	private DeploymentManager _deploymentManager;
	private Dictionary<ParadigmRow,ChickletShip> _chicklets;
	private Dictionary<ParadigmRow,ChickletCrew> _riftCrewChicklets;
	private ChickletShip _selected;

	public DeploymentManagerChicklets (DeploymentManager deploymentManager)
	{
		_deploymentManager = deploymentManager;
		_chicklets = new Dictionary<ParadigmRow, ChickletShip> ();
		_riftCrewChicklets = new Dictionary<ParadigmRow, ChickletCrew> ();
	}

	public void start ()
	{
	}

	public void createChickletFor (ParadigmRow ship)
	{
		// The chicklet reaches the screen even for a null row but is not indexed, so no later call
		// here can reach it.
		ChickletShip chicklet = new ChickletShip (ship, Game.CONTROLLER.context.getModule<UIScreenBattleNew>().shipTray);
		Game.CONTROLLER.context.getModule<UIScreenBattleNew>().addShipChicklet(chicklet);
		if (ship != null)
		{
			_chicklets[ship] = chicklet;
		}
	}

	public void createCrewChickletFor (ParadigmRow crew)
	{
		ChickletCrew chicklet = new ChickletCrew (crew, tapCrew, Game.CONTROLLER.context.getModule<UIScreenBattleNew>().crewTray);
		Game.CONTROLLER.context.getModule<UIScreenBattleNew>().addCrewChicklet(chicklet);
		if (crew != null)
		{
			_riftCrewChicklets[crew] = chicklet;
		}
	}

	public void becomeUISelected (ParadigmRow ship)
	{
		// A null row clears the highlight entirely.
		if (ship == null)
		{
			if (_selected != null)
			{
				_selected.becomeUISelected (false);
			}
			_selected = null;
			return;
		}
		if (_selected != null)
		{
			_selected.becomeUISelected (false);
		}
		// If the new row has no chicklet, the old one is unhighlighted but _selected still refers
		// to it.
		if (_chicklets.ContainsKey (ship) && _chicklets[ship] != null)
		{
			_chicklets[ship].becomeUISelected (true);
			_selected = _chicklets[ship];
		}
	}

	public void undeployShip(ParadigmRow ship)
	{
		// Indexes directly, unlike wasDeployed, so the row must have a chicklet.
		_chicklets[ship].reset();
	}

	public void wasDeployed (ParadigmRow ship)
	{
		if (_chicklets.ContainsKey (ship) && _chicklets[ship] != null)
		{
			_chicklets[ship].wasDeployed ();
		}
	}

	public void updateTints ()
	{
		foreach (ChickletShip chicklet in _chicklets.Values)
		{
			chicklet.checkStateChange ();
		}
	}

	private void tapCrew (ParadigmRow crew)
	{
		_deploymentManager.requestCrewAbility (crew);
	}

	public void usedRiftCrew (ParadigmRow crew)
	{
		_riftCrewChicklets[crew].used ();
	}

	public void resetHealthBars ()
	{
		foreach (ChickletShip c in _chicklets.Values)
		{
			// Destroyed ships keep their current bars; only living ships are reset.
			if (Game.CONTROLLER.context.getModule<DeploymentManager> ().availability.isDestroyed (c.ship))
			{
				continue;
			}
			c.resetHealthBar ();
		}
	}

	public void setAllChickletsVisibility (bool visible)
	{
	}

	public void setCrewPanelVisible (bool visible)
	{
		// Hides the crew panel only through sprite alpha, found by a fixed scene path.
		GameObject.Find ("screenBattle(Clone)/topLeft/crew").GetComponentInChildren<UISprite>().alpha = visible ? 1 : 0;
	}

	public void setChickletVisible (bool visible, ParadigmRow item)
	{
		if (_chicklets.ContainsKey (item))
		{
		}
		else if (_riftCrewChicklets.ContainsKey (item))
		{
			_riftCrewChicklets[item].visual.GetComponentInChildren<UISprite>().alpha = visible? 1 : 0;
		}
	}

	public bool getChickletVisible (ParadigmRow item)
	{
		if (_chicklets.ContainsKey (item))
		{
			return _chicklets[item].visible;
		}
		return false;
	}

	public void linkObject (ParadigmRow ship, BaseCraft craft)
	{
		// Reached through the manager's HOST_SHIP_ADDED handler when a craft spawns; rows without
		// a chicklet are ignored.
		if (_chicklets.ContainsKey (ship) && _chicklets[ship] != null)
		{
			_chicklets[ship].monitorHealth (craft);
			_chicklets[ship].setCraft (craft);
		}
	}

	public void cooldown (ParadigmRow ship, float duration)
	{
		// Rows without a ship chicklet get no cooldown tween.
		if (_chicklets.ContainsKey(ship))
		{
			_chicklets[ship].tweenCooldown(duration);
		}
	}

	public void dispose ()
	{
		foreach (KeyValuePair<ParadigmRow, ChickletShip> pair in _chicklets)
		{
			pair.Value.dispose ();
		}
	}
}
