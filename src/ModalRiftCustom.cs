/*
 * Lets the player pick a rift tier and either start a custom rift match under their own referral
 * code or join another player's match by typing a code. The constructor builds the visual and runs
 * fill, which caches labels and wires buttons once, then shows the code and the current tier. The
 * left and right arrows step _tier through the "rift_tiers" table with wrap-around, and updateTier
 * redraws the selector after each step. Start and join each check their inputs, then close the
 * modal, invoke the callback and hand a RiftMatchSettings to a new BattleLauncher.
 */
using UnityEngine;
using System;
using System.Globalization;
using Holoville.HOTween;

public class ModalRiftCustom : Modal
{
	private int _tier = 1;
	private UILabel _startLabel;
	private UILabel _startCode;
	private UILabel _joinLabel;
	private UILabel _joinLabel2;
	private UILabel _joinRef;
	private UILabel _riftSelector;
	private Action _callback;
	private UISprite _locked;
	private UISprite _selectorBackground;
	private bool _firstFill = true;
	
	public ModalRiftCustom(Action callback)
	{
		_callback = callback;
		createVisual ();
		fill ();
	}
	private void fill()
	{
		if(_firstFill)
		{
			_startLabel = first("textModalCustom").GetComponent<UILabel>();
			_startCode = first("textModalCustomDescription").GetComponent<UILabel>();
			_joinLabel = first("textModalJoin").GetComponent<UILabel>();
			_joinLabel2 = first("textModalReferral").GetComponent<UILabel>();
			_joinRef = first("joinRef").GetComponent<UILabel>();
			_riftSelector = first("riftSelector").GetComponentInChildren<UILabel>();
			_selectorBackground = first ("background", first ("riftSelector")).GetComponent<UISprite> ();
			_locked = first ("locked").GetComponentInChildren<UISprite>();
			setButton(tapStartButton, null, "startButton");
			setButton(tapJoinButton, null, "joinButton");
			setButton(tapLeft, null, "left");
			setButton(tapRight, null, "right");

		}
		// Once the placeholder is replaced, later fills find no "CODE" left, so repeating this is
		// harmless.
		_startCode.text = _startCode.text.Replace ("CODE", Game.ME.referralCode);
		updateTier ();
		_firstFill = false;
	}

	/// <summary>
	/// Advances one tier and wraps to 1 when the next id has no row. With tiers 1 to 4, tapping
	/// right on 4 tries 5, finds nothing and lands on 1. This relies on tier ids being contiguous.
	/// </summary>
	private void tapRight()
	{
		_tier++;
		TypeRow<string,object> tierType = TypeSelect.select ("rift_tiers", _tier);
		if (tierType == null)
		{
			_tier = 1;
		}
		updateTier ();
	}

	/// <summary>
	/// Steps back one tier; going below 1 wraps to the highest id, so from tier 1 it jumps to the
	/// table's max "id".
	/// </summary>
	private void tapLeft()
	{
		_tier--;
		if (_tier == 0) 
		{
			_tier = (int)TypeSelect.select ("rift_tiers").max("id");
		}
		updateTier ();
	}

	private void tapStartButton()
	{
		// The live check runs before the prerequisite check, so a tier that is not live reports
		// only that it is not open.
		if (liveOnServer == false)
		{
			Game.CONTROLLER.modalLauncher.basicMessage (Stringuistics.get ("ModalRiftCustom", "rift_tier_not_open"));
			return;
		}
		if (hasPreReq == false)
		{
			// Looks up the prerequisite tier's row to put its name into the message.
			string reqTierName = TypeSelect.select ("rift_tiers", TypeSelect.select ("rift_tiers", _tier).getInt ("prereq")).getString ("name");
			Game.CONTROLLER.modalLauncher.basicMessage (Stringuistics.get ("ModalRiftCustom", "need_stars", reqTierName));
			return;
		}
		RiftMatchSettings riftSettings = new RiftMatchSettings ();
		riftSettings.mode = RiftMatchSettings.Mode.Create;
		riftSettings.code = Game.ME.referralCode;
		riftSettings.tier = _tier;
		// The modal closes before the callback runs and before the battle is launched.
		close ();
		_callback ();
		new BattleLauncher(Context.CONTEXT_MODE.RIFT, Game.ME.defaultFleet, delegate
		{
			close();
		} , delegate
		{
			
		} , riftSettings);
	}
	
