/*
 * Runs a rush battle on the player's default fleet, built from the server reply to RushBegin. The
 * loot passed to Droppables and the hash property are read from that reply.
 */
using UnityEngine;

public class ContextRush : ContextArea
{
    int _sectorId;
    ServerRequest _s;

    public ContextRush(int sectorId, ServerRequest s):base(Context.CONTEXT_MODE.RUSH, Game.ME, Game.ME.defaultFleet)
    {
        _s = s;
        _sectorId = sectorId;
        
        // Report a server-side error in the packet as early as possible
        checkParseError();
    }

    override protected void addModules()
    {
        // Runs again here as well as in the constructor; it only logs, so setup goes on after a
        // server error.
        checkParseError();
        
		base.addModules();
		
		addModule(new RushSpawner());
		// Loot is passed on as its string form.
		addModule(new Droppables(_s.parsed["loot"].ToString()));
		addModule(new WinLossManager());
		addModule(new RushObjectives());
		addModule(new BattleProgress());
		addModule(new KillTracker());
		addModule(new RiftFleetPoints());
		addModule(new BackgroundSelector(Game.ME));
	}

    private void checkParseError()
    {
        if (_s.parsed.ContainsKey("errorMessage"))
        {
            Debug.LogError(_s.parsed["errorMessage"]);
        }
    }

    public string hash
    {
        get
        {
            return _s.parsed["hash"].ToString();
        }
    }

    public int sectorId
    {
        get
        {
            return _sectorId;
        }
    }
}
