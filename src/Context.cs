using System.Collections.Generic;

/// <summary>
/// One screen of the game (the fleet hub, a base, a battle, the rift ...): the modules that run it, made by addModules
/// when it starts and disposed with it.
/// </summary>
public class Context
{
    /// <summary>
    /// The ids 0 (HUB), 5 (ALLIANCE) and 7 (FLEET) are what ContextLoader stores as the last context. The player's own
    /// base goes by four names: HUB, ME, LOCAL and HOME are one mode.
    /// </summary>
    public enum CONTEXT_MODE
    {
        HUB = 0,
        ME = HUB,
        LOCAL = HUB,
        HOME = HUB,
        VISIT = 1,
        BASERAID = 2,
        FLEETRAID = 3,
        PLANETRAID = 4,
        ALLIANCE = 5,
        ADVANCED_BATTLE = 6,
        FLEET = 7,
        FLEET_VISIT = 8,
        RIFT = 9,
        RUSH = 10,
        SHIP_SKINNER = 11
    }

    /// <summary>
    /// The operators that row set queries take.
    /// </summary>
    public static class COMPARE
    {
        public const string EQUAL = "=";
    }

    protected CONTEXT_MODE _mode;
    protected ParadigmRow _fleet;
    private List<IModule> _modules = new List<IModule>();

    /// <summary>
    /// The mode of a stored last-context id: HUB (0) and ALLIANCE (5) as stored, any other id the fleet hub.
    /// </summary>
    public static CONTEXT_MODE getContextModeById(int id)
    {
        if (id == (int)CONTEXT_MODE.HUB || id == (int)CONTEXT_MODE.ALLIANCE)
        {
            return (CONTEXT_MODE)id;
        }
        return CONTEXT_MODE.FLEET;
    }

    public CONTEXT_MODE mode
    {
        get { return _mode; }
    }

    public ParadigmRow fleet
    {
        get { return _fleet; }
    }

    /// <summary>
    /// Adds every module, then starts them in the order they were added.
    /// </summary>
    public void start()
    {
        addModules();
        foreach (IModule module in _modules.ToArray())
        {
            module.start();
        }
    }

    /// <summary>
    /// The modules that every context has, in the order that their constructors need: pausing first, then touch
    /// input, the area and the players in it, and the pools of the objects that its items show.
    /// </summary>
    protected virtual void addModules()
    {
        addModule(new PauseManager());
        addModule(new TouchManager());
        addModule(new BaseArea());
        addModule(new PlayerManager());
        addModule(new RandomDeterministic());
        addModule(new ParticlePool());
        addModule(new ShipPool());
        addModule(new VitalBarPool());
        addModule(new OneUpPool());
        addModule(new ExplosionManager());
    }

    protected void addModule(IModule module)
    {
        _modules.Add(module);
    }

    /// <summary>
    /// The first module that is a T, or null.
    /// </summary>
    public T getModule<T>() where T : class
    {
        foreach (IModule module in _modules)
        {
            T found = module as T;
            if (found != null)
            {
                return found;
            }
        }
        return null;
    }

    /// <summary>
    /// Disposes the modules, last added first.
    /// </summary>
    public virtual void dispose()
    {
        for (int i = _modules.Count - 1; i >= 0; i--)
        {
            _modules[i].dispose();
        }
        _modules.Clear();
    }
}
