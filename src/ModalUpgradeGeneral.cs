/*
 * Lets the player pick how many levels to add to one ParadigmRow in a single purchase, then sends
 * that purchase to the server. The constructor builds the visual and calls fill. On its first run,
 * fill binds the labels and buttons, classifies the target by its row set name and renders
 * everything. The plus and minus buttons step _increments, which starts at 1, and each change
 * re-renders the counter, title, cost and balance through updateAll. Confirming either opens a
 * currency prompt for the shortfall, or disables every control and waits for the server reply,
 * which closes the modal and runs the optional callback.
 */
using System;
using UnityEngine;

public class ModalUpgradeGeneral : Modal {
	
	/// <summary>
	/// One value for each row set name that determineTargetType recognises.
	/// </summary>
	private enum TargetType{
		Interceptor,
		ShipActive,
		Weaponry,
		CrewActive,
		CapShipActive,
		CapShipPassive,
		CapShipDefense,
		CapShipWeapon,
		CapShipPlating
	}

	/// <summary>
	/// Cap on the resulting level, shared by every instance; 0 means no cap. With levelLimit 5 and
	/// current level 3, increase allows _increments up to 2, so level 5 is the highest reachable.
	/// </summary>
	public static int levelLimit = 0;
	
	/// <summary>
	/// Raised on each plus step that cannot add a level, whether it is blocked by _maxUpgrade or by
	/// levelLimit.
	/// </summary>
	public event Action PLUS_REACHED_LIMIT;
	
	/// <summary>
	/// Currency id, overwritten in determineTargetType. It is then used for the cost, the balance,
	/// the icons and the ResolveCurrency prompt.
	/// </summary>
	private int _currency = 1;
	/// <summary>
	/// Number of levels bought in one purchase. decrease never takes it below 1, and it is passed
	/// to the server as is.
	/// </summary>
	private int _increments = 1;
	private string _targetName = string.Empty;
	private ModalUpgradeGeneral.TargetType _targetType;
	/// <summary>
	/// Guards the one-time binding in fill, so press delegates are never attached twice.
	/// </summary>
	private bool _firstFill = true;
	private ParadigmRow _target;
	private Action _callback;
	
	private int _currentUpgrade;
	private int _maxUpgrade;
	
	private string _costFunction; 
	
	/// <summary>
	/// Repeater that runs while plus or minus is held; it is null when neither is held, so only one
	/// repeater exists at a time.
	/// </summary>
	private PressAndHold _pressAndHold;

	/// <summary>
	/// The callback is optional and is invoked only after the server replies to a confirmed
	/// upgrade.
	/// </summary>
	public ModalUpgradeGeneral (ParadigmRow target, Action callback = null) {
		_target = target;
		_callback = callback;
		
		createVisual();
		fill();
	}
	
	/// <summary>
	/// determineTargetType must run before updateAll, because the cost and title need
	/// _costFunction, _currentUpgrade and _targetName. The currency name and icons are read only
	/// after _currency has been replaced.
	/// </summary>
	private void fill() {
		if(_firstFill){
			_textModalCurrency = first("textModalCurrency").GetComponent<UILabel>();
			_iconTextCost = first("iconTextCost").GetComponent<UILabel>();
			_textModalCost = first("textModalCost").GetComponent<UILabel>();
			_iconTextHave = first("iconTextHave").GetComponent<UILabel>();
			_textModalHave = first("textModalHave").GetComponent<UILabel>();
			_textModalTitle = first("textModalTitle").GetComponent<UILabel>();
			_textLevel = first("textLevel").GetComponent<UILabel>();
			
			_upgradeButton = first("upgradePlus");
			_upgradeMinus = first("upgradeMinus");
			_upgrade = first("button", first("upgradeButton"));
			_cancel = first("button", first("cancelButton"));
	
			setButton(tapUpgradeButton, null, "upgradeButton");
			setButton(tapCancelButton, null, "cancelButton");
			
			// press is true on touch down and false on release, so a hold keeps repeating through
			// PressAndHold until the finger lifts.
			UIEventListener.Get(_upgradeButton).onPress += delegate(GameObject g, bool press){
				if(press){
					upgradePress();
				}else{
					upgradeRelease();
				}
			};
			UIEventListener.Get(_upgradeMinus).onPress += delegate(GameObject g, bool press){
				if(press){
					downgradePress();
				}else{
					downgradeRelease();
				}
			};
			
			determineTargetType();
			updateAll();
			
			_textModalCurrency.text = TypeSelect.select("currencies", _currency).getString("name", true);
			first("iconCost").GetComponentInChildren<UISprite>().spriteName = TypeSelect.select("currencies", _currency).getString("icon", false);
			first("iconHave").GetComponentInChildren<UISprite>().spriteName = TypeSelect.select("currencies", _currency).getString("icon", false);
		}
		// Runs on every call to fill, not only the first.
		handleLevelLimit();
		_firstFill = false;
	}

