/*
 * Keeps one shared count of available operation boosts. The count is cached for 600 of
 * ServerTime.get() after each fetch, and callers can decrement it locally or force the next call
 * to fetch.
 */
using System;

public class OpertionBoostsCounter
{
	private static OpertionBoostsCounter _singleton;

	private int _pendingBoostsTime;
	private int _pendingBoostValue;

    public OpertionBoostsCounter() {}

	public static OpertionBoostsCounter SINGLETON
	{
		get
		{
            if (_singleton == null)
            {
                _singleton = new OpertionBoostsCounter();
            }
			return _singleton;
		}
	}
	
	/// <summary>
	/// Players without an alliance get 0 and no request is sent.
	/// </summary>
	public void pendingBoosts(Action<int> callback)
	{
		if (Game.ME.alliance == null)
		{
			callback(0);
		
			return;
		}

		int time = ServerTime.get();
		
		// Example: a fetch at 1000 is reused at 1500 because 1000 > 900, but at 1700 it is not,
		// because 1000 > 1100 is false.
		if (_pendingBoostsTime > time - 600)
		{
			callback(_pendingBoostValue);

			return;
		}
		
		Action<ServerRequest> cb =
		(ServerRequest s) =>
		{
			_pendingBoostValue = Convert.ToInt32(s.parsed["count"]);
			_pendingBoostsTime = ServerTime.get();
			callback(_pendingBoostValue);
		};
		
		Game.CONTROLLER.server.OperationsGetAvailableBoosts(cb);
	}
	
	public void decrement()
	{
		// Changes only the cached count and never drops it below zero.
		if (_pendingBoostValue > 0)
		{
			_pendingBoostValue--;
		}
	}
	
	public void pendingBoostsReset()
	{
		// Zeroing the fetch time makes the next pendingBoosts call fetch again once server time is
		// past 600.
		_pendingBoostsTime = 0;
	}
}
