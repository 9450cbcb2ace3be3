/*
 * Introduces a newly obtained crew member with portrait, rarity, reroll cost, both abilities, and
 * crew and fleet capacity, and lets the player reroll or recruit. The first fill wires the
 * buttons, collects the widgets to fade and the objects to reveal, then hides them all. Every fill
 * rereads _crewMember and runs the staged reveal, which switches the buttons back on when it
 * finishes. A reroll disables the buttons, waits for the server, fades the texts to zero alpha
 * over a quarter second and calls fill again, so the same reveal plays for the new values.
 */
using System;
using System.Collections.Generic;
using Holoville.HOTween;
using Holoville.HOTween.Core;
using UnityEngine;



public class ModalNewCrew : Modal {
	private ParadigmRow _crewMember;
	private GameObject _rerollButton;
	private GameObject _recruitButton;
	private GameObject _active;
	private GameObject _passive;

	private List<GameObject> _hideTargetList;
	FadeOutAnimation _fadeOutAnimator;
	AppearAnimation _appearAnimation;

	private bool _firstFill = true;

	
	public ModalNewCrew(ParadigmRow crew) {
		_crewMember = crew;
		createVisual();

		_active  = first("Active");
		_passive = first("Passive");

		_hideTargetList = new List<GameObject>();

		_fadeOutAnimator = new FadeOutAnimation();
		// The reveal's done callback is the only place that turns the buttons back on after
		// hideInitial or a reroll.
		_appearAnimation = new AppearAnimation(() => { setButtonsActive(true); });
		
		fill();
	}
	
	private void fill() {
		// Setup runs once; repeating it would add every widget to the fade and reveal lists again.
		if (_firstFill) {
			_rerollButton    = first("buttonReroll");
			_recruitButton   = first("buttonRecruit");

			setButton(tapReroll, _rerollButton, "button");
			setButton(tapRecruit,  _recruitButton,      "button");

			setupFadeOut();
			setupFadeIn();
			// Hiding comes after both lists are filled, since it zeroes the alpha of every widget
			// in _hideTargetList.
			hideInitial();
		}

		fillLeftBox();

		fillAbility(_crewMember.getInt("active_ability"), _active);
		fillAbility(_crewMember.getInt("passive_ability"), _passive);

		fillCapacityInfo();

		_appearAnimation.runAppearAnimations();
		
		_firstFill = false;
	}


	private void fillLeftBox() {
		int rarity = _crewMember.getInt("rarity");
		string name = _crewMember.getString("name");
		string image = TypeSelect.select("captain_images", _crewMember.getInt("image")).getString("image");
		int cost = RerollManager.getRerollCost(RerollManager.RerollType.Crew, _crewMember);

		first("imageCrew").GetComponent<UISprite>().spriteName = image;
		first("textCrewName").GetComponent<UILabel>().text = name;

		setRarity("backgroundCrewRarity", rarity, first("background"), false);
		setText("textRarity", rarityName(rarity), first("emblemTitle"));

		setText("textCost", cost.ToString(), first("cost"));

	}

	private void fillAbility(int abilityId, GameObject root) {
		TypeRow<string, object> abilityTypeRow = TypeSelect.select("abilities", abilityId);
		string maxUpgrade      = abilityTypeRow.getString("max_upgrade");
		string image           = abilityTypeRow.getString("image");
		// A new crew member's ability is shown at level 1, e.g. "Name (1/5)" for a max_upgrade of
		// 5.
		string abilityName     = abilityTypeRow.getString("name", true) + " (1/" + maxUpgrade + ")";
		string description     = Functions.abilityDescription(abilityId, _crewMember.getInt("level"));

		root.transform.Find("box/icon").GetComponent<UISprite>().spriteName = image;
		setText("textDetail", description, root);
		setText("textTitle", abilityName, root);
	}

	private void fillCapacityInfo() {
		// Each size shows start over max, e.g. "3/6".
		string crewSize = _crewMember.getString("crew_size_start") + "/" + _crewMember.getString("crew_size_max");
		string fleetSize = _crewMember.getString("fleet_size_start") + "/" + _crewMember.getString("fleet_size_max");

		first("textFleetSizeCount").GetComponent<UILabel>().text = fleetSize;
		first("textCrewSizeCount").GetComponent<UILabel>().text = crewSize;
	}
	

	private void crewRerollCallback(ServerRequest req) {
		// The buttons stay off from the reroll reply until the next reveal finishes, so no second
		// reroll or recruit can start mid-animation.
		setButtonsActive(false);

		JSONContainer json = new JSONContainer(req.raw);

		_fadeOutAnimator.fade(_hideTargetList, refill);
	}

	private void refill() {
		fill();
	}

	private void tapRecruit() {
		close();
	}

