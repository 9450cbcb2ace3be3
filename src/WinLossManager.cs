/// <summary>
/// Settles the outcome of a battle once, from events sent by other battle modules: star count
/// changes, destroyed items and surrender. Outside advanced battles, three stars mean a win; in
/// advanced battles, a win needs every wave sent and no live enemy craft left. A loss comes from
/// surrender, from having no undeployed ships and no live friendly craft, or, in advanced battles,
/// from losing every pylon. start subscribes the handlers and dispose removes them, and whichever
/// of win or loss runs first sets the status while the other is then ignored.
/// </summary>
public class WinLossManager : IModule{

    public enum Status {
        Incomplete,
        Win,
        Loss
    }

    private Status _status;
    private bool _declared;
    private bool _win;

    public WinLossManager() {
        
    }

    public void start() {
        Game.CONTROLLER.context.getModule<BattleStars>().STAR_COUNT_CHANGE += starCountChange;
        Game.CONTROLLER.context.getModule<DestroyedItemTracker>().ITEM_DESTROYED += itemDestroyed;
        Game.CONTROLLER.context.getModule<BattleState>().SURRENDER += surrender;
    }

    public void win() {
        // _declared makes the first decision final; later calls return without effect.
        if (!_declared) {
            _declared = true;

            _status = Status.Win;

            Game.CONTROLLER.context.getModule<BattleState>().stop();
            Game.CONTROLLER.context.getModule<BattleState>().endBattle();
            _win = true;

            // Achievements are rescanned only when the area's sector value is above zero.
            if(Game.CONTROLLER.contextArea.sector > 0){
                PublishingAchievements.forceScan();
            }
       }
    }

    public void loss() {
        if (!_declared) {
            _declared = true;

            _status = Status.Loss;
            
            Game.CONTROLLER.context.getModule<BattleState>().stop();
            BattleState.STATE bState = Game.CONTROLLER.context.getModule<BattleState>().state;
            // The battle is ended and the action button hidden only while the state is BATTLE. In
            // any other state, the loss is recorded and the battle stopped.
            if (bState == BattleState.STATE.BATTLE) {
                _win = false;
                Game.CONTROLLER.context.getModule<BattleState>().endBattle();            
                Game.CONTROLLER.contextArea.getModule<UIScreenBattleNew>().hideActionButton();
            }
        }
    }

    private void itemDestroyed(object sender, DestroyedItemTracker.ItemDestroyedEventArgs e) {
        // win cond for sector wave battles
        if (!e.belongsToMe && Game.CONTROLLER.contextArea.mode == Context.CONTEXT_MODE.ADVANCED_BATTLE && Game.CONTROLLER.context.getModule<WaveSpawner>().allSent && !anyLiveEnemiesInArea) {
            win();
            return;
        }
        
        // loss cond
        if (e.item is BaseCraft) {
            // A loss is possible only when no ships are left to deploy; any undeployed ship keeps
            // the battle going.
            if (Game.CONTROLLER.context.getModule<DeploymentManager>().availability.undeployedShipCount == 0) {

                bool allDead = true;
                // Scans every craft under the player manager's object, and any live friendly one
                // prevents the loss.
                BaseCraft[] crafts = Game.CONTROLLER.context.getModule<PlayerManager>().gameObject.GetComponentsInChildren<BaseCraft>();
                foreach (BaseCraft craft in crafts) {
                    if (!craft.vitals.isDestroyed && craft.friendly) {
                        allDead = false;
                        break;
                    }
                }

                if (allDead){
                    loss();
                    return;
                }
            }
        }

        // Runs on any destroyed pylon and declares a loss when no pylon under the player manager
        // is left standing.
        if (Game.CONTROLLER.contextArea.mode == Context.CONTEXT_MODE.ADVANCED_BATTLE && e.item is BasePylon) {
            BasePylon[] pylons = Game.CONTROLLER.context.getModule<PlayerManager>().gameObject.GetComponentsInChildren<BasePylon>();
            bool allDead = true;
            for (int i = 0; i < pylons.Length; i++) {
                if (!pylons[i].vitals.isDestroyed) {
                    allDead = false;
                    break;
                }
            }

            if (allDead) {
                loss();
                return;
            }
        }
    }

    private void starCountChange(int starCount) {
        if(Game.CONTROLLER.contextArea.mode != Context.CONTEXT_MODE.ADVANCED_BATTLE && starCount >= 3) {
            win();
            return;
        }
    }

    public bool anyLiveEnemiesInArea {
        get {
            // Returns on the first live hostile craft found in the shared enemy list.
            System.Collections.Generic.List<BaseItem> items = BaseItem.ENEMY_SHIPS;
            foreach (BaseItem item in items) {
                if (item is BaseCraft && !item.friendly && !item.vitals.isDestroyed) {
                    return true;
                }
            }
            return false;
        }
    }

    private void surrender(object sender, System.EventArgs e) {
        loss();
    }

    public Status status {
        get {
            return _status;
        }
    }

    public void dispose() {
        // Removes the same three handlers that start added.
        Game.CONTROLLER.context.getModule<BattleStars>().STAR_COUNT_CHANGE -= starCountChange;
        Game.CONTROLLER.context.getModule<DestroyedItemTracker>().ITEM_DESTROYED -= itemDestroyed;
        Game.CONTROLLER.context.getModule<BattleState>().SURRENDER -= surrender;
    }
}
