/*
 * Shows a fixed-size side panel for one interceptor: its name in the rarity colour, its level, and
 * its plating, speed and damage per second, each as a number and as a bar against the maximum for
 * its rarity. The constructor takes the craft from the bay slot, builds the visual and calls fill.
 * The first fill caches widgets and wires the upgrade button and the ship icon. Each later fill
 * only recomputes the shown values, which is why fill works as the redraw callback after an
 * upgrade.
 */
using System;
using UnityEngine;


public class ModalSidePanelInter:Modal
{
	FleetHubBaySlot _slot;
	/// <summary>
	/// Cleared at the end of the first fill, so later fills skip the lookups and add no second
	/// click handler.
	/// </summary>
	bool _firstFill = true;
	ParadigmRow _interceptor;
	UILabel _textInterceptorLevel;
	UILabel _textInterceptorName;
	UILabel _platingLabelValue;
	UILabel _dpsLabelValue;
	UILabel _speedLabelValue;

	UIProgressBar _speedProgressBar;
	UIProgressBar _dpsProgressBar;
	UIProgressBar _platingProgressBar;

	GameObject _interArrow;
	bool _readOnly;

	public ModalSidePanelInter(FleetHubBaySlot slot, bool readOnly)
	{
		_slot = slot;
		_interceptor = _slot.craftRow;
		_readOnly = readOnly;
		_windowMode = WindowMode.SidePanelFixedSize;
		createVisual ();
		fill ();
	}

	private void fill()
	{
		if (_firstFill)
		{
			_textInterceptorName = first ("textShipName").GetComponent<UILabel> ();
			_textInterceptorLevel = first ("textShipLevel").GetComponent<UILabel> ();
			
			
			_speedLabelValue = first("textLabelSpeedValue").GetComponent<UILabel>();
			_dpsLabelValue = first("textLabelDamageValue").GetComponent<UILabel>();
			_platingLabelValue = first("textLabelPlatingValue").GetComponent<UILabel>();
			_interArrow = first("arrow");
			var speedBar = _visual.transform.Find ("background/ship/speedReadOut/bar").gameObject;
			_speedProgressBar = speedBar.GetComponentInChildren<UIProgressBar> ();
			
			var dpsBar = _visual.transform.Find ("background/ship/dpsReadOut/bar").gameObject;
			_dpsProgressBar = dpsBar.GetComponentInChildren<UIProgressBar> ();
			
			var platingBar = _visual.transform.Find ("background/ship/platingReadOut/bar").gameObject;
			_platingProgressBar = platingBar.GetComponentInChildren<UIProgressBar> ();

			setButton(tapButtonUpgradeLevel, _visual.transform.Find("background/ship").gameObject, "buttonUpgrade");

			var iconShip = first("iconShip").GetComponent<UIButton>();

			// Skin access needs rarity 5 or more and a panel that is not read-only. If the craft
			// has no skin and the player owns none, the icon only shows a message. Otherwise the
			// skin button and the icon's collider are removed, so the icon takes no taps.
			if (_interceptor.getInt("rarity") >= 5 && !_readOnly) {
				if (_interceptor.getInt("skin") > 0 || Game.ME.skinsInInventory > 0) {
					iconShip.onClick.Add (new EventDelegate (() => {
						close ();
						new ContextLoader (Context.CONTEXT_MODE.SHIP_SKINNER, _interceptor, 0);
					}));
				} else {
					iconShip.onClick.Add (new EventDelegate (() => {
						Game.CONTROLLER.modalLauncher.basicMessage (Stringuistics.get ("ModalSidePanelInterceptors", "no_skins"));
					}));
				}
			} else {
				NGUITools.Destroy(first("skinButton"));
				NGUITools.Destroy(iconShip.GetComponent<BoxCollider>());
			}
		}

		if (!_readOnly) {
			applyFlashingToHost ();
		} else {
			UnityEngine.Object.Destroy (_visual.transform.Find("background/ship/buttonUpgrade").gameObject);
		}

		var rarity = TypeSelect.select ("rarities", _interceptor.type().getInt ("rarity"));
		_textInterceptorName.text = _interceptor.type().getString("name", true);
		_textInterceptorName.color = Helpers.stringToColor (rarity.getString ("text_color"));
		_textInterceptorLevel.text = "Lv. " + _interceptor.getInt ("upgrade") + "/" + _interceptor.getInt ("max_upgrade");

		var platingFunc = TypeSelect.select("interceptors", _interceptor.getInt("type")).getString("plating_func", false);                                                         
		// Plating and speed come from the type's formula strings run with the upgrade level.
		// Damage comes from the helper with no extra bonus.
		var platingFuncValue = Functions.run (platingFunc, _interceptor.getInt("upgrade"));
		
		var speedFunc = TypeSelect.select("interceptors", _interceptor.getInt("type")).getString("speed_func", false);                                                         
		var speedFuncValue = Functions.run (speedFunc, _interceptor.getInt("upgrade"));
		
		var dps = Helpers.calculateDps(_interceptor, 0f);
		
		var maxCraftStatsRow = TypeSelect.select ("max_craft_stats").where ("type", "INTER", "=").where("rarity", _interceptor.type().getInt("rarity"), "=").first ();
		var maxPlating = Convert.ToSingle (maxCraftStatsRow.getInt ("max_plating"));
		var maxDps = Convert.ToSingle (maxCraftStatsRow.getInt ("max_dps"));
		var maxSpeed = Convert.ToSingle (maxCraftStatsRow.getInt ("max_speed"));
		
		_platingLabelValue.text = platingFuncValue.ToString();
		_speedLabelValue.text = speedFuncValue.ToString();
		_dpsLabelValue.text = dps.ToString("f2");
		// Each bar is the stat over its rarity maximum: speed 120 with a max of 200 gives 0.6.
		_speedProgressBar.value = speedFuncValue / maxSpeed;
		_dpsProgressBar.value = dps / maxDps;
		_platingProgressBar.value = platingFuncValue / maxPlating;
		first ("iconShip").GetComponent<UISprite> ().spriteName = _interceptor.getString ("flat");


		_firstFill = false;
	}

