/*
 * Shows the missions modal with a Daily tab and a One-Time tab, both listed in a single vertical
 * tray. The tray holds one chicklet per mission row, and each chicklet has a progress bar, a claim
 * button and a small reward tray. While the modal is open, a ticking timer refreshes the countdown
 * to the daily reset and applies depth fixes when a claim has flagged them. Switching tabs clears
 * the tray and rebuilds it on the next frame. After a successful claim, the chicklet refills
 * itself, asks the tray to add any newly qualifying rows, refills its reward tray and updates the
 * daily counter.
 */
using UnityEngine;
using System.Collections.Generic;

public class ModalMissions : Modal {
	private enum Tab {
		Daily,
		OneTime,
	}
	/// <summary>
	/// Points to the open instance from open until close, and is null at all other times.
	/// </summary>
	public static ModalMissions CURRENT = null;
	
	private GameObject _dailyCounter;
	
	private UILabel _textModalTitle;
	private UILabel _textModalNoMissions;
	private UILabel _textModalResetValue;
	private UILabel _textModalReset;
	
	private SharedTrayV _sharedTrayV;
	
	private Tab _currentTab;
	
	private TickingTimer _ticker;
	/// <summary>
	/// Set by a chicklet after a claim, and handled and cleared on the next tick with fixSubPanels.
	/// </summary>
	public bool dirtyDepth = false;

	bool _firstFill = true;
	
	public ModalMissions() {
		createVisual();
		fill();
	}
	
	public override void open() {
		base.open ();
		// The timer drives tick, which runs until close disposes it.
		_ticker = new TickingTimer(1, 0, null, tick);

		CURRENT = this;
	}
	public override void close() {
		// Set before base.close so that a late tick does not write the reset countdown to a closed
		// modal.
		_isClosed = true;
		base.close();
		_ticker.dispose();

		CURRENT = null;
	}
	
	private void fill() {
		// Label lookups, tab buttons and the tray wrapper are set up only once; later fills just
		// rebuild the tray for _currentTab.
		if (_firstFill) {
			_dailyCounter = first("dailyCounter");

			_textModalTitle = first("textModalTitle").GetComponent<UILabel>();
			_textModalNoMissions = first("textModalNoMissions").GetComponent<UILabel>();
		
			_textModalResetValue = first("textModalResetValue").GetComponent<UILabel>();
			_textModalReset = first("textModalReset").GetComponent<UILabel>();
		
			first("sharedTabButtonLeft").GetComponentInChildren<UIButton>().normalSprite = "tabDarkBlue";
			setButton(tapSharedTabButtonLeft, null, "sharedTabButtonLeft");
			setButton(tapSharedTabButtonRight, null, "sharedTabButtonRight");
		
			_sharedTrayV = new SharedTrayV(first("sharedTrayV"), this);
		
			_textModalNoMissions.alpha = 0.0f;
		}

		_sharedTrayV.fill(_currentTab);

		updateCounters();
		updateTimeLeft();
		_firstFill = false;
	}
	
	private void tapSharedTabButtonLeft() {
		first("sharedTabButtonLeft").GetComponentInChildren<UIButton>().normalSprite = "tabDarkBlue";
		_currentTab = Tab.Daily;
		
		_sharedTrayV.clear();
		// The tray is rebuilt one frame later through Game.SINGLETON, not inside the tap handler.
		Game.SINGLETON.WaitOneFrame(fill);
	}
	
	private void tapSharedTabButtonRight() {
		first("sharedTabButtonLeft").GetComponentInChildren<UIButton>().normalSprite = "tabMedBlue";
		first("sharedTabButtonRight").GetComponentInChildren<UIButton>().normalSprite = "tabDarkBlue";
		_currentTab = Tab.OneTime;

		_sharedTrayV.clear();
		Game.SINGLETON.WaitOneFrame(fill);
	}

	#region tick

	private void tick() {
		updateTimeLeft();
		if (dirtyDepth) {
			dirtyDepth = false;
			fixSubPanels ();
		}
	}

	#endregion tick

	#region misc

	private void updateCounters() {
		updateDailyCounter();
	}
	
	private void updateDailyCounter() {
		Dictionary<string, int> missions = Game.ME.pendingMissions;
		_dailyCounter.GetComponentInChildren<UILabel>().text = missions["daily"] + "";
		// The counter shows the number of pending daily missions and is hidden when that number is
		// zero.
		_dailyCounter.GetComponent<UIWidget>().alpha = missions["daily"] > 0 ? 1 : 0;
	}
	
	private void updateTimeLeft() {
		if (_isClosed) {
			return;
		}
		
		// Seconds until the next multiple of 86400 in server time. For example, at time 90000 the
		// remainder is 3600, leaving 82800 seconds.
		int secsLeft = 86400 - ServerTime.get() % 86400;
		setText ("textModalResetValue", Helpers.TimeToHuman(secsLeft, 2));
	}
	
	#endregion misc
	
	#region Trays
	
	private class SharedTrayV : Tray {
		private List<ParadigmRow> _missions;
		private Tab _tab;
	
