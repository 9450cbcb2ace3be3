/*
 * Creates the base area object and converts between grid cells and world space. x is scaled by
 * X_DIST and z by Y_DIST, while y passes through unchanged.
 */
using UnityEngine;

public class BaseArea : IModule {
	
	public static float X_DIST = 50f;
	public static float Y_DIST = 18.75f;
	private GameObject _baseAreaObject;

	public BaseArea ()
	{
		_baseAreaObject = Helpers.create("etc/BaseArea");
	}

	public void start() {
	}
	
	public GameObject gameObject {
		get {
			return _baseAreaObject;
		}
	}
	
	public Transform transform {
		get {
			return _baseAreaObject.transform;
		}
	}

	public Vector3 gridToSpace (Vector3 p)
	{
		// For example, grid (2, 0, 4) becomes (100, 0, 75).
		return new Vector3 (p.x * X_DIST, p.y, p.z * Y_DIST);
	}
	
	public Vector3 gridToSpace (ParadigmRow p)
	{
		return gridToSpace (new Vector3 (System.Convert.ToSingle(p ["x"]), System.Convert.ToSingle(p ["y"]), System.Convert.ToSingle(p ["z"])));
	}

	public Vector3 spaceToGrid (Vector3 p)
	{
		// Rounds to the nearest cell. For example, (110, 0, 80) gives (2, 0, 4).
		return new Vector3 (Mathf.Round (p.x / X_DIST), Mathf.Round (p.y), Mathf.Round (p.z / Y_DIST));
	}
	
	public void dispose ()
	{
		Object.Destroy (_baseAreaObject);
		_baseAreaObject = null;
	}
}
