/*
 * Shows a fixed-size side panel for one ship: level and XP bar, plating, speed and damage per
 * second with bars against the rarity maxima, its ability, the escort passive and a tray of weapon
 * slots. The constructor takes the ship from the bay slot and calls fill. The first fill caches
 * widgets, wires buttons and sets the host and prestige bonuses. Every fill rebuilds the equipment
 * tray, whose chicklets add each weapon's bonus to the modal's extra fields, and only then reads
 * those fields into the stats. Upgrade, equip and remove actions all end by calling fill again.
 */
using System;
using UnityEngine;


public class ModalSidePanelShip :Modal
{
	FleetHubBaySlot _slot;
	bool _firstFill = true;

	ParadigmRow _ship;

	/// <summary>
	/// Looked up once in the constructor from the type's escort_bonus id. It is shown only when
	/// that id is nonzero and the ship has a host.
	/// </summary>
	TypeRow<string, object> _escortBonusAbility;

	UILabel _textLabelSpeed;
	UILabel _textLabelSpeedValue;
	UILabel _textLabelDamage;
	UILabel _textLabelDamageValue;
	UILabel _textLabelPlating;
	UILabel _textLabelPlatingValue;
	UILabel _textShipLevel;
	UILabel _textShipName;

	UILabel _abilityDescription;
	UILabel _abilityName;
	UILabel _abilityLevel;

	UILabel _textEquipment;
	UILabel _textEscortBonus;
	UILabel _escortBonusDescription;
	UILabel _textPrestigeLevel;

	UIProgressBar _speedProgressBar;
	UIProgressBar _dpsProgressBar;
	UIProgressBar _platingProgressBar;
	UIProgressBar _xpProgressBar;

	GameObject _escortPassive;
	GameObject _shipArrow;
	GameObject _abilityArrow;

	TrayEquipment _trayEquipment;
	/// <summary>
	/// In read-only mode the upgrade buttons, arrows and skin access are removed, and chicklets get
	/// no buttons.
	/// </summary>
	bool _readOnly;
    /// <summary>
    /// These are percentage bonuses added on top of base stats. Each fill resets them to the host
    /// and prestige values of the first fill, and then each equipped weapon chicklet increases
    /// them during the tray fill.
    /// </summary>
    float extraSpeed = 0;
    float speedReduction = 0;

    float extraPlating = 0;
    float platingReduction = 0;

    float extraDamage = 0;
    float dmgReduction = 0;

    /// <summary>
    /// Set only in the first fill, from level function 108 run with the prestige level, and zero
    /// without prestige. Every fill adds it to all three extras.
    /// </summary>
    float prestigeBonus = 0;

	
	public ModalSidePanelShip(FleetHubBaySlot slot, bool readOnly)
	{
		_slot = slot;
		_ship = _slot.craftRow;
		_escortBonusAbility = TypeSelect.select ("abilities", _ship.type().getInt("escort_bonus"));
		_readOnly = readOnly;
		_windowMode = WindowMode.SidePanelFixedSize;
		createVisual ();
		fill ();
	}
	
