/*
 * Builds the end-of-battle summary modal from a server response: it reads stars, completion
 * percent, loot, drops and ladder points, then plays an animated sequence. Each star animates in
 * turn, chaining through scale-tween callbacks. After the last star, a first-time drop shows a
 * chest that must be opened; otherwise the reward tray and buttons appear at once. Each reward
 * becomes a curtained "chicklet" tracked in _unopenedCards until the player reveals it one by one
 * or all at once. The continue and replay buttons first reveal any hidden cards and then close the
 * modal.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;
using Holoville.HOTween;
using Holoville.HOTween.Core;

/**********************************************************************************
 * Shows the player a summary of items acquired for performing battles
 **********************************************************************************/
public class ModalBattleSummary: Modal
{
	/// <summary>
	/// Read by Milestones.determineState; when false, the milestone state is TooSoon whatever the
	/// fleet power.
	/// </summary>
	public static bool DISPLAY_NEXT_UNLOCK = true;
	/// <summary>
	/// Reset to false by every new summary and set true only by replay().
	/// </summary>
	public static bool REPLAY = false;
	/// <summary>
	/// Decides whether the replay button is shown outside planet raids; in planet raids the button
	/// is destroyed regardless.
	/// </summary>
	public static bool showReplayButton = true;
	
	/// <summary>
	/// Public so the HOTween tween started in the constructor can animate it by the property name
	/// "damage".
	/// </summary>
	public int damage;
	private List<int> _destroyedShips = null;
	private List<Dictionary<string, object>> _rewardItems;
	/// <summary>
	/// Each entry holds a single currency id mapped to its amount, one per loot line whose amount
	/// is at least 1.
	/// </summary>
	private List<Dictionary<int, int>> _rewardCurreny;
	private string _result;
	private int _starsEarned = 0;
	/// <summary>
	/// Number of stars already animated; animateStars advances it until it reaches _starsEarned.
	/// </summary>
	private int _starsProgress = 0;
	/// <summary>
	/// Set when the response has a "first_time_drop" key; makes the chest step run before the tray
	/// is shown, and is cleared once the open button is wired.
	/// </summary>
	private bool _firstReward = false;
	/// <summary>
	/// Once set by replay, both replay and the continue button ignore further taps.
	/// </summary>
	private bool _waitingForReplay = false;

	public ModalBattleSummary(ServerRequest s) {
		REPLAY = false;
		
		Dictionary<string, object> data = s.parsed;
		
		// The victory or defeat title is chosen from this server star count, before the percent
		// check below can raise it.
		_starsEarned = Convert.ToInt32(data["stars"]);
		_result = _starsEarned >= 1 ?
			Stringuistics.get("ModalBattleSummary", "victory"):
			Stringuistics.get("ModalBattleSummary", "defeat");

		if(data.ContainsKey("first_time_drop")) {
			_firstReward = true;
		}

		// The server sends a 0–1 fraction, for example 0.85 becomes 85. A missing "percent" counts
		// as 100, which also forces three stars.
		float _finalPercent = data.ContainsKey("percent") ? Convert.ToSingle(data["percent"]) * 100 : 100;
		if(_finalPercent >= 100) {
			_starsEarned = 3;
		} else if(_starsEarned >= 3) {
			// sometimes these values are not in sync, but it should be a three star, so show 100%
			_finalPercent = 100;
		}
		// Truncated toward zero, so 0.999 (99.9) shows as 99%.
		int _finalDamage = (int)_finalPercent;

		_rewardCurreny = new List<Dictionary<int, int>>();
		Dictionary<string, object> lootList = new Dictionary<string, object>();
		// A missing or non-dictionary "loot" leaves the list empty, so no currency chicklets are
		// made.
		if(data.ContainsKey("loot") && data["loot"] is Dictionary<string, object>) {
			lootList = (Dictionary<string, object>)data["loot"];			
		}
		foreach (KeyValuePair<string, object> kvp in lootList) {
			// Loot keys are currency ids as strings and values are amounts; for example {"5": 10,
			// "7": 0} keeps only {5: 10}.
			int id = Convert.ToInt32(kvp.Key);
			int amount = Convert.ToInt32(kvp.Value);
			if (amount >= 1) {
				Dictionary<int, int> d = new Dictionary<int, int>();
				d.Add(id, amount);
				_rewardCurreny.Add(d);
			}
		}

		// The response must carry "drops" as a list; DropsToRewards iterates it directly.
		_rewardItems = DropsToRewards(data["drops"] as List<object>);
		
		string shipList = Game.CONTROLLER.context.getModule<DestroyedItemTracker>().shipList();
		_destroyedShips = new List<int>();
		// The tracker returns comma-separated ids; an empty string yields an empty list rather
		// than a failed parse of "".
		if(shipList.Length > 0) {
			string[] shipIDs = shipList.Split(',');
			foreach(string sid in shipIDs) {
				_destroyedShips.Add(Convert.ToInt32(sid));
			}
		}
		
		createVisual();
		setBackground();
		
		_continueButton = first("continueButton");
		_replayButton = first("replayButton");
		_openButton = first("claimButton");
		// With any reward at all, the "no rewards" text is hidden and the continue button reads
		// "collect all", since its first press reveals the cards.
		if(_rewardItems.Count > 0 || _rewardCurreny.Count > 0 || _firstReward) {
			first("textModalNoRewards").SetActive(false);
			setText("textButtonContinue", Stringuistics.get("ModalBattleSummary", "collect_all"), _continueButton);
		}

		object checkPointsObj;
		GameObject obj = first("ladderPoints");
		// Ladder points show the ladderPoints widget with the name and icon from the ladder_names
		// row matching point_type; without them the widget is hidden.
		if(data.TryGetValue("ladder_points", out checkPointsObj)) {
			obj.GetComponent<UIWidget>().alpha = 1;
			Dictionary<string, object> points = checkPointsObj as Dictionary<string, object>;
			TypeRow<string, object> pt = TypeSelect.select("ladder_names")
				.where("type", points["point_type"].ToString(), "=")
				.first();
			first("name", obj).GetComponent<UILabel>().text = pt.getString("name", true);
			first("points", obj).GetComponent<UILabel>().text = Stringuistics.get("ModalBattleSummary", "points", points["amount"].ToString());
			setAtlasAndSprite(pt.getString("atlas", true), pt.getString("icon", true), first("flat", obj), false);
		} else {
			obj.SetActive(false);
		}

		// Tweens the public damage field to the final percent over one second after a 0.25 s
		// delay, calling updateDestroyed on each step.
		TweenParms damageParms = new TweenParms();
		damageParms.Prop("damage", _finalDamage);
		damageParms.OnUpdate(new TweenDelegate.TweenCallback(updateDestroyed));
		damageParms.Delay(0.25f);
		HOTween.To(this, 1f, damageParms).Play();


		// The label is set to the final value directly rather than by following the tween.
		setText("textModalDamage", _finalDamage+"%", _visual);
		
		// Milestones' constructor calls toNone, which destroys the "milestone" object, so the
		// panel is removed as soon as the summary is built.
		new Milestones(first("milestone"));
		
		// Starts the chained star animation, which ends by showing the chest or the tray and
		// buttons.
		animateStars();
	}
	
