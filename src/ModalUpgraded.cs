/*
 * Shows how much an item's XP grew as an animated level-up sequence. The constructor converts the
 * start and end XP into fractional levels through the inverse of a level function. It then fills
 * the static text and starts a callback chain: animate, animateNext, then either animateToEnd or
 * animateToFull; animateToFull's tween completes into animateToFullComplete, which waits 0.5 and
 * loops back through anumateToFullBuffsComplete. Each level crossed refreshes the stat labels and
 * floats a "+delta" label over each stat that rose. Every step returns early once close has set
 * _closed, so pending tweens and callbacks stop touching the UI.
 */
using System.Collections.Generic;
using UnityEngine;
using Holoville.HOTween;

public class ModalUpgraded : Modal
{
	private ParadigmRow _item;
	private int _xpStart;
	private int _xpEnd;
	private string _levelFunc;
	private int _levelStart;
	private int _levelEnd;
	private float _levelStartProgress;
	private float _levelEndProgress;
	/// <summary>
	/// Level shown by the running animation; starts at _levelStart and increases by one after each
	/// full bar.
	/// </summary>
	private int _curAnimation;
	/// <summary>
	/// Overwritten in the constructor by the row set's name; "ships", "capital_ships" or anything
	/// else chooses which stats are shown.
	/// </summary>
	private string _mode = "ships";
	private UIProgressBar _progressBar;
	private GameObject _flat;
	private GameObject _stat1;
	private GameObject _stat2;
	private GameObject _stat3;
	private GameObject _stat1Buff;
	private GameObject _stat2Buff;
	private GameObject _stat3Buff;
	private string _speedFunc;
	private string _damageFunc;
	private string _platingFunc;
	private float _curSpeed;
	private float _curDamage;
	private float _curPlating;
	private int _crewSize;
	private int _fleetSize;
	private float _abilityImpact;
	private Dictionary<string, object> _passiveAbility;
	private string _abilityImpactFunc;
	private bool _firstFill = true;
	private bool _closed;

	public ModalUpgraded (ParadigmRow item, int xpStart, int xpEnd)
	{
		_item = item;
		// Runs before the first() lookups and fill below, which read from the created visual.
		createVisual ();
		_mode = item.rowSet.name;

		_xpStart = xpStart;
		_xpEnd = xpEnd;

		// Selects the "level_functions" row for this mode; any mode other than the two named ones
		// keeps 3.
		int xpType = 3;

		if (_mode == "ships")
			xpType = 1;

		if (_mode == "capital_ships")
			xpType = 56;

		_levelFunc = TypeSelect.select ("level_functions", xpType) ["level_func"] + "";
		// The inverse level function turns XP into a fractional level: for example 4.25 means
		// level 4 with the bar a quarter full.
		float cXpStart = Functions.runInverse (_levelFunc, _xpStart);
		float cXpEnd = Functions.runInverse (_levelFunc, _xpEnd);

		_levelStart = (int)cXpStart;
		_levelEnd = (int)cXpEnd;

		// A max_level of 0 means no cap; only the end level is clamped, and _levelEndProgress
		// keeps its fraction.
		if (_item.getInt ("max_level") != 0 && _levelEnd > _item.getInt ("max_level"))
			_levelEnd = _item.getInt ("max_level");

		_levelStartProgress = cXpStart % 1;
		_levelEndProgress = cXpEnd % 1;

		// Zero starting XP always starts from an empty bar, whatever fraction the inverse function
		// returned.
		if (xpStart == 0)
			_levelStartProgress = 0;

		_progressBar = first ("sharedProgressBarTitle").GetComponentInChildren <UIProgressBar> ();
		_flat = first ("flat");

		_stat1 = first ("textModalSpeedValue");
		_stat2 = first ("textModalDamageValue");
		_stat3 = first ("textModalPlatingValue");

		_stat1Buff = first ("textModalSpeedBuff");
		_stat2Buff = first ("textModalDamageBuff");
		_stat3Buff = first ("textModalPlatingBuff");

		// Picks the three stat formulas per mode; capital ships read theirs from the rarity row,
		// and any other mode uses the passive ability's impact formula instead.
		if (_mode == "ships") {
			_speedFunc = _item.type () ["speed_func"] + "";
			_damageFunc = _item.type () ["damage_func"] + "";
			_platingFunc = _item.type () ["plating_func"] + "";
		} else if (_mode == "capital_ships") {
			TypeRow<string, object> capitalShipRarity = TypeSelect.select ("capital_ship_rarities", _item.getInt ("rarity"));

			_speedFunc = capitalShipRarity ["speed_func"] + "";
			_damageFunc = capitalShipRarity ["base_damage"] + "";
			_platingFunc = capitalShipRarity ["base_plating"] + "";
		} else {
			_passiveAbility = TypeSelect.select ("abilities", _item ["passive_ability"]);
			_abilityImpactFunc = _passiveAbility ["impact1_func"] + "";
		}

		fill ();
		animate ();
	}

