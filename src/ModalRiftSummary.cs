/*
 * Summarises a finished rift from the current context's RiftGameState and RiftMetrics modules:
 * wave reached, total kills, rank and each player's final score. It marks a new best wave or kill
 * count in red. On first fill it records whether the rift was won, plays the completion overlay
 * for a win, and looks up the tier's wave cap. Every fill then rebuilds the text and the score
 * tray and restarts the staggered fade-in. Closing the modal returns the game to its default
 * context.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Holoville.HOTween;

public class ModalRiftSummary : Modal 
{
	private UILabel _title;
	private UILabel _waveReached;
	private UILabel _totalKills;
	private UILabel _scoreTitle;
	private UILabel _riftComplete;
	private UILabel _finalRank;
	private TrayScores _trayScores;
	private int _waves;
	private bool _won;
	private bool _firstFill = true;

	public ModalRiftSummary()
	{
		createVisual ();
		fill ();
	}

	public override void playOpen()
	{
		// The victory sound plays on open whether or not the rift was won.
		SoundPlayer.PlaySound ("victory", 1.0f);
	}

	private void fill()
	{
		if(_firstFill)
		{
			_won = Game.CONTROLLER.context.getModule<RiftGameState>().hasWon;
			_title = first("textModalTitle").GetComponent<UILabel>();
			_waveReached = first("textModalWave").GetComponent<UILabel>();
			_totalKills = first("textModalKills").GetComponentInChildren<UILabel>();
			_scoreTitle = first("textModalScores").GetComponent<UILabel>();
			_riftComplete = first("textModalComplete").GetComponent<UILabel>();
			_finalRank = first("textModalRank").GetComponent<UILabel>();
			setButton(tapContinueButton, null, "continueButton");
			_trayScores = new TrayScores(first("trayScores"), this);

			// The cap comes from the tier in the active rift settings and limits the wave count
			// shown below.
			_waves = TypeSelect.select ("rift_tiers", Game.CONTROLLER.contextRift.riftSettings.tier).getInt ("max_waves");

			if (_won)
				Helpers.playOverlayAnimation ("riftComplete");
		}

		// The comparison uses >=, so equalling the previous best is also flagged. With
		// initBestWave 7, reaching wave 7 shows the new-best tag.
		bool higherWave = Game.CONTROLLER.context.getModule<RiftGameState> ().wave >= Game.CONTROLLER.context.getModule<RiftMetrics> ().initBestWave;
		bool higherScore = Game.CONTROLLER.context.getModule<RiftMetrics> ().myKills () >= Game.CONTROLLER.context.getModule<RiftMetrics> ().initBestKills;
		// The wave shown is capped at the tier maximum: reaching wave 12 on a 10-wave tier reads
		// as 10 of 10. The [ff0000]...[-] wrapper is NGUI colour markup that makes the tag red.
		_waveReached.text = Stringuistics.get ("ModalRiftSummary", "wave_reached", Math.Min (_waves, Game.CONTROLLER.context.getModule<RiftGameState> ().wave) + string.Empty, _waves + string.Empty) + (higherWave ? " [ff0000]" + Stringuistics.get ("ModalRiftSummary", "new_best") + "[-]" : string.Empty);
		_totalKills.text = Stringuistics.get ("ModalRiftSummary", "total_kills", Game.CONTROLLER.context.getModule<RiftMetrics> ().myKills () + string.Empty) + (higherScore ? " [ff0000]" + Stringuistics.get ("ModalRiftSummary", "new_best") + "[-]" : string.Empty);
		_finalRank.text = Stringuistics.get("ModalRiftSummary", "rank", Game.CONTROLLER.context.getModule<RiftMetrics>().myRank() + string.Empty, Game.CONTROLLER.context.getModule<RiftMetrics>().totalPlayers() + string.Empty);
		_trayScores.fill();
		animate ();
		_firstFill = false;
	}

	public override void close()
	{
		base.close ();
		Game.ME.toDefaultContext ();
	}

	private void tapContinueButton()
	{
		close ();
	}

	/// <summary>
	/// Every element starts at alpha 0 and fades to 1 over 0.5 seconds. The fades start one second
	/// apart: completion text at 0, wave at 1, kills at 2, rank at 3, and the score title and tray
	/// panel together at 4.
	/// </summary>
	private void animate()
	{
		_riftComplete.alpha = 0;
		_waveReached.alpha = 0;
		_finalRank.alpha = 0;
		_scoreTitle.alpha = 0;
		_totalKills.alpha = 0;
		_trayScores.visual.GetComponent<UIPanel> ().alpha = 0;
		// Adds a typewriter reveal to the completion text on top of its fade.
		_riftComplete.gameObject.AddComponent<TypewriterEffect> ();

		TweenParms p1 = new TweenParms ().Prop ("alpha", 1f).Delay (0);
		HOTween.To (_riftComplete, 0.5f, p1);

		TweenParms p2 = new TweenParms ().Prop ("alpha", 1f).Delay (1);
		HOTween.To (_waveReached, 0.5f, p2);
		
		TweenParms p3 = new TweenParms ().Prop ("alpha", 1f).Delay (2);
		HOTween.To (_totalKills, 0.5f, p3);
		
		TweenParms p4 = new TweenParms ().Prop ("alpha", 1f).Delay (3);
		HOTween.To (_finalRank, 0.5f, p4);
		
		TweenParms p5 = new TweenParms ().Prop ("alpha", 1f).Delay (4);
		HOTween.To (_scoreTitle, 0.5f, p5);

		TweenParms p6 = new TweenParms ().Prop ("alpha", 1f).Delay (4);
		HOTween.To (_trayScores.visual.GetComponent<UIPanel>(), 0.5f, p5);
	}

	private class TrayScores : Tray
	{
		public TrayScores(GameObject tray, Modal m) : base(tray, m)
		{
		}
		
		public override void fill()
		{
			base.fill ();
			clear();

			// Each entry holds a user id at index 0 and a score at index 1.
			List<List<object>> scoreList = Game.CONTROLLER.context.getModule<RiftMetrics> ().finalScores ();
			foreach (List<object> score in scoreList) 
			{
				addChicklet(new ChickletScores(Convert.ToString (score [0]), Convert.ToInt32 (score [1]),this));
			}
			afterFill();
		}
	}
	
	private class ChickletScores : Chicklet
	{
		public ChickletScores(string userId, int score, Tray t) : base("chickletRiftSummary", t)
		{
			// The player name comes from the model's "user" record for that id.
			setText ("textChickletPlayer", (Game.MODEL.get (userId, "user") as User).name);
			setText("textChickletKills", score + string.Empty);
		}
	}
}
