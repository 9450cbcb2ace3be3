using DG.Tweening;
using UnityEngine;

/// <summary>
/// This class handles the AI for droppable objects in the game. It uses a payload to determine what
/// exactly it needs to do, whether that be give XP, give currency, or give an item
/// </summary>

public class BaseDroppable : MonoBehaviour {



	public DroppablePayload payload;
	/// <summary>
	/// Guards against double taps granting the reward twice.
	/// </summary>
	private bool _tapped;

	public BaseDroppable() : base() { }
	
	void Start() {
		// Associating us the container of this payload
		payload.setDroppable(this);

		// The payload must be set before Start, which links it back to this drop and places the
		// drop.
		transform.position = payload.initialLocation;
	}

	
	// Returns the time it will take for the dropping animation to end
	private float playCollectAnimation(GameObject rootObject) {
		// First we'll play the collect animation....
		ParticleSystem[] animations = rootObject.transform.Find("collect").GetComponentsInChildren<ParticleSystem>();
		
		// Finding the particle system with the longest play time
		float longest = 0;
		for (int i = 0; i < animations.Length; i++) {
			animations[i].Play();
			longest = Mathf.Max(longest, animations[i].duration);
		}

		return longest;
	}
	
	private void destroyCurrencyWithAnimation() {
		GameObject rootObject = gameObject.transform.GetChild(0).gameObject;

		playCollectAnimation(rootObject);
		
		// Then we'll play the destruction animation
		Multitween rotator = rootObject.transform.Find("item").GetComponent<Multitween>();
		float shrinkTime = 0;

		rotator.playClickTween();
		shrinkTime = rotator.clickTween.duration;


		// Removes the visual root once the click tween ends, skipped if the drop is already gone.
		Game.SINGLETON.DelayedCallback(() => { 
			if (this.gameObject == null) return;
			Destroy(rootObject.gameObject);
		}, shrinkTime);
	}

	private void destroyXpWithAnimation() {

		GameObject rootObject = gameObject.transform.GetChild(0).gameObject;

		float total = playCollectAnimation(rootObject);

		// The item mesh goes after 0.2s and the root after the longest particle duration.
		Game.SINGLETON.DelayedCallback(() => { 
			// Then we'll play the destruction animation
			Destroy(rootObject.transform.Find("item").gameObject); 
		}, .2f);
		
		Game.SINGLETON.DelayedCallback(() => { 
			if (rootObject == null) return;
			Destroy(rootObject.gameObject);
		}, total);
	}
	
	
	public void tapped() {
		if (_tapped) return;
		_tapped = true;
		if (payload.droppableType == DroppablePayload.DropperableType.Currency ||
		    payload.droppableType == DroppablePayload.DropperableType.Item ||
		    payload.droppableType == DroppablePayload.DropperableType.Chest) {
			destroyCurrencyWithAnimation();
			// Currency, item and chest rewards are delivered immediately on tap.
			payload.deliver(null);
		} else {
			GameObject target = payload.target;
			GameObject dropXp = transform.Find("dropXp").gameObject;

			if (target != null && target.active) {
				// Other drops send a projectile payload to the target and are delivered by the
				// payloadDelivered callback.
				ProjectilePayload p = new ProjectilePayload(gameObject, target, default(DamageAmount), payloadDelivered, false);
				p.deliver();
			}

			destroyXpWithAnimation();
		}
		
		Collider[] c = gameObject.GetComponentsInChildren<Collider>();

		// Disables colliders so the drop cannot be tapped again during its exit animation.
		for (int i = 0; i < c.Length; i++) c[i].enabled = false;
	}
	
	void payloadDelivered(ProjectilePayload projectile) {
		payload.deliver(projectile);
	}	
	
	
}