	public override void close ()
	{
		// When "ab" is present and equals 1 and the level is at least 100, the item is handed to
		// changeAutoBurnTarget before the modal closes.
		if (_item ["ab"] != null && _item.getInt ("ab") == 1 && _item.getInt ("level") >= 100)
			Game.CONTROLLER.modalLauncher.changeAutoBurnTarget (_item);

		// Set before base.close so every pending animation callback sees it and stops.
		_closed = true;
		base.close ();
	}

	private void fill ()
	{
		string subTitle = (_mode == "ships" ? rarityName (_item.type () ["rarity"]) + " " + Stringuistics.get ("ModalUpgraded", "xp_increased", _item.type () ["name"] + "") : _item ["name"] + " XP Increased!");

		if (_mode == "capital_ships") {
			TypeRow<string, object> capitalShipRarity = TypeSelect.select ("capital_ship_rarities", _item.getInt ("rarity"));
			subTitle = Stringuistics.get ("ModalUpgraded", "xp_increased", capitalShipRarity.getString ("name", true) + "");
		}

		setText ("textModalSubTitle", subTitle);

		setText ("textModalLevel", "Level " + _levelStart);
		_progressBar.value = _levelStartProgress;

		if (_mode == "ships") {
			setAtlasAndSprite (Helpers.Socket.AtlasFlats, _item.type () ["flat"] + "", _flat, false);
		} else if (_mode == "capital_ships") {
			TypeRow<string, object> capitalShipRarity = TypeSelect.select ("capital_ship_rarities", _item.getInt ("rarity"));

			setAtlasAndSprite (Helpers.Socket.AtlasAlliance, capitalShipRarity ["flat"] + "", _flat, false);
		} else {
			setAtlasAndSprite (Helpers.Socket.AtlasCrew, TypeSelect.select ("captain_images", _item ["image"]) ["image"] + "", _flat, false);

			setText ("textModalPlating", Stringuistics.get ("ModalUpgraded", "crew_size"));
			setText ("textModalDamage", Stringuistics.get ("ModalUpgraded", "fleet_size"));
			setText ("textModalSpeedValue", string.Empty);
		}

		_stat1Buff.GetComponent <UILabel> ().alpha = 0;
		_stat2Buff.GetComponent <UILabel> ().alpha = 0;
		_stat3Buff.GetComponent <UILabel> ().alpha = 0;

		// The claim button is wired only on the first fill, so a later fill adds no second
		// handler.
		if (_firstFill)
			setButton (close, _visual, "claimButton");

		_firstFill = false;
	}

	private void fillCurrentSpecs ()
	{
		if (_closed)
			return;

		// Values are computed at _curAnimation and stored; animateToFullComplete compares the next
		// level against these stored values.
		if (_mode == "ships" || _mode == "capital_ships") {
			_curSpeed = Functions.run (_speedFunc, _curAnimation);
			_curDamage = Functions.run (_damageFunc, _curAnimation);
			_curPlating = Functions.run (_platingFunc, _curAnimation);

			setText ("textModalSpeedValue", _curSpeed);
			setText ("textModalDamageValue", _curDamage);
			setText ("textModalPlatingValue", _curPlating);
		} else {
			// This mode reuses the stat labels: plating shows crew size, damage shows fleet size,
			// speed is blanked.
			_crewSize = Game.ME.captainCrewSize (_item, _curAnimation);
			_fleetSize = Game.ME.captainFleetSize (_item, _curAnimation);
			_abilityImpact = Functions.run (_abilityImpactFunc, _curAnimation);

			setText ("textModalPlatingValue", _crewSize);
			setText ("textModalDamageValue", _fleetSize);
			setText ("textModalSpeed", string.Empty);
			setText ("textModalDescription", Functions.abilityDescription (_passiveAbility ["id"], _curAnimation));
		}
	}

	private void resetBuffs ()
	{
		if (_closed)
			return;

		// Puts each buff label back at its stat's height and hides it, undoing the rise from the
		// previous playBuff.
		Vector3 p = _stat1Buff.transform.position;
		p.y = _stat1.transform.position.y;

		_stat1Buff.transform.position = p;
		_stat1Buff.GetComponent <UILabel> ().alpha = 0;

		p = _stat2Buff.transform.position;
		p.y = _stat2.transform.position.y;

		_stat2Buff.transform.position = p;
		_stat2Buff.GetComponent <UILabel> ().alpha = 0;

		p = _stat3Buff.transform.position;
		p.y = _stat3.transform.position.y;

		_stat3Buff.transform.position = p;
		_stat3Buff.GetComponent <UILabel> ().alpha = 0;
	}

