using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// This class keeps track of all of the rules around dropping items from a particular fleet of enemies.
/// If a 10-person engagement has been set up, any drops in _lootTable under 'rush' will adhere to those
/// rules 10 times.
///
/// If a valid item to be dropped is chosen from the table, calling drop[group] will return an instance of
/// loot dropable.
/// </summary>
public class DroppableLootTable {
    private Dictionary<string, LootGroup> _lootTable;

    /// <summary>
    /// This represents ALL loot potentially dropped for a particular context. 
    /// 
    /// Example:
    ///  For Amoratious 1-1 'rush'. Since he has two engagements of 10 workers, there is a loot table named 'rush':
    ///             [{ drop_trigger: 'rush', drop_count: 2, drop_value: 5, drop_type: 'currency', drop_subtype: 0 }, 
    ///              { drop_trigger: 'rush', drop_count: 2, drop_value: 31, drop_type: 'item', drop_subtype: 'apex_levels' }, 
    ///              { drop_trigger: 'rush', drop_count: 0, drop_value: 50, drop_type: 'xp', drop_subtype: 0 }],
    /// 
    /// If we broke this down it says there will be 20 potential currency drops of value 5, and 20 potential items. This would create
    /// a drop percent of (2 + 2)/(10 + 10) == 20% per drop.
    /// 
    /// Drops use a group because the number of enemies killed in a particular context will vary. Loot tables
    /// are assigned based on number of enemies killed in a particular context that drop_trigger is enabled for.
    /// So if you kill 20 enemies in 10-worker engagement, loot will still be 20% drop rate. If you kill 40
    /// enemies with the same 10-worker loot table engagements, drop rate will now be 10%.
    /// 
    /// </summary>
    /// <param name="jsonTable">The * from loot_tables where context in ('rift', 'rush')</param>
    public DroppableLootTable(string jsonTable) {
        _lootTable = new Dictionary<string, LootGroup>();
        JSONContainer table = new JSONContainer(jsonTable);
        for (int i=0;i<table.numberOfElements;i++) {
            LootDrop l = new LootDrop(table[i]);
            // Rows are grouped by drop_trigger; the first row of each group sets that group's
            // enemy count.
            if (!(_lootTable.ContainsKey(l.dropTrigger))) {
                _lootTable[l.dropTrigger] = new LootGroup();
            }
            _lootTable[l.dropTrigger].addDrop(table[i]);
        }
    }

    /// <summary>
    /// Picks an item from a particular group and returns the instance.
    /// </summary>
    /// <param name="type">The loot table group such as 'rift' or 'rush'.</param>
    /// <returns>An valid instance from a group. This will return NULL if there are no loot options left to pick.</returns>
    public LootDrop drop(string type) {
        // An unknown group name throws KeyNotFoundException; null means the group has no drops
        // left.
        return _lootTable[type].dropAnyValid();
    }

    /// <summary>
    /// Chests are not represented by the group. Group 'chest' has a 'drop_value' of 0. This represents regardless
    /// of how tough the enemy is the amount that will drop. At the moment this is the only instance of returning
    /// more than one drop. This can be changed in the future.
    /// </summary>
    /// <returns>List of drops.</returns>
    public List<LootDrop> dropChest() {
        // Chest drops hand out everything left in the group at once. A second call returns an
        // empty list because the counts are already spent.
        return _lootTable["chest"].dropRemaning();
    }

    /// <summary>
    /// This drops anything left in the table. This is usually called after the last enemy has been killed.
    /// </summary>
    /// <returns>List of drops.</returns>
    public List<LootDrop> dropAllRemainingLoot() {
        List<LootDrop> drops = new List<LootDrop>();
        foreach (KeyValuePair<string, LootGroup> p in _lootTable) {
            // The chest group is left out so its loot is released only through dropChest.
            if (p.Key != "chest") {
                drops.AddRange(p.Value.dropRemaning());
            }
        }
        return drops;
    }

    /// <summary>
    /// Gets a loot group from the loot table.
    /// </summary>
    /// <param name="lootGroupName">Name of the group.</param>
    /// <returns>An instance of a group.</returns>
    public LootGroup getGroup(string lootGroupName) {
        return _lootTable[lootGroupName];
    }

    /// <summary>
    /// Cleanup
    /// </summary>
    public void dispose() {
        _lootTable.Clear();
    }

    public class LootGroup {
        private List<LootDrop> _drops;
        private List<int> _droppableIndexList;
        private int _totalEnemyCount;

        public LootGroup() {
            _drops = new List<LootDrop>();
            _droppableIndexList = new List<int>();
        }

        /// <summary>
        /// This is used to build the group with appropriate drops. The first drop added sets the
        /// enemy count of the group.
        /// </summary>
        /// <param name="drop">Drop information as defined by loot_tables db table.</param>
        public void addDrop(JSONContainer drop) {
            if (_drops.Count <= 0) {
                _totalEnemyCount = System.Convert.ToInt32(drop.getValue("enemy_count"));
            }
            _drops.Add(new LootDrop(drop));
            // _droppableIndexList holds the indexes of drops that still have count left, so random
            // picks skip exhausted entries.
            if (_drops[_drops.Count - 1].canDrop()) {
                _droppableIndexList.Add(_drops.Count - 1);
            }
        }

        /// <summary>
        /// Every enemy that has not been killed will drop whatever drops are left.
        /// </summary>
        /// <returns>IIST of drops remaining in this group.</returns>
        public List<LootDrop> dropRemaning() {
            List<LootDrop> remaining = new List<LootDrop>();
            foreach (LootDrop d in _drops) {
                // Each remaining unit is added as a separate entry; the same LootDrop instance can
                // appear several times.
                while (d.count > 0) {
                    remaining.Add(d);
                    d.registerDrop();
                }
            }
            _droppableIndexList.Clear();
            return remaining;
        }

        /// <summary>
        /// This is what Droppables will call when it's time to drop loot. This will never drop more than one. 
        /// </summary>
        /// <returns>An instance of LootDrop to drop. Returns NULL if there is nothing valid anymore.</returns>
        public LootDrop dropAnyValid() {
            LootDrop l = null;
            if (_droppableIndexList.Count > 0) {
                // Every drop that still has count left is equally likely to be picked, whatever
                // count it has. An exhausted index is removed right after its last unit is given
                // out.
                int randomFromList = Random.Range(0, _droppableIndexList.Count);
                int index = _droppableIndexList[randomFromList];
                l = _drops[index];
                l.registerDrop();
                if (!l.canDrop()) {
                    _droppableIndexList.RemoveAt(randomFromList);
                }
            }
            return l;
        }

        /// <summary>
        /// The total enemy count for this group.
        /// </summary>
        public int count {
            get {
                return _totalEnemyCount;
            }
        }

        /// <summary>
        /// The number of droppables in the group.
        /// </summary>
        public int numberOfDroppables {
            get {
                int count = 0;
                for (int i = 0; i < _drops.Count; i++) {
                    // This sums the counts left, not the starting counts, so it shrinks as loot is
                    // dropped.
                    count += _drops[i].count;
                }
                return count;
            }
        }
    }
}