	private void tapClaimFreePack() {
		// When the claimer completes, its callback opens a PackOpener.
		new MissionClaimer(25, () => {
			new PackOpener();
		}, "victory", true, null, true);
		
		// make button unclickable to prevent repeated calls
		NGUITools.Destroy(first("freePack")); 
	}
	
	// called after user has responsed to UI
	public override void playOpen() {
		// Picks the stinger by the star count after the percent adjustment in the constructor.
		if (_starsEarned >= 1) {
			SoundPlayer.PlaySound("victoryStinger");
		} else {
			SoundPlayer.PlaySound("defeatStinger");
		}
	}
	
	private void updateDestroyed() {
		
	}
	

	private void setBackground() {
		GameObject title = first("textModalTitle");
		setText("textModalTitle", _result);
		// The title types itself out with a one-second fade-in.
		TypewriterEffect twlab = first("textModalTitle").AddComponent<TypewriterEffect>();
		twlab.fadeInTime = 1f;
		
		leftStarBurst = first("leftStarBurst");
		leftStar = first("leftStar");
		rightStarBurst = first("rightStarBurst");
		rightStar = first("rightStar");
		middleStarBurst = first("middleStarBurst");
		middleStar = first("midStar");
		
		// Bursts are hidden above the earned count; for example two stars leave the left and
		// middle bursts and hide the right one.
		if(_starsEarned < 3) {
			rightStarBurst.SetActive(false);
		}
		if(_starsEarned < 2) {
			middleStarBurst.SetActive(false);
		}
		if(_starsEarned < 1) {
			leftStarBurst.SetActive(false);
		}
		
		// Stars start transparent so animateStar can fade each one in.
		rightStar.GetComponent<UISprite>().alpha = 0;
		middleStar.GetComponent<UISprite>().alpha = 0;
		leftStar.GetComponent<UISprite>().alpha = 0;
		
		GameObject line = first("sharedBlueLineWithText");
		GameObject damageTextLine = first("textModalDamage", line);
		
	}
	
