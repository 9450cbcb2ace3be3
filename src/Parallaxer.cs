using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The backdrop behind the scene: the Parallax object's "layer_N" children (N is how near the layer is, in percent:
/// the sky at 15, the planet at 55) and its ParallaxCamera. A camera pan moves each layer by N percent of the move, so
/// nearer layers slide more; the pinch (1 zoomed in, 0 out) narrows the camera's view.
/// </summary>
public class Parallaxer : MonoBehaviour
{
	private const float FOV_OUT = 60f;
	private const float FOV_IN = 45f;

	private Vector3 _offset;
	private Dictionary<Transform, Vector3> _start = new Dictionary<Transform, Vector3>();

	public void pan(Vector3 delta)
	{
		_offset += delta;
		place();
	}

	public void setPinch(float pinch)
	{
		transform.Find("ParallaxCamera").GetComponent<Camera>().fieldOfView = Mathf.Lerp(FOV_OUT, FOV_IN, pinch);
	}

	/// <summary>
	/// Puts every layer back where it began.
	/// </summary>
	public void resetPosition()
	{
		_offset = Vector3.zero;
		place();
	}

	private void place()
	{
		foreach (Transform layer in transform)
		{
			float near;
			if (!layer.name.StartsWith("layer_") || !float.TryParse(layer.name.Substring(6), out near)) continue;
			if (!_start.ContainsKey(layer)) _start[layer] = layer.localPosition;
			layer.localPosition = _start[layer] + _offset * (near / 100f);
		}
	}
}
