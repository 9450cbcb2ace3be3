/*
 * Builds, once, a lookup from each Playlist value to a MusicPlaylist of Resources paths with
 * per-track pitch and fade times, and hands it out through a lazily created shared instance.
 * RedshiftMusicPlayer asks it for the list that fits the current game mode. Battle is the only
 * list marked random; the others play their tracks in the order they were added and then wrap.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Audio;



public class MusicContextMap
{
	private static MusicContextMap _mapSingleton;
	public enum Playlist { Fleet, Base, Alliance, Battle, Lose, Epic };

	private const string baseMusicPath = "audio/music/";

	Playlist _playlist;
	Dictionary<Playlist, MusicPlaylist> _musicMap;

	private MusicContextMap()
	{
		_musicMap = new Dictionary<Playlist, MusicPlaylist>();

		MusicPlaylist fleetList = new MusicPlaylist(false);
		MusicPlaylist baseList = new MusicPlaylist(false);
		MusicPlaylist allianceList = new MusicPlaylist(false);
		MusicPlaylist battleList = new MusicPlaylist(true);
		MusicPlaylist loseList = new MusicPlaylist(false);
		MusicPlaylist epicList = new MusicPlaylist(false);

		// Paths have no file extension because the player loads them with Resources.Load; the
		// three floats are pitch, fade-in seconds and fade-out seconds.
		fleetList.addTrack(baseMusicPath + "HomeBasePlaylist/baseComp2P1", 1.0f, 2.0f, 2.0f);
		fleetList.addTrack(baseMusicPath + "HomeBasePlaylist/baseComp2P2", 1.0f, 2.0f, 2.0f);

		baseList.addTrack(baseMusicPath + "HomeBasePlaylist/baseComp1P1", 1.0f, 2.0f, 2.0f);
		baseList.addTrack(baseMusicPath + "HomeBasePlaylist/baseComp1P2", 1.0f, 2.0f, 2.0f);

		allianceList.addTrack(baseMusicPath + "HomeBasePlaylist/baseComp3", .7f, 2.0f, 2.0f);
		loseList.addTrack(baseMusicPath + "HomeBasePlaylist/baseComp2P3", 1.0f, 2.0f, 2.0f);

        // A fade-in of 0 makes the mixer switch to its music-on snapshot at once when this track
        // starts.
        epicList.addTrack(baseMusicPath + "BattlePlaylist/battleComp3", 1.0f, 0.0f, 2.0f);

        
		battleList.addTrack(baseMusicPath + "BattlePlaylist/battleLoop1P1", 1.0f, 2.0f, 2.0f);
		battleList.addTrack(baseMusicPath + "BattlePlaylist/battleLoop1P2", 1.0f, 2.0f, 2.0f);

		battleList.addTrack(baseMusicPath + "BattlePlaylist/battleLoop2P1", 1.0f, 2.0f, 2.0f);
		battleList.addTrack(baseMusicPath + "BattlePlaylist/battleLoop2P2", 1.0f, 2.0f, 2.0f);

		_musicMap.Add(Playlist.Fleet, fleetList);
		_musicMap.Add(Playlist.Base, baseList);
		_musicMap.Add(Playlist.Alliance, allianceList);
		_musicMap.Add(Playlist.Battle, battleList);
		_musicMap.Add(Playlist.Lose, loseList);
		_musicMap.Add(Playlist.Epic, epicList);
	}

	public static MusicContextMap GetInstance()
	{
		if(_mapSingleton == null)
		{
			_mapSingleton = new MusicContextMap();
		}
	
		return _mapSingleton;
	}

	/// <summary>
	/// The constructor adds all six Playlist values, so any named value resolves; a value cast from
	/// an out-of-range integer throws KeyNotFoundException.
	/// </summary>
	public MusicPlaylist getMusicForContext(Playlist pl)
	{
		return _musicMap[pl];
	}
}