	/// <summary>
	/// Works recursively: each call animates the next star, and that star's scale-tween finish
	/// calls this method again. With _starsEarned 2, the left and middle stars animate, then the
	/// third call takes the else branch.
	/// </summary>
	private void animateStars() {
		if(_starsEarned > _starsProgress) {
			TweenScale anim = null;
			if(_starsProgress == 0) {
				anim = animateStar(leftStar);
			} else if(_starsProgress == 1) {
				anim = animateStar(middleStar);
			} else if(_starsProgress == 2) {
				anim = animateStar(rightStar);
			}
			_starsProgress++;
			// The progress count is raised before the callback is attached, so the re-entry picks
			// the next star.
			anim.onFinished.Add(new EventDelegate(delegate() {
				animateStars();
			}));
			
			SoundPlayer.PlaySound("laserBlast");
		} else {
			// A first-time drop goes to the chest, whose tween later calls showButtons; otherwise
			// the tray and buttons appear now.
			if(_firstReward) {
				createChest();
			} else {
				setTray();
				showButtons();
			}
		}
	}
	
	/// <summary>
	/// Each star drops from triple size to normal with a bounce over 0.45 s, fades from 0 to 1
	/// alpha over 0.5 s and slides from the centre to its laid-out position over 1 s. The scale
	/// tween is returned because its finish drives the next step.
	/// </summary>
	private TweenScale animateStar(GameObject star) {
		TweenScale anim = TweenScale.Begin(star, 0.45f, new Vector3(1f, 1f, 1f));
		anim.from = new Vector3(3f, 3f, 1f);
		anim.method = UITweener.Method.BounceIn;
		TweenAlpha alpha = TweenAlpha.Begin(star, 0.5f, 1f);
		alpha.from = 0f;
		// The target is captured from the current local position before "from" is set to the
		// origin, so the star flies out to where the layout placed it.
		TweenPosition pos = TweenPosition.Begin(star, 1f, star.transform.localPosition);
		pos.from = new Vector3(0f, 0f, 0f);
		
		
		return anim;
	}
	
	private GameObject _chest;
	private bool _chestOpened = false;
	/// <summary>
	/// Parents the chest prefab under the 3D UI camera. The chest's own scale tween finishing calls
	/// showButtons, which shows the open button.
	/// </summary>
	private void createChest() {
		_chest = Helpers.create("etc/chest");
		_chest.transform.parent = GameObject.Find("Camera3DUI").transform;
		_chest.transform.position = new Vector3(0f, -0.01f, 0f);
		
		EventDelegate.Add(_chest.GetComponent<TweenScale>().onFinished, showButtons);
		
		
		Game.SINGLETON.DelayedCallback(() => {
			// The delayed sound plays only if the modal's visual still exists 0.25 s later.
			if(visual != null) {
				SoundPlayer.PlaySound("destroyBuilding");
			}
		}, 0.25f);		
	}
	
	private void openChest() {
		// Guards against repeated taps replaying the animation and stacking extra callbacks.
		if(_chestOpened) {
			return;
		}
		_chestOpened = true;
		SoundPlayer.PlaySound("chest_opening");
		
		Animator anim = _chest.GetComponent<Animator>();
		anim.SetBool("open", true);
		anim.Play("open");
		ParticleSystem[] sparkles = first("OpenParticles", _chest).GetComponentsInChildren<ParticleSystem>();
		for(int i=0; i<sparkles.Length; i++) {
			sparkles[i].Play();
		}
		TweenScale tweener = _chest.GetComponent<TweenScale>();
		// The same TweenScale already calls showButtons on finish. Reversing it therefore runs
		// showButtons, now taking the continue branch because _firstReward was cleared, and then
		// closeChest.
		EventDelegate.Add(tweener.onFinished, closeChest);
		
		// need to automatically close to prevent dialog from pausing the editor
		tweener.animationCurve = AnimationCurve.Linear(0.0f,0.0F, 0.25f, 1.0F);
		Game.SINGLETON.DelayedCallback(() => {
			// Skipped if the modal has already been closed during the two seconds.
			if(!_isClosed) {
				tweener.PlayReverse();
				tweener.ResetToBeginning();
			}
		}, 2f);
		_openButton.GetComponent<UIWidget>().alpha = 0f;
	}
	
	/// <summary>
	/// Removes the chest, then fills the tray with the reward chicklets.
	/// </summary>
	private void closeChest() {
		UnityEngine.Object.Destroy(_chest);
		setTray();
	}
	
	private void showButtons() {
		// First call after a first-time drop: it shows and wires the open button only and clears
		// the flag, so the chest's next tween finish shows the continue and replay buttons
		// instead.
		if(_firstReward) {
			_openButton.GetComponent<UIWidget>().alpha = 1;
			setButton(openChest, _openButton, "button");
			_firstReward = false;
		} else {
			_continueButton.GetComponent<UIWidget>().alpha = 1;
			setButton(handleButtonClick, _continueButton, "button");
			
			if(Game.CONTROLLER.contextArea.mode == Context.CONTEXT_MODE.PLANETRAID) {
				NGUITools.Destroy(_replayButton);
			} else if(showReplayButton) {
				Vector3 pos = _replayButton.transform.position;			
				// In sector 0 the replay button label is changed to "battle again".
				if(Game.CONTROLLER.contextArea.sector == 0) {
					_replayButton.GetComponentInChildren<UILabel>().text = Stringuistics.get("ModalBattleSummary", "battle_again");
				}
				_replayButton.GetComponent<UIWidget>().alpha = 1f;
				setButton(replay, null, "replayButton");
			} else {               
				_replayButton.GetComponent<UIWidget>().alpha = 0;
			}
		}
	}
	
