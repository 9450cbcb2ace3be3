/*
 * Keeps the most recently awakened instance in a static field for global access.
 */
using UnityEngine;

public class BuildingManager : MonoBehaviour {
	public static BuildingManager SINGLETON;
	void Awake() { SINGLETON = this; }
	void Start () {
		
	}
	
	void Update () {
		
	}
}
