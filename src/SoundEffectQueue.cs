/*
 * Plays one clip with throttling: calls closer together than minPlayInterval are dropped, and at
 * most maxVoices copies sound at once. AudioSources come from a stack that all queues share. After
 * the clip's length, DelayedCallback deactivates each source and returns it to that stack.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Audio;

public class SoundEffectQueue
{
	int _maxVoices;
	float _minPlayInterval;
	float _lastPlayed;
	GameObject _pool;
	AudioClip _clip;
	List<AudioSource> _audioList;
	private static Stack<AudioSource> _audioSourcePool;
	private static AudioMixer _seMixer;
	
	public SoundEffectQueue (AudioClip clip, int maxVoices = 5, float minPlayInterval = 0.2f)
	{
		if(_seMixer == null) {
			_seMixer = Resources.Load("audio/SoundEffectMixer") as AudioMixer;
		}
		_clip = clip;
		_maxVoices = maxVoices;
		_minPlayInterval = minPlayInterval;
		_audioList = new List<AudioSource>();
		if(_audioSourcePool == null) {
			_audioSourcePool = new Stack<AudioSource>();
		}
		if(_pool == null) {
			_pool = GameObject.Find("persistantPool");
		}
	}

	public AudioSource playSound(Vector3 position, float volume = 1, bool isUi = false, bool ignoreSimultaneousPlayLimits = false, float pitchRange = 0, int priority = 128) {
		// Example with 0.2: a play at 1.0 goes through, one at 1.1 is dropped, and one at 1.25
		// goes through. ignoreSimultaneousPlayLimits skips this check and the voice cap.
		if(Time.time - _lastPlayed < _minPlayInterval && !ignoreSimultaneousPlayLimits) {
			return null;
		}
		// Set before the voice check, so a call refused for lack of voices still restarts the
		// interval.
		_lastPlayed = Time.time;
		AudioSource s = null;
		if((_maxVoices > 0 && _audioList.Count < _maxVoices) || ignoreSimultaneousPlayLimits) {
			if(_audioSourcePool.Count > 0) {
				s = _audioSourcePool.Pop();
				// A pooled source whose GameObject was destroyed compares equal to null in Unity;
				// it has already been popped, so it leaves the pool.
				if(s == null) {
					return null;
				}
				s.gameObject.SetActive(true);
			} else {
				GameObject o = new GameObject();
				o.name = "Sound Effect";
				o.transform.SetParent(_pool.transform);
				s = o.AddComponent<AudioSource>();
				s.rolloffMode = AudioRolloffMode.Linear;
				s.minDistance = 500;
				s.maxDistance = 3500;
				s.dopplerLevel = 0;
				s.outputAudioMixerGroup = _seMixer.FindMatchingGroups("Master")[0];
			}
			// The position goes on the source itself, so each active source keeps its own
			// position.
			s.transform.position = position;
			s.spatialBlend = isUi ? 0 : 1;
			s.volume = volume;
			s.clip = _clip;
			s.priority = priority;
			// pitchRange 0 gives pitch 1; 0.2 gives a value from 1 to 1.2.
			s.pitch = Random.Range(1, 1 + pitchRange);
			s.Stop();
			_audioList.Add(s);
			s.Play();
			AudioSource s_copy = s;
			Game.SINGLETON.DelayedCallback(
				() => {
					_audioList.Remove(s_copy);
					_audioSourcePool.Push(s_copy);
					s_copy.gameObject.SetActive(false);
				} ,
				_clip.length
				);
		}
		return s;
	}

	public void dispose() {

	}
}
