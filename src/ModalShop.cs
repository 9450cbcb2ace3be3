/*
 * Builds and drives a shop dialog with two screens. The main screen shows category boxes with
 * badge counters and sale timers. The category screen fills a shared tray with one card
 * ("chicklet") per shop row read through TypeSelect. The constructor builds the visual and calls
 * fill once, which caches named child objects, wires the box buttons and turns an initial category
 * into category mode. open then shows the screen for the current mode and subscribes to currency
 * updates, and close removes that subscription. Tap handlers change _mode and _category and call
 * fill again to redraw, while purchase callbacks log analytics, show results and usually close the
 * dialog.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class ModalShop : Modal
{
	/// <summary>
	/// None means no initial category, so the shop opens on the main screen; the other values pick
	/// which fill routine fillCategoryChicklets runs.
	/// </summary>
	public enum ShopCategory
	{
		None,
		Packs,
		Credits,
		BaseModules,
		DefenseModules,
		Items,
	}
	
	/// <summary>
	/// MainScreen shows the category boxes; Category shows the tray for the current _category.
	/// </summary>
	public enum ShopMode
	{
		MainScreen,
		Category,
	}
	
	/// <summary>
	/// Set to the opened shop in open and set back to null in close. Only one instance is tracked,
	/// so opening a second shop replaces it and closing either shop clears it.
	/// </summary>
	public static ModalShop CURRENT;
	
	/// <summary>
	/// Kept from the constructor and read only during the first fill, by updateCache, to start
	/// directly in category mode.
	/// </summary>
	private ShopCategory _initialCategory;
	private bool _disableBackButton;
	/// <summary>
	/// These defaults give the main screen; _category only matters once _mode is Category.
	/// </summary>
	private ShopMode _mode = ShopMode.MainScreen;
	private ShopCategory _category = ShopCategory.Packs;
	/// <summary>
	/// These GameObject fields are looked up by name once in updateCache and reused on every later
	/// redraw.
	/// </summary>
	private GameObject _mainScreen;
	private GameObject _categoryScreen;
	private GameObject _baseModuleCounter;
	private GameObject _defenseModuleCounter;
	private GameObject _packCounter;
	private GameObject _creditSaleCounter;
	private GameObject _packSaleCounter;
	private GameObject _tray;
	private GameObject _currency1Icon;
	private GameObject _currency1Value;
	private GameObject _currency2Icon;
	private GameObject _currency2Value;
	private GameObject _currency3Icon;
	private GameObject _currency3Value;
	/// <summary>
	/// True until the end of the first fill call. It gates the one-time caching and button wiring,
	/// and that first call skips the screen switch because open does it.
	/// </summary>
	bool _firstFill = true;
	
	/// <summary>
	/// Order matters: createVisual must build the hierarchy before fill, because fill's first pass
	/// looks up children by name.
	/// </summary>
	public ModalShop(ShopCategory initialCategory = ShopCategory.None, bool disableBackButton = false)
	{
		_initialCategory = initialCategory;
		_disableBackButton = disableBackButton;
		
		createVisual();
		fill();
	}
	
	/****************************************************************************************/
	
	public override void open()
	{
		// The currency listener added at the end of this method is paired with the removal in
		// close. C# events keep duplicates, so each open needs a matching close.
		base.open();

		ModalShop.CURRENT = this;
		
		// Same switch as the later branch of fill. It is needed here because the constructor's
		// first fill only caches and wires.
		if (_mode == ShopMode.MainScreen)
		{
			NGUITools.SetActive(_categoryScreen, false);
			NGUITools.SetActive(_mainScreen, true);
			
			fillMainCounters();
		}
		else if (_mode == ShopMode.Category)
		{
			NGUITools.SetActive(_categoryScreen, true);
			NGUITools.SetActive(_mainScreen, false);
			
			fillCategoryChicklets();
		}
		
		// Add update listeners
		Game.ME["currencies"].UPDATE += currenciesUpdated;
	}
	
	/****************************************************************************************/
	
	public override void close()
	{
		base.close();
		
		// Clearing CURRENT and unsubscribing currenciesUpdated stops a closed shop from redrawing
		// its currency labels.
		ModalShop.CURRENT = null;
		
		// Remove update listeners
		Game.ME["currencies"].UPDATE -= currenciesUpdated;
	}
	
	/****************************************************************************************/
	
	private void updateCache()
	{
		// Runs only during the first fill, so every first() lookup below happens once and later
		// calls do nothing.
		if (_firstFill)
		{
			_mainScreen = first("mainScreen");
			_categoryScreen = first("categoryScreen");
			
			// The prefab must contain these 'counter' and 'timer' children. Transform.Find returns
			// null when a child is missing, and reading .gameObject from it would then throw.
			_baseModuleCounter = first("bottomLeftBox").transform.Find("counter").gameObject;
			_defenseModuleCounter = first("bottomMidBox").transform.Find("counter").gameObject;
			_creditSaleCounter = first("topRightBox").transform.Find("timer").gameObject;
			_packSaleCounter = first("topLeftBox").transform.Find("timer").gameObject;
			_packCounter = first("topLeftBox").transform.Find("counter").gameObject;
			
			// The three currency slots are positional. Their parents are named for carbon, credits
			// and cold matter, but fillCategoryCurrencies decides which currency each slot
			// actually shows.
			_currency1Icon = first("icon", first("carbonValue"));
			_currency2Icon = first("icon", first("creditsValue"));
			_currency3Icon = first("icon", first("coldMatterValue"));
			
			_currency1Value = first("iconText", first("carbonValue"));
			_currency2Value = first("iconText", first("creditsValue"));
			_currency3Value = first("iconText", first("coldMatterValue"));
			
			_tray = first("sharedTrayH");
			
			// An initial category becomes category mode here, before open runs, so open shows the
			// tray directly.
			if (_initialCategory != ShopCategory.None)
			{
				_mode = ShopMode.Category;
				_category = _initialCategory;
			}
		}
	}
	
	/// <summary>
	/// Read-only view of the current screen mode for code outside the class.
	/// </summary>
	public ShopMode mode
	{
		get { return _mode;}
	}
	
	/****************************************************************************************/
	
	private void fill()
	{
		// updateCache must run before _firstFill is cleared at the end of this method, or the
		// caching would never happen.
		updateCache();
		
		// Set buttons
		if (_firstFill)
		{
			// Wired only on the first call; later fills reuse the same handlers.
			setButton(tapPacks, null, "topLeftBox");
			setButton(tapCredits, null, "topRightBox");
			setButton(tapBaseModules, null, "bottomLeftBox");
			setButton(tapDefenseModules, null, "bottomMidBox");
			setButton(tapItems, null, "bottomRightBox");
			setButton(tapBack, null, "back");
		}
		
		// Visibility
		if (!_firstFill)
		{
			if (_mode == ShopMode.MainScreen)
			{
				NGUITools.SetActive(_categoryScreen, false);
				NGUITools.SetActive(_mainScreen, true);
				
				fillMainCounters();
			}
			else if (_mode == ShopMode.Category)
			{
				NGUITools.SetActive(_categoryScreen, true);
				NGUITools.SetActive(_mainScreen, false);
				
				fillCategoryChicklets();
			}
		}
		else
		{
			// Cleared only here, after caching and wiring, so every later fill takes the redraw
			// branch.
			_firstFill = false;
		}
	}
	
	/****************************************************************************************/

	private void fillMainCounters()
	{		
		// Base module counter
		int additionalBaseModules = availableBaseModuleCount;
		// Alpha 0 hides the badge when the count is zero; the label is still set, to "0" in that
		// case.
		_baseModuleCounter.GetComponent<UIWidget>().alpha = additionalBaseModules > 0 ? 1 : 0;
		_baseModuleCounter.GetComponentInChildren<UILabel>().text = "" + additionalBaseModules;
		
		// Defense module counter
		int additionalDefenseModules = availableDefenseModuleCount;
		_defenseModuleCounter.GetComponent<UIWidget>().alpha = additionalDefenseModules > 0 ? 1 : 0;
		_defenseModuleCounter.GetComponentInChildren<UILabel>().text = "" + additionalDefenseModules;
		
		// Pack counter
		int packCount = Game.ME.currency(Currency.FREE_PACK) + Game.ME.currency(Currency.PACK) + Mathf.FloorToInt((float)Game.ME.currency(Currency.IMMORTALIS) / 2000f) + Mathf.FloorToInt((float)Game.ME.currency(Currency.CREDIT_FE) / 100f);
		// The pack badge sums free and paid packs plus whole multiples of 2000 Immortalis and of
		// 100 CREDIT_FE, each floored separately. For example, 1 free pack, 0 packs, 4500
		// Immortalis and 250 CREDIT_FE give 1 + 0 + 2 + 2 = 5.
		_packCounter.GetComponent<UIWidget>().alpha = packCount > 0 ? 1 : 0;
		_packCounter.GetComponentInChildren<UILabel>().text = "" + packCount;
		
		// Credit sale
		List<TypeRow<string, object>> creditSales = TypeSelect.select("iap").where("sale_start", ServerTime.get(), "<=").where("sale_end", ServerTime.get(), ">=").sort("sale_end", false);
		// Only 'iap' rows whose sale window contains the server time count, with both ends
		// inclusive. The timer shows the seconds left until the sale_end of the first row after
		// sorting, formatted by TimeToHuman.
		if (creditSales.Count > 0)
		{
			_creditSaleCounter.GetComponent<UIWidget>().alpha = 1;
			
			int timeLeft = Convert.ToInt32(creditSales[0]["sale_end"]) - ServerTime.get();
			_creditSaleCounter.GetComponentInChildren<UILabel>().text = Helpers.TimeToHuman(timeLeft, 2, false, true);
		}
		else
		{
			_creditSaleCounter.GetComponent<UIWidget>().alpha = 0;
		}
		
		// Pack sale
		List<TypeRow<string, object>> packSales = TypeSelect.select("packs").where("sale_start", ServerTime.get(), "<=").where("sale_end", ServerTime.get(), ">=").sort("sale_end", false);
		// Same as the credit sale block, but over the 'packs' table and the pack box timer.
		if (packSales.Count > 0)
		{
			_packSaleCounter.GetComponent<UIWidget>().alpha = 1;
			
			int timeLeft = Convert.ToInt32(packSales[0]["sale_end"]) - ServerTime.get();
			_packSaleCounter.GetComponentInChildren<UILabel>().text = Helpers.TimeToHuman(timeLeft, 2, false, true);
		}
		else
		{
			_packSaleCounter.GetComponent<UIWidget>().alpha = 0;
		}
	}
	
	/****************************************************************************************/
	
	private void fillCategoryChicklets()
	{
		// Clears the tray before creating one category's cards, so switching categories does not
		// mix cards.
		trayClear(_tray, true);
		
		if (_category == ShopCategory.Packs)
		{
			fillChickletsPacks();
		}
		else if (_category == ShopCategory.Credits)
		{
			fillChickletsCredits();
		}
		else if (_category == ShopCategory.BaseModules)
		{
			fillChickletsBaseModules();
		}
		else if (_category == ShopCategory.DefenseModules)
		{
			fillChickletDefenseModules();
		}
		else if (_category == ShopCategory.Items)
		{
			fillChickletsItems();
		}
		
		// Fill currencies
		fillCategoryCurrencies();
	}
	
	/****************************************************************************************/

	private void fillCategoryCurrencies()
	{
		// Packs show energy, CREDIT_FE and Immortalis; every other category shows cold matter,
		// energy and carbon in the same three slots. Each icon name comes from the 'currencies'
		// row's icon column, and each value from the player's current balance.
		if (_category == ShopCategory.Packs)
		{
			_currency1Icon.GetComponentInChildren<UISprite>().spriteName = "" + TypeSelect.select("currencies", Currency.ENERGY)["icon"];
			_currency1Value.GetComponentInChildren<UILabel>().text = "" + Game.ME.currency(Currency.ENERGY);
			_currency2Icon.GetComponentInChildren<UISprite>().spriteName = "" + TypeSelect.select("currencies", Currency.CREDIT_FE)["icon"];
			_currency2Value.GetComponentInChildren<UILabel>().text = "" + Game.ME.currency(Currency.CREDIT_FE);
			_currency3Icon.GetComponentInChildren<UISprite>().spriteName = "" + TypeSelect.select("currencies", Currency.IMMORTALIS)["icon"];
			_currency3Value.GetComponentInChildren<UILabel>().text = "" + Game.ME.currency(Currency.IMMORTALIS);
		}
		else
		{
			_currency1Icon.GetComponentInChildren<UISprite>().spriteName = "" + TypeSelect.select("currencies", Currency.COLD_MATTER)["icon"];
			_currency1Value.GetComponentInChildren<UILabel>().text = "" + Game.ME.currency(Currency.COLD_MATTER);
			_currency2Icon.GetComponentInChildren<UISprite>().spriteName = "" + TypeSelect.select("currencies", Currency.ENERGY)["icon"];
			_currency2Value.GetComponentInChildren<UILabel>().text = "" + Game.ME.currency(Currency.ENERGY);
			_currency3Icon.GetComponentInChildren<UISprite>().spriteName = "" + TypeSelect.select("currencies", Currency.CARBON)["icon"];
			_currency3Value.GetComponentInChildren<UILabel>().text = "" + Game.ME.currency(Currency.CARBON);
		}
		
		// Free aspect plus MakePixelPerfect resizes each sprite to its own pixel size, because the
		// sprite shown in each slot changes between categories.
		_currency1Icon.GetComponentInChildren<UISprite>().keepAspectRatio = UIWidget.AspectRatioSource.Free;
		_currency2Icon.GetComponentInChildren<UISprite>().keepAspectRatio = UIWidget.AspectRatioSource.Free;
		_currency3Icon.GetComponentInChildren<UISprite>().keepAspectRatio = UIWidget.AspectRatioSource.Free;

		_currency1Icon.GetComponentInChildren<UISprite>().MakePixelPerfect();
		_currency2Icon.GetComponentInChildren<UISprite>().MakePixelPerfect();
		_currency3Icon.GetComponentInChildren<UISprite>().MakePixelPerfect();
	}
	
	/****************************************************************************************/
	
	private void fillChickletsPacks()
	{
		// Sets the shared grid's cell size for this category's card prefab before the cards are
		// created.
		setCellSize(1100, 952);
		List<TypeRow<string, object>> data = TypeSelect.select("packs").sort("id", false);
		tray2CreateChicklets(data, "chickletShopPack", fillChickletPack, _tray);
	}
	
	private void fillChickletPack(GameObject chicklet, Dictionary<string, object> packType)
	{
		// The card is named after its zero-padded id, for example id 7 becomes '0007', so names
		// compare in string order as ids do up to four digits.
		chicklet.name = ("" + packType["id"]).PadLeft(4, '0');
		
		// A sale runs while sale_start <= now <= sale_end by server time. During a sale the shown
		// price is sale_cost, and the normal cost stays in itemCostWas for the tag.
		bool sale = Convert.ToInt32(packType["sale_start"]) <= ServerTime.get() && Convert.ToInt32(packType["sale_end"]) >= ServerTime.get();
		
		int countFree = Convert.ToInt32(packType["packs_free"]);
		int currencyType = Convert.ToInt32(packType["currency"]);
		string currencyIcon = "" + TypeSelect.select("currencies", currencyType)["icon"];
		int itemCost = Convert.ToInt32(packType["cost"]);
		int itemCostWas = itemCost;
		if (sale) itemCost = Convert.ToInt32(packType["sale_cost"]);
		
		int saleEndsInSeconds = 0;
		if (sale) saleEndsInSeconds = Convert.ToInt32(packType["sale_end"]) - ServerTime.get();
		
		setText("textChickletTitle", "" + packType["name"], chicklet);
		setImage("priceMain", currencyIcon, chicklet);
		setText("priceText", "" + itemCost, chicklet);
		setImage("art", "" + packType["flat"], chicklet);
		// The delegate captures this row, so each card's button buys its own pack.
		setButton(delegate() {
		    tapBuyPack(packType);
		}, chicklet, "buyButton");

		// Packs free
		if (countFree == 0)
		{
			// With no free packs the whole freePacks group is removed. Otherwise the count uses
			// the 'pack' string for exactly one and 'packs' for any other number.
			NGUITools.Destroy(first("freePacks", chicklet));
		}
		else
		{
			setText("textChickletFreeValue", countFree + " " + (countFree == 1 ? Stringuistics.get("ModalShop", "pack") : Stringuistics.get("ModalShop", "packs")), chicklet);
		}
		
		// Sale stuff
		if (!sale)
		{
			// Without a sale, the sale widgets are destroyed and the pricer moves to y -302 in
			// their place.
			NGUITools.Destroy(first("saleTopLeft", chicklet));
			NGUITools.Destroy(first("textChickletEnds", chicklet));
			NGUITools.Destroy(first("saleTag", chicklet));
			
			first("pricer", chicklet).transform.localPosition = new Vector3(0, -302, 0);
		}
		else
		{
			setText("textChickletEnds", Stringuistics.get("ModalShop", "sale_ends", Helpers.TimeToHuman(saleEndsInSeconds, 2, false, true)), chicklet);
			setText("saleTagAmount", "" + itemCost, chicklet);
			setText("saleTagWasAmount", "" + itemCostWas, chicklet);
		}
		
		// Pack ids 4, 6 and 7 get their own guarantee rows and nudged positions; every other id
		// keeps the prefab layout unchanged.
		int packtypeid = Convert.ToInt32(packType["id"]);
		switch (packtypeid)
		{
		// Id 4 keeps only the guaranteedEpic slot and shows itemImmortal in it. It removes the
		// cores text and shifts the items text 90 and the payout 15 to the right.
		case 4:
			setImage("guaranteedEpic", "itemImmortal", chicklet);
			NGUITools.Destroy(first("guaranteedLegendary", chicklet));
			NGUITools.Destroy(first("guaranteedImmortal", chicklet));
			setText("textChickletItems", Stringuistics.get("ModalShop", "guaranteed"), chicklet);
			NGUITools.Destroy(first("textChickletCores", chicklet));
			
			Vector3 positionItem = first("textChickletItems", chicklet).transform.localPosition;
			positionItem.x += 90;
			first("textChickletItems", chicklet).transform.localPosition = positionItem;
			
			positionItem = first("itemPayout", chicklet).transform.localPosition;
			positionItem.x += 15;
			first("itemPayout", chicklet).transform.localPosition = positionItem;

			break;
		// Ids 6 and 7 remove the epic slot, move the legendary and immortal slots 75 to the left
		// and shift the payout 35 to the right.
		case 6:
		case 7:
			NGUITools.Destroy(first("guaranteedEpic", chicklet));
			setText("textChickletCores", Stringuistics.get("ModalShop", "three_or_more_immortal_core"), chicklet);
			setText("textChickletItems", Stringuistics.get("ModalShop", "guaranteed_one_of"), chicklet);

			Vector3 positionLegendary = first("guaranteedLegendary", chicklet).transform.localPosition;
			positionLegendary.x -= 75;
			first("guaranteedLegendary", chicklet).transform.localPosition = positionLegendary;
			
			positionLegendary = first("guaranteedImmortal", chicklet).transform.localPosition;
			positionLegendary.x -= 75;
			first("guaranteedImmortal", chicklet).transform.localPosition = positionLegendary;
			
			Vector3 position = first("itemPayout", chicklet).transform.localPosition;
			position.x += 35;
			first("itemPayout", chicklet).transform.localPosition = position;
			break;
		}
	}
	
	/****************************************************************************************/

	private void fillChickletsCredits()
	{
		setCellSize(620, 952);
		// Lists IAP rows whose hidden column is not 1, sorted on the usd column.
		List<TypeRow<string, object>> data = TypeSelect.select("iap").where("hidden",1,"!=").sort("usd", false);
		tray2CreateChicklets(data, "chickletModalShopCredits", fillChickletCredits, _tray);
	}
	
	/// <summary>
	/// Fills one credit card with its base amount and VIP points. During a sale it adds gold
	/// styling, a countdown and a bonus breakdown; otherwise it hides the timer and shows a plain
	/// bonus line.
	/// </summary>
	private void fillChickletCredits(GameObject chicklet, Dictionary<string, object> creditType)
	{
		setText("textChickletTitle", creditType["name"], chicklet);
		setButton(delegate() {
		    tapBuyCredits(creditType);
		}, first("sharedOrangeButton", chicklet), "button");
		
		// The buy button text is the localized price that PublishingIAPLocalCurrency returns for
		// this IAP id.
		setText("textButtonBuy", PublishingIAPLocalCurrency.get(Convert.ToInt32(creditType["id"])), chicklet);
		
		int creditAmount = Convert.ToInt32(creditType["credits"]);
		int credits = Convert.ToInt32(creditType["id"]);
		
		string description = "" + creditAmount;
		
		setText("desText", description, chicklet);
		
		string iconsprite = "credits";
		setImage("creditIcon", iconsprite, chicklet);
		
		// The package art is picked by id offset, for example id 12 gives 'creditsPackage3'.
		setImage("mainIcon", "creditsPackage" + (credits - 9), chicklet);
		
		int sale_start = Convert.ToInt32(creditType["sale_start"]);
		int sale_end = Convert.ToInt32(creditType["sale_end"]);
		bool sale = sale_start <= ServerTime.get() && sale_end >= ServerTime.get();
		
		// Seconds until sale_end. This value is only written to a label inside the sale branch.
		int saletimer = sale_end - ServerTime.get();
		
		int vipPoints = Convert.ToInt32(creditType["vip_points"]);
		setText("vipText", vipPoints.ToString(), chicklet);
		
		if (sale)
		{
			setText("desText", creditType["sale_credits"], chicklet);
			// During a sale, the amount text switches to sale_credits and turns gold, which is the
			// colour (1, 0.8, 0).
			first("desText", chicklet).GetComponent<UILabel>().color = new Color(255/255f, 204/255f ,0/255f);
			
			setText("number", Helpers.TimeToHuman(saletimer, 2, false, true) + " Left", first("timer", chicklet));
			
			setText("textChickletTitle", Stringuistics.get("ModalShop", "sale_active"), chicklet);
			first("textChickletTitle", chicklet).GetComponent<UILabel>().color = new Color(255/255f, 204/255f, 0/255f);
			first("background", chicklet).GetComponent<UISprite>().spriteName = "FRAME_THIN_BLUE";
			
			int bonusAmount = Convert.ToInt32(creditType["bonus_amount"]);
			
			if (bonusAmount > 0)
			{
				int normalCredits = Convert.ToInt32(creditType["credits"]);
				int bonusCredits = Convert.ToInt32(creditType["sale_credits"]);

				// The breakdown shows the base amount plus the difference. For example, credits
				// 500, sale_credits 600 and bonus_amount 20 give '20% ' plus the bonus string,
				// then '500 + 100' on the next line.
				setText("bonus", bonusAmount + "% " + Stringuistics.get("ModalShop", "bonus") + "\n" + normalCredits + " + " + (bonusCredits - normalCredits), chicklet);
			}
			else
			{
				setText("bonus", Stringuistics.get("ModalShop", "no_bonus"), chicklet);
			}
		}
		else
		{
			first("timer", chicklet).SetActive(false);
			
			int bonusAmount = Convert.ToInt32(creditType["bonus_amount"]);
			if (bonusAmount > 0)
			{
				setText("bonus", bonusAmount + "% " + Stringuistics.get("ModalShop", "bonus_big"), chicklet);
			}
			else
			{
				setText("bonus", Stringuistics.get("ModalShop", "no_bonus"), chicklet);
			}
		}

		// Sale cards get the prefix '0_' and others '1_', followed by the padded id; for example,
		// id 12 on sale becomes '0_0012'.
		chicklet.name = (sale ? "0_" : "1_") + Convert.ToString(creditType["id"]).PadLeft(4, '0');
	}
	
	/****************************************************************************************/
	
	private void fillChickletsBaseModules()
	{
		setCellSize(600, 952);
		// Base modules are rows with defense 0, and id 1 is left out of this list. The badge sum
		// in availableBaseModuleCount applies no such exclusion.
		TypeTable data = TypeSelect.select("modules").where("defense", 0, "=").where("id", 1, "!=");
		List<TypeRow<string, object>> sortedData = data.sort("id", true);
		tray2CreateChicklets(sortedData, "chickletShopModule", fillChickletModule, _tray);
	}

	private void fillChickletDefenseModules()
	{
		setCellSize(600, 952);
		TypeTable data = TypeSelect.select("modules").where("defense", 1, "=").where("id", 1, "!=");
		List<TypeRow<string, object>> sortedData = data.sort("id", true);
		tray2CreateChicklets(sortedData, "chickletShopModule", fillChickletModule, _tray);
	}
	
	private void fillChickletModule(GameObject chicklet, Dictionary<string, object> moduleType)
	{		
		int moduleTypeId = Convert.ToInt32(moduleType["id"]);
		// Duration and cost come from the row's formula columns, evaluated at level 1.
		float buildTimeInSeconds = Functions.run(moduleType["duration_func"], 1);
		int cost = (int)Functions.run(moduleType["cost_func"], 1);
		// The owned count is how many of the player's modules have this type. The two maxima are
		// what the current and the final command center level allow.
		int currentlyOwned = Game.ME["modules"].where("type", moduleTypeId, "=").count;
		int maximumConstructable = Game.ME.maxModuleAvailableAtCurrentCommandCenterLevel(moduleTypeId);
		int maximumPossible = Game.ME.maxModuleAvailableAtFinalCommandCenterLevel(moduleTypeId);
		
		setButton(delegate() {
			tapMoreModuleInfo(moduleTypeId);
		}, first("sharedGreyButton", chicklet), "button");
		
		setButton(delegate() {
			tapBuyModule(moduleType);
		}, first("sharedOrangeButton", chicklet), "button");
		
		setText("textChickletTitle", moduleType["name"], chicklet);
		
		setImage("icon", "time", first("higherIconWidget", chicklet));
		setText("iconText", Helpers.TimeToHuman(buildTimeInSeconds, 2, false, true), first("higherIconWidget", chicklet));
		setText("iconText", cost, first("lowerIconWidget", chicklet));
		setImage("icon", currencyIcon(Currency.COLD_MATTER), first("lowerIconWidget", chicklet), true);
		
		// Icon
		setAtlasAndSprite(getFlatAtlas(), Convert.ToString(moduleType["flat"]), first("icon", first("sharedPlaceHolderImageBox", chicklet)));
		
		// Corner text
		string chickletName;
		// A card has three states. Below the current cap it is buyable and shows owned/cap. Below
		// the final cap it is disabled and shows the next unlock level. Otherwise it is disabled
		// as being at max. For example, owned 2, current cap 3, final cap 5 and cost 250 give a
		// buyable '2/3' card named '1_100250'.
		if (currentlyOwned < maximumConstructable)
		{
			chickletName = "1_" + (100000 + cost);
			setText("cornerText", currentlyOwned + "/" + maximumConstructable, first("sharedPlaceHolderImageBox", chicklet));
		}
		else if (currentlyOwned < maximumPossible)
		{
			int requiredLevel = Game.ME.determineNextUnlockLevelForModule(moduleTypeId);			
			// Adding 10000 or 100000 gives small values a fixed digit count, so names compare as
			// strings first by group prefix and then in numeric order.
			chickletName = "2_" + (10000 + requiredLevel);
			setText("cornerText", Stringuistics.get("ModalShop", "required_command_center_level", Convert.ToString(requiredLevel)), first("sharedPlaceHolderImageBox", chicklet));
			
			disableModuleChickletBuy(chicklet);
		}
		else
		{
			chickletName = "3_" + (100000 + cost);
			setText("cornerText", Stringuistics.get("ModalShop", "at_max"), first("sharedPlaceHolderImageBox", chicklet));
			
			disableModuleChickletBuy(chicklet);
		}
		chicklet.name = chickletName;
	}
	
	/****************************************************************************************/
	
	private void fillChickletsItems()
	{	
		setCellSize(615, 952);
		
		// The tactical charge card is created first and only when the player does not have it;
		// fillTCharge names it '0'.
		if(!Game.ME.hasTarcticalCharge)
			tray2CreateChickletAbstract("tCharge", "chickletModalShopCredits", fillTCharge, _tray);
		
		// Currencies need in_shop > 0 and are sorted on top_up. Skins, XP cards, ships and
		// interceptors need item_price > 0 and are sorted on it. Cards are created in the order of
		// the calls below.
		List<TypeRow<string, object>> currencies = TypeSelect.select("currencies").where("in_shop", 0, ">").sort("top_up", false);
		List<TypeRow<string, object>> skins = TypeSelect.select("skins").where("item_price", 0, ">").sort("item_price", false);
		List<TypeRow<string, object>> xps = TypeSelect.select("xp_cards").where("item_price", 0, ">").sort("item_price", false);
		List<TypeRow<string, object>> ships = TypeSelect.select("ships").where("item_price", 0, ">").sort("item_price", false);
		List<TypeRow<string, object>> interceptors = TypeSelect.select("interceptors").where("item_price", 0, ">").sort("item_price", false);
		
		tray2CreateChicklets(currencies, "chickletModalShopCurrency", fillChickletCurrency, _tray);
		tray2CreateChicklets(skins, "chickletModalShopSkins", fillChickletSkin, _tray);
		tray2CreateChicklets(xps, "chickletModalShopCurrency", fillChickletXP, _tray);		
		
		tray2CreateChicklets(ships, "chickletModalShopShip", fillChickletItemShip, _tray);		
		tray2CreateChicklets(interceptors, "chickletModalShopShip", fillChickletItemInter, _tray);
	}
	
	/// <summary>
	/// Reuses the credits card prefab for IAP product 16. It hides the VIP, timer, icon and amount
	/// parts, and turns the 'bonus' label into a 500-wide description whose height grows with the
	/// text.
	/// </summary>
	private void fillTCharge(GameObject chicklet, object name)
	{
		chicklet.name = "0";
		
		setText("textChickletTitle", Stringuistics.get("ModalShop", "tactical_charge"), chicklet);
		
		// The icon comes from the ability atlas held by the scene object named 'Socket'.
		// GameObject.Find returns null when no such active object exists, so that object must be
		// present.
		setAtlasAndSprite(GameObject.Find("Socket").GetComponent<Socket>().AtlasAbilityIcons, "drain", first("mainIcon", chicklet).gameObject); 
		
		first("vipIcon", chicklet).SetActive(false);
		first("vipText", chicklet).SetActive(false);
		first("timer", chicklet).SetActive(false);
		first("creditIcon", chicklet).SetActive(false);
		first("desText", chicklet).SetActive(false);
		
		GameObject desc = first("bonus", chicklet);
		desc.GetComponent<UIWidget>().width = 500;
		desc.GetComponent<UILabel>().overflowMethod = UILabel.Overflow.ResizeHeight;
		desc.transform.localPosition = new Vector3(0, -240, 0);
		
		desc.GetComponent<UILabel>().text = TypeSelect.select("iap", 16).getString("description", true);
		
		setText("textButtonBuy", PublishingIAPLocalCurrency.get(16), chicklet);
		
		// Unlike the credit cards, the button is wired on the sharedOrangeButton object itself.
		setButton(tapBuyTCharge, chicklet, "sharedOrangeButton");
	}
	
	/// <summary>
	/// Ship and interceptor cards are filled the same way, apart from the level column (max_level
	/// or max_upgrade) and the type text. Each shows a '[1/max]' title, a carbon price as 'xN', a
	/// rarity background and a rarity name.
	/// </summary>
	private void fillChickletItemShip(GameObject chicklet, Dictionary<string, object> itemType)
	{
		setText("textChickletTitle", itemType["name"] + " [1/" + itemType["max_level"] + "]", chicklet);
		
		setButton(delegate() {
			tapBuyShip(itemType);
		}, first("sharedOrangeButton", chicklet), "button");
		
		setButton(delegate() {
			tapMoreShipInfo(itemType);
		}, first("sharedGreyButton", chicklet), "button");
		
		setImage("icon", currencyIcon(Currency.CARBON), first("lowerIconWidget", chicklet), false);
		setText("iconText", "x"+itemType["item_price"], first("lowerIconWidget", chicklet));
		
		setRarity("background", itemType["rarity"], chicklet, true);
		
		string t = TypeSelect.select("rarities", itemType["rarity"])["name"] as string;
		setText("textChickletRarity", t, chicklet);
		// The rarity's text_color is parsed once and applied to both the rarity label and the type
		// label, so the two always match.
		Color c = Helpers.stringToColor(TypeSelect.select("rarities", Convert.ToInt32(itemType["rarity"]))["text_color"] as string);
		GameObject textRarity = first("textChickletRarity", chicklet);
		textRarity.GetComponent<UILabel>().color = c;
		
		
		setText("textChickletType", Stringuistics.get("ModalShop", "ship"), chicklet);
		GameObject textType = first("textChickletType", chicklet);
		textType.GetComponent<UILabel>().color = c;
		
		string iteIcon = Convert.ToString(itemType["flat"]);
		GameObject icon = first("icon", chicklet);
		icon.GetComponent<UISprite>().atlas = getFlatAtlas();
		icon.GetComponent<UISprite>().spriteName = iteIcon;
	}
	
	/// <summary>
	/// Same layout as fillChickletItemShip, with max_upgrade in the title and the interceptor type
	/// string.
	/// </summary>
	private void fillChickletItemInter(GameObject chicklet, Dictionary<string, object> itemType)
	{		
		setButton(delegate() {
			tapBuyInter(itemType);
		}, first("sharedOrangeButton", chicklet), "button");
		
		setButton(delegate() {
			tapMoreInterInfo(itemType);
		}, first("sharedGreyButton", chicklet), "button");
		
		setText("textChickletTitle", itemType["name"] + " [1/" + itemType["max_upgrade"] + "]", chicklet);
		setImage("icon", currencyIcon(Currency.CARBON), first("lowerIconWidget", chicklet), false);
		setText("iconText", "x"+itemType["item_price"], first("lowerIconWidget", chicklet));

		setRarity("background", itemType["rarity"], chicklet, true);
		
		string t = TypeSelect.select("rarities", itemType["rarity"])["name"] as string;
		setText("textChickletRarity", t, chicklet);
		Color c = Helpers.stringToColor(TypeSelect.select("rarities", Convert.ToInt32(itemType["rarity"]))["text_color"] as string);
		GameObject textRarity = first("textChickletRarity", chicklet);
		textRarity.GetComponent<UILabel>().color = c;
		setText("textChickletType", Stringuistics.get("ModalShop", "interceptor"), chicklet);
		GameObject textType = first("textChickletType", chicklet);
		textType.GetComponent<UILabel>().color = c;
		
		string iteIcon = Convert.ToString(itemType["flat"]);
		GameObject icon = first("icon", chicklet);
		icon.GetComponent<UISprite>().atlas = getFlatAtlas();
		icon.GetComponent<UISprite>().spriteName = iteIcon;
	}
	
	private void fillChickletSkin(GameObject chicklet, Dictionary<string, object> itemType)
	{
		// Skins share the '1_' prefix with XP cards, while currency cards use '2_'.
		chicklet.name = "1_" + itemType["id"].ToString();
		
		string iteIcon = itemType["skin"].ToString();
		int version = Convert.ToInt32(itemType ["version"]);
		GameObject icon = first("texture", chicklet);
		UITexture itemIconSprite = icon.GetComponent<UITexture>();
		// The texture is loaded from an asset bundle by skin name and version into the card's
		// UITexture.
		SkinLoader.LoadTextureFromBundle(iteIcon, version, itemIconSprite, null);
		icon.GetComponent<UIWidget>().color = new Color(255,255,255,1);
		
		setText("textChickletSkinName", itemType["name"], chicklet);
		
		setText("textChickletCost", itemType["item_price"], chicklet);
		
		setButton(delegate() {
			tapBuySkins(itemType);
		}, chicklet, "sharedOrangeButton");
		
		setButton(delegate() {
			Game.CONTROLLER.modalLauncher.basicMessage(Stringuistics.get("ModalShop", "skin_info"));
		}, chicklet, "sharedGreyButton");
	}
	
	private void fillChickletCurrency(GameObject chicklet, Dictionary<string, object> itemType)
	{
		chicklet.name = "2_" + itemType["id"].ToString();
		
		UIAtlas at;
		// The icon atlas is the UI atlas only when the row's atlas column equals 'uiAtlas'; any
		// other value uses the second atlas.
		if (itemType["atlas"].Equals ("uiAtlas")) {
			at = getUIAtlas ();
		} else {
			at = getAtlas2();
		}
		
		setAtlasAndSprite(at, itemType ["icon"].ToString(), first("icon", chicklet));

		setText("textChickletName", itemType["name"], chicklet);
		
		setText("textChickletCost", itemType["top_up"], chicklet);
		
		setButton(delegate() {
			tapBuyCurrency(itemType);
		}, chicklet, "sharedOrangeButton");
		
		setButton(delegate() {
			// The info string key is built from the id, for example id 3 reads 'currency_3_info'
			// from the ModalShop strings.
			Game.CONTROLLER.modalLauncher.basicMessage(Stringuistics.get("ModalShop", "currency_" + itemType ["id"].ToString() + "_info"));
		}, chicklet, "sharedGreyButton");
	}
	
	private void fillChickletXP(GameObject chicklet, Dictionary<string, object> xpType)
	{
		chicklet.name = "1_" + xpType["id"].ToString();
		
		setAtlasAndSprite(getFlatAtlas(), xpType ["flat"].ToString(), first("icon", chicklet));
		
		setText("textChickletName", xpType["name"], chicklet);

		setText("textChickletCost", xpType["item_price"], chicklet);
		
		setButton(delegate() {
			tapBuyXp(xpType);
		}, chicklet, "sharedOrangeButton");
		
		setButton(delegate() {
			Game.CONTROLLER.modalLauncher.basicMessage(Stringuistics.get("ModalShop", "xp_info"));
		}, chicklet, "sharedGreyButton");
	}
	
	/****************************************************************************************/

	private void currenciesUpdated(object sender, ParadigmEventArgs e)
	{
		// Only the category screen shows balances, so currency changes on the main screen redraw
		// nothing; its pack badge updates on the next open or fill.
		if (_mode == ShopMode.Category)
		{			
			fillCategoryCurrencies();
		}
	}
	
	/****************************************************************************************/
	
	private void tapBuyTCharge()
	{
		// Buys IAP product 16. The first callback shows the changed message and the second the
		// cancelled one, and the shop stays open either way.
		PublishingIAP.Purchase(16, delegate() {
			Game.CONTROLLER.modalLauncher.basicMessage(Stringuistics.get("ModalShop", "tactical_charge_changed"));
			}, delegate() {
				Game.CONTROLLER.modalLauncher.basicMessage(Stringuistics.get("ModalShop", "transaction_cancelled"));
			});
	}
	
	private void tapBack()
	{
		// Back always returns to the main screen; fill then hides the tray and refreshes the
		// counters.
		_mode = ShopMode.MainScreen;
		fill();
	}
	
	private void tapPacks()
	{
		_mode = ShopMode.Category;
		_category = ShopCategory.Packs;
		fill();
		// After switching to the packs tray, owned free or paid packs start the pack opener at
		// once. Otherwise a message is shown for at least 2000 Immortalis, or else for at least
		// 100 CREDIT_FE. With none of these, only the tray is shown.
		if (Game.ME.currency(Currency.FREE_PACK) > 0 || Game.ME.currency(Currency.PACK) > 0)
		{
			new PackOpener();
		}
		else if (Mathf.FloorToInt((float)Game.ME.currency(Currency.IMMORTALIS) / 2000f) > 0)
		{
			Game.CONTROLLER.modalLauncher.basicMessage(Stringuistics.get("ModalShop", "enough_immortalis"), Stringuistics.get("ModalShop", "okay"));
		}
		else if (Mathf.FloorToInt((float)Game.ME.currency(Currency.CREDIT_FE) / 100f) > 0)
		{
			Game.CONTROLLER.modalLauncher.basicMessage(Stringuistics.get("ModalShop", "not_enough_immortalis"), Stringuistics.get("ModalShop", "okay"));
		}
		
	}
	
	private void tapCredits()
	{
		_mode = ShopMode.Category;
		_category = ShopCategory.Credits;
		fill();
	}
	
	private void tapBaseModules()
	{
		// Module categories open only in the base context. Elsewhere a one-button message asks the
		// player to switch views, and the mode stays unchanged.
		if (Game.CONTROLLER.context is ContextBase)
		{
			_mode = ShopMode.Category;
			_category = ShopCategory.BaseModules;
			fill();
		}
		else
		{
			List<ModalGeneralButton> buttons = new List<ModalGeneralButton>();
			buttons.Add(new ModalGeneralButton(Stringuistics.get("ModalShop", "okay"), null, "grey"));
			
			Game.CONTROLLER.modalLauncher.general(Stringuistics.get("ModalShop", "switch_to_base_view"), buttons, null);
		}
	}
	
	private void tapDefenseModules()
	{
		if (Game.CONTROLLER.context is ContextBase)
		{
			_mode = ShopMode.Category;
			_category = ShopCategory.DefenseModules;
			fill();
		}
		else
		{
			List<ModalGeneralButton> buttons = new List<ModalGeneralButton>();
			buttons.Add(new ModalGeneralButton(Stringuistics.get("ModalShop", "okay"), null, "grey"));
			
			Game.CONTROLLER.modalLauncher.general(Stringuistics.get("ModalShop", "switch_to_base_view"), buttons, null);
		}
	}
	
	private void tapItems()
	{
		_mode = ShopMode.Category;
		_category = ShopCategory.Items;
		fill();
	}
	
	/****************************************************************************************/
	
	private void tapBuyCredits(Dictionary<string, object> creditType)
	{
		// The first callback closes the shop. The second does nothing, so in that case the shop
		// stays open.
		PublishingIAP.Purchase(Convert.ToInt32(creditType["id"]), delegate() {
			close ();
		}, delegate() {
			
		});
	}
	
	private void tapMoreModuleInfo(int typeId)
	{
		Dictionary<string, object> tm = TypeSelect.select("modules", typeId);
		Game.CONTROLLER.modalLauncher.basicMessage(Convert.ToString(tm["description"]), "Okay");
	}
	
	private void tapMoreShipInfo(Dictionary<string, object> item)
	{
		// The main screen is turned on while the encyclopedia view is up. When that view's CLOSE
		// event fires, it is turned off again and the tray is lifted.
		_mainScreen.SetActive(true);
		
		ModalEncyclopedia shipinfo = Game.CONTROLLER.modalLauncher.viewShip(item);
		
		shipinfo.CLOSE += delegate (object sender, EventArgs e) {
			_mainScreen.SetActive(false);
			trayLift(_tray);
		};
	}
	
	private void tapMoreInterInfo(Dictionary<string, object> item)
	{
		_mainScreen.SetActive(true);
		
		ModalEncyclopedia intinfo = Game.CONTROLLER.modalLauncher.viewInterceptor(item);
		
		intinfo.CLOSE += delegate (object sender, EventArgs e) {
			_mainScreen.SetActive(false);
			trayLift(_tray);
		};
	}
	
	private void tapBuyModule(Dictionary<string, object> moduleType)
	{
		// The shop closes before buyModule runs on the base context's BaseState module.
		close ();
		Game.CONTROLLER.context.getModule<BaseState>().buyModule(Convert.ToInt32(moduleType["id"]));
	}
	
	private void tapBuyShip(Dictionary<string, object> itemType)
	{
		// Ships and interceptors use this call with 3 and buyItemCallback. Skins, currencies and
		// XP cards pass 1 and use buyItemSpecialCallback.
		Game.CONTROLLER.server.ShopBuyItem("ships",Convert.ToInt32(itemType["id"]),3,buyItemCallback);
	}
	
	private void tapBuyInter(Dictionary<string, object> interType)
	{
		Game.CONTROLLER.server.ShopBuyItem("interceptors",Convert.ToInt32(interType["id"]),3,buyItemCallback);
	}
	
	private void tapBuySkins(Dictionary<string, object> itemType)
	{
		Game.CONTROLLER.server.ShopBuyItem("skins",Convert.ToInt32(itemType["id"]),1,buyItemSpecialCallback);
	}
	
	private void tapBuyCurrency(Dictionary<string, object> itemType)
	{
		Game.CONTROLLER.server.ShopBuyItem("currencies",Convert.ToInt32(itemType["id"]),1,buyItemSpecialCallback);
	}
	
	private void tapBuyXp(Dictionary<string, object> itemType)
	{
		Game.CONTROLLER.server.ShopBuyItem("xp_cards",Convert.ToInt32(itemType["id"]),1,buyItemSpecialCallback);
	}
	
	/// <summary>
	/// Reads only the first entry of the response's drops list, which must exist, and takes the
	/// type and typeid from it. 'currency' is mapped to the 'currencies' collection name of Game.ME
	/// before the analytics event and the received-items dialog.
	/// </summary>
	private void buyItemSpecialCallback(ServerRequest r)
	{			
		List<object> actual = r.parsed["drops"] as List<object>;
		Dictionary<string, object> dict = actual[0] as Dictionary<string, object>;
		
		string type = Convert.ToString(dict["type"]);
		int typeid  = Convert.ToInt32(dict["typeid"]);
		if (type.Equals ("currency")) {
			type = "currencies";
		}
		
		AnalyticsWrapper.CustomEvent("purchaseShopItem", new Dictionary<string, object>() {
			{ "type", type },
			{ "id", Game.ME[type][typeid].type()["id"] }
		});
		
		Game.CONTROLLER.modalLauncher.itemsReceived(r);
		close();
	}
	
	private void buyItemCallback(ServerRequest r)
	{			
		// Works like buyItemSpecialCallback but reads 'id' instead of 'typeid'. It maps 'int' and
		// 'ship' to the interceptors and ships collections, then shows the new item with oohLala.
		List<object> actual = r.parsed["drops"] as List<object>;
		Dictionary<string, object> dict = actual[0] as Dictionary<string, object>;
		
		string type = Convert.ToString(dict["type"]);
		int typeid  = Convert.ToInt32(dict["id"]);
		
		if (type == "int") { type = "interceptors"; }
		if (type == "ship") { type = "ships"; }
		
		AnalyticsWrapper.CustomEvent("purchaseShopItem", new Dictionary<string, object>() {
			{ "type", type },
			{ "id", Game.ME[type][typeid].type()["id"] }
		});
		
		Game.CONTROLLER.modalLauncher.oohLala(Game.ME[type][typeid], ModalOohLala.ShowType.Standard);
		close();
	}

	private void tapBuyPack(Dictionary<string, object> packType)
	{
		int packTypeId = Convert.ToInt32(packType["id"]);
		Game.CONTROLLER.server.PacksBuy(packTypeId, delegate(ServerRequest s) {
			buyPackCallback(s, packTypeId);
		});
	}
	
	private void buyPackCallback(ServerRequest s, int packTypeId)
	{
		AnalyticsWrapper.CustomEvent("purchaseItemPacks", new Dictionary<string, object>() {
			{ "type", TypeSelect.select("packs", packTypeId).getString("name", true) }
		});
		// Pack 4 shows the received items and refreshes the currency row while the shop stays
		// open. Every other pack starts the pack opener and closes the shop.
		if (packTypeId == 4)
		{
			Game.CONTROLLER.modalLauncher.itemsReceived(s, true);
			fillCategoryCurrencies();
		}
		else
		{
			new PackOpener();
			close();
		}
	}
	
	private int availableBaseModuleCount
	{
		get 
		{
			// Sums, over every defense-0 module type, how many more the current command center
			// level allows. For example, a cap of 3 with 1 owned adds 2, and owning 3 or more adds
			// nothing, so the total never goes below zero.
			int additionalBaseModules = 0;
			TypeTable modules = TypeSelect.select("modules").where("defense", 0, "=");
			foreach (Dictionary<string, object> module in modules)
			{
				int maximumConstructable = Game.ME.maxModuleAvailableAtCurrentCommandCenterLevel(Convert.ToInt32(module["id"]));
				int currentlyOwned = Game.ME["modules"].where("type", Convert.ToInt32(module["id"]), "=").count;
				
				if (currentlyOwned < maximumConstructable)
				{
					additionalBaseModules += (maximumConstructable - currentlyOwned);
				}
			}
			return additionalBaseModules;
		}
	}
	
	private int availableDefenseModuleCount
	{
		get 
		{
			// Same sum as availableBaseModuleCount, over defense-1 module types.
			int additionalDefenseModules = 0;
			TypeTable modules = TypeSelect.select("modules").where("defense", 1, "=");
			foreach (Dictionary<string, object> module in modules)
			{
				int maximumConstructable = Game.ME.maxModuleAvailableAtCurrentCommandCenterLevel(Convert.ToInt32(module["id"]));
				int currentlyOwned = Game.ME["modules"].where("type", Convert.ToInt32(module["id"]), "=").count;
				
				if (currentlyOwned < maximumConstructable)
				{
					additionalDefenseModules += (maximumConstructable - currentlyOwned);
				}
			}
			return additionalDefenseModules;
		}
	}
	
	/****************************************************************************************/
	
	private void setCellSize(float cellWidth, float cellHeight)
	{
		// Sets the cell size on the UIGrid under the tray's 'grid' child. The grid is shared, so
		// each category sets it before creating cards.
		GameObject grid = first("grid", _tray);
		UIGrid uiGrid = grid.GetComponent<UIGrid>();
		uiGrid.cellWidth = cellWidth;
		uiGrid.cellHeight = cellHeight;
	}
	
	/// <summary>
	/// Turns a module card into a display-only card: it hides the buy button, its text and the cost
	/// widget, and greys the background, art and labels. The grey info button stays active.
	/// </summary>
	private void disableModuleChickletBuy(GameObject chicklet)
	{
		GameObject tempObj;
		GameObject tempObj2;
		
		tempObj = first("sharedOrangeButton", chicklet);
		tempObj2 = first("button", tempObj);
		tempObj2.SetActive(false);
		
		tempObj2 = first("textButtonBuy", tempObj);
		tempObj2.SetActive(false);
		
		tempObj = first("lowerIconWidget", chicklet);
		tempObj2 = first("icon", tempObj);
		tempObj2.SetActive(false);
		tempObj2 = first("iconText", tempObj);
		tempObj2.SetActive(false);
		tempObj.SetActive(false);
		
		tempObj = first("background", chicklet);
		tempObj.GetComponent<UISprite>().color = UnityEngine.Color.gray;
		
		// colour the design stuff
		tempObj = first("sharedPlaceHolderImageBox", chicklet);
		tempObj.GetComponent<UISprite>().color = UnityEngine.Color.gray;
		
		tempObj = first("icon", first("sharedPlaceHolderImageBox", chicklet));
		tempObj.GetComponent<UISprite>().color = UnityEngine.Color.gray;
		
		tempObj = first("icon", first("higherIconWidget", chicklet));
		tempObj.GetComponent<UISprite>().color = UnityEngine.Color.gray;
		
		tempObj = first("textChickletTitle", chicklet);
		tempObj.GetComponent<UILabel>().color = UnityEngine.Color.gray;
		
		tempObj = first("iconText", chicklet);
		tempObj.GetComponent<UILabel>().color = UnityEngine.Color.gray;
		
		tempObj = first("cornerText", chicklet);
		tempObj.GetComponent<UILabel>().color = UnityEngine.Color.gray;
	}
	
}
