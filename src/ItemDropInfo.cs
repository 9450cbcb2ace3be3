using UnityEngine;

/// <summary>
/// Holds item information when items are dropped.
/// </summary>
public class ItemDropInfo {
    private int _amount;
    private int _maxAmount;
    private string _typeTableName;
    private int _typeTableId;

    /// <summary>
    /// Creates a new ItemDropInfo instance to track items that should be given to the user after the game
    /// has completed.
    /// </summary>
    /// <param name="typeTableName">This is actually the subtype, meaning what kind of item was picked up. The
    /// 'table_name' is the 'tableName' field.</param>
    /// <param name="typeTableId">Like 'typeTableName', it's actually the subtype, or the specific item picked up
    /// within the table that was dropped.</param>
    /// <param name="amount">The amount of that item dropped/picked up.</param>
    /// <param name="maxAmount">The amount available (such as quests). This is currently for display paroses only;
    /// NOT used in the actual transfer of items to the user.</param>
    public ItemDropInfo(string typeTableName, int typeTableId, int amount = 1, int maxAmount = -1) {
        _typeTableName = typeTableName;
        _typeTableId = typeTableId;
        _amount = amount;
        _maxAmount = maxAmount;
    }

    /// <summary>
    /// This field is used as an indication of where this item is to be sent after it's tapped. It was chosen since
    /// the 'subtype' field is more of the table name and the 'table_' is the actual loot type.
    /// </summary>
    public string tableName {
        get {
            return _typeTableName;
        }
    }
    
    /// <summary>
    /// A particular item's ID.
    /// </summary>
    public int tableId {
        get {
            return _typeTableId;
        }
    }

    /// <summary>
    /// The amount of this item being dropped.
    /// </summary>
    public int amount {
        get {
            return _amount;
        }
        set {
            _amount = value;
        }
    }

    /// <summary>
    /// The max amount available for this item.
    /// </summary>
    public int maxAmount {
        get {
            return _maxAmount;
        }
    }

    /// <summary>
    /// Returns a key to use for mapping this item.
    /// </summary>
    public string getDropKey() {
        // Example: table "a" with id 3 gives "a_3".
        return _typeTableName + "_" + _typeTableId;
    }
}