    private GameObject middleStarBurst, middleStar;
    private GameObject leftStarBurst, leftStar;
    private GameObject rightStarBurst, rightStar;
    /// <summary>
    /// _openButton is the "claimButton" object, used here to open the chest.
    /// </summary>
    private GameObject _continueButton, _replayButton, _openButton;
	
	/// <summary>
	/// Fades the tray in over 0.4 s, then adds the drop chicklets followed by the loot currency
	/// chicklets to it.
	/// </summary>
	private void setTray() {
		GameObject trayTable = first("higherTrayHorizontal");
		string chickletName = "chickletItemReceivedSmall";

		TweenAlpha text = TweenAlpha.Begin(trayTable, 0.4f, 1);
	
		SoundPlayer.PlaySound("door");
		createThinRewardChicklets (_rewardItems, chickletName, trayTable);		
		createThinCurrencyChicklet (_rewardCurreny, chickletName, trayTable);

	}
	
	private static Action aex;

	// open all cards and clear collection
	private void revealAll() {
		SoundPlayer.PlaySound("curtainOpen");
		foreach(Dictionary<string, object> d in _unopenedCards) {
			GameObject c = d["chicklet"] as GameObject;
			processReveal(c);
			if(_unopenedCards.Count == 0) {
				setText("textButtonContinue", Stringuistics.get("ModalBattleSummary", "continue_btn"), first("continueButton"));
			}
		}
		_unopenedCards.Clear();
		setText("textButtonContinue", Stringuistics.get("ModalBattleSummary", "continue_btn"), first("continueButton"));
	}
	
	private List<Dictionary<string, object>> _unopenedCards = new List<Dictionary<string, object>>();
	
	/// <summary>
	/// Merges the single-entry loot dictionaries by currency id, so {5:10} and {5:3} become one
	/// chicklet reading x13. Each total is then passed to tray2CreateChicklet as its own one-entry
	/// dictionary.
	/// </summary>
	private void createThinCurrencyChicklet(List<Dictionary<int, int>> rewardDict, string chickletName, GameObject trayTable) {
		Dictionary<string, object> countList = new Dictionary<string, object>();
		foreach (Dictionary<int, int> currencyReward in rewardDict) {
			foreach (KeyValuePair<int, int> kvp in currencyReward) {
				string key = Convert.ToString(kvp.Key);
				if (countList.ContainsKey(key)) {
					countList[key] = Convert.ToInt32(countList[key]) + kvp.Value;
				} else {
					countList.Add(key, kvp.Value);
				}
			}
		}
		foreach(KeyValuePair<string, object> kvp in countList) {
			Dictionary<string, object> toDict = new Dictionary<string, object>();
			toDict.Add(kvp.Key, kvp.Value);
			tray2CreateChicklet(toDict, chickletName, new Action<GameObject, Dictionary<string, object>>(fillCurrencyChicklet), trayTable);
		}
	}
	
	/// <summary>
	/// Hides the card content behind its curtain and registers the card as unopened. It fills the
	/// amount, icon and name from the currencies table, then makes the curtain tap reveal it.
	/// </summary>
	private void fillCurrencyChicklet(GameObject chicklet, Dictionary<string, object> dict) 
	{
		
		first("icon", chicklet).GetComponent<UISprite>().alpha = 0f;
		first("textChickletTitle", chicklet).GetComponent<UILabel>().alpha = 0f;
		first("frame", chicklet).GetComponent<UISprite>().alpha = 0f;
		first("textChickletCurrency", chicklet).GetComponent<UILabel>().alpha = 0f;
		
		
		_unopenedCards.Add(dict);
		
		// The dictionary holds exactly one entry at this point, so the loop just extracts it.
		KeyValuePair<string, object> kvp = new KeyValuePair<string, object>();
		foreach (KeyValuePair<string, object> other in dict) {
			kvp = other;
		}
		string amount = Convert.ToString(kvp.Value);
		setText("textChickletCurrency", "x" + amount, chicklet);
		GameObject icon = first("icon", chicklet);
		string sName = currencyIcon(Convert.ToInt32(kvp.Key));
		icon.GetComponent<UISprite>().spriteName = sName;
		icon.GetComponent<UISprite>().atlas = getUIAtlas();
		setText("textChickletTitle", Convert.ToString(TypeSelect.select("currencies", kvp.Key)["name"]), chicklet);
		
		// Added only after the single entry was read; otherwise the loop above could pick up this
		// key instead.
		dict.Add("chicklet", chicklet);
		setButton(delegate {
			reveal(chicklet, dict);
		}, chicklet, "curtains");
	}

