using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// This prepares the drop tables for specific context's. It does NOT drop anything.
/// 
/// If you had the following table for 'rift':
/// 
///  [{ drop_trigger: 'rift', drop_count: 14, drop_value: 30, drop_type: 'xp', drop_subtype: 0 },
///   { drop_trigger: 'rift', drop_count: 1, drop_value: 0, drop_type: 'item', drop_subtype: 'worker_shards'},
///   { drop_trigger: 'rift', drop_count: 3, drop_value: 1, drop_type: 'item', drop_subtype: 'worker_shards'},
///   { drop_trigger: 'rift', drop_count: 2, drop_value: 2, drop_type: 'item', drop_subtype: 'worker_shards'},
///   { drop_trigger: 'rift', drop_count: 2, drop_value: 3, drop_type: 'item', drop_subtype: 'worker_shards'},
///   { drop_trigger: 'rift', drop_count: 2, drop_value: 5, drop_type: 'item', drop_subtype: 'worker_shards'}],
/// 
/// For example: 'rift' would create a 24/100 drops on any enemy if the enemy count was 100.
///
/// </summary>
public class DroppableLootTableRoller {

    private DroppableLootTable _lootTable;
    private Dictionary<string, int /* chance out of 10000 */> _dropChances;

    /// <summary>
    /// Creates a new instance of a DroppableLootTableRoller. This is attached to an instance of DroppableLootTable, which
    /// contains the drop rules for a context, however it is this instance that decides what probability an instance will
    /// drop.
    /// </summary>
    /// <param name="lootTable">The loot table as returned by the server. Reference rules in that class for a 
    /// good example of a json array.</param>
    public DroppableLootTableRoller(DroppableLootTable lootTable) {
        _lootTable = lootTable;
        _dropChances = new Dictionary<string, int>();
        // Reseeding Unity's global random state here affects every other user of
        // UnityEngine.Random.
        Random.seed = (int)System.DateTime.Now.Ticks;
    }

    /// <summary>
    /// Finds the drop rate for a particular group.
    /// </summary>
    /// <param name="type">Type of drop, eg what group of drops to access.</param>
    /// <returns>An instance of LootDrop. Returns NULL if this item should not drop. Check for nullity!</returns>
    public LootDrop drop(string type) {
        // The chance is computed once per group and then cached. Later kills reuse it, even after
        // the remaining counts have gone down.
        if (!_dropChances.ContainsKey(type)) {
            DroppableLootTable.LootGroup g = _lootTable.getGroup(type);
            // Chance in hundredths of a percent, computed as remaining droppables over enemy
            // count. Example: 24 droppables and 100 enemies gives 2400, a 24% chance. With a count
            // of 0 the float division gives infinity or NaN before the cast.
            int chance = (int)Mathf.Floor(((float)g.numberOfDroppables / (float)g.count) * 10000);
            _dropChances.Add(type, chance);
        }
        int ran = Random.Range(0, 10000);
        // A successful roll can still yield null once the group has nothing valid left.
        return ran < _dropChances[type] ? _lootTable.getGroup(type).dropAnyValid() : null;
    }
}