	private void fill()
	{
		if (_firstFill)
		{
			_textLabelSpeed = first ("textLabelSpeed").GetComponent<UILabel> ();
			_textLabelSpeedValue = first ("textLabelSpeedValue").GetComponent<UILabel> ();
			_textLabelDamage = first ("textLabelDamage").GetComponent<UILabel> ();
			_textLabelDamageValue = first ("textLabelDamageValue").GetComponent<UILabel> ();
			_textLabelPlating = first ("textLabelPlating").GetComponent<UILabel> ();
			_textLabelPlatingValue = first ("textLabelPlatingValue").GetComponent<UILabel> ();
			_textShipLevel = first ("textShipLevel").GetComponent<UILabel> ();
			_textShipName = first ("textShipName").GetComponent<UILabel> ();
			_abilityDescription = first("abilityDescription").GetComponent<UILabel>();
			_abilityName = first("abilityName").GetComponent<UILabel>();
			_abilityLevel = first("abilityLevel").GetComponent<UILabel>();
			_textEquipment = first("textEquipment").GetComponent<UILabel>();
			_textEscortBonus = first("textEscortPassive").GetComponent<UILabel>();
			_escortBonusDescription = first ("textEscortPassiveDescription").GetComponent<UILabel> ();
			_textPrestigeLevel = first ("textShipPrestigeLevel").GetComponent<UILabel> ();
			var speedBar = _visual.transform.Find ("background/ship/speedReadOut/bar").gameObject;
			_speedProgressBar = speedBar.GetComponentInChildren<UIProgressBar> ();
		
			var dpsBar = _visual.transform.Find ("background/ship/dpsReadOut/bar").gameObject;
			_dpsProgressBar = dpsBar.GetComponentInChildren<UIProgressBar> ();
		
			var platingBar = _visual.transform.Find ("background/ship/platingReadOut/bar").gameObject;
			_platingProgressBar = platingBar.GetComponentInChildren<UIProgressBar> ();

			var xpBar = _visual.transform.Find ("background/ship/shipXP/barXP").gameObject;
			_xpProgressBar = xpBar.GetComponentInChildren<UIProgressBar> ();
			_escortPassive = first ("escortPassive");

			// A ship with a host starts with these plating and damage values. The reduction fields
			// keep them so each fill can reset the extras to this base.
			if (_ship.getInt ("host_ship") != 0) {
				// Both values are read as plain floats and used as percentages, not run as
				// formulas.
				platingReduction = TypeSelect.select ("level_functions", 88).getFloat ("level_func");
				extraPlating = platingReduction;
				dmgReduction = TypeSelect.select ("level_functions", 87).getFloat ("level_func");
				extraDamage = dmgReduction;

			}

			if (_ship.getInt ("prestige_level") > 0) {
				string bonusFunc = TypeSelect.select ("level_functions", 108).getString ("level_func", true);
				// One bonus raises all three stats: a result of 10 adds 10 percent to plating,
				// damage and speed.
				prestigeBonus = Functions.run (bonusFunc, _ship.getInt ("prestige_level"));
				extraPlating += prestigeBonus;
				extraDamage += prestigeBonus;
				extraSpeed += prestigeBonus;
			}

			_shipArrow = _visual.transform.Find("background/ship/buttonUpgrade/arrow").gameObject;
			_abilityArrow = _visual.transform.Find ("background/ability/buttonUpgrade/arrow").gameObject;

			setButton(tapButtonUpgradeLevel, _visual.transform.Find("background/ship").gameObject, "buttonUpgrade");
			setButton(tapButtonUpgradeAbility, _visual.transform.Find("background/ability").gameObject, "buttonUpgrade");

			_trayEquipment = new TrayEquipment(first("trayEquipment"), this);
			var iconShip = first("iconShip").GetComponent<UIButton>();

			// Same skin rule as other crafts: rarity 5 or more and not read-only, then the skinner
			// if a skin exists or is owned, and otherwise a message.
			if (shipRarity (_ship.getInt ("type")) >= 5 && !_readOnly) {
				if (_ship.getInt ("skin") > 0 || Game.ME.skinsInInventory > 0) {
					iconShip.onClick.Add (new EventDelegate (() => {
						close ();
						new ContextLoader (Context.CONTEXT_MODE.SHIP_SKINNER, _ship, 0);
					}));
				} else {
					iconShip.onClick.Add (new EventDelegate (() => {
						Game.CONTROLLER.modalLauncher.basicMessage (Stringuistics.get ("ModalSidePanelShip", "no_skins"));
					}));
				}
			} else {
				NGUITools.Destroy (first ("skinButton"));
				NGUITools.Destroy (iconShip.GetComponent<BoxCollider> ());
			}

			// Moves the level label up 33 and the name label up 20 and enlarges the level font to
			// make room for the prestige label. This sits inside the first fill so repeated fills
			// don't stack the offsets.
			if (_ship.getInt("prestige_level") > 0) {
				_textPrestigeLevel.alpha = 1;
				var shipNameLocalPosition = _textShipLevel.transform.localPosition;
				shipNameLocalPosition.y += 33;
				_textShipLevel.transform.localPosition = shipNameLocalPosition;
				_textShipLevel.fontSize = 60;

				shipNameLocalPosition = _textShipName.transform.localPosition;
				shipNameLocalPosition.y += 20;
				_textShipName.transform.localPosition = shipNameLocalPosition;



			}



		}
		// Resets the extras to host plus prestige before the tray fill, because each chicklet adds
		// its weapon's bonus again. Without this each refill would stack the bonuses. Host plating
		// 5, prestige 10 and a 7 percent plating weapon give extraPlating 22.
		extraDamage = dmgReduction + prestigeBonus;
		extraPlating = platingReduction + prestigeBonus;
		extraSpeed = prestigeBonus;
		_trayEquipment.fill ();

		if (!_readOnly) {
			applyFlashingToHost ();
			applyFlashingToAbility ();
		} else {
			NGUITools.Destroy(_shipArrow);
			NGUITools.Destroy(_abilityArrow);
		}

		var rarity = TypeSelect.select ("rarities", _ship.type().getInt ("rarity"));
		_textShipName.text = _ship.type().getString("name", true);
		_textShipName.color = Helpers.stringToColor (rarity.getString ("text_color"));
		_textShipLevel.text = "Lv. " + _ship.getInt ("level") + "/" + _ship.getInt ("max_level");

		// The escort passive shows only for a ship that both has an escort bonus type and a host;
		// its description uses the ship level.
		if (_ship.type().getInt("escort_bonus") == 0 || _ship.getInt ("host_ship") == 0) {
			NGUITools.SetActive (_escortPassive, false);
		} else {
			
			_escortBonusDescription.text = Functions.abilityDescription (_escortBonusAbility.getInt ("id"), _ship.getString ("level"));
			_visual.transform.Find ("background/escortPassive/abilityIcon").gameObject.GetComponent<UISprite> ().spriteName = _escortBonusAbility.getString ("image");
		}

		var platingFunc = TypeSelect.select("ships", _ship.getInt("type")).getString("plating_func", false);                                                         
		var platingFuncValue = Functions.run (platingFunc, _ship.getInt("level"));
		// The extras are percentages of the base: plating 200 with extraPlating 22 becomes 200 +
		// 0.22 * 200 = 244.
		platingFuncValue += extraPlating / 100 * platingFuncValue;

		var speedFunc = TypeSelect.select("ships", _ship.getInt("type")).getString("speed_func", false);                                                         
		var speedFuncValue = Functions.run (speedFunc, _ship.getInt("level"));
		speedFuncValue += extraSpeed / 100 * speedFuncValue;

		// Damage gets its percentage through the helper instead of being scaled here.
		var dps = Helpers.calculateDps(_ship, extraDamage);
          
		// Maxima come from the first max_craft_stats row matching craft type SHIP and this rarity.
		var maxCraftStatsRow = TypeSelect.select ("max_craft_stats").where ("type", "SHIP", "=").where("rarity", _ship.type().getInt("rarity"), "=").first ();
		var maxPlating = Convert.ToSingle (maxCraftStatsRow.getInt ("max_plating"));
		var maxDps = Convert.ToSingle (maxCraftStatsRow.getInt ("max_dps"));
		var maxSpeed = Convert.ToSingle (maxCraftStatsRow.getInt ("max_speed"));
		
		_textLabelDamageValue.text = dps.ToString("f2");
		_textLabelPlatingValue.text = platingFuncValue.ToString("f2");
		_textLabelSpeedValue.text = speedFuncValue.ToString();
		_speedProgressBar.value = speedFuncValue / maxSpeed;
		_dpsProgressBar.value = dps / maxDps;
		_platingProgressBar.value = platingFuncValue / maxPlating;

		var ability = TypeSelect.select ("abilities", _ship.type().getInt("ability"));
		_abilityName.text = ability.getString("name", true);
		// The ability text and level use the ship's ability_upgrade, while the maximum comes from
		// the ability type.
		_abilityDescription.text = Functions.abilityDescription(ability.getInt ("id"), _ship.getString ("ability_upgrade"));
		_abilityLevel.text = "Lv. " + _ship.getString("ability_upgrade") + "/" + ability.getString("max_upgrade");
		_visual.transform.Find ("background/ability/abilityIcon").gameObject.GetComponent<UISprite> ().spriteName = ability.getString("image");

		fillXpBar ();
		first ("iconShip").GetComponent<UISprite> ().spriteName = _ship.type().getString("flat");
		_firstFill = false;

		// In read-only mode both upgrade buttons go after the values are drawn; their arrows were
		// already destroyed above.
		if (_readOnly) {
			UnityEngine.Object.Destroy(_visual.transform.Find("background/ability/buttonUpgrade").gameObject);
			UnityEngine.Object.Destroy(_visual.transform.Find("background/ship/buttonUpgrade").gameObject);
		}


		if (_ship.getInt("prestige_level") > 0) {
			
			_textPrestigeLevel.text = Stringuistics.get("ModalSidePanelShip", "prestige", _ship.getInt("prestige_level") + "");
			}
	}

