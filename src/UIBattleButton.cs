/*
 * Shows the number of idle planetary extractors on the battle button's counter, refreshing when
 * modules update.
 */
using UnityEngine;

public class UIBattleButton
{
	GameObject _visual;
	
	public UIBattleButton(GameObject visual)
	{
		_visual = visual;

		updateBattleCounter();
		Game.ME["modules"].UPDATE += updateBattleCounter;
	}
	
	void updateBattleCounter(object sender = null, ParadigmEventArgs args = null)
	{
		// Updates carrying a module row of any type other than 6 are ignored. Calls without
		// arguments or without a row, like the constructor's, always refresh.
		if ((args != null) && (args.row != null) 
		    && (args.row.getInt("type") != 6))
		{
			return;
		}

		int ready = Game.ME.idlePlanetaryExtractors;
		Transform counter = _visual.transform.Find("counter");
		
		// With none ready, the sprite is faded out but the label still gets "0".
		if(ready == 0)
		{
			counter.gameObject.GetComponent<UISprite>().alpha = 0;
			counter.Find("number").GetComponent<UILabel>().text = ready.ToString();
		}
		else 
		{
			counter.gameObject.GetComponent<UISprite>().alpha = 1;
			counter.Find("number").GetComponent<UILabel>().text = ready.ToString();
		}
		
	}
	
	public void dispose()
	{
		Game.ME["modules"].UPDATE -= updateBattleCounter;
	}
}
