using UnityEngine;

/// <summary>
/// The planet of the planet scene; CraterManager puts its craters on it with this material.
/// </summary>
public class PlanetController : MonoBehaviour
{
	public Material craterMaterial;
}
