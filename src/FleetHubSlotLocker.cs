/*
 * Module with no setup or teardown of its own.
 */
using UnityEngine;


public class FleetHubSlotLocker : IModule
{
	public FleetHubSlotLocker()
	{
	}

	public void start()
	{
	}

	public void dispose()
	{
	}
}
