/*
 * Holds inventory rows as row and count pairs in insertion order and splits them into fixed-size,
 * 1-based pages. The page count is recomputed after every add or remove. getItemsFromPage pads the
 * last page with nulls so every page has numItemsPerPage slots. autoSelect walks each page through
 * cachePerPage, which decides per slot whether to preselect the item from upgrade settings by
 * rarity and table. The selected list passed in is shared across pages and grows as slots are
 * handled, so the selection limit spans all pages.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class PaginatedParadigmRows
{
    int _numItemsPerPage;
    int _numPages;
    List<ParadigmRowCountPair> _rows;
    /// <summary>
    /// A non-positive page size is raised to 1 so the page arithmetic never divides by zero. An
    /// empty container still reports one page.
    /// </summary>
    public PaginatedParadigmRows(int itemsPerPage = 10)
    {
        if (itemsPerPage <= 0)
        {
            itemsPerPage = 1;
        }
        _numPages = 1;
        _numItemsPerPage = itemsPerPage;
        _rows = new List<ParadigmRowCountPair>();
    }

    public int numPages { get { return _numPages; } }
    public int numItemsPerPage { get { return _numItemsPerPage; } }

    /// <summary>
    /// Each call appends a new pair, even for a row already present, so stacks added separately
    /// stay separate entries.
    /// </summary>
    public void addItem(ParadigmRow r, int number = 1)
    {
        _rows.Add(new ParadigmRowCountPair(r, number));
        calculateNumberOfPages();
    }

    /// <summary>
    /// Only the first pair whose row matches is decremented, and that pair is dropped once its
    /// count reaches zero. A row that is not present leaves the list unchanged.
    /// </summary>
    public void removeItem(ParadigmRow r)
    {
        for (int i = 0; i < _rows.Count; i++)
        {
            if (_rows[i].row == r)
            {
                _rows[i].count--;
                if (_rows[i].count <= 0)
                {
                    _rows.RemoveAt(i);
                }
                break;
            }
        }
        calculateNumberOfPages();
    }

    public void sortWithConfig(ModalInventory.InventoryConfig config)
    {
    }

    /// <summary>
    /// Pages are 1-based. Example with 10 per page and 23 rows, page 3: 30 &gt; 23, so numExtra is
    /// 7 and len is 3. GetRange(20, 3) returns the last three pairs, and seven nulls are appended
    /// to keep the page at ten slots.
    /// </summary>
    public List<ParadigmRowCountPair> getItemsFromPage(int page)
    {
        int len = _numItemsPerPage;
        int numExtra = 0;
        if (_numItemsPerPage * page > _rows.Count)
        {
            numExtra = (_numItemsPerPage * page) - _rows.Count;
            len = _numItemsPerPage - numExtra;
        }
        List<ParadigmRowCountPair> temp = _rows.GetRange(_numItemsPerPage * (page - 1), len);
        if (numExtra > 0)
        {
            for (int i = 0; i < numExtra; i++)
            {
                temp.Add(null);
            }
        }
        return temp;
    }

    /// <summary>
    /// Counts only real selections and ignores the null placeholders left for unselected slots.
    /// </summary>
    int smartCount(List<ParadigmRow> selectedList)
    {
        int count = 0;
        foreach (ParadigmRow row in selectedList)
        {
            if (row != null)
            {
                count++;
            }
        }
        return count;
    }

    /// <summary>
    /// Fills selectionCache under keys 1 to numPages, overwriting any existing entries. Pages run
    /// in order, so earlier pages claim the selection limit first.
    /// </summary>
    public void autoSelect(List<ParadigmRow> selectedList, Dictionary<int, bool[]> selectionCache)
    {
        bool first = false;
        for (int page = 0; page < _numPages && first == false; page++)
        {
            selectionCache[page + 1] = cachePerPage(getItemsFromPage(page + 1), selectedList);
        }
    }
    
    bool[] cachePerPage(List<ParadigmRowCountPair> returnList, List<ParadigmRow> selectedList)
    {
        // Sized to the page, one flag per slot.
        bool[] itemSelected = new bool[returnList.Count];
            
        for (int i = 0; i < returnList.Count; i++)
        {
            itemSelected[i] = false;
            int count = smartCount(selectedList);
            // Once MAX_SELECTED real rows are selected, or when the slot is padding, the slot
            // stays unselected but still gets a null entry in selectedList.
            if (count >= ModalInventoryUpgrade.MAX_SELECTED || returnList[i] == null)
            {
                selectedList.Add(null);
            }
            else
            {
                ParadigmRow row = returnList[i].row;
                string rowSetName = row.rowSet.name;
                int rarity = 1;
                // Schematic currency rows carry no rarity of their own, so it comes from the first
                // schematics row whose currency equals the row's type.
                if (rowSetName == "currencies")
                {
                    rarity = TypeSelect.select("schematics").where("currency", row.getInt("type")).first().getInt("rarity");
                }
                else
                {
                    rarity = row.getInt("rarity");
                }

                // Each getPPValue call reads one upgrade-setting value for this rarity. Any
                // nonzero all_items selects every item, while the per-type values count as on only
                // when equal to 1.
                int allItems = ModalInventoryUpgradeSettings.getPPValue(rarity, ModalInventoryUpgradeSettings.Option.all_items);
                int xp_cards = ModalInventoryUpgradeSettings.getPPValue(rarity, ModalInventoryUpgradeSettings.Option.xp_cards);
                int ships = ModalInventoryUpgradeSettings.getPPValue(rarity, ModalInventoryUpgradeSettings.Option.ships);
                int interceptors = ModalInventoryUpgradeSettings.getPPValue(rarity, ModalInventoryUpgradeSettings.Option.interceptors);
                int decodedSchematic = ModalInventoryUpgradeSettings.getPPValue(rarity, ModalInventoryUpgradeSettings.Option.decod_schem);
                int schematic = ModalInventoryUpgradeSettings.getPPValue(rarity, ModalInventoryUpgradeSettings.Option.schem);
                int crewBadges = ModalInventoryUpgradeSettings.getPPValue(rarity, ModalInventoryUpgradeSettings.Option.crew_badges);
                int crewMember = ModalInventoryUpgradeSettings.getPPValue(rarity, ModalInventoryUpgradeSettings.Option.crew_member);

                // With all_items at 0, the row's table picks which value decides. Capital ship
                // module tables share the decoded schematics value and currencies use the
                // schematic value. Rows from any other table add nothing to selectedList in this
                // branch.
                if (allItems == 0)
                {
                    if (rowSetName == "xp_cards")
                    {
                        if (xp_cards == 1)
                        {
                            itemSelected[i] = true;
                            selectedList.Add(row);
                        }
                        else
                        {
                            selectedList.Add(null);
                        }
                    }
                    else if (rowSetName == "ships")
                    {
                        if (ships == 1)
                        {
                            itemSelected[i] = true;
                            selectedList.Add(row);
                        }
                        else
                        {
                            selectedList.Add(null);
                        }
                    }
                    else if (rowSetName == "interceptors")
                    {
                        if (interceptors == 1)
                        {
                            itemSelected[i] = true;
                            selectedList.Add(row);
                        }
                        else
                        {
                            selectedList.Add(null);
                        }
                    }
                    else if (rowSetName == "captain_badges")
                    {
                        if (crewBadges == 1)
                        {
                            itemSelected[i] = true;
                            selectedList.Add(row);
                        }
                        else
                        {
                            selectedList.Add(null);
                        }
                    }
                    else if (rowSetName == "crew")
                    {
                        if (crewMember == 1)
                        {
                            itemSelected[i] = true;
                            selectedList.Add(row);
                        }
                        else
                        {
                            selectedList.Add(null);
                        }
                    }
                    else if (
                        rowSetName.Equals("capital_ship_active") ||
                        rowSetName.Equals("capital_ship_passives") ||
                        rowSetName.Equals("capital_ship_plating") ||
                        rowSetName.Equals("capital_ship_weapons") ||
                        rowSetName.Equals("capital_ship_defense"))
                    {
                        if (decodedSchematic == 1)
                        {
                            itemSelected[i] = true;
                            selectedList.Add(row);
                        }
                        else
                        {
                            selectedList.Add(null);
                        }
                    }
                    else if (rowSetName == "currencies")
                    {
                        if (schematic == 1)
                        {
                            itemSelected[i] = true;
                            selectedList.Add(row);
                        }
                        else
                        {
                            selectedList.Add(null);
                            continue;
                        }
                    }
                }
                else
                {
                    itemSelected[i] = true;
                    selectedList.Add(row);
                    continue;
                }
            }                
        }
        return itemSelected;
    }

    void calculateNumberOfPages()
    {
        // Ceiling division that yields 1 for an empty list. With 10 per page, 0 rows give
        // (-1/10)+1 = 1 because integer division truncates toward zero, 10 rows give 1, and 11
        // rows give 2.
        _numPages = ((_rows.Count - 1) / (_numItemsPerPage)) + 1;
    }
}
