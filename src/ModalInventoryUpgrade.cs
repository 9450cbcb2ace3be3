/*
 * Runs the upgrade screen for one ship, capital ship or crew member: the player picks inventory
 * items to use up, sees the projected level, XP bar and stats, and sends the choice to the server.
 * The constructor builds the visual, then fill wires the UI once and fetches a paginated, sorted
 * item list for the current filter, and fillPage draws one page of chicklets. Selections live in
 * two shared structures that must agree: _selectionCache holds per-page slot flags and
 * _allSelectedList holds the chosen rows. Pending XP, the post-upgrade level and the selected
 * count are derived from them, and auto-select, filter changes and burning all rebuild or consume
 * that state.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class ModalInventoryUpgrade : Modal
{

  /// <summary>
  /// When set, every fill replaces the item filter with the tutorial filter after the default one
  /// has been chosen.
  /// </summary>
  public static bool TutorialFilter = false;

  /// <summary>
  /// Invoked at most once, guarded by _callbackGotCalled, either after the server answers an
  /// upgrade or on close while resolving slots.
  /// </summary>
  private Action _inventoryCallback;

  private PressAndHold _pressAndHold;

  private List<ChickletItem> _items = new List<ChickletItem>();
  /// <summary>
  /// Maps a page number, starting at 1, to one selected flag per slot on that page; initializeCache
  /// fills it with Dictionary.Add, so it must be cleared before it is built again or the duplicate
  /// keys would throw.
  /// </summary>
  private Dictionary<int, bool[]> _selectionCache = new Dictionary<int, bool[]>();

  /// <summary>
  /// Rows chosen for burning, in selection order; setTotalPendingXP may set entries to null, and
  /// the burn lists skip those.
  /// </summary>
  private List<ParadigmRow>	_allSelectedList = new List<ParadigmRow>();
  private List<int> _indicesDiscovered = new List<int> ();
  private List<int> _indicesToDelete = new List<int> ();

  private ParadigmRow _item;
  private PaginatedParadigmRows _paginatedRowData;
  private ModalInventory.InventoryConfig _config;
  /// <summary>
  /// Gates the one-time UI lookup, event wiring and setInit in fill, so later fills after a filter
  /// change only refetch and redraw.
  /// </summary>
  private bool _firstFill = true;
  private int _currentPage = 1;
  private int _indexToDeleteAfter;

  private UIGrid _grid;
  private GameObject _leftButton, _rightButton, _burnButton, _autoButton, _filterButton, _pageCount;
  private GameObject _ship, _crew;
  private UILabel _dmg, _fireRate, _plating, _speed, _range, _fleetPowerShip, _crewSize, _fleetSize, _fleetPowerCrew;
  private UILabel _textItemSelected, _textItemType;
  /// <summary>
  /// Static cap on how many items can be chosen, read from the level_functions table when the class
  /// is first initialized; it gates selection, the red counter text and the length of both burn
  /// lists.
  /// </summary>
  public static int MAX_SELECTED = TypeSelect.select("level_functions", 106).getInt("level_func");
  private UIProgressBar _xpProgressBarShip, _xpProgressBarCrew;
  private UILabel _xpTextShip, _xpTextCrew;
  private bool _autoSelect;
  private bool _resolvingSlots;
  /// <summary>
  /// Together with _higherThanMax, records which crew and fleet size bonuses setStats has already
  /// added to _sizeCrew and _sizeFleet, so crossing a level threshold back down undoes exactly one
  /// step.
  /// </summary>
  private bool _alreadyHigher;
  private bool _higherThanMax;
  private bool _callbackGotCalled;
  private int _totalSelectedCount;
  /// <summary>
  /// XP the selected items would add, summed through calculateXP.
  /// </summary>
  private int	_totalPendingXP;
  private int _xpStart;
  private int _maxLevel;
  private int _sizeCrew;
  private int _sizeFleet;
  private int _maxoutLevel;
  /// <summary>
  /// Level the item would reach with the pending XP, set by calcPostLevel and capped for display by
  /// setXP.
  /// </summary>
  private int	_postLevel;
  private float _nextXP;
  private string _levelFunc;
  private string _itemName;
  private ModalInventoryUpgradeSettings.Option _curFilterOption;
  private Color _burnHover;
  private Color _burnNormal;

  /// <summary>
  /// Stores the item, callback and slot-resolving flag, then builds the visual before fill, because
  /// fill finds the UI objects by name under it.
  /// </summary>
  public ModalInventoryUpgrade (ParadigmRow item, Action inventoryCallback, bool resolvingSlots) : base()
  {
    _item = item;
    _inventoryCallback = inventoryCallback;
    _resolvingSlots = resolvingSlots;
    _curFilterOption = ModalInventoryUpgradeSettings.Option.all_items;
    createVisual();
    fill();
  }

  /// <summary>
  /// On the first call this picks the default filter from the item's row set, finds every label and
  /// button, wires the page, burn, auto and filter buttons and shows the item's current state.
  /// Every call then applies the tutorial filter if set, refetches and sorts the items, adds one
  /// cache entry per page and draws the current page, so a caller must clear _selectionCache before
  /// calling it again.
  /// </summary>
  private void fill()
  {
    if(_firstFill)
    {
      var itemFilter = ModalInventory.InventoryConfig.ItemFilter.upgradeShip;
      // Ships keep the default upgradeShip filter; capital ships and crew each get their own.
      if(_item != null && _item.rowSet.name == "capital_ships")
      {
        itemFilter = ModalInventory.InventoryConfig.ItemFilter.upgradeCs;
      }
      if(_item != null && _item.rowSet.name == "crew")
      {
        itemFilter = ModalInventory.InventoryConfig.ItemFilter.upgradeCrew;
      }
      _config = new ModalInventory.InventoryConfig().setItemFilter(itemFilter);

      _grid = GameObject.Find("sharedBackgroundLarge/upgrade/gridItem").GetComponentInChildren<UIGrid>();
      // Lays the chicklets out three to a row.
      _grid.maxPerLine = 3;

      _leftButton = first("buttonLeft");
      _rightButton = first("buttonRight");
      _burnButton = first("buttonBurn");
      _autoButton = first("buttonAuto");
      _filterButton = first("buttonFilter");
      _pageCount = first("textPageCount");
      _ship = first("ship");
      _crew = first ("crew");
      // Each stat label is the textValue child of its named row; a fleet power row exists under
      // both the ship and the crew panel, so those two lookups are scoped to their panel.
      _dmg = first("textValue", first("textDamage")).GetComponent<UILabel>();
      _fireRate = first("textValue", first("textFireRate")).GetComponent<UILabel>();
      _plating = first("textValue", first("textPlating")).GetComponent<UILabel>();
      _speed = first("textValue", first("textSpeed")).GetComponent<UILabel>();
      _range = first("textValue", first("textRange")).GetComponent<UILabel>();
      _fleetPowerShip = first("textValue", first("textFP", _ship)).GetComponent<UILabel>();
      _crewSize = first("textValue", first("textCrewSize")).GetComponent<UILabel>();
      _fleetSize = first("textValue", first("textFleetSize")).GetComponent<UILabel>();
      _fleetPowerCrew = first("textValue", first("textFP", _crew)).GetComponent<UILabel>();
      _textItemType = first("textItemType").GetComponent<UILabel>();
      _textItemSelected = first("textItemSelected").GetComponent<UILabel>();
      _xpTextShip = first("textXP",_ship).GetComponent<UILabel>();
      _xpTextCrew = first("textXP",_crew).GetComponent<UILabel>();
      _xpProgressBarShip = first("barXP", _ship).GetComponentInChildren<UIProgressBar>();
      _xpProgressBarCrew = first("barXP", _crew).GetComponentInChildren<UIProgressBar>();

      _burnHover = first("button",_burnButton).GetComponent<UIButton>().hover;

      // A press turns one page and starts repeating; the release stops the repeat.
      UIEventListener.Get(first("buttonLeft")).onPress += (GameObject g, bool press) =>
      {
        if (press)
        {
          leftPress();
        }
        else
        {
          leftRelease();
        }
      };

      UIEventListener.Get(first("buttonRight")).onPress += (GameObject g, bool press) =>
      {
        if (press)
        {
          rightPress();
        }
        else
        {
          rightRelease();
        }
      };

      setButton(tapBurn, _burnButton);
      setButton(tapAuto, _autoButton);
      setButton(tapFilter, _filterButton);
      // setInit reads the item's level and XP into the labels and bars, so it must run after all
      // of them are found above.
      setInit();
    }
    if(TutorialFilter)
    {
      updateConfigData(ModalInventoryUpgradeSettings.Option.tutorial);
    }
    setPaginationData();
    initializeCache(_paginatedRowData.numPages);
    fillPage();
    _firstFill = false;
  }

  /// <summary>
  /// The first time the grid is empty, this builds chicklets for the page and names each by its
  /// slot index. Later calls reuse those chicklets, loading the new page's rows with their cached
  /// selected flags and blanking slots past the end of a short last page.
  /// </summary>
  private void fillPage()
  {
    //need to refresh the number of pages, since it might have changed when using selector
    if(_currentPage > _paginatedRowData.numPages)
    {
      // Example: if the item list shrinks from 4 pages to 2 while page 3 is shown, the view drops
      // to page 2.
      _currentPage = _paginatedRowData.numPages;
    }

    if(_grid.GetChildList().Count == 0)
    {
      //initialize page
      var activateGrid = false;
      // The rows become chicklets whose taps go to chickletSelected.
      _items = ConvertItemsToChicklets.convertList(_paginatedRowData.getItemsFromPage(_currentPage), chickletSelected, _config.maxRarity);

      // The loop runs to the page size rather than the row count, so the converted list must hold
      // a chicklet, possibly empty, for every slot.
      for(var i = 0; i < _paginatedRowData.numItemsPerPage; i++)
      {
        _items[i].visual.name = i.ToString();
        _grid.AddChild(_items[i].visual.transform, false);

        if(!_items[i].empty)
        {
          activateGrid = true;
        }
      }
      // The grid is hidden when every slot of the page is empty.
      _grid.gameObject.SetActive(activateGrid);
    }
    else
    {
      var paradigmRowCounts = _paginatedRowData.getItemsFromPage(_currentPage);
      //go through page and update data and selectedCache
      for(var i = 0; i < _items.Count; i++)
      {
        if(i < paradigmRowCounts.Count)
        {
          _items[i].update(paradigmRowCounts[i]);
          // Slot i on the page lines up with flag i in that page's cache entry.
          _items[i].setSelected(_selectionCache[_currentPage][i]);
        }
        else
        {
          _items[i].update(null);
        }
      }
    }

    updatePageRelatedInfo();
    updateBurnButton();
  }

  /// <summary>
  /// While nothing is selected the burn button is both greyed out and made untouchable by turning
  /// off its collider.
  /// </summary>
  private void updateBurnButton()
  {
    var btn = first("button", _burnButton);
    btn.GetComponent<UIButton>().isEnabled = !(_totalSelectedCount == 0);
    btn.GetComponent<BoxCollider>().enabled = !(_totalSelectedCount == 0);
  }

  /// <summary>
  /// With a single page, both arrows are deactivated.
  /// </summary>
  private void updatePageRelatedInfo()
  {
    _pageCount.GetComponent<UILabel>().text = Stringuistics.get ("ModalInventory", "inventory_page", _currentPage.ToString(), _paginatedRowData.numPages.ToString());

    if(_currentPage == _paginatedRowData.numPages)
    {
      deactivate(_rightButton);
    }
    else
    {
      activate(_rightButton);
    }

    if(_currentPage == 1)
    {
      deactivate(_leftButton);
    }
    else
    {
      activate(_leftButton);
    }
  }

  /// <summary>
  /// Recounts the selected flags across every page. Cache keys run from 1 to numPages, hence i+1,
  /// and every page array has the same length, so the current page's length works for all of them.
  /// </summary>
  private void updateSelectedItemsCount()
  {
    _totalSelectedCount = 0;

    for (var i = 0; i < _paginatedRowData.numPages; i++) 
    {
      for(var j = 0; j < _selectionCache[_currentPage].Length; j++)
      {
        if(_selectionCache[i+1][j])
        {
          _totalSelectedCount++;
        }
      }
    }
  }

  /// <summary>
  /// Rebuilds the page data from the current _config, so any filter change must be written to
  /// _config before this runs.
  /// </summary>
  private void setPaginationData()
  {
    ParadigmItemFetcher itemFetcher = new ParadigmItemFetcher(_config);

    _paginatedRowData = itemFetcher.fetchAll(_item);
    _paginatedRowData.sortWithConfig(_config);
  }

  /// <summary>
  /// Shows the item's starting state. It picks the ship or crew panel, the level curve, the display
  /// name and the level cap by row set, fills in the stats for the current level, and sets the XP
  /// bar to how far the item is from its current level's base XP to the next level's.
  /// </summary>
  private void setInit()
  {
    _xpTextCrew.text = "+0 XP";
    _xpTextShip.text = "+0 XP";

    //starting xp of the ship
    _xpStart = _item.getInt("xp");
    var eq = TypeSelect.select("level_functions", 20);
    _maxoutLevel = Convert.ToInt32(eq["level_func"]);

    if(_item.rowSet.name == "capital_ships")
    {
      NGUITools.SetActive (_ship, true);
      NGUITools.SetActive (_crew, false);
      var row = TypeSelect.select("capital_ship_rarities", _item.getInt("rarity"));
      _levelFunc = quickStr(56);
      _itemName = row.getString("name",true);
      _maxLevel = TypeSelect.select("level_functions",60).getInt("level_func");

      // Shown as current level over the cap, for example Lv.5/30.
      setText ("textItemName", _itemName + " Lv." + _item.getInt("level") + "/" + _maxLevel);
      setAtlasAndSprite(GameObject.Find("Socket").GetComponent<Socket>().AtlasAlliance, row.getString("flat"), first("imageItem", _ship), false);
    }
    else if(_item.rowSet.name == "ships")
    {
      NGUITools.SetActive (_ship, true);
      NGUITools.SetActive (_crew, false);
      _levelFunc = quickStr(1);
      _itemName = _item.type().getString("name",true);
      _maxLevel = _item.getInt("max_level");

      setText ("textItemName", _itemName + " Lv." + _item.getInt("level") + "/" + _maxLevel);
      setAtlasAndSprite(GameObject.Find("Socket").GetComponent<Socket>().AtlasFlats, _item.type().getString("flat"), first("imageItem", _ship), false);
    }
    else if(_item.rowSet.name == "crew")
    {
      NGUITools.SetActive (_ship, false);
      NGUITools.SetActive (_crew,true);
      _levelFunc = quickStr(3);
      _itemName = _item.getString("name");
      _maxLevel = TypeSelect.select("captain_badges", _item.getInt("rarity")).getInt("max_level");

      setText ("textItemName", _itemName + " Lv." + _item.getInt("level") + "/" + _maxLevel);
      first("imageItem", _crew).GetComponent<UISprite>().spriteName = TypeSelect.select("captain_images",_item.getInt("image")).getString("image");
    }
    setStats(_item.getInt("level"));
    updateTextItemsSelected();

    var curLevel = _item.getInt("level");
    var curLevelBaseXP = Mathf.Floor(Functions.run(_levelFunc, curLevel));
    // Level 1 starts from zero XP, whatever the curve gives for it.
    if(curLevel == 1)
    {
      curLevelBaseXP = 0;
    }
    // The next level is capped at _maxLevel, so a maxed item is measured against its own cap.
    _nextXP = Mathf.Floor(Functions.run(_levelFunc,System.Math.Min(curLevel+1, _maxLevel)));
    // Example: a base of 1000, a next level at 1500 and 1200 XP give 200/500 = 0.4. The clamp
    // keeps a sliver of 0.01 when there is no progress and stops at a full bar.
    var barValue = (_xpStart - curLevelBaseXP) / (_nextXP - curLevelBaseXP);
    barValue = Mathf.Clamp(barValue, 0.01f, 1.0f);

    if(_item.rowSet.name == "capital_ships" || _item.rowSet.name == "ships")
    {
      _xpProgressBarShip.value = barValue;
    }
    else if(_item.rowSet.name == "crew")
    {
      _xpProgressBarCrew.value = barValue;
    }
  }

  /// <summary>
  /// Adds one all-false flag array per page, keyed 1 to pageNum.
  /// </summary>
  private void initializeCache(int pageNum)
  {
    for(var i = 0; i < pageNum; i++)
    {
      var selectedArray = new bool[_paginatedRowData.numItemsPerPage];

      for(var j = 0; j < _paginatedRowData.numItemsPerPage; j++)
      {
        selectedArray[j] = false;
      }
      _selectionCache.Add(i+1, selectedArray);
    }
  }

  private void updateTextItemsSelected()
  {
    if (_textItemSelected != null)
    {
      // At or above the cap, the counter is wrapped in NGUI colour tags to show it in red.
      if (_totalSelectedCount >= MAX_SELECTED)
      {
        _textItemSelected.text = "[FF0000]" + Stringuistics.get("ModalUpgradeItem", "items_selected", _totalSelectedCount.ToString(), MAX_SELECTED.ToString()) + "[-]";
      }
      else
      {
        _textItemSelected.text = Stringuistics.get("ModalUpgradeItem", "items_selected", _totalSelectedCount.ToString(), MAX_SELECTED.ToString());
      }
    }
  }

  /// <summary>
  /// Feeds the item's XP plus the pending XP to Functions.runInverse with the item's level curve
  /// and floors the result. A total that falls between two level thresholds therefore counts as the
  /// lower level, and the result is never below 1.
  /// </summary>
  private void calcPostLevel()
  {
    var itemXP = _item.getInt("xp");
    var itemLevel = _item.getInt("level");
    var fodderXP = itemXP + _totalPendingXP;
    _postLevel = Mathf.FloorToInt(Functions.runInverse(_levelFunc,fodderXP));
    _postLevel = Mathf.Max(1,_postLevel);
  }

  /// <summary>
  /// Sums the XP of the auto-selected list, walking it as if entry i sits on page i / perPage + 1
  /// at slot i % perPage, which matches a list filled page by page. Example with 9 per page: entry
  /// 9 maps to page 2, slot 0. Once the post level reaches _maxLevel, each later entry, and any
  /// null one, is unchecked in the cache and set to null in the list.
  /// </summary>
  private void setTotalPendingXP()
  {
    var maxedOut = false;
    _totalPendingXP = 0;

    var pageCtr = 1;
    var indexCtr = -1;

    for (var i = 0; i < _allSelectedList.Count; i++)
    {
      indexCtr++;
      if(indexCtr >= _paginatedRowData.numItemsPerPage)
      {
        indexCtr = 0;
        pageCtr++;
      }

      var row = _allSelectedList[i];
      if(maxedOut || row == null)
      {
        //uncheck
        _selectionCache[pageCtr][indexCtr] = false;
        _allSelectedList[i] = null;
        continue;
      }

      _totalPendingXP += calculateXP(row);
      calcPostLevel();
      if(_postLevel >= _maxLevel)
      {
        // The row that reaches the cap is itself still counted; only the rows after it are
        // dropped.
        maxedOut = true;
      }
    }
  }

  /// <summary>
  /// Redraws the XP bar, the +XP text, the level label and the stats for _postLevel. The bar shows
  /// how far the total is between the base XP of _postLevel and that of the next level, capped at
  /// _maxLevel.
  /// </summary>
  private void setXP()
  {
    var itemXP = _item.getInt("xp");
    var itemLevel = _item.getInt("level");
    var fodderXP = itemXP + _totalPendingXP;

    var curLevelBaseXP = Mathf.FloorToInt(Functions.run(_levelFunc,_postLevel));
    if(_postLevel == 1)
    {
      curLevelBaseXP = 0;
    }
    var nextLevel = System.Math.Min(_postLevel + 1, _maxLevel);
    var nextLevelXP = Mathf.FloorToInt(Functions.run(_levelFunc, nextLevel));
    // Example: fodderXP 1350, a base of 1200 and a next level at 1500 give 150/300 = 0.5; without
    // the float cast the integer division would truncate this to 0.
    var barValue = (float)(fodderXP - curLevelBaseXP) / (nextLevelXP - curLevelBaseXP);
    barValue = Mathf.Clamp(barValue, 0.01f, 1.0f);
    _xpStart = itemXP;

    // Past the cap the bar is full and the label shows the cap rather than the raw level from the
    // curve.
    if(_postLevel >= _maxLevel)
    {
      barValue = 1.0f;
      _postLevel = _maxLevel;
    }

    if(_item.rowSet.name == "capital_ships" || _item.rowSet.name == "ships")
    {
      _xpProgressBarShip.value = barValue;
      _xpTextShip.text = "+" + _totalPendingXP + " XP";
    }
    else if(_item.rowSet.name == "crew")
    {
      _xpProgressBarCrew.value = barValue;
      _xpTextCrew.text = "+" + _totalPendingXP + " XP";
    }
    setText ("textItemName", _itemName + " Lv." + _postLevel + "/" + _maxLevel);
    setStats(_postLevel);
  }

  /// <summary>
  /// For ships and capital ships, each stat curve is evaluated at the projected level and printed
  /// with two decimals, and a stat turns green when it differs from its value at the current level.
  /// Colours go back to yellow only when nothing is selected. For crew, it tracks the crew and
  /// fleet sizes across two level thresholds.
  /// </summary>
  private void setStats(int postlevel)
  {
    if(_item.rowSet.name == "ships" || _item.rowSet.name == "capital_ships")
    {
      var greeen = true;
      if(_totalSelectedCount == 0)
      {
        _plating.color = Color.yellow;
        _dmg.color = Color.yellow;
        _speed.color = Color.yellow;
        _fireRate.color = Color.yellow;
        _range.color = Color.yellow;
        _fleetPowerShip.color = Color.yellow;
        greeen = false;
      }

      string platingStr, speedStr, fireRateStr, rangeStr, dmgStr;
      float platingPostLevel, speedPostLevel, fireRatePostLevel, rangePostLevel, dmgPostLevel;
      if(_item.rowSet.name == "ships")
      {
        platingStr = _item.type().getString("plating_func");
        speedStr = _item.type().getString("speed_func");
        fireRateStr = _item.type().getString("freq_func");
        rangeStr = _item.type().getString("range_func");
        dmgStr = _item.type().getString("damage_func");

        platingPostLevel = Functions.run(platingStr, postlevel);
        speedPostLevel = Functions.run(speedStr, postlevel);
        fireRatePostLevel = Functions.run(fireRateStr, postlevel);
        rangePostLevel = Functions.run(rangeStr, postlevel);
        dmgPostLevel = Functions.run(dmgStr, postlevel);
      }
      else
      {
        var row = TypeSelect.select("capital_ship_rarities",_item.getInt("rarity"));
        dmgStr = row.getString("base_damage");
        platingStr = row.getString("base_plating");
        speedStr = row.getString("speed_func");
        // Capital ships have no fire-rate or range curve, so fixed values are shown and those two
        // never turn green.
        fireRateStr = string.Empty;
        rangeStr = string.Empty;

        dmgPostLevel = Functions.run(dmgStr, postlevel);
        platingPostLevel = Functions.run(platingStr, postlevel);
        speedPostLevel = Functions.run(speedStr, postlevel);
        fireRatePostLevel = 1f;
        rangePostLevel = 200f;
      }

      _dmg.text = (dmgPostLevel).ToString("f2");
      _plating.text = (platingPostLevel).ToString("f2");
      _speed.text = (speedPostLevel).ToString("f2");
      _fireRate.text = (fireRatePostLevel).ToString("f2");
      _range.text = (rangePostLevel).ToString("f2");

      // Fleet power comes from the item's stored value and is not projected.
      _fleetPowerShip.text = _item.getString("power");

      if(platingPostLevel != Functions.run(platingStr, _item.getInt("level")))
      {
        _plating.color = Color.green;
      }
      if(dmgPostLevel != Functions.run(dmgStr, _item.getInt("level")))
      {
        _dmg.color = Color.green;
      }
      if(speedPostLevel != Functions.run(speedStr, _item.getInt("level")))
      {
        _speed.color = Color.green;
      }

      if(_item.rowSet.name == "ships")
      {
        if(fireRatePostLevel != Functions.run(fireRateStr, _item.getInt("level")))
        {
          _fireRate.color = Color.green;
        }
        if(rangePostLevel != Functions.run(rangeStr, _item.getInt("level")))
        {
          _range.color = Color.green;
        }
      }

      // Fleet power turns green whenever anything is selected.
      if(greeen)
      {
        _fleetPowerShip.color = Color.green;
      }
    }
    else
    {
      _fleetPowerCrew.text = _item.getString("power");

      if(_totalSelectedCount == 0)
      {
        _higherThanMax = false;
        _alreadyHigher = false;
        _crewSize.color = Color.yellow;
        _fleetSize.color = Color.yellow;
        _fleetPowerCrew.color = Color.yellow;

        // With nothing selected, the sizes come straight from Game.ME for the item's current
        // state.
        _sizeCrew = Game.ME.captainCrewSize(_item, -1.0f);
        _sizeFleet = Game.ME.captainFleetSize(_item, -1.0f);
        _crewSize.text = _sizeCrew.ToString() + "/" + _item.getString("crew_size_max");
        _fleetSize.text = _sizeFleet.ToString() + "/" + _item.getString("fleet_size_max");
      }
      else
      {
        _fleetPowerCrew.color = Color.green;

        // From levelMax upward both sizes show their maximum; from levelNormal upward each size
        // gains one, capped at its maximum.
        var levelMax = Game.ME.captainStartLevelToIncreaseFleetSize(_item, true, false);
        var levelNormal = Game.ME.captainStartLevelToIncreaseFleetSize(_item, false, false);

        if(postlevel >= levelMax)
        {
          _higherThanMax = true;
          _alreadyHigher = true;
          _crewSize.color = Color.green;
          _fleetSize.color = Color.green;

          _sizeCrew = _item.getInt("crew_size_max");
          _sizeFleet = _item.getInt("fleet_size_max");
          _crewSize.text = _sizeCrew.ToString() + "/" + _item.getString("crew_size_max");
          _fleetSize.text = _sizeFleet.ToString() + "/" + _item.getString("fleet_size_max");
          // At or past levelMax the rest of the threshold handling is skipped.
          return;
        }

        if(postlevel < levelMax)
        {
          // Falling back below levelMax after the maximum was shown takes one off each size.
          if(_higherThanMax)
          {
            _sizeCrew -= 1;
            _sizeFleet -= 1;
          }
          _higherThanMax = false;
          _crewSize.text = _sizeCrew.ToString() + "/" + _item.getString("crew_size_max");
          _fleetSize.text = _sizeFleet.ToString() + "/" + _item.getString("fleet_size_max");
        }

        // The +1 is applied once per crossing; _alreadyHigher stops it from being added again on
        // each further selection.
        if(postlevel >= levelNormal && !_alreadyHigher)
        {
          _alreadyHigher = true;

          if(_sizeCrew < _item.getInt("crew_size_max"))
          {
            _sizeCrew += 1;
          }

          if(_sizeFleet < _item.getInt("fleet_size_max"))
          {
            _sizeFleet += 1;
          }

          _crewSize.text = _sizeCrew.ToString() + "/" + _item.getString("crew_size_max");
          _fleetSize.text = _sizeFleet.ToString() + "/" + _item.getString("fleet_size_max");
          _crewSize.color = Color.green;
          _fleetSize.color = Color.green;
        }
        else if(postlevel < levelNormal)
        {
          // Falling back below levelNormal resets both sizes to the current values from Game.ME.
          if(_alreadyHigher)
          {
            _sizeCrew -= 1;
            _sizeFleet -= 1;
          }
          _alreadyHigher = false;
          _crewSize.color = Color.yellow;
          _fleetSize.color = Color.yellow;
          _sizeCrew = Game.ME.captainCrewSize(_item, -1.0f);
          _sizeFleet = Game.ME.captainFleetSize(_item, -1.0f);
          _crewSize.text = _sizeCrew.ToString() + "/" + _item.getString("crew_size_max");
          _fleetSize.text = _sizeFleet.ToString() + "/" + _item.getString("fleet_size_max");
        }
      }
    }
  }

  /// <summary>
  /// Finds the row's rarity according to its row set, looks up that rarity's xp_value, multiplies
  /// it by a per-type factor and truncates the result to an int; ships and crew also pass on their
  /// own XP. Example: an xp_value of 200 with mult 1.5 gives 300, and a ship holding 40 XP makes it
  /// 340. An unknown row set logs an error and gives 0.
  /// </summary>
  private int calculateXP(ParadigmRow row)
  {
    var rarityInt = 0;
    var mult = 1.0f;
    var t = row.rowSet.name;
    if(string.CompareOrdinal("xp_cards",t).Equals(0) || string.CompareOrdinal("captain_badges",t).Equals(0))
    {
      rarityInt = row.type().getInt("rarity");

      if(string.CompareOrdinal("xp_cards", t).Equals(0))
      {
        mult = row.type().getFloat("mult");
        if (Game.ME.vipTimeLeft > 0)
        {
          // Active VIP time raises the XP card factor further.
          mult *= Game.ME.vipXPCardBonus;
        }
      }
    }
    else if(string.CompareOrdinal("currencies", t).Equals(0))
    {
      // A currency's rarity comes from the first schematic that uses that currency type.
      rarityInt = TypeSelect.select ("schematics").where ("currency", row.getInt ("type"), "=").first ().getInt ("rarity");
    }
    else if(string.CompareOrdinal("ships", t).Equals(0))
    {
      rarityInt = row.type().getInt("rarity");
    }
    else if(string.CompareOrdinal("interceptors", t).Equals(0))
    {
      rarityInt = row.type().getInt("rarity");
    }
    else if(string.CompareOrdinal("crew", t).Equals(0))
    {
      rarityInt = row.getInt("rarity");
    }
    else if(string.CompareOrdinal("capital_ship_active", t).Equals(0) ||
            string.CompareOrdinal("capital_ship_defense", t).Equals(0) ||
            string.CompareOrdinal("capital_ship_passives", t).Equals(0) ||
            string.CompareOrdinal("capital_ship_plating", t).Equals(0) ||
            string.CompareOrdinal("capital_ship_weapons", t).Equals(0))
    {
      rarityInt = row.type().getInt("rarity");
      // All capital ship part types share one multiplier from the level_functions table.
      mult = TypeSelect.select("level_functions", 111).getFloat("level_func");
    }
    else
    {
      Debug.LogError("Undefined Item being used for upgrading");
      rarityInt = 1;
      return 0;
    }

    var rarityRow = TypeSelect.select("rarities",rarityInt);
    var addAmount = (int)(rarityRow.getFloat("xp_value") * mult);

    if(string.CompareOrdinal("ships",t).Equals(0) || string.CompareOrdinal("crew",t).Equals(0))
    {
      addAmount += row.getInt("xp");
    }
    return addAmount;
  }

  /// <summary>
  /// Builds the capital ship request as rowSet:key strings, keyed by type for currencies and by id
  /// for everything else. Null entries are skipped, and the list stops at MAX_SELECTED.
  /// </summary>
  private List<string> getBurnStringList()
  {
    var r = new List<string>();

    foreach (var row in _allSelectedList)
    {
      if(row == null)
      {
        continue;
      }
      if(r.Count >= MAX_SELECTED)
      {
        break;
      }
      if (row.rowSet.name == "currencies")
      {
        r.Add(row.rowSet.name + ":" + row.getInt("type"));
      }
      else
      {
        r.Add(row.rowSet.name + ":" + row.getInt("id"));
      }

    }
    return r;
  }

  /// <summary>
  /// Builds the item upgrade request with the same skipping and cap; XP cards and captain badges
  /// are sent as their type rows, everything else as the row itself.
  /// </summary>
  private List<object> getBurnObjectlist()
  {
    var r = new List<object>();

    foreach (var row in _allSelectedList)
    {
      if(row == null)
      {
        continue;
      }
      if(r.Count >= MAX_SELECTED)
      {
        break;
      }
      if (row.rowSet.name == "xp_cards")
      {
        r.Add(TypeSelect.select("xp_cards", row.getString("type")));
      }
      else if (row.rowSet.name == "captain_badges")
      {
        r.Add(TypeSelect.select("captain_badges", row.getString("type")));
      }
      else
      {
        r.Add(row);
      }
    }
    return r;
  }

  /// <summary>
  /// Toggles one chicklet. If its row is in the list and its slot flag is set, the XP is taken off
  /// and it is unselected. Otherwise it is added, unless the cap is reached or the projected level
  /// is already at _maxLevel. Afterwards the counter, the XP display and the burn button are
  /// refreshed.
  /// </summary>
  private void chickletSelected(ChickletItem chicklet)
  {
    // The chicklet's position in _items is its slot on the current page.
    var index = _items.IndexOf(chicklet);

    if(_allSelectedList.Contains(chicklet.row) && _selectionCache[_currentPage][index])
    {
      _totalPendingXP -= calculateXP(chicklet.row);
      calcPostLevel();

      _selectionCache[_currentPage][index] = false;
      chicklet.setSelected(false);

      _allSelectedList.Remove(chicklet.row);
      _totalSelectedCount--;
    }
    else
    {
      if(_totalSelectedCount >= MAX_SELECTED)
      {
        return;
      }
      // This check runs before the new XP is added, so one item may push past the cap but the next
      // is refused. Example: at projected level 9 of 10, an item worth two levels is accepted and
      // shown as 10, and the following selection gets the max level message.
      calcPostLevel();
      if(_postLevel >= _maxLevel)
      {
        Game.CONTROLLER.modalLauncher.basicMessage(Stringuistics.get("ModalUpgradeItem", "max_level"), null, null);
        return;
      }
      _totalPendingXP += calculateXP(chicklet.row);
      calcPostLevel();

      _selectionCache[_currentPage][index] = true;
      chicklet.setSelected(true);

      _allSelectedList.Add(chicklet.row);
      _totalSelectedCount++;

    }
    updateTextItemsSelected();
    setXP();
    updateBurnButton();
  }

  private void tapPageLeft()
  {
    if (_currentPage > 1)
    {
      _currentPage -= 1;
      fillPage();
    }
  }

  private void tapPageRight()
  {
    if (_currentPage < _paginatedRowData.numPages)
    {
      _currentPage += 1;
      fillPage();
    }
  }

  /// <summary>
  /// Turns one page at once, then gives the same step to a new PressAndHold, disposing any previous
  /// one first so two never run together.
  /// </summary>
  private void leftPress()
  {
    tapPageLeft();
    if(_pressAndHold != null)
    {
      _pressAndHold.dispose();
      _pressAndHold = null;
    }
    _pressAndHold = new PressAndHold(tapPageLeft);
  }

  /// <summary>
  /// The release disposes the holder started by the matching press.
  /// </summary>
  private void leftRelease()
  {
    _pressAndHold.dispose();
    _pressAndHold = null;
  }

  private void rightPress()
  {
    tapPageRight();
    if(_pressAndHold != null)
    {
      _pressAndHold.dispose();
      _pressAndHold = null;
    }
    _pressAndHold = new PressAndHold(tapPageRight);
  }

  private void rightRelease()
  {
    _pressAndHold.dispose();
    _pressAndHold = null;
  }

  /// <summary>
  /// Capital ships go through CapitalUpgradeLevel with string keys and every other item through
  /// ItemUpgrade with rows; both reply to callbackUpgrade.
  /// </summary>
  private void tapBurn()
  {
    if (_item.rowSet.name == "capital_ships")
    {
      Game.CONTROLLER.server.CapitalUpgradeLevel(_item, getBurnStringList().ToArray(), callbackUpgrade);
    }
    else
    {
      Game.CONTROLLER.server.ItemUpgrade(_item, getBurnObjectlist(), callbackUpgrade);
    }
  }

  /// <summary>
  /// close runs first and may already call the inventory callback when resolving slots;
  /// _callbackGotCalled then keeps it from running a second time here.
  /// </summary>
  private void callbackUpgrade(ServerRequest s)
  {
    close();
    if (!_callbackGotCalled && _inventoryCallback != null)
    {
      _callbackGotCalled = true;
      _inventoryCallback();
    }
  }

  /// <summary>
  /// Toggles auto-select. Turning it on seeds defaults for any of the five settings slots that were
  /// never saved, rebuilds the cache, lets the paginated data pick items into the list and cache,
  /// trims them at the level cap through setTotalPendingXP and redraws; if nothing is picked, the
  /// toggle reverts. Turning it off leaves the selection cleared and resets the XP display.
  /// </summary>
  private void tapAuto()
  {
    //check if this is the first time we're "autoselecting"
    //if so we set all the settings except for the current one
    for (var i = 1; i < 6; i++)
    {
      // An unset _as_initial_set preference reads as 0; slots 1 and 2 get load option 1, slots 3
      // to 5 get 0.
      var tempPP = PlayerPrefs.GetInt(i + "_as_initial_set", 0);
      if (tempPP == 0)
      {
        var loadOption = 1;
        if (i >= 3)
        {
          loadOption = 0;
        }
        ModalInventoryUpgradeSettings.setPPValue(i, ModalInventoryUpgradeSettings.Option.all_items, loadOption);
        ModalInventoryUpgradeSettings.saveSettings();
      }
    }

    //clear previous cache, allselectedlist
    _allSelectedList.Clear();
    // The cache is emptied before initializeCache because that method adds keys.
    _selectionCache.Clear();
    initializeCache(_paginatedRowData.numPages);
    //toggle a flag
    _autoSelect = !_autoSelect;

    if (_autoSelect)
    {
      _paginatedRowData.autoSelect(_allSelectedList, _selectionCache);
      _indicesToDelete.Clear();
      setTotalPendingXP();
      _indicesToDelete.Sort();
      for(var i = _indicesToDelete.Count-1; i >= 0; i--)
      {
        _allSelectedList.RemoveAt (i);
      }

      // The count is taken from the cache, which setTotalPendingXP may have unchecked.
      updateSelectedItemsCount();
      updateTextItemsSelected();
      calcPostLevel();
      setXP();

      // The button label switches to deselect only when something was picked.
      if(_totalSelectedCount > 0)
      {
        first("text", _autoButton).GetComponent<UILabel>().text = Stringuistics.get("ModalInventoryUpgrade", "de_select");
      }
      else //if 0/no items 
      {
        //toggle back auto select
        _autoSelect = !_autoSelect;
      }
    }
    else
    {
      _totalSelectedCount = 0;
      updateTextItemsSelected();
      _totalPendingXP = 0;
      calcPostLevel();
      setXP();
      first("text", _autoButton).GetComponent<UILabel>().text = Stringuistics.get("ModalInventoryUpgrade", "auto_select");
    }
    //update the pages
    fillPage();
  }

  private void tapFilter()
  {
    // Opens the filter modal for this item's row set with the current option; the choice arrives
    // in filterCallback.
    Game.CONTROLLER.modalLauncher.inventoryFilter(_item.rowSet.name, filterCallback, _curFilterOption );
  }

  /// <summary>
  /// Drops every selection and turns auto-select off, then stores the new option, shows its
  /// translated name, rewrites _config, empties the cache and refills from page 1.
  /// </summary>
  private void filterCallback(ModalInventoryUpgradeSettings.Option filterOption, string translatedOption)
  {
    _allSelectedList.Clear();
    _totalSelectedCount = 0;
    updateTextItemsSelected();
    _totalPendingXP = 0;
    calcPostLevel();
    setXP();
    if (_autoSelect) //toggle the text back if auto is clicked still.
    {
      _autoSelect = !_autoSelect;
      first("text", _autoButton).GetComponent<UILabel>().text = Stringuistics.get("ModalInventoryUpgrade", "auto_select");
    }

    _curFilterOption = filterOption;
    _textItemType.text = translatedOption;
    updateConfigData(filterOption);
    // Cleared just before fill, whose initializeCache adds the pages again.
    _selectionCache.Clear();
    _currentPage = 1;
    fill();
  }

  /// <summary>
  /// Maps a filter option onto the inventory item filter; any option not listed, such as all_items,
  /// goes back to the filter used for the item's own row set.
  /// </summary>
  private void updateConfigData(ModalInventoryUpgradeSettings.Option filter)
  {
    switch(filter)
    {
      case ModalInventoryUpgradeSettings.Option.tutorial:
        _config.setItemFilter(ModalInventory.InventoryConfig.ItemFilter.tutorialSpecial);
        break;
      case ModalInventoryUpgradeSettings.Option.xp_cards: //xp cards
        _config.setItemFilter(ModalInventory.InventoryConfig.ItemFilter.xpOnly);
        break;
      case ModalInventoryUpgradeSettings.Option.ships: //ships
        _config.setItemFilter(ModalInventory.InventoryConfig.ItemFilter.UnequipedShips);
        break;
      case ModalInventoryUpgradeSettings.Option.interceptors: //interceptors
        _config.setItemFilter(ModalInventory.InventoryConfig.ItemFilter.UnequipedInterceptors);
        break;
      case ModalInventoryUpgradeSettings.Option.crew_member: //crew members
        _config.setItemFilter(ModalInventory.InventoryConfig.ItemFilter.UnequipedCrew);
        break;
      case ModalInventoryUpgradeSettings.Option.crew_badges: //crew badges
        _config.setItemFilter(ModalInventory.InventoryConfig.ItemFilter.crewBadgeOnly);
        break;
      case ModalInventoryUpgradeSettings.Option.decod_schem: //decoded schematics
        _config.setItemFilter(ModalInventory.InventoryConfig.ItemFilter.decodedSchematics);
        break;
      case ModalInventoryUpgradeSettings.Option.schem: //schematics
        _config.setItemFilter(ModalInventory.InventoryConfig.ItemFilter.schematics);
        break;
      default:
        if (_item.rowSet.name == "ships") //we want all ships when opting for a specific ship
        {
          _config.setItemFilter(ModalInventory.InventoryConfig.ItemFilter.upgradeShip);
        }
        else if (_item.rowSet.name == "capital_ships")
        {
          _config.setItemFilter(ModalInventory.InventoryConfig.ItemFilter.upgradeCs);
        }
        else if (_item.rowSet.name == "crew")
        {
          _config.setItemFilter(ModalInventory.InventoryConfig.ItemFilter.upgradeCrew);
        }
        break;
      }
  }

  /// <summary>
  /// Closing while resolving slots reports back to the inventory even when nothing was burned, and
  /// does so at most once.
  /// </summary>
  public override void close()
  {
    if (!_callbackGotCalled && _resolvingSlots && _inventoryCallback != null)
    {
      _callbackGotCalled = true;
      _inventoryCallback();
    }
    base.close();
  }

}
