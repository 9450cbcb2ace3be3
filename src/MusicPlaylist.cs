/*
 * Holds an ordered list of tracks, each a Resources path with a pitch and fade-in and fade-out
 * seconds, plus a flag telling the player whether to pick tracks at random or in order. The player
 * reads tracks by index and uses numTracks to wrap or to pick.
 */
using System.Collections.Generic;
using UnityEngine;

public class MusicPlaylist
{
	public class MusicInformation
	{
		private float _pitch;
		float _volumeAttenuation;
		private float _fadeInTime;
		private float _fadeOutTime;
		string _filepath;

		public MusicInformation(string filepath, float pitchPercent, float fadeInTime = 2f, float fadeOutTime = 2f)
		{
			_pitch = pitchPercent;
			_filepath = filepath;
			_fadeInTime = fadeInTime;
			_fadeOutTime = fadeOutTime;
		}

		public string filePath
		{
			get { return _filepath; }
		}

		public float pitch
		{
			get	{ return _pitch; }
		}

		public float volumeAttenuation
		{
			get { return _volumeAttenuation; }
		}

		public float fadeInTime
		{
			get { return _fadeInTime; }
		}

		public float fadeOutTime
		{
			get { return _fadeOutTime; }
		}
	}

	private List<MusicInformation> _playlist;
	private bool _isRandom;
	private bool _playOnlyOne =true;

	public MusicPlaylist (bool isRandom)
	{
		_playlist = new List<MusicInformation>();
		_isRandom = isRandom;
	}

	/// <summary>
	/// Tracks keep insertion order, which is the play order for non-random lists; the defaults give
	/// pitch 1 and 2-second fades.
	/// </summary>
	public void addTrack(string path, float pitch = 1f, float fadeInTime = 2f, float fadeOutTime = 2f)
	{
		_playlist.Add(new MusicInformation(path, pitch, fadeInTime, fadeOutTime));
	}

	/// <summary>
	/// The index must be from 0 to numTracks - 1, or the list throws ArgumentOutOfRangeException.
	/// </summary>
	public MusicInformation this[int i]
	{
		get
		{
			return _playlist[i];
		}
	}

	public int numTracks
	{
		get { return _playlist.Count; }
	}

	public bool isRandom
	{
		get { return _isRandom; }
	}
}
