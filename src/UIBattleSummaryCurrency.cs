/*
 * Lists the currencies dropped in the battle on the summary screen and reveals them one by one.
 * The constructor builds one chicklet per currency entry in the Droppables drop list, each
 * starting fully transparent. After a half-second delay, animationCascade plays each chicklet's
 * fade and move tweens from last to first, half a second apart.
 */
using UnityEngine;
using System.Collections.Generic;

public class UIBattleSummaryCurrency
{
		private const float APPEAR_DELAY = 0.5f;
		
		private Tray _currencyTray;

		public UIBattleSummaryCurrency ()
		{
				_currencyTray = new Tray(UnityEngine.GameObject.Find("bottom/currencyDrop/trayCurrencyDrop"), null);
				
				fillAllCurrency(); 
		}
		
		private void fillAllCurrency()
		{
				List<ItemDropInfo> drops = Game.CONTROLLER.context.getModule<Droppables>().itemTracker.getDropList();

				for(int i = 0;i<drops.Count;i++)
				{
						if(drops[i].tableName == "currency")
						{
								// Each currency entry gets its own chicklet showing its amount;
								// entries are not merged by id.
								_currencyTray.addChicklet( new ChickletSummaryCurrency(_currencyTray, drops[i].tableId, drops[i].amount));
						}
				}
				
				Game.SINGLETON.DelayedCallback(delegate() {
						// The cascade starts at the last index, so three chicklets reveal index 2
						// at 0.5 s, index 1 at 1.0 s and index 0 at 1.5 s. With no currency, count
						// − 1 is −1 and nothing plays.
						animationCascade(_currencyTray.count -1);
				},  APPEAR_DELAY ); 
		}
		
		private void animationCascade( int idx )
		{
				if( idx >= 0 )
				{
						(_currencyTray.getChicklet(idx) as ChickletSummaryCurrency).startAnimation();
						
						Game.SINGLETON.DelayedCallback(delegate() {
								animationCascade(idx-1);
						},  APPEAR_DELAY );
				}
		}
		
		private class ChickletSummaryCurrency : Chicklet
		{
				/// <summary>
				/// This atlas is shared by all instances: it is looked up once on the Socket object
				/// and reused by later chicklets.
				/// </summary>
				private static UIAtlas _currencyAtlas;

				private UISprite _icon;
				private UILabel _amountText;
				private GameObject _frameRarity;
				private GameObject _highlight;
		
				private GameObject _container;
		
				private int _currencyId;	
				private int _amount;
		
				public ChickletSummaryCurrency( Tray t, int currencyId, int amount ) : base("chickletBattleSummaryDrop", t)
				{
						_currencyId = currencyId;
						_amount = amount;
				
						_container = _visual.transform.Find("container").gameObject;
						_icon = _container.transform.Find("item/icon").GetComponent<UISprite>();
						_amountText = _container.transform.Find("item/textItemCount").GetComponent<UILabel>();
						_frameRarity = _container.transform.Find("frameRarity/backgroundRarity").gameObject;
						_highlight = _container.transform.Find ("frameRarity/highlight").gameObject;

						if(_currencyAtlas == null)
						{
								_currencyAtlas = UnityEngine.GameObject.Find("Socket").GetComponent<Socket>().AtlasUI;
						}
				
						fill();
				}
		
				private void fill()
				{
						// The chicklet starts transparent so it stays hidden until startAnimation
						// plays its alpha tween.
						_container.GetComponent<UIWidget> ().alpha = 0;
						_highlight.SetActive (false);
						_amountText.text = "" + _amount;
						_icon.atlas = _currencyAtlas;
						_icon.spriteName = TypeSelect.select("currencies", _currencyId).getString("icon");
						// The rarity frame is always the common one for currency.
						_frameRarity.GetComponent<UISprite>().spriteName = "itemCommon";
				}
				
				public void startAnimation()
				{
						TweenAlpha ta = _container.GetComponent<TweenAlpha>();
						TweenPosition tp = _container.GetComponent<TweenPosition>();
						
						ta.enabled = true;
						tp.enabled = true;
						
						ta.PlayForward ();
						tp.PlayForward ();
				}
		}
}
