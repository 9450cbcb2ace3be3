using System;

/// <summary>
/// The battle's tactical points that pay for ship abilities: MAX at most, starting empty and refilling by PER_SECOND in
/// game time. The battle screen's ability bar shows them as a fraction of MAX; TACTICAL_BALANCE_CHANGED tells the
/// whole points whenever they change.
/// </summary>
public class TacticalPoints : IModule
{
	public const int MAX = 10;
	public const float PER_SECOND = 0.25f;
	private const float TICK = 0.1f;

	public event Action<int> TACTICAL_BALANCE_CHANGED;

	private Context _context;
	private float _points;
	private TickingTimer _timer;

	public TacticalPoints(Context context)
	{
		_context = context;
	}

	public void start()
	{
		_timer = new TickingTimer(TICK, 0, null, () => givePoints(PER_SECOND * TICK, true));
		changed(0, true);
	}

	public int points
	{
		get { return (int)_points; }
	}

	/// <summary>
	/// The points that ability costs at that upgrade (its cast_cost_func).
	/// </summary>
	public int cost(int ability, int upgrade)
	{
		return (int)Functions.run(TypeSelect.select("abilities", ability)["cast_cost_func"], upgrade);
	}

	public void charge(int amount)
	{
		float old = _points;
		_points = Math.Max(0f, _points - amount);
		changed(old, true);
	}

	/// <summary>
	/// Adds points up to MAX; the bar animates to them unless instant.
	/// </summary>
	public void givePoints(float amount, bool instant = false)
	{
		float old = _points;
		_points = Math.Min(MAX, _points + amount);
		changed(old, instant);
	}

	private void changed(float old, bool instant)
	{
		// The screen's flag named tween sets the bar at once when true.
		_context.getModule<UIScreenBattleNew>().updateAbilityPoints(_points / MAX, instant);
		if ((int)old != (int)_points && TACTICAL_BALANCE_CHANGED != null) TACTICAL_BALANCE_CHANGED((int)_points);
	}

	public void dispose()
	{
		if (_timer != null) _timer.dispose();
		_timer = null;
	}
}
