/*
 * When this client becomes the Photon master during the game phase, it tells every AIRiftCraft
 * under the PlayerManager object through becameMaster; in the pre-game phase it does nothing. The
 * handler is subscribed in start and removed in dispose.
 */
using UnityEngine;

public class RiftMasterMaker : IModule
{
	public RiftMasterMaker()
	{
	}
	
	public void start()
	{
		Game.CONTROLLER.contextRift.socket.MASTER_CHANGED += masterChanged;
	}
	
	private void masterChanged(object sender, System.EventArgs args)
	{
		if(PhotonNetwork.isMasterClient)
		{
			// only deal with game states, anyother time there is nothing to continue
			if(Game.CONTROLLER.context.getModule<RiftState>().isPreGame())
			{
			}
			else if(Game.CONTROLLER.context.getModule<RiftState>().isGame())
			{
				takeOverInGame();
			}
		}
	}
	
	private void takeOverInGame()
	{
		Debug.Log("becoming the master");
		AIRiftCraft[] list = Game.CONTROLLER.context.getModule<PlayerManager>().gameObject.GetComponentsInChildren<AIRiftCraft>();
		foreach(AIRiftCraft aicraft in list)
		{
			aicraft.becameMaster();
		}
	}
	
	public void dispose()
	{
		Game.CONTROLLER.contextRift.socket.MASTER_CHANGED -= masterChanged;
	}
}
