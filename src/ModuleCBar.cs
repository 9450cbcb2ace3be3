/*
 * Drives a module's construction progress bar as a state machine with three states chosen from the
 * module row's "cons_start" value. StateNoBar waits for row updates that start construction.
 * StateBar draws a billboard bar, refreshes it every second and moves to StateClaimUpgrade when
 * time runs out. StateClaimUpgrade asks the server to complete the upgrade and then returns to
 * StateNoBar. Rush and cancel requests act only while StateBar is current.
 */
using System;
using UnityEngine;

public class ModuleCBar : StateMachine
{
	private BaseModule _module;

	public ModuleCBar(BaseModule module)
	{
		_module = module;

		// A positive "cons_start" means construction is under way, so the machine starts in the
		// bar state; zero or less starts idle.
		if (_module.row.getInt("cons_start") > 0)
		{
			toState<StateBar>();
		}
		else
		{
			toState<StateNoBar>();
		}
	}

	/// <summary>
	/// Returns seconds remaining using the same formula as StateBar.updateBar, so a zero or
	/// negative result means the timer has already run out.
	/// </summary>
	public static int constructionTimeLeft(ParadigmRow module)
	{
		int duration = (int) Mathf.Floor(Functions.run(module.type()["duration_func"], Convert.ToSingle(module["upgrade"])));
		int elapsed = ServerTime.get() - module.getInt("cons_start");
		
		return duration - elapsed;
	}
	
	/// <summary>
	/// Does nothing unless the bar state is current; successCallback runs only after the skip
	/// request's reply has been handled.
	/// </summary>
	public void rush(Action successCallback = null, bool showConfirm = true)
	{
		if (_state is StateBar)
		{
			(_state as StateBar).rush(successCallback, showConfirm);
		}
	}

	public void cancel()
	{
		if (_state is StateBar)
		{
			(_state as StateBar).cancel();
		}
	}

	/// <summary>
	/// Opens the new-module modal only for the first module of its type at upgrade 1, found by
	/// counting exactly one module of that type among the player's modules; type 3 is excluded.
	/// </summary>
	public void checkForFirst()
	{
		ParadigmRow moduleRow = _module.row;

		if (Convert.ToInt32(moduleRow["upgrade"]) == 1 &&
			moduleRow.getInt("type") != 3 &&
			Game.ME["modules"].where("type", Convert.ToInt32(moduleRow["type"]), "=").count == 1)
		{
			Game.CONTROLLER.modalLauncher.newModule(moduleRow);
		}
	}

	#region State Bar

	private class StateBar : State
	{
		private TickingTimer _timer;
		private GameObject _bar;

		public override void enter()
		{
			// The timer calls tick once a second and stays alive until exit disposes it.
			_timer = new TickingTimer(1f, 0, null, tick);
			base.enter();

			makeBar();
			// Ticking immediately fills in the bar's text and progress without waiting for the
			// first timer interval.
			tick();
		}

		public void rush(Action successCallback, bool showConfirm)
		{
			Game.CONTROLLER.server.ModuleUpgradeSkip(
				(_machine as ModuleCBar).module.row.getInt("id"),
			   (s) => 
				{
					rushCallback(s);

					if (successCallback != null)
					{
						successCallback();
					}
				},
				showConfirm
			);
		}

		public void cancel()
		{
			Game.CONTROLLER.server.ModuleUpgradeCancel(
				(_machine as ModuleCBar).module.row.getInt("id"),
				cancelCallback);
		}

		private void rushCallback(ServerRequest s)
		{
			// After a skip, a row that still shows "cons_start" asks for the bar state again;
			// otherwise the selection is refreshed, the first-module check runs, and the machine
			// goes idle.
			if ((_machine as ModuleCBar).module.row.getInt("cons_start") > 0)
			{
				_machine.toState<StateBar>();
			}
			else
			{
				Game.CONTROLLER.context.getModule<BaseState>().refreshSelected();
				(_machine as ModuleCBar).checkForFirst();
				_machine.toState<StateNoBar>();
			}
		}

		private void cancelCallback(ServerRequest s)
		{
			if ((_machine as ModuleCBar).module.row.getInt("cons_start") > 0)
			{
				_machine.toState<StateBar>();
			}
			else
			{
				Game.CONTROLLER.context.getModule<BaseState>().refreshSelected();
				_machine.toState<StateNoBar>();
			}
		}

		private void makeBar()
		{
			_bar = Helpers.create("etc/bar2d/progressBarHub");
			_bar.name = "constructionBar";
			_bar.GetComponent<BillboardObject>().trackedObject = (_machine as ModuleCBar)._module.gameObject;
		}

		private void updateBar()
		{
			ParadigmRow module = (_machine as ModuleCBar).module.row;

			// Example: if duration_func gives 120 and cons_start is 100 before the server time,
			// left is 20 and progress is 100/120, about 0.83.
			int duration = (int) Mathf.Floor(Functions.run(module.type()["duration_func"], Convert.ToSingle(module["upgrade"])));
			int elapsed = ServerTime.get() - module.getInt("cons_start");
			int left = duration - elapsed;

			BillboardObject billboardObject = _bar.GetComponent<BillboardObject>();
			billboardObject.text = Helpers.TimeToHuman(left.ToString(), 2, false, true);
			// Mathf.Min caps progress at 1 once elapsed passes duration.
			billboardObject.progress = Mathf.Min(1, elapsed / (float) duration);

			if (left <= 0)
			{
				// When the timer reaches zero or less, the machine hands off to the claim state,
				// which asks the server to finish the upgrade.
				_machine.toState<StateClaimUpgrade>();
			}
		}

		public override void exit()
		{
			// The bar and timer are owned by this state and are released on every exit.
			UnityEngine.Object.Destroy(_bar);
			_bar = null;
			_timer.dispose();
			_timer = null;
			base.exit();
		}

		private void tick()
		{
			updateBar();
		}
	}

	#endregion

	#region State No Bar

	private class StateNoBar : State
	{
		/// <summary>
		/// Listens for row changes only while idle, and exit removes the handler.
		/// </summary>
		public override void enter()
		{
			(_machine as ModuleCBar).module.row.UPDATE += updated;
		}

		public override void exit()
		{
			(_machine as ModuleCBar).module.row.UPDATE -= updated;
		}

		private void updated(object sender, EventArgs e)
		{
			if ((_machine as ModuleCBar).module.row.getInt("cons_start") > 0)
			{
				(_machine as ModuleCBar).toState<StateBar>();
			}
		}
	}

	#endregion

	#region State Claim Upgrade

	private class StateClaimUpgrade : State
	{
		public override void enter()
		{
			sendRequest();
		}

		private void sendRequest()
		{
			Game.CONTROLLER.server.ModuleUpgradeComplete((_machine as ModuleCBar).module.row.getInt("id"), requestCallback);
		}

		private void requestCallback(ServerRequest s)
		{
			// Code 1 means the upgrade completed; any other code retries after one second, and
			// this repeats until code 1 comes back.
			if (Convert.ToInt32(s.parsed["code"]) == 1)
			{

				(_machine as ModuleCBar).checkForFirst();
				_machine.toState<StateNoBar>();
			}
			else
			{
				Game.SINGLETON.DelayedCallback(sendRequest, 1f);
			}
		}
	}
	#endregion

	public BaseModule module
	{
		get { return _module; }
	}
}