	/// <summary>
	/// Greys out the confirm button (_upgrade) and the plus button (_upgradeButton) when the
	/// current level already meets levelLimit. Minus and cancel stay usable.
	/// </summary>
	private void handleLevelLimit(){
		if(levelLimit > 0 && _currentUpgrade >= levelLimit){
			_upgrade.GetComponent<UIButton>().enabled = false;
			_upgrade.GetComponent<BoxCollider>().enabled = false;
			_upgrade.GetComponent<UIButton>().UpdateColor(true);
			_upgrade.GetComponent<UISprite>().alpha = 0.4f;
			
			_upgradeButton.GetComponent<BoxCollider>().enabled = false;
			_upgradeButton.GetComponent<UIButton>().UpdateColor(true);
			_upgradeButton.GetComponent<UISprite>().alpha = 0.4f;
		}
	}
	
	/// <summary>
	/// Greys every control while the server request is pending. Plus and minus lose only their
	/// colliders; their UIButton stays enabled.
	/// </summary>
	private void disableButtons(){
		_upgrade.GetComponent<UIButton>().enabled = false;
		_upgrade.GetComponent<BoxCollider>().enabled = false;
		_upgrade.GetComponent<UIButton>().UpdateColor(true);
		_upgrade.GetComponent<UISprite>().alpha = 0.4f;
		_cancel.GetComponent<UIButton>().enabled = false;
		_cancel.GetComponent<BoxCollider>().enabled = false;
		_cancel.GetComponent<UIButton>().UpdateColor(true);
		_cancel.GetComponent<UISprite>().alpha = 0.4f;
		
		_upgradeButton.GetComponent<BoxCollider>().enabled = false;
		_upgradeButton.GetComponent<UIButton>().UpdateColor(true);
		_upgradeButton.GetComponent<UISprite>().alpha = 0.4f;
		_upgradeMinus.GetComponent<BoxCollider>().enabled = false;
		_upgradeMinus.GetComponent<UIButton>().UpdateColor(true);
		_upgradeMinus.GetComponent<UISprite>().alpha = 0.4f;
	}
	
	/// <summary>
	/// Compares the total cost of all selected levels with the balance. When the balance is short,
	/// ResolveCurrency gets the shortfall and this method as its retry action; for example, a cost
	/// of 150 with a balance of 100 passes 50.
	/// </summary>
	private void tapUpgradeButton(){
		if(calculateCost() > Game.ME.currency(_currency)){
			new ResolveCurrency(_currency, calculateCost() - Game.ME.currency(_currency), tapUpgradeButton, delegate(){}, ResolveCurrency.PromptMode.Prompt);
		}else{
			disableButtons();
			Game.CONTROLLER.server.UpgradeGeneral(_target, _increments, afterUpgrade);
		}
	}
	/// <summary>
	/// Closes the modal first, then runs the callback if one was given.
	/// </summary>
	private void afterUpgrade(ServerRequest s){
		close();
		if(_callback != null){
			_callback.Invoke();
		}
	}
	private void tapCancelButton(){
		close();
	}
	
	private UILabel _textModalCurrency;
	private UILabel _iconTextCost;
	private UILabel _textModalCost;
	private UILabel _iconTextHave;
	private UILabel _textModalHave;
	private UILabel _textModalTitle;
	private UILabel _textLevel;
	
	private GameObject _upgradeButton, _upgradeMinus, _upgrade, _cancel;

