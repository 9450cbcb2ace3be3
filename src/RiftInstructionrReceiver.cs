/*
 * Routes instruction tables between clients over Photon events. sendToMaster delivers a table to
 * the master client, running it directly when this client is the master, and sendToTerminals lets
 * the master send a table to the other clients. start subscribes eventCall to
 * PhotonNetwork.OnEventCall and dispose removes it, so incoming tables are handled only between
 * those two calls.
 */
using UnityEngine;
using System.Collections;
using ExitGames.Client.Photon;
using Hashtable = ExitGames.Client.Photon.Hashtable;

public class RiftInstructionrReceiver : IModule
{
	public RiftInstructionrReceiver()
	{
		
	}
	
	public void start()
	{
		PhotonNetwork.OnEventCall += eventCall;
	}
	
	// send the string to the master client to handle
	public void sendToMaster(Hashtable h)
	{
		// The master runs its own instructions locally instead of raising an event to itself.
		if(PhotonNetwork.isMasterClient)
		{
			processAsMaster(h);
		}
		else
		{
			RaiseEventOptions ops = new RaiseEventOptions();
			// Events are not cached, so players who join later do not get earlier instructions
			// replayed.
			ops.CachingOption = EventCaching.DoNotCache;
			ops.Receivers = ReceiverGroup.MasterClient;
			
			PhotonNetwork.RaiseEvent(RiftSocket.RIFT_MASTER_INSTRUCTION, h, true, ops);
		}
	}
	
	/*
	 * send to all the terminals to handle
	 * if to = -1, send to all but self
	 */
	public void sendToTerminals( Hashtable h, int to = -1 )
	{
		// When a client that is not the master calls this, the call is silently ignored.
		if(PhotonNetwork.isMasterClient)
		{
			RaiseEventOptions ops = new RaiseEventOptions();
			ops.CachingOption = EventCaching.DoNotCache;
			// A value of -1 sends to all other players; any other value is used as the single
			// target actor id.
			if(to == -1)
				ops.Receivers = ReceiverGroup.Others;
			else
				ops.TargetActors = new int[]{to};
			PhotonNetwork.RaiseEvent(RiftSocket.RIFT_TERMINAL_INSTRUCTION, h, true, ops);
		}
	}
	
	private void eventCall(byte eventCode, object content, int senderId)
	{
		// Each event code is accepted only by the matching role, so a master instruction reaching
		// a terminal is dropped.
		if(eventCode == RiftSocket.RIFT_MASTER_INSTRUCTION && PhotonNetwork.isMasterClient)
		{
			processAsMaster(content as Hashtable);
		}
		else if(eventCode == RiftSocket.RIFT_TERMINAL_INSTRUCTION && PhotonNetwork.isMasterClient == false)
		{
			processAsTerminal(content as Hashtable);
		}
	}
	
	private void processAsTerminal(Hashtable h)
	{
		RiftInstructionProcessor.run(h, false);
	}
	
	private void processAsMaster(Hashtable h)
	{
		RiftInstructionProcessor.run(h, true);
	}
	
	public void dispose()
	{
		PhotonNetwork.OnEventCall -= eventCall;
	}
}
