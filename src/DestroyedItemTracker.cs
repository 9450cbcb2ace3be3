/*
 * Records each item reported through addVictim, keeping the rows of destroyed crafts and modules
 * and the local player's own lost ships. Each loss runs the item's death abilities, reports the
 * player's ships to the server and raises ITEM_DESTROYED. In the rift context it also calls
 * gameOver when the last pylon falls, credits kills, closes the wave when team 1 is wiped out, and
 * broadcasts the destruction through the agent updater.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class DestroyedItemTracker : IModule {
	private Context _context;
	private List<BaseItem> _victims;
	private List<BaseShip> _playerShips;

	// for when you need to know...
	private List<ParadigmRow> _rows;

    private Player _me;

	public event EventHandler<ItemDestroyedEventArgs> ITEM_DESTROYED;

	public DestroyedItemTracker(Context context)
	{
		_context = context;
		_victims = new List<BaseItem>();
		_playerShips = new List<BaseShip>();
		_rows = new List<ParadigmRow>();

		// The local player is resolved once here, so PlayerManager must already be in the context.
		_me = _context.getModule<PlayerManager>().GetPlayer (Game.ME);
	}

	public void start()
	{
	}

	/// <summary>
	/// Always 0 outside the rift; otherwise counts pylons under the PlayerManager object that are
	/// not yet destroyed.
	/// </summary>
	public int numPylonsLeft()
	{
		int numPylons = 0;
		if (Game.CONTROLLER.context is ContextRift) {
			BasePylon[] pylons = _context.getModule<PlayerManager> ().gameObject.GetComponentsInChildren<BasePylon> ();

			foreach (BasePylon pylon in pylons) {
				if (!pylon.vitals.isDestroyed) {
					numPylons++;
				}
			}
		}
		return numPylons;
	}

	public void addVictim(BaseItem item, BaseItem byWho)
	{
		_victims.Add(item);

        if (item is BaseCraft)
        {
            _rows.Add((item as BaseCraft).row);
        }

        if (item is BaseModule)
        {
            _rows.Add((item as BaseModule).row);
        }

		// Death abilities play before the collection is disposed.
		item.abilityCollection.playOnDeath ();
		item.abilityCollection.dispose ();
		
		bool belongsToMe = item.GetComponentInParent<Player>() == _me;
		bool isFriendly = item.friendly;
		
		// track players that are getting destroyed
		if (item is BaseShip && belongsToMe && !item.vitals.resurrected) {
			BaseShip ship = item as BaseShip;
			Game.CONTROLLER.server.ShipDestroyed(ship.row, null);
			_playerShips.Add(ship);
		}

        // Lastly, dispatch item destroyed event for context handling
        if (ITEM_DESTROYED != null) {
			ITEM_DESTROYED(this, new ItemDestroyedEventArgs(item, belongsToMe, isFriendly, byWho));
		}

		if (Game.CONTROLLER.context is ContextRift) {
			if (item is BasePylon) {
				int numPylons = numPylonsLeft();
				// Losing the last pylon ends the rift game with gameOver(false).
				if (numPylons == 0) {
					Game.CONTROLLER.context.getModule<RiftGameState>().gameOver(false);
				}
			}
			// byId stays empty unless the killer has a RiftAgent.
			string byId = string.Empty;
			if (byWho != null && byWho.GetComponent<RiftAgent>() != null) {
				byId = byWho.GetComponent<RiftAgent>().id;
				BaseItem asBase = byWho.GetComponent<BaseItem>() as BaseItem;
				if (asBase != null && asBase is BaseCraft) {
					User byPlayer = (asBase as BaseCraft).row.rowSet.paradigmObject as User;
					// Only the local player's kills add fleet points; every craft kill is credited
					// to its owner in the player manager and metrics.
					if (byPlayer == Game.ME) {
						Game.CONTROLLER.context.getModule<RiftFleetPoints>().gotKill();
					}
					Game.CONTROLLER.context.getModule<RiftConnectedPlayerManager>().gotKill(byPlayer.id);
					Game.CONTROLLER.context.getModule<RiftMetrics>().gotKill(byPlayer.id);
				}
			}
			if (item is BaseCraft && item.team == 1) {
				bool everyoneIsDead = true;
				BaseCraft[] crafts = _context.getModule<PlayerManager> ().gameObject.GetComponentsInChildren<BaseCraft> ();
				foreach (BaseCraft craft in crafts) {
					if (craft.team == 1 && !craft.vitals.isDestroyed) {
						everyoneIsDead = false;
						break;
					}
				}
				// The wave closes only when no team 1 craft is left alive and the wave maker has
				// sent all.
				if (everyoneIsDead && Game.CONTROLLER.context.getModule<RiftGameState>().waveMaker.allSent) {
					Game.CONTROLLER.context.getModule<RiftGameState>().waveDone();
				}
			}
			RiftAgentUpdater updater = Game.CONTROLLER.context.getModule<RiftAgentUpdater>();
			RiftAgent agent = item.GetComponent<RiftAgent>();
			var params2 = new ExitGames.Client.Photon.Hashtable()
			{
				{"destroyed", 1},
				{"by", byId}
			};
			updater.message(agent, params2, true);
		}
	}

	public int playerShipsDestroyed {
		get {
			return _playerShips.Count;
		}
	}

	/// <summary>
	/// Comma-joined row ids of lost player ships, e.g. "12,40", or an empty string when none.
	/// </summary>
	public string shipList()
	{
		List<string> msg = new List<string> ();
		foreach (BaseShip ship in _playerShips) {
			msg.Add(Convert.ToString(ship.row["id"]));
		}

		return string.Join(",",msg.ToArray());
	}

	public bool isDestroyed(ParadigmRow r)
	{
		return _rows.Contains(r);
	}

	public void dispose()
	{
	}

	public class ItemDestroyedEventArgs : EventArgs {
		public BaseItem item;
		public bool belongsToMe;
		public bool isFriendly;
		public BaseItem byWho;

		public ItemDestroyedEventArgs(BaseItem item, bool belongsToMe, bool isFriendly, BaseItem byWho)
		{
			this.item = item;
			this.belongsToMe = belongsToMe;
			this.isFriendly = isFriendly;
			this.byWho = byWho;
		}
	}
}
