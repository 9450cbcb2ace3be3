/*
 * Runs the VIP modal, with a Status tab (current benefits and one daily package per tier) and a
 * Reward tab (each tier's points threshold and the benefits it unlocks). Static helpers compute
 * benefit text and whether a tier's daily package can be claimed today; the package chicklets and
 * the package counter both rely on them. While the modal is open, a ticking timer refreshes the
 * package countdown whenever the Status container is active. Infusing sends the player's whole
 * balance of currency 57 to the server through VipPointInfuse. That class animates the points bar,
 * plays an effect when a level is reached, and then calls back so the modal refills its trays and
 * areas.
 */
using System;
using System.Linq;
using UnityEngine;

public class ModalVip : Modal
{
	enum Tab
	{
		Status,
		Reward
	}

	private Tab _currentTab;
	private UILabel _textModalTitle;
	private UILabel _level;
	private UILabel _textBarPoints;
	private UILabel _vipTimer;
	private UILabel _pointCount;
	private UILabel _textPackageTimer;
	private TrayVIPStatus _trayVIPStatus;
	private TrayPackages _trayPackages;
	private TrayRewards _trayRewards;
	private GameObject _tabStatus;
	private GameObject _tabReward;
	private GameObject _contStatus;
	private GameObject _contReward;
	private GameObject _countExtend;
	private GameObject _countInfuse;
	private GameObject _countPackage;
	/// <summary>
	/// Created in open and disposed in close, so close expects open to have run first.
	/// </summary>
	private TickingTimer _timer;
	private bool _firstFill = true;

	public ModalVip ()
	{
		createVisual ();
		fill ();
	}

	/// <summary>
	/// Evaluates the benefit's impact formula at the given level and formats it by "format": "time"
	/// gives human-readable time, "percent" appends "%", anything else keeps the plain number. The
	/// result replaces "%IMPACT1" in the description, so an impact of 10 in percent format reads
	/// "10%".
	/// </summary>
	public static string impactDescription (int benefitId, int level)
	{
		TypeRow<string, object> benefit = TypeSelect.select ("vip_benefits", benefitId);
		string description = benefit.getString ("description", true);
		float impact = Functions.run (benefit.getString ("impact_func1", false), level);
		string format = benefit.getString ("format", false);
		string impactText = impact.ToString ();

		if (format == "time")
			impactText = Helpers.TimeToHuman (impactText);
		else if (format == "percent")
			impactText += "%";

		return description.Replace ("%IMPACT1", impactText);
	}

	/// <summary>
	/// Counts every VIP tier whose daily package is open now; it does not look at whether VIP time
	/// is active.
	/// </summary>
	public static int rewardTiersAvailable
	{
		get
		{
			int count = 0;

			foreach (TypeRow<string, object> vip in TypeSelect.select("vips")) {
				if (canClaimDaily (vip.getInt ("id")))
					count++;
			}

			return count;
		}
	}

	/// <summary>
	/// A tier is claimable only when the player's VIP level reaches it and it has not been claimed
	/// on the current day.
	/// </summary>
	public static bool canClaimDaily (int tier)
	{
		if (Game.ME.vip >= tier)
			return !hasClaimedToday (tier);

		return false;
	}

	public static bool hasClaimedToday (int tier)
	{
		// A missing claim row means the tier has never been claimed.
		ParadigmRow claim = Game.ME ["vips"] [tier];

		if (claim == null)
			return false;

		// Both times become whole day indices (seconds / 86400, floored): a last_claim of 172800
		// and a server time of 250000 both give day 2, so the tier counts as claimed.
		int lastClaimDay = Mathf.FloorToInt (claim.getFloat ("last_claim") / 86400f);
		int today = Mathf.FloorToInt (Convert.ToSingle (ServerTime.get ()) / 86400f);

		return lastClaimDay >= today;
	}

	public override void open ()
	{
		base.open ();

		_timer = new TickingTimer (1, 0, null, tick);
	}

	public override void close ()
	{
		_timer.dispose ();
		_timer = null;

		base.close ();
	}

