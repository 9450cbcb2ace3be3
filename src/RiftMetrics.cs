/*
 * Tracks kill and group-deploy counts per user id, both as running totals and in buckets keyed by
 * the wave number that RiftGameState holds when each event is recorded. gotKill and deployedGroup
 * write the counts, and currentWaveMetrics creates a wave's bucket on first use, so a wave with no
 * recorded events has no bucket and the per-round queries return 0 or null for it. finalScores,
 * myRank and totalPlayers read only the running totals, which leave out kills by players on team
 * 1. The best wave and most kills values from Game.ME are read once, in the constructor.
 */
using System;
using System.Collections.Generic;

public class RiftMetrics : IModule
{
	/// <summary>
	/// Counts for one wave, keyed by user id; a key is added on a user's first event, so a missing
	/// key means zero.
	/// </summary>
	private class WaveMetrics
	{
		private Dictionary<string, int> _killCount;
		private Dictionary<string, int> _deployCount;

		public WaveMetrics()
		{
			_killCount = new Dictionary<string, int>();
			_deployCount = new Dictionary<string, int>();
		}

		public void deployedGroup(string userId)
		{
			// Seeds the key at zero so the increment below works on a user's first deploy, because
			// ++ through the indexer throws for a missing key.
			if (!_deployCount.ContainsKey(userId))
			{
				_deployCount[userId] = 0;
			}

			_deployCount[userId]++;
		}

		public void gotKill(string userId)
		{
			if (!_killCount.ContainsKey(userId))
			{
				_killCount[userId] = 0;
			}

			_killCount[userId]++;
		}

		public int myDeploysInRound()
		{
			if (!_deployCount.ContainsKey(Game.ME.id))
			{
				return 0;
			}

			return _deployCount[Game.ME.id];
		}

		public int myKillsInRound()
		{
			if (!_killCount.ContainsKey(Game.ME.id))
			{
				return 0;
			}

			return _killCount[Game.ME.id];
		}

		/// <summary>
		/// Returns 0 when nobody has a kill in this wave, since highest starts at 0 and counts only
		/// ever increase from 0.
		/// </summary>
		public int killLeaderScore()
		{
			int highest = 0;

			foreach (KeyValuePair<string, int> item in _killCount)
			{
				highest = Math.Max(item.Value, highest);
			}

			return highest;
		}

		public User killLeader()
		{
			string userId = string.Empty;
			int highest = 0;

			foreach (KeyValuePair<string, int> item in _killCount)
			{
				// The first entry visited is always taken, so a wave with any recorded kill yields
				// a user. A later entry replaces it only with a strictly higher count, so ties
				// keep the entry visited first.
				if (item.Value > highest || userId == string.Empty)
				{
					userId = item.Key;
					highest = item.Value;
				}
			}

			// No kills in this wave: returns Game.ME rather than null.
			if (userId == string.Empty)
			{
				return Game.ME;
			}

			return Game.MODEL.get(userId, "user") as User;
		}
	}

	private Dictionary<int, WaveMetrics> _waveMetrics;
	private Dictionary<string, int> _totalKills;
	private int _initBestWave;
	private int _initBestKills;

	public RiftMetrics()
	{
		_totalKills = new Dictionary<string, int>();
		_waveMetrics = new Dictionary<int, WaveMetrics>();

		_initBestWave = Convert.ToInt32(Game.ME.val("rift_best_wave"));
		_initBestKills = Convert.ToInt32(Game.ME.val("rift_most_kills"));
	}

	public void start()
	{

	}

	public void gotKill(string userId)
	{
		PlayerManager manager = Game.CONTROLLER.context.getModule<PlayerManager>();
		int team = manager.GetPlayer(Game.MODEL.get(userId, "user") as User).team;
		
		// Kills by team 1 players are dropped before either the totals or the wave bucket is
		// touched.
		if(team == 1)
		{
			return;
		}

		if (!_totalKills.ContainsKey(userId))
		{
			_totalKills[userId] = 0;
		}

		_totalKills[userId]++;

		currentWaveMetrics().gotKill(userId);
	}

	public List<List<object>> finalScores()
	{
		List<List<object>> result = new List<List<object>>();
		foreach (KeyValuePair<string, int> item in _totalKills)
		{
			result.Add(new List<object>()
			{
				item.Key,
				item.Value
			});
		}

		// compareScores sorts by the count in slot 1, highest first; for totals 3 and 7 the result
		// is [id7, 7] before [id3, 3].
		result.Sort(compareScores);
		return result;
	}

	private int compareScores(List<object> a, List<object> b)
	{
		return Convert.ToInt32(b[1]) - Convert.ToInt32(a[1]);
	}

	public int myDeploysInRound(int round)
	{
		if (!_waveMetrics.ContainsKey(round))
		{
			return 0;
		}

		return _waveMetrics[round].myDeploysInRound();
	}

	public int myKillsInRound(int round)
	{
		if (!_waveMetrics.ContainsKey(round))
		{
			return 0;
		}

		return _waveMetrics[round].myKillsInRound();
	}

	public User roundKillLeader(int round)
	{
		// A wave with no bucket gives null here, while a bucket with no kills gives Game.ME
		// through killLeader.
		if (!_waveMetrics.ContainsKey(round))
		{
			return null;
		}

		return _waveMetrics[round].killLeader();
	}

	public int roundKillLeaderScore(int round)
	{
		if (!_waveMetrics.ContainsKey(round))
		{
			return 0;
		}

		return _waveMetrics[round].killLeaderScore();
	}

	public void deployedGroup(string userId)
	{
		currentWaveMetrics().deployedGroup(userId);
	}

	private WaveMetrics currentWaveMetrics()
	{
		// The bucket is chosen by the wave number at call time, so events recorded after the wave
		// advances go into the new wave's bucket.
		int wave = Game.CONTROLLER.context.getModule<RiftGameState>().wave;

		if (!_waveMetrics.ContainsKey(wave))
		{
			_waveMetrics[wave] = new WaveMetrics();
		}

		return _waveMetrics[wave];
	}

	public int myKills()
	{
		if (!_totalKills.ContainsKey(Game.ME.id))
		{
			return 0;
		}

		return _totalKills[Game.ME.id];
	}

	public int myRank()
	{
		// Rank is one plus the number of other users with strictly more total kills, so equal
		// counts share a rank; against others with 5, 3 and 3 kills, a count of 3 gives rank 2.
		int rank = 1;
		int myKills = this.myKills();

		foreach (KeyValuePair<string, int> item in _totalKills)
		{
			if (item.Key == Game.ME.id)
			{
				continue;
			}

			if (item.Value > myKills)
			{
				rank++;
			}
		}

		return rank;
	}

	public int totalPlayers()
	{
		return _totalKills.Count;
	}

	public void dispose()
	{
		
	}

	public int initBestKills
	{
		get
		{
			return _initBestKills;
		}
	}

	public int initBestWave
	{
		get
		{
			return _initBestWave;
		}
	}
}
