using UnityEngine;
using System;

/// <summary>
/// Tracks the single module upgrade stored on the user. A one-second tick refreshes its bar and
/// completes it when time runs out. With no upgrade running, it waits for a users update instead.
/// </summary>
public class ModuleConstruction : IModule
{
	private ContextBase _context;

	//indicates a listener to the upgrade has been created
	private bool _hasListener;

	//indicates tick has been scheduled to be called soon
	private bool _scheduled = false;

	//indicates dispose has already been called once
	private bool _disposed;

	//=========================================================================

	//returns the construction time left for a given row
	public static int timeLeft (ParadigmRow cur)
	{
		// Example: 600 needed and 250 passed gives 350. The result goes negative once the upgrade
		// is overdue.
		int needed = constructionTime(cur);
		int gone = timePassed(cur);
		return needed - gone;
	}

	//returns the time needed to construct a given row
	public static int constructionTime (ParadigmRow cur)
	{
		return (int)Mathf.Floor(Functions.run(cur.type()["duration_func"],
			Convert.ToSingle(cur["upgrade"])));
	}

	//returns the time passed for a given row
	public static int timePassed (ParadigmRow cur)
	{
		// Uses the start time stored on the user, not on the row, so the result only fits the
		// module currently upgrading.
		return (int)(ServerTime.get() - Convert.ToInt64(Game.ME.val("upgrade_module_start")));
	}

	//=========================================================================

	//constructor
	public ModuleConstruction (ContextBase context)
	{
		_context = context;
	}

	//starts up the current construction
	public void start ()
	{
		tick();
	}

	//cancels the current construction
	public void cancelConstruction ()
	{
		ParadigmRow cur = currentModuleUnderConstruction;

		BaseModule b = getBaseModule(cur);
		GameObject bar = getBar(b);

		// The bar is looked up before the request. Unity's check in the callback is false if the
		// bar was destroyed in the meantime.
		Game.CONTROLLER.server.ModuleUpgradeCancel(cur.getInt("id"), delegate (ServerRequest s)
			{
				if (bar)
				{
					UnityEngine.Object.Destroy(bar);
				}

				// Guarded by _scheduled, so this adds no second pending tick.
				scheduleNextTick();
				Game.CONTROLLER.context.getModule<BaseState>().selected(null, true);
			});
	}

	public void rush (Action callback = null, bool showConfirmation = true)
	{
		ParadigmRow cur = currentModuleUnderConstruction;

		BaseModule b = getBaseModule(cur);
		GameObject bar = getBar(b);

		Game.CONTROLLER.server.ModuleUpgradeSkip(cur.getInt("id"), delegate (ServerRequest s)
			{
				checkForFirst(cur);

				if (bar)
				{
					UnityEngine.Object.Destroy(bar);
				}

				scheduleNextTick();
				Game.CONTROLLER.context.getModule<BaseState>().refreshSelected();

				if (callback != null)
				{
					callback();
				}
			}, showConfirmation );
	}
	private void checkForFirst(ParadigmRow row)
	{
		// A first of its kind means level 1, a type other than 3, and this module being the only
		// one of its type.
		if (Convert.ToInt32(row["upgrade"]) == 1 &&
			row.getInt("type") != 3 &&
			Game.ME["modules"].where("type", Convert.ToInt32(row["type"]), "=").count == 1)
		{
            Game.CONTROLLER.modalLauncher.newModule(row);
        }
    }

	//ticks
	private void tick ()
	{
		// Cleared first so this tick can schedule the next one.
		_scheduled = false;

		if (_disposed)
		{
			return;
		}

		ParadigmRow cur = currentModuleUnderConstruction;

		if (cur != null)
		{
			updateProgress(cur);
		}
		else
		{
			// Nothing is upgrading, so instead of polling it waits for the users table to change.
			addListener();
		}
	}

	private void updateProgress (ParadigmRow cur)
	{
		int secLeft = timeLeft(cur);

		// No tick is scheduled on this path; the server callback schedules the next one.
		if (secLeft <= 0)
		{
			completeConstruction(cur);
			return;
		}

		updateConstructionBar(cur, constructionTime(cur), timePassed(cur), secLeft);
	}

	//returns the progress bar attached to the given module
	private GameObject getBar (BaseModule b)
	{
		return b.transform.Find("constructionBar") ?
			b.transform.Find("constructionBar").gameObject : null;
	}

	//returns the base module associated with a row
	private BaseModule getBaseModule (ParadigmRow cur)
	{
		return _context.getModule<PlayerManager>().rowToModule(cur);
	}

	//creates/updates a construction bar attached to the module being worked on
	private void updateConstructionBar (ParadigmRow cur, int timeNeeded, int timePassed, int timeLeft)
	{
		BaseModule b = getBaseModule(cur);
		GameObject bar = getBar(b);

		if (bar == null)
		{
			bar = Helpers.create("etc/spatialProgressBar");
			// getBar finds the bar by this name.
			bar.name = "constructionBar";
			bar.transform.SetParent(b.gameObject.transform);
			bar.transform.localPosition = new Vector3(0f, 40f, 0f);
		}

		BillboardObject bo = bar.GetComponentInChildren<BillboardObject>();
		bo.text = Helpers.TimeToHuman(timeLeft.ToString(), 2, false, true);
		// Example: 250 of 600 seconds gives about 0.42.
		bo.progress = (float)timePassed / (float)timeNeeded;

		scheduleNextTick();
	}

	//completes the construction of the module
	private void completeConstruction (ParadigmRow cur)
	{
		Game.CONTROLLER.server.ModuleUpgradeComplete(cur.getInt("id"), delegate (ServerRequest s)
			{
				// The bar is removed whatever the code, but the first-module check only runs on
				// code 1.
				if (Convert.ToInt32(s.parsed["code"]) == 1)
				{
					checkForFirst(cur);
				}
				BaseModule b = getBaseModule(cur);
				GameObject bar = getBar(b);

				if (bar)
				{
					UnityEngine.Object.Destroy(bar);
				}

				scheduleNextTick();
			});
	}

	private void addListener ()
	{
		if (!_hasListener)
		{
			_hasListener = true;
			Game.ME["users"].UPDATE += modulesUpdated;
		}
	}

	private void removeListener ()
	{
		if (_hasListener)
		{
			_hasListener = false;
			Game.ME["users"].UPDATE -= modulesUpdated;
		}
	}

	private void modulesUpdated (object sender, ParadigmEventArgs args)
	{
		// One-shot: it is removed before tick, which re-adds it if nothing is upgrading yet.
		removeListener();
		tick();
	}

	//gets the module currently constructing
	private ParadigmRow currentModuleUnderConstruction {
		get {
			int id = Convert.ToInt32(Game.ME.val("upgrade_module_id"));

			// An id of 0 means no upgrade is running.
			if (id == 0)
			{
				return null;
			}

			return Game.ME["modules"][id];
		}
	}

	//schedules the next execution of the construction timer
	//normally done outside of tick to prevent simultaneous ticks
	private void scheduleNextTick ()
	{
		// Keeps at most one delayed tick pending.
		if (_scheduled)
		{
			return;
		}

		_scheduled = true;
		Helpers.Socket.DelayedCallback(tick, 1f);
	}

	//cleanup the module
	public void dispose ()
	{
		// A pending delayed tick sees this flag and stops without rescheduling.
		_disposed = true;
		removeListener();
	}
}