	/// <summary>
	/// Non-currency drops get a chicklet at once. Currency drops are merged by "value", adding to
	/// the first entry's amount, and placed after all other items; for example two currency drops
	/// of value "2" with amounts 50 and 25 give one card reading x75.
	/// </summary>
	private void createThinRewardChicklets(List<Dictionary<string, object>> rewardDict, string chickletName, GameObject trayTable) {
		List<Dictionary<string, object>> fixedDict = new List<Dictionary<string, object>>();
		foreach(Dictionary<string, object> d in rewardDict) {
			if(d["type"].Equals("currency")) {
				bool contained = true;
				// if at least one currency is in the reward list, find it
				foreach(Dictionary<string, object> fo in fixedDict) {
					// if the existing object has the same value, then edit amount
					if(fo["value"].Equals(d["value"])) {
						fo["amount"] = Convert.ToInt32(fo["amount"]) + Convert.ToInt32(d["amount"]);
						contained = false;
						break;
					}
				}
				
				// if this is the fisrt time, add it
				if(contained) {
					fixedDict.Add(d);
				}
			} else {
				tray2CreateChicklet(d, chickletName, new Action<GameObject, Dictionary<string, object>>(fillRewardItem), trayTable);
			}
		}
		
		// then actually put them in the tray!		
		foreach(Dictionary<string, object> d in fixedDict) {
			tray2CreateChicklet(d, chickletName, new Action<GameObject, Dictionary<string, object>>(fillRewardItem), trayTable);
		}
	}	
	
	/// <summary>
	/// Registers the card, fills it with the shared filler and wires the curtain tap. The visible
	/// parts are hidden last so they appear only on reveal.
	/// </summary>
	private void fillRewardItem(GameObject chicklet, Dictionary<string, object> dict) {
		_unopenedCards.Add(dict);
		FillRewardChicklet(chicklet, dict, this);
		dict.Add("chicklet", chicklet);
		setButton(delegate {
			reveal(chicklet, dict);
		}, chicklet, "curtains");
		
		
		first("icon", chicklet).GetComponent<UISprite>().alpha = 0f;
		first("textChickletTitle", chicklet).GetComponent<UILabel>().alpha = 0f;
		first("frame", chicklet).GetComponent<UISprite>().alpha = 0f;
		first("textChickletCurrency", chicklet).GetComponent<UILabel>().alpha = 0f;
	}

