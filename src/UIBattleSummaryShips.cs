/*
 * Shows the experience each craft gained in the battle on the summary screen. Each entry of the
 * Droppables XP log becomes a chicklet that precomputes the level bar's start and end fractions
 * and the number of levels crossed. These use the level function chosen for the craft's row set.
 * The tray reveals chicklets from last to first, half a second apart. Each chicklet waits for its
 * fade-in to finish, then fills its bar to full once per level gained, bumping the level label
 * each time before the final partial fill.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Holoville.HOTween;

public class UIBattleSummaryShips
{
		private const float SHIP_APPEAR_DELAY = 0.5f;
		
		private Tray _shipTray;
		private Dictionary<BaseCraft,int> _xpDict;
		
		public UIBattleSummaryShips ()
		{
				// Maps each craft to the XP it gained; the craft's row supplies its current xp and
				// level.
				_xpDict = Game.CONTROLLER.context.getModule<Droppables>().xp.getXPLog();
				
				_shipTray = new Tray(UnityEngine.GameObject.Find("top/fleetUpgrade/trayFleetUpgrade"), null);
				
				fillAllShips();
		}
		
		private void fillAllShips()
		{
				foreach( KeyValuePair<BaseCraft,int> kv in _xpDict )
				{
						_shipTray.addChicklet( new SummaryShipChicklet(_shipTray, kv.Key.row, kv.Value) );
						
				}
				
				Game.SINGLETON.DelayedCallback(delegate() {
						animationCascade(_shipTray.count -1);
						},  SHIP_APPEAR_DELAY ); 
		}
		
		private void animationCascade( int idx )
		{
				if( idx >= 0 )
				{
						(_shipTray.getChicklet(idx) as SummaryShipChicklet).startAnimation();
						
						Game.SINGLETON.DelayedCallback(delegate() {
								animationCascade(idx-1);
						},  SHIP_APPEAR_DELAY );
				}
		}
		
		private class SummaryShipChicklet : Chicklet
		{
				private GameObject _container;
				
				private GameObject _levelUpHighlight;
				
				private ParadigmRow _shipRow;
				
				private UILabel _xpText;
				private UILabel _levelText;
				private UIProgressBar _levelBar;
				private UISprite _shipSprite;
				
				private Tweener _barTween;
				private UITweener _alphaTween;
				private UITweener _transitionTween;
				
				private int _xpUp;
				private int _levelsGained;
				
				private float _tweenAmount;
				private float _barStartAmount;
				private float _barEndAmount;
				
				private string _shipFunction;
				
				public SummaryShipChicklet( Tray t, ParadigmRow shipRow, int xpUp ) : base("chickletBattleSummaryUpgrade", t)
				{
						// Level function row 1 is used for rows from the "ships" set, and row 56
						// for any other set.
						_shipFunction = TypeSelect.select("level_functions", shipRow.rowSet.name == "ships" ? 1 : 56).getString("level_func");
						_shipRow = shipRow;
						_xpUp = xpUp;
						
						int currentXP = _shipRow.getInt("xp");
						
						// Whole levels crossed, taken as the truncated inverse level function at
						// the new XP minus the same at the old XP.
						_levelsGained = calcNumLevelsGained(currentXP,currentXP + _xpUp,_shipFunction);
						
						_barStartAmount = calcLevelProgress(currentXP,_shipFunction);
						_barEndAmount = calcLevelProgress(currentXP+_xpUp,_shipFunction);
						
						_container = _visual.transform.Find("container").gameObject;
						
						_alphaTween = _container.GetComponent<TweenAlpha>();
						_transitionTween = _container.GetComponent<TweenPosition>();
						
						_xpText = _container.transform.Find("textXP").GetComponent<UILabel>();
						_levelText = _container.transform.Find("textLevel").GetComponent<UILabel>();
						_shipSprite = _container.transform.Find("iconShip").GetComponent<UISprite>();
						_levelBar = _container.transform.Find("bar").GetComponent<UIProgressBar>();
						
						_levelUpHighlight = _container.transform.Find("levelBGHighLight").gameObject;
						
						fill();
				}
				
				private void fill()
				{
						_levelUpHighlight.SetActive(false);
						_levelText.text = _shipRow.getString("level");
						_xpText.text = _xpUp + " XP";
						_levelBar.value = _barStartAmount;
						
						IconFetcher.AtlasAndImage ai = IconFetcher.getAtlasAndImage(_shipRow);
						_shipSprite.atlas = ai.atlas;
						_shipSprite.spriteName = ai.spriteName;
				}
				
				public void startAnimation()
				{
						// Alpha is zeroed here so the chicklet stays hidden until the fade tween
						// brings it in.
						_container.GetComponent<UIWidget> ().alpha = 0;
						_transitionTween.enabled = true;
						_alphaTween.enabled = true;
						
						_transitionTween.PlayForward();
						_alphaTween.PlayForward();
						// The bar only starts moving after the fade-in has finished, timed by the
						// alpha tween's duration.
						Game.SINGLETON.DelayedCallback( barAnimationLoop, _alphaTween.duration);
				}
				
				private float calcLevelProgress(int xp, string function)
				{
						// Progress within the current level. If the function gives 100 XP at level
						// L and 200 at L+1, xp 150 yields (150 − 100) / 100 = 0.5; the float cast
						// makes the division fractional.
						int levelAmount = (int)Functions.runInverse(function, xp);
						int xpLevel = (int)Functions.run(function,levelAmount);
						int nextXPLevel= (int)Functions.run(function,levelAmount+1);
						int xpToNext = nextXPLevel - xpLevel;

						return (float) (xp - xpLevel)/xpToNext;
				}
				
				private int calcNumLevelsGained( int oldXp, int newXp, string function)
				{
						return (int)Functions.runInverse(function,newXp) - (int)Functions.runInverse(function, oldXp);
				}
				
				private void barAnimationLoop()
				{
						// Each pass with levels left fills the bar to full and, on completion,
						// calls levelGainedAnimation, which loops back here; later passes start
						// from empty. For example, start 0.6, one level gained and end 0.3 gives
						// 0.6→1.0, then level +1, then 0→0.3.
						if(_levelsGained > 0)
						{
								tweenBar(_barStartAmount,1.0f, levelGainedAnimation);
								_barStartAmount = 0;
						}
						else
						{
								tweenBar(_barStartAmount, _barEndAmount);
						}
				}
				
				private void levelGainedAnimation()
				{
						_levelsGained--;
						_levelUpHighlight.SetActive (true);
						// The label is parsed back as an integer, so it must hold the plain
						// numeric level written in fill.
						_levelText.text = (Convert.ToInt32(_levelText.text) + 1).ToString ();
						barAnimationLoop();
				}
				
				private void tweenBar( float from, float to, Action callback = null)
				{
						// Snapping to the start makes each pass begin at from, even though the
						// previous pass left the bar at 1.0.
						_levelBar.value = from;
				
						_barTween = HOTween.To(_levelBar, 0.5f, "value", to, false, EaseType.EaseOutCubic, 0);
						
						if( callback != null )
						{
								_barTween.ApplyCallback(CallbackType.OnComplete, callback.Invoke);
						}
				}
				
				public override void dispose ()
				{ 
						base.dispose ();
				}
		}
}
