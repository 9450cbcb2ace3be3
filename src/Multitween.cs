using UnityEngine;

/// <summary>
/// The tweens of a collectable's visual: clickTween plays when it is collected (a shrink to nothing when the prefab
/// sets none).
/// </summary>
public class Multitween : MonoBehaviour
{
    private const float CLICK_TIME = 0.3f;

    public UITweener clickTween;

    public void playClickTween()
    {
        if (clickTween == null)
        {
            clickTween = TweenScale.Begin(gameObject, CLICK_TIME, Vector3.zero);
            return;
        }
        clickTween.ResetToBeginning();
        clickTween.PlayForward();
    }
}