	/// <summary>
	/// Index 1, 2 and 3 select the speed, damage and plating buff labels.
	/// </summary>
	private void playBuff (int index, string text)
	{
		if (_closed)
			return;

		GameObject b = null;

		if (index == 1)
			b = _stat1Buff;

		if (index == 2)
			b = _stat2Buff;

		if (index == 3)
			b = _stat3Buff;

		b.GetComponent <UILabel> ().alpha = 1;
		b.GetComponent <UILabel> ().text = text;

		TweenParms tp = new TweenParms ();
		// Rises 0.10 relative to its position over 0.5, then fades out over 0.25 after a 0.5
		// delay.
		tp.Prop ("position", new Vector3 (0, 0.10f, 0), true);
		HOTween.To (b.transform, 0.5f, tp).Play ();

		tp = new TweenParms ();
		tp.Prop ("alpha", 0);
		tp.Delay (0.5f);
		HOTween.To (b.GetComponent <UILabel> (), 0.25f, tp).Play ();
	}

	/// <summary>
	/// Rounds to two decimals with a plus sign: 1.234 becomes 123.4, then 123, then "+1.23".
	/// </summary>
	private string roundIt (float f)
	{
		f = f * 100;
		f = Mathf.Round (f);

		return "+" + f / 100;
	}

	private void animate ()
	{
		if (_closed)
			return;

		_curAnimation = _levelStart;

		animateNext ();
	}

	private void animateNext ()
	{
		if (_closed)
			return;

		// Levels below the end get a full bar; the last level fills only to _levelEndProgress.
		if (_curAnimation >= _levelEnd)
			animateToEnd ();
		else
			animateToFull ();
	}

	private void animateToEnd ()
	{
		if (_closed)
			return;

		fillCurrentSpecs ();

		// Tween length equals the distance the bar travels, so going from 0 to 0.25 takes 0.25.
		float amt = _levelEndProgress - _progressBar.value;

		TweenParms tp = new TweenParms ();
		tp.Prop ("value", _levelEndProgress);
		tp.OnComplete (this.animateToEndComplete);
		HOTween.To (_progressBar, amt, tp).Play ();

		SoundPlayer.PlaySound ("barFill");
	}

	private void animateToEndComplete ()
	{
	}

	private void animateToFull ()
	{
		if (_closed)
			return;

		fillCurrentSpecs ();

		float amt = 1 - _progressBar.value;
		TweenParms tp = new TweenParms ();
		tp.Prop ("value", 1f);
		tp.OnComplete (this.animateToFullComplete);
		HOTween.To (_progressBar, amt, tp).Play ();

		SoundPlayer.PlaySound ("barFill");
	}

	private void animateToFullComplete ()
	{
		if (_closed)
			return;

		// The label already shows the level just reached.
		string text = Stringuistics.get ("ModalUpgraded", "level_text", (_curAnimation + 1) + "");
		setText ("textModalLevel", text);

		resetBuffs ();

		if (_mode == "ships" || _mode == "capital_ships") {
			// A buff plays only for a stat that rose between the stored level and the next one.
			float amtSpeed = Functions.run (_speedFunc, _curAnimation + 1);
			float amtDamage = Functions.run (_damageFunc, _curAnimation + 1);
			float amtPlating = Functions.run (_platingFunc, _curAnimation + 1);

			if (amtSpeed > _curSpeed)
				playBuff (1, roundIt (amtSpeed - _curSpeed));

			if (amtDamage > _curDamage)
				playBuff (2, roundIt (amtDamage - _curDamage));

			if (amtPlating > _curPlating)
				playBuff (3, roundIt (amtPlating - _curPlating));
		} else {
			float amtCrewSize = Game.ME.captainCrewSize (_item, _curAnimation + 1);
			float amtFleetSize = Game.ME.captainFleetSize (_item, _curAnimation + 1);
			float amtAbCrewSizeMult = Functions.run (_abilityImpactFunc, _curAnimation + 1);

			// Buffs go to the labels used by this mode in fillCurrentSpecs: crew size over
			// plating, fleet size over damage, ability impact over speed.
			if (amtCrewSize > _crewSize)
				playBuff (3, roundIt (amtCrewSize - _crewSize));

			if (amtFleetSize > _fleetSize)
				playBuff (2, roundIt (amtFleetSize - _fleetSize));

			if (amtAbCrewSizeMult > _abilityImpact)
				playBuff (1, roundIt (amtAbCrewSizeMult - _abilityImpact));
		}

		// Advancing before fillCurrentSpecs stores the new level's values as the baseline for the
		// next comparison.
		_curAnimation++;

		fillCurrentSpecs ();

		// The 0.5 wait matches the buff rise; then the bar is emptied and the chain continues.
		Helpers.Socket.DelayedCallback (anumateToFullBuffsComplete, 0.5f);

		SoundPlayer.PlaySound ("barFull");
	}

	private void anumateToFullBuffsComplete ()
	{
		if (_closed)
			return;

		_progressBar.value = 0;
		animateNext ();
	}
}
