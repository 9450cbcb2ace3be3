/*
 * An empty MonoBehaviour with only an empty constructor and no data or behaviour of its own.
 */
using UnityEngine;

public class BaseWaypointIndicator : MonoBehaviour
{

	public BaseWaypointIndicator()
	{
	}

}
