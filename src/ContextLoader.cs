/*
 * Switches the game from one context to the next. The constructor fades out, disposes the current
 * context, saves the mode and, when needed, waits on a repair sync before prepareEnvironment.
 * prepareEnvironment picks a path by mode; many paths make a server request whose callback builds
 * the new Context, assigns it to Game.CONTROLLER.context and starts it. notifyContextSwitch then
 * raises CONTEXT_SWITCH and fades back in. Static fields keep the alliance-first flag, the
 * planetary rotation index and the event subscribers across loaders.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using MiniJSON;

public class ContextLoader
{
    public static UIRoot UI_ROOT;
    
    public static bool ALLIANCE_FIRST = true; // Hack to start the context the first time the player is in an alliance, and never again

	/// <summary>
	/// These fields are saved from the constructor so that server callbacks running later can still
	/// read them.
	/// </summary>
	private Context.CONTEXT_MODE _mode;
	private ParadigmRow _attackingFleet;
	private int _sectorBattle;
	private string _visiting;
	private RiftMatchSettings _riftSettings;
	
	// Defaults
	public static int PLANETARY_INDEX = 3;

	/// <summary>
	/// Stores a numeric code for the last hub-like mode: 0 for HUB, 5 for ALLIANCE, 7 for FLEET.
	/// </summary>
	private const string LAST_CONTEXT_KEY = "lastRequestedContext";

    public static event Action<Context.CONTEXT_MODE> CONTEXT_SWITCH; // Send notifications to system that shouldn't be given particular contextual responsibility
	
	public ContextLoader(Context.CONTEXT_MODE mode, ParadigmRow attackingFleet, int sectorBattle=0, string visiting=null, int defense=0, RiftMatchSettings riftSettings=null )
	{
		// The fade-in happens only in notifyContextSwitch, so a mode with no branch in
		// prepareEnvironment leaves the screen faded out.
		FadeOutTransition.fadeOut();
	
        _mode = mode;
		_attackingFleet = attackingFleet;
		_sectorBattle = sectorBattle;
		_visiting = visiting;
		_riftSettings = riftSettings;
		
		// The old context is disposed before any new one is built. When no repair is pending,
		// repairSync runs prepareEnvironment at once, so contexts built synchronously (HUB,
		// ALLIANCE, RIFT, FLEET) already exist when the camera is centred.
		cleanUpOldContext();
		saveContextState();
		repairSync();
		centerCamera();
	}
	
	public static void ClearAllContextSwitches()
	{
		// Clears every subscriber at once, since the event is static and outlives any single
		// loader.
		CONTEXT_SWITCH = null;
	}
	
	private void centerCamera()
	{
		CameraSetterUpper.positionCameraOn(new Vector3(0,0,0));
	}

    private void setScreenHeight()
    {
        if( UI_ROOT == null )
        {
            UI_ROOT = GameObject.Find("UI Root").GetComponent<UIRoot>();
        }

        if( _mode == Context.CONTEXT_MODE.HUB ||
            _mode == Context.CONTEXT_MODE.VISIT ||
            _mode == Context.CONTEXT_MODE.ALLIANCE ||
            _mode == Context.CONTEXT_MODE.FLEET || 
            _mode == Context.CONTEXT_MODE.FLEET_VISIT )
        {
            if( Config.isBigScreen )
            {
                UI_ROOT.manualHeight = 2000;
            }
        }

        else if (_mode == Context.CONTEXT_MODE.BASERAID ||
            _mode == Context.CONTEXT_MODE.FLEETRAID ||
            _mode == Context.CONTEXT_MODE.PLANETRAID ||
            _mode == Context.CONTEXT_MODE.RIFT ||
            _mode == Context.CONTEXT_MODE.ADVANCED_BATTLE ||
            _mode == Context.CONTEXT_MODE.RUSH )
        {
            if( Config.isBigScreen )
            {
                UI_ROOT.manualHeight = 1536;
            }
        }
    }
	
	private void saveContextState()
    {
        // Only HUB, ALLIANCE and FLEET are recorded; other modes leave the previous value in
        // PlayerPrefs.
        if (_mode == Context.CONTEXT_MODE.HUB)
        {
            PlayerPrefs.SetInt(LAST_CONTEXT_KEY, 0);
        }
        else if (_mode == Context.CONTEXT_MODE.ALLIANCE)
        {
            PlayerPrefs.SetInt(LAST_CONTEXT_KEY, 5);
        }
        else if (_mode == Context.CONTEXT_MODE.FLEET)
        {
            PlayerPrefs.SetInt(LAST_CONTEXT_KEY, 7);
        }
	}
	
	private void repairSync()
	{
		// A fleet whose destroy_time is positive waits for RepairSync2 before the environment is
		// prepared; a null fleet goes straight on.
		if (_attackingFleet != null && Convert.ToInt32(_attackingFleet["destroy_time"]) > 0)
		{
			Game.CONTROLLER.server.RepairSync2(delegate(ServerRequest s) {
				prepareEnvironment();
			});
		}
		else
		{
			prepareEnvironment();
		}
	}
	
	private void cleanUpOldContext()
	{
		if (Game.CONTROLLER.context != null)
		{
			Game.CONTROLLER.context.dispose();
			Game.CONTROLLER.context = null;
            // Runs only when a context existed to dispose.
            BaseItem.ClearAllDictionaries();
		}
	}
	
	private void prepareEnvironment()
	{
		if (_mode == Context.CONTEXT_MODE.HUB)
        {
			// GetMe is started, but meDone2 builds and starts the base context without waiting for
			// it. meDone then checks the context type when the reply arrives.
			Game.CONTROLLER.server.GetMe(meDone, false);
			meDone2();
			notifyContextSwitch();
		}
		else if (_mode == Context.CONTEXT_MODE.BASERAID)
        {
			// Each battle mode sends its own mode string and the sector, and the matching callback
			// builds a ContextBattle from the reply.
			Game.CONTROLLER.server.BattleBegin(_attackingFleet, "baseraid", baseRaidDone, _sectorBattle);
		}
		else if (_mode == Context.CONTEXT_MODE.FLEETRAID)
        {
			Game.CONTROLLER.server.BattleBegin(_attackingFleet, "fleetraid", fleetRaidDone, _sectorBattle);
		}
		else if (_mode == Context.CONTEXT_MODE.ADVANCED_BATTLE)
        {
			Game.CONTROLLER.server.BattleBegin(_attackingFleet, "advancedbattle", advancedBattleDone, _sectorBattle);
		}
        else if (_mode == Context.CONTEXT_MODE.PLANETRAID)
        {
			// Targets are refreshed only when planetary_time plus the level_functions row 26
			// interval is earlier than server time. For example, 1000 + 3600 means a refresh once
			// server time passes 4600.
			if (Convert.ToInt32(Game.ME.val("planetary_time")) + Convert.ToInt32(TypeSelect.select("level_functions", 26)["level_func"]) < ServerTime.get())
            {
				Game.CONTROLLER.server.PlanetaryUpdate(planetaryTargetsReady);
			}
			else
            {
				planetaryTargetsReady();
			}
		}
        else if (_mode == Context.CONTEXT_MODE.VISIT)
        {
			// Two requests run in a chain: the visited player's fleet first, then the visit data,
			// and visitDone runs last.
			Game.CONTROLLER.server.GetViewFleet(_visiting, delegate(ServerRequest s) {
			   Game.CONTROLLER.server.GetVisit(_visiting, visitDone);
			});
		}
        else if (_mode == Context.CONTEXT_MODE.ALLIANCE)
        {
			allianceBegin();
			notifyContextSwitch();
		}
        else if (_mode == Context.CONTEXT_MODE.RIFT)
        {
			riftBegin();
			notifyContextSwitch();
		}
        else if (_mode == Context.CONTEXT_MODE.FLEET)
        {
			fleetBegin();
			notifyContextSwitch();
		}
        else if (_mode == Context.CONTEXT_MODE.FLEET_VISIT)
        {
			fleetVisitBegin();
			notifyContextSwitch();
		}
        else if (_mode == Context.CONTEXT_MODE.RUSH)
        {
			Game.CONTROLLER.server.RushBegin(_sectorBattle, rushDone);
		}
        else if (_mode == Context.CONTEXT_MODE.SHIP_SKINNER)
        {
			shipSkinnerBegin();
			notifyContextSwitch();
		}
	}

    private void rushDone(ServerRequest s)
    {
        // The raw server reply is handed to the rush context, which reads its loot and hash from
        // it.
        Context thiz = new ContextRush(_sectorBattle, s);
		Game.CONTROLLER.context = thiz;
		thiz.start();
		notifyContextSwitch();
    }
	
	private void fleetBegin()
	{
		Context thiz = new ContextFleet();
		Game.CONTROLLER.context = thiz;
		thiz.start();

        // Prompt the user to check out our sale
        SalePrompter prompter = new SalePrompter();
        prompter.show();
	}

    private void fleetVisitBegin()
    {
        Context thiz = new ContextFleet(_visiting);
        Game.CONTROLLER.context = thiz;
        thiz.start();
    }
	
	private void shipSkinnerBegin()
	{
		Context thiz = new ContextSkinner(_attackingFleet);
		Game.CONTROLLER.context = thiz;
		thiz.start();
	}
	
	private void riftBegin()
	{
		Context thiz = new ContextRift(_riftSettings);
		Game.CONTROLLER.context = thiz;
		thiz.start();
	}
	
	/// <summary>
	/// The parameter is optional so that this works both as a server callback and as a direct call.
	/// </summary>
	private void planetaryTargetsReady(ServerRequest s=null)
	{
		Game.CONTROLLER.server.BattleBegin(_attackingFleet, "planetraid", planetaryDone, 0);
	}
	
	private void planetaryDone(ServerRequest s)
	{
		// Cycles through 1 to count. With 3 rows, index 3 becomes (3 % 3) + 1 = 1, then 2, then 3.
		// An empty list makes the modulo throw.
		PLANETARY_INDEX = (PLANETARY_INDEX % Game.ME["planetary"].count) + 1;
		ParadigmRow p = Game.ME["planetary"][PLANETARY_INDEX];
		UserSpoofer author = new UserSpoofer(Convert.ToString(p["fleet"]), "-92", "1", true);
		// The user is read back under the same id passed to UserSpoofer, and that user's fleet 1
		// becomes the defense fleet.
		User who = Game.MODEL.get("-92", "user") as User;
		Game.CONTROLLER.context = new ContextBattle(_mode, who, _attackingFleet, who["fleets"][1], Convert.ToString(s.parsed["battle_hash"]));
		// The sector is set after construction but before start, so modules added during start can
		// read it.
		Game.CONTROLLER.contextBattle.sector = _sectorBattle;
		Game.CONTROLLER.contextBattle.start();
		notifyContextSwitch();
	}
	
	private void advancedBattleDone(ServerRequest s)
	{
		User opponent = Game.MODEL.get(s.parsed["opponent"].ToString(), "user") as User;
		Dictionary<string, object> d = new Dictionary<string, object>();
		d["res"] = Json.Deserialize(Convert.ToString(s.parsed["res"]));
		// The defending fleet is chosen by the index the server returns, and "res" arrives as a
		// JSON string that is parsed here.
		Game.CONTROLLER.context = new ContextBattle(_mode, opponent, _attackingFleet, opponent["fleets"][Convert.ToInt32(s.parsed["fleet"])], Convert.ToString(s.parsed["battle_hash"]), d);
		Game.CONTROLLER.contextBattle.sector = _sectorBattle;
		Game.CONTROLLER.contextBattle.start();
		notifyContextSwitch();
		// Advanced battles show the sector dialog only from sector 3 on, while raids always call
		// showDialog, which itself skips sector 0.
		if (_sectorBattle >= 3)
		{
			showDialog();
		}
	}
	
	private void fleetRaidDone(ServerRequest s)
	{
		User opponent = Game.MODEL.get(s.parsed["opponent"].ToString(), "user") as User;
		Dictionary<string, object> d = new Dictionary<string, object>();
		d["res"] = Json.Deserialize(Convert.ToString(s.parsed["res"]));
		d["csres"] = Json.Deserialize(Convert.ToString(s.parsed["csres"]));
		Game.CONTROLLER.context = new ContextBattle(_mode, opponent, _attackingFleet, opponent["fleets"][Convert.ToInt32(s.parsed["fleet"])], Convert.ToString(s.parsed["battle_hash"]), d);
		Game.CONTROLLER.contextBattle.sector = _sectorBattle;
		Game.CONTROLLER.contextBattle.start();
		notifyContextSwitch();
		showDialog();
	}
	
	private void baseRaidDone(ServerRequest s)
	{
		User opponent = Game.MODEL.get(s.parsed["opponent"].ToString(), "user") as User;
		// A base raid passes no defense fleet.
		Game.CONTROLLER.context = new ContextBattle(_mode, opponent, _attackingFleet, null, Convert.ToString(s.parsed["battle_hash"]));
		Game.CONTROLLER.contextBattle.sector = _sectorBattle;
		Game.CONTROLLER.contextBattle.start();
		notifyContextSwitch();

		showDialog();
	}
	
	private void meDone2()
	{
		// The hub host is the player under Config.USER_ID.
		Game.CONTROLLER.context = new ContextBase(_mode, Game.MODEL.get(Config.USER_ID, "user") as User);
		Game.CONTROLLER.contextBase.start();
	}
	
	private void meDone(ServerRequest s)
	{
		if (Game.CONTROLLER.context is ContextBase)
        {
			// Runs only if the base context built by meDone2 is still current when the reply
			// arrives.
			new NanobotClaimer();
            
            // Prompt the user to check out our sale
            SalePrompter prompter = new SalePrompter();
            prompter.show();
		}
	}
	
	private void visitDone(ServerRequest s)
	{
		Game.CONTROLLER.context = new ContextBase(_mode, Game.MODEL.get(_visiting, "user") as User);
		Game.CONTROLLER.contextBase.start();
		notifyContextSwitch();
	}
	
	private void showDialog()
	{
		if (_sectorBattle > 0)
		{
			// An empty dialog entry in the sector row means no dialog is shown; the close callback
			// does nothing.
			string dialog = Convert.ToString(TypeSelect.select("sectors2", _sectorBattle)["dialog"]);
			if (dialog != string.Empty)
			{
				Game.CONTROLLER.modalLauncher.dialog(dialog, delegate() {
				}, ModalDialog.Mode.Standard);
			}
		}
	}

	private void realtimeBegin(ServerRequest s)
	{
		User opponent		= Game.MODEL.get(""+s.parsed["oid"], "user") as User;
		ParadigmRow theirFleet 	= opponent["fleets"][Convert.ToInt32(s.parsed["fid"])];
		Dictionary<string, object> d = new Dictionary<string, object>();
		d["room"] = ""+s.parsed["room"];
		d["res"] = Json.Deserialize(Convert.ToString(s.parsed["res"]));
		d["fair"] = Convert.ToInt32(s.parsed["fair"]) == 1;
		Game.CONTROLLER.context = new ContextBase(_mode, Game.ME, Game.ME.defaultFleet, theirFleet, string.Empty, d);
		Game.CONTROLLER.contextBase.start();
	}

	private void allianceBegin()
	{
		if (ALLIANCE_FIRST)
		{
			// Hack to update alliance components the first time only
			ALLIANCE_FIRST = false;
			// No callback is given, so the alliance context starts without waiting for this reply.
			Game.CONTROLLER.server.GetAlliance(null);
		}
		
		allianceBegin3();
	}
	
	private void allianceBegin2()
	{

	}
	
	// Handle alliance capital ships only
	private void allianceBegin3()
	{
		// A player with no capital ships first claims one, is shown the first row after sorting by
		// id, and only then enters the alliance context.
		if (Game.ME["capital_ships"].count == 0)
		{
			Game.CONTROLLER.server.CapitalShipClaim(delegate (ServerRequest s) {
				
				Game.CONTROLLER.modalLauncher.oohLala(Game.ME["capital_ships"].sort("id", true)[0], ModalOohLala.ShowType.Standard);
				allianceBegin4();
			});
		}
		else
		{
			allianceBegin4();
		}
	}
	
	private void allianceBegin4()
	{
		Game.CONTROLLER.context = new ContextBase(_mode, Game.ME, Game.ME.defaultFleet);
		Game.CONTROLLER.contextBase.start();
	}

	private void notifyContextSwitch()
	{
        // The null check covers the case where nothing has subscribed.
        if (CONTEXT_SWITCH != null) CONTEXT_SWITCH(_mode);
		FadeOutTransition.fadeIn();
	}
}