	private void fill ()
	{
		// The first fill caches labels, wires buttons and builds the trays; later fills only
		// refresh them.
		if (_firstFill) {
			_textModalTitle = first ("textModalTitle").GetComponent <UILabel> ();
			_level = first ("level").GetComponent <UILabel> ();
			_textBarPoints = first ("textBarPoints").GetComponent <UILabel> ();
			_vipTimer = first ("vipTimer").GetComponent <UILabel> ();
			_pointCount = first ("pointCount").GetComponent <UILabel> ();
			_textPackageTimer = first ("textPackageTimer").GetComponent <UILabel> ();

			setButton (tapTimerPlus, null, "timerPlus");
			setButton (tapInfuseButton, null, "infuseButton");
			setButton (tapTapStatus, null, "tabStatus");
			setButton (tapTapRewards, null, "tabRewards");

			_trayVIPStatus = new TrayVIPStatus (first ("trayVIPStatus"), this);
			_trayPackages = new TrayPackages (first ("trayPackages"), this);
			_trayRewards = new TrayRewards (first ("trayRewards"), this);

			_tabStatus = first ("tabStatus");
			_tabReward = first ("tabRewards");
			_contStatus = first ("contStatus");
			_contReward = first ("contRewards");
			_countExtend = first ("timerPlusCounter");
			_countInfuse = first ("infusePlusCounter");
			_countPackage = first ("packageCounter");
		}

		_trayVIPStatus.fill ();
		_trayPackages.fill ();
		_trayRewards.fill ();

		updateVipLevelArea ();
		updateInfuseArea ();
		updatePackageDeliveryArea ();

		// Status is the starting tab.
		if (_firstFill)
			tapTapStatus ();

		_firstFill = false;
	}

	private void tick ()
	{
		if (_contStatus.GetActive ())
			updatePackageDeliveryArea ();
	}

	private void tapTimerPlus ()
	{
		// vip_until is captured before the extend modal opens, so vipExtendClosed can tell whether
		// it grew.
		int beforeEnd = Convert.ToInt32 (Game.ME.val ("vip_until"));

		ModalVipExtend m = Game.CONTROLLER.modalLauncher.vipExtend ();
		m.CLOSE += (object sender, EventArgs e) => {
			vipExtendClosed (beforeEnd);
		};
	}

	private void tapInfuseButton ()
	{
		// With no points of currency 57 a message is shown; otherwise the counter is hidden and
		// the infuse starts, calling afterInfuse when done.
		if (Game.ME.currency (57) == 0) {
			Game.CONTROLLER.modalLauncher.basicMessage (Stringuistics.get ("ModalVip", "no_free_points"));
		} else {
			_countInfuse.GetComponent <UIWidget> ().alpha = 0;

			VipPointInfuse vip = new VipPointInfuse (this, afterInfuse);
		}
	}

	/// <summary>
	/// The VIP level may have changed, so every tray that depends on it is rebuilt.
	/// </summary>
	private void afterInfuse ()
	{
		_trayPackages.fill ();
		_trayRewards.fill ();
		_trayVIPStatus.fill ();

		updateVipLevelArea ();
		updateInfuseArea ();
	}

	private void tapTapStatus ()
	{
		setTab (Tab.Status);
	}

	private void tapTapRewards ()
	{
		setTab (Tab.Reward);
	}

	private void vipExtendClosed (int beforeEnd)
	{
		int afterEnd = Convert.ToInt32 (Game.ME.val ("vip_until"));

		if (afterEnd > beforeEnd) {
			// Only a real extension animates the timer, counting up from 0 to the new time left.
			new LabelNumericTween (_vipTimer, 0, Game.ME.vipTimeLeft, s => Helpers.TimeToHuman (s));

			_countExtend.GetComponent <UIWidget> ().alpha = UIVipDisplay.counterExtendVIP ? 1 : 0;
			_trayPackages.updateClaimButtons ();
		}
	}

	public void bounceVipIcon ()
	{
		first ("vipIcon").GetComponent <TweenScale> ().ResetToBeginning ();
		first ("vipIcon").GetComponent <TweenScale> ().PlayForward ();
	}

