/*
 * Static front for sound effects: each sound name gets one SoundEffectQueue, built on first use
 * from the Resources clip at audio/<name> with 5 voices and a 0.2-second interval. Nothing plays
 * while the soundMute pref is 1.
 */
using System.Collections.Generic;
using UnityEngine;

public class SoundPlayer {
	private static Dictionary<string, SoundEffectQueue> _EFFECT_QUEUES = new Dictionary<string, SoundEffectQueue>();

	public static void PlaySound(string soundName, float volume = 1, bool ignoreSimultaneousPlayLimits = false) {
		// Plays a non-spatial UI sound at the origin.
		PlaySound(soundName, Vector3.zero, volume, true, ignoreSimultaneousPlayLimits);
	}
	
	public static void PlaySound(string soundName, Vector3 position, float volume = 1, bool isUi = false, bool ignoreSimultaneousPlayLimits = false, float pitchRange = 0, int priority = 128) {
		if(SoundMute) {
			return;
		}
		if(!_EFFECT_QUEUES.ContainsKey(soundName)) {
			AudioClip clip = Resources.Load("audio/" + soundName) as AudioClip;
			// A missing clip is logged but its queue is still cached, so the load is not retried
			// until ClearQueue.
			if(clip == null)
			{
				Debug.Log(soundName + " is null ");
			}
			_EFFECT_QUEUES.Add(soundName, new SoundEffectQueue(clip, 5, 0.2f));
		}
		_EFFECT_QUEUES[soundName].playSound(position, volume, isUi, ignoreSimultaneousPlayLimits, pitchRange, priority);
	}

	public static void ClearQueue() {
		_EFFECT_QUEUES.Clear();
	}

	public static bool SoundMute {
		get { return ServerBackedPlayerPrefs.GetInt("soundMute", 0) == 1; }
	}
}
