/*
 * Builds the paginated item list for an inventory view. The config's itemFilter chooses which
 * player tables go in, which of their rows, and in what order. Each helper appends matching rows
 * into the single PaginatedParadigmRows created in the constructor with the config's page size.
 * fetchAll records an optional host row so that item is left out of non-stackable lists, then
 * returns the same container. The container is never cleared, so calling fetchAll twice on one
 * fetcher appends the items again.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class ParadigmItemFetcher
{
    ModalInventory.InventoryConfig _config;
    PaginatedParadigmRows _rowContainer;
    ParadigmRow _hostRow;

    public ParadigmItemFetcher(ModalInventory.InventoryConfig config)
    {
        _config = config;
        // Page size comes from the config, and the container raises it to at least 1.
        _rowContainer = new PaginatedParadigmRows(_config.numItemsPerPage);
    }

    /// <summary>
    /// The order of calls in each branch is the order items appear across the pages.
    /// </summary>
    public PaginatedParadigmRows fetchAll(ParadigmRow item = null)
    {
        _hostRow = item;
        if(_config.itemFilter == ModalInventory.InventoryConfig.ItemFilter.All)
        {
            addCapitalShips();
            // Only ships whose host_ship, fleet and prestige_time are all 0 are listed.
            addRowset(Game.ME["ships"].where("host_ship", 0).where("fleet", 0).where("prestige_time", 0));
            addRowset(Game.ME["interceptors"].where("host_ship", 0));
            addRowset(Game.ME["crew"].where("fleet", 0));
            addRowset(Game.ME["captain_badges"], true);
            addRowset(Game.ME["xp_cards"], true);
            addRowset(Game.ME["capital_ship_active"].where("host", 0));
            addRowset(Game.ME["capital_ship_defense"].where("host", 0));
            addRowset(Game.ME["capital_ship_passives"].where("host", 0));
            addRowset(Game.ME["capital_ship_weapons"].where("host", 0));
            addRowset(Game.ME["capital_ship_plating"].where("host", 0));
            // Runs rarities 5 down to 1, so higher rarity schematics come first.
            addSchematics(5);
            addSchematics(4);
            addSchematics(3);
            addSchematics(2);
            addSchematics(1);
            addSkins();
        }
        else if (_config.itemFilter == ModalInventory.InventoryConfig.ItemFilter.UnequipedInterceptors)
        {
            addRowset(Game.ME["interceptors"].where("host_ship", 0));
        }
        else if (_config.itemFilter == ModalInventory.InventoryConfig.ItemFilter.UnequipedShipsAndCapitalShips)
        {
			addCapitalShips();
            addRowset(Game.ME["ships"].where("host_ship", 0).where("fleet", 0).where("prestige_time", 0));
        }
        else if (_config.itemFilter == ModalInventory.InventoryConfig.ItemFilter.UnequipedShips)
        {
            addRowset(Game.ME["ships"].where("host_ship", 0).where("fleet", 0).where("prestige_time", 0));
        }
        else if (_config.itemFilter == ModalInventory.InventoryConfig.ItemFilter.UnequipedCrew)
        {
            addRowset(Game.ME["crew"].where("fleet", 0));
        }
        else if (_config.itemFilter == ModalInventory.InventoryConfig.ItemFilter.equipToCs)
        {
            // Only the module table matching the config mode is listed, and any other mode adds
            // nothing.
            if (_config.mode == ModalShipCapitalModification.MultiMode.Active)
            {
                addRowset(Game.ME["capital_ship_active"].where("host", 0));
            }
            else if (_config.mode == ModalShipCapitalModification.MultiMode.Passive)
            {
                addRowset(Game.ME["capital_ship_passives"].where("host", 0));
            }
            else if (_config.mode == ModalShipCapitalModification.MultiMode.Defense_Active)
            {
                addRowset(Game.ME["capital_ship_defense"].where("host", 0));
            }
            else if (_config.mode == ModalShipCapitalModification.MultiMode.Plating)
            {
                addRowset(Game.ME["capital_ship_plating"].where("host", 0));
            }
            else if (_config.mode == ModalShipCapitalModification.MultiMode.Weaponry)
            {
                addRowset(Game.ME["capital_ship_weapons"].where("host", 0));
            }
        }
        else if(_config.itemFilter == ModalInventory.InventoryConfig.ItemFilter.allNonMaxedShips)
        {
            // filterMaxed drops ships already at their type's max level.
            addRowset(Game.ME["ships"].where("prestige_time", 0), false, true);
        }
        else if(_config.itemFilter == ModalInventory.InventoryConfig.ItemFilter.allNonMaxedCrew)
        {
            addRowset(Game.ME["crew"].where("prestige_time", 0), false, true);
        }
        else if(_config.itemFilter == ModalInventory.InventoryConfig.ItemFilter.tutorialSpecial)
        {
            addRowset(Game.ME["ships"].where("host_ship", 0).where("fleet", 0));
            // XP cards go in as one entry per card, so each card can be selected on its own.
            addRowset(Game.ME["xp_cards"], true, false, true);
        }
        else if (_config.itemFilter == ModalInventory.InventoryConfig.ItemFilter.upgradeShip)
        {
            addRowset(Game.ME["interceptors"].where("host_ship", 0));
            addRowset(Game.ME["ships"].where("host_ship", 0).where("fleet", 0).where("prestige_time", 0));
            addRowset(Game.ME["xp_cards"], true, false, true);
        }
        else if (_config.itemFilter == ModalInventory.InventoryConfig.ItemFilter.upgradeCs)
        {
            addRowset(Game.ME["xp_cards"], true, false, true);
            addRowset(Game.ME["capital_ship_active"].where("host", 0));
            addRowset(Game.ME["capital_ship_defense"].where("host", 0));
            addRowset(Game.ME["capital_ship_passives"].where("host", 0));
            addRowset(Game.ME["capital_ship_weapons"].where("host", 0));
            addRowset(Game.ME["capital_ship_plating"].where("host", 0));
            addSchematics(5, true);
            addSchematics(4, true);
            addSchematics(3, true);
            addSchematics(2, true);
            addSchematics(1, true);
        }
        else if (_config.itemFilter == ModalInventory.InventoryConfig.ItemFilter.upgradeCrew)
        {
            addRowset(Game.ME["crew"].where("fleet", 0));
            addRowset(Game.ME["captain_badges"], true, false, true);
            addRowset(Game.ME["xp_cards"], true, false, true);
        }
        else if (_config.itemFilter == ModalInventory.InventoryConfig.ItemFilter.xpOnly)
        {
            addRowset(Game.ME["xp_cards"], true, false, true);
        }
        else if (_config.itemFilter == ModalInventory.InventoryConfig.ItemFilter.crewBadgeOnly)
        {
            addRowset(Game.ME["captain_badges"], true, false, true);
        }
        else if (_config.itemFilter == ModalInventory.InventoryConfig.ItemFilter.decodedSchematics)
        {
            addRowset(Game.ME["capital_ship_active"].where("host", 0));
            addRowset(Game.ME["capital_ship_defense"].where("host", 0));
            addRowset(Game.ME["capital_ship_passives"].where("host", 0));
            addRowset(Game.ME["capital_ship_weapons"].where("host", 0));
            addRowset(Game.ME["capital_ship_plating"].where("host", 0));
        }
        else if (_config.itemFilter == ModalInventory.InventoryConfig.ItemFilter.schematics)
        {
            addSchematics(5, true);
            addSchematics(4, true);
            addSchematics(3, true);
            addSchematics(2, true);
            addSchematics(1, true);
        }
        else if (_config.itemFilter == ModalInventory.InventoryConfig.ItemFilter.MaxImmortals)
        {
            // Reads rarity-5 types from the static ships table. For each type, it lists the
            // player's ships at that type's max_level with fleet, host_ship and prestige_time all
            // 0.
            TypeTable immortals = TypeSelect.select("ships").where("rarity", 5);
            foreach (TypeRow<string, object> p in immortals)
            {
                addRowset(Game.ME["ships"].where("type", p.getInt("id")).where("level", p.getInt("max_level")).where("fleet", 0).where("host_ship", 0).where("prestige_time", 0));
            }
        }
        else if (_config.itemFilter == ModalInventory.InventoryConfig.ItemFilter.skinsOnly)
        {
            // The placeholder entry goes in before the skins, so it takes the first slot of page
            // 1.
            addRemoveButton();
            addSkins();
        }
        else if (_config.itemFilter == ModalInventory.InventoryConfig.ItemFilter.ShipToPrestigeFilter)
        {
            ParadigmRow row = _config.shipType;
            // Candidates share the template ship's type, level and prestige level and exclude the
            // template itself by id. Their fleet, host_ship and prestige_time must all be 0.
            addRowset(Game.ME["ships"].where("type", row.getInt("type")).where("level", row.getInt("level")).where("prestige_level", row.getInt("prestige_level")).where("fleet", 0).where("id", row.getInt("id"), "!=").where("host_ship", 0).where("prestige_time", 0));
        }
        return _rowContainer;
    }

    /// <summary>
    /// stackable reads the amount field and skips zero amounts. filterMaxed keeps only crew and
    /// ships below their max level. addSeperate splits a stack into that many single entries.
    /// </summary>
    private void addRowset(ParadigmRowSet rowset, bool stackable = false, bool filterMaxed = false, bool addSeperate = false)
    {
        List<ParadigmRow> temp = rowset.sort("rarity", true);
		// The comparer sort decides the final order. List.Sort is not stable, so rows it ranks
		// equal need not keep the rarity order from the line above.
		temp.Sort(new ItemComparer());
        if(stackable)
        {
            foreach(ParadigmRow row in temp)
            {
                int count = row.getInt("amount");
                if(count == 0)
                {
                    continue;
                }
                
                if(addSeperate)
                {
                    for(int i = 0; i < count; i++)
                    {
                        _rowContainer.addItem(row);
                    }
                }
                else
                {
                    _rowContainer.addItem(row, count);
                }
            }
        }
        else
        {
            foreach(ParadigmRow row in temp)
            {
                // Skips the host row, matched by table name and id. Stacked rows never reach this
                // check.
                if (_hostRow != null && _hostRow.rowSet.name == row.rowSet.name && row.getInt("id") == _hostRow.getInt("id"))
                {
                    continue;
                }
                if (filterMaxed)
                {
                    // Crew max level comes from the captain_badges row selected by the crew
                    // member's rarity. With filterMaxed set, rows from tables other than crew and
                    // ships are dropped.
                    if (row.rowSet.name == "crew")
                    {
                        int level = row.getInt("level");
                        int maxLevelForRarity = TypeSelect.select("captain_badges", row.getInt("rarity")).getInt("max_level");
                        if (level < maxLevelForRarity)
                        {
                            _rowContainer.addItem(row);
                        }
                    }
                    if (row.rowSet.name == "ships")
                    {
                        int level = row.getInt("level");
                        int maxLevelForRarity = row.type().getInt("max_level");
                        if (level < maxLevelForRarity)
                        {
                            _rowContainer.addItem(row);
                        }
                    }
                }
                else
                {
                    _rowContainer.addItem(row);
                }
                
            }
        }
    }

    private void addRemoveButton()
    {
        ParadigmRowSet rowSet = Game.ME["skins"];
        // Builds a placeholder skins row holding only id 0 instead of taking one from the player's
        // skins.
        Dictionary<string, object> dataz = new Dictionary<string, object>();
        dataz.Add("id", 0);
        ParadigmRow row = new ParadigmRow(rowSet, dataz);
        _rowContainer.addItem(row);
    }

    private void addSkins()
    {
        ParadigmRowSet skins = Game.ME["skins"];
        foreach(ParadigmRow skin in skins)
        {
            // Skins with a zero count are left out, and the rest go in as one pair carrying the
            // count.
            if(skin.getInt("count") > 0)
            {
                _rowContainer.addItem(skin, skin.getInt("count"));
            }
        }
    }

    private void addSchematics(int rarity, bool addSeperate = false)
    {
        // The currency type is 31 plus the rarity, so rarity 5 reads type 36 and rarity 1 reads
        // type 32. The null check skips rarities with no row.
        ParadigmRow row = Game.ME["currencies"].where("type", 31 + rarity).first();
        if (row != null)
        {
            int schematicCount = row.getInt("amount");
            if(schematicCount > 0)
            {
                if(addSeperate)
                {
                    for (int i = 0; i < schematicCount; i++)
                    {
                        _rowContainer.addItem(row);
                    }
                }
                else
                {
                    _rowContainer.addItem(row, schematicCount);
                }
            }
        }
    }

	private void addCapitalShips()
    {
	   foreach(ParadigmRow capitalShip in Game.ME["capital_ships"])
		{
			// Only capital ships with no capital_ship_joins row pointing at their id are listed.
			if(Game.ME["capital_ship_joins"].where("capital_ship", capitalShip.getInt("id")).count == 0)
			{
				_rowContainer.addItem(capitalShip);
			}
        }
	}
}
