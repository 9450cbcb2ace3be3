/*
 * Drives the deploy and ability bars, their point labels and a pulse highlight shown when a bar
 * becomes full. Each highlight starts a TickingTimer whose callback hides it again, and dispose
 * stops the ability timer.
 */
using UnityEngine;
using System;

public class UIBattleBarManager
{
	public UIBattleBarManager(GameObject bottomMiddle)
	{
		_deployBar = bottomMiddle.transform.Find("orangeBar").GetComponent<UIProgressBar>();
		_abilityBar = bottomMiddle.transform.Find("blueBar").GetComponent<UIProgressBar>();

		_deployPoints = bottomMiddle.transform.Find("pointDrop").GetComponent<UILabel>();
		_abilityPoints = bottomMiddle.transform.Find("pointAbility").GetComponent<UILabel>();

		_highlightDeploy = bottomMiddle.transform.Find("highlightDrop").gameObject;
		_highlightAbility = bottomMiddle.transform.Find("highlightAbility").gameObject;

		_highlightDeploy.SetActive(false);
		_highlightAbility.SetActive(false);
	}
	
	public void setDeployPoints(float points, int max, bool tween)
	{
		// Example: 7.5 points of a max of 10 puts 0.75 on the bar and "7" on the label.
		float percent = points / max;
		if (tween)
		{
			_deployBar.value = percent;
		}
		else
		{
			Holoville.HOTween.HOTween.To(_deployBar, 0.5f, "value", percent);
		}
		
		_deployPoints.text = (Mathf.Floor(points)).ToString();
		
		// The highlight turns on only when the bar is full and the value differs from the previous
		// call's. Any other call turns it off, including a repeat of the same full value.
		if(points >= max && _prevDeploy != points)
		{
			turnOnDeployHighlight();
		}
		else
		{
			turnOffDeployHighlight();
		}
		_prevDeploy = (int) points;
	}

	public void setAbilityPoints(float points, bool tween)
	{
		if (tween)
		{
            
			_abilityBar.value = points;
		}
		else
		{
			Holoville.HOTween.HOTween.To(_abilityBar, 0.5f, "value", points);
		}
		
		// Ability points are shown times ten and floored: 0.47 displays "4", and a full value of 1
		// shows "10".
		_abilityPoints.text = Math.Floor(points * 10).ToString();
		
		if(points >= 1f && _prevAbility != points)
		{
			turnOnAbilityHighlight();
		}
		else
		{
			turnOffAbilityHighlight();
		}
		_prevAbility = points;
	}

	void turnOnDeployHighlight()
	{
		_highlightDeploy.SetActive(true);
		// Resetting the TweenScale restarts the pulse from its first frame each time the highlight
		// reappears.
		_highlightDeploy.GetComponent<TweenScale>().ResetToBeginning();
		_deployTimer = new TickingTimer(3f, 1, delegate {
				turnOffDeployHighlight();
		}, null);
	}
	
	void turnOffDeployHighlight()
	{
		if(_highlightDeploy != null)
		{
			_highlightDeploy.SetActive(false);
		}
		if(_deployTimer != null)
		{
			_deployTimer.dispose();
			_deployTimer = null;
		}
	}

	void turnOnAbilityHighlight()
	{
		_highlightAbility.SetActive(true);
		_highlightAbility.GetComponent<TweenScale>().ResetToBeginning();

		_abilityTimer = new TickingTimer(3f, 1, delegate {
			turnOffAbilityHighlight();
		}, null);
	}

	void turnOffAbilityHighlight()
	{
		_highlightAbility.SetActive(false);
		if(_abilityTimer != null)
		{
			_abilityTimer.dispose();
			_abilityTimer = null;
		}
	}

	public void dispose()
	{
		if(_abilityTimer != null)
		{
			_abilityTimer.dispose();
			_abilityTimer = null;
		}
	}

	UIProgressBar _deployBar;
	UIProgressBar _abilityBar;
	
	UILabel _deployPoints;
	UILabel _abilityPoints;
	
	GameObject _highlightDeploy;
	GameObject _highlightAbility;

	TickingTimer _abilityTimer;
	TickingTimer _deployTimer;

	int _prevDeploy = 0;
	float _prevAbility = 0f;
}
