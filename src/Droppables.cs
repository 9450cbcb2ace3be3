using UnityEngine;
using System.Collections.Generic;

using DG.Tweening;
using System;

/// <summary>
/// Droppables checks for items that have been destoryed in game and sets the 'drop chance'
/// for those items.
/// </summary>
public class Droppables : IModule {

    /// <summary>
    /// Tracks elements that are still on the game board as far Droppables are concerned. Items that are not picked up
    /// when the last enemy has been killed should be combined and added to your rewards.
    /// </summary>
    public class DroppableTracker {

        public delegate void AllPicked();
        public event AllPicked ALL_ITEMS_PICKED;

        private List<GameObject> _dropsInContext = new List<GameObject>();

        /// <summary>
        /// Initializes a new instance of the <see cref="DroppableTracker"/> class.
        /// </summary>
        public DroppableTracker() {
        }

        /// <summary>
        /// Cleanup
        /// </summary>
        public void dispose() { }

        /// <summary>
        /// True if there are items that have not been picked up.
        /// </summary>
        public bool pending {
            get {
                return _dropsInContext.Count > 0;
            }
        }

        /// <summary>
        /// Tracks when a droppable has been added to the game.
        /// </summary>
        public void dropped(GameObject item) {
            _dropsInContext.Add(item);
        }

        /// <summary>
        /// Tracks when a droppable is picked up to be removed. When the last drop has been tapped, an event
        /// is dispatched through 'ALL_ITMES_PICKED'.
        /// </summary>
        public void picked(GameObject item) {
            _dropsInContext.Remove(item);
            // The event fires each time the list becomes empty while listeners exist, so it can
            // fire more than once per context.
            if (_dropsInContext.Count == 0 && ALL_ITEMS_PICKED != null) {
                ALL_ITEMS_PICKED();
            }
        }

        /// <summary>
        /// Used to clean up any items that were not tapped. NOTE: Tapping is what causes that item to fly to user and
        /// subsequently that item notify tracker 'picked' is called.
        /// </summary>
        public void pickAll() {
            // The list is copied first because tapping a drop can call picked and remove it from
            // _dropsInContext during the loop.
            List<GameObject> iterate = new List<GameObject>();
            foreach (GameObject drop in _dropsInContext) {
                iterate.Add(drop);    
            }
            foreach (GameObject drop in iterate) {
                // If last ship is picked up, it's possible that this is what gets run.
                drop.GetComponent<BaseDroppable>().tapped();
            }
        }
    }

    public static int XP_DROP_FREQ = 15;
    public static int CURRENCY_DROP_FREQ = 35;
    /// <summary>
    /// These are minimum XP values for each rarity, in ascending order. Example: an xp value of 30
    /// gets rarity 3, since 26 &lt;= 30 &lt; 40.
    /// </summary>
    private static Dictionary<int, int> XP_RARITY_MAP = new Dictionary<int, int> {
        {1, 0 },
        {2, 12 },
        {3, 26 },
        {4, 40 },
        {5, 52 }
    };

    private bool _chestDropped;
    private DroppableXpTracker _droppableXPTracker;
    private DroppableLootTableRoller _roller;
    private DroppableTracker _tracker;
    private DroppableLootTable _lootTable;
    private DroppableItemTracker _itemTracker;

    /// <summary>
    /// Initializes a new instance of the <see cref="Droppables"/> class.
    /// 
    /// @see DroppableLootTable
    /// 
    /// </summary>
    /// <param name="lootTableJson">Loot table json. @see DropableLootTable, @see DroppableLootTableRoller.</param>
    public Droppables (string lootTableJson) {
        _lootTable = new DroppableLootTable(lootTableJson);
        _roller = new DroppableLootTableRoller(_lootTable);
        _droppableXPTracker = new DroppableXpTracker();
        _itemTracker = new DroppableItemTracker();
        _tracker = new DroppableTracker();
        
    }