	private void tapButtonUpgradeLevel()
	{
		// At max level a message shows; otherwise the inventory upgrade dialog gets fill as its
		// redraw callback.
		if (_ship.getInt ("level") == _ship.getInt ("max_level")) {
			Game.CONTROLLER.modalLauncher.basicMessage(Stringuistics.get("ModalSidePanelShip", "max_level_ship"));
		} else {
			Game.CONTROLLER.modalLauncher.inventoryUpgrade (_slot.craftRow, fill);
		}
	}

	private void tapButtonUpgradeAbility()
	{
		var abilityType = TypeSelect.select ("abilities", _ship.type().getInt ("ability"));
		if (_ship.getInt ("ability_upgrade") == abilityType.getInt("max_upgrade")) {
			Game.CONTROLLER.modalLauncher.basicMessage(Stringuistics.get("ModalSidePanelShip", "max_level_ability"));
		} else {
			// The ability upgrade goes through the general upgrade dialog on the same craft row,
			// again with fill as callback.
			Game.CONTROLLER.modalLauncher.upgradeGeneral (_slot.craftRow, fill);
		}
	}

	private void applyFlashingToHost()
	{
		var t = _shipArrow.GetComponent<TweenScale>();
		var a = first("iconArrow", _shipArrow).GetComponent<TweenAlpha>();
		if (!canHostLevelUp ()) {
			t.enabled = false;
			a.enabled = false;
		} else {
			t.enabled = true;
			a.enabled = true;
		}
	}

