using UnityEngine;

/**
 *  @title      Context Config
 *  @desc       Static config for contexts
 */
public class ContextConfig
{
    /// <summary>
    /// Rift, fleet hub and base contexts get no player ship colliders. Every other context, such as
    /// battles, raids or rush, gets colliders for all the player's ships.
    /// </summary>
    public static ItemFactory_ShipColliders ItemFactory_shipColliders
    {
        get
        {
            // Only defense-side ships should be in the warehouse, so that the deployment tray
            // doesn't think there are more ships than there are to deploy
            if (Game.CONTROLLER.context is ContextRift || 
                Game.CONTROLLER.context is ContextFleet ||
                Game.CONTROLLER.context is ContextBase)
            {
                return ItemFactory_ShipColliders.None;
            }

            return ItemFactory_ShipColliders.PlayerAll;
        }
    }

    public enum ItemFactory_ShipColliders
    {
        None,
        PlayerAll,
    }
}
