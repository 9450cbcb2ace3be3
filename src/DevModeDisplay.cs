/*
 * Shows a rolling frame rate averaged over the last 100 frames.
 */
using System.Collections.Generic;
using UnityEngine;

public class DevModeDisplay : MonoBehaviour {

	List<float> _frameTime = new List<float>();

	private void Start()
	{}

	private void Update()
	{
		_frameTime.Add(Time.deltaTime);
		if (_frameTime.Count > 100) {
			_frameTime.RemoveAt(0);
		}

		float avg = 0;
		foreach (float f in _frameTime) {
			avg += f;
		}
		avg /= _frameTime.Count;

		// Rounds to two decimals: an average of 0.016 s gives 62.5 FPS.
		transform.Find ("text").GetComponent<UILabel> ().text = Mathf.Round (100 / avg) / 100 + " FPS";
	}
}