		public SharedTrayV(GameObject tray, Modal m) : base(tray, m) {
		}
		
		public void fill(Tab tab) {
			_tab = tab;
			base.fill();
			clear();
			
			// Resetting the list of shown rows means every qualifying row gets a new chicklet on a
			// full fill.
			_missions = new List<ParadigmRow>();

			if (tab == Tab.Daily) {
				fillDaily ();
			} else {
				fillOneTime();
			}

			ans.fixSubPanels ();

			afterFill();
		}

		/// <summary>
		/// Runs after a claim. Rows already in _missions are skipped, so only rows that now qualify
		/// are added, and then the grid is repositioned.
		/// </summary>
		public void deltaCheck () {
			if (_tab == Tab.Daily) {
				fillDaily (true);
			} else {
				fillOneTime (true);
			}
			_tray.GetComponentInChildren<UIGrid>().Reposition();
		}

		private void fillDaily (bool delta = false) {
			ParadigmRowSet rows = Game.ME["missions"];
			foreach (ParadigmRow row in rows) {
				if (row.type() == null) {
					continue;
				}
				if (_missions.Contains(row)) {
					continue;
				}
				
				// The Daily tab lists missions of frequency daily, daily_secondary or repeats, but
				// only once their row has triggered set to 1.
				if (System.Convert.ToString(row.type()["frequency"]) == "daily" || System.Convert.ToString(row.type()["frequency"]) == "daily_secondary" || System.Convert.ToString(row.type()["frequency"]) == "repeats") {
					if (System.Convert.ToInt32(row["triggered"]) == 1) {
						_missions.Add(row);
						addChicklet(new SharedChickletV(row, this));
					}
				}
			}
		}

		private void fillOneTime (bool delta = false) {
			ParadigmRowSet rows = Game.ME ["mission2_lines"];
			int count = 0;
			foreach (ParadigmRow row in rows) {
				if (row.type() == null) {
					continue;
				}
				if (_missions.Contains(row)) {
					continue;
				}

				// A mission line stays listed while its "current" step has not gone past its
				// type's "last" step.
				if (row.getInt ("current") <= row.type().getInt("last")) {
					_missions.Add(row);
					addChicklet(new SharedChickletV(row, this));
				}
			}

			ParadigmRowSet rows2 = Game.ME["missions"];
			foreach (ParadigmRow row in rows2) {
				if (row.type() == null) {
					continue;
				}
				if (_missions.Contains(row)) {
					continue;
				}

				// Besides the mission lines, the One-Time tab also lists "once" missions whose
				// type has retain set to 1.
				if (row.type().getInt ("retain") == 1 && System.Convert.ToString(row.type()["frequency"]) == "once") {
					_missions.Add(row);
					addChicklet(new SharedChickletV(row, this));
				}
			}
		}
	}

	private class SharedChickletV : Chicklet {
		private ParadigmRow _mission;

		private GameObject _claimButton;

		private bool _claiming;

		private TrayRewards _rewards;
		
		public SharedChickletV(ParadigmRow mission, Tray t) : base("chickletMissions", t) {
			_mission = mission;
			_claimButton = first ("sharedGreyButton", first ("background"));
			setButton (tapClaim, null, "sharedGreyButton");

			_rewards = new TrayRewards (_mission, first ("sharedTrayH"), _tray.modal);
			_tray.declareCollidable (_rewards.visual);

			Game.SINGLETON.WaitOneFrame (() => {
				NGUITools.BringForward (first ("sharedGreyButton"));
			});

			fill();
		}
		
		private void fill() {
			// Rows from the "missions" set use threshold-based progress; rows from any other set
			// are filled as mission lines.
			if (_mission.rowSet.name.Equals("missions")) {
				fillMission();
			}
			else {
				fillMission2();
			}
		}
		
		private void fillMission() {
			TypeRow<string, object> type = _mission.type();
			int count = type.getInt("target_threshold");
			int current = MissionObjectiveChecker.count(type.getInt("id"));
			int id = type.getInt ("id");
			bool repeats = type.getString ("frequency", false) == "repeats";

			setText("textChickletDescription", type.getString("description"));

			float progress = (float) current / (float) count;
			first("progressBarBackground").GetComponentInChildren<UIProgressBar>().value = progress;
			
			if (current >= count) {
				activateClaimButton();
				setText("textBarProgress", count + "/" + count);
				// The name encodes the state for sorting: 1 is claimable, 2 is in progress and 3
				// is collected. Next comes the repeat flag as 0 or 1, then the priority plus 1000,
				// so priority 5 gives "1_0_1005".
				_visual.name = "1_" + System.Convert.ToInt32(repeats) + "_" + (1000 + type.getInt("priority"));
			}
			else if (type.getString ("target_value", false).Split (new char[]{'.'})[0] == "visitUrl") {
				setText("textButtonClaim", "Visit", first ("sharedGreyButton", first ("background")));
				activateClaimButton();
				setText("textBarProgress", current + "/" + count);
				_visual.name = "2_" + System.Convert.ToInt32(repeats) + "_" + (1000 + type.getInt("priority"));
			}
			else {
				_claimButton.SetActive(false);
				setText("textBarProgress", current + "/" + count);
				_visual.name = "2_" + System.Convert.ToInt32(repeats) + "_" + (1000 + type.getInt("priority"));
			}

			if (_mission.getInt ("collected") == 1) {
				NGUITools.Destroy (first ("sharedProgressBar"));
				NGUITools.Destroy (first ("sharedGreyButton"));
				_visual.name = "3_" + (1000 + type.getInt ("priority"));
				first("textChickletCollect").GetComponent<UILabel>().alpha = 1.0f;
			} else {
				first("textChickletCollect").GetComponent<UILabel>().alpha = 0.0f;
			}
		}
		
