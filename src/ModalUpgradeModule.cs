/*
 * Previews the next upgrade level of a base module and starts that upgrade on the server, paid
 * normally or with nanobots. The constructor caches the module's type id, current level, maximum
 * and whether it produces or defends, then fill builds the title, description, cost, time or
 * nanobot price, trays and stat bars. Each bar shows a stat's next-level value as a fraction of
 * its max-level value. After the normal upgrade, the modal closes and BaseState refreshes its
 * selection. The nanobot path instead shows the moduleUpgraded modal; closing it claims a bonus,
 * and a successful claim shows the received items before closing.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class ModalUpgradeModule : Modal {
	
	private ParadigmRow _module;
	/// <summary>
	/// Chooses the payment path, the price shown on the left widget and the extra nanobot labels in
	/// the bonus tray.
	/// </summary>
	private bool _nanobots;
	private bool _firstFill = true;
	/// <summary>
	/// Type 1 gets the double-tray layout with unlock chicklets; type 4 gets the carbon_storage
	/// bar.
	/// </summary>
	private int _typeId;
	private int _moduleUpgrade;
	private int _maxUpgrade;
	private bool _isExtractor;
	private bool _isTower;

	public ModalUpgradeModule (ParadigmRow module, bool nanobots = false){
		_module = module;
		_nanobots = nanobots;
		// createVisual must come before the reads and fill, because fill looks up widgets that the
		// visual creates.
		createVisual();
		
		_typeId = Convert.ToInt32(_module.type()["id"]);
		_moduleUpgrade = Convert.ToInt32(_module["upgrade"]);
		_maxUpgrade = Convert.ToInt32(_module.type()["max_upgrade"]);
		// A positive produces value adds the extraction and capacity bars; a positive defense
		// value adds the damage and range bars.
		_isExtractor = Convert.ToInt32(_module.type()["produces"]) > 0;
		_isTower = Convert.ToInt32(_module.type()["defense"]) > 0;
		
		fill();
	}
	
	private void fill(){
		fillMain();
		_firstFill = true;
	}
	
	/// <summary>
	/// Bars are created in the order plating, extraction, towers, carbon storage.
	/// </summary>
	private void fillMain(){
		// The title uses the row's upgrade value plus one, which is the level being bought.
		setText("textModalTitle", Stringuistics.get("ModalUpgradeModule", "upgrade_to", new string[]{_module.type()["name"].ToString(), (Convert.ToInt32(_module["upgrade"])+1).ToString()}));
		
		handleDetails();
		
		handlePlating();
		
		handleExtractors();
		
		handleTowers();
		
		handleCarbonStorage();
		
		setImage("icon", Convert.ToString(_module.type()["flat"]), first("leftBox"), false);
	}
	
	/// <summary>
	/// The nanobot reply opens the moduleUpgraded modal, and its CLOSE chains into the bonus claim.
	/// The normal reply closes this modal directly.
	/// </summary>
	private void clickUpgrade(){
		if(_nanobots){
			Game.CONTROLLER.server.moduleUpgradeNanobots(_module, delegate(ServerRequest s){
				Game.CONTROLLER.modalLauncher.moduleUpgraded(_module).CLOSE += collectSuccessCallback;
			});
		}else{
			Game.CONTROLLER.server.ModuleUpgrade(_module, delegate(ServerRequest s){
				clickUpgradeCallback();
			});
		}
	}
	
	private void collectSuccessCallback(object sender, EventArgs args){
		Game.CONTROLLER.server.ClaimCBonus(_module, showRewardsCallback);	
	}
	
	/// <summary>
	/// Only reply code 1 shows the received items; any other code leaves this modal open. The flag
	/// passed is true when the module's type field is 1.
	/// </summary>
	private void showRewardsCallback(ServerRequest s){
		if(Convert.ToInt32(s.parsed["code"]) == 1){
			Game.CONTROLLER.modalLauncher.itemsReceived(s, Convert.ToInt32(_module["type"]) == 1).CLOSE += delegate(System.Object sender, EventArgs e) {
				clickUpgradeCallback();
			};;
		}
	}
	
	/// <summary>
	/// Closes the modal, then asks the BaseState module to refresh the selected module.
	/// </summary>
	private void clickUpgradeCallback(){	
		close();
		Game.CONTROLLER.context.getModule<BaseState>().refreshSelected();
	}
	
	/// <summary>
	/// createBonusChicklet always sets both keys, so the null checks guard only null values; a null
	/// falls back to -1. The icon is cleared, then set again once the flat atlas is assigned.
	/// </summary>
	private void populateBonusChicklet(GameObject chicklet, Dictionary<string, object> dict) {
		int amount = -1;
		if (dict["amount"] != null){
			amount = Convert.ToInt32(dict["amount"]);	
		}
		int typeId = -1;
		if (dict["subtype"] != null){
			typeId = Convert.ToInt32(dict["subtype"]);	
		}
		
		setText("textChickletAmount", amount.ToString(), chicklet);	
		
		setImage("icon", string.Empty, chicklet, false);
		
		string iconName = Convert.ToString(TypeSelect.select("drop_sets", typeId)["image"]);
		UIAtlas atlas = getFlatAtlas();
		
		GameObject icon = first("icon", chicklet);
		setImage("icon", iconName, chicklet, false);
		icon.GetComponent<UISprite>().atlas = atlas;
		
		string name = Convert.ToString(TypeSelect.select("drop_sets", typeId)["name"]);
		
		GameObject parentTrayH = first("sharedTrayH", first("rightBox"));
		tray2DeclareCollidable(parentTrayH, chicklet);
	}
	
	/// <summary>
	/// Filled from the dictionary that createTrayUnlockChicklet builds with amount, image and id.
	/// </summary>
	private void populateDoubleTrayUnlockChicklet(GameObject chicklet, Dictionary<string, object> dict){
		UIAtlas atlas = getFlatAtlas();
		string imageName = Convert.ToString(dict["image"]);
		GameObject icon = first("icon", chicklet);
		icon.GetComponent<UISprite>().atlas = atlas;
		setImage("icon", imageName, chicklet, false);
		
		int typeId = Convert.ToInt32(dict["id"]);
		string name = Convert.ToString(TypeSelect.select("modules", typeId)["name"]);
		
		int amount = Convert.ToInt32(dict["amount"]);
		setText("textChickletAmount", amount, chicklet);
		
		GameObject parentTrayH = first("sharedTrayH", first("rightBox"));
		tray2DeclareCollidable(parentTrayH, chicklet);
	}
	
	/// <summary>
	/// Example: at level 2 with max 10, impact values of 30 at level 3 and 100 at level 10 give a
	/// bar of 0.3.
	/// </summary>
	private void handleCarbonStorage(){
		if(_typeId == 4){
			float moduleImpact = Functions.run(_module.type()["impact1_func"], _moduleUpgrade);
			float moduleNextImpact = Functions.run(_module.type()["impact1_func"], _moduleUpgrade+1);
			float moduleMaxImpact = Functions.run(_module.type()["impact1_func"], _maxUpgrade);
			float moduleStatus = moduleNextImpact/moduleMaxImpact;
			createProgressBar(Stringuistics.get("ModalUpgradeModule", "carbon_storage", new string[]{moduleImpact.ToString(), moduleNextImpact.ToString()}), moduleStatus);
		}
	}
	
	/// <summary>
	/// Adds two bars: impact1_func is shown as the extraction rate and impact2_func as the
	/// capacity.
	/// </summary>
	private void handleExtractors(){
		if(_isExtractor){
			float mExtractRate = Functions.run(_module.type()["impact1_func"], _moduleUpgrade);
			float mNxtExtractRate = Functions.run(_module.type()["impact1_func"], _moduleUpgrade+1);
			float mMaxExtractRate = Functions.run(_module.type()["impact1_func"], _maxUpgrade);
			float mErStat = mNxtExtractRate / mMaxExtractRate;
			createProgressBar(Stringuistics.get("ModalUpgradeModule", "extraction_rate", new string[]{mExtractRate.ToString(), mNxtExtractRate.ToString()}), mErStat);
		
			float mErCaps = Functions.run(_module.type()["impact2_func"], _moduleUpgrade);
			float mNxtErCaps = Functions.run(_module.type()["impact2_func"], _moduleUpgrade+1);
			float mMaxErCaps = Functions.run(_module.type()["impact2_func"], _maxUpgrade);
			float mCapStat = mNxtErCaps / mMaxErCaps;
			createProgressBar(Stringuistics.get("ModalUpgradeModule", "capacity", new string[]{mErCaps.ToString(), mNxtErCaps.ToString()}), mCapStat);
		}
	}
	
	/// <summary>
	/// Adds two bars: impact1_func is shown as damage and range_func as range.
	/// </summary>
	private void handleTowers(){
		if(_isTower){
			float mPdmg = Functions.run(_module.type()["impact1_func"], _moduleUpgrade);
			float mNxtPdmg = Functions.run(_module.type()["impact1_func"], _moduleUpgrade+1);
			float mMaxPdmg = Functions.run(_module.type()["impact1_func"], _maxUpgrade);
			float mPdStatus = mNxtPdmg/mMaxPdmg;
			createProgressBar(Stringuistics.get("ModalUpgradeModule", "damage", new string[]{mPdmg.ToString(), mNxtPdmg.ToString()}), mPdStatus);
				
			float mPrng = Functions.run(_module.type()["range_func"], _moduleUpgrade);
			float mNxtPrng = Functions.run(_module.type()["range_func"], _moduleUpgrade+1);
			float mMaxPrng = Functions.run(_module.type()["range_func"], _maxUpgrade);
			float mPrStatus = mNxtPrng/mMaxPrng;
			createProgressBar(Stringuistics.get("ModalUpgradeModule", "range", new string[]{mPrng.ToString(), mNxtPrng.ToString()}), mPrStatus);
		}
	}
	
	/// <summary>
	/// The only stat bar added for every module, whatever its type.
	/// </summary>
	private void handlePlating(){
		float mPlat = Functions.run(_module.type()["plating_func"], _moduleUpgrade);
		float mNxtPlat = Functions.run(_module.type()["plating_func"], _moduleUpgrade+1);
		float mMaxPlat = Functions.run(_module.type()["plating_func"], _maxUpgrade);
		float mStatus = mNxtPlat/mMaxPlat;
		createProgressBar(Stringuistics.get("ModalUpgradeModule", "plating", new string[]{mPlat.ToString(), mNxtPlat.ToString()}), mStatus);
	}
	
	/// <summary>
	/// Loads the prefab on each call and adds it under the grid inside the left vertical tray. It
	/// then sets the bar value and title and resets the grid cell height to 120.
	/// </summary>
	private void createProgressBar(string title, float progress) {
		GameObject prefab = Helpers.resourceLoad("ui/shared/sharedProgressBarTitle");
		GameObject parentTray = first("sharedTrayV", first("leftBox"));
		GameObject sampleGrid = ((UIGrid)parentTray.GetComponentInChildren(typeof(UIGrid))).gameObject;
		GameObject newChild = NGUITools.AddChild(sampleGrid, prefab);
		tray2AddChicklet(parentTray, newChild);
		GameObject progressBar = first("progressBarBackground", newChild);
		progressBar.GetComponent<UIProgressBar>().value = progress;
		setText("aboveText", title, newChild);
		
		UIGrid grid = parentTray.GetComponentInChildren<UIGrid>();
		grid.cellHeight = 120f;
	}
	
	private void handleDetails(){
		setText("textModalDescription", _module.type()["description"]);
		
		// Sets the default time icon; handleBottomRight then targets the left widget inside the
		// chosen panel.
		setImage("icon", "time", first("sharedIconWidgetLeft"), true);
		
		handleBottomRight();
		
		handleTrays();
	}
	
	private void handleBottomRight(){
		// Both the cost and the duration are priced at the next level and floored.
		int cost 		= (int)(Mathf.Floor(Functions.run(_module.type()["cost_func"], _moduleUpgrade+1)));
		int upgradeTime = (int)(Mathf.Floor(Functions.run(_module.type()["duration_func"], _moduleUpgrade+1)));

		// Type 1 uses doubleTrayPanel; handleTrays hides whichever panel is not used.
		string panel = _typeId == 1 ? "doubleTrayPanel" : "singleTrayPanel";
		
		setText("iconText", Convert.ToString(cost), first("sharedIconWidgetRight", first(panel)));
		setImage("icon", currencyIcon(2), first("sharedIconWidgetRight", first(panel)), true);
		
		if(_nanobots){
			// With nanobots, the left widget shows this price in place of the upgrade time.
			int nano = (int)(System.Math.Floor( (double)Functions.run(quickStr(42), _module.getInt("upgrade") +1) ));
			setText("iconText", nano, first("sharedIconWidgetLeft", first(panel)));
			setImage("icon", currencyIcon(10), first("sharedIconWidgetLeft", first(panel)), true);
		}else{
			string time = Helpers.TimeToHuman(Convert.ToString(upgradeTime), 2, false, true);
			// A duration of exactly 86400 seconds uses the one_day_text string instead of the
			// formatted time.
			if(upgradeTime == 86400){
				time = Stringuistics.get("ModalUpgradeModule", "one_day_text");	
			}
			setText("iconText", time, first("sharedIconWidgetLeft", first(panel)));
			setImage("icon", "time", first("sharedIconWidgetLeft", first(panel)), true);
		}
		
		// Binds the confirm button only while _firstFill is true.
		if(_firstFill){
			setButton(clickUpgrade, first(panel), "button");
		}
	}
	
	private void handleTrays(){
		if(_typeId == 1){
			first("singleTrayPanel").SetActive(false);
			handleCommandCenterTrays();
		}else{
			first("doubleTrayPanel").SetActive(false);
			handleSingleTray();
		}
	}
	
	private void handleSingleTray(){
		GameObject tray = first("sharedTrayH", first("rightBox"));
		trayClear(tray, true);
		
		handleBonusTray(tray);
	}
	
	/// <summary>
	/// The lower tray holds the bonus chicklets and the higher tray holds the unlock chicklets.
	/// </summary>
	private void handleCommandCenterTrays(){
		GameObject lowerTray = first("sharedTrayH", first("lowerDarkBox"));
		trayClear(lowerTray, true);
		
		GameObject higherTray = first("sharedTrayH", first("higherDarkBox"));
		trayClear(higherTray, true);
		
		handleBonusTray(lowerTray);
		handleUnlocks(higherTray);
	}
	
	private void handleBonusTray(GameObject tray){
		// Moves darkBox down 20 units and shows the nano blurb and the balance of currency 10.
		if(_nanobots){
			first("darkBox", first("rightBox")).transform.localPosition = new Vector3(0,-20,0);
			first("nanoBlurb").GetComponent<UILabel>().alpha = 1.0f;
			first("nanoBalance").GetComponentInChildren<UILabel>().text = Game.ME.currency(10) + string.Empty;
		}
		
		// Only bonus entries whose type is "drop" become chicklets; other entries are skipped.
		Dropper d = new Dropper(_module.type()["bonus"] as string);
		foreach(Dictionary<string,object> v in d.list){
			if(Convert.ToString(v["type"]) == "drop") {
				Dictionary<string,object> dropRow = TypeSelect.select("drop_sets", v["subtype"]) as Dictionary<string,object>;
				int subtype = Convert.ToInt32(v["subtype"]);
				createBonusChicklet(Convert.ToInt32(v["amount"]), subtype, tray);
			}
		}
	}

	private void createBonusChicklet(int amount, int subtypeId, GameObject tray){
		string nameOfChicklet = string.Empty;
		string prefabName = "chickletRewardBox";
		
		Dictionary<string, object> dictOfInfoToPopulateChicklet = new Dictionary<string, object>();
		dictOfInfoToPopulateChicklet["amount"] 			= amount;
		dictOfInfoToPopulateChicklet["subtype"] 		= subtypeId;
		
		tray2CreateChicklet(dictOfInfoToPopulateChicklet, prefabName, populateBonusChicklet, tray);
	}
	
	/// <summary>
	/// One chicklet for each module type whose allowed count grows at the next command centre
	/// level.
	/// </summary>
	private void handleUnlocks(GameObject tray){
		List<Dictionary<string,object>> upgrades = getUpgrades();
		
		foreach(Dictionary<string,object> upgrade in upgrades){
			Dictionary<string,object> row = upgrade["row"] as Dictionary<string,object>;
			int id = Convert.ToInt32(upgrade["id"]);
			string imgName = Convert.ToString(TypeSelect.select("modules", id)["flat"]);
			int howManyWillBeUnlocked = Convert.ToInt32(upgrade["amount"]);
			createTrayUnlockChicklet(howManyWillBeUnlocked, imgName, id, tray);
		}
	}
	
	private void createTrayUnlockChicklet(int amount, string image, int typeId, GameObject tray){
		Dictionary<string,object> dictOfInfoToPopulateChicklet = new Dictionary<string,object>();
		dictOfInfoToPopulateChicklet["amount"] = amount;
		dictOfInfoToPopulateChicklet["image"] = image;
		dictOfInfoToPopulateChicklet["id"] = typeId;
		
		tray2CreateChicklet(dictOfInfoToPopulateChicklet, "chickletRewardBox", populateDoubleTrayUnlockChicklet, tray);
	}
	
	/// <summary>
	/// Skips module id 1. Example: if the current level allows 2 of a type and the next allows 3,
	/// the amount is 1; equal counts add no entry.
	/// </summary>
	private List<Dictionary<string, object>> getUpgrades() {
		List<Dictionary<string, object>> upgrades = new List<Dictionary<string, object>>();
		
		TypeTable modules = TypeSelect.select("modules").where("id", 1, "!=");
		foreach(TypeRow<string,object> tr in modules){
			int typeId = Convert.ToInt32(tr["id"]);
			int cMaxAmt = Game.ME.maxModuleAvailableAtCurrentCommandCenterLevel(typeId);
			int nMaxAmt = Game.ME.maxModuleAvailableAtNextCommandCenterLevel(typeId);
			if(nMaxAmt > cMaxAmt){
				Dictionary<string,object> unlockDict = new Dictionary<string,object>();
				unlockDict.Add("row", tr);
				unlockDict.Add("id", typeId);
				unlockDict.Add("amount", nMaxAmt-cMaxAmt);
				upgrades.Add(unlockDict);
			}
		}
		return upgrades;
	}
}
