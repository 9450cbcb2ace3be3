/*
 * Places the main camera at startup over the first holding whose row type is 1, or over the world
 * origin, then restores a saved zoom per mode. Zoom is the raycast distance along the camera's
 * forward axis to layer-10 geometry (mask 1024), and the 300 to 2500 range maps to a 0 to 1
 * fraction that also sets the Parallax pinch. The static helpers recentre or zoom the camera. When
 * asked, they pause PauseManager with CameraMove until the move finishes.
 */
using UnityEngine;
using Holoville.HOTween;
using System;

public class CameraSetterUpper : IModule
{

	private Context _context;
	private Camera _camera;
	private Tweener _blurTweener;

	public CameraSetterUpper(Context context)
	{
		_context = context;
	}

	public void start()
	{
		_camera = Camera.main;
		positionCamera();

	}

	public void dispose()
	{

	}

	public static void saveZoom()
	{
		PlayerPrefs.SetFloat(modeName(), distance());
	}

	public static float distance()
	{
		RaycastHit hit;
		// If nothing is hit within 3000 units, hit stays default and the distance returned is 0.
		Physics.Raycast(Camera.main.transform.position, Camera.main.transform.TransformDirection(Vector3.forward), out hit, 3000, 1024);
		return hit.distance;
	}

	public static float distanceLerp()
	{
		float d = distance();

		// Maps 300 to 2500 onto 0 to 1: a distance of 1400 gives (1400-300)/2200 = 0.5.
		return (d - 300.0f) / 2200.0f;
	}

	public static string modeName()
	{
		// Appending the mode gives each mode its own stored zoom.
		return "pzoom" + Game.CONTROLLER.context.mode;
	}

	public static bool animateZoom = true;

	public static void positionCameraOn(Vector3 target, bool tween = false, float tweenLength = 0.5f, bool lockCameraWhileMoving = false, System.Action finishCallback = null)
	{
		if (lockCameraWhileMoving)
		{
            Game.CONTROLLER.context.getModule<PauseManager>().pause(PauseManager.PauseType.CameraMove);
		}

		Ray ray = Camera.main.ViewportPointToRay(new Vector3(0.5f, 0.5f, 0));

		RaycastHit hit;
		Physics.Raycast(ray, out hit, 100000, 1024);

		Vector3 cameraCenterPoint = hit.point;

		// Shifting the camera by the offset from the screen-centre ground point to the target
		// brings the target to the centre of the view. If the ray misses, hit.point is the zero
		// vector.
		Vector3 dif = cameraCenterPoint - target;

		Vector3 newPos = Camera.main.transform.position - dif;

		if (!tween)
		{
			Camera.main.transform.position = newPos;
			if (lockCameraWhileMoving)
			{
                Game.CONTROLLER.context.getModule<PauseManager>().unpause(PauseManager.PauseType.CameraMove);
			}
			if (finishCallback != null)
			{
				finishCallback();
			}
		}
		else
		{
			Tweener tw = HOTween.To(Camera.main.transform, tweenLength, "position", newPos);
			tw.ApplyCallback(CallbackType.OnComplete, (TweenEvent p_callbackData) => {
				if (lockCameraWhileMoving)
				{
                    Game.CONTROLLER.context.getModule<PauseManager>().unpause(PauseManager.PauseType.CameraMove);
				}
				if (finishCallback != null)
				{
					finishCallback();
				}
			});
		}
	}


	public static void tweenZoom(float percent, bool lockCameraWhileMoving = false, System.Action callback = null)
	{
		if (lockCameraWhileMoving)
		{
            Game.CONTROLLER.context.getModule<PauseManager>().pause(PauseManager.PauseType.CameraMove);
		}

		float d = distance();

		// Inverse of distanceLerp: percent 0.5 gives 1400.
		float newDistance = percent * 2200 + 300;
		float delta = d - newDistance;

		// Moving the camera temporarily reads the destination. Undoing the move afterwards makes
		// the tween start from the current position.
		Camera.main.transform.Translate(0, 0, delta);

		Vector3 newPos = Camera.main.transform.position;

		Camera.main.transform.Translate(0, 0, -delta);

		TweenParms parms = new TweenParms();
        parms.Prop("position", newPos);
	
		parms.OnComplete(() => {
			if (lockCameraWhileMoving)
			{
                Game.CONTROLLER.context.getModule<PauseManager>().unpause(PauseManager.PauseType.CameraMove);
			}
			if (callback != null)
			{
                callback();
			}
		});

		HOTween.To(Camera.main.transform, 0.5f, parms);

		GameObject skybox = GameObject.Find("Parallax");
		skybox.GetComponent<Parallaxer>().setPinch(1 - percent);
	}

	private BaseModule commandCenter
	{
		get
		{
			BaseModule[] holdings = _context.getModule<PlayerManager>().gameObject.GetComponentsInChildren<BaseModule>();

			foreach (BaseModule holding in holdings)
			{
				// Returns the first child whose type field converts to 1, or null.
				if (Convert.ToInt32(holding.row["type"]) == 1)
				{
					return holding;
				}
			}

			return null;
		}
	}

	private void positionCamera()
	{
		BaseModule cc = commandCenter;

		Vector3 targetPosition;

		if (cc)
		{
			targetPosition = _context.getModule<BaseArea>().gridToSpace(cc.row);
		}
		else
		{
			targetPosition = Vector3.zero;
		}

		positionCameraOn(targetPosition);

		tweenCamera();

		restoreZoom();
	}

	private void restoreZoom()
	{
		float d = distance();

		// Uses 900 when nothing is saved and keeps the result within 300 to 2500.
		float newDistance = Mathf.Clamp(PlayerPrefs.GetFloat(modeName(), 900.0f), 300.0f, 2500.0f);


		float delta = d - newDistance;
		// A positive delta moves the camera forward, closer to the ground, instantly rather than
		// tweened.
		Camera.main.transform.Translate(0, 0, delta);

		float p = (newDistance - 300.0f) / 2200.0f;

		GameObject skybox = GameObject.Find("Parallax");
		skybox.GetComponent<Parallaxer>().setPinch(1 - p);
	}

	private void tweenCamera()
	{
		if (animateZoom)
		{
			// Eases the field of view from 60 to 25 over one second.
			_camera.fieldOfView = 60;
			TweenFOV.Begin(_camera.gameObject, 1, 25).method = UITweener.Method.EaseInOut;
		}
		else
		{
			_camera.fieldOfView = 25;
			animateZoom = false;
		}

	}

}
