/*
 * Shows the player's items as a paged grid of chicklets and lets them select, discard, upgrade,
 * inspect or recruit from the selected one. The constructor builds the visual and calls fill. On
 * its first run fill caches the UI objects, wires the buttons and adjusts the layout for the
 * interaction and window modes; every run then calls fillPage, which draws the chicklets for
 * _currentPage from _paginatedRowData. Taps go through chickletSelected, which keeps
 * _selectedChicklet and the button states in step. Server replies and other modals call back into
 * setPaginationData and fill, so the grid is redrawn after each change.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using System.Linq;

public class ModalInventory : Modal
{
    /// <summary>
    /// Holds the repeating page-turn action while an arrow is held; only one exists at a time, and
    /// it is disposed on release or replaced on the next press.
    /// </summary>
    private PressAndHold _pressAndHold;
    /// <summary>
    /// Built by the caller with InventoryConfig's chained setters; it decides the filter, layout,
    /// empty text and what tapping a chicklet does.
    /// </summary>
    private ModalInventory.InventoryConfig _config;

    private GameObject _tray;
    private GameObject _emptyText;
    private GameObject _leftButton;
    private GameObject _rightButton;
    private GameObject _pageCount;
    private GameObject _progressBar;
    private GameObject _discardButton;
    private GameObject _infoButton;
    private GameObject _upgradeButton;
    private GameObject _recruitButton;
    private GameObject _emptyMessage;
    /// <summary>
    /// Capacity bar; it is destroyed in InstantSelection and SkinSelection modes along with the
    /// discard and info buttons.
    /// </summary>
    private GameObject _armoryCapcity;
    private UIGrid _grid;
    private PaginatedParadigmRows _paginatedRowData;
    /// <summary>
    /// The chicklet the player has picked, or null; chickletSelected is the only method that
    /// changes it, and setTitle and the button-state methods read it.
    /// </summary>
    private ChickletItem _selectedChicklet;
    /// <summary>
    /// Price of one more item slot, recomputed on every fill so it follows the player's current
    /// number of extra slots.
    /// </summary>
    private int _extraSlotCost;

    /// <summary>
    /// Chicklet objects reused for every page: they are created once when the grid is empty and
    /// afterwards only get new data.
    /// </summary>
    private List<ChickletItem> _items = new List<ChickletItem>();
    /// <summary>
    /// True until the first fill completes; it gates the one-time lookups, listeners and layout
    /// changes.
    /// </summary>
    private bool _firstFill = true;
    /// <summary>
    /// One-based page index; fillPage clamps it to the page count whenever the data shrinks.
    /// </summary>
    private int _currentPage = 1;

    #region PUBLIC METHODS

    /// <summary>
    /// The window mode is copied into the inherited field before createVisual runs, and fill comes
    /// last because it looks up children of the created visual.
    /// </summary>
    public ModalInventory(ModalInventory.InventoryConfig config)
    {
        _config = config;
        _windowMode = config.windowMode;
        createVisual();
        fill();
    }

    /// <summary>
    /// Runs at the start of every fill: it caches the tray only on the first pass, then recomputes
    /// the slot cost.
    /// </summary>
    private void updateCache()
    {
        if (_firstFill)
        {
            _tray = first("sharedTrayH");
        }

        var extraSlotCosts = TypeSelect.select("level_functions", 7);
        string extraSlotFunc = extraSlotCosts.getString("level_func");
        // The level function from row 7 of level_functions is evaluated at the player's extra slot
        // count and floored, so a result of 12.7 becomes a cost of 12.
        _extraSlotCost = Mathf.FloorToInt(Functions.run(extraSlotFunc, Game.ME.itemExtraSlots));
    }

    /// <summary>
    /// Refetches and re-sorts all rows before redrawing; the current page is kept, and fillPage
    /// pulls it back if fewer pages now exist.
    /// </summary>
    public void refresh()
    {
        setPaginationData();
        fill();
    }

    // Does all the filling for this modal
    private void fill()
    {
        // Update any necessary cache things
        updateCache();

        // On the first fill, do certain thigns, fill some things
        if (_firstFill)
        {
            // Hides the shared counter.
            first("counter").SetActive(false);
            // The grid is found by its full path under the visual, because fillPage adds the
            // chicklets to it as children.
            _grid = _visual.transform.Find("sharedBackgroundLarge/gridBackground/gridArmoryPanel").GetComponentInChildren<UIGrid>();
            _discardButton = first("buttonDiscard");
            _pageCount = first("textPageCount");
            _progressBar = first("progressbar");
            _leftButton = first("buttonLeft");
            _rightButton = first("buttonRight");
            _infoButton = first("buttonInfo");
            _upgradeButton = first("buttonUpgrade");
            _recruitButton = first("buttonRecruit");
            _emptyMessage = _visual.transform.Find("sharedBackgroundLarge/textNoItem").gameObject;
            _armoryCapcity = _visual.transform.Find("sharedBackgroundLarge/barArmoryCapacity").gameObject;

            // setup button listeners
            setButton(tapBuySlotButton, null, "buttonAdd");
            // Press and release are split so holding an arrow starts a repeating page turn and
            // letting go stops it.
            UIEventListener.Get(_leftButton).onPress += (GameObject g, bool press) => { if (press) { leftPress(); } else { leftRelease(); } };
            UIEventListener.Get(_rightButton).onPress += (GameObject g, bool press) => { if (press) { rightPress(); } else { rightRelease(); } };
            setButton(tapDiscard, _discardButton);
            setButton(clickInfo, _infoButton);
            setButton(clickUpgrade, _upgradeButton);
            setButton(tapRecruit, _recruitButton);

            // Setup initial button states
            SetDiscardButtonActive(false);
            // The empty message stays hidden until fillPage knows whether the page has any real
            // items.
            _emptyMessage.SetActive(false);
            SetRecruitButtonActive(false);

            // Setup initial view states
            _grid.maxPerLine = _config.numColumns;

            // Fetch initial data
            setPaginationData();

            // By default, move the text in the button all the the left (handled in the prefab),
            // but update it if we're selecting an item
            if (_config.interactionMode == InventoryConfig.InteractionMode.Selection)
            {
                // In Selection mode the discard button is relabelled as a select button, and
                // tapDiscard then returns the chosen row through the selection callback instead of
                // discarding it.
                Helpers.buttonStyleChanger(Helpers.ButtonStyle.Orange, Stringuistics.get("ModalInventory", "select"), first("buttonDiscard"));
            }
            else if (_config.interactionMode == InventoryConfig.InteractionMode.InstantSelection || _config.interactionMode == InventoryConfig.InteractionMode.SkinSelection)
            {
                // Get rid of equip buttons
                NGUITools.Destroy(_discardButton);
                // Modes that act the moment a chicklet is tapped have no use for equip or discard
                // controls, so these are removed.
                NGUITools.Destroy(_infoButton);
                NGUITools.Destroy(_armoryCapcity);

                // The upgrade and recruit buttons are checked for null before they are destroyed.
                if (_upgradeButton != null)
                {
                    NGUITools.Destroy(_upgradeButton);
                }
                if (_recruitButton != null)
                {
                    NGUITools.Destroy(_recruitButton);
                }
            }

            // On a side panel, you get a little bit of working room (so that you don't select some upgrade button)
            if (_config.windowMode == WindowMode.SidePanel)
            {
                if (_config.showableSidePanelButton == InventoryConfig.ShowableSidePanelButton.Recruit)
                {
                    // The recruit button takes the upgrade button's left anchor offset, so it sits
                    // where the upgrade button was.
                    int oldPosition = _upgradeButton.transform.GetComponent<UIWidget>().leftAnchor.absolute;
                    NGUITools.Destroy(_upgradeButton);
                    _recruitButton.transform.GetComponent<UIWidget>().leftAnchor.absolute = oldPosition;
                }
                else
                {
                    // Any other side-panel setting removes both the upgrade and the recruit
                    // button.
                    NGUITools.Destroy(_upgradeButton);
                    NGUITools.Destroy(_recruitButton);
                }

                if (_config.interactionMode == InventoryConfig.InteractionMode.SkinSelection)
                {
                    // The skin picker reuses the same prefab, so its title and tab labels are
                    // swapped for the skin texts.
                    _visual.transform.Find("sharedBackgroundLarge/textModalTitle").GetComponent<UILabel>().text = Stringuistics.get("ModalInventory", "skin_inventory_title");
                    _visual.transform.Find("sharedBackgroundLarge/sharedTabButtonLeft/textButtonDaily").GetComponent<UILabel>().text = Stringuistics.get("ModalInventory", "skins_tab");
                }

                // The side panel gives the empty message a 750-unit label width.
                _emptyMessage.GetComponent<UILabel>().width = 750;
            }
            // The empty text is chosen by the config; if no branch matches, the label keeps its
            // prefab text.
            if (_config.emptyMessage == InventoryConfig.EmptyMessage.Normal)
            {
                _emptyMessage.GetComponent<UILabel>().text = Stringuistics.get("ModalInventory", "no_equips");
            }
            else if (_config.emptyMessage == ModalInventory.InventoryConfig.EmptyMessage.PrestigeFirst)
            {
                _emptyMessage.GetComponent<UILabel>().text = Stringuistics.get("ModalInventory", "no_prestigable");
            }
            else if (_config.emptyMessage == ModalInventory.InventoryConfig.EmptyMessage.PrestigeSecond)
            {
                _emptyMessage.GetComponent<UILabel>().text = Stringuistics.get("ModalInventory", "no_matching"); ;
            } else if (_config.emptyMessage == ModalInventory.InventoryConfig.EmptyMessage.NoSkins) {
                _emptyMessage.GetComponent<UILabel>().text = Stringuistics.get("ModalInventory", "no_skins"); ;
            }
        }

        // Always do these things
        fillPage();

        // The flag is cleared only after fillPage, so the whole first pass, including fillPage,
        // still counts as the first fill.
        _firstFill = false;
    }

    // Updates the actual things that can change on the page
    private void fillPage()
    {
        // Should just deselect one's selected, because no one can be
        chickletSelected(null);

        // Sometimes, such as discarding, the number of pages available can change, 
        // but we're stuck on a page number beyond the number of pages
        if (_currentPage > _paginatedRowData.numPages)
        {
            // Example: with three pages, showing page 3 and discarding its only item leaves two
            // pages, so the view moves to page 2.
            _currentPage = _paginatedRowData.numPages;
        }

        // The grid is only empty before the first page is drawn, so this branch builds the
        // chicklets once.
        if (_grid.GetChildList().Count == 0)
        {
            bool hasItemsOnPage = false;
            // First time creating the chicklets
            _items = ConvertItemsToChicklets.convertList(_paginatedRowData.getItemsFromPage(_currentPage), chickletSelected, _config.maxRarity, true);

            // Useful only here, creating the visual deeply 
            for (int i = 0; i < _paginatedRowData.numItemsPerPage; i++)
            {
                // The loop runs to numItemsPerPage and indexes _items directly, so convertList
                // must return at least that many chicklets. Unfilled slots come back as empty
                // dummies, and each visual is named by its slot index.
                _items[i].visual.name = i.ToString();
                _grid.AddChild(_items[i].visual.transform);

                if (!_items[i].empty)
                {
                    hasItemsOnPage = true;
                }
            }

            // display the empty message if we there were no visible items (dummies aren't visible)
            _emptyMessage.SetActive(!hasItemsOnPage);
            // A page made up only of dummies hides the grid and shows the empty message instead.
            _grid.gameObject.SetActive(hasItemsOnPage);
        }
        else
        {
            // We've already got chicklets, set the new data on them
            List<ParadigmRowCountPair> currentPage = _paginatedRowData.getItemsFromPage(_currentPage);
            // Each reused chicklet gets the matching row from the new page. Slots past the end of
            // a short last page get null. The empty message and grid visibility are set only in
            // the creation branch above.
            for (int i = 0; i < _items.Count; i++)
            {
                if (i < currentPage.Count)
                {
                    _items[i].update(currentPage[i]);
                }
                else
                {
                    _items[i].update(null);
                }
            }
        }

        // Does not need to update on re-entry of the modal because nothing should have changed from the buy slot modal
        // (currency doesn't appear on this modal).
        if (_config.interactionMode != InventoryConfig.InteractionMode.InstantSelection && _config.interactionMode != ModalInventory.InventoryConfig.InteractionMode.SkinSelection)
        {
            // The item/slot progress bar is updated only outside InstantSelection and
            // SkinSelection.
            updateProgressBar();
        }
        // Arrows and page text are refreshed after the clamp above, so they never show a page that
        // does not exist.
        updatePageRelatedInfo();
        setTitle();
    }

    // Gets all the data (initially) to feed into the modal
    // Throws the data into the pagination client since that's not an object, but pretty small data
    private void setPaginationData()
    {
        // The fetcher builds the full row list from the config. Sorting then runs on that list,
        // and the result replaces any earlier data.
        ParadigmItemFetcher itemFetcher = new ParadigmItemFetcher(_config);
        _paginatedRowData = itemFetcher.fetchAll();

        _paginatedRowData.sortWithConfig(_config);
    }

    // Updates the page count on the bomtton and whether you can go forward or backwards
    private void updatePageRelatedInfo()
    {
        // The localized page template gets the current page and the page count as its two
        // arguments.
        _pageCount.GetComponent<UILabel>().text = Stringuistics.get("ModalInventory", "inventory_page", _currentPage.ToString(), _paginatedRowData.numPages.ToString());
        // The right arrow is hidden on the last page and the left arrow on page 1, so a single
        // page shows neither.
        _rightButton.SetActive(_currentPage == _paginatedRowData.numPages ? false : true);
        _leftButton.SetActive(_currentPage == 1 ? false : true);
    }

    /// <summary>
    /// A disabled button is drawn at half alpha and its collider is turned off so it ignores taps;
    /// nothing happens when the button is null.
    /// </summary>
    private void SetDiscardButtonActive(bool active)
    {
        if (_discardButton != null)
        {
            _discardButton.GetComponent<UIWidget>().alpha = active ? 1.0f : 0.5f;
            _discardButton.GetComponentInChildren<BoxCollider>().enabled = active;
        }
    }

    private void SetRecruitButtonActive(bool active)
    {
        if (_recruitButton != null)
        {
            _recruitButton.GetComponent<UIWidget>().alpha = active ? 1.0f : 0.5f;
            _recruitButton.GetComponentInChildren<BoxCollider>().enabled = active;
        }
    }

    // Sets the title for the page, to the page you're currently on
    private void setTitle()
    {
        // With a selection whose name is not "0", the row's own name is shown. A capital ship
        // falls back to its rarity name, and anything else to its ability name. With no selection,
        // every condition leads to the last branch, which yields an empty string.
        if (_selectedChicklet != null && _selectedChicklet.row.getString("name") != "0")
        {
            setText("textItemName", (_selectedChicklet == null || _selectedChicklet.empty ? string.Empty : _selectedChicklet.row.getString("name")));
        }
        else if (_selectedChicklet != null && _selectedChicklet.row.rowSet.name == "capital_ships")
        {
            setText("textItemName", (_selectedChicklet == null || _selectedChicklet.empty ? string.Empty : TypeSelect.select("capital_ship_rarities", _selectedChicklet.row.getInt("rarity")).getString("name")));
        }
        else
        {
            setText("textItemName", (_selectedChicklet == null || _selectedChicklet.empty ? string.Empty : TypeSelect.select("abilities", _selectedChicklet.row.getInt("ability")).getString("name")));
        }
    }

    private void updateProgressBar()
    {
        // Example: 45 items in 60 slots shows "45/60" and sets the slider to 0.75.
        int itemCount = Game.ME.itemsCount;
        int slotCount = Game.ME.itemSlots;

        _progressBar.GetComponentInChildren<UILabel>().text = itemCount + "/" + slotCount;
        _progressBar.GetComponentInChildren<UISlider>().value = (float)itemCount / (float)slotCount;
    }

    private void setInfoAndUpgradeButton()
    {
        // Don't crash on error, there's a lot of layers to look at that could terminate at any point
        if (_infoButton == null || _upgradeButton == null)
        {
            return;
        }

        bool hasInfoButton = false;
        bool hasUpgradeButton = false;

        if (_selectedChicklet != null && !_selectedChicklet.empty)
        {
            string selectedRowSetName = _selectedChicklet.row.rowSet.name;
            // Info is offered only for ships, interceptors, crew and any row set whose name
            // contains "capital_ship_".
            if (selectedRowSetName == "ships" || selectedRowSetName == "interceptors" || selectedRowSetName == "crew" || selectedRowSetName.Contains("capital_ship_"))
            {
                hasInfoButton = true;
            }
             
            // These four row sets can never be upgraded, so the upgrade button stays disabled for
            // them.
            if (selectedRowSetName != "xp_cards" &&
                selectedRowSetName != "captain_badges" &&
                selectedRowSetName != "currencies" &&
                selectedRowSetName != "skins")
            {
                int currentLevel = 0;
                object maxLevelVar = 0;

                if (selectedRowSetName == "crew")
                {
                    // Crew take their cap from the captain_badges row found by their rarity, and
                    // compare their level against it.
                    maxLevelVar = TypeSelect.select("captain_badges")[_selectedChicklet.row.getInt("rarity")].getInt("max_level");
                    currentLevel = _selectedChicklet.row.getInt("level");
                }
                else if (selectedRowSetName != "capital_ships" && !TypeSelect.select(selectedRowSetName)[_selectedChicklet.row.getInt("type")].TryGetValue("max_level", out maxLevelVar))
                {
                    // Not all types have a max level. Use the max upgrade.
                    TypeSelect.select(selectedRowSetName)[_selectedChicklet.row.getInt("type")].TryGetValue("max_upgrade", out maxLevelVar);
                    // Types that have no max_level are capped by max_upgrade and compared against
                    // the row's upgrade count. For capital_ships the && stops before the lookup,
                    // so maxLevelVar keeps its starting 0; their real cap is checked in
                    // clickUpgrade.
                    currentLevel = _selectedChicklet.row.getInt("upgrade");
                }
                else
                {
                    currentLevel = _selectedChicklet.row.getInt("level");
                }
                // Example: level 7 with a cap of 10 enables the button; level 10 with a cap of 10
                // disables it.
                hasUpgradeButton = currentLevel != Convert.ToInt32(maxLevelVar);
            }
        }

        _infoButton.GetComponent<UIWidget>().alpha = hasInfoButton ? 1f : 0.5f;
        _infoButton.GetComponentInChildren<BoxCollider>().enabled = hasInfoButton;

        _upgradeButton.GetComponent<UIWidget>().alpha = hasUpgradeButton ? 1f : 0.5f;
        _upgradeButton.GetComponentInChildren<BoxCollider>().enabled = hasUpgradeButton;
    }

    #endregion

    #region BUTTON ACTIONS

    private void tapPageLeft()
    {
        // The bounds check matters because press-and-hold keeps calling this after the first page
        // is reached.
        if (_currentPage > 1)
        {
            _currentPage--;
            fillPage();
        }
    }

    private void tapPageRight()
    {
        if (_currentPage < _paginatedRowData.numPages)
        {
            _currentPage++;
            fillPage();
        }
    }

    private void leftPress()
    {
        tapPageLeft();

        // Any previous holder is disposed first, so a press on one arrow cannot leave the other
        // one repeating.
        if (_pressAndHold != null)
        {
            _pressAndHold.dispose();
            _pressAndHold = null;
        }

        // The first page turn has already happened above; the holder is given the same page-turn
        // method to repeat while the arrow stays held.
        _pressAndHold = new PressAndHold(tapPageLeft);
    }

    private void leftRelease()
    {
        // Every press assigns a new holder, so the release that follows disposes it and clears the
        // field.
        _pressAndHold.dispose();
        _pressAndHold = null;
    }

    private void rightPress()
    {
        tapPageRight();

        if (_pressAndHold != null)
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

    private void chickletSelected(ChickletItem chicklet)
    {
        // InstantSelection hands the row to the caller straight away and returns, so nothing is
        // highlighted and no button changes.
        if (chicklet != null && _config.interactionMode == ModalInventory.InventoryConfig.InteractionMode.InstantSelection)
        {
            _config.selectionCallback(chicklet.row);
            return;
        }
        else if (chicklet != null && _config.interactionMode == ModalInventory.InventoryConfig.InteractionMode.SkinSelection)
        {
            // SkinSelection reports the row and then falls through so the tapped skin is still
            // highlighted.
            _config.selectionCallback(chicklet.row);
            SetDiscardButtonActive(false);
        }

        // A null chicklet clears the selection and disables every selection-dependent button;
        // fillPage uses this on each redraw.
        if (chicklet == null)
        {
            if (_selectedChicklet != null)
            {
                _selectedChicklet.setSelected(false);
            }
            _selectedChicklet = null;
            SetDiscardButtonActive(false);
            setInfoAndUpgradeButton();
            SetRecruitButtonActive(false);
        }
        else
        {
            // Tapping a different chicklet moves the highlight to it. Tapping the one already
            // selected toggles it off, except in SkinSelection, where the chosen skin stays
            // selected.
            if (_selectedChicklet != chicklet)
            {
                if (_selectedChicklet != null)
                {
                    _selectedChicklet.setSelected(false);
                }
                _selectedChicklet = chicklet;
                chicklet.setSelected(true);
                SoundPlayer.PlaySound("uiClose");

                // Recruiting needs a selected captain badge of rarity 2 or more, so rarity 1
                // leaves the button disabled.
                SetRecruitButtonActive(_selectedChicklet.row.rowSet.name == "captain_badges" && _selectedChicklet.row.getInt("rarity") >= 2);
            }
            else if (_config.interactionMode != ModalInventory.InventoryConfig.InteractionMode.SkinSelection)
            {
                _selectedChicklet.setSelected(false);
                _selectedChicklet = null;
                SetRecruitButtonActive(false);
            }

            // This doesn't relate to the skin page
            if (_config.interactionMode != ModalInventory.InventoryConfig.InteractionMode.SkinSelection)
            {
                setTitle();
                // Discard needs a non-empty selection that is not a currency or a skin.
                SetDiscardButtonActive(_selectedChicklet != null && !_selectedChicklet.empty &&
                    _selectedChicklet.row.rowSet.name != "currencies" &&
                    _selectedChicklet.row.rowSet.name != "skins");
            }

            setInfoAndUpgradeButton();
        }
    }

    private void tapDiscard()
    {
        if (_selectedChicklet != null)
        {
            // Only Normal mode really discards; Selection mode returns the row instead, and other
            // modes do nothing.
            if (_config.interactionMode == ModalInventory.InventoryConfig.InteractionMode.Normal)
            {
                // Feedback is slow
                _discardButton.GetComponent<UIWidget>().alpha = 0.5f;

                // The row is captured before the request, so the callback removes the row that was
                // selected when the player tapped, even if the selection changes while the request
                // is pending.
                ParadigmRow theRow = _selectedChicklet.row;
                // Any row set whose name contains "capital_ship" is sent with the capital-ship
                // discard request; all other items use the general destroy request.
                if (_selectedChicklet.row.rowSet.name.Contains("capital_ship"))
                {
                    // This is a capital ship based on the rowset name
                    
                    Game.CONTROLLER.server.CapitalItemDiscard(theRow, (ServerRequest r) => { discardCallback(r, theRow); });
                }
                else
                {
                    // This is a normal ship/interceptor
                    Game.CONTROLLER.server.ItemDestroy(theRow, (ServerRequest r) => { discardCallback(r, theRow); });
                }
            }
            else if (_config.interactionMode == ModalInventory.InventoryConfig.InteractionMode.Selection)
            {
                // The row is passed to the caller and the modal closes, which ends this selection
                // flow.
                _config.selectionCallback(_selectedChicklet.row);
                close();
            }
            
        }
    }

    private void tapRecruit(){
        // When the recruit modal closes, all rows are refetched so any newly recruited crew member
        // appears.
        ModalRecruitCrewMember recruitCrewMember=Game.CONTROLLER.modalLauncher.recruitNewCrewMember();
        recruitCrewMember.CLOSE += delegate(object sender, EventArgs e) {
            setPaginationData();
            fill();
        };
    }

    private void clickInfo()
    {
        // The info button is enabled only for the row sets allowed in setInfoAndUpgradeButton, so
        // a selection is present whenever this runs.
        Game.CONTROLLER.modalLauncher.inventoryDetail(_selectedChicklet.row);
    }

    // The logic behind upgrading
    private void clickUpgrade()
    {
        string rowSetName = _selectedChicklet.row.rowSet.name;
        // Ships, capital ships and crew check their level cap here before the upgrade modal opens.
        // Ships read the cap from their own row, capital ships from level_functions row 60, and
        // crew from the captain_badges row for their rarity.
        if (rowSetName == "ships" || rowSetName == "capital_ships" || rowSetName == "crew")
        {
            int maxLevel = 0;
            int currentLevel = _selectedChicklet.row.getInt("level");

            if (rowSetName == "ships")
            {
                maxLevel = _selectedChicklet.row.getInt("max_level");
            }
            else if (rowSetName == "capital_ships")
            {
                maxLevel = TypeSelect.select("level_functions", 60).getInt("level_func");
            }
            else
            {
                maxLevel = TypeSelect.select("captain_badges", _selectedChicklet.row.getInt("rarity")).getInt("max_level");
            }

            // At or above the cap only a message is shown; otherwise the upgrade modal opens and
            // refetches the rows when it finishes.
            if (currentLevel >= maxLevel)
            {
                Game.CONTROLLER.modalLauncher.basicMessage(Stringuistics.get("ModalInventory", "max_level_item"));
            }
            else
            {
                Game.CONTROLLER.modalLauncher.inventoryUpgrade(_selectedChicklet.row, delegate() { setPaginationData(); fill(); });
            }
        }
        else
        {
            // Other items go to the general upgrade modal, whose callback only redraws and does
            // not refetch the rows.
            Game.CONTROLLER.modalLauncher.upgradeGeneral(_selectedChicklet.row, fill);
        }
    }

    private void discardCallback(ServerRequest req, ParadigmRow deletedRow)
    {
        // Alpha is restored whatever the result, which undoes the dimming applied in tapDiscard.
        _discardButton.GetComponent<UIWidget>().alpha = 1.0f;
        // A code of "1" counts as success; the row is then removed from the local data instead of
        // being refetched, and the page is redrawn. Any other code leaves the data unchanged.
        if (req.parsed["code"].ToString() == "1")
        {
            // Knowing deleted row list, just remove from paginationclient so no need to reload items
            _paginatedRowData.removeItem(deletedRow);
            fill();
        }
    }

    private void tapBuySlotButton()
    {
        // The yes button buys a slot through tapBuySlotsYes; the no button has no action.
        List<ModalGeneralButton> buttons = new List<ModalGeneralButton>();
        // yes ok
        buttons.Add(new ModalGeneralButton(Stringuistics.get("ModalInventory", "yes_buy_slot"), tapBuySlotsYes, "orange"));
        // no close window
        buttons.Add(new ModalGeneralButton(Stringuistics.get("ModalInventory", "no_buy_slot"), null, "grey"));
        // show message
        string message = Stringuistics.get("ModalInventory", "expand_inventory_question");
        // The price uses the slot cost computed in updateCache on the last fill.
        CurrencyAmount buyPrice = new CurrencyAmount(1, _extraSlotCost);
        Game.CONTROLLER.modalLauncher.general(message, buttons, buyPrice);
    }

    #endregion

    #region CALLBACKS FOR SERVER/SERVICE REQUESTS

    private void tapBuySlotsYes()
    {
        // Asks the server for one extra slot; the reply is handled by tapBuySlotsYesCallback.
        Game.CONTROLLER.server.ItemSlotAdd(1, tapBuySlotsYesCallback);
    }

    private void tapBuySlotsYesCallback(ServerRequest req)
    {
        // The rows are not refetched; fill recomputes the next slot cost and, in modes that show
        // it, redraws the progress bar from Game.ME.
        fill();
    }

    #endregion

    #region CONFIG: accessor and config class

    /// <summary>
    /// Exposes the configured filter to code outside this modal.
    /// </summary>
    public InventoryConfig.ItemFilter filterMode
    {
        get
        {
            return _config.itemFilter;
        }
    }

    /// <summary>
    /// Exposes the configured capital-ship modification mode.
    /// </summary>
    public ModalShipCapitalModification.MultiMode csMultiMode
    {
        get
        {
            return _config.mode;
        }
    }

    /// <summary>
    /// Settings object passed to the modal's constructor. Each setter stores one value and returns
    /// the same instance, so calls can be chained. Enum settings that are never set keep their
    /// first member, such as All, Normal and the Normal empty message.
    /// </summary>
    public class InventoryConfig
    {
        public enum ItemFilter
        {
            All,
            UnequipedInterceptors,
            UnequipedShips,
            UnequipedShipsAndCapitalShips,
            UnequipedCrew,
            equipToCs,
            allNonMaxedShips,
            allNonMaxedCrew,
            upgradeShip,
            upgradeCs,
            upgradeCrew,
            xpOnly,
            decodedSchematics,
            schematics,
            crewBadgeOnly,
            tutorialSpecial,
            MaxImmortals, // This is here because this is the logic ofr increasing the max immortal clicks for the quest Tugger
            ShipToPrestigeFilter,
            skinsOnly
        }

        public enum InteractionMode
        {
            Normal,         // Stand alone, equipt
            Selection,      // Used for modal inventory selection (can't equit, but get right back with selection)
            InstantSelection,
            SkinSelection
        }

        public enum RarityHandler
        {
            Hide,
            Deprioritize
        }

        public enum ShowableSidePanelButton
        {
            Recruit,
            None
        }

        public enum EmptyMessage
        {
            Normal,
            PrestigeFirst,
            PrestigeSecond,
            NoSkins
        }


        private ItemFilter _filter;
        private Action<ParadigmRow> _selectionCallback;
        private Action<ParadigmRow> _badSelectionCallback;
        private InteractionMode _interactionMode;
        private Modal.WindowMode _windowMode;
        /// <summary>
        /// Defaults if the setters are not called: deprioritize rarity, no side-panel button, max
        /// rarity 5, 9 items per page and 3 columns.
        /// </summary>
        private RarityHandler _rarityHandler = RarityHandler.Deprioritize;
        private ShowableSidePanelButton _showableSidePanelButton = ShowableSidePanelButton.None;
        private EmptyMessage _emptyMessage;
        private int _maxRarity = 5;
        private int _numItemsPerPage = 9;
        /// <summary>
        /// Becomes the grid's maxPerLine on the first fill, so 9 items in 3 columns make three
        /// rows.
        /// </summary>
        private int _numColumns = 3;
        public ParadigmRow shipType;
        private ModalShipCapitalModification.MultiMode _mode;

        /// <summary>
        /// Everything is set through the chained setters after construction, for example new
        /// InventoryConfig().setItemFilter(f).setInteractionMode(m).
        /// </summary>
        public InventoryConfig()
        { }

        public InventoryConfig setItemFilter(ItemFilter filter)
        {
            _filter = filter;
            return this;
        }

        public InventoryConfig setInteractionMode(InteractionMode interactionMode)
        {
            _interactionMode = interactionMode;
            return this;
        }

        public InventoryConfig setSelectionCallback(Action<ParadigmRow> selectionCallback)
        {
            _selectionCallback = selectionCallback;
            return this;
        }

        public InventoryConfig setBadSelectionCallback(Action<ParadigmRow> badSelectionCallback)
        {
            _badSelectionCallback = badSelectionCallback;
            return this;
        }

        public InventoryConfig setWindowMode(WindowMode windowMode)
        {
            _windowMode = windowMode;
            return this;
        }

        public InventoryConfig setMaxRarity(int maxRarity)
        {
            _maxRarity = maxRarity;
            return this;
        }

        public InventoryConfig setRarityHandle(RarityHandler rarityHandler)
        {
            _rarityHandler = rarityHandler;
            return this;
        }

        public InventoryConfig setShowableSidePanelButton(ShowableSidePanelButton showableSidePanelButton)
        {
            _showableSidePanelButton = showableSidePanelButton;
            return this;
        }

        public InventoryConfig setNumItemsPerPage(int numPerPage)
        {
            _numItemsPerPage = numPerPage;
            return this;
        }

        public InventoryConfig setNumColumnsPerPage(int numCols)
        {
            _numColumns = numCols;
            return this;
        }

        public InventoryConfig setCsMultiMode(ModalShipCapitalModification.MultiMode mode)
        {
            _mode = mode;
            return this;
        }

        public InventoryConfig setEmptyMessage(EmptyMessage message)
        {
            _emptyMessage = message;
            return this;
        }

        public ItemFilter itemFilter
        {
            get { return _filter; }
        }

        public InteractionMode interactionMode
        {
            get { return _interactionMode; }
        }

        /// <summary>
        /// Invoked with no null check in Selection, InstantSelection and SkinSelection modes, so it
        /// must be set whenever one of those modes is used.
        /// </summary>
        public Action<ParadigmRow> selectionCallback
        {
            get { return _selectionCallback; }
        }

        public Action<ParadigmRow> badSelectionCallback
        {
            get { return _badSelectionCallback; }
        }

        public WindowMode windowMode
        {
            get { return _windowMode; }
        }

        public int maxRarity
        {
            get { return _maxRarity; }
        }

        public int numColumns
        {
            get { return _numColumns; }
        }

        public int numItemsPerPage
        {
            get { return _numItemsPerPage; }
        }

        public RarityHandler rarityHandler
        {
            get { return _rarityHandler; }
        }

        public ShowableSidePanelButton showableSidePanelButton
        {
            get { return _showableSidePanelButton; }
        }

        public ModalShipCapitalModification.MultiMode mode
        {
            get { return _mode; }
        }

        public EmptyMessage emptyMessage
        {
            get { return _emptyMessage; }
        }
    }

    #endregion
}
