using UnityEngine;
using Holoville.HOTween;



/// <summary>
/// 
/// ModalAnimator handles tweened transitions between open and close states of modal windows 
/// by tweening the widget's alpha value.
/// 
/// It relies on HOTween.
/// 
/// </summary>


public class ModalAnimator
{
	UIWidget _widget;
	System.Action _closeCallback;
	/// <summary>
	/// Raised on open and lowered only when a close tween finishes, so it tracks open/close pairs
	/// rather than running tweens.
	/// </summary>
	int tweenCount = 0;

	// min and max tween settings for Open and Close animations
    // note., uses HOTweens
	readonly float alpha_min;
	readonly float alpha_max = 1.00f;
	readonly Vector3 scale_min = new Vector3(0.8f, 0.8f, 0.8f);
	readonly Vector3 scale_max = new Vector3 (1f, 1f, 1f);
	
		/// <summary>
		/// 
		/// ModalAnimator Constructor
		/// 
		/// </summary>
		/// <param name="modalWidget">The UIWidget to animate (required)</param>
		/// <param name="closeCallback">An Action to perform once the modal has finished closing (optional)</param>
		
	public ModalAnimator (UIWidget modalWidget, System.Action closeCallback = null)
	{
		_widget = modalWidget;
		_closeCallback = closeCallback;
	}
	
		/// <summary>
		/// 
		/// Animates the widget open via a tween of its alpha
		/// 
		/// </summary>
	    public void openAnimation(float fadeSpeed = 0.10f, float scaleSpeed = 0.10f) 
		{
			if(_widget != null) {
				// The alpha is reset first so a repeated open always fades from transparent, not
				// from wherever it was.
				_widget.alpha = alpha_min;
				HOTween.To(_widget, fadeSpeed, "alpha", alpha_max);
				tweenCount++;
			}
		}
		
		/// <summary>
		/// 
		/// Animates the widget close via a tween of its alpha
		/// 
		/// </summary>
	public void closeAnimation(float fadeSpeed = 0.10f, float scaleSpeed = 0.10f) {
		if(_widget != null) {
                // The close callback runs only after the fade ends, so the caller can hide or
                // destroy the widget without cutting the tween short. A null widget means the
                // callback never runs.
                HOTween.To(_widget, fadeSpeed, "alpha", alpha_min).ApplyCallback(CallbackType.OnComplete, tweenDone);
            }
		
	}
	
	void tweenDone()
	{
		tweenCount--;
		if(_closeCallback != null) {
			_closeCallback();
		}
	}
}
