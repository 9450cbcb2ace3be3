/*
 * Drives the battle progress bar: its fill value, its label, event markers along it and up to
 * three star icons. Only Rift, Rush and Battle contexts keep the bar; in any other context the
 * visual is destroyed and the fields stay unset. addMarker builds and parents a marker.
 * positionMarker then maps a progress from 0 to 1 onto the x range measured in the constructor.
 */
using UnityEngine;
using Holoville.HOTween;

public class UIBattleProgressManager
{
    /// <summary>
    /// Marker x limits, set to plus and minus the bar's half width.
    /// </summary>
    private int farLeft;
    private int farRight;

    private GameObject _visual;

    private UIProgressBar _bar;
    private UILabel _text;

	private GameObject _star1;
	private GameObject _star2;
	private GameObject _star3;

	private GameObject _star1Dark;
	private GameObject _star2Dark;
	private GameObject _star3Dark;

    public UIBattleProgressManager(GameObject visual)
    {
			if(Game.CONTROLLER.context is ContextRift
			   || Game.CONTROLLER.context is ContextRush
			   || Game.CONTROLLER.context is ContextBattle)
			{
		    _visual = visual;
		   
		   _bar = _visual.GetComponentInChildren<UIProgressBar>();
		   _text = _visual.GetComponentInChildren<UILabel>();
		
		   // Marker x runs from -extents to +extents, e.g. a 400 wide bar gives -200 to 200.
		   Bounds bounds = NGUIMath.CalculateAbsoluteWidgetBounds(_bar.transform);
		   farRight = (int)bounds.extents.x;
		   farLeft = farRight * -1;
		   
			initializeStars();
			}
			else
			{
					NGUITools.Destroy (visual);
			}
    }

    void start()
    {

    }

	private void initializeStars()
	{
		_star1 = _visual.transform.Find ("star1").gameObject;
		_star2 = _visual.transform.Find ("star2").gameObject;
		_star3 = _visual.transform.Find ("star3").gameObject;

		_star1Dark = _visual.transform.Find ("star1Dark").gameObject;
		_star2Dark = _visual.transform.Find ("star2Dark").gameObject;
		_star3Dark = _visual.transform.Find ("star3Dark").gameObject;

		NGUITools.SetActive (_star1, false);
		NGUITools.SetActive (_star2, false);
		NGUITools.SetActive (_star3, false);
		// Advanced battles start with all three stars lit and lose them as the count drops. Other
		// contexts start dark and light stars as the count rises.
		if(Game.CONTROLLER.context.mode == Context.CONTEXT_MODE.ADVANCED_BATTLE)
		{
				NGUITools.SetActive (_star1, true);
				NGUITools.SetActive (_star2, true);
				NGUITools.SetActive (_star3, true);
		}
	   // Rift has no stars, so both the lit and the dark icons are removed.
	   if(Game.CONTROLLER.context is ContextRift)
	   {
				NGUITools.Destroy (_star1);
				NGUITools.Destroy (_star2);
				NGUITools.Destroy (_star3);
				NGUITools.Destroy (_star1Dark);
				NGUITools.Destroy (_star2Dark);
				NGUITools.Destroy (_star3Dark);
	   }
	}

    public GameObject addMarker( BattleProgress.BattleProgressEvent battleProgressEvent )
    {
        GameObject marker = Helpers.create ("ui/shared/sharedBattleBarTag");

				// Boss and Final markers hide the portal tag, and Portal markers hide the boss
				// tag. Any other type keeps both tags.
				if( battleProgressEvent.type == BattleProgress.BattleProgressEvent.EventType.Boss
					|| battleProgressEvent.type == BattleProgress.BattleProgressEvent.EventType.Final)
				{
						marker.transform.Find ("tagPortal").gameObject.SetActive(false);
				}
				else if ( battleProgressEvent.type == BattleProgress.BattleProgressEvent.EventType.Portal)
				{
						marker.transform.Find ("tagBoss").gameObject.SetActive(false);
				}

        // Passing false keeps the prefab's local position, rotation and scale under the new
        // parent, rather than its world pose.
        marker.transform.SetParent(_visual.transform, false);
				
				// Widget depth is raised one frame later, after the marker sits under its new
				// parent.
				Game.SINGLETON.WaitOneFrame( () => {
						NGUITools.BringForward( marker );
				});

        return marker;
    }

    public void positionMarker(float progress, GameObject marker)
    {
        Vector3 pos = marker.transform.localPosition;
        pos.y = 20;
        // Maps progress linearly from farLeft to farRight. With a half width of 200, progress 0.25
        // gives 400 × 0.25 − 200 = −100.
        pos.x= (farRight - farLeft) * progress + farLeft; 

        marker.transform.localPosition = pos;
    }

    public float progress
    {
        set
        {
            TweenParms tp = new TweenParms();
            // The tween names its target property by the string "value", so the bar must expose a
            // property with that name.
            tp.Prop("value", value );
            tp.Ease( EaseType.Linear );
            
            HOTween.To( _bar, 1.0f, tp);

            _bar.value = value;
        }
    }

    public string text
    {
        set
        {
            _text.text = value;
        }
    }
	public void updateStars(int starCount)
	{
				// In advanced battles a count of 2 hides star3, 1 hides star2 and star3, and 0
				// hides all three. A count of 3, or any other count, changes nothing, and stars
				// are never relit here.
				if(Game.CONTROLLER.context.mode == Context.CONTEXT_MODE.ADVANCED_BATTLE)
				{
						if(starCount == 2)
						{
								NGUITools.SetActive(_star3,false);
						}
						else if(starCount ==1)
						{
								NGUITools.SetActive(_star3,false);
								NGUITools.SetActive(_star2,false);
						}
						else if(starCount == 0)
						{
								NGUITools.SetActive(_star1,false);
								NGUITools.SetActive(_star2,false);
								NGUITools.SetActive(_star3,false);
						}
				}
				else
				{
						// Other contexts only light stars and never dim them, so a lower count
						// after a higher one leaves the extra stars lit.
						if( starCount == 1 )
						{
								NGUITools.SetActive( _star1, true);
						}
						else if ( starCount == 2 )
						{
								NGUITools.SetActive( _star1, true);
								NGUITools.SetActive( _star2, true);
						}
						else if( starCount == 3 )
						{
								NGUITools.SetActive( _star1, true);
								NGUITools.SetActive( _star2, true);
								NGUITools.SetActive( _star3, true);
						}
				}
	}
}