	/// <summary>
	/// The first step happens immediately and PressAndHold repeats it. The sound plays only when a
	/// new hold starts.
	/// </summary>
	private void upgradePress(){
		increase();
		if(_pressAndHold == null){
			_pressAndHold = new PressAndHold(increase);
			SoundPlayer.PlaySound("buttonIncrease");
		}
	}
	private void upgradeRelease(){
		if(_pressAndHold != null){
			_pressAndHold.dispose();
			_pressAndHold = null;
		}
	}
	/// <summary>
	/// Unlike upgradePress, this steps only when no hold is already running.
	/// </summary>
	private void downgradePress(){
		if(_pressAndHold == null){
			decrease();
			_pressAndHold = new PressAndHold(decrease);
			SoundPlayer.PlaySound("buttonDecrease");
		}
	}
	private void downgradeRelease(){
		if(_pressAndHold != null){
			_pressAndHold.dispose();
			_pressAndHold = null;
		}
	}

	/// <summary>
	/// Example: current 2, max 5, increments 2 gives 4 &lt; 5, so increments becomes 3 (level 5).
	/// On the next press 5 &lt; 5 fails, so the highest reachable level equals _maxUpgrade. Plus is
	/// then greyed unless it carries a UIPanel, and the event fires.
	/// </summary>
	private void increase(){
		if((_currentUpgrade + _increments) < _maxUpgrade && (levelLimit == 0 || (_currentUpgrade + _increments) < levelLimit)){
			_increments ++;
			updateAll();
		}else{
			if(_upgradeButton.GetComponent<UIPanel>() == null){
				_upgradeButton.GetComponent<BoxCollider>().enabled = false;
				_upgradeButton.GetComponent<UIButton>().UpdateColor(true);
				_upgradeButton.GetComponent<UISprite>().alpha = 0.4f;
			}
			
			if (PLUS_REACHED_LIMIT != null) {
				PLUS_REACHED_LIMIT ();
			}
		}
	}
	
	/// <summary>
	/// Stops at 1. Each successful step re-enables the plus collider and restores its alpha,
	/// undoing the greying done by increase.
	/// </summary>
	private void decrease(){
		if(_increments > 1){
			_upgradeButton.GetComponent<BoxCollider>().enabled = true;
			_upgradeButton.GetComponent<UISprite>().alpha = 1;
			
			_increments --;
			updateAll();
		}
	}
	