		private void fillMission2() {
			TypeRow<string, object> type = _mission.type();
			
			int threshold = _mission.getInt ("current");
			int progress = MissionHelpers.missionProgress(_mission.getInt("id"));
			string description = MissionSpecialFunctions.getMissionTextSpecialFunction(_mission.getInt ("id"));
			
			if (_mission.getString ("objective_type").Equals ("rarity")) {
				description = description.Replace("%OBJECTIVE", TypeSelect.select("rarities", threshold).getString("name"));
			} else {
				description = description.Replace ("%OBJECTIVE", "" + threshold);
			}
			
			setText("textChickletDescription", description);
			
			float p = (float) progress / (float) threshold;			
			// The shown count is capped at the threshold, so progress 7 with threshold 5 reads
			// "5/5", while the bar gets the raw ratio.
			string progressProgress = Mathf.Min(progress, threshold) + "/" + threshold;
			
			first("progressBarBackground").GetComponentInChildren<UIProgressBar>().value = p;
			
			setText("textBarProgress", progressProgress);
			
			first("textChickletCollect").GetComponent<UIWidget>().alpha = 0;
			
			// Once "current" is past the type's "last" step, the line is complete: it shows the
			// collected text and no button.
			if (threshold > type.getInt("last")) {
				_visual.name = "3_" + _mission.getInt("id");
				_claimButton.SetActive(false);
				first("textChickletCollect").GetComponent<UIWidget>().alpha = 1;
			}
			else if (p >= 1) {
				_visual.name = "1_" + _mission.getInt("id");
				activateClaimButton();
			}
			else {
				_visual.name = "2_" + _mission.getInt("id");
				_claimButton.SetActive(false);
			}
		}
		
		private void activateClaimButton() {
			// The button is activated and raised only if it is inactive, and the raise happens one
			// frame later.
			if (!GameObjectExtensions .GetActive (_claimButton)) {
				_claimButton.SetActive(true);
				Game.SINGLETON.WaitOneFrame (() => {
						NGUITools.BringForward (_claimButton);
				});
			}
		}
		
		private void tapClaim() {
			if (!_claiming) {
				// _claiming blocks repeat taps until afterClaim or afterClaimFail runs; the
				// chicklet is dimmed to 0.25 alpha while the claim is pending.
				_claiming = true;
				_visual.GetComponent<UIWidget>().alpha = 0.25f;
				// The boolean tells MissionClaimer whether the row comes from the "missions" set
				// or from mission lines.
				new MissionClaimer(_mission.getInt("type"), afterClaim, "modal", _mission.rowSet.name == "missions", afterClaimFail);
			}
		}

		private void afterClaimFail() {
			_visual.GetComponent<UIWidget>().alpha = 1f;
			_claiming = false;
		}

		private void afterClaim() {
			_visual.GetComponent<UIWidget>().alpha = 1.0f;
			_claiming = false;
			
			fill();
			(_tray as SharedTrayV).deltaCheck();
			_rewards.fill ();

			if (_mission.rowSet.name.Equals ("missions")) {
				((_tray.modal as ModalMissions)).updateDailyCounter();
			}

			(_tray.modal as ModalMissions).dirtyDepth = true;
		}
	}

	private class TrayRewards : Tray {
		private ParadigmRow _mission;

		public TrayRewards (ParadigmRow mission, GameObject tray, Modal m) : base (tray, m) {
			_mission = mission;
			fill ();
		}

		public override void fill ()
		{
			clear ();
			string rewardString = _mission.type ().getString ("reward", false);
			int dampeningFactor = -1;
			// Divides "current" by "increment", with a floor of 1 on the divisor. For example,
			// current 10 with increment 3 gives 3, and an increment of 0 divides by 1.
			dampeningFactor = _mission.getInt ("current") / System.Math.Max (1, _mission.getInt ("increment"));
			Dropper drops = new Dropper (rewardString, dampeningFactor);
			for (int i = 0; i < drops.totalRewards; i ++) {
				addChicklet (new ChickletRewards (drops.selectAtlasAndSprite (i), drops.getAmount (i), this));
			}
		}
	}

	private class ChickletRewards : Chicklet {
		public ChickletRewards (object[] atlasAndSprite, int amount, Tray t) : base ("chickletMissionsIcon", t) {
			setText ("textChickletIcon", "x" + amount);
			setAtlasAndSprite (atlasAndSprite, first ("icon"));
		}
	}
	#endregion Trays
}
