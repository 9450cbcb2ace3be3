using UnityEngine;

/// <summary>
/// The health bar over a battle item: a bar from the VitalBarPool hung on the host, its "healthBar" scaled to the
/// plating left and coloured by side (green for the player's side, red for the enemy).
/// </summary>
public class VitalBar
{
	private VitalStats _vitals;
	private GameObject _bar;

	public VitalBar(VitalStats vitals)
	{
		_vitals = vitals;
	}

	/// <summary>
	/// Shows (or refreshes) the bar of a host item in a battle or a rift; items elsewhere and sub-items have none.
	/// </summary>
	public void reset()
	{
		BaseItem host = _vitals.host;
		ContextArea area = Game.CONTROLLER.context as ContextArea;
		if (host == null || !(Game.CONTROLLER.context is ContextRift || (area != null && area.isBattle))) return;
		if (_bar == null) _bar = Game.CONTROLLER.context.getModule<VitalBarPool>().getFromPool("etc/", "vitalBar");
		_bar.transform.SetParent(host.transform, false);
		_bar.transform.localPosition = Vector3.zero;
		_bar.transform.Find("healthBar").GetComponent<MeshRenderer>().material.color = host.friendly || host.team == 0 ? Color.green : Color.red;
		_vitals.HEALTH_MODIFIED -= healthModified;
		_vitals.HEALTH_MODIFIED += healthModified;
		healthModified(1f - _vitals.percentDamaged);
	}

	private void healthModified(float left)
	{
		if (_bar != null) _bar.transform.Find("healthBar").localScale = new Vector3(left, 1f, 1f);
	}

	public void dispose()
	{
		_vitals.HEALTH_MODIFIED -= healthModified;
		if (_bar != null) Game.CONTROLLER.context.getModule<VitalBarPool>().returnToPool(_bar);
		_bar = null;
	}
}
