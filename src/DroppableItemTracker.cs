using DG.Tweening;
using System.Collections.Generic;

/// <summary>
/// Tracks items that the user gets while playing.
/// </summary>
public class DroppableItemTracker {

    private List<ItemDropInfo> _itemDrops;

    /// <summary>
    /// Creates a new instance of antooher item tracker. Used to determine WHAT you got more.
    /// NOTE: THIS IS TO TRACK DROPPED ITEMS, NOT NEW SKINS OR LEVELS. Please put that elsewhere
    /// </summary>
    public DroppableItemTracker() {
        _itemDrops = new List<ItemDropInfo>();
    }

    /// <summary>
    /// This will return a json string for server protocol to properly consume.
    /// </summary>
    public string serialize() {
        // The output is a JSON array with one object per item: {type: tableName, subtype: tableId,
        // amount}.
        return MiniJSON.Json.Serialize(getReward());
    }

    // THis will return a format the server can digest. DO NOT CHANGE!
    List<Dictionary<string, object>> getReward() {
        List<Dictionary<string, object>>  jsonList = new List<Dictionary<string, object>>();
        foreach (ItemDropInfo info in _itemDrops) {
            Dictionary<string, object> dict = new Dictionary<string, object>();
            dict["type"] = info.tableName;
            dict["subtype"] = info.tableId;
            dict["amount"] = info.amount;
            jsonList.Add(dict);
        }
        return jsonList;
    }

    /// <summary>
    /// Removes the item from the list.
    /// </summary>
    /// <param name="idi">The item to remove.</param>
    public void removeItem(ItemDropInfo idi) {
        _itemDrops.Remove(idi);
    }

    /// <summary>
    /// Adds an item or increases the count.
    /// </summary>
    /// <param name="typeTableName">Table the item belongs to</param>
    /// <param name="typeTableId">Identifies the item within its table</param>
    /// <param name="amount">The amount to add</param>
    public void addItem(string typeTableName, int typeTableId, int amount = 1) {
        // Items are merged by table name plus table id, so one entry holds the running total.
        // Example: adding ("currency", 2, 5) twice gives a single entry with amount 10.
        for (int i=0;i<_itemDrops.Count;i++) {
            if (_itemDrops[i].tableName == typeTableName && _itemDrops[i].tableId == typeTableId) {
                _itemDrops[i].amount += amount;
                // The loot display is told about the merged entry, so it receives the whole
                // updated record and not only the increment.
                Game.CONTROLLER.context.getModule<UIScreenBattleNew>().lootDisplay.addDrop(_itemDrops[i]);
                return;
            }
        }
        ItemDropInfo newInfo = new ItemDropInfo(typeTableName, typeTableId, amount);
        _itemDrops.Add(newInfo);
        Game.CONTROLLER.context.getModule<UIScreenBattleNew>().lootDisplay.addDrop(newInfo);
    }

    /// <summary>
    /// Returns the list of all drops.
    /// </summary>
    public List<ItemDropInfo> getDropList() {
        // The live list is returned, so callers that change it change what serialize reports.
        return _itemDrops;
    }

    /// <summary>
    /// Cleanup.
    /// </summary>
    public void dispose() {
    }
}
