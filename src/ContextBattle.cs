/**
 *  @desc       This context is created to run a battle under different settings,
 *              i.e. Raid-mode or AdvancedBattle-mode
 */
using System.Collections.Generic;
using UnityEngine;

public class ContextBattle : ContextArea
{	
	public ContextBattle(Context.CONTEXT_MODE mode, User host, ParadigmRow fleet=null, ParadigmRow defenseFleet=null, string contextHash="", Dictionary<string,object> moreData=null):base(mode, host, fleet, defenseFleet, contextHash, moreData)
	{
	}

	/// <summary>
	/// Every battle gets kill tracking, win/loss, a background and fleet points; only advanced
	/// battles also get a wave spawner for the sector.
	/// </summary>
	override protected void addModules()
	{		
		base.addModules ();
		
		if (mode == Context.CONTEXT_MODE.ADVANCED_BATTLE)
		{
			addModule(new WaveSpawner(sector));
		}
		
		addModule(new KillTracker());
		addModule(new WinLossManager());
		addModule(new BackgroundSelector(_host));
		addModule(new RiftFleetPoints());
	}
}
