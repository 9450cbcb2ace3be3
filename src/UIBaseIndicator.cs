/*
 * Counts base items that need attention and shows the total on the base button's dot, recomputing
 * whenever the modules row set fires UPDATE. The count covers idle and ready extractors, finished
 * constructions and nearly full freight storage.
 */
using UnityEngine;

public class UIBaseIndicator
{
	UISprite _dot;

	public UIBaseIndicator(Transform uiManager)
	{
		_dot = uiManager.Find("bottomLeft").Find("baseButton").Find("counter").
			gameObject.GetComponent<UISprite>();
		
		update();
		Game.ME["modules"].UPDATE += update;
	}
	void update(object sender = null, ParadigmEventArgs e = null)
	{
		_dot.alpha = 0;
		
		int counter = 0;
				counter += Game.ME.idlePlanetaryExtractors;		
				counter += Game.ME.readyPlanetaryExtractors;

				ParadigmRowSet modulesInConstruction =
						Game.ME["modules"].where("cons_start", 0, ">");
				foreach (ParadigmRow module in modulesInConstruction)
				{
					int consTime =  (int) Mathf.Floor(Functions.run(module.type()["duration_func"], module.getFloat("upgrade"))); 
					int consStart = module.getInt("cons_start");
					
					// Example: a 600 s duration started at 1000, with server time 1700, gives 600
					// - 700 = -100, so the module counts as finished.
					int timeLeft = consTime - (ServerTime.get() - consStart);
					
					if (timeLeft <= 0)
					{
						counter++;
					}
				}
		
				ParadigmRowSet modulesWithFreightStored =
						Game.ME["modules"].where("currency_stored", 0, ">");
				foreach (ParadigmRow module in modulesWithFreightStored)
				{
					if (module.type().getInt("produces") == 0)
						continue;
					
					int freightStorage = (int) Functions.run(TypeSelect.select("modules",
		                 module.getInt("type")).getString("impact1_func", false), module.getInt("upgrade"));
					// Integer division: a capacity of 100 with 51 stored gives 1 and counts, while
					// 50 stored gives 2 and does not. The break limits freight to a single count
					// however many modules are full.
					if (freightStorage / module.getInt("currency_stored") < 2)
					{
						counter++;
						break;
					}
				}
		
		setValue(counter);
	}
	
	void setValue(int count)
	{
		if(_dot == null)
		{
			return;
		}
		
		if(count == 0)
		{
			_dot.alpha = 0;
		}
		else
		{
			_dot.alpha = 1;
			_dot.GetComponentInChildren<UILabel>().text = count + "";
		}
	}
	
	public void dispose()
	{
		Game.ME["modules"].UPDATE -= update;
	}
}