	/// <summary>
	/// True when the ship's XP plus the pooled ship XP in the fleet's XP calculator is above the
	/// next-level threshold. The threshold is level function 1 run at level + 1 (capped at max
	/// level) and floored. XP 400, pool 150 and threshold 500 give true. With no ships entry the
	/// pool counts as 0.
	/// </summary>
	private bool canHostLevelUp()
	{
		if (_ship.getInt ("level") >= _ship.getInt ("max_level")) {
			return false;
		}

		var xpFunc = TypeSelect.select ("level_functions", 1).getString ("level_func");
		var currentXp = _ship.getInt ("xp");
		var nextLevelXp = Mathf.FloorToInt (Functions.run (xpFunc, Math.Min (_ship.getInt ("level") + 1, _ship.getInt ("max_level"))));
		var ff = Game.CONTROLLER.contextFleet.getModule<XPCalculator> ();
		int shipXp = 0;
		if (ff.inventory.ContainsKey ("ships")) {
			shipXp = ff.inventory["ships"];
		}
		if (currentXp + shipXp > nextLevelXp) {
			return true;
		}
		return false;
	}

	private void applyFlashingToAbility()
	{
		var t = _abilityArrow.GetComponent<TweenScale>();
		var a = first("iconArrow", _abilityArrow).GetComponent<TweenAlpha>();
		if (!canAbilityLevelUp ()) {
			t.enabled = false;
			a.enabled = false;
		} else {
			t.enabled = true;
			a.enabled = true;
		}
	}

