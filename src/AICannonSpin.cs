/*
 * Spins a child named "cannon" about the y axis, stepping it by a random speed each frame and
 * choosing a new speed and duration when the frame countdown reaches zero.
 */
using UnityEngine;
using System;

public class AICannonSpin : AIBase {
	private Transform _cannon;
	public int _time = 0;
	public float _speed = 0.1f;

	public AICannonSpin() {

	}

	// Use this for initialization
	void Start () {
		_cannon = transform.Find("cannon");
		gameObject.GetComponent<UnityEngine.Animator>().StartPlayback();
		ParticleSystem[] particles = GetComponentsInChildren<ParticleSystem>();
		foreach(ParticleSystem particle in particles) {
			particle.Stop(true);
		}
	}
	
	// Update is called once per frame
	void Update () {
		if(_time <= 0) {
			reset();
		}
		Vector3 r = _cannon.rotation.eulerAngles;
		r.y += _speed;
		_cannon.transform.rotation = UnityEngine.Quaternion.Euler(r);
		_time--;
	}

	private void reset() {
		// A spell lasts 30 to 89 frames because the integer Range excludes its max. Speed is drawn
		// from -1 to 1 per frame, but it is then zeroed half the time, since zero is 0 or 1.
		_time = UnityEngine.Random.Range(30, 90);
		_speed = UnityEngine.Random.Range(-1f, 1f);
		int zero = UnityEngine.Random.Range(0,2);
		if(zero == 0) {
			_speed = 0;
		}
	}
}
