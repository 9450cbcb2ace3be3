/*
 * Reports the outcome of a finished battle to analytics and the server, then moves the player on.
 * The constructor captures the current context and sector. In rush contexts it opens the new
 * summary modal and sends only when that modal calls back; in other contexts it waits one frame.
 * sendSummary submits an analytics event and, for base, fleet, advanced and planet raids, posts a
 * per-mode data dictionary whose reply opens the battle summary modal. Rush goes to RushEnd
 * instead and navigates directly. BATTLE_DONE is raised when either server reply arrives, and
 * other modes send analytics only.
 */
using Holoville.HOTween;
using Holoville.HOTween.Core;
using UnityEngine;

using System;
using System.Collections.Generic;

public class BattleSummaryReporter
{
	public delegate void BattleDoneDelegate();
	/// <summary>
	/// Static, so subscribers hear every reporter's result; it is raised after the server reply
	/// arrives and before any navigation or modal opens.
	/// </summary>
	public static event BattleDoneDelegate BATTLE_DONE;

	private Context _context;
	/// <summary>
	/// Server reply kept by sendSummaryCallback for openBattleModal, which reads it, so it must be
	/// assigned first.
	/// </summary>
	private ServerRequest _s;
	/// <summary>
	/// Sector captured at construction; 0 is handled apart, counting base-raid wins for the mission
	/// event and choosing the mode-and-fleet replay path.
	/// </summary>
	private int _sector;

	public BattleSummaryReporter ()
	{
		_context = Game.CONTROLLER.context;
		// The current context must be a ContextArea, because the as-cast yields null otherwise and
		// reading sector would throw.
		_sector = (_context as ContextArea).sector;

		// The rush modal gets the win flag from WinLossManager and sendSummary as its callback, so
		// nothing is sent until that modal invokes it.
		if (_context is ContextRush) {
			Game.CONTROLLER.modalLauncher.battleSummaryNew( 
				Game.CONTROLLER.context.getModule<WinLossManager> ().status == WinLossManager.Status.Win,
				sendSummary
			);
		}
		else {
			Game.SINGLETON.WaitOneFrame(sendSummary);
		}
	}

	private void sendSummary() {
		// Here "win" means at least one star rather than the WinLossManager status, and both ship
		// metrics fall back to 0 when their module is absent from the context.
		PublishingAnalyticsEvent
			.withName("Battle")
			.withAttribute("stars", _context.getModule<BattleStars>().starCount())
			.withAttribute("win", _context.getModule<BattleStars>().starCount() > 0)
			.withAttribute("sector", _sector)
			.withAttribute("mode", _context.mode)
			.withMetric ("ships_deployed", _context.getModule<DeploymentManager> () == null ? 0 : _context.getModule<DeploymentManager>().availability.shipsDeployed)
			.withMetric ("ships_destroyed", _context.getModule<DestroyedItemTracker> () == null ? 0: _context.getModule<DestroyedItemTracker>().playerShipsDestroyed)
			.submit();

			// A base-raid win raises winBaseRaid only when the sector is 0, while the summary is
			// posted either way.
			if (_context.mode == Context.CONTEXT_MODE.BASERAID) {
				if (_context.getModule<BattleStars>().starCount() > 0 && _sector == 0) {
					MissionEventTracker.EventOccured("winBaseRaid", 1);
				}

				Dictionary<string,object> data = new Dictionary<string, object> ();
				// Base raids report moduleWinnings as resources, whereas fleet and advanced
				// battles report shipWinnings.
				data["res"] = _context.getModule<ResourceRaider>().moduleWinnings ();
				data ["ships"] = _context.getModule<DestroyedItemTracker> ().shipList ();
				data ["fp"] = _context.fleet.getString ("power");
				data ["kills"] = _context.getModule<KillTracker> ().serializeAndPurge ();

				// All raid branches post the same arguments (mode string, context hash, star
				// percent, star count, data), and the reply goes to sendSummaryCallback.
				Game.CONTROLLER.server.BattleSummary(modeToString (_context.mode), (_context as ContextArea).contextHash, _context.getModule<BattleStars> ().percent (), _context.getModule<BattleStars> ().starCount (), data, sendSummaryCallback);
			}
			else if (_context.mode == Context.CONTEXT_MODE.FLEETRAID || _context.mode == Context.CONTEXT_MODE.ADVANCED_BATTLE) {
				if (_context.getModule<BattleStars>().starCount() > 0) {
					MissionEventTracker.EventOccured("winFleetRaid", 1);
				}

				Dictionary<string,object> data = new Dictionary<string, object> ();
				data["res"] = _context.getModule<ResourceRaider>().shipWinnings ();
				data ["ships"] = _context.getModule<DestroyedItemTracker> ().shipList ();
				data ["fp"] = _context.fleet.getString ("power");
				data ["kills"] = _context.getModule<KillTracker> ().serializeAndPurge ();

				Game.CONTROLLER.server.BattleSummary(modeToString (_context.mode), (_context as ContextArea).contextHash, _context.getModule<BattleStars> ().percent (), _context.getModule<BattleStars> ().starCount (), data, sendSummaryCallback);
			}
			else if (_context.mode == Context.CONTEXT_MODE.PLANETRAID) {
				if (_context.getModule<BattleStars>().starCount() > 0) {
					MissionEventTracker.EventOccured("winPlanetRaid", 1);
				}

				Dictionary<string,object> data = new Dictionary<string, object> ();
				// Planet raids send the planetary index, ships and kills, with no resources or
				// fleet power.
				data["which"] = ContextLoader.PLANETARY_INDEX;
				data ["ships"] = _context.getModule<DestroyedItemTracker> ().shipList ();
				data ["kills"] = _context.getModule<KillTracker> ().serializeAndPurge ();
				Game.CONTROLLER.server.BattleSummary(modeToString (_context.mode), (_context as ContextArea).contextHash, _context.getModule<BattleStars> ().percent (), _context.getModule<BattleStars> ().starCount (), data, sendSummaryCallback);
			} else if (_context.mode == Context.CONTEXT_MODE.RUSH) {
				// Rush does not use BattleSummary, so modeToString is never needed for it; the
				// hash and sector come from the controller's rush context, and the reply goes to
				// afterRushSend.
				Dictionary<string, object> data = new Dictionary<string, object> ();
				data ["ships"] = _context.getModule<DestroyedItemTracker> ().shipList ();
				data ["kills"] = _context.getModule<KillTracker> ().serializeAndPurge ();
				data ["xp"] = Game.CONTROLLER.context.getModule<Droppables>().xp.serialize();
				data ["items"] = Game.CONTROLLER.context.getModule<Droppables>().itemTracker.serialize();
				data ["sector"] = Game.CONTROLLER.contextRush.sectorId;

				Game.CONTROLLER.server.RushEnd (Game.CONTROLLER.contextRush.hash, data, afterRushSend);
			}
	}

