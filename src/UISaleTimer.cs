/*
 * Shows a countdown for the active sale that ends soonest and removes the timer art when there is
 * none or when it runs out. toInitial fetches the active sales asynchronously and picks a state
 * from the result. tickSale reschedules itself once a second only while the state is SALE, so
 * entering any other state, including DISPOSED, ends the loop.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class UISaleTimer
{
	private enum STATE
	{
		INITIAL,
		SALE,
		NO_SALE,
		DISPOSED
	};

	private STATE _state;
	private STATE _prevState;
	private GameObject _visual;

	private Action _stateEnder;
	private SaleContainer _currentSale;

	private UILabel _label;

	public UISaleTimer(GameObject visual)
	{
		this._visual = visual;
		_label = _visual.transform.Find("timer").GetComponentInChildren<UILabel>();

		toInitial();
	}

	/// <summary>
	/// Runs and clears the previous state's ender before switching; no caller here passes one.
	/// </summary>
	private void enterState(STATE newState, Action ender = null)
	{
		if(_stateEnder != null)
		{
			_stateEnder();
			_stateEnder = null;
		}

		_prevState = _state;
		_state = newState;
		_stateEnder = ender;
	}

	public void dispose()
	{
		toDispose();
	}

	private void tickSale()
	{
		if(_state == STATE.SALE)
		{
			if(_currentSale.saleTimeLeft <= 0)
			{
				toNoSale();
			}
			else
			{
				_label.text = Helpers.TimeToHuman(_currentSale.saleTimeLeft);
				Helpers.Socket.DelayedCallback(tickSale, 1);
			}
		}
	}

	// **\
	// *** STATES
	// **/
	
	private void toInitial()
	{
		enterState(STATE.INITIAL);

		SaleContainer best = null;
		List<SaleContainer> all = null;
		SaleThing.getAllActive((List<SaleContainer> sales) => {
			all = sales;

			foreach(SaleContainer sale in all)
			{
				// Keeps the sale with the least time left; e.g. sales with 300 and 120 seconds
				// left give the 120 one.
				if(best == null ||
				   sale.saleTimeLeft < best.saleTimeLeft)
				{
					best = sale;
				}
			}

			_currentSale = best;

			if(_currentSale == null)
			{
				toNoSale();
			}
			else
			{
				toSale();
			}
		});
	}

	private void toSale()
	{
		enterState(STATE.SALE);
		tickSale();
	}

	private void toNoSale()
	{
		enterState(STATE.NO_SALE);

		// The timer object is destroyed, and no state here recreates it.
		removeArt();
	}

	private void toDispose()
	{
		enterState(STATE.DISPOSED);
	}

	private void removeArt()
	{
		NGUITools.Destroy(_visual.transform.Find("timer").gameObject);
	}
}