	/// <summary>
	/// Highlights the chosen tab, shows only its container, and brings that container forward one
	/// frame later.
	/// </summary>
	private void setTab (Tab t)
	{
		_currentTab = t;

		_tabStatus.GetComponentInChildren <UIButton> ().normalSprite = (_currentTab == Tab.Status ? "tabDarkBlue" : "tabMedBlue");
		_tabReward.GetComponentInChildren <UIButton> ().normalSprite = (_currentTab == Tab.Reward ? "tabDarkBlue" : "tabMedBlue");

		_contStatus.SetActive (_currentTab == Tab.Status);
		_contReward.SetActive (_currentTab == Tab.Reward);

		GameObject cont = null;

		if (_currentTab == Tab.Reward)
			cont = _contReward;

		if (_currentTab == Tab.Status)
			cont = _contStatus;

		fixSubPanels ();

		Game.SINGLETON.WaitOneFrame (delegate {
			NGUITools.BringForward (cont);
		});
	}

	/// <summary>
	/// -1 means the player's current level; doneLevel passes the level just reached with updateBar
	/// false, because the infuse tween drives the bar. At the top tier the bar is full and only raw
	/// points show. Otherwise, with thresholds 100 and 300 and 200 points, the text reads "200/300"
	/// and the bar 0.5.
	/// </summary>
	private void updateVipLevelArea (int useVipLevel = -1, bool updateBar = true)
	{
		if (useVipLevel == -1)
			useVipLevel = Game.ME.vip;

		_countExtend.GetComponent <UIWidget> ().alpha = UIVipDisplay.counterExtendVIP ? 1 : 0;

		TypeRow<string, object> rarity = TypeSelect.select ("rarities", TypeSelect.select ("vips", useVipLevel).getInt ("rarity"));

		setImage ("vipIcon", rarity.getString ("tier", false), null, false);
		_level.text = useVipLevel.ToString ();

		int timeLeft = Game.ME.vipTimeLeft;

		_vipTimer.text = (timeLeft <= 0 ? Stringuistics.get ("ModalVip", "status_not_active") : Helpers.TimeToHuman (timeLeft));

		TypeRow<string, object> currentVip = TypeSelect.select ("vips", useVipLevel);
		TypeRow<string, object> nextVip = TypeSelect.select ("vips", useVipLevel + 1);

		if (nextVip == null) {
			if (updateBar)
				first ("barPoints").GetComponentInChildren <UIProgressBar> ().value = 1;

			_textBarPoints.text = Game.ME.currency (58) + "";
		} else {
			_textBarPoints.text = Math.Min (Game.ME.currency (58), nextVip.getInt ("points")) + "/" + nextVip.getInt ("points");
			float barValue = (float)(Game.ME.currency (58) - currentVip.getInt ("points")) / (float)(nextVip.getInt ("points") - currentVip.getInt ("points"));

			if (updateBar)
				first ("barPoints").GetComponentInChildren <UIProgressBar> ().value = barValue;
		}
	}

	private void updateInfuseArea ()
	{
		_pointCount.text = Game.ME.currency (57) + "";

		bool canInfuse = (Game.ME.currency (57) > 0);
		_countInfuse.GetComponent <UIWidget> ().alpha = canInfuse ? 1 : 0;
		first ("infuseButton").GetComponentInChildren <TweenScale> ().enabled = canInfuse;
	}

	/// <summary>
	/// Counts down to the end of the day; the package counter shows only while VIP time is active
	/// and some tier is claimable.
	/// </summary>
	private void updatePackageDeliveryArea ()
	{
		_textPackageTimer.text = Stringuistics.get ("ModalVip", "package_delivery", Helpers.TimeToHuman (Helpers.timeToEndOfDay));

		int rewardsAvailable = 0;

		if (Game.ME.vipTimeLeft > 0)
			rewardsAvailable += rewardTiersAvailable;

		if (rewardsAvailable == 0) {
			_countPackage.GetComponent <UIWidget> ().alpha = 0;
		} else {
			_countPackage.GetComponent <UIWidget> ().alpha = 1;
			_countPackage.GetComponentInChildren <UILabel> ().text = rewardsAvailable.ToString ();
		}
	}

