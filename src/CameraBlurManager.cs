/*
 * Applies a reference-counted camera blur. Each blurCamera enables the Blur effect and tweens
 * blurSize from the minimum to the maximum. Each unblurCamera lowers the count and tweens back
 * only at zero, disabling the effect when that tween completes.
 */
using UnityEngine;

using Holoville.HOTween;
using Holoville.HOTween.Core;

public class CameraBlurManager
{
	private Tweener _blurTween;
	private Blur _blurEffect;
	private CanvasGroup _billboardCanvasGroup;
	private float _blurMin;
	private float _blurMax = 7;
	/// <summary>
	/// Nested requests: two blurs need two unblurs, and the count is reset to 0 so extra unblurs
	/// cannot go negative.
	/// </summary>
	private int _blurCount;
	
	public bool ALLOW_BLUR = true; // Just in case

	public CameraBlurManager (Camera cam)
	{
		_blurEffect = cam.gameObject.GetComponent<Blur>();
		ALLOW_BLUR = (Config.HARDWARE_PLATFORM == PublishingEngine.HardwarePlatform.WebPlayer)? true : false;
		_billboardCanvasGroup = GameObject.Find("billboardCanvas").GetComponent<CanvasGroup>();
	}
	
	public void blurCamera(float timeToBlur = 0.2f){
		if (!ALLOW_BLUR) return;
		_blurCount ++;
		_blurEffect.blurSize = _blurMin;
		_blurEffect.enabled = true;
		tweenBlur(_blurMax, timeToBlur);
	}
	
	public void unblurCamera(float timeToUnblur = 0.2f){
		if (!ALLOW_BLUR) return;
		_blurCount --;
		if (_blurCount <= 0) {
			tweenBlur(_blurMin, timeToUnblur);
			// Attached after tweenBlur, so the completion callback belongs to the new unblur
			// tween.
			_blurTween.ApplyCallback(CallbackType.OnComplete, finishUnblur);
			_blurCount = 0;
		}
	}
	
	private void tweenBlur(float blurToValue, float timeToBlur = 0.2f){
		if (_blurTween != null){
			// The previous tween is paused so two tweens never drive blurSize at once.
			_blurTween.Pause();
		}
		Debug.Log(blurToValue);
		// Billboards are visible only when tweening to 0 or below; _blurMin is never assigned, so
		// an unblur shows them and a blur hides them.
		_billboardCanvasGroup.alpha = (blurToValue <= 0)? 1 : 0;
		_blurTween = HOTween.To(_blurEffect, timeToBlur, "blurSize", blurToValue);
		_blurTween.autoKillOnComplete = true;
		_blurTween.Play();
	}

	private void turnOffBlur(){
		_blurEffect.enabled = false;
	}

	private void finishUnblur(TweenEvent p_callbackData){
		_blurEffect.enabled = false;
	}

}
