/*
 * Lists the non-currency items dropped in the battle on the summary screen, with one chicklet per
 * unit. Like the currency list, the chicklets are revealed from last to first, half a second
 * apart. It also keeps the matching drop list, so callers can read the item count and the first
 * few drops.
 */
using System;
using System.Collections.Generic;

public class UIBattleSummaryItems
{
		private const float APPEAR_DELAY = 0.5f;

		private List<ItemDropInfo> _itemDrops;
		private Tray _itemTray;
		
		public UIBattleSummaryItems ()
		{
				_itemTray = new Tray(UnityEngine.GameObject.Find("bottom/itemDrop/trayItemDrop"), null);
				
				_itemDrops = new List<ItemDropInfo>();
				
				fillAllItems();
		}

		public int numberOfItems()
		{
				return _itemTray.count;
		}

		public List<ItemDropInfo> getItems( int numToGet )
		{
				// Asking for at least the full count returns the stored list itself. A smaller
				// count returns a new list of the first numToGet entries.
				if(numToGet >= _itemDrops.Count)
				{
						return _itemDrops;
				}
				else
				{
						return _itemDrops.GetRange(0,numToGet);
				}
		}
		
		private void fillAllItems()
		{
				List<ItemDropInfo> drops = Game.CONTROLLER.context.getModule<Droppables>().itemTracker.getDropList();
				
				for(int i = 0;i<drops.Count;i++)
				{
						if(drops[i].tableName != "currency")
						{
								// A drop with amount 3 adds three list entries and three chicklets
								// each showing 1, so numberOfItems equals the units dropped.
								for(int j = 0;j<drops[i].amount;j++)
								{
										_itemDrops.Add(drops[i]);
					
										_itemTray.addChicklet( new ChickletSummaryItem(_itemTray, drops[i].tableName, drops[i].tableId ,1));
								}
						}

				}
				
				
				Game.SINGLETON.DelayedCallback(delegate() {
						animationCascade(_itemTray.count -1);
				},  APPEAR_DELAY );
		}
		
		private void animationCascade( int idx )
		{
				if( idx >= 0 )
				{
						(_itemTray.getChicklet(idx) as ChickletSummaryItem).startAnimation();
						
						Game.SINGLETON.DelayedCallback(delegate() {
								animationCascade(idx-1);
						},  APPEAR_DELAY );
				}
		}
}
