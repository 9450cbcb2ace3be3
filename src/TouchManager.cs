/*
 * Turns mouse or touch input into taps, pans, pinches and tap-and-hold by attaching a
 * state-machine component to the main camera. Each frame the component runs the handler for its
 * current state. That handler reads the finger count and either stays in its state or calls a to*
 * method that sets up the next one. A tap ends in a raycast whose hit goes to the current
 * context's module, and a hold in battle requests a deployment at the hit point.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Responsible for touch input when in Battle & Fleet contexts.
/// </summary>

public class TouchManager : IModule
{
	TouchManagerComponent _component;

	public TouchManager ()
	{
		// The component lives on the object tagged MainCamera, and dispose removes only that
		// component, not the camera.
		_component = GameObject.FindGameObjectWithTag("MainCamera").AddComponent<TouchManagerComponent>();
	}

	public void start()
	{
	}
	
	public void dispose()
	{
		GameObject.Destroy(_component);
	}

	public Vector3 lastClickPoint
	{
		get { return _component.lastClickPoint; }
	}

	private class TouchManagerComponent : MonoBehaviour
	{
		// Used to make touch work on buildings when using the Unity menu system
		public static int FALLTHOUGHT = 0;

		/// <summary>
		/// Static and set from Config in Start; when true, every finger query reads the left mouse
		/// button and the cursor instead of touches.
		/// </summary>
		public static bool MOUSE_MODE = false;
		/// <summary>
		/// -1 means this frame's count has not been computed yet; Update resets it so touchCount
		/// scans Input.touches at most once per frame.
		/// </summary>
		int _touchCount = -1;

		enum STATE
		{
			IDLE,
			PUSH,
			PAN,
			TWO_PUSH,
			PINCH,
			THREE_OR_MORE
		}
		STATE _state;
		Vector3 _statePosition1;
		Vector3 _statePosition2;

		Ray _lastRay;
		RaycastHit _lastRaycastHit;
		/// <summary>
		/// Set when a pinch starts and cleared in toIdle, so a touch that pinched at any point
		/// never counts as a tap.
		/// </summary>
		bool _pinchInThisTouch = false;

		Pan _pan;
		Pinch _pinch;
		Dictionary<STATE, System.Action> _stateMap = new Dictionary<STATE, System.Action>();
		TickingTimer _pushHoldTimer;

		PauseManager _pauseMgr;


		void Start()
		{
			if (Config.isDesktop)
				MOUSE_MODE = true;
		
			_pauseMgr = Game.CONTROLLER.context.getModule<PauseManager>();
		
			// catch touches that dont land right on an object
			UICamera.fallThrough = Camera.main.gameObject;
			UIEventListener.Get(Camera.main.gameObject).onPress = onPress;
		
			Input.multiTouchEnabled = true;
		
			_stateMap[STATE.IDLE] = idle;
			_stateMap[STATE.PUSH] = push;
			_stateMap[STATE.PAN] = pan;
			_stateMap[STATE.TWO_PUSH] = twoPush;
			_stateMap[STATE.PINCH] = pinch;
			_stateMap[STATE.THREE_OR_MORE] = threeOrMore;
		}
	
		private void onPress (GameObject g, bool b)
		{
			// A press sets 1 and a release sets 2; while it is 0, Update skips the state machine,
			// so input taken by a UI widget never reaches it.
			FALLTHOUGHT = b? 1 : 2;
		}

		void Update()
		{
			if(MOUSE_MODE && Input.GetAxis("Mouse ScrollWheel") != 0)
			{
				mouseWheel(Input.GetAxis("Mouse ScrollWheel"));
			}
		
			// reset touch count
			_touchCount = -1;
		
			if(FALLTHOUGHT == 0)
				return;
			// A value of 2 lets one more pass run, so the release can move the machine out of its
			// state, before it is reset to 0.
			_stateMap[_state]();

			if(FALLTHOUGHT == 2)
				FALLTHOUGHT = 0;	
		}

		void mouseWheel(float f)
		{
			if(Modal.AnyOpenExcept(new string[] { "ModalAdvisor", "UISidePanelNormal", "UISidePanelCrew", "ModalSidePanelShip", "ModalSidePanelInter", "ModalSidePanelCs"}))
				return;     
		
			// Emulates a pinch: two virtual points 20 px apart around the cursor are widened to 22
			// px for a positive wheel value or narrowed to 18 px for a negative one, then the
			// pinch ends at once.
			Vector3 startPoint = Input.mousePosition;
			Vector3 endPoint = Input.mousePosition;
		
			startPoint.x -= 10f;
			endPoint.x += 10f;
		
			Pinch pinch = new Pinch(startPoint, endPoint);
			if(f > 0f)
			{
				startPoint.x -= 1f;
				endPoint.x += 1f;
			}
			else
			{
				startPoint.x += 1f;
				endPoint.x -= 1f;
			}

			pinch.movement(startPoint, endPoint);
			pinch.endPinch();
		}

		void idle()
		{
			if(oneDown())
			{
				toPush();
			}
			else if(twoDown())
			{
				toTwoPush();
			}
			else if(threeOrMoreDown())
			{
				toThreeOrMore();
			}
		}

		void toIdle()
		{
			// check to see if push happened BEFORE we do the pan end
			if(_state == STATE.PUSH || (_state == STATE.PAN && _pan.distance <= 10f))
			{
				if(!_pinchInThisTouch)
				{
					// A touch counts as a tap if it never left PUSH, or panned 10 px or less, and
					// never pinched. The ray is tried first against layer 0 and then against layer
					// 10.
					Ray ray = Camera.main.ScreenPointToRay(_statePosition1);
					RaycastHit hit;
					bool hitSomething = Physics.Raycast(ray, out hit, 10000f, 1);
					if(!hitSomething)
					{
						hitSomething = Physics.Raycast(ray, out hit, 10000f, 1 << 10);
					}

					if(hitSomething)
					{
						GameObject hitObject = hit.transform.gameObject;
						_lastRay = ray;
						_lastRaycastHit = hit;
						// Only the module belonging to the matching context type receives the
						// tapped object.
						Context context = Game.CONTROLLER.context;
						if(context is ContextArea)
						{
							context.getModule<BaseState>().selected(hitObject, true);
						}
						if(context is ContextFleet)
						{
							context.getModule<FleetHubState>().tapped(hitObject);
						}
						if(context is ContextRift)
						{
							context.getModule<RiftGameState>().tappedOn(hitObject);
						}
					}
				}
			}

			if(_state == STATE.PAN)
			{
				_pan.panEnded(true);
			}

			_pinchInThisTouch = false;
			_state = STATE.IDLE;
		}

		void push()
		{
			if(zeroDown())
			{
				toIdle();
			}
			else if(twoDown())
			{
				toTwoPush();
			}
			else if(threeOrMoreDown())
			{
				toThreeOrMore();
			}
			else if(!_pauseMgr.isPaused(PauseManager.PauseType.CameraMove))
			{
				_pan.panOccurder(firstTouchPosition());

				// Example: moving from (100,100) to (108,106) is exactly 10 px and stays PUSH;
				// moving to (109,106) is about 10.8 px and switches to PAN.
				float distance = Vector3.Distance(_statePosition1, firstTouchPosition());
				if(distance > 10f)
				{
					toPan();
				}
			}
		}

		void toPush()
		{
			// checkTapHold runs 0.5 s later and starts hold handling only if the touch is still in
			// PUSH. The previous Pan's momentum is stopped before a new Pan replaces it at the
			// touch-down point.
			Game.SINGLETON.DelayedCallback(checkTapHold, 0.5f);
			if(_pan != null)
			{
				_pan.killMoment();
				_pan = null;
			}

			_state = STATE.PUSH;
			_statePosition1 = firstTouchPosition();

			_pan = new Pan(firstTouchPosition());
		}

		void checkTapHold()
		{
			// Disposing any earlier hold timer keeps only one running when taps follow each other
			// quickly.
			if (_pushHoldTimer != null)
			{
				_pushHoldTimer.dispose();
			}

			if(_state == STATE.PUSH)
			{
				_pushHoldTimer = new TickingTimer(0.2f, 8, null, pushHeld);
			}
		}

		void pushHeld()
		{
			if(_state == STATE.PUSH)
			{
				// Holds act only in battle. They use the same two-layer raycast as a tap, and the
				// hit is stored before deployRequest because lastClickPoint reads it.
				if(Game.CONTROLLER.context is ContextBattle)
				{
					Ray ray = Camera.main.ScreenPointToRay(_statePosition1);
					RaycastHit hit;
					bool hitSomething = Physics.Raycast(ray, out hit, 10000f, 1);
					if(!hitSomething)
					{
						hitSomething = Physics.Raycast(ray, out hit, 10000f, 1 << 10);
					}

					if(hitSomething)
					{
						_lastRay = ray;
						_lastRaycastHit = hit;
						Game.CONTROLLER.context.getModule<DeploymentManager>().deployRequest(lastClickPoint, true);
					}
				}
			}
			else
			{
				// Once the touch has left PUSH, the timer disposes itself on its next call.
				_pushHoldTimer.dispose();
			}
		}

		void pan()
		{
			if(zeroDown())
			{
				toIdle();
			}
			else if(twoDown())
			{
				toTwoPush();
			}
			else if(threeOrMoreDown())
			{
				toThreeOrMore();
			}
			else if(!_pauseMgr.isPaused(PauseManager.PauseType.CameraMove))
			{
				_pan.panOccurder(firstTouchPosition());
			}
		}

		void toPan()
		{
			_state = STATE.PAN;
			_statePosition1 = firstTouchPosition();
		}

		void twoPush()
		{
			if(zeroDown())
			{
				toIdle();
			}
			else if(oneDown())
			{
				toPush();
			}
			else if(threeOrMoreDown())
			{
				toThreeOrMore();
			}
		}

		void toTwoPush()
		{
			// toPinch overwrites TWO_PUSH straight away, so two fingers go directly to pinching
			// through this path.
			_state = STATE.TWO_PUSH;
			_statePosition1 = firstTouchPosition();
			_statePosition2 = secondTouchPosition();
			toPinch();
		}

		void pinch()
		{
			// While camera movement is paused, no transition is checked either, so the state stays
			// PINCH until the pause lifts.
			if(!_pauseMgr.isPaused(PauseManager.PauseType.CameraMove))
			{
				if(zeroDown())
				{
					_pinch.endPinch();
					toIdle();
				}
				else if(oneDown())
				{
					_pinch.endPinch();
					toPush();
				}
				else if(threeOrMoreDown())
				{
					_pinch.endPinch();
					toThreeOrMore();
				}
				else
				{
					_pinch.movement(firstTouchPosition(), secondTouchPosition());
				}
			}
		}

		void toPinch()
		{
			_pinchInThisTouch = true;
			_state = STATE.PINCH;
			_pinch = new Pinch(firstTouchPosition(), secondTouchPosition());
		}

		void threeOrMore()
		{
			if(zeroDown())
			{
				toIdle();
			}
			else if(oneDown())
			{
				toPush();
			}
			else if(twoDown())
			{
				toTwoPush();
			}
		}

		void toThreeOrMore()
		{
			_state = STATE.THREE_OR_MORE;
		}


		int touchCount()
		{
			// In mouse mode the count is 1 only on the frame the left button goes down, and 0
			// otherwise.
			if(MOUSE_MODE)
			{
				return Input.GetMouseButtonDown(0) ? 1 : 0;
			}

			if(_touchCount == -1)
			{
				_touchCount = 0;
				Touch[] touches = Input.touches;
				foreach (Touch t in touches)
				{
					// Ended and Canceled touches are excluded, so lifted fingers stop counting on
					// the frame they end.
					if(	t.phase == TouchPhase.Began ||
					   	t.phase == TouchPhase.Moved ||
					   	t.phase == TouchPhase.Stationary)
					{
						_touchCount++;				
					}
				}
			}
			return _touchCount;
		}

		bool zeroDown()
		{
			if(MOUSE_MODE)
			{
				return Input.GetMouseButtonUp(0);
			}
			return(touchCount() == 0);
		}

		bool oneDown()
		{
			if(MOUSE_MODE)
			{
				return Input.GetMouseButtonDown(0);
			}
			return(touchCount() == 1);
		}

		bool twoDown()
		{
			// A mouse gives a single point, so two-finger and three-finger states are reached only
			// by touch.
			if(MOUSE_MODE)
			{
				return false;
			}
			return(touchCount() == 2);
		}

		bool threeOrMoreDown()
		{
			if(MOUSE_MODE)
			{
				return false;
			}
			return(touchCount() >= 3);
		}

		Vector3 firstTouchPosition()
		{
			if(MOUSE_MODE)
			{
				return Input.mousePosition;
			}
		
			return Input.GetTouch(0).position;
		}

		Vector3 secondTouchPosition()
		{
			// In mouse mode both positions are the cursor.
			if(MOUSE_MODE)
			{
				return Input.mousePosition;
			}
		
			return Input.GetTouch(1).position;
		}

		public Vector3 lastClickPoint
		{
			// Point of the last successful raycast from a tap or hold; it is a zero vector before
			// any hit.
			get { return _lastRaycastHit.point; }
		}
	}
}