	/// <summary>
	/// The ability upgrade is paid in workforce. The cost is the ability's upgrade cost formula at
	/// the next level, floored.
	/// </summary>
	private bool canAbilityLevelUp()
	{
		var abilityType = TypeSelect.select ("abilities", _ship.type().getInt ("ability"));
		int level = _ship.getInt ("ability_upgrade");
		int maxLevel = abilityType.getInt ("max_upgrade");
		if (level >= maxLevel) {
			return false;
		}
		string costFunc = abilityType.getString ("upgrade_cost_func");
		int currencyAvailable = Game.ME.currency(Currency.CURRENCY_ID.WORKFORCE);
		int costOfLevelUp = Mathf.FloorToInt (Functions.run (costFunc, level + 1));
		
		if (costOfLevelUp <= currencyAvailable) {
			return true;
		}
		return false;
	}

	/// <summary>
	/// The bar is the share of XP between this level's floor and the next level's: floor 300, next
	/// 500 and XP 400 give (400-300)/(500-300) = 0.5. Level 1 starts from 0.
	/// </summary>
	private void fillXpBar()
	{
		string levelFunc = TypeSelect.select("level_functions", 1).getString("level_func", false);
		int currentXp = _ship.getInt("xp");
		int currentLevel = _ship.getInt ("level");
		float currentFloor = Mathf.Floor(Functions.run(levelFunc, currentLevel)); 
		if (currentLevel == 1) {
			currentFloor = 0;
		}
		float nextLv = Mathf.Floor(Functions.run(levelFunc, Math.Min(currentLevel+1, _ship.getInt("max_level"))));


		
		float progress = (currentXp - currentFloor) / (nextLv - currentFloor);
		// Keeps at least 0.01 of the bar filled and caps it at 1.
		progress = Mathf.Clamp(progress, .01f, 1);
		_xpProgressBar.value = progress;
	}


	/// <summary>
	/// Rebuilds the weapon chicklets on every fill: one per weaponry row hosted by this ship,
	/// placed by its slot, then empty ones up to the type's weaponry count. Empty chicklets take
	/// indices from the equipped count upward, so 2 equipped of 4 gives empty slots 2 and 3.
	/// </summary>
	class TrayEquipment : Tray
	{
		/// <summary>
		/// Replaced on every tray fill; each chicklet looks up the row for its own slot here.
		/// </summary>
		public ParadigmRowSet weaponry_RS;

		public TrayEquipment(GameObject tray, Modal m) : base(tray, m)
		{
		}
		public override void fill()
		{
			base.fill();
			clear();
			ParadigmRow shipRow = ((ModalSidePanelShip)modal)._ship;
			ParadigmObject weaponry_PO = shipRow.rowSet.paradigmObject;
			weaponry_RS = weaponry_PO["weaponry"].where("host_ship", shipRow.getInt("id"), "=");
			int maxWeapons = shipRow.type ().getInt ("weaponry");
			int count = 0;
			foreach (ParadigmRow weaponRow in weaponry_RS)
			{
				count++;
				addChicklet(new ChickletEquipment(weaponRow.getInt("slot"), false, this));
			}
			for(int i = count; i < maxWeapons; i++){
				addChicklet(new ChickletEquipment(i, true, this));
			}
			
			afterFill();
		}
	}
	/// <summary>
	/// One weapon slot. The constructor fills it at once, so a full chicklet adds its bonus to the
	/// modal's extras while the tray is still being built, before the modal reads them.
	/// </summary>
	class ChickletEquipment : Chicklet{
		private ParadigmRow _weaponry;
		private int _weaponrySlot;
		private bool _empty;
		private GameObject _equipArrow;
		private GameObject _emptyArrow;
		
