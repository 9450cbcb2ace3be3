using System;
using UnityEngine;

public class CurrencySync : IModule { 
	// handles currencies that need to be synced with server
	// it also syncs player chances once per day
	// handles currencies that are dependent on a server timer (like free items)


	private bool _busy;
	private CurrencySyncNew _csn;
	private bool _live = true;

	public CurrencySync()
	{
	}

	public void start()
	{
		scheduleNextTimer();

		_csn = new CurrencySyncNew();
	}

	/// <summary>
	/// Waits the smaller of the free-item countdown and the server time modulo 60 (0..59). For
	/// example, 200 seconds left at a server time of 1234 gives a delay of 34.
	/// </summary>
	private void scheduleNextTimer()
	{
		
		int nextTimerFreeItem = timeToNextFreeItem;
		int now = ServerTime.get() % 60;
		
		// -1 means free items no longer apply, so only the modulo-60 value sets the delay.
		if (nextTimerFreeItem == -1) {
			nextTimerFreeItem = now;
		}

		if (_live) {
			Helpers.Socket.DelayedCallback(tick, Mathf.Min(nextTimerFreeItem,now));
			
		}
	}

	/// <summary>
	/// Runs on every timer. It syncs only when nothing is in flight and something is due, then
	/// always reschedules while live.
	/// </summary>
	private void tick()
	{
		// double check that we still need to sync
		if (!_busy) {
			if (chancesPending || freeItemsPending) {
				sync();
			}
		}

		// re-check the capped currencies on every timer
		if (_live && _csn != null) {
			_csn.poll();
		}

		// schedule next timer
		if (_live) {
			scheduleNextTimer();
		}
	}

	// when are chances reset last
	private bool chancesPending {
		get {
			int lastChanceReset = Convert.ToInt32(Game.ME.val("chances_last"));
			// Whole server days since the epoch. For example, 172800 gives day 2, so chances are
			// due when the stored day is below that.
			int today = ServerTime.get() / 86400;
			return lastChanceReset < today;
		}
	}

	// when is the next free item (if opening)
	private bool freeItemsPending {
		get {
			return (timeToNextFreeItem == 0);
		}
	}

	// timer until next free item (if opening)
	private int timeToNextFreeItem {
		get {
			// At or above the XP threshold from level function 14, free items stop and -1 is
			// returned.
			if (Game.ME.currency(Currency.Type.PLAYER_XP) >= Convert.ToInt32(TypeSelect.select("level_functions", 14)["level_func"])) {
				return -1;
			}

			int lastFreeItem = Convert.ToInt32(Game.ME.val("free_draw_last"));
			int timeSinceLastFreeItem = ServerTime.get() - lastFreeItem;
			// timer till next item
			int untilNextItem = Convert.ToInt32(TypeSelect.select("level_functions", 12)["level_func"]) - timeSinceLastFreeItem;
			// Clamped so that an overdue item reads as 0, which is exactly what freeItemsPending
			// tests for.
			return Math.Max(0,untilNextItem);
		}
	}

	// perform syncs
	private void sync()
	{
		if (!_busy) {
			Debug.Log("currency sync");
			
			// Set before the request so that ticks arriving during it do not send a second sync.
			// The callback clears it.
			_busy = true;

			Game.CONTROLLER.server.CurrencySync((s)=>{
				_busy = false;

			});
		}
	}

	public void dispose()
	{
		// Stops further scheduling. A callback already queued still runs once, but it no longer
		// reschedules.
		_live = false;

		if (_csn != null) {
			_csn.dispose();
		}
	}

	// new kind of currency sync
	// -> syncs a currency when it is below its cap and its sync frequency has passed

	private class CurrencySyncNew
	{ 
		private bool _syncing;

		public CurrencySyncNew()
		{
			check();
		}

		public void poll()
		{
			check();
		}

		private void check()
		{
			// Skips the check while a request is outstanding, so the server sees at most one
			// request at a time.
			if (_syncing) {
				return;
			}

			foreach (TypeRow<string,object> row in TypeSelect.select("currency_syncs")) {
				// find out currency
				ParadigmRow cur = Game.ME["currencies"][row.getInt("currency")];
				// if missing, sync
				ParadigmRow cap = Game.ME["currencies"][row.getInt("currency_cap")];
				// A missing currency or cap row forces a sync, and the loop stops at the first
				// sync it triggers.
				if (cur == null || cap == null) {
					sync();
					return;
				}
				// if current < cap.amount, check it
				if (cur.getInt("amount") < cap.getInt("amount")) {
					// how long until next sync
					int last = cur.getInt("last_sync");
					int freq = row.getInt("freq");
					int now = ServerTime.get();
					int diff = now - last;
					// if over freq, sync
					if (diff > freq) {
						sync();
						return;
					}
				}
			}
		}

		private void sync()
		{
			_syncing = true;

			Game.CONTROLLER.server.CurrencySyncs(afterSync);
		}

		private void afterSync(ServerRequest s)
		{
			_syncing = false;
		}

		public void dispose()
		{
		}
	}
}
