/*
 * Lets the player fuse a capital ship toward its next rarity. fill looks up the
 * CAPITAL_SHIP_RARITIES row one above the ship's current rarity, then that row's RARITIES entry
 * and fuse currency. It redraws six slots and the cost label from them. Slot i counts as fused
 * when the ship's fuses value is at least i, so with fuses = 2, slots 1 and 2 show ready and slots
 * 3 to 6 keep working attach buttons. All six buttons send the same fuse request. An upgraded
 * reply shows the reveal modal, reports true to the callback and closes; any other reply refills
 * the slots.
 */
using System;
using UnityEngine;

public class ModalCapShipRarity:Modal
{
	private ParadigmRow _capShip;
	private TypeRow<string, object> _nextRarity;
	private TypeRow<string, object> _rarity;
	private TypeRow<string, object> _currency;
	
	private Action<bool> _callback;
	private bool _firstFill = true;
	
	public ModalCapShipRarity(ParadigmRow capShip, Action<bool> callback = null)
	{
		_capShip = capShip;
		_callback = callback;
		createVisual();
		fill();
	}
	
	void fill()
	{
		// Buttons are wired only once, because postFuse calls fill again after a fuse that did not
		// upgrade.
		if(_firstFill)
		{
			setButton(() => tapFuse(1), null, "label1Attach");
			setButton(() => tapFuse(2), null, "label2Attach");
			setButton(() => tapFuse(3), null, "label3Attach");
			setButton(() => tapFuse(4), null, "label4Attach");
			setButton(() => tapFuse(5), null, "label5Attach");
			setButton(() => tapFuse(6), null, "label6Attach");
		}
		
		_nextRarity = TypeSelect.select(Table.CAPITAL_SHIP_RARITIES, _capShip.getInt("rarity")+1);
		_rarity = TypeSelect.select(Table.RARITIES, _nextRarity.getInt("rarity"));
		_currency = TypeSelect.select(Table.CURRENCIES, _nextRarity.getInt("fuse_currency"));
		
		updateChicklets();
		updateFuseCost();
		_firstFill = false;
	}
	
	void updateFuseCost()
	{
		int cost = 0;
		// With no next-rarity row the cost shows as 0.
		if(_nextRarity != null)
		{
			cost = _nextRarity.getInt("fuse_cost");
		}
		
		setText("textModalCostValue", cost);
	}
	
	void updateChicklets()
	{
		for(int i = 1; i <= 6; ++i)
		{
			updateChicklet(i);
		}
	}
	
	bool isFused(int chicklet)
	{
		return _capShip.getInt("fuses") >= chicklet;
	}
	
	void updateChicklet(int i)
	{
		bool isFused = this.isFused(i);
		
		setImage("label"+ i, _rarity.getString("thin"));
		setImage("label"+ i +"Schematic", _currency.getString("icon"));
		
		if(isFused)
		{
			// Fused slots hide and disable their attach button so the slot can't be tapped again;
			// unfused slots dim the schematic icon to 0.23.
			first("label"+ i +"Schematic").GetComponentInChildren<UISprite>().alpha = 1f;
			first("textLabel"+ i +"Ready").GetComponentInChildren<UILabel>().alpha = 1f;
			first("label"+ i +"Attach").GetComponentInChildren<UIWidget>().alpha = 0f;
			first("label"+ i +"Attach").GetComponentInChildren<BoxCollider>().enabled = false;
		}
		else
		{
			first("label"+ i +"Schematic").GetComponentInChildren<UISprite>().alpha = .23f;
			first("textLabel"+ i +"Ready").GetComponentInChildren<UILabel>().alpha = 0f;
			first("label"+ i +"Attach").GetComponentInChildren<UIWidget>().alpha = 1f;
			first("label"+ i +"Attach").GetComponentInChildren<BoxCollider>().enabled = true;
		}
	}
	
	void tapFuse(int chicklet)
	{
		Game.CONTROLLER.server.CapitalShipRarityFuse(_capShip, postFuse);
	}
	
	void postFuse(ServerRequest s)
	{
		if(Convert.ToInt32(s.parsed[P.upgraded]) == 1)
		{
			Game.CONTROLLER.modalLauncher.oohLala(_capShip, ModalOohLala.ShowType.Standard);
			
			if(_callback != null)
			{
				_callback(true);
			}
			
			close();
		}
		else
		{
			fill();
		}
		
		// The fuse sound plays for both outcomes.
		SoundPlayer.PlaySound(Sounds.CAP_FUSE);
	}
}