	/// <summary>
	/// Each branch reads the current level, the maximum, the cost function and the display name
	/// from a different place. The currency comes from a level_functions row picked by a fixed id
	/// for each kind. If the name matches no branch, these fields keep their defaults.
	/// </summary>
	private void determineTargetType(){
		if(_target.rowSet.name == "interceptors"){
			_targetType = TargetType.Interceptor;
			_currency = TypeSelect.select("level_functions", 91).getInt("level_func");
			_currentUpgrade = _target.getInt("upgrade");
			_maxUpgrade = _target.type().getInt("max_upgrade");
			_costFunction = _target.type().getString("cost_func", false);
			// The display name is the rarity name, a space, then the type name.
			_targetName = TypeSelect.select("rarities", _target.type().getInt("rarity")).getString("name", true) + " " + _target.type().getString("name", true);
		}else if(_target.rowSet.name == "ships"){
			_targetType = TargetType.ShipActive;
			_currency = TypeSelect.select("level_functions", 92).getInt("level_func");
			_currentUpgrade = _target.getInt("ability_upgrade");
			// For ships, the limits and cost come from the ability row that the ship's type points
			// to.
			TypeRow<string,object> ab = TypeSelect.select("abilities", _target.type().getInt("ability"));
			_maxUpgrade = ab.getInt("max_upgrade");
			_costFunction = ab.getString("upgrade_cost_func", false);
			_targetName = ab.getString("name", true);
		}else if(_target.rowSet.name == "weaponry"){
			_targetType = TargetType.Weaponry;
			_currency = TypeSelect.select("level_functions", 93).getInt("level_func");
			_currentUpgrade = _target.getInt("upgrade");
			TypeRow<string,object> wp = _target.type();
			_maxUpgrade = wp.getInt("max_upgrade");
			_costFunction = wp.getString("cost_func", false);
			_targetName = wp.getString("name", true);
		}else if(_target.rowSet.name == "crew"){
			_targetType = TargetType.CrewActive;
			_currency = TypeSelect.select("level_functions", 94).getInt("level_func");
			_currentUpgrade = _target.getInt("active_ability_upgrade");
			// For crew, the ability id is read from the row itself, not from its type.
			TypeRow<string,object> ab = TypeSelect.select("abilities", _target.getInt("active_ability"));
			_maxUpgrade = ab.getInt("max_upgrade");
			_costFunction = ab.getString("upgrade_cost_func", false);
			_targetName = ab.getString("name", true);
		}else if(_target.rowSet.name == "capital_ship_active"){
			_targetType = TargetType.CapShipActive;
			_currency = TypeSelect.select("level_functions", 95).getInt("level_func");
			_currentUpgrade = _target.getInt("upgrade");
			_maxUpgrade = _target.type().getInt("max_upgrade");
			_costFunction = _target.type().getString("upgrade_cost_func", false);
			_targetName = TypeSelect.select("abilities", _target.type().getInt("ability")).getString("name", true);
		}else if(_target.rowSet.name == "capital_ship_passives"){
			_targetType = TargetType.CapShipPassive;
			_currency = TypeSelect.select("level_functions", 96).getInt("level_func");
			_currentUpgrade = _target.getInt("upgrade");
			_maxUpgrade = _target.type().getInt("max_upgrade");
			_costFunction = _target.type().getString("upgrade_cost_func", false);
			_targetName = TypeSelect.select("abilities", _target.type().getInt("ability")).getString("name", true);
		}else if(_target.rowSet.name == "capital_ship_defense"){
			_targetType = TargetType.CapShipDefense;
			_currency = TypeSelect.select("level_functions", 97).getInt("level_func");
			_currentUpgrade = _target.getInt("upgrade");
			_maxUpgrade = _target.type().getInt("max_upgrade");
			_costFunction = _target.type().getString("upgrade_cost_func", false);
			_targetName = TypeSelect.select("abilities", _target.type().getInt("ability")).getString("name", true);
		}else if(_target.rowSet.name == "capital_ship_weapons"){
			_targetType = TargetType.CapShipWeapon;
			_currency = TypeSelect.select("level_functions", 98).getInt("level_func");
			_currentUpgrade = _target.getInt("upgrade");
			_maxUpgrade = _target.type().getInt("max_upgrade");
			_costFunction = _target.type().getString("upgrade_cost_func", false);
			_targetName = _target.type().getString("name", true);
		}else if(_target.rowSet.name == "capital_ship_plating"){
			_targetType = TargetType.CapShipPlating;
			_currency = TypeSelect.select("level_functions", 99).getInt("level_func");
			_currentUpgrade = _target.getInt("upgrade");
			_maxUpgrade = _target.type().getInt("max_upgrade");
			_costFunction = _target.type().getString("upgrade_cost_func", false);
			_targetName = _target.type().getString("name", true);
		}
	}
	
	private void updateAll(){
		updateCounter();
		updateTitle();
		updateCost();
		updateHave();
	}

	private void updateCost(){
		_iconTextCost.text = "x" + calculateCost();
		// The cost and the balance turn red together whenever the balance is below the total cost.
		_iconTextCost.color = Game.ME.currency(_currency) < calculateCost() ? Color.red : Color.white;
	}
	private void updateHave(){
		_iconTextHave.text = "x" + Game.ME.currency(_currency);
		_iconTextHave.color = Game.ME.currency(_currency) < calculateCost() ? Color.red : Color.white;
	}
	
	private void updateCounter(){
		_textLevel.text = "+" + _increments;
	}

	private void updateTitle(){
		// The title shows the level that would be reached: the current level plus _increments.
		_textModalTitle.text = Stringuistics.get("ModalUpgradeGeneral", "upgrade_to_level", new string[]{_targetName, (_currentUpgrade+_increments).ToString()});
	}
	
	/// <summary>
	/// Adds up the price of each level being bought, flooring each one separately. Example: current
	/// 3 with increments 2 evaluates the cost function at 4 and 5; values of 10.7 and 12.2 give 10
	/// + 12 = 22.
	/// </summary>
	private int calculateCost(){
		int tempCost = 0;
		for(int i=1; i<=_increments; i++){
			tempCost += Mathf.FloorToInt(Functions.run(_costFunction, new object[]{_currentUpgrade + i}));
		}
		return tempCost;
	}
}
