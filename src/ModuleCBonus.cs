/*
 * Shows a check indicator above a module while its row's "c_bonus" is 1, and claims that bonus on
 * request. The row's UPDATE event keeps the indicator in line with the row. collect opens the
 * upgrade modal, and closing that modal sends the claim. Either server outcome puts the state back
 * to NO_INDICATOR and re-checks the row.
 */
using UnityEngine;
using System;

public class ModuleCBonus
{
	private BaseModule _module;

	/// <summary>
	/// Starts as NO_INDICATOR, the enum's default value.
	/// </summary>
	private STATE _state;
	private bool _indicatorVisible;

	private GameObject _icon;

	public ModuleCBonus(BaseModule module)
	{

		_module = module;
		_module.row.UPDATE += rowUpdate;
		// Runs once at construction so a bonus that is already ready shows its indicator.
		rowUpdate();
	}

	public void dispose()
	{
		indicatorHide();
		_module.row.UPDATE -= rowUpdate;
	}

	private void rowUpdate(object sender=null, ParadigmEventArgs args=null)
	{
		// While a claim is pending, row updates are ignored so the indicator does not reappear
		// during the claim.
		if (_state == STATE.COLLECTING)
		{
			return;
		}

		bool ready = bonusReady;

		if (ready && !_indicatorVisible)
		{
			indicatorShow();
			_state = STATE.INDICATOR;
		}

		if (!ready && _indicatorVisible)
		{
			indicatorHide();
			_state = STATE.NO_INDICATOR;
		}
	}

	public void collect()
	{
		if (bonusReady && _state != STATE.COLLECTING)
		{
			_state = STATE.COLLECTING;
			indicatorHide();
			// The claim request is sent only when this modal closes.
			ModalModuleUpgraded modal = Game.CONTROLLER.modalLauncher.moduleUpgraded(_module.row);
			modal.CLOSE += collect2;
		}
	}

	private void collect2(object sender, EventArgs args)
	{
		Game.CONTROLLER.server.ClaimCBonus(_module.row, collect3, collectFail);
	}

	private void collectFail()
	{
		_state = STATE.NO_INDICATOR;
		rowUpdate();
	}

	private void collect3(ServerRequest s)
	{
		if (Convert.ToInt32(s.parsed["code"]) == 1)
		{
			// The second argument is true only when the row's type is 1.
			Game.CONTROLLER.modalLauncher.itemsReceived(s, Convert.ToInt32(_module.row["type"]) == 1);
		}

		_state = STATE.NO_INDICATOR; 
		// Re-checking shows the indicator again if the row still reports the bonus as ready.
		rowUpdate();
	}

	private void indicatorShow()
	{
		if (!_indicatorVisible)
		{
			_indicatorVisible = true;

			string icon = "check";

			_icon = ResourceIndicator.CreateResourceIndicator(icon, _module.gameObject);
		}
	}

	private void indicatorHide()
	{
		if (_indicatorVisible)
		{
			_indicatorVisible = false;

			UnityEngine.Object.Destroy(_icon);
			_icon = null;
		}
	}

	public bool bonusReady
	{
		get { return Convert.ToInt32(_module.row["c_bonus"]) == 1; }
	}

	private enum STATE
	{
		NO_INDICATOR,
		INDICATOR,
		COLLECTING
	}
}
