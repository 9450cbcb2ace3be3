/*
 * Plays background music on one AudioSource and swaps playlists when the game context changes. A
 * context switch maps the mode to a Playlist and fades the mixer to its music-off snapshot. After
 * the track's fade-out time it starts the new list and fades back to music-on. When the list has
 * more than one track, each started track schedules a coroutine that plays the next one, and the
 * coroutine is kept so a switch or mute can cancel it.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Audio;
using System.Collections;

public class RedshiftMusicPlayer : MonoBehaviour
{
	public AudioMixer masterMusicMixer;
	public AudioSource audioSource;

	IEnumerator playNextTrackCoroutine;
	AudioMixerSnapshot _musicOn;
	AudioMixerSnapshot _musicOff;

	MusicContextMap _contextMap;
	MusicPlaylist _currentPlaylist;
	/// <summary>
	/// Last mode seen; translateContextMode sets it, so repeated events for the same mode do not
	/// restart the music.
	/// </summary>
	Context.CONTEXT_MODE _curMode;

	private int _currentTrack;
	
	public RedshiftMusicPlayer () { }

	public void Start()
	{
		_contextMap = MusicContextMap.GetInstance();
		_musicOn = masterMusicMixer.FindSnapshot("MusicOn");
		_musicOff = masterMusicMixer.FindSnapshot("MusicOff");
		ContextLoader.CONTEXT_SWITCH += contextSwitched;
	}

	public static RedshiftMusicPlayer getInstance() {
		return GameObject.Find("MusicAudioSource").GetComponent<RedshiftMusicPlayer>();
	}

	public void switchPlaylist(MusicContextMap.Playlist palylist)
	{
		// _currentPlaylist is replaced before the fade, so the fade-out time used below comes from
		// track 0 of the new list, not from the track now playing.
		_currentPlaylist = _contextMap.getMusicForContext(palylist);
		_currentTrack = 0;
		if(playNextTrackCoroutine != null) {
			StopCoroutine(playNextTrackCoroutine);
			playNextTrackCoroutine = null;
		}
		// With no clip loaded yet there is nothing to fade, so track 0 plays at once.
		if(audioSource.clip == null) {
			playCurrentTrack();
		} else {
			transitionMusicOff();
			Game.SINGLETON.DelayedCallback(transitionMusicOn, getTrackInfo().fadeOutTime);
		}
	}

	private void contextSwitched(Context.CONTEXT_MODE mode) {
		if(mode != _curMode) {
			switchPlaylist(translateContextMode(mode));
		}
	}

	private MusicPlaylist.MusicInformation getTrackInfo() {
		return _currentPlaylist[_currentTrack];
	}

	private MusicContextMap.Playlist translateContextMode(Context.CONTEXT_MODE mode)	{
		_curMode = mode;
		if(mode == Context.CONTEXT_MODE.FLEET || mode == Context.CONTEXT_MODE.FLEET_VISIT || mode == Context.CONTEXT_MODE.SHIP_SKINNER) {
			return MusicContextMap.Playlist.Fleet;
		}
		if(mode == Context.CONTEXT_MODE.HOME || mode == Context.CONTEXT_MODE.VISIT)	{
			return MusicContextMap.Playlist.Base;
		}
		if(mode == Context.CONTEXT_MODE.ALLIANCE) {
			return MusicContextMap.Playlist.Alliance;
		}
		if(mode == Context.CONTEXT_MODE.RIFT) {
			return MusicContextMap.Playlist.Battle;
		}
		// Other modes become Epic when the current area's sector is above 0 and its sectors2 row
		// has a non-empty dialog; otherwise they get Battle.
		if(Game.CONTROLLER.context != null && Game.CONTROLLER.contextArea.sector > 0) {
			if(TypeSelect.select("sectors2", Game.CONTROLLER.contextArea.sector).getString("dialog", true) != string.Empty) {
				return MusicContextMap.Playlist.Epic;
			}
		}
		return MusicContextMap.Playlist.Battle;
	}
	
	private void transitionMusicOff() {
		_musicOff.TransitionTo(getTrackInfo().fadeOutTime);
	}

	private void transitionMusicOn() {
		// -1 makes the in-order step in playNextTrack land on 0: (-1 + 1) % n = 0.
		_currentTrack = -1;
		playNextTrack();
		_musicOn.TransitionTo(getTrackInfo().fadeInTime);
	}

	private void playNextTrack() {
		if(_currentPlaylist.isRandom) {
			_currentTrack = Random.Range(0, _currentPlaylist.numTracks);
			playCurrentTrack();
		} else {
			_currentTrack = (_currentTrack + 1) % _currentPlaylist.numTracks;
			playCurrentTrack();
		}
	}

	private void playCurrentTrack() {
		if(audioSource.clip != null) {
			audioSource.clip.UnloadAudioData();
		}
		// The clip is assigned even when muted, so a later switchPlaylist sees a clip and takes
		// the fade path.
		audioSource.clip = Resources.Load<AudioClip>(_currentPlaylist[_currentTrack].filePath);
		if(MusicMute) {
			return;
		}
		// A single-track list starts no next-track coroutine, so it never advances.
		if(_currentPlaylist.numTracks > 1) {
			// The wait is the clip length times 2 - pitch: pitch 1 gives the full length, and
			// pitch 0.7 gives 1.3 times it.
			float clipPercent = (1.0f - _currentPlaylist[_currentTrack].pitch + 1.0f); 
			playNextTrackCoroutine = SongIsDone(audioSource.clip.length * clipPercent);
			StartCoroutine(playNextTrackCoroutine);
		}
		masterMusicMixer.SetFloat("MasterPitch", _currentPlaylist[_currentTrack].pitch);
		audioSource.Play();
	}

	IEnumerator SongIsDone(float waitTime)
	{
		yield return new WaitForSeconds(waitTime);
		playNextTrack();
	}

	public bool MusicMute {
		// Only the getter reads the pref; the setter stops or restarts playback and does not write
		// it.
		get { return ServerBackedPlayerPrefs.GetInt("musicMute", 0) == 1; }
		set {
			if(playNextTrackCoroutine != null) {
				StopCoroutine(playNextTrackCoroutine);
				playNextTrackCoroutine = null;
			}
			if(value) {
				audioSource.Stop();
			} else {
				// Unmuting restarts the current playlist from its first track, or from a random
				// one, with that track's fade-in.
				transitionMusicOn();
			}
		}
	}
}
