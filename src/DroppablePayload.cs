using UnityEngine;

using DG.Tweening;
using System;

/// <summary>
/// Represents an instance of a droppable, as in what it is and what it is dropped INTO. You must instantiate
/// this AND droppable into droppable (droppable which we should rename to DroppableComponent) in order for the
/// item to be dropped appropriately.
/// </summary>
public class DroppablePayload {

    public enum DropperableType {
        XP,
        Item,
        Currency,
        Chest
    }

    private DropperableType _droppableType;
    private float _weight;
    private int _rarity;
    private string _subType;
    private bool _trackDrop;
    private Vector3 _initialLocation;
    private GameObject _target;
    private BaseDroppable _droppable;
    private GameObject _droppedBy;

    /// <summary>
    /// Creates a drop payload.
    /// </summary>
    /// <param name="droppableType">Type of droppable (xp, item, currency, chest)</param>
    /// <param name="initialLocation">The initial spawn location</param>
    /// <param name="weight">Depending on type, this will let the object know how to adjust things like describe the value of the payload in some capacity</param>
    /// <param name="rarity">How rare this item is.</param>
    /// <param name="droppedBy">Object that dropped this</param>
    /// <param name="subType">Table name of 'targetObject payload'</param>
    /// <param name="trackDrop">If TRUE, this gets donated to 'tracker'</param>
    public DroppablePayload(
        DropperableType droppableType, 
        Vector3 initialLocation, 
        float weight, 
        int rarity, 
        GameObject droppedBy,
        string subType = "1", 
        bool trackDrop = true
    ) {
        _droppableType = droppableType;
        _initialLocation = initialLocation;
        _weight = weight;
        _rarity = rarity;
        _droppedBy = droppedBy;
        _subType = subType;
        _trackDrop = trackDrop;
    }


    /// <summary>
    /// Registers a drop if ._trackDrop is set to TRUE Registers items for the game.
    /// </summary>
    public void deliver(ProjectilePayload viaProjectile) {
        if (_droppableType == DropperableType.XP) {
            if (_trackDrop) {
                // XP goes to the craft held by the projectile's target, not necessarily this
                // payload's own target.
                Game.CONTROLLER.context.getModule<Droppables>().xp.grant(viaProjectile.target.GetComponent<BaseCraft>(), Mathf.FloorToInt(_weight));
            }
        } else if (_droppableType == DropperableType.Currency) {
            // The currency name is looked up by the numeric subtype, so the subtype must parse as
            // an int.
            oneUpText(
                "+" + _weight + " " + TypeSelect.select("currencies", Convert.ToInt32(_subType)).getString("name"), 
                _target
            );
            if (_trackDrop) {
                // Currency and items are recorded on the rush context's module, while XP and
                // chests use the current context.
                Game.CONTROLLER.contextRush.getModule<Droppables>().itemTracker.addItem("currency", Convert.ToInt32(_subType), (int)_weight);
            }
        } else if (_droppableType == DropperableType.Item) {
            if (_trackDrop) {
                // For items, the weight holds the item id within the subtype table, and one unit
                // is recorded per pickup.
                Game.CONTROLLER.contextRush.getModule<Droppables>().itemTracker.addItem(_subType, (int)_weight, 1);
            }
        } else if (_droppableType == DropperableType.Chest) {
            // Opening a chest drops its loot at the chest's collider object.
            Game.CONTROLLER.context.getModule<Droppables>().explodeChest(_droppable.GetComponentInChildren<SphereCollider>().gameObject);
        }

        // I don't want this until the drop is truly pickable. For example - Chests are not ready to be picked up
        // until it blows.
        Game.CONTROLLER.context.getModule<Droppables>().droppablePicked(_droppable.gameObject);
    }

    /// <summary>
    /// The target for this droppable.
    /// </summary>
    /// <value>The target.</value>
    public GameObject target {
        get {
            if (_target != null) {
                return _target;
            }
            // The target is chosen lazily as the nearest live craft belonging to the player,
            // skipping interceptors and crafts at max level. It stays cached after the first match
            // and remains null if none qualify.
            BaseCraft[] crafts = Game.CONTROLLER.context.getModule<PlayerManager>().GetPlayer(Game.ME).GetComponentsInChildren<BaseCraft>();
            BaseCraft closest = null;
            float closestDist = 0;
            foreach (var craft in crafts) {
                if (craft.vitals.isDestroyed || craft is BaseInterceptor) {
                    continue;
                }
                if (craft.isLevelMaxed) {
                    continue;
                }
                float dist = Vector3.Distance(_droppable.transform.position, craft.transform.position);
                if (closest == null || dist < closestDist) {
                    closest = craft;
                    closestDist = dist;
                }

            }
            if (closest != null) {
                _target = closest.gameObject;
            }
            return _target;
        }
    }

    /// <summary>
    /// Determines the spawn point of the text shown when something is dropped to a user.
    /// </summary>
    /// <param name="s">String to display.</param>
    /// <param name="g">Target object.</param>
    public void oneUpText(string s, GameObject g) {
        Vector3 dropSpawnPoint = _droppable.transform.position;
        if (_droppableType == DropperableType.Currency) {
            // Currency text spawns from a child named "item" when there is one, otherwise from the
            // droppable's own position.
            Transform[] transformsWithin = _droppable.transform.GetComponentsInChildren<Transform>(true);
            for (int i=0;i<transformsWithin.Length;i++) {
                if (transformsWithin[i].name == "item") {
                    dropSpawnPoint = transformsWithin[i].position;
                    break;
                }
            }
        }
    }

    /// <summary>
    /// The payload subtype. Can be an item name from the database.
    /// </summary>
    public string subType {
        get { return _subType; }
    }

    /// <summary>
    /// The weight of this droppable - Use only to describe value. 
    /// For example - a value of 1 for xp, for currency it's the dollar amounut, for items, amount of items.
    /// </summary>
    /// <value>The weight.</value>
    public float weight {
        get { return _weight; }
    }

    /// <summary>
    /// Some ranking of rarity.
    /// </summary>
    public int rarity {
        get { return _rarity; }
    }
    
    /// <summary>
    /// Type of drop. Such as Xp, Currency, Item.
    /// </summary>
    /// <value>The type of the droppable.</value>
    public DropperableType droppableType {
        get { return _droppableType; }
      }

    /// <summary>
    /// Will be called shortly after this has been added to the game. Use for reference purposes.
    /// </summary>
    /// <param name="d">The attached droppable</param>
    public void setDroppable(BaseDroppable d) {
        _droppable = d;
    }

    /// <summary>
    /// The location this drop was added to the game.
    /// </summary>
    public Vector3 initialLocation {
        get {
            return _initialLocation;
        }
    }
    

}