    /// <summary>
    /// To initialize - registers an event with 'DestroyedItemTracker'
    /// </summary>
    public void start() {
        Game.CONTROLLER.context.getModule<DestroyedItemTracker>().ITEM_DESTROYED += new EventHandler<DestroyedItemTracker.ItemDestroyedEventArgs>(itemDestroyed);
    }

    void itemDestroyed(object sender, DestroyedItemTracker.ItemDestroyedEventArgs e) {

        // Loot rolls only for crafts that are not the player's own and were destroyed by a
        // friendly unit; the group is picked by the craft's row set name.
        if (!e.belongsToMe && e.byWho.friendly) {
            if (e.item is BaseCraft) {
                LootDrop l = _roller.drop((e.item as BaseCraft).row.rowSet.name);
                dropLoot(l, e.item.gameObject);
                // If we have one enemy left, and it was blown up - drop chest!
                lastShipDropCheck(e);
            }
        }

    }

    /// <summary>
    /// Drops the chest's loot at the given object.
    /// </summary>
    public void explodeChest(GameObject go) {
        // NOTE: Chest loot table does not currently implement enemy count in the table, so this being called perpetually will
        // not be dropable more than once, since .count (in the group) will be '0'.
        List<LootDrop> l = _lootTable.dropChest();
        for (int i = 0; i < l.Count; i++) {
            dropLoot(l[i], go);
        }
    }

    /// <summary>
    /// When this is the last ship in a wave, that'll hanlde the 'chest drop' logic.
    /// </summary>
    void lastShipDropCheck(DestroyedItemTracker.ItemDestroyedEventArgs e) {
        // The end-of-wave logic runs only once the spawner has sent everything. A boss kill
        // flushes the remaining loot even while other enemies are alive.
        if (Game.CONTROLLER.contextRush.getModule<RushSpawner>().allSent) {
            if (e.item.boss  || !Game.CONTROLLER.context.getModule<WinLossManager>().anyLiveEnemiesInArea) {
                // drop anything left in the loot table - sometimes an enemy will kill something quicker than it
                // can be picked up.
                List<LootDrop> leftover = _lootTable.dropAllRemainingLoot();
                for (int i = 0; i < leftover.Count; i++) {
                    dropLoot(leftover[i], e.item.gameObject);
                }
                // drop chest if it's the last enemy!
                if (!Game.CONTROLLER.context.getModule<WinLossManager>().anyLiveEnemiesInArea) {
                    dropChest(e.item.gameObject);
                }
            }
        }
    }


    /// <summary>
    /// Drops a chest - in the game this causes the game controls to be locked until all items are picked up.
    /// </summary>
    /// <param name="thingThatDropped">The game object that dropped this drop</param>
    public void dropChest(GameObject thingThatDropped) {
        // No chest drops when this sector's first_time_prize is greater than zero.
        if (Game.ME["sectors"][Game.CONTROLLER.contextRush.sectorId] != null && Game.ME["sectors"][Game.CONTROLLER.contextRush.sectorId].getInt("first_time_prize") > 0) {
            return;
        }
        if (!_chestDropped) {
            _chestDropped = true;
            DroppablePayload payload = new DroppablePayload(DroppablePayload.DropperableType.Chest, thingThatDropped.transform.position, 1, 1, thingThatDropped);
            GameObject o = Game.CONTROLLER.context.getModule<ItemFactory>().createDroppable(payload);
            Game.CONTROLLER.context.getModule<Droppables>().droppableDropped(o);
        }
    }

    /// <summary>
    /// Called when user leaves the game - any drops that an enemy would have dropped should be dropped by the portal.
    /// </summary>
    /// <param name="row">The ship/item/whatever that dropped this.</param>
    /// <param name="count">The amount that should be dropped.</param>
    /// <param name="portal">Used for its location.</param>
    public void itemEarlyDestroyed(ParadigmRow row, int count, BasePortal portal) {
        // Works just like 'itemDestroyed' so use this.
        DestroyedItemTracker.ItemDestroyedEventArgs e = new DestroyedItemTracker.ItemDestroyedEventArgs(portal, false, false, portal);
        // Each count is rolled on its own against the group's chance, as if that many enemies had
        // died at the portal.
        for (int i=0;i<count;i++) {
            LootDrop l = _roller.drop(row.rowSet.name);
            dropLoot(l, e.item.gameObject);
        }
        lastShipDropCheck(e);
    }