	/// <summary>
	/// Rush completion skips the battle summary modal: after raising BATTLE_DONE it returns to the
	/// default context, or, when the new modal's replay flag is set, launches the same rush sector
	/// again with a delegate that returns to the default context.
	/// </summary>
	private void afterRushSend(ServerRequest s) {
		if (BATTLE_DONE != null)
			BATTLE_DONE();

		if (!ModalBattleSummaryNew.REPLAY)
			Game.ME.toDefaultContext();
		else
			new BattleLauncher(Game.CONTROLLER.contextRush.sectorId, null, null, delegate() { Game.ME.toDefaultContext(); });
	}
	
	private void sendSummaryCallback(ServerRequest s) {
		_s = s;

		if (BATTLE_DONE != null) {
			BATTLE_DONE();
		}

		// Opening the modal comes after BATTLE_DONE, so listeners run before the summary appears.
		openBattleModal();
	}

	private void openBattleModal() {
		if ((_context as ContextArea).host.id == "101") {
			Game.ME.tutorialPhase(500, null);
		}
		
		ModalBattleSummary modal = Game.CONTROLLER.modalLauncher.battleSummary(_s);
		// The close handler decides between replay and return, and the battle UI is hidden only
		// when the screen module exists.
		modal.CLOSE += battleModalClosed;

		UIScreenBattleNew screen = Game.CONTROLLER.context.getModule<UIScreenBattleNew>();
		if (screen != null)
			screen.hideUi();
	}

	private void battleModalClosed(System.Object sender, EventArgs args) {
		// Mode here, and stars below, are read before toContext is called.
		Context.CONTEXT_MODE mode = _context.mode;

		if (ModalBattleSummary.REPLAY) {
			if (_sector != 0) {
				// A nonzero sector replays by sector id; a sector of 0 replays by mode with the
				// same fleet.
				new BattleLauncher(_sector, null, null, delegate() {
					Game.CONTROLLER.toContext(Context.CONTEXT_MODE.ME);
				});
			} else {
				new BattleLauncher(_context.mode, _context.fleet, null, delegate() {
					Game.CONTROLLER.toContext(Context.CONTEXT_MODE.ME);		
				});
			}
		} else {
			int stars = _context.getModule<BattleStars>().starCount();
			// Returns to the context whose id is stored under lastRequestedContext, with 8 used
			// when the key is absent.
			Game.CONTROLLER.toContext(Context.getContextModeById(PlayerPrefs.GetInt("lastRequestedContext", 8)));

			// A planet raid with three or more stars also opens the resource-extraction modal
			// after returning.
			if (mode == Context.CONTEXT_MODE.PLANETRAID && stars >= 3) {
				Game.CONTROLLER.modalLauncher.extractResources();
			}
		}
	}

	/// <summary>
	/// Produces the mode string the server summary expects; any other mode, RUSH included, gives
	/// "?".
	/// </summary>
	private string modeToString(Context.CONTEXT_MODE m) {
		if (m == Context.CONTEXT_MODE.FLEETRAID) return "fleetraid";
		if (m == Context.CONTEXT_MODE.BASERAID) return "baseraid";
		if (m == Context.CONTEXT_MODE.PLANETRAID) return "planetraid";
		if (m == Context.CONTEXT_MODE.ADVANCED_BATTLE) return "advancedbattle";
		return "?";
	}
}
