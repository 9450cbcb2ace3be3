/*
 * displayLayer is the single switch between panels. It tracks the shown panel in _current and
 * slides the old one down out of view. Only once that tween completes does it slide the new panel
 * up and record it. All slides go through tween, which keeps one Tweener at a time and by default
 * finishes any running one before starting the next. Panels are registered by string key through
 * addLayer, and setItem builds the alliance and fleet panels the first time they are requested.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

using Holoville.HOTween;
using Holoville.HOTween.Core;

/// <summary>
/// Keeps one bottom-middle panel shown at a time, sliding panels in and out by key. Made for a screen's bottomMid
/// object, it holds that screen's panels (Item): the toaster, shown at first, and the alliance info and fleet
/// selector, made when first shown.
/// </summary>
public class UIBottomMiddleManager
{
		public enum Item
		{
				AllianceInfo,
				FleetSelector,
				Toaster
		}
		
		private GameObject _bottomMid;
		private UIToaster _toaster;
		private UIAllianceInfo _allianceInfo;
		private UIFleetSelector _fleetSelector;
		
		Dictionary<string, GameObject> _middleObjects;
		
		GameObject _current;
		
		private Tweener _currentTween;
		
		/// <summary>
		/// Extra distance past half the panel height. A 200-high panel slides to y = 100 + 40 = 140
		/// when opening and to y = −(100 + 50) = −150 when closing.
		/// </summary>
		private readonly float CLOSE_BUFFER_DISTANCE = 50;
		private readonly float OPEN_BUFFER_DISTANCE = 40;
		
		private readonly float TWEEN_TIME = .2f;
		
		/// <summary>
		/// Only creates the map; the GameObject constructor chains here before adding the toaster.
		/// </summary>
		public UIBottomMiddleManager()
		{
				_middleObjects = new Dictionary<string, GameObject>();
		}
		
		public UIBottomMiddleManager(GameObject bottomMid) : this()
		{
				_bottomMid = bottomMid;
				_toaster = new UIToaster(bottomMid);
				addLayer(Item.Toaster.ToString(), _toaster.visual);
				displayLayer(Item.Toaster.ToString());
		}
		
		public UIToaster toaster
		{
				get { return _toaster; }
		}
		
		public void setItem(Item item)
		{
				// Panels are built at most once; later calls reuse the stored instance and only
				// display it.
				if(item == Item.AllianceInfo && _allianceInfo == null)
				{
						_allianceInfo = new UIAllianceInfo(_bottomMid);
						addLayer(item.ToString(), _allianceInfo.visual);
				}
				else if(item == Item.FleetSelector && _fleetSelector == null)
				{
						_fleetSelector = new UIFleetSelector(_bottomMid);
						addLayer(item.ToString(), _fleetSelector.visual);
				}
				displayLayer(item.ToString());
		}
		
		public void addLayer(string nameKey, GameObject obj )
		{
				// Duplicate keys are ignored, so the first object registered under a key is kept.
				if(!_middleObjects.ContainsKey(nameKey))
				{
						_middleObjects.Add(nameKey, obj );
				}
		}
		
		public void displayLayer(string name, bool forceTween = false, Action tweenOutDoneCallback = null, bool completeCurrentTween = true)
		{
				if(name != null && _middleObjects.ContainsKey(name))
				{
						// With nothing shown, the callback runs at once and the panel slides in
						// without an out tween.
						if(_current == null)
						{
								executeCallback(tweenOutDoneCallback);
								
								_current = _middleObjects[name];
								tweenIn(_current, null, completeCurrentTween);
						}
						else
						{
								GameObject o = _middleObjects[name];
								
								// Showing the panel already on screen does nothing, and its
								// callback never runs, unless forceTween is set.
								if(o != _current || forceTween)
								{
										tweenOut(_current, delegate() {
												executeCallback(tweenOutDoneCallback);	
												tweenIn(o, null, true);
						
												// _current changes only after the out tween ends, so
												// during the slide it still refers to the outgoing
												// panel.
												_current = o;
										}, completeCurrentTween);
								}
						}
				}
				else if( _current != null )
				{
						// A null or unknown name hides the current panel. With nothing shown, this
						// branch does nothing and the callback is not run.
						tweenOut(_current, delegate() {
								_current = null;
								
								executeCallback(tweenOutDoneCallback);
						}, completeCurrentTween);
				}
		}
		
		private void tween(GameObject o, float direction, float offset = 0, Action doneTween = null, bool completeCurrentTween = true)
		{
				// Only the latest tween is tracked. Unless completeCurrentTween is false, a
				// running tween is jumped to its end before the next one starts.
				if(_currentTween != null && !_currentTween.isComplete && completeCurrentTween)
				{
						_currentTween.Complete();
				}
				
				Bounds bounds= NGUIMath.CalculateRelativeWidgetBounds(o.transform);
		
				Vector3 pos = new Vector3(0, direction * (bounds.size.y/2.0f + offset), 0);
				
				_currentTween = HOTween.To(o.transform, TWEEN_TIME, "localPosition", pos);
				
				
				_currentTween.ApplyCallback(CallbackType.OnComplete, delegate(TweenEvent p_callbackData) {
						
						if(doneTween != null)
						{
								doneTween();
						}
	          
	      }, new object[0]);
		}
		
		private void tweenIn(GameObject o,  Action doneTween = null, bool completeCurrentTween = true)
		{
				tween(o, 1, OPEN_BUFFER_DISTANCE, doneTween, completeCurrentTween);
		}
		
		private void tweenOut(GameObject o, Action doneTween = null, bool completeCurrentTween = true)
		{
				tween(o, -1, CLOSE_BUFFER_DISTANCE, doneTween, completeCurrentTween);
		}
		
		private void executeCallback(Action callback)
		{
				if(callback != null)
				{
						callback();
				}
		}
		
		public void dispose()
		{
				// Only the fleet selector gets dispose, while every registered visual, the
				// toaster's included, is destroyed.
				if(_fleetSelector != null)
				{
						_fleetSelector.dispose();
				}
				foreach( KeyValuePair<string,GameObject> kv in _middleObjects )
				{
						UnityEngine.GameObject.Destroy(kv.Value);
				}
		}
}
