/*
 * Holds the match request read by RiftMatchMaker: mode, room code, tier (default 1) and region.
 */
using UnityEngine;

public class RiftMatchSettings 
{
	public Mode mode;
	public string code = string.Empty;
	public int tier = 1;
	public int region = -1;
	
	public enum Mode{
		Random,
		Create,
		Join,
		Invite
	}
}
