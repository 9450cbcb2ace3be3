/*
 * Builds the shared alliance info widget under the given parent. The widget shows the player's
 * alliance name and power and opens alliance management when its button is tapped.
 */
using UnityEngine;
using System;

public class UIAllianceInfo
{
	GameObject _visual;
	
	public UIAllianceInfo(GameObject bottomMiddle)
	{
		_visual = Helpers.create("ui/shared/sharedAllianceInfo");
		// Passing false keeps the prefab's local position, rotation and scale relative to the new
		// parent.
		_visual.transform.SetParent(bottomMiddle.transform, false);
		
		UIEventListener.Get(_visual.transform.Find("button").gameObject).onClick += tapButton;
		
		Alliance alliance = Game.MODEL.get(Game.ME["users"][string.Empty].getInt("alliance") + "", "alliance") as Alliance;
				_visual.transform.Find("textScreenAllianceName").GetComponent<UILabel>().text = alliance.val("name") + "";
		
		updateAlliancePower();
	}
	
	void tapButton (GameObject g)
	{
		Game.CONTROLLER.modalLauncher.allianceManageNew(Game.ME["users"][string.Empty].getInt("alliance"));
	}
	
	void updateAlliancePower ()
	{
				Alliance alliance = Game.MODEL.get(Game.ME["users"][string.Empty].getInt("alliance") + "", "alliance") as Alliance;
				// Power is shown in thousands using integer division: sum_fp of 12,345 becomes
				// "12K", and anything under 1000 shows "0K".
				int power = Convert.ToInt32(alliance.val("sum_fp")) / 1000;
				_visual.transform.Find("power").GetComponent<UILabel>().text = power + "K";
	}
	
	public void dispose()
	{

	}
	
	public GameObject visual
	{
		get { return _visual; }
	}
}