	private void tapJoinButton()
	{
		// Upper-casing the entry lets a lower-case copy of the player's own code still match their
		// referral code.
		string riftCode = _joinRef.text.ToUpper();
		
		if (riftCode.Equals (Game.ME.referralCode)) 
		{
			Game.CONTROLLER.modalLauncher.basicMessage(Stringuistics.get("ModalRiftCustom", "your_own_code"));
			return;
		}
		if (validate() == false) 
		{
			Game.CONTROLLER.modalLauncher.basicMessage(Stringuistics.get("ModalRiftCustom", "invalid_code"));
			return;
		}
		RiftMatchSettings riftSettings = new RiftMatchSettings ();
		riftSettings.mode = RiftMatchSettings.Mode.Join;
		riftSettings.code = riftCode.ToUpper();
		close ();
		_callback ();
		new BattleLauncher(Context.CONTEXT_MODE.RIFT, Game.ME.defaultFleet, delegate
		                   {
			close();
		} , delegate
		                   {
			
		} , riftSettings);
	}

	/// <summary>
	/// A tier whose "prereq" is 0 has no requirement. Otherwise the player's own record for the
	/// prerequisite tier needs at least 5 "wins"; with no record, the tier stays locked.
	/// </summary>
	private bool hasPreReq
	{
		get
		{
			int prereq = TypeSelect.select("rift_tiers", _tier).getInt("prereq");
			if (prereq == 0)
				return true;
			ParadigmRow p = Game.ME ["rift_tiers"] [prereq];
			if (p == null)
				return false;
			return p.getInt ("wins") >= 5;
		}
	}

	private bool liveOnServer
	{
		get
		{
			// Only the exact string "LIVE" in "playable" counts as open.
			if (TypeSelect.select("rift_tiers", _tier).getString("playable", false).Equals ("LIVE")) 
			{
				return true;
			}
			return false;
		}
	}

	private void updateTier()
	{
		_riftSelector.text = TypeSelect.select ("rift_tiers", _tier).getString ("name");
		// Red text and a visible lock both mean the tier cannot be started, either because it is
		// not live or because its prerequisite is unmet.
		_riftSelector.color = (hasPreReq && liveOnServer) ? Color.white : Color.red;
		// The background comes from "rarities", capped at 5, so tier 7 uses rarity 5's sprite.
		_selectorBackground.spriteName = TypeSelect.select ("rarities", Math.Min (5, _tier)).getString ("thin");
		_locked.alpha = (hasPreReq && liveOnServer) ? 0 : 1;
	}

	/// <summary>
	/// A valid code is a hex body followed by one decimal check digit equal to the body's value mod
	/// 10.
	/// </summary>
	private bool validate() 
	{
		string code = _joinRef.text;
		// Codes need at least 3 characters: at least two hex characters plus the check digit.
		if (code.Length <= 2)
			return false;
		string lastDigit = code.Substring(code.Length - 1);
		string hex = code.Substring (0, code.Length - 1);
	
		int digit = 0;
		try {
			// A non-digit last character makes the conversion throw, which rejects the code.
			digit = Convert.ToInt32 (lastDigit);
		} catch (Exception) 
		{
			return false;
		}
			
		int extracted = 0;
		try 
		{
			// HexNumber parsing ignores case. Non-hex text, or a body too long for an int, throws
			// and rejects the code.
			extracted = Int32.Parse (hex, NumberStyles.HexNumber);

		} catch (Exception) 
		{
			return false;
		}
		// Example: in "1F1" the body "1F" is 31, 31 % 10 is 1, which matches the digit, so the
		// code is accepted; "1F5" fails.
		return extracted % 10 == digit;
	}	
}
