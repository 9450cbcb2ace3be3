/*
 * Builds the module set for map contexts, chosen by mode. HUB gets the management and construction
 * modules, VISIT gets the visit UI, and ALLIANCE gets the alliance UI and event modules. Alliance
 * mode takes its background from the player's alliance, and every other mode takes it from the
 * host.
 */
using UnityEngine;
using MiniJSON;
using System.Collections.Generic;

/**
 *  @desc       This context runs the main map, whether it is the player's own
 *              or a visit to a friend ("Planets").
 */
public class ContextBase : ContextArea
{	
	/* PRIVATE VARS */
	private UIManagerVisit _uiManagerVisit;
	
	/// <summary>
	/// All arguments go unchanged to ContextArea.
	/// </summary>
	public ContextBase(Context.CONTEXT_MODE mode, User host, ParadigmRow fleet=null, ParadigmRow defenseFleet=null, string contextHash="", Dictionary<string,object> moreData=null):base(mode, host, fleet, defenseFleet, contextHash, moreData)
	{
		
	}

	/* INTERFACE context */
	protected override void addModules()
	{
		// Base modules are registered first, before any mode-specific module.
		base.addModules();

		if (_mode == Context.CONTEXT_MODE.HUB)
		{
			addModule(new UIManagerBase());
			addModule(new DailyRewardInvoker());
			addModule(new Repairs());
			addModule(new CurrencySync());
			addModule(new EventContextDirector());
			addModule(new EventTriggers());
			addModule(new EventProgressListener());
			addModule(new ModuleMover(this));
			addModule(new ModuleConstruction(this));
		}
		
		if (_mode == Context.CONTEXT_MODE.VISIT)
		{
			addModule(new UIManagerVisit());
		}
		
		// The else below covers every non-alliance mode, HUB and VISIT included, so those get a
		// background chosen from the host user.
		if (_mode == Context.CONTEXT_MODE.ALLIANCE)
		{
			addModule(new UIManagerAllianceNew());
			addModule(new DailyRewardInvoker());
			addModule(new EventTriggers());
			addModule(new EventProgressListener());
			addModule(new BackgroundSelector(Game.ME.alliance));
		}
		else
		{
			addModule(new BackgroundSelector(_host));
		}
	}
	
	/* GETTERS */
	public UIManagerVisit uiManagerVisit{get{return _uiManagerVisit ?? (_uiManagerVisit = GameObject.Find("UI Root/screenVisit(Clone)").GetComponent<UIManagerVisit>());}}
	public string contextHash {get{return _contextHash;}}
	public Dictionary<string,object> moreData {get{return _moreData;}}

	/* OVERRIDES dispose */
	public override void dispose ()
	{
        // The mover is disposed on its own before base teardown; getModule gives null in modes
        // that never added it, such as VISIT.
        var moduleMover = getModule<ModuleMover>();
        if (moduleMover != null) moduleMover.dispose();

		base.dispose ();
		
		// Smart Destroy
		if (_uiManagerVisit) Transform.Destroy(_uiManagerVisit.gameObject);
	}
}
