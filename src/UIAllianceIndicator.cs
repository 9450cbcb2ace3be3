/*
 * Keeps the counter dot on the alliance button up to date, recomputing whenever the user row fires
 * UPDATE until dispose unsubscribes.
 */
using UnityEngine;

public class UIAllianceIndicator
{

	UISprite _dot;

	public UIAllianceIndicator(GameObject screen)
	{
		_dot = screen.transform.Find("bottomLeft/allianceButton/counter").GetComponent<UISprite>();

		update();
		Game.ME["users"].get(string.Empty).UPDATE += update;
	}

	void update(object sender = null, ParadigmEventArgs e = null)
	{
		// Without an alliance, the dot shows 1 when total fleet power exceeds level_functions row
		// 57, and nothing otherwise. With an alliance, the dot is hidden until pendingBoosts hands
		// a boost count to finishOff.
		if (Game.ME.alliance == null) 
		{
		    setValue(Game.ME["fleets"].sum("power") > TypeSelect.select("level_functions", 57).getInt("level_func") ? 1 : 0);
		}
		else
		{
			_dot.alpha = 0;
			OpertionBoostsCounter.SINGLETON.pendingBoosts(finishOff);
		}
	}

	void finishOff(int boosts = 0)
	{
		int counter = 0;
		if(Game.ME.pendingAllianceGift)
		{
			counter += 1;
		}

		if(Game.ME.alliance != null)
		{
			// Counts operations that can still be started: 5 fleets, 2 active and a maximum of 3
			// give min(3, 1) = 1, clamped so it never goes below 0.
			counter += Mathf.Max(0, Mathf.Min(Game.ME["fleets"].count - Game.ME.activeOperations, Game.ME.alliance.maxOperations - Game.ME.activeOperations));

				if(Game.ME.alliance.selfActivatedTimeLeft == 0
		            && Game.ME.currency(25) > TypeSelect.select("level_functions", 58).getInt("level_func"))
			{
				counter += 1;
			}
			
			counter += Game.ME.unloadableOperations;
		}
		
		counter += boosts;
		counter += UISalvageIndicator.count;
		counter += Game.ME.schematicsCounter;
		if(!Game.ME.introduced)
		{
			counter += 1;
		}

		if(Game.ME.prestigeFinished)
		{
			counter += 1;
		}

		setValue(counter);
	}
	
	void setValue(int count)
	{
		if(_dot == null)
		{
			return;
		}

		// Zero only fades the sprite; the object stays active and its label keeps the old text.
		if(count == 0)
		{
			_dot.alpha = 0;
		}
		else
		{
			_dot.gameObject.SetActive(true);
			_dot.alpha = 1;
			_dot.GetComponentInChildren<UILabel>().text = count + "";
		}
		
	}
	
	public void dispose()
	{
		Game.ME["users"].get(string.Empty).UPDATE -= update;
	}

}
