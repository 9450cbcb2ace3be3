using System.Collections.Generic;

/// <summary>
/// A context played on an area that a host user owns: a base (own, visited or the alliance's) or a battle against
/// the host's defense.
/// </summary>
public class ContextArea : Context
{
    /// <summary>
    /// The modes that area modules test for: BASE is the player's own base.
    /// </summary>
    public static class MODE
    {
        public const CONTEXT_MODE BASE = CONTEXT_MODE.HUB;
    }

    protected User _host;
    protected ParadigmRow _defenseFleet;
    protected string _contextHash;
    protected Dictionary<string, object> _moreData;

    public int sector;
    public bool ignoreAllDamage;

    public ContextArea(CONTEXT_MODE mode, User host, ParadigmRow fleet = null, ParadigmRow defenseFleet = null, string contextHash = "", Dictionary<string, object> moreData = null)
    {
        _mode = mode;
        _host = host;
        _fleet = fleet;
        _defenseFleet = defenseFleet;
        _contextHash = contextHash;
        _moreData = moreData == null ? new Dictionary<string, object>() : moreData;
    }

    public User host
    {
        get { return _host; }
    }

    public ParadigmRow defenseFleet
    {
        get { return _defenseFleet; }
    }

    public Dictionary<string, object> moreData
    {
        get { return _moreData; }
    }

    /// <summary>
    /// The server's hash of this battle, sent back with its summary.
    /// </summary>
    public string contextHash
    {
        get { return _contextHash; }
    }

    /// <summary>
    /// A battle (any mode but a base's: HUB, VISIT, ALLIANCE) is played on the battle screen with deployment,
    /// abilities and the battle's state, stars and loot. Both have the base state that takes the area's taps (a
    /// battle's deploy or select its crafts), the host's items and the camera set up on them; each subclass adds its
    /// own modules after these.
    /// </summary>
    public bool isBattle
    {
        get { return _mode != CONTEXT_MODE.HUB && _mode != CONTEXT_MODE.VISIT && _mode != CONTEXT_MODE.ALLIANCE; }
    }

    protected override void addModules()
    {
        base.addModules();
        if (isBattle)
        {
            addModule(new UIScreenBattleNew());
            addModule(new DeploymentManager(this));
            addModule(new AbilityCore(this));
            addModule(new ItemFactory(this));
            addModule(new TacticalPoints(this));
            addModule(new DestroyedItemTracker(this));
            addModule(new BattleState(this));
            addModule(new ResourceRaider(this));
        }
        else
        {
            addModule(new ItemFactory(this));
        }
        addModule(new BaseState(this));
        addModule(new ItemCreator(this));
        // A battle's stars count the items that the creator has put in the area.
        if (isBattle)
        {
            addModule(new BattleStars(this));
        }
        addModule(new CameraSetterUpper(this));
    }
}
