/*
 * Shows one loot chicklet per currency during a battle, keyed by currency id, so later updates can
 * change the amount shown.
 */
using System.Collections.Generic;
using UnityEngine;

public class UIScreenBattleCurrencyCount
{
	#region More Classes

	private class ChickletCurrencyCount : Chicklet
	{
		int _amount;
		UILabel _amountText;
		UISprite _icon;

		public ChickletCurrencyCount (Tray t, int currencyId, int amount) : base ("chickletScreenBattleLoot",t)
		{
			_amount = amount;

			first ("icon").GetComponent<UISprite>().spriteName = TypeSelect.select ("currencies", currencyId).getString ("icon");
			
			_amountText = first("textChickletIconValue").GetComponent<UILabel>();

			updateAmount(_amount);
		}

		public void updateAmount(int newAmount)
		{
			_amount = newAmount;

			_amountText.text = _amount.ToString();
		}
	}

	#endregion


	#region Members

	private Tray _itemTray;
	Dictionary<int, ChickletCurrencyCount> _chicklets;

	#endregion


	public UIScreenBattleCurrencyCount(GameObject section)
	{
		_chicklets = new Dictionary<int, ChickletCurrencyCount>();

		section.transform.Find("text").GetComponent<UILabel>().text = Stringuistics.get ("UIScreenBattleCurrencyCount", "currency_title");

		_itemTray = new Tray(section.transform.Find("trayTopRight").gameObject, null);
	}

	public void addCurrency(int id, int remaining)
	{
		ChickletCurrencyCount chicklet = new ChickletCurrencyCount(_itemTray, id, remaining);
		// Dictionary.Add throws if the same currency id is added twice, and the chicklet is then
		// never placed in the tray.
		_chicklets.Add(id, chicklet);
		_itemTray.addChicklet(chicklet);
	}

	public void updateCurrency(int id, int newAmount)
	{
		// Throws KeyNotFoundException for an id never passed to addCurrency.
		_chicklets[id].updateAmount(newAmount);
	}
}
