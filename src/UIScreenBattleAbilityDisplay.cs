/*
 * Shows short battle-feed lines in a tray, each removing itself after KILL_DELAY seconds.
 */
using UnityEngine;

public class UIScreenBattleAbilityDisplay
{
	#region Constants

	private const float KILL_DELAY = 5;

	#endregion


	#region Classes

	private class BattleEventChicklet : Chicklet
	{
		private UILabel _text;

		public BattleEventChicklet(Tray t, string text) : base("chickletScreenBattleFeed", t)
		{
			_text = _visual.GetComponent<UILabel>();
			_text.text = text;

			// Each line schedules its own removal when created, so lines leave in the order they
			// were added.
			Game.SINGLETON.DelayedCallback(killMyself, KILL_DELAY);
		}

		private void killMyself()
		{
			// If the visual is already gone, removal has already happened and nothing is done.
			if (_visual == null)
			{
				return;
			}

			_tray.removeChicklet(this);
			GameObject.Destroy(_visual);
			dispose();
		}
	}

	#endregion


	#region Members

	private Tray _tray;

	#endregion


	#region Functionality

	public UIScreenBattleAbilityDisplay()
	{
		_tray = new Tray(GameObject.Find("left/trayBattleFeed"), null);
	}

	public void add(string text)
	{
		_tray.addChicklet(new BattleEventChicklet(_tray, text));
	}

	#endregion
}
