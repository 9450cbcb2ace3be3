/*
 * Swaps two pages by fading one widget out and the other in while sliding a shared container
 * sideways, all over 0.75 seconds with DOTween. The left and right methods only choose the sign of
 * the move.
 */
using UnityEngine;
using DG.Tweening;

public class PageSwapper
{
	private GameObject _transitionContainer;

	public PageSwapper(GameObject transitionContainer)
	{
		_transitionContainer = transitionContainer;
	}

	public void transitionSlideLeft(GameObject from, GameObject to, float distanceOverride = 0)
	{
		transition(-1, from, to, distanceOverride);
	}

	public void transitionSlideRight(GameObject from, GameObject to, float distanceOverride = 0)
	{
		transition(1, from, to, distanceOverride);
	}

	private void transition(int direction, GameObject from, GameObject to, float distanceOverride = 0)
	{
		Vector3 cpos = Vector3.zero;
		float distance = 0;


		// With no override, the slide distance is half the width of the from page's parent bounds;
		// e.g. a parent 800 wide moves the container by 400.
		if(distanceOverride == 0)
		{
			distance = NGUIMath.CalculateRelativeWidgetBounds(from.transform.parent).size.x/2;
		}
		else
		{
			distance = distanceOverride;
		}
		
		cpos = _transitionContainer.transform.localPosition;
		// A direction of -1 moves left and 1 moves right, relative to where the container is now.
		cpos.x += direction*distance;

		UIWidget fromComp = from.GetComponent<UIWidget>();
		UIWidget toComp = to.GetComponent<UIWidget>();

		DOTween.To(() => fromComp.alpha, x=> fromComp.alpha = x, 0, 0.75f);
		DOTween.To(() => toComp.alpha, x=> toComp.alpha = x, 1, 0.75f);

		_transitionContainer.transform.DOLocalMoveX(cpos.x, 0.75f).SetEase(Ease.OutCubic);
	}
}
