/*
 * Keeps the local deployment point balance as a float and pushes it to the battle screen and
 * deployment tints after each change. In a Rift context, points change only through kills, waves,
 * charges and give, within limits from the "rift_tiers" row. In any other context, a tracker
 * GameObject calls tick every frame to add points at a rate from the "sectors2" row. sectorType
 * and riftType share one cached _type field, which tierUpdate clears. start has to run first,
 * because it sets the style, rate and screen references the other members use.
 */
using System;
using UnityEngine;

public class RiftFleetPoints : IModule {
	
	public event Action<int> DEPLOY_POINTS_CHANGED;
	
	private UIScreenBattleNew _screenBattleRef;
	private DeploymentManager _depManagerRef;
	
	private float _points;	
	private float _pointsPerSecond;
	
	
	
	private TypeRow<string, object> _type;
	
	public enum Style {Rift, Rush}
	private Style _style;
	
	public void start() {
		_style = Game.CONTROLLER.context is ContextRift ? Style.Rift : Style.Rush;
		
		if(_style == Style.Rift) {
			_pointsPerSecond = 0;
		} else {
			// The rate is the inverse of points_freq, e.g. 0.5 gives 2 points per second; without
			// a sector row the rate is 1 per second.
			_pointsPerSecond = sectorType == null ? 1f : 1f / sectorType.getFloat("points_freq");

			//create a tracker.
			_tracker = new GameObject();
			_tracker.AddComponent<RiftFleetPointsTracker>().callback = tick;
		}
		
		_points = pointsStart;	
		
		_screenBattleRef = Game.CONTROLLER.context.getModule<UIScreenBattleNew>();
		_depManagerRef = Game.CONTROLLER.context.getModule<DeploymentManager>();
		
		updateInUI();
	}
	
	/// <summary>
	/// Truncates the float balance, e.g. 12.9 reads as 12.
	/// </summary>
	public int points { get { return (int)_points; } }
	
	public void charge(int amount) {
		_points -= amount;
		// The only change that asks the screen to tween the display.
		updateInUI(true);
	}
	
	public void gotKill() {
		// Kill rewards are capped at the tier's points_max; newWave also applies a points_min
		// floor after the cap.
		_points = Mathf.Min(riftType.getInt("points_max"), _points + riftType.getInt("points_per_kill"));
		updateInUI();
	}
	
	public void newWave() {
		_points = Mathf.Min(pointsMax, _points + riftType.getInt("points_per_wave"));
		_points = Mathf.Max( riftType.getInt("points_min") , _points);
		updateInUI();	
	}
	
	private void updateInUI(bool tween = false) {
		float pointsToDisplay = 0f;
		pointsToDisplay = _points;
		
		_screenBattleRef.updateDeploymentPoints(pointsToDisplay, pointsMax, tween);
		_depManagerRef.chicklets.updateTints();
	}
	
	public void tierUpdate() {
		_type =  null;
		updateInUI();
	}
	
	private int _oldWholePoints;
	private int _wholePoints;
	
	public void give(float i, bool animate = true) {
		
		_points = Mathf.Min(pointsMax, _points + i);
		// The event fires only when the integer part changes: 4.6 plus 0.3 gives 4.9 and stays
		// silent, and another 0.2 reaching 5.1 fires with 5.
		_wholePoints = (int)_points;
		if(_wholePoints != _oldWholePoints) {
			if(DEPLOY_POINTS_CHANGED != null) {
				DEPLOY_POINTS_CHANGED(_wholePoints);
			}
			_oldWholePoints = _wholePoints;
		}
		
		updateInUI();
	}
	
	private void tick() {
		// Frame time multiplied by the rate, so a rate of 2 at 0.016 seconds per frame adds 0.032.
		float t = Time.deltaTime * _pointsPerSecond;
		give(t, false);
	}
	
	private int pointsMax {
		get {
			// Outside Rift the cap is 200 whether or not a sector row exists; in Rift it comes
			// from points_max.
			if(sectorType == null &&  _style == Style.Rush) {
				return 200;
			}
			return _style == Style.Rift ? riftType.getInt("points_max") : 200;  
		}
	}
	
	private int pointsStart {
		get {
			return _style == Style.Rift ? riftType.getInt("points_start") : sectorType == null ? pointsMax : 200;
		} 
	}
	
	public TypeRow<string, object> sectorType {
		get {
			// Because _type is shared, once riftType has filled it, sectorType returns that same
			// row; in a Rift context with nothing cached, it returns null.
			if(_type == null) {
				if(Game.CONTROLLER.context is ContextRush) {
					_type = TypeSelect.select("sectors2", Game.CONTROLLER.contextRush.sectorId);
				} else if (!(Game.CONTROLLER.context is ContextRift)) {
					_type = TypeSelect.select("sectors2", Game.CONTROLLER.contextBattle.sector);
				}
			}
			return _type;
		}
	}
	
	public TypeRow<string, object> riftType {
		get {
			if(_type == null) {
				_type = TypeSelect.select("rift_tiers", Game.CONTROLLER.contextRift.riftSettings.tier);
			}
			return _type;
		}
	}	
	
	private GameObject _tracker;
	public void dispose () {
		if(_tracker != null) {
			GameObject.Destroy(_tracker);
			_tracker = null;
		}
	}
	
	public class RiftFleetPointsTracker : MonoBehaviour {
		public Action callback;
		
		/// <summary>
		/// Invoked every frame by Unity while the tracker object exists.
		/// </summary>
		void Update() {
			callback();
		}
	}
}