	/// <summary>
	/// Lists the benefits unlocked at the player's current VIP level.
	/// </summary>
	private class TrayVIPStatus : Tray
	{
		public TrayVIPStatus (GameObject tray, Modal m) : base (tray, m)
		{
		}

		public override void fill ()
		{
			base.fill ();
			clear ();

			foreach (TypeRow<string, object> benefit in TypeSelect.select("vip_benefits")) {
				if (benefit.getInt ("vip_level") > Game.ME.vip)
					continue;

				addChicklet (new ChickletVIPStatus (benefit, this));
			}

			afterFill ();
		}
	}

	private class ChickletVIPStatus : Chicklet
	{
		private TypeRow<string, object> _benefit;

		public ChickletVIPStatus (TypeRow<string, object> benefit, Tray t) : base ("chickletVIPStatus", t)
		{
			_benefit = benefit;
			fill ();
		}

		private void fill ()
		{
			// An empty icon name leaves the prefab's image in place.
			if (_benefit.getString ("icon", false) != String.Empty)
				setImage ("icon", _benefit.getString ("icon", false));

			setText ("textModalRef", description);
		}

		private string description
		{
			get
			{
				return ModalVip.impactDescription (_benefit.getInt ("id"), Game.ME.vip);
			}
		}
	}

	/// <summary>
	/// Builds one package chicklet for every VIP tier, reached or not.
	/// </summary>
	private class TrayPackages : Tray
	{
		public TrayPackages (GameObject tray, Modal m) : base (tray, m)
		{
		}

		public override void fill ()
		{
			base.fill ();
			clear ();

			foreach (TypeRow<string, object> vip in TypeSelect.select("vips")) {
				addChicklet (new ChickletPackages (vip, this));
			}

			afterFill ();
		}

		public void updateClaimButtons ()
		{
			// Every chicklet here is a ChickletPackages, as fill adds no other kind.
			foreach (ChickletPackages vip in _chicklets) {
				vip.updateClaimButton ();
			}
		}
	}

	private class ChickletPackages : Chicklet
	{
		private TypeRow<string, object> _vip;
		private TypeRow<string, object> _rarity;
		private GameObject _button;
		private bool _claiming;

		public ChickletPackages (TypeRow<string, object> vip, Tray t) : base ("chickletVIPPackages", t)
		{
			_vip = vip;
			_rarity = TypeSelect.select ("rarities", _vip.getInt ("rarity"));

			_button = first ("buttonClaim");

			setButton (tapClaim, null, "buttonClaim");
			setButton (tapYeeaahh, null, "buttonWhat");

			fill ();
		}

		public void updateClaimButton ()
		{
			bool btnVis = canClaim;

			// Changes visibility only when it differs, and brings the shown button forward a frame
			// later.
			if (_button.GetActive () != btnVis) {
				_button.SetActive (btnVis);

				if (btnVis) {
					Game.SINGLETON.WaitOneFrame (delegate {
						NGUITools.BringForward (_button);
					});
				}
			}
		}

		private bool canClaim
		{
			get
			{
				int vip = _vip.getInt ("id");
				// Adds the active-VIP-time condition on top of canClaimDaily.
				return (vip <= Game.ME.vip && !hasClaimedToday (vip) && Game.ME.vipTimeLeft > 0);
			}
		}

