/*
 * Greys out the rift button and shows its lock while the strongest fleet's power is below the
 * level_functions 73 threshold, re-checking on every fleet update until dispose unsubscribes.
 */
using UnityEngine;

public class UIRiftButton
{
	public UIRiftButton(GameObject visual)
	{
		_visual = visual;

		_lockIconRift = _visual.transform.Find("button").Find("lockIcon").gameObject.GetComponent<UISprite>();
		_iconRift = _visual.transform.Find("button").Find("battleIcon").gameObject.GetComponent<UISprite>();

		update();

		Game.ME["fleets"].UPDATE += update;
	}

	private void update(object sender = null, ParadigmEventArgs e = null)
	{
		// Uses the highest power of any fleet, so one strong enough fleet unlocks the button.
		float power = Game.ME["fleets"].max("power");

		if (power < TypeSelect.select("level_functions", 73).getInt("level_func"))
		{
			_lockIconRift.alpha = 1;
			_iconRift.alpha = 0.4f;
		}
		else
		{
			_lockIconRift.alpha = 0;
			_iconRift.alpha = 1;
		}
	}

	public void dispose()
	{
		Game.ME["fleets"].UPDATE -= update;
	}

	private GameObject _visual;
	private UISprite _lockIconRift;
	private UISprite _iconRift;
}
