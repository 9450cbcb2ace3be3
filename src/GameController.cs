using System;
using UnityEngine;

/// <summary>
/// Game.CONTROLLER: the current context and its switches, and the services that every screen reaches (the server,
/// the modals, the tutorials, the chat).
/// </summary>
public class GameController
{
    public Context context;
    public Server server = new Server();
    public ModalLauncher modalLauncher = new ModalLauncher();
    public TutorialManager tutorialManager = new TutorialManager();
    public WorldChatDisplay worldChatDisplay = new WorldChatDisplay();

    public ContextArea contextArea { get { return context as ContextArea; } }
    public ContextBase contextBase { get { return context as ContextBase; } }
    public ContextBattle contextBattle { get { return context as ContextBattle; } }
    public ContextFleet contextFleet { get { return context as ContextFleet; } }
    public ContextRift contextRift { get { return context as ContextRift; } }
    public ContextRush contextRush { get { return context as ContextRush; } }

    /// <summary>
    /// Disposes the current context and builds the one of that mode, through ContextLoader.
    /// </summary>
    public void toContext(Context.CONTEXT_MODE mode, ParadigmRow attackingFleet = null, int sectorBattle = 0, string visiting = null, int defense = 0, RiftMatchSettings riftSettings = null)
    {
        new ContextLoader(mode, attackingFleet, sectorBattle, visiting, defense, riftSettings);
    }

    /// <summary>
    /// Back to the context that ContextLoader stored last.
    /// </summary>
    public void toLastContext()
    {
        toContext(Context.getContextModeById(PlayerPrefs.GetInt("lastRequestedContext", (int)Context.CONTEXT_MODE.FLEET)));
    }

    /// <summary>
    /// Loads another player's fleets, calls loaded, then shows them in the fleet hub; failed is called instead when
    /// the server refuses.
    /// </summary>
    public void viewFleet(string userid, Action loaded = null, Action failed = null)
    {
        server.GetViewFleet(userid, delegate(ServerRequest s) {
            if (loaded != null) loaded();
            toContext(Context.CONTEXT_MODE.FLEET_VISIT, null, 0, userid);
        }, failed);
    }
}
