using UnityEngine;

/// <summary>
/// Turns its object about its own axes by the given degrees per second.
/// </summary>
public class RotateObject : MonoBehaviour
{
	public float rotationSpeedX;
	public float rotationSpeedY;
	public float rotationSpeedZ;

	void Update()
	{
		transform.Rotate(new Vector3(rotationSpeedX, rotationSpeedY, rotationSpeedZ) * Time.deltaTime);
	}
}
