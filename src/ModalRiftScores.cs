/*
 * Shows a rift leaderboard fetched from the server, with a loading label visible until the data
 * arrives. fill creates the tray once and refills it on each call. The tray clears itself,
 * requests the scores, and when the reply comes adds one row per record. It then tells the modal
 * to destroy the loading label.
 */
using UnityEngine;
using System.Collections.Generic;

public class ModalRiftScores : Modal 
{
	private UILabel _burb;
	private UILabel _loading;
	private UILabel _titlePlayer;
	private UILabel _titleWave;
	private UILabel _titleKills;
	private TrayRiftScores _trayRiftScores;
	private bool _firstFill = true;

	public ModalRiftScores()
	{
		createVisual ();
		fill ();
	}
	
	private void fill()
	{
		if(_firstFill)
		{
			_burb = first("textModalTitle").GetComponent<UILabel>();
			_loading = first("textModalLoading").GetComponent<UILabel>();
			_titlePlayer = first("textModalPlayers").GetComponent<UILabel>();
			_titleWave = first("textModalWaves").GetComponent<UILabel>();
			_titleKills = first("textModalKills").GetComponent<UILabel>();
			_trayRiftScores = new TrayRiftScores(first("trayRiftScores"), this);
		}
		_trayRiftScores.fill ();
		_firstFill = false;
	}

	public void hideLoading()
	{
		NGUITools.Destroy (_loading.gameObject);
	}

	private class TrayRiftScores : Tray
	{
		public TrayRiftScores(GameObject tray, Modal m) : base(tray, m)
		{
		}
		
		public override void fill()
		{
			base.fill ();
			clear();

			// The request is asynchronous; the tray stays empty and the loading label stays up
			// until gotScores runs.
			Game.CONTROLLER.server.RiftScores (gotScores);
		}
		private void gotScores(ServerRequest s)
		{
			// The reply must carry a "data" list of records; each record is itself a list.
			List<object> list = s.parsed["data"] as List<object>;
			foreach(List<object> record in list)
			{
				addChicklet(new ChickletRiftScores(record, this));
			}
			// The loading label is destroyed only after the rows have been laid out.
			afterFill();
			(ans as ModalRiftScores).hideLoading();
		}
	}
	
	private class ChickletRiftScores : Chicklet
	{

		public ChickletRiftScores(List<object> record, Tray t) : base("chickletRiftScores", t)
		{
			fill();
			// Record positions map to columns: 0 is the player, 1 is the waves, and 2 is the
			// kills.
			setText("textChickletPlayer", record[0] + string.Empty);
			setText("textChickletWaves", record[1] + string.Empty);
			setText("textChickletKills", record[2] + string.Empty);
		}
		private void fill()
		{

		}
	}
}
