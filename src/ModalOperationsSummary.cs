/*
 * Summarises an operation from the server's reply: the damage dealt, whether the operation was
 * destroyed, and a tray of reward chicklets hidden behind curtains. Cargo entries are reshaped
 * into drops, and all rewards start pending. Each reveal removes its chicklet from the pending
 * list and updates the button label. The button reveals all pending rewards while any remain and
 * closes once none do, and fast mode presses it by itself twice.
 */
using System;
using System.Collections.Generic;

using UnityEngine;
using Object = UnityEngine.Object;


public class ModalOperationsSummary : Modal {

	private bool _fastMode;

	private ServerRequest _s;
	private Operation     _o;

	private bool _destroyed;

	private int _damage;

	private TrayRewards _trayRewards;

	private bool _firstFill = true;

	//----------------------------------------------------------------------------------------------

	public ModalOperationsSummary(ServerRequest s, bool fastMode) {
		_s = s;
		_fastMode = fastMode;

		createVisual();

		fill();
	}

	public override void open() {
		SoundPlayer.PlaySound("victory");
		base.open();
	}

	private void fill() {
		if (_firstFill) {
			_trayRewards = new TrayRewards(first("rewardsTray"), this);
			// drops is optional in the reply and is replaced by an empty list when absent, while
			// cargo must be present.
			_trayRewards.fill(_s.parsed.ContainsKey("drops") ? _s.parsed["drops"] as List<object> : new List<object>(), _s.parsed["cargo"] as List<object>);

			_o = Game.MODEL.get(_s.parsed["operation"] + "", "operation") as Operation;

			// The destroyed label shows only when the operation has no hit points left.
			_destroyed = _o.hpRemaining <= 0;

			_damage = Convert.ToInt32(_s.parsed["damage"]);

			// Damage gets the group separators of the current culture, e.g. 12345 becomes "12,345"
			// in en-US.
			setText("textModalDamage", Stringuistics.get("ModalOperationsSummary", "damage_dealt", string.Format("{0:n0}", _damage)));

			first("textModalDestroyed").SetActive(_destroyed);

			first("textModalVictory").gameObject.AddComponent<TypewriterEffect>().charsPerSecond = 8;

			setButton(tapButton, null, "continueButton");
			updateButtonText();

			

			if (_fastMode) {
				// In fast mode the first tap at 0.1 s reveals everything and the second at 1.6 s
				// closes; the _isClosed check in tapButton keeps a late tap from acting on a
				// closed modal.
				Game.SINGLETON.DelayedCallback(tapButton, 0.1f);
				Game.SINGLETON.DelayedCallback(tapButton, 1.6f);
			}
		}

		_firstFill = false;
	}

	private void tapButton() {
		if (_isClosed) return;

		if (_trayRewards.pending == 0) {
			close();
		} else {
			_trayRewards.revealAll();												
		}

	}

	public void updateButtonText() {
		first("continueButton").GetComponentInChildren<UILabel>().text = _trayRewards.pending == 0 ? Stringuistics.get("ModalOperationsSummary", "continue_button") : Stringuistics.get("ModalOperationsSummary", "collect_all_button");
	}



	//----------------------------------------------------------------------------------------------


	private class TrayRewards : Tray {
		private List<ChickletReward> _pendingReveal = new List<ChickletReward>();

		public TrayRewards(GameObject g, ModalOperationsSummary m) : base(g, m) {
		}


		public void fill(List<object> drops, List<object> cargo) {
			base.fill();

			foreach (object raw in cargo) {
				Dictionary<string, object> d = raw as Dictionary<string, object>;
				// Cargo entries get typeid and id from subtype and a default rarity of 1, then are
				// appended to drops, which also changes the list taken from the reply.
				d["typeid"] = d["subtype"];
				d["id"] = d["subtype"];
				if (!d.ContainsKey("rarity")) {
					d["rarity"] = 1;
				}
				drops.Add(d);
			}
				
			List<Dictionary<string, object>> rewards = ModalBattleSummary.DropsToRewards(drops);

			foreach (System.Collections.Generic.Dictionary<string, object> reward in rewards) {
				ChickletReward c = new ChickletReward(reward, this);
				_pendingReveal.Add(c);
				addChicklet(c);
			}

			afterFill();
		}

		public void revealed(ChickletReward c) {
			_pendingReveal.Remove(c);
			(ans as ModalOperationsSummary).updateButtonText();
		}

		public void revealAll() {

			// The loop ends only because each reveal removes its chicklet from _pendingReveal
			// through revealed.
			while (_pendingReveal.Count > 0) {
				_pendingReveal[0].reveal();
			}
		}

		public int pending { get {
			return _pendingReveal.Count;
		}}
	}


	private class ChickletReward : Chicklet {
		public ChickletReward(Dictionary<string, object> cur, Tray t) : base("chickletItemReceivedSmall", t) {
			ModalBattleSummary.FillRewardChicklet(visual, cur, _tray.modal);

			setButton(() => reveal(), null, "curtains");
		}


		public void reveal() {
			SoundPlayer.PlaySound("curtainOpen");

			UITweener[] tweeners = _visual.GetComponentsInChildren<UITweener>();
			foreach (UITweener t in tweeners) {
				t.enabled = true; 
			}

			// Turning off the curtain collider stops a second tap on this chicklet.
			first("curtains").GetComponentInChildren<BoxCollider>().enabled = false;

			(_tray as TrayRewards).revealed(this);
		}


	}


}
