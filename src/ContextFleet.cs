using System;
using UnityEngine;

/**
 *  @desc       This context runs the Fleet Hub (Formally Known as Fleet Screen).
 *              The fleet screen shows player fleets and their associated XP, as well
 *              as team / resource items for the player's various currencies.
 */
public class ContextFleet : Context
{
    private String _visiting;
    private User _who;

    /// <summary>
    /// A null visiting id means the hub shows the player's own fleets. Any other value looks that
    /// user up in the model.
    /// </summary>
    public ContextFleet(string visiting=null)
    {
        _visiting = visiting;
        _who = _visiting == null ? Game.ME : Game.MODEL.get(_visiting, "user") as User;
        _mode = Context.CONTEXT_MODE.FLEET;
    }

    /* INTERFACE context */
    protected override void addModules()
    {
        base.addModules();
        
        addModule(new ItemFactory(this));
        addModule(new FleetHubFleetSelector());
        addModule(new EventContextDirector());
        addModule(new EventTriggers());
        addModule(new EventProgressListener());
        // isViewing is true whenever the shown user is not the player, and viewing swaps rewards,
        // repairs and currency sync for the visit UI.
        addModule(new UIManagerFleet(isViewing));

        if (isViewing) {
            addModule(new UIManagerVisit());
        } else {
            addModule(new DailyRewardInvoker());
            addModule(new Repairs());
            addModule(new CurrencySync());
        }
        
        addModule(new XPCalculator(_who));
        addModule(new FleetHubBayManager());
        addModule(new HubBillboardUpdater());
        addModule(new FleetHubState());
        addModule(new BackgroundSelector(_who));
        
        // The camera setup is added last, after every other module is in place.
        addModule(new CameraSetterUpper(this));
    }

    public User who {get{return _who;}}
    public bool isViewing {get{return _who != Game.ME;}}
    
    public override void dispose ()
    {
        base.dispose();
    }
}
