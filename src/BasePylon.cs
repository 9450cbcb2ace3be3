/*
 * Shows a localized defend message over the pylon for 20 seconds when it starts, and removes any
 * remaining message when the pylon is destroyed.
 */
using UnityEngine;

public class BasePylon : BaseItem {

	GameObject icon;

	protected override void Start()
	{
		showMessage(Stringuistics.get("BasePylon", "defend_plyon", new string[0]), 20f);
		base.Start();
	}

	/// <summary>
	/// A delayed callback destroys the icon after forTime seconds, 5 by default.
	/// </summary>
	public GameObject showMessage(string s, float forTime = 5f)
	{
		icon = ResourceIndicator.CreateTextIndicator(s, gameObject);
		Game.SINGLETON.DelayedCallback(delegate() { Destroy(icon); }, forTime);
		return icon;
	}

	/// <summary>
	/// Hides BaseItem's OnDestroy, so it calls OnDestroyCalled itself to keep the list and grid
	/// cleanup.
	/// </summary>
	void OnDestroy()
	{
		OnDestroyCalled();
		if (icon != null)
		{
			Destroy(icon);
		}
	}
}