		public ChickletEquipment(int slot, bool empty, Tray t) : base("chickletSidePanelShipEquipment", t)
		{
			_weaponrySlot = slot;
			_empty = empty;
			_equipArrow = first ("arrow", _visual.transform.Find("Full").gameObject);
			_emptyArrow = first ("arrow", _visual.transform.Find("Empty").gameObject);
			fill ();

		}
		
		private void fill()
		{
			if (_empty) {
				NGUITools.SetActive(_visual.transform.Find ("Full").gameObject, false);
				applyFlashingToEmpty();
				if(!((ModalSidePanelShip)_tray.modal)._readOnly){
					setButton (tapButtonEquipWeaponry, _visual, "Empty");
				} else {
					NGUITools.Destroy(_emptyArrow);
				}
			} else {
				NGUITools.SetActive(_visual.transform.Find ("Empty").gameObject, false);
				// If no row matches the slot, the Empty side stays hidden and the Full side gets
				// no data or buttons.
				if(((TrayEquipment)_tray).weaponry_RS.where("slot", _weaponrySlot, "=" ).first ()!=null){
					_weaponry = ((TrayEquipment)_tray).weaponry_RS.where("slot", _weaponrySlot, "=" ).first ();
					if(!((ModalSidePanelShip)_tray.modal)._readOnly){
						applyFlashingToEquip ();
					} else {
						NGUITools.Destroy(_equipArrow);
					}
					var barValue = _weaponry.getFloat ("upgrade");
					var maxWeaponBarValue = _weaponry.type () .getFloat ("max_upgrade");
					first ("barLevel").GetComponentInChildren<UIProgressBar> ().value = barValue/maxWeaponBarValue;
					first ("iconEquipment").GetComponent<UISprite> ().spriteName = _weaponry.type().getString ("image");

					string impactFunc = _weaponry.getString("impact_func_p");
					string effect = _weaponry.getString("impacts");
					// The weapon's impact formula runs with its upgrade level, and the impacts
					// name picks which extra grows: "Damage" with a result of 8 adds 8 to
					// extraDamage. Any other name changes no stat but still appears in the label.
					float val = Functions.run (impactFunc, Convert.ToString(barValue));
					if (effect.Equals ("Damage")) {
						((ModalSidePanelShip)((TrayEquipment)_tray).modal).extraDamage += val;
					} else if (effect.Equals ("Speed")) {
						((ModalSidePanelShip)((TrayEquipment)_tray).modal).extraSpeed += val;
					} else if (effect.Equals("Plating")) {
						((ModalSidePanelShip)((TrayEquipment)_tray).modal).extraPlating += val;
					}
					first ("textUnder").GetComponent<UILabel>().text = "Lv."+barValue+"\n" + effect + "\n+" + Convert.ToString(val)+"% "  ;
					if(!((ModalSidePanelShip)_tray.modal)._readOnly){
						// A tap upgrades the weapon; press and hold removes it from the ship.
						setPressAndHoldButton (tapButtonUpgradeEquipment, sureToDeleteWeapon, _visual, "Full");
					}
				}
			}
		}