	/// <summary>
	/// Turns raw drop entries into reward dictionaries with "type", "value" and, where used,
	/// "amount" and "rarity". Value comes from "id" for int, ship, ships, crew and interceptors,
	/// from "typeid" for badge, xpcard and currency, and from "subtype" for drop; any other type
	/// gets a null value.
	/// </summary>
	public static List<Dictionary<string, object>> DropsToRewards(List<object> rewardList) {
		List<Dictionary<string, object>> rewardDict = new List<Dictionary<string, object>>();
		foreach (Dictionary<string, object> reward in rewardList) {
			Dictionary<string, object> subReward = new Dictionary<string, object>();
			string type = Convert.ToString(reward["type"]);
			object intValue = null;
			if(type.Equals("int") ||
			   type.Equals("ship") ||
			   type.Equals("ships") ||
			   type.Equals("crew") || 
			   type.Equals("interceptors")) {
				intValue = Convert.ToString(reward["id"]);
			} else if (type.Equals("badge") ||
			           type.Equals("xpcard") ||
			           type.Equals("currency")){
				intValue = Convert.ToString(reward["typeid"]);
			}
			
			if(type.Equals("currency")) {
				subReward["amount"] = Convert.ToInt32(reward["amount"]);
				subReward["rarity"] = Convert.ToInt32(reward["rarity"]);
			}
			
			// Drops have no rarity of their own, so rarity 1 is used to pick their frame.
			if(type.Equals("drop")) {
				intValue = Convert.ToUInt32(reward["subtype"]);
				subReward["amount"] = Convert.ToInt32(reward["amount"]);
				subReward["rarity"] = 1;
			}
			
			subReward.Add("value", intValue);
			subReward.Add("type", type);
			rewardDict.Add(subReward);
		}
		
		return rewardDict;
		
	}
	
	
	/// <summary>
	/// Static so other modals can fill a chicklet through their own Modal helpers. Each type looks
	/// up its data row, sets icon and name, and takes the frame sprite and name colour from the
	/// "rarities" row.
	/// </summary>
	public static void FillRewardChicklet(GameObject chicklet, Dictionary<string, object> dict, Modal m) {
		GameObject frame = m.first("frame", chicklet);
		GameObject name = m.first("textChickletTitle", chicklet);
		
		int iValue = Convert.ToInt32(dict["value"]);
		Socket socket = GameObject.Find("Socket").GetComponent<Socket>();

		GameObject icon = m.first("icon", chicklet);
		icon.GetComponent<UISprite>().atlas = m.getFlatAtlas();
		
		bool hideCurrency = false;
		if(dict["type"].Equals("int") ||
		   dict["type"].Equals("interceptors")) {
			// An interceptor value of 0 leaves the chicklet unfilled apart from the atlas.
			if(iValue != 0) {
				ParadigmRow inter = Game.ME["interceptors"][iValue];
				Dictionary<string, object> pInter = TypeSelect.select (
					"interceptors",
					inter["type"]);
				
				string path = Convert.ToString(pInter["flat"]);
				m.setImage("icon", path, chicklet, false);
				
				
				Dictionary<string, object> pRarity = TypeSelect.select (
					"rarities",
					Convert.ToInt32(pInter["rarity"]));
				
				frame.GetComponent<UISprite>().spriteName = Convert.ToString(pRarity["frame"]);
				name.GetComponent<UILabel>().color = Helpers.stringToColor(pRarity["text_color"] as string);
				name.GetComponent<UILabel>().text = Convert.ToString (pInter ["name"]);
			}
		} else if(dict["type"].Equals("ship") ||
		          dict["type"].Equals("ships")) {
			ParadigmRow ship = Game.ME["ships"][iValue];
			Dictionary<string, object> pShip = TypeSelect.select (
				"ships",
				ship["type"]);
			
			string path = Convert.ToString(pShip["flat"]);
			m.setImage("icon", path, chicklet, false);
			
			
			Dictionary<string, object> pRarity = TypeSelect.select (
				"rarities",
				Convert.ToInt32(pShip["rarity"]));
			
			frame.GetComponent<UISprite>().spriteName = Convert.ToString(pRarity["frame"]);
			string[] color = Convert.ToString(pRarity["text_color"]).Split (',');
			name.GetComponent<UILabel>().color = Helpers.stringToColor(pRarity["text_color"] as string);
			name.GetComponent<UILabel>().text = Convert.ToString (pShip ["name"]);

		} else if(dict["type"].Equals("xpcard")) {
			Dictionary<string, object> pXp = TypeSelect.select (
				"xp_cards",
				iValue);
			
			string path = Convert.ToString(pXp["flat"]);
			m.setImage("icon", path, chicklet, false);

			Dictionary<string, object> pRarity = TypeSelect.select (
				"rarities",
				Convert.ToInt32(pXp["rarity"]));
			
			frame.GetComponent<UISprite>().spriteName = Convert.ToString(pRarity["frame"]);
			string[] color = Convert.ToString(pRarity["text_color"]).Split (',');
			name.GetComponent<UILabel>().color = Helpers.stringToColor(pRarity["text_color"] as string);
			name.GetComponent<UILabel>().text = Convert.ToString (pXp ["name"]);
				
		} else if(dict["type"].Equals("badge")) {
			Dictionary<string, object> pB = TypeSelect.select (
				"captain_badges",
				iValue);
			
			string path = Convert.ToString(pB["flat"]);
			m.setImage("icon", path, chicklet, false);

			Dictionary<string, object> pRarity = TypeSelect.select (
				"rarities",
				Convert.ToInt32(pB["rarity"]));
			
			frame.GetComponent<UISprite>().spriteName = Convert.ToString(pRarity["frame"]);
			string[] color = Convert.ToString(pRarity["text_color"]).Split (',');
			name.GetComponent<UILabel>().color = Helpers.stringToColor(pRarity["text_color"] as string);
			name.GetComponent<UILabel>().text = Convert.ToString (pB ["name"]);
				
		} else if (dict["type"].Equals("currency")) {
			Dictionary<string, object> pB = TypeSelect.select (
				"currencies",
				iValue);

			m.setAtlasAndSprite(m.getUIAtlas(), Convert.ToString(pB["icon"]), m.first("icon", chicklet), false);
			
			Dictionary<string, object> pRarity = TypeSelect.select (
				"rarities",
				Convert.ToInt32(dict["rarity"]));
			
			frame.GetComponent<UISprite>().spriteName = Convert.ToString(pRarity["frame"]);
			name.GetComponent<UILabel>().text = Convert.ToString (pB ["name"]);
			string[] color = Convert.ToString(pRarity["text_color"]).Split (',');
			name.GetComponent<UILabel>().color = Helpers.stringToColor(pRarity["text_color"] as string);
			m.setText("textChickletCurrency", "x" + dict["amount"], chicklet);
			// Currency and drop cards keep their "x amount" label; for every other type it is
			// cleared at the end.
			hideCurrency = true;

		} else if (dict["type"].Equals("drop")) {
			TypeRow<string, object> pB = TypeSelect.select (
				"drop_sets",
				iValue);
			
			m.setAtlasAndSprite(m.getFlatAtlas(), Convert.ToString(pB["image"]), m.first("icon", chicklet), false);
			
			Dictionary<string, object> pRarity = TypeSelect.select (
				"rarities",
				Convert.ToInt32(dict["rarity"]));
			
			frame.GetComponent<UISprite>().spriteName = Convert.ToString(pRarity["frame"]);
			
			m.setText("textChickletTitle", Convert.ToString(pB["name"]), chicklet);
			
			string[] color = Convert.ToString(pRarity["text_color"]).Split (',');
			name.GetComponent<UILabel>().color = Helpers.stringToColor(pRarity["text_color"] as string);
			name.GetComponent<UILabel>().text = Convert.ToString (pB["name"]);
			
			m.setText("textChickletCurrency", "x" + dict["amount"], chicklet);
			hideCurrency = true;
				
		} else if(dict["type"].Equals("crew")) {
				ParadigmRow crew = Game.ME["crew"][iValue];
				
				string image = TypeSelect.select(
					"captain_images", 
					crew.getInt("image")).getString("image", false);
				
				m.setAtlasAndSprite(m.getCrewAtlas(), image, m.first("icon", chicklet), false);

				Dictionary<string, object> pRarity = TypeSelect.select (
				"rarities",
				Convert.ToInt32(crew.getInt("rarity")));
				
				frame.GetComponent<UISprite>().spriteName = Convert.ToString(pRarity["frame"]);
				m.setText("textChickletTitle", Convert.ToString(crew["name"]), chicklet);
			
				string[] color = Convert.ToString(pRarity["text_color"]).Split (',');
				name.GetComponent<UILabel>().color = Helpers.stringToColor(pRarity["text_color"] as string);
				name.GetComponent<UILabel>().text = Convert.ToString (crew["name"]);
				hideCurrency = false;
		}
		
		// Items other than currency and drops show no count.
		if (!hideCurrency) {
			m.first("textChickletCurrency", chicklet).GetComponent<UILabel>().text = String.Empty;
		}
	}
	
