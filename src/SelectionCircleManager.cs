/*
 * Creates the ship, bay and hub selection rings once and keeps them hidden. focusBay shows the
 * ring for a style under a given anchor. unfocus hides all three, and disposeSelectionCircle
 * destroys them.
 */
using UnityEngine;

public class SelectionCircleManager
{
    public enum RingStyle
    {
        ShipSelect = 0,
        BaySelect = 1,
        HubCircle = 2,
    }

	private GameObject _shipCircle;
	private GameObject _bayCircle;
	private GameObject _hubCircle;

	public SelectionCircleManager()
	{
		_shipCircle =  Helpers.create("etc/shipSelect", null, true);
		_bayCircle = Helpers.create("etc/baySelect", null, true);
		_hubCircle = Helpers.create("etc/buildingSelect", null, true);
		_shipCircle.SetActive(false);
		_bayCircle.SetActive(false);
		_hubCircle.SetActive(false);
	}

	public void disposeSelectionCircle()
	{
		if (_shipCircle != null)
		{
			GameObject.Destroy(_shipCircle);
			_shipCircle = null;
		}

		if (_bayCircle != null)
		{
			GameObject.Destroy(_bayCircle);
			_bayCircle = null;
		}

		if (_hubCircle != null)
		{
			GameObject.Destroy(_hubCircle);
			_hubCircle = null;
		}
	}

	public void focusBay(Transform anchor, RingStyle style = RingStyle.BaySelect)
	{
		// BaySelect and ShipSelect pick their own rings; any other style falls through to the hub
		// ring.
		GameObject t = style == RingStyle.BaySelect ? _bayCircle : style == RingStyle.ShipSelect ? _shipCircle : _hubCircle;
		t.SetActive(true);
		// With worldPositionStays false, the zero local position set last centers the ring exactly
		// on the anchor.
		t.transform.SetParent(anchor, false);
		t.transform.position = new Vector3(0.0f, 0.0f, 0.0f);
		t.transform.localPosition = new Vector3(0.0f, 0.0f, 0.0f);
	}

	public void unfocus()
	{
		if (_shipCircle != null)
		{
			_shipCircle.SetActive(false);
		}

		if (_bayCircle != null)
		{
			_bayCircle.SetActive(false);
		}

		if (_hubCircle != null)
		{
			_hubCircle.SetActive(false);
		}
	}
}