    /// <summary>
    /// Adds a droppable to an instance of tracker.
    /// </summary>
    /// <param name="g">Object that was dropped.</param>
    public void droppableDropped(GameObject g) {
        _tracker.dropped(g);
    }

    /// <summary>
    /// Informs the Droppables module that a player DID pick up this item.
    /// </summary>
    /// <param name="g">Droppable that was picked up.</param>
    public void droppablePicked(GameObject g) {
        _tracker.picked(g);
    }

    /// <summary>
    /// Creates the droppable for a loot drop and adds it to the tracker.
    /// </summary>
    /// <param name="drop">An instance of a drop that's being placed.</param>
    /// <param name="droppingObject">A particular item that dropped this loot (enemy craft).</param>
    void dropLoot(LootDrop drop, GameObject droppingObject) {
        if (drop != null) {
            // Loot drop will represent either a CURRENCY drop with value amount or an ITEM with a table name + id
            DroppablePayload l = null;
            if (drop.dropType == "currency") {
                l = new DroppablePayload(DroppablePayload.DropperableType.Currency, droppingObject.transform.position, drop.value, 1, droppingObject, drop.subtype);
            } else if (drop.dropType == "xp") {
                // Not entirely accurate - there isn't a column in loot_tables that has XP in it, but we'll do it here so we
                // don't have to go through these steps in the droppable factory.
                int rarity = 1;
                // The loop walks the map in insertion order and relies on its thresholds rising;
                // the last key whose threshold is at or below the value wins.
                foreach(KeyValuePair<int, int> r in XP_RARITY_MAP) {
                    if (r.Value > drop.value) {
                        break;
                    }
                    rarity = r.Key;
                }
                l = new DroppablePayload(DroppablePayload.DropperableType.XP, droppingObject.transform.position, drop.value, rarity, droppingObject);
            } else if (drop.dropType == "item") {
                // For items, the value is the row id within the subtype table, and rarity is read
                // from that row.
                int rarity = TypeSelect.select(drop.subtype, drop.value).getInt("rarity");
                l = new DroppablePayload(DroppablePayload.DropperableType.Item, droppingObject.transform.position, drop.value, rarity, droppingObject, drop.subtype);
            }
            if (l != null) {
                GameObject o = Game.CONTROLLER.context.getModule<ItemFactory>().createDroppable(l);
                Game.CONTROLLER.context.getModule<Droppables>().droppableDropped(o);
            }
        }
    }

    /// <summary>
    /// Cleanup.
    /// </summary>
    public void dispose() {
        if (_droppableXPTracker != null) {
            _droppableXPTracker.dispose();
            _droppableXPTracker = null;
        }
        if (_lootTable != null) {
            _lootTable.dispose();
            _lootTable = null;
        }
        if (_tracker != null) {
            _tracker.dispose();
            _tracker = null;
        }
        // Removing a newly created delegate still unsubscribes, because delegates compare equal
        // when they have the same target and method.
        if (Game.CONTROLLER.context.getModule<DestroyedItemTracker>() != null) {
            Game.CONTROLLER.context.getModule<DestroyedItemTracker>().ITEM_DESTROYED -= new EventHandler<DestroyedItemTracker.ItemDestroyedEventArgs>(itemDestroyed);
        }
    }

    /// <summary>
    /// Provides access to an instance of DroppableXpTracker - use this to track per-ship xp earned that round.
    /// </summary>
    /// <value>The xp.</value>
    public DroppableXpTracker xp {
        get {
            return _droppableXPTracker;
        }
    }

    public DroppableTracker tracker {
        get {
            return _tracker;
        }
    }

    public DroppableItemTracker itemTracker {
        get {
            return _itemTracker;
        }
    }
}
