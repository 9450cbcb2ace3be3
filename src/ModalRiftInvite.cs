/*
 * Shows the current rift's join code and a list of online friends that the player can invite to
 * the room. fill wires the close button, creates the tray once and refills the tray on every call.
 * The tray asks the server for online friends and builds one row per friend when the reply
 * arrives. It writes the empty-state text through the modal's noneOnline label. Each row's invite
 * sends the current Photon room name, tier and region from the active rift context.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class ModalRiftInvite : Modal 
{
	private UILabel _blurb;
	private UILabel _noneOnline;
	private UILabel _code;
	private TrayRiftOnline _trayRiftOnline;
	private bool _firstFill = true;
	
	public ModalRiftInvite()
	{
		createVisual ();
		fill ();
	}
	
	private void fill()
	{
		if(_firstFill)
		{
			_blurb = first("textModalDescription").GetComponent<UILabel>();
			_noneOnline = first("textModalNone").GetComponent<UILabel>();
			_code = first("textModalCode").GetComponent<UILabel>();
			setButton(tapCloseButton, null, "closeButton");
			_trayRiftOnline = new TrayRiftOnline(first("trayRiftOnline"), this);
			// The code shown comes from the settings of the rift context currently running, not
			// from the player's referral code.
			_code.text = _code.text.Replace("CODE", Game.CONTROLLER.contextRift.riftSettings.code);

		}
		_trayRiftOnline.fill ();
		_firstFill = false;
	}
	public UILabel noneOnline
	{
		get
		{
			return _noneOnline;
		}
	}


	private void tapCloseButton()
	{
		close ();
	}

	private class TrayRiftOnline : Tray
	{
		public TrayRiftOnline(GameObject tray, Modal m) : base(tray, m)
		{
		}
		
		public override void fill()
		{
			base.fill ();
			clear();

			// The request is asynchronous: rows appear only when gotList receives the reply.
			Game.CONTROLLER.server.OnlineFriends (gotList);
		}
		private void gotList(ServerRequest s)
		{
			// A missing "list" key and an empty list both show the no-friends message.
			if (s.parsed.ContainsKey ("list") == false) 
			{
				none();
			}
			else
			{
				List<object> list = s.parsed ["list"] as List<object>;
				if(list.Count == 0)
				{
					none();
				}
				else
				{
					// Each entry is a list whose index 0 is the friend's id and index 1 is the
					// display name.
					foreach (List<object> waiting in list) 
					{
						addChicklet(new ChickletRiftOnline(waiting[0] + string.Empty, waiting[1] + string.Empty, this));
					}
					(ans as ModalRiftInvite).noneOnline.text = string.Empty;
				}
			}
			// Runs on every branch, including when no friends are online.
			afterFill();
		}

		private void none()
		{
			(ans as ModalRiftInvite).noneOnline.text = Stringuistics.get ("ModalRiftInvite", "no_friends_online");

		}
	}
	
	private class ChickletRiftOnline : Chicklet
	{
		private string _id;

		public ChickletRiftOnline(string id, string name, Tray t) : base("chickletRiftInvite", t)
		{
			_id = id;
			fill();
			setText("textChickletName", name);
			setButton(tapInvite,null,"button");
		}
		private void tapInvite()
		{
			RiftMatchSettings rsettings = (Game.CONTROLLER.context as ContextRift).riftSettings;
			// The stored id string is converted to an int for the invite request.
			Game.CONTROLLER.server.RiftInvite (PhotonNetwork.room.name, Convert.ToInt32 (_id), rsettings.tier, rsettings.region);
			// After the invite is sent, the button is removed and the "invited" label is shown, so
			// this row cannot send the same invite again.
			NGUITools.Destroy (first ("inviteButton"));
			first ("textChickletInvited").GetComponent<UILabel> ().alpha = 1.0f;
		}

		private void fill()
		{

		}
	}
}