		private void fill ()
		{
			int vip = _vip.getInt ("id");

			// Each state names the object with a prefix and the tier padded to two digits, so tier
			// 7 not yet reached becomes "2_07" and such names compare in tier order as strings.
			if (vip > Game.ME.vip) {
				setText ("status", Stringuistics.get ("ModalVip", "not_reached"));
				_visual.GetComponent <UIWidget> ().alpha = 0.75f;
				_visual.name = "2_" + vip.ToString ().PadLeft (2, '0');
				_button.SetActive (false);
			} else if (hasClaimedToday (vip)) {
				setText ("status", Stringuistics.get ("ModalVip", "claimed"));
				_visual.name = "3_" + vip.ToString ().PadLeft (2, '0');
				_button.SetActive (false);
			} else if (Game.ME.vipTimeLeft <= 0) {
				setText ("status", Stringuistics.get ("ModalVip", "activation_required"));
				_visual.name = "1_" + vip.ToString ().PadLeft (2, '0');
				_button.SetActive (false);
			} else {
				setText ("status", Stringuistics.get ("ModalVip", "ready"));
				_visual.name = "1_" + vip.ToString ().PadLeft (2, '0');
				_button.SetActive (true);
			}

			// Recomputes visibility with canClaim after the state branch set it.
			updateClaimButton ();

			setText ("textChickletTitle", _vip.getString ("reward_name", true));

			setImage ("background", _rarity.getString ("frame", false));
			setImage ("chest", "chest" + _rarity.getString ("id", false));
		}

		private void tapClaim ()
		{
			// _claiming blocks repeated taps until the server replies; the chicklet is dimmed
			// while waiting.
			if (!_claiming && canClaim) {
				_claiming = true;
				_visual.GetComponent <UIWidget> ().alpha = 0.5f;

				Game.CONTROLLER.server.VipDailyClaim (_vip.getInt ("id"), afterClaim);
			}
		}

		private void tapYeeaahh ()
		{
			Game.CONTROLLER.modalLauncher.itemsChest (_vip.getString ("daily_reward", false));
		}

		/// <summary>
		/// Processes the received items, undims, refreshes the state, then re-sorts the tray since
		/// the name may have changed.
		/// </summary>
		private void afterClaim (ServerRequest s)
		{
			new ItemsReceivedSyncronous (s);

			_claiming = false;
			_visual.GetComponent <UIWidget> ().alpha = 1f;
			fill ();

			_tray.resortChicklets ();
		}
	}

	/// <summary>
	/// Builds one reward chicklet for every VIP tier.
	/// </summary>
	private class TrayRewards : Tray
	{
		public TrayRewards (GameObject tray, Modal m) : base (tray, m)
		{
		}

		public override void fill ()
		{
			base.fill ();
			clear ();

			foreach (TypeRow<string, object> vip in TypeSelect.select("vips")) {
				addChicklet (new ChickletRewards (vip, this));
			}

			afterFill ();
		}
	}

	private class ChickletRewards : Chicklet
	{
		private TypeRow<string, object> _vip;
		private TypeRow<string, object> _rarity;
		private TrayRewardFeature _trayReward;

		public ChickletRewards (TypeRow<string, object> vip, Tray t) : base ("chickletVIPRewards", t)
		{
			_vip = vip;
			_rarity = TypeSelect.select ("rarities", _vip.getInt ("rarity"));

			// Each reward chicklet holds its own nested tray listing that tier's benefits,
			// declared collidable on the outer tray.
			_trayReward = new TrayRewardFeature (_vip, first ("traySources"), _tray.modal);
			_tray.declareCollidable (first ("traySources"));

			fill ();
		}

		private void fill ()
		{
			setImage ("iconVipStatus", _rarity.getString ("tier", false));

			setText ("textChickletTitle", _vip.getString ("name", true));
			setText ("textVipStatus", _vip.getInt ("id").ToString ());
			setText ("pointCount", _vip.getInt ("points").ToString ());
			setImage ("background", _rarity.getString ("frame", false));

			// Tiers the player has not reached are half transparent and show the inset star.
			bool vipReached = (_vip.getInt ("id") <= Game.ME.vip);
			first ("background").GetComponent <UIWidget> ().alpha = vipReached ? 1 : 0.5f;
			setImage ("star", vipReached ? "starSmall" : "starInset");

			_trayReward.fill ();

		}
	}

	private class TrayRewardFeature : Tray
	{
		private TypeRow<string, object> _vip;

		public TrayRewardFeature (TypeRow<string, object> vip, GameObject tray, Modal m) : base (tray, m)
		{
			_vip = vip;
		}