	private void tapButtonUpgradeLevel()
	{
		// The upgrade dialog gets fill as its callback, so the panel redraws with the new level
		// and stats.
		if (_interceptor.getInt ("upgrade") == _interceptor.getInt ("max_upgrade")) {
			Game.CONTROLLER.modalLauncher.basicMessage(Stringuistics.get("ModalSidePanelInter", "max_level_interceptor"));
		} else {
			Game.CONTROLLER.modalLauncher.upgradeGeneral (_interceptor, fill);
		}
	}

	private void applyFlashingToHost()
	{
		var t = _interArrow.GetComponent<TweenScale>();
		var a = first("iconArrow", _interArrow).GetComponent<TweenAlpha>();
		// The arrow's scale and alpha tweens run together, and only while the next upgrade is
		// affordable.
		if (!canLevelUp ()) {
			t.enabled = false;
			a.enabled = false;
		} else {
			t.enabled = true;
			a.enabled = true;
		}
	}
	
	private bool canLevelUp()
	{
		// The max comes from the type row here, while the label uses the craft row. The cost is
		// the cost formula at the next level, floored: level 3 runs it with 4, and 150.7 becomes
		// 150, which 150 research program currency covers.
		int level = _interceptor.getInt ("upgrade");
		int maxLevel = _interceptor.type ().getInt ("max_upgrade");
		string costFunc = _interceptor.type ().getString ("cost_func");
		
		if (level == maxLevel) {
			return false;
		}
		
		int currencyAvailable = Game.ME.currency(Currency.CURRENCY_ID.RESEARCH_PROGRAM);
		int costOfLevelUp = Mathf.FloorToInt (Functions.run (costFunc, level + 1));
		
		if (costOfLevelUp <= currencyAvailable) {
			return true;
		}
		return false;
	}
}