	/// <summary>
	/// Reveals one card on its curtain tap. Interceptor ("int") and "ship" rewards whose rarity is
	/// above 3 also open the special reveal modal.
	/// </summary>
	private void reveal(GameObject c, Dictionary<string, object> row) {
		SoundPlayer.PlaySound("curtainOpen");
		_unopenedCards.Remove(row);
		processReveal(c);
		
		if(row.ContainsKey("type")) {
			if(row["type"].Equals("int")) {
				ParadigmRow inter = Game.ME["interceptors"][Convert.ToInt32(row["value"])];
				if(Convert.ToInt32(inter["rarity"]) > 3) {
					Game.CONTROLLER.modalLauncher.oohLala(inter);
				}
			} else if (row["type"].Equals("ship")) {
				ParadigmRow ship = Game.ME["ships"][Convert.ToInt32(row["value"])];
				if(Convert.ToInt32(ship["rarity"]) > 3) {
					Game.CONTROLLER.modalLauncher.oohLala(ship);
				}
			}
		}
		
		first("curtains", c).GetComponentInChildren<BoxCollider>().enabled = false; 
		// When the last card is revealed, the button text changes from "collect all" to
		// "continue".
		if(_unopenedCards.Count == 0) {
			setText("textButtonContinue", Stringuistics.get("ModalBattleSummary", "continue_btn"), first("continueButton"));
		}
	}

	/// <summary>
	/// The first press with hidden cards only reveals them; a later press hides the button and
	/// closes the modal one frame later.
	/// </summary>
	private void handleButtonClick() {

		if(_waitingForReplay) {return;}
		
		
		if(_unopenedCards.Count > 0) {
			revealAll();
		} else {
			_continueButton.SetActive(false);
			Game.SINGLETON.WaitOneFrame(delegate {
				close();
			});
		} 
	}
	
	// does the work of revealing 
	private void processReveal(GameObject c) {
		UITweener[] tweeners = c.GetComponentsInChildren<UITweener>();
		foreach(UITweener t in tweeners) {
			t.enabled = true;
		}
		
		first("textChickletCurrency", c).GetComponent<UILabel>().alpha = 1f;
		
		first("curtains", c).GetComponentInChildren<BoxCollider>().enabled = false;
		
		first("icon", c).GetComponent<UISprite>().alpha = 1f;
		first("textChickletTitle", c).GetComponent<UILabel>().alpha = 1f;
		first("frame", c).GetComponent<UISprite>().alpha = 1f;
		
	}
	
	
	/// <summary>
	/// Marks the replay for whoever reads REPLAY after closing. Hidden cards are revealed first and
	/// the close waits one second so they can be seen.
	/// </summary>
	private void replay() {
		if(_waitingForReplay) {return;}
		_waitingForReplay = true;
		ModalBattleSummary.REPLAY = true;

		if(_unopenedCards.Count > 0) {
			revealAll();
			Game.SINGLETON.DelayedCallback(delegate {
				close();
			}, 1f);
		} else {
			close();
		}
	}
	
	
	/// <summary>
	/// Drives the milestone panel: fillBasics fills it from the current milestone row, and the to*
	/// methods pick which state it shows.
	/// </summary>
	private class Milestones {
		private GameObject _visual;
		private Mode _mode;
		private TypeRow<string, object> _current;
		
