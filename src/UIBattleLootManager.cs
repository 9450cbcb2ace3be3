/*
 * Shows the loot gathered during a battle as chicklets in the top-right tray, one chicklet per
 * drop key. addDrop is the entry point. The first drop for a key builds a LootChicklet and adds it
 * to the tray, and later drops for that key only refresh its count and limit. Each chicklet draws
 * its icon once when it is built, and redraws its text with a scale pulse on every update.
 */
using System.Collections.Generic;

public class UIBattleLootManager
{
		private Tray _lootTray;
		private Dictionary<string, LootChicklet> _lootMap;

		public UIBattleLootManager()
		{
				_lootMap = new Dictionary<string, LootChicklet>();
				_lootTray = new Tray(UnityEngine.GameObject.Find("topRight/trayTopRight"), null);
				// In battle contexts the whole top-right group is hidden when sector is above 0.
				// At sector 0 its heading gets the localized loot label instead.
				if(Game.CONTROLLER.context is ContextBattle)
				{
						if (Game.CONTROLLER.contextBattle.sector > 0)
						{
								UnityEngine.GameObject.Find("topRight").SetActive(false);
						}
						else
						{
								UnityEngine.GameObject.Find("topRight/text").GetComponent<UILabel>().text = Stringuistics.get("UIBattleLootManager","loot_drops");
						}
				}
		}

		public void addDrop(ItemDropInfo drop)
		{
				if( _lootMap.ContainsKey( drop.getDropKey() ) == false )
				{
						LootChicklet l = new LootChicklet(_lootTray, drop);
						_lootMap.Add( drop.getDropKey(), l );

						_lootTray.addChicklet( l );
				}
				else
				{
						// setAmount replaces the shown amount with drop.amount rather than adding
						// to it, so the label always reflects the latest drop for this key.
						_lootMap[ drop.getDropKey() ].setAmount( drop );
				}
		}

		private class LootChicklet : Chicklet
		{
				private enum ItemType
				{
						Item,
						Currency
				};

				private ItemType _type;

				private UILabel _amountText;

				private UISprite _icon;

				private TweenScale _tween;
				
				private ItemDropInfo _dropInfo;
				
				private int _subType;
					private int _amount;

					private int _maxAmount;
				public LootChicklet( Tray t, ItemDropInfo dropInfo ) : base("chickletScreenBattleLoot", t)
				{
						// _visual is inherited from Chicklet and is built from the prefab name
						// passed to base.
						_icon = _visual.transform.Find("icon").GetComponent<UISprite>();
						_amountText = _visual.transform.Find("textChickletIconValue").GetComponent<UILabel>();
						_tween = _icon.GetComponent<TweenScale>();
		
						_dropInfo = dropInfo;
						
						_amount += dropInfo.amount;
						
						_maxAmount = dropInfo.maxAmount;
		
						fill ();
				}

				public void setAmount(ItemDropInfo dropInfo)
				{
						_amount = dropInfo.amount;
						_maxAmount = dropInfo.maxAmount;
						
						setText ();
				}

				private void fill()
				{
						setText ();
						setIcon ();
				}

				private void setText()
				{
						// -1 marks an uncapped drop, so an amount of 3 shows as "3x". Otherwise an
						// amount of 3 with a max of 5 shows as "3/5".
						if(_maxAmount == -1)
						{
								_amountText.text = _amount + "x";
						}
						else
						{
								_amountText.text = _amount + "/" + _maxAmount;
						}
			
						// Rewinding before playing restarts the icon pulse, even if the previous
						// pulse is still running.
						_tween.ResetToBeginning ();
						_tween.PlayForward ();
						
				}

				private void setIcon()
				{

						if(_dropInfo.tableName == "currency")
						{
								_icon.spriteName = TypeSelect.select("currencies", _dropInfo.tableId).getString("icon");
						}
						else
						{
								// Non-currency drops get a rarity placeholder. The drop's row
								// gives a rarity id, and that rarity row's name is appended to
								// "mystery", so a rarity named "Rare" yields the sprite
								// "mysteryRare".
								_icon.spriteName = "mystery" + TypeSelect.select("rarities", TypeSelect.select(_dropInfo.tableName, _dropInfo.tableId).getInt("rarity")).getString("name");
						}
				}
		}
}