	private void tapReroll() {
		Game.CONTROLLER.server.CrewReRoll(_crewMember, crewRerollCallback, null);
	}
	
	
	private void setupFadeOut() {
		_hideTargetList.Add(first("textCrewName"));
		_hideTargetList.Add(first("textCost"));

		_hideTargetList.Add(first("icon", _active));
		_hideTargetList.Add(first("textDetail", _active));
		_hideTargetList.Add(first("textTitle", _active));

		_hideTargetList.Add(first("icon", _passive));
		_hideTargetList.Add(first("textDetail", _passive));
		_hideTargetList.Add(first("textTitle", _passive));

		_hideTargetList.Add(first("textFleetSizeCount"));
		_hideTargetList.Add(first("textCrewSizeCount"));
	}
	
	private void setupFadeIn() {
		_appearAnimation.addObject(first("textCrewName"));
		_appearAnimation.addObject(first("textCost"));

		_appearAnimation.addObject(_active, 0.8f);

		_appearAnimation.addObject(_passive, 0.8f);

		_appearAnimation.addObject(first("textFleetSizeCount"), 0.8f);
		_appearAnimation.addObject(first("textCrewSizeCount"), 0.8f);
	}

	private void setButtonsActive(bool active) {
		_rerollButton.SetActive(active);
		_recruitButton.SetActive(active);
	}
	
	private void hideInitial() {
		setButtonsActive(false);

		foreach (var gameObject in _hideTargetList) {
			gameObject.GetComponent<UIWidget>().alpha = 0f;
		}
	}

	
	class FadeOutAnimation {
		private List<GameObject> _fadeTargets;
		private Tweener _fadeTween;
		private Action _doneFade = null;

		/// <summary>
		/// HOTween tweens this member through its name "alpha", so it must stay a public member
		/// with exactly this name.
		/// </summary>
		public float alpha = 1.0f;

		public FadeOutAnimation() {
			
		}

		public void fade(List<GameObject> list, Action doneFade) {
			_fadeTargets = list;
			_doneFade = doneFade;


			// A tween still running from an earlier fade is finished before the new one starts.
			if (_fadeTween != null && !_fadeTween.isComplete)
				_fadeTween.Complete();


			// Drives alpha from its current value to 0 over 0.25 seconds; each update copies the
			// value to every target widget.
			_fadeTween = HOTween.To(this, 0.25f, "alpha", 0f);
			_fadeTween.ApplyCallback(CallbackType.OnUpdate, tweenUpdate);
			_fadeTween.ApplyCallback(CallbackType.OnComplete, tweenComplete);
			_fadeTween.autoKillOnComplete = true;
		}

		private void tweenUpdate(TweenEvent e) {
			for (int i = 0; i < _fadeTargets.Count; i++) {
				_fadeTargets[i].GetComponent<UIWidget>().alpha = alpha;
			}
		}

		private void tweenComplete(TweenEvent e) {
			_doneFade();
			// Reset after the callback so that the next fade starts again from full alpha; the
			// widgets themselves stay at 0 until the reveal sets them back to 1.
			alpha = 1.0f;
		}
	}


	class AppearAnimation {
		class ObjectTimePair {
			public GameObject gameObject;
			public float time;
			public ObjectTimePair(GameObject o, float time) {
				this.gameObject = o;
				this.time = time;
			}
		}

		private List<ObjectTimePair> _animationList;
		private Action _doneCallback;

		public AppearAnimation(Action doneCallback) {
			_animationList = new List<ObjectTimePair>();
			_doneCallback = doneCallback;
		}

		/// <summary>
		/// delayAfterAnimation is the wait before the next object starts; 0 starts it in the same
		/// call.
		/// </summary>
		public void addObject(GameObject o, float delayAfterAnimation=0f) {
			_animationList.Add(new ObjectTimePair(o, delayAfterAnimation));
		}
		
		
		public void runAppearAnimations() {
			appear(0);
		}


		/// <summary>
		/// Reveals the entry at index and recurses through the rest. With this modal's list, the
		/// name, the cost and the active box appear at once, the passive box at 0.8 s, fleet size
		/// at 1.6 s and crew size at 2.4 s, and the done callback runs at 3.2 s.
		/// </summary>
		private void appear(int index) {
			if (index >= _animationList.Count) {
				if(_doneCallback != null)
					_doneCallback();
				return;
			}
			
			SoundPlayer.PlaySound("wheelClick");


			ObjectTimePair o = _animationList[index];

			// Inactive children are included, and every widget found is set back to full alpha
			// before its effect plays.
			Transform[] transforms = o.gameObject.GetComponentsInChildren<Transform>(true);
			foreach (var t in transforms) {

				TweenScale                        tweenScale       = t.GetComponent<TweenScale>();
				UILabel                           label            = t.GetComponent<UILabel>();
				UIWidget                          widget = t.gameObject.GetComponent<UIWidget>();

				if (widget != null) {
					widget.alpha = 1;
				}
				
				
				// A TweenScale is replayed from its start; only a transform without one gets the
				// teletype effect on its label.
				if (tweenScale != null) {
					tweenScale.ResetToBeginning();
					tweenScale.PlayForward();
				} else if (label != null) {
					new TeletypeBetter(label, label.text);
				}
			}


			if (o.time > 0) {
				Action doNext = () => { appear(index + 1); };
				Game.SINGLETON.DelayedCallback(doNext, o.time);
			} else {
				appear(index + 1);
			}
			

		}


		
	}

}