		public Milestones(GameObject visual) {
			_visual = visual;
			toNone();
		}
		
		/// <summary>
		/// Besides showing the ready text, reports the milestone id to the server as reached.
		/// </summary>
		private void toJustReached() {
			fillBasics();
			_visual.transform.Find("textPanelReady").GetComponentInChildren<UILabel>().alpha = 1;
			Game.CONTROLLER.server.MilestoneReached(
				_current.getInt("id"), null);
		}
		
		private void toNearing() {
			fillBasics();
			
			_visual.transform.Find("textPanelReady").GetComponentInChildren<UILabel>().alpha = 0;
		}
		
		private void toReached() {
			fillBasics();
			
			_visual.transform.Find("textPanelReady").GetComponentInChildren<UILabel>().alpha = 1;
		}
		
		private void fillBasics() {
			Color c1 = Helpers.stringToColor(_current.getString("c1", false));
			Color c2 = Helpers.stringToColor(_current.getString("c2", false));
			
			UILabel name = _visual.transform.Find("name").GetComponent<UILabel>();
			UILabel power = _visual.transform.Find("fp").GetComponent<UILabel>();
			UILabel progress = _visual.transform.Find("textPanelPower").GetComponent<UILabel>();
			List<UILabel> unified = new List<UILabel>() {
				name, power, progress
			};
			foreach(UILabel unifiedItem in unified) {
				unifiedItem.gradientTop = c1;
				unifiedItem.gradientBottom = c2;
			}
			
			name.text = _current.getString("name", true);
			power.text = _current.getInt("fp").ToString("N0");
			
			// Progress is total fleet power over the milestone's fp, capped at 1; for example 4500
			// of 6000 gives 0.75, and 9000 gives 1.
			float curPower = Mathf.Min(1, Game.ME["fleets"].sum("power") / (float)_current.getFloat("fp"));
			_visual.transform.Find("progressBar").GetComponentInChildren<UILabel>().text = Game.ME["fleets"].sum("power").ToString("N0");
			_visual.transform.Find("progressBar").GetComponentInChildren<UIProgressBar>().value = curPower;
			
			_visual.GetComponentInChildren<UIButton>().onClick.Add(new EventDelegate(tapInfo));
			_visual.transform.Find("flat").GetComponentInChildren<UISprite>().spriteName = _current.getString("flat", false);
		}
		
		private void tapInfo() {
			Game.CONTROLLER.modalLauncher.basicMessage(Stringuistics.get("ModalBattleSummary", "earn_total_fleet_power",
					_current.getInt("fp").ToString("N0"), _current.getString("info", true)));
		}
		
		private void toNone() {
			NGUITools.Destroy(_visual);
		}
		
		/// <summary>
		/// Chooses a state: TooSoon if total fleet power is under 100 or the display flag is off.
		/// Otherwise it walks the active milestones sorted by fp and stops at the first one that is
		/// unreached (JustReached once the strongest fleet meets its fp, else InProgress) or that
		/// was reached within the last hour (Reached). With no match the state is None.
		/// </summary>
		private void determineState() {
			if(Game.ME["fleets"].sum("power") < 100 || !DISPLAY_NEXT_UNLOCK) {
				_current = null; 
				_mode = Mode.TooSoon; 
				
				return;
			}
		
		
			List<TypeRow<string, object>> milestones = TypeSelect.select("milestones").where("active", 1).sort("fp", false);
			foreach(TypeRow<string, object> pc in milestones){
				ParadigmRow pr = Game.ME["milestones"][pc.getInt("id")];
				if(pr == null || pr.getInt("time") == 0) { // it hasn't been reached but might be in progress
					// Uses the strongest single fleet here, while the threshold above and the
					// progress bar use the sum of all fleets.
					if(Game.ME["fleets"].max("power") >= pc.getInt("fp")) {
						_mode = Mode.JustReached; 
					} else {
						_mode = Mode.InProgress; 
					}
					_current = pc;
					return;
				} else if(pr.getInt("time") > ServerTime.get() - 60 * 60) { // it has been reached and it has been less than an hour
					_current = pc; 
					_mode = Mode.Reached; 
					return;
				} // else continue
			}
			_current = null; 
			_mode = Mode.None; 
			return;
		}

		/// <summary>
		/// Panel states chosen by determineState; TooSoon and None carry no current milestone.
		/// </summary>
		private enum Mode {
			InProgress, 
			Reached, 
			JustReached, 
			None, 
			TooSoon
		}
	}
}
