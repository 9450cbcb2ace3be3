/*
 * Shows the alliance's committed ore sources in five rarity tabs, totals what they will pay out,
 * and lets the player add a source, boost or extend others' sources, and claim salvage. The
 * constructor builds the visual and runs fill once; open starts a ticker that refreshes the claim
 * area, and close disposes that ticker and both trays. Almost every part reads the shared rows in
 * Game.ME.alliance["capital_ore_sources"]. A row counts as active when its state is "commited" and
 * commit_time + duration is still later than ServerTime.get(). Server replies for claim, boost,
 * extend and currency sync call back into these methods to redraw the view.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Holoville.HOTween;

public class ModalSalvageProcessor : Modal {
	public delegate void ProcessorActivated();
	/// <summary>
	/// Raised from afterAddClosed, only when the add modal closes and the player then owns a
	/// committed source.
	/// </summary>
	public static event ProcessorActivated PROCESSOR_ACTIVATED;

	/// <summary>
	/// Counts active sources for the whole alliance, and is 0 when there is no alliance. For
	/// example, commit_time 1000 and duration 600 leave 100 seconds at server time 1500, so the row
	/// counts; at 1600 the result is clamped to 0 and it does not.
	/// </summary>
	public static int activeSources {
		get {
			int active = 0;
			if(Game.ME.alliance == null) {
				return active;
			}
			foreach(ParadigmRow source in Game.ME.alliance["capital_ore_sources"]) {
				if(source.getString("state") == "commited") {
					int timeLeft = Math.Max(0, source.getInt("commit_time") + source.getInt("duration") - ServerTime.get());
					if(timeLeft > 0) {
						active++;
					}
				}
			}
			return active;
		}
	}
	/// <summary>
	/// The add-button dot shows only while the player holds some ore-source currency but has no
	/// running source of their own.
	/// </summary>
	public static bool hasActivateDot {
		get {
			return hasSourceCurrency && !hasActiveSource;
		}
	}

	/// <summary>
	/// Applies the same active test as activeSources, limited to rows whose userid is the player's
	/// id, and returns on the first match.
	/// </summary>
	public static bool hasActiveSource {
		get {
			if(Game.ME.alliance == null) {
				return false;
			}
			foreach(ParadigmRow source in Game.ME.alliance["capital_ore_sources"]) {
				if(source.getString("userid") == Game.ME.id && source.getString("state") == "commited") {
					int timeLeft = Math.Max(0, source.getInt("commit_time") + source.getInt("duration") - ServerTime.get());
					if(timeLeft > 0) {
						return true;
					}
				}
			}
			return false;
		}
	}

	/// <summary>
	/// Checks every configured ore-source type and is true if the player holds a positive amount of
	/// any type's currency. It does not read the alliance at all.
	/// </summary>
	public static bool hasSourceCurrency {
		get {
			foreach(TypeRow<string, object> source in TypeSelect.select("capital_ore_sources")) {
				if(Game.ME.currency(source.getInt("currency")) > 0) {
					return true;
				}
			}
			return false;
		}
	}

	private UILabel _noSources;
	private UILabel _textModalTitle;
	private UILabel _number;
	private UILabel _textClaimTimer;
	private UILabel _textTotalSalvage;
	private UILabel _claimTimer;
	
	TraySources _traySources;
	PayoutTrayTotal _payoutTrayTotal;
	private UIWidget _addDot;
	private bool _salvaging;
	/// <summary>
	/// Guards the one-time lookups, button bindings and tray creation in fill; fill clears it at
	/// its end.
	/// </summary>
	private bool _firstFill = true;
	private TickingTimer _ticker;
	private TweenScale _claimTween;
	/// <summary>
	/// Set while a CurrencySyncs request is pending so the per-second refresh does not send
	/// another; the reply clears it.
	/// </summary>
	private bool _currencySync;

	/// <summary>
	/// Selected rarity, 1 to 5 in the order of the five tab buttons.
	/// </summary>
	private int _tab = 1;
	
	// LIFECYCLE
	public ModalSalvageProcessor() {
		// createVisual has to run first because fill finds every child through first().
		createVisual();
		fill();
	}
	
	public override void open() {
		base.open();
		// The timer made here drives updateSalvageArea while the modal is open; close disposes it
		// together with both trays.
		_ticker = new TickingTimer(1, 0, null, updateSalvageArea);
	}
	
	public override void close() {
		base.close();
		_ticker.dispose();
		_traySources.dispose();
		_payoutTrayTotal.dispose();
	}
	
	// UTIL
	private void fill() {
		// The first pass caches labels, binds buttons, builds the trays, sends
		// CapitalOreSourceClear and picks a starting tab. Later passes only refresh the trays,
		// dot, tabs, counters and claim area.
		if(_firstFill) {
			_addDot = first("counter", first("buttonAdd")).GetComponentInChildren<UIWidget>();
			_noSources = first("noSources").GetComponent<UILabel>();
			_textModalTitle = first("textModalTitle").GetComponent<UILabel>();
			_number = first("number").GetComponent<UILabel>();
			_textTotalSalvage = first("textTotalSalvage").GetComponent<UILabel>();
			_claimTimer = first("claimTimer").GetComponent<UILabel>();

			setButton(tapTab_common, null, "tab_common");
			setButton(tapTab_rare, null, "tab_rare");
			setButton(tapTab_epic, null, "tab_epic");
			setButton(tapTab_legendary, null, "tab_legendary");
			setButton(tapTab_immortal, null, "tab_immortal");
			setButton(tapButtonAdd, null, "buttonAdd");
			setButton(tapClaimButton, null, "claimButton");
			_traySources = new TraySources(first("traySources"), this, _noSources);
			_payoutTrayTotal = new PayoutTrayTotal(first("payoutTrayTotal"), this);
		
			Game.CONTROLLER.server.CapitalOreSourceClear(null);
		
			// Runs before the first tray fill so the source tray opens on the highest rarity that
			// has an active source.
			autoTabSelect();

			_claimTween = first("claimTimer").GetComponentInChildren<TweenScale>();
		}
		
		_traySources.fill(_tab);
		_payoutTrayTotal.fill();
		updateAddButtonDot();
		updateActiveTabHighlight();
		updateTabCounters();
		updateSalvageArea();
		// fixSubPanels is put off one frame so it runs after the trays have added their chicklets.
		Game.SINGLETON.WaitOneFrame(fixSubPanels);
		_firstFill = false;
	}

	/// <summary>
	/// Called by a source chicklet after a boost reply, because a boost changes that source's
	/// payout multiplier.
	/// </summary>
	public void boostOccured() {
		_payoutTrayTotal.fill();
	}
	
	// CALLBACKS
	private void tapTab_common() {
		toTab(1);
	}
	
	private void tapTab_rare() {
		toTab(2);
	}
	
	private void tapTab_epic() {
		toTab(3);
	}
	
	private void tapTab_legendary() {
		toTab(4);
	}

	private void tapTab_immortal() {
		toTab(5);
	}

	private void tapButtonAdd() {
		// When the add modal closes, afterAddClosed checks whether the player now has a committed
		// source.
		Modal m = Game.CONTROLLER.modalLauncher.salvageRoll();
		m.CLOSE += delegate(object o, EventArgs e) {
			afterAddClosed();
		};
	}

	private void afterAddClosed() {
		// Both branches refill right away with the current tab. When the player owns a committed
		// source, the event fires and, one frame later, the view switches to the tab for that
		// source type's rarity.
		ParadigmRow oreSource = Game.ME.alliance["capital_ore_sources"].where("userid", Game.ME.id, "=").where("state", "commited", "=").first();
		if(oreSource != null) {
			if(PROCESSOR_ACTIVATED != null) {
				PROCESSOR_ACTIVATED();
			}
			Game.SINGLETON.WaitOneFrame(delegate() {
				toTab(oreSource.type().getInt("rarity"));
			});
			fill();
		}
		else {
			fill();
		}
	}

	private void tapClaimButton() {
		// _salvaging blocks repeated taps until afterSalvage runs. The pot of currency 55 is
		// checked before the count of active sources, so an empty pot gives its own message first.
		if(_salvaging) {
			return;
		}
		if(Game.ME.currency(55) <= 0) {
			Game.CONTROLLER.modalLauncher.basicMessage(Stringuistics.get("ModalSalvageProcessor", "no_salvage_available"));
			return;
		}
		else if(activeSources == 0) {
			Game.CONTROLLER.modalLauncher.basicMessage(Stringuistics.get("ModalSalvageProcessor", "no_salvage_module_available"));
			return;
		}

		_salvaging = true;

		// animate sets the payout tray's animation flag before the request is sent, so a
		// currency-55 update that arrives during the count-down does not rebuild the tray. The
		// button is hidden with alpha 0 until the reply comes back.
		_payoutTrayTotal.animate();
		Game.CONTROLLER.server.CapitalSalvage(afterSalvage);
		first("claimButton").GetComponent<UIWidget>().alpha = 0;
	}
	
	// ACTIONS
	private void toTab(int i) {
		// Switching tabs refills only the source tray; the payout totals and tab counters are not
		// recomputed here.
		_tab = i;
		updateActiveTabHighlight();
		_traySources.fill(_tab);
		Game.SINGLETON.WaitOneFrame(fixSubPanels);
	}
	
	void afterSalvage(ServerRequest s) {
		_salvaging = false;
		updateSalvageArea();
		first("claimButton").GetComponent<UIWidget>().alpha = 1;
	}
	
	/// <summary>
	/// The shown pot is forced to 0 when no source is active. That greys the button, hides its
	/// highlight and turns off the claim tween, even if currency 55 is still above zero.
	/// </summary>
	void updateSalvageArea() {
		int salvagePot = Game.ME.currency(55);
		int salvageCap = Game.ME.currency(56);

		GameObject claimButton = first("claimButton");
		if (activeSources == 0)
		{
				salvagePot = 0;
		}
		first("textButton", claimButton).GetComponentInChildren<UILabel>().text =  Stringuistics.get("ModalSalvageProcessor", "salvage", Convert.ToString(salvagePot), Convert.ToString(salvageCap));
		if(salvagePot == 0) {
			claimButton.GetComponentInChildren<UIButton>().normalSprite = "greyLongButtonUp";
			first("textButton", claimButton).GetComponentInChildren<UILabel>().color = Color.white;
			first("highlight", claimButton).GetComponentInChildren<UISprite>().alpha = 0;
		}
		else {
			claimButton.GetComponentInChildren<UIButton>().normalSprite = "orangeLongButtonUp";
			first("textButton", claimButton).GetComponentInChildren<UILabel>().color = Color.black;
			first("highlight", claimButton).GetComponentInChildren<UISprite>().alpha = 1;
		}
		
		// && binds tighter than ||, so the countdown is blanked when the pot has reached a nonzero
		// cap, or when no source is active.
		if(salvagePot >= salvageCap && salvageCap != 0 || (activeSources == 0)) {
			_claimTimer.text = string.Empty;
		} else {
			// The countdown is the freq of currency_syncs row 1 minus the time since currency 55's
			// last_sync. For example, freq 3600, last_sync 1000 and server time 1600 give 3000
			// seconds. When it reaches 0, or the cap is 0, one CurrencySyncs request is sent.
			ParadigmRow currency = Game.ME["currencies"][55];
			int lastSync = (currency != null) ? currency.getInt("last_sync") : 0;
			int timeIntoCycle = ServerTime.get() - lastSync;
			int timeToCycle = Math.Max(0, TypeSelect.select("currency_syncs", 1).getInt("freq") - timeIntoCycle);
			_claimTimer.text = "Salvage ready in: " + Helpers.TimeToHuman(timeToCycle, 2, false, true);
			if(timeToCycle == 0 || salvageCap == 0) {
				if(!_currencySync) {
					_currencySync = true;
					Game.CONTROLLER.server.CurrencySyncs(delegate(ServerRequest s) {
						_currencySync = false;
					});
				}
			}
		}
		_claimTween.enabled = salvagePot > 0;
	}
	
	void updateTabCounters()
	{
		// Row 0 is an empty placeholder so each rarity number indexes its own row directly. Two
		// active epic sources give the label "Epic (2)", and zero gives plain "Epic".
		string[][] groupS = new string[][] {
				new string[] {String.Empty, String.Empty},
				new string[] {"tab_common", "Common"},
				new string[] {"tab_rare", "Rare"},
				new string[] {"tab_epic", "Epic"},
				new string[] {"tab_legendary", "Legendary"},
				new string[] {"tab_immortal", "Immortal"}
		};
		for (int group = 1; group <= 5; group++)
		{
				int activeCnt = activeOfRarity(group);
				first(groupS[group][0]).GetComponentInChildren<UILabel>().text = groupS[group][1]  + (activeCnt == 0 ? String.Empty : " ("  + activeCnt + ")");
		}
	}

	/// <summary>
	/// Filters on the row's own "rarity" field and uses the same time test as activeSources.
	/// </summary>
	int activeOfRarity(int rarity)
	{
			int cnt = 0;
			foreach (ParadigmRow source in Game.ME.alliance["capital_ore_sources"])
			{

					if (source.getString("state") == "commited" && source.getInt("rarity") == rarity)
					{
							int timeLeft = Math.Max(0, source.getInt("commit_time") + source.getInt("duration") - ServerTime.get());
							if (timeLeft > 0)
							{
									cnt++;
							}
					}
			}
			return cnt;
	}

	/// <summary>
	/// _tab only moves upward and is compared after each change, so it ends at the highest active
	/// rarity. Starting from 1 with active rarities 3 and then 2, it becomes 3 and stays there.
	/// </summary>
	void autoTabSelect()
	{
			foreach(ParadigmRow source in Game.ME.alliance["capital_ore_sources"]) {
					if(source.getString("state") == "commited" && source.getInt("rarity") > _tab) {
							int timeLeft = Math.Max(0, source.getInt("commit_time") + source.getInt("duration") - ServerTime.get());
							if(timeLeft > 0) {
								_tab = source.getInt("rarity");
							}
					}
			}
	}

	/// <summary>
	/// The selected tab gets the tabDarkBlue sprite and every other tab gets tabMedBlue.
	/// </summary>
	private void updateActiveTabHighlight() {
		first("tab_common").GetComponentInChildren<UIButton>().normalSprite = (_tab == 1) ? "tabDarkBlue" : "tabMedBlue";
		first("tab_rare").GetComponentInChildren<UIButton>().normalSprite = (_tab == 2) ? "tabDarkBlue" : "tabMedBlue";
		first("tab_epic").GetComponentInChildren<UIButton>().normalSprite = (_tab == 3) ? "tabDarkBlue" : "tabMedBlue";
		first("tab_legendary").GetComponentInChildren<UIButton>().normalSprite = (_tab == 4) ? "tabDarkBlue" : "tabMedBlue";
		first("tab_immortal").GetComponentInChildren<UIButton>().normalSprite = (_tab == 5) ? "tabDarkBlue" : "tabMedBlue";
	}
	
	private void updateAddButtonDot() {
		_addDot.alpha = hasActivateDot ? 1 : 0;
	}

	// TRAYS
	private class TraySources : Tray {
		UILabel _noSources;
		public TraySources(GameObject tray, Modal m, UILabel noSources) : base(tray, m) {
			_noSources = noSources;
		}
		
		/// <summary>
		/// Lists committed rows whose rarity field equals the filter, without checking the
		/// remaining time. The noSources label appears only when no row matched.
		/// </summary>
		public void fill(int rarityFilter) {
			base.fill();
			clear();
			bool sourcesFound = false;
			foreach(ParadigmRow source in Game.ME.alliance["capital_ore_sources"].where("state", "commited", "=")) {
				if(source.getInt("rarity") != rarityFilter) {
					continue;
				}

				sourcesFound = true;
				addChicklet(new ChickletSources(source, this));
			}
			_noSources.alpha = (sourcesFound) ? 0 : 1;
			afterFill();
		}
	}
	
	// CHICKLETS
	private class ChickletSources : Chicklet {
		/// <summary>
		/// Makes sure the extend and boost buttons are bound only on the first fill, not again when
		/// extend calls fill.
		/// </summary>
		private bool _firstFill = true;
		private ParadigmRow _source;
		private BodyDropsTray _dropTray;
		private int _nextBoost;
		
		public ChickletSources(ParadigmRow source, Tray t) : base("chickletSalvageProcessor", t) {
			_source = source;
			_dropTray = new BodyDropsTray(first("payoutTray"), tray.modal);
			fill();
		}
		void fill() {
			if(_firstFill) {
				setButton(tapExtend, null, "buttonExtend");
				setButton(tapBoost, null, "buttonBoost");
			}
			// Background, title and icon come from the row's type rarity and currency, while the
			// time text uses the clamped timeLeft.
			setImage("background", TypeSelect.select("rarities", _source.type().getInt("rarity")).getString("frame"));
			setText("title", TypeSelect.select("currencies", _source.type().getInt("currency")).getString("name", true));
			setText("creator", Stringuistics.get("ModalSalvageProcessor", "provided_by", ((Game.MODEL.get(_source.getString("userid"), "user")) as User).name));
			setText("timeLeft", Stringuistics.get("ModalSalvageProcessor", "time_left", Helpers.TimeToHuman(timeLeft, 2, false, true)));
			setImage("moduleIcon", TypeSelect.select("currencies", _source.type().getInt("currency")).getString("icon"));
			
			_dropTray.fill(_source);
			updateBoosts();
			_firstFill = false;
		}

		void updateBoosts() {
			// boosts holds comma-separated user ids; an empty string or "0" means no boosts.
			string[] boosts = new string[0];
			if(_source.getString("boosts") != String.Empty && _source.getString("boosts") != "0") {
				boosts = _source.getString("boosts").Split(",".ToCharArray());
			}

			// All five bar segments are reset first, then one is filled per booster. After the
			// loop, _nextBoost is the first free segment, which meInNext uses.
			for(int i = 0; i < 5; i++) {
				first("barSegment" + i).GetComponentInChildren<UIProgressBar>().value = 0.01f;
				first("progressBarForeground", first("barSegment" + i)).GetComponent<UIWidget>().alpha = 0;
				first("name" + i).GetComponentInChildren<UILabel>().text = string.Empty;
			}

			bool inThere = false;
			_nextBoost = 0;
			foreach(string userid in boosts) {
				if(userid == Game.ME.id) {
					inThere = true;
				}
				User user = (Game.MODEL.get(userid, "user")) as User;
				first("barSegment" + _nextBoost).GetComponentInChildren<UIProgressBar>().value = 1;
				first("progressBarForeground", first("barSegment" + _nextBoost)).GetComponent<UIWidget>().alpha = 1;
				first("name" + _nextBoost).GetComponentInChildren<UILabel>().text = user.nameOnly;
				_nextBoost++;
			}
			// The boost button is removed when the player has already boosted, owns the source, or
			// five boosts are already in.
			if(inThere || _source.getString("userid") == Game.ME.id || boosts.Length >= 5) {
				hideBoostButton();
			}
		}

		int timeLeft {
			get {
				return Math.Max(0, _source.getInt("commit_time") + _source.getInt("duration") - ServerTime.get());
			}
		}
		
		private void tapExtend() {
			// fill is passed both inside the reply delegate and as the second callback, so the
			// chicklet redraws through either path.
			Game.CONTROLLER.server.CapitalOreSourceExtend(_source, delegate(ServerRequest s) {
				fill();
			}, fill);
		}

		private void tapBoost() {
			// Totals the player's holdings across all ore-source currencies. worst becomes the
			// first currency, in configured order, with a positive amount; that is the one offered
			// for spending.
			int totalCurrencyAmount = 0;
			int worst = -1;
			foreach(TypeRow<string, object> source in TypeSelect.select("capital_ore_sources")) {
				int amount = Game.ME.currency(source.getInt("currency"));
				totalCurrencyAmount += amount;
				if(worst == -1 && amount > 0) {
					worst = source.getInt("currency");
				}
			}

			if(totalCurrencyAmount == 0) {
				Game.CONTROLLER.modalLauncher.basicMessage(Stringuistics.get("ModalSalvageProcessor", "boost_ore_source"));
				return;
			}

			// level_functions row 78 holds the per-boost fraction; 0.25 shows as 25 percent.
			int percIncrease = Mathf.FloorToInt(TypeSelect.select("level_functions", 78).getFloat("level_func") * 100);
			List<ModalGeneralButton> buttons = new List<ModalGeneralButton>();
			buttons.Add(new ModalGeneralButton("Cancel", delegate() {

			}, "grey"));
			buttons.Add(new ModalGeneralButton("Okay", delegate() {
				confirmBoost(worst);
			}, "orange"));

			// The confirmation shows the percentage and the name of worst, with a cost of one unit
			// of that currency.
			Game.CONTROLLER.modalLauncher.general(Stringuistics.get("ModalSalvageProcessor", "increase_ore_source", Convert.ToString(percIncrease), TypeSelect.select("currencies", worst).getString("name", true)), buttons, new CurrencyAmount(worst, 1));
		}

		private void confirmBoost(int currency) {
			// The bar segment and button change right away, before the server replies.
			Game.CONTROLLER.server.CapitalOreSourceBoost(_source, currency, afterBoost);
			meInNext();
			hideBoostButton();
		}

		private void afterBoost(ServerRequest s) {
			// After the reply, the payout totals and this source's drop list are rebuilt with the
			// new boost count.
			new ItemsReceivedSyncronous(s);
			(_tray.modal as ModalSalvageProcessor).boostOccured();
			_dropTray.fill(_source);
		}

		private void meInNext() {
			// Tweens the next free segment to full over one second and writes the player's name
			// under it.
			HOTween.To(first("barSegment" + _nextBoost).GetComponentInChildren<UIProgressBar>(), 1, "value", 1f);
			first("name" + _nextBoost).GetComponentInChildren<UILabel>().text = Game.ME.nameOnly;
			first("progressBarForeground", first("barSegment" + _nextBoost)).GetComponent<UIWidget>().alpha = 1;
			_nextBoost++;
		}

		private void hideBoostButton() {
			if(first("buttonBoost") != null) {
				NGUITools.Destroy(first("buttonBoost"));
			}
		}
	}
	
	// helper tray for drop display.
	private class BodyDropsTray : Tray {
		/// <summary>
		/// Each drop amount is scaled by 1 + level_func × boost count. For example, 0.25 with two
		/// boosts gives 1.5, and an amount of 10 becomes 15.
		/// </summary>
		public BodyDropsTray(GameObject tray, Modal m) : base(tray, m) {
		}

		public void fill (ParadigmRow source) {
			base.fill();
			clear();
			int numBoosts = 0;
			if(source.getString("boosts") != String.Empty && source.getString("boosts") != "0") {
				numBoosts = source.getString("boosts").Split(",".ToCharArray()).Length;
			}
			float multiplier = (TypeSelect.select("level_functions", 78).getFloat("level_func") * numBoosts) + 1;
			// drops is a JSON list of objects that carry type, subtype and amount.
			List<object> drops = MiniJSON.Json.Deserialize(source.getString("drops")) as List<object>;
			foreach (object o in drops) {
				Dictionary<string, object> d = o as Dictionary<string, object>;
				addChicklet(new BodyDropsChicklet(d, multiplier, this));
			}
			afterFill();
		}
	}

	private class BodyDropsChicklet : Chicklet {
		public BodyDropsChicklet(Dictionary<string, object> d, float mult, Tray tray) : base("chickletSpecialSaleAlliance", tray) {
			// The amount is floored after scaling, while the payout totals round instead.
			int amount = Mathf.FloorToInt(Convert.ToSingle(d["amount"]) * mult);
			// A one-entry dropper JSON is built only so Dropper can supply the atlas and sprite
			// for the icon.
			string dropper = "[{\"type\":\"" + d["type"] + "\",\"subtype\":" + d["subtype"] + ",\"amount\":" + amount + "}]";
			setText("textChickletIconValue", "x" + amount);
			Dropper dropInfo = new Dropper(dropper);
			setAtlasAndSprite(dropInfo.atlasAndSprite, first("icon"));
		}
		/// <summary>
		/// Each pair of tweens goes out to green and size 78, then back to white and size 48 with a
		/// 0.4 delay argument.
		/// </summary>
		public void payday() {
			first("textChickletIconValue").GetComponentInChildren<UILabel>().overflowMethod = UILabel.Overflow.ResizeFreely;
			HOTween.To(first("textChickletIconValue").GetComponentInChildren<UILabel>(), 0.4f, "color", Color.green);
			HOTween.To(first("textChickletIconValue").GetComponentInChildren<UILabel>(), 0.4f, "color", Color.white, false, EaseType.EaseInCirc, 0.4f);
			HOTween.To(first("textChickletIconValue").GetComponentInChildren<UILabel>(), 0.4f, "fontSize", 78);
			HOTween.To(first("textChickletIconValue").GetComponentInChildren<UILabel>(), 0.4f, "fontSize", 48, false, EaseType.EaseInCirc, 0.4f);
		}
	}

	/// <summary>
	/// Subscribes to player currency updates in its constructor and unsubscribes in dispose, which
	/// the modal's close calls.
	/// </summary>
	private class PayoutTrayTotal : Tray {
		private Dictionary<string, int> _payouts;
		private bool _animation;
		public PayoutTrayTotal(GameObject tray, Modal m) :
		base(tray, m) {
			Game.ME["currencies"].UPDATE += currencyUpdate;
		}

		public override void dispose () {
			base.dispose();
			Game.ME["currencies"].UPDATE -= currencyUpdate;
		}
		
		void currencyUpdate (object sender, ParadigmEventArgs e) {
			// Refills only for type-55 rows, and never while the claim animation is running.
			if(e.row.getInt("type") == 55 && !_animation) {
				fill();
			}
		}

		public override void fill() {
			base.fill();
			clear();
			_payouts = new Dictionary<string, int>();
			// Sums the scaled drops of every active source into _payouts, then shows each total
			// multiplied by the player's currency 55. For example, two sources each give 10 of the
			// same type and subtype, one of them with a 1.5 multiplier, so the total is 25; with
			// currency 55 at 4 the chicklet shows x100.
			foreach(ParadigmRow source in Game.ME.alliance["capital_ore_sources"]) {
				if(source.getString("state").Equals("commited")) {
					int timeLeft = Math.Max(0, source.getInt("commit_time") + source.getInt("duration") - ServerTime.get());
					if(timeLeft > 0) {
						addToPayouts(source);
					}
				}
			}
			foreach(KeyValuePair<string, int> pair in _payouts) {
				addChicklet(new PayoutChickletTotal(pair.Key, pair.Value * Game.ME.currency(55), this));
			}
			afterFill();
		}
		private void addToPayouts(ParadigmRow source) {
			float mult = sourceMultipler(source);
			List<object> drops = MiniJSON.Json.Deserialize(source.getString("drops")) as List<object>;
			foreach (object o in drops) {
				Dictionary<string, object> d = o as Dictionary<string, object>;
				// Type and subtype are joined with "_" as the key, and PayoutChickletTotal splits
				// on "_" to get them back.
				string type = d["type"] + string.Empty;
				int subType = Convert.ToInt32(d["subtype"]);
				// Rounds, unlike BodyDropsChicklet, which floors.
				int amt = Mathf.RoundToInt(Convert.ToInt32(d["amount"]) * mult);
				if(!_payouts.ContainsKey(type + "_" + subType)) {
					_payouts[type + "_" + subType] = 0;
				}
				_payouts[type + "_" + subType] += amt;
			}
		}

		public void animate() {
			// Chicklets start 0.5 seconds apart, and the flag clears one second after the last
			// scheduled start.
			float staggerWait = 0f;
			_animation = true;
			foreach(PayoutChickletTotal chicklet in _chicklets) {
				Game.SINGLETON.DelayedCallback(chicklet.animate, staggerWait);
				staggerWait += 0.5f;
			}
			Game.SINGLETON.DelayedCallback(delegate() {
				_animation = false;
			}, staggerWait + 1);
		}

		float sourceMultipler (ParadigmRow source)
		{
			// Uses the same 1 + boosts × level_func formula as BodyDropsTray, and returns 1 when
			// there are no boosts.
			string boosts = source.getString("boosts");
			if(boosts == string.Empty || boosts == "0") {
				return 1;
			}
			int numBoosts = boosts.Split(",".ToCharArray()).Length;
			return (numBoosts * TypeSelect.select("level_functions", 78).getFloat("level_func")) + 1;
		}
	}

	private class PayoutChickletTotal : Chicklet {
		
		/// <summary>
		/// Value shown while counting down; the tmp setter rewrites the label on every change.
		/// </summary>
		private float _tmp;
		private float _amount;
		private UILabel _text;

		public PayoutChickletTotal(string typeSubType, int amount, Tray t) : base("chickletSalvageProcessorPayout", t) {
			_text = first("textChickletIconValue").GetComponent<UILabel>();
			string[] tS = typeSubType.Split("_".ToCharArray());
			string dropper = "[{\"type\":\"" + tS[0] + "\",\"subtype\":" + tS[1] + ",\"amount\":" + amount + "}]";
			Dropper dropInfo = new Dropper(dropper);
			
			setAtlasAndSprite(dropInfo.atlasAndSprite, first("icon"));
			setText("textChickletIconValue", "x" + amount);
			_amount = amount;
		}
		
		public void animate() {
			// Skips a chicklet whose visual is already gone. Otherwise it restarts the scale tween
			// and has HOTween drive the tmp property from the full amount to 0 over one second.
			if(_visual == null) {
				return;
			}
			_visual.GetComponentInChildren<TweenScale>().enabled = true;
			_visual.GetComponentInChildren<TweenScale>().ResetToBeginning();
			_tmp = _amount;
			HOTween.To(this, 1, "tmp", 0f);
		}
		
		public float tmp {
			get {
				return _tmp;
			}
			set {
				_tmp = value;
				_text.text = "x" + Mathf.Round(_tmp);
			}
		}
	}
}
