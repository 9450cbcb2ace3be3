using UnityEngine;
using System;

/// <summary>
/// Represents an individual drop object. The loot table is made up of collections of drops, and this
/// defines the drop behavior for the object (rarity, how many can be dropped, what table item to drop).
/// </summary>
public class LootDrop {
    private int _count;
    private int _value;
    private string _dropType;
    private string _dropTrigger;
    private string _subtype;

    /// <summary>
    /// Initializes a new instance of the <see cref="LootDrop"/> class.
    /// </summary>
    /// <param name="json">Json drop info as defined by loot_tables table.</param>
    public LootDrop(JSONContainer json) {
        _count = Convert.ToInt32(json.getValue("drop_count"));
        _value = Convert.ToInt32(json.getValue("drop_value"));
        _dropType = json.getValue<string>("drop_type");
        _dropTrigger = json.getValue<string>("drop_trigger");
        // The subtype defaults to "0" when the column is null, so currency parsing and item
        // lookups still receive a value.
        _subtype = "0";
        if (json.getValue("drop_subtype") != null) {
            _subtype = json.getValue("drop_subtype").ToString();
        }
    }

    /// <summary>
    /// The amount left to drop, starting from loot_tables.drop_count.
    /// </summary>
    public int count {
        get {
            return _count;
        }
    }
    
    /// <summary>
    /// A particular drop_value
    /// </summary>
    public int value {
        get {
            return _value;
        }
    }

    /// <summary>
    /// The drop's subtype.
    /// </summary>
    public string subtype {
        get {
            return _subtype;
        }
    }

    /// <summary>
    /// Front-end drop type.
    /// </summary>
    public string dropType {
        get { return _dropType; }
    }

    /// <summary>
    /// Server side drop trigger.
    /// </summary>
    public string dropTrigger {
        get {
            return _dropTrigger;
        }
    }

    /// <summary>
    /// True if this item can still be dropped
    /// </summary>
    public bool canDrop() {
        return _count > 0;
    }

    /// <summary>
    /// Track that this item has been dropped.
    /// </summary>
    public void registerDrop() {
        // The count never drops below zero.
        if (canDrop()) {
            _count--;
        }
    }
}
