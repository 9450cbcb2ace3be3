/*
 * Runs a Battle Rift match on the player's default fleet with the given match settings. addModules
 * takes the shared RiftSocket before any module is added, then registers the general battle
 * modules and the rift-specific ones. dispose moves chat back to the world channel, tears down the
 * modules, and then disposes the socket.
 */
using UnityEngine;

/**
 *  @desc       This context runs the Battle Rift, which has its own brand of Modules.
 */
public class ContextRift : Context
{
    private RiftMatchSettings _riftSettings;
    private RiftSocket _socket;

    public ContextRift(RiftMatchSettings riftSettings)
    {
		_fleet = Game.ME.defaultFleet;
        _riftSettings = riftSettings;
		_mode = Context.CONTEXT_MODE.RIFT;
    }

    /* INTERFACE context */
    protected override void addModules()
    {
        // The socket is taken before base.addModules, so it is already set when any module is
        // added.
        _socket = RiftSocket.SINGLETON;
        
        base.addModules();

        addModule(new UIScreenBattleNew());
        addModule(new DeploymentManager(this));
        addModule(new AbilityCore(this));
        addModule(new ItemFactory(this));
        addModule(new TacticalPoints(this));
        addModule(new DestroyedItemTracker(this));        
        addModule(new KillTracker());
        // A null user is passed for the background instead of a host.
        addModule(new BackgroundSelector(null));
        addModule(new CameraSetterUpper(this));

        // Rift Modules
        addModule(new RiftConnectedPlayerManager());
        addModule(new RiftState());
        addModule(new RiftGameState());
        addModule(new RiftItemFactory());
        addModule(new RiftItemCreator());
        addModule(new RiftInstructionrReceiver());
        addModule(new RiftIdManager());
        addModule(new RiftAgentUpdater());
        addModule(new RiftFleetPoints());
        addModule(new RiftWavePowerUp());
        addModule(new RiftMetrics());
        addModule(new RiftMasterMaker());
    }
    
    public override void dispose ()
    {
        // Bring chat back to world channel
        Game.CONTROLLER.worldChatDisplay.switchChannel("world", "\n\n[00ff00][b]" + Stringuistics.get("ContextRift", "chat_message") +"[/b][-]\n\n");

        base.dispose();
        // The socket is disposed after the modules, so they are torn down while it still exists;
        // if addModules never ran, _socket is null and this throws.
        _socket.dispose();
        _socket = null;
        _riftSettings = null;
    }
    
    public RiftSocket socket {get{return _socket;}}
    public RiftMatchSettings riftSettings {get{return _riftSettings;}}
}