		private void sureToDeleteWeapon(){
			// The slot is removed on the server first, and the whole modal redraws only in the
			// reply.
			Game.CONTROLLER.server.ShipWeaponryRemove(((ModalSidePanelShip)((TrayEquipment)_tray).modal)._ship, _weaponrySlot, s => {
				reFillModal();
			});
		}
		private void tapButtonUpgradeEquipment()
		{
			int level = _weaponry.getInt ("upgrade");
			int maxLevel = _weaponry.type ().getInt ("max_upgrade");

			if (level == maxLevel) {
				Game.CONTROLLER.modalLauncher.basicMessage(Stringuistics.get("ModalSidePanelShip", "max_level_weapon"));
			} else {
				Game.CONTROLLER.modalLauncher.upgradeGeneral (_weaponry, () => reFillModal());
			}
		}
		private void tapButtonEquipWeaponry()
		{
			Game.CONTROLLER.modalLauncher.weaponEquip (((ModalSidePanelShip)((TrayEquipment)_tray).modal)._ship, s => {
				reFillModal();
			});
		}

        /// <summary>
        /// Sets the extras back to the host base and redraws the whole modal, which rebuilds the
        /// tray with new chicklets.
        /// </summary>
        private void reFillModal() {
            ((ModalSidePanelShip)((TrayEquipment)_tray).modal).extraDamage = ((ModalSidePanelShip)((TrayEquipment)_tray).modal).dmgReduction;
            ((ModalSidePanelShip)((TrayEquipment)_tray).modal).extraPlating = ((ModalSidePanelShip)((TrayEquipment)_tray).modal).platingReduction;
            ((ModalSidePanelShip)((TrayEquipment)_tray).modal).extraSpeed = 0;

            ((ModalSidePanelShip)((TrayEquipment)_tray).modal).fill();
		}

		private void applyFlashingToEmpty()
		{
			var a = first("iconArrow", _emptyArrow).GetComponent<TweenAlpha>();
			var c = first ("iconCurrency", _emptyArrow).GetComponent<TweenAlpha>();
			if (!canEquip ()) {
				a.enabled = false;
				c.enabled = false;
			} else {
				a.enabled = true;
				c.enabled = true;
			}
		}
		
		/// <summary>
		/// Finds the cheapest weapon by running each weaponry type's cost formula at level 0 and
		/// flooring it. Equipping counts as possible when steel covers that amount. Starting from
		/// the first row's cost lets the loop look only for lower values.
		/// </summary>
		private bool canEquip()
		{
			int currencyAvailable = Game.ME.currency(Currency.CURRENCY_ID.STEEL);
			TypeTable weapons = TypeSelect.select("weaponry");
			string costFunc = weapons.first().getString("cost_func", false);
			int cheapestWeapon = Mathf.FloorToInt (Functions.run (costFunc, 0));
			foreach (TypeRow<string, object> weapon in weapons){
				costFunc = weapon.getString("cost_func", false);
				int weaponCost = Mathf.FloorToInt (Functions.run (costFunc, 0));
				if (weaponCost < cheapestWeapon){
					cheapestWeapon = weaponCost;
				}
			}
			if (currencyAvailable >= cheapestWeapon) {
				return true; 
			}
			return false;
		}
		
		private void applyFlashingToEquip()
		{
			var a = first("iconArrow", _equipArrow).GetComponent<TweenAlpha>();
			var c = first ("iconCurrency", _equipArrow).GetComponent<TweenAlpha>();
			if (!canEquipLevelUp ()) {
				a.enabled = false;
				c.enabled = false;
			} else {
				a.enabled = true;
				c.enabled = true;
			}
		}
		
		/// <summary>
		/// Weapon upgrades are paid in steel. The cost is the type's cost formula at the next
		/// level, floored; a weapon at max level never flashes.
		/// </summary>
		private bool canEquipLevelUp()
		{
			int level = _weaponry.getInt ("upgrade");
			int maxLevel = _weaponry.type ().getInt ("max_upgrade");
			string costFunc = _weaponry.type ().getString ("cost_func");
			
			if (level == maxLevel) {
				return false;
			}
			
			int currencyAvailable = Game.ME.currency(Currency.CURRENCY_ID.STEEL);
			int costOfLevelUp = Mathf.FloorToInt (Functions.run (costFunc, level + 1));
			if (costOfLevelUp <= currencyAvailable) {
				return true;
			}
			return false;
		}
	}


}
