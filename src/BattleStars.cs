/*
 * Tracks battle progress and turns it into a star rating of up to 3 for each mode. start
 * subscribes to destroyed-item and surrender events and records the totals. itemDestroyed routes
 * each loss to counters, and updateWithProgress stores the resulting fraction and pushes stars to
 * the battle UI. starCount raises STAR_COUNT_CHANGE when the count differs from the last one, and
 * dispose removes the handlers that start added.
 */
using UnityEngine;

public class BattleStars : IModule
{
    private ContextArea _context;
    private int _moduleCount;
    private int _modulesDestroyed;
    private int _shipCount;
    private int _shipsDestroyed;
    private float _progress;
    private bool _gotCC;
    private bool _surrendered;

    public delegate void StarCountChange(int starCount);
    public event StarCountChange STAR_COUNT_CHANGE;

    /// <summary>
    /// Starting at -1 makes the first starCount call raise the event whenever there are
    /// subscribers.
    /// </summary>
    private int _starsPrev = -1;

    public BattleStars(ContextArea context)
    {
        _context = context;
    }
    public void start()
    {
        _context.getModule<DestroyedItemTracker>().ITEM_DESTROYED += itemDestroyed;
        Game.CONTROLLER.context.getModule<BattleState>().SURRENDER += surrender;

        if (_context.mode == Context.CONTEXT_MODE.BASERAID)
        {

            // The module total is counted once at start from the BaseModule children of
            // PlayerManager.
            _moduleCount = _context.getModule<PlayerManager>().gameObject.GetComponentsInChildren<BaseModule>().Length;
        }
        else if (_context.mode == Context.CONTEXT_MODE.FLEETRAID ||
                 _context.mode == Context.CONTEXT_MODE.PLANETRAID)
        {
            if (_context.defenseFleet != null)
            {
                // The ship total is ships plus capital ship joins in the defense fleet; without a
                // defense fleet it stays 0, which counts as full progress.
                _shipCount = _context.host["ships"].where("fleet", System.Convert.ToInt32(_context.defenseFleet["id"])).count;
                _shipCount += _context.host["capital_ship_joins"].where("fleet", System.Convert.ToInt32(_context.defenseFleet["id"])).count;
            }
        }
        else if (_context.mode == Context.CONTEXT_MODE.ADVANCED_BATTLE)
        {
            // The wave spawner's ship count is read one frame later, while starCount runs
            // immediately to set the initial rating and raise the event.
            Game.SINGLETON.WaitOneFrame(() =>
            {
                _shipCount = Game.CONTROLLER.context.getModule<WaveSpawner>().getNumShips();
            });
            starCount();
        }
    }
    void itemDestroyed(object sender, DestroyedItemTracker.ItemDestroyedEventArgs e)
    {
        // These checks are independent, so one item could feed more than one counter.
        if (e.item is BaseModule)
            reportModuleDestroyed(e.item as BaseModule);
        if (e.item is BaseCraft && !e.isFriendly)
            enemyCraftDestroyed(e.item as BaseCraft);
        if (e.item is BasePylon && _context.mode == Context.CONTEXT_MODE.ADVANCED_BATTLE)
            pylonLost(e.item as BasePylon);
    }
    private void reportModuleDestroyed(BaseModule module)
    {
        if (_context.mode == Context.CONTEXT_MODE.BASERAID)
        {
            if (System.Convert.ToInt32(module.row.type()["id"]) == 1)
            {
                _gotCC = true;
            }
            _modulesDestroyed++;
            // For example, 5 destroyed out of 20 gives 0.25.
            float percent = (float)_modulesDestroyed / _moduleCount;
            updateWithProgress(percent);
        }
    }
    private void enemyCraftDestroyed(BaseCraft craft)
    {
        // Base raids count only destroyed modules.
        if (_context.mode == Context.CONTEXT_MODE.BASERAID)
            return;
        if (craft is BaseShip || craft is BaseCapitalShip)
            _shipsDestroyed++;
        float percent = (_shipCount == 0) ? 1 : (float)_shipsDestroyed / _shipCount;
        updateWithProgress(percent);
    }
    private void pylonLost(BasePylon p)
    {
        // A lost pylon changes no counter; recomputing refreshes the stars, which in advanced
        // battle come from living pylons.
        float percent = (_shipCount == 0) ? 1 : (float)_shipsDestroyed / _shipCount;
        updateWithProgress(percent);
    }
    private void updateWithProgress(float progress)
    {
        _progress = progress;
        int calculatedStars = starCount();
        // The battle UI is not updated in a rush context.
        if(!(Game.CONTROLLER.context is ContextRush))
            _context.getModule<UIScreenBattleNew>().updateStars(calculatedStars);
    }
    public int starCount()
    {
        int starCount = 0;
        // In a base raid, 50% of modules gives one star, 100% a second, and destroying a type id 1
        // module one more; e.g. 12 of 20 plus that module gives 2.
        if (_context.mode == Context.CONTEXT_MODE.BASERAID)
        {
            float percent = (float)_modulesDestroyed / _moduleCount;
            if (percent >= 0.5)
                starCount++;
            if (percent >= 1.0)
                starCount++;
            if (_gotCC)
                starCount++;
        }
        else if (_context.mode == Context.CONTEXT_MODE.FLEETRAID ||
                 _context.mode == Context.CONTEXT_MODE.PLANETRAID)
        {
            // Thresholds are 30% and 60%, e.g. 4 of 10 gives 1 star. If no enemy ship remains
            // alive, including when ENEMY_SHIPS is empty, the count becomes 3.
            float percent = (_shipCount == 0) ? 1 : (float)_shipsDestroyed / _shipCount;
            if (percent >= 0.30)
                starCount++;
            if (percent >= 0.60)
                starCount++;

            User user = _context.host;
            bool allDead = true;
            foreach (BaseItem item in BaseItem.ENEMY_SHIPS)
            {
                if (!item.vitals.isDestroyed)
                {
                    allDead = false;
                    break;
                }
            }
            if (allDead)
                starCount = 3;
        }
        else if (_context.mode == Context.CONTEXT_MODE.ADVANCED_BATTLE)
        {
            // Stars equal living pylons, forced to 0 after a surrender or when no undeployed ships
            // remain and no friendly allied ship is alive.
            bool loseByShipLeft = false;
            if (Game.CONTROLLER.context.getModule<DeploymentManager>().availability.undeployedShipCount == 0)
            {
                loseByShipLeft = true;
                foreach (BaseItem item in BaseItem.ALLIED_SHIPS)
                {
                    if (!item.vitals.isDestroyed && item.friendly) { loseByShipLeft = false; break; }
                }
            }
            starCount = getNumberOfPylonsAlive();
            if (_surrendered || loseByShipLeft)
                starCount = 0;
        }
        if (STAR_COUNT_CHANGE != null && _starsPrev != starCount) STAR_COUNT_CHANGE(starCount);
        _starsPrev = starCount;
        return starCount;
    }
    public float percent()
    {
        // An alliance win counts as complete, advanced battle uses stars out of 3, and every other
        // case returns the last stored progress.
        if (_context.mode == Context.CONTEXT_MODE.ALLIANCE && _context.getModule<WinLossManager>().status == WinLossManager.Status.Win)
        {
            return 1.0f;
        }
        else if (_context.mode == Context.CONTEXT_MODE.ADVANCED_BATTLE)
        {
            return starCount() / 3.0f;
        }
        return _progress;
    }
    private int getNumberOfPylonsAlive()
    {
        // Only pylons under PlayerManager that are not destroyed are counted.
        BasePylon[] pylons = _context.getModule<PlayerManager>().gameObject.GetComponentsInChildren<BasePylon>();
        int count = 0;
        for (int x = 0; x < pylons.Length; x++)
        {
            if (!pylons[x].vitals.isDestroyed)
                count++;
        }
        return count;
    }
    public void dispose()
    {
        _context.getModule<DestroyedItemTracker>().ITEM_DESTROYED -= itemDestroyed;
        Game.CONTROLLER.context.getModule<BattleState>().SURRENDER -= surrender;
    }
    void surrender(object sender, System.EventArgs e)
    {
        _surrendered = true;
    }
}