		/// <summary>
		/// Lists the benefits unlocked at this tier, with impacts computed at the tier's level.
		/// </summary>
		public override void fill ()
		{
			base.fill ();
			clear ();

			foreach (TypeRow<string, object> benefit in TypeSelect.select("vip_benefits")) {
				if (benefit.getInt ("vip_level") > _vip.getInt ("id"))
					continue;

				addChicklet (new ChickletRewardFeature (benefit, _vip.getInt ("id"), this));
			}

			afterFill ();
		}
	}

	private class ChickletRewardFeature : Chicklet
	{
		private TypeRow<string, object> _benefit;
		private int _vipLevel;

		public ChickletRewardFeature (TypeRow<string, object> benefit, int vipLevel, Tray t) : base ("chickletVIPRewardsFeatures", t)
		{
			_benefit = benefit;
			_vipLevel = vipLevel;
			fill ();
		}

		private void fill ()
		{
			if (_benefit.getString ("icon", false) != String.Empty)
				setImage ("icon", _benefit.getString ("icon", false));

			setText ("textModalRef", description);
		}

		private string description
		{
			get
			{
				return ModalVip.impactDescription (_benefit.getInt ("id"), _vipLevel);
			}
		}
	}

	/// <summary>
	/// Records the VIP level and bar progress before sending points, so the bar can tween from the
	/// old state to the new one.
	/// </summary>
	private class VipPointInfuse
	{
		private int _preLevel;
		private float _preProgress;
		private ModalVip _modal;
		private Action _callback;

		public VipPointInfuse (ModalVip modal, Action callback)
		{
			_modal = modal;
			_callback = callback;

			_preLevel = Game.ME.vip;
			_preProgress = getProgress ();

			// Sends the whole balance of currency 57; both the reply and the alternate callback
			// lead to afterInfuse.
			Game.CONTROLLER.server.VipAddPoints (Game.ME.currency (57), afterInfuse, afterInfuseAlt);

			// The points label counts down to 0 at once, without waiting for the server.
			new LabelNumericTween (_modal._pointCount, Game.ME.currency (57), 0);
		}

		private void afterInfuseAlt ()
		{
			afterInfuse ();
		}

		private void afterInfuse (ServerRequest s = null)
		{
			int postLevel = Game.ME.vip;
			float postProgress = getProgress ();

			// Tweens the points bar from the saved progress to the new one across the level
			// change, calling doneLevel with a level and doneInfuse at the end.
			new ProgressBarTween (_modal.first ("barPoints").GetComponentInChildren <UIProgressBar> (), _preProgress, postProgress, doneInfuse, _preLevel, postLevel, doneLevel);
		}

		private void doneInfuse ()
		{
			_callback ();
		}

		private void doneLevel (int level)
		{
			// Adds the level-up particles under "UI Root" and destroys them after a delay of 2.
			GameObject original = Helpers.resourceLoad ("etc/vipUp");
			GameObject toAttach = GameObject.Find ("UI Root");

			GameObject particles = NGUITools.AddChild (toAttach, original);
			Helpers.fixUIParticles (particles);

			Game.SINGLETON.DelayedCallback (delegate {
				NGUITools.Destroy (particles);
			}, 2);

			_modal.bounceVipIcon ();
			// updateBar is false so the running tween keeps control of the bar.
			_modal.updateVipLevelArea (level, false);
		}

		/// <summary>
		/// Same fraction as updateVipLevelArea: points above the current tier's threshold over the
		/// gap to the next; 1 at the top tier.
		/// </summary>
		private float getProgress ()
		{
			TypeRow<string, object> currentVip = TypeSelect.select ("vips", Game.ME.vip);
			TypeRow<string, object> nextVip = TypeSelect.select ("vips", Game.ME.vip + 1);

			return (nextVip == null ? 1 : (float)(Game.ME.currency (58) - currentVip.getInt ("points")) / (float)(nextVip.getInt ("points") - currentVip.getInt ("points")));
		}
	}
}
