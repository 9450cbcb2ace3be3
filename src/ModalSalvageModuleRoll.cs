/*
 * Drives the player's capital ore source in the alliance through two panels. Phase1 lists source
 * types sorted by rarity; picking one rolls a new source, after confirming destruction of any
 * existing one. Phase2 shows the pending source's frame, currency icon, life span, reroll cost and
 * drops, and lets the player confirm (commit, then close) or reroll. determinePhase chooses the
 * panel from whether a pending row exists. PhaseNone hides both panels while a server request is
 * in flight. Drawing and bringing panels forward are deferred by one frame.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class ModalSalvageModuleRoll : Modal
{
	private UILabel _textModalTitle;
	private UILabel _textModalDescription;
	private UILabel _bodyTitle;
	private UILabel _bodyLife;
	private UILabel _bodyDrops;
	private UILabel _bodyRollCostPrice;
	private Phase1Tray _phase1Tray;
	private BodyDropsTray _bodyDropsTray;
	private GameObject _phase1;
	private GameObject _phase2;
	private bool _firstFill = true;
	
	public ModalSalvageModuleRoll()
	{
		createVisual ();
		fill ();
	}
	
	private void fill()
	{
		if(_firstFill)
		{
			_textModalTitle = first("textModalTitle").GetComponent<UILabel>();
			_textModalDescription = first("textModalDescription").GetComponent<UILabel>();
			_bodyTitle = first("bodyTitle").GetComponent<UILabel>();
			_bodyLife = first("bodyLife").GetComponent<UILabel>();
			_bodyDrops = first("bodyDrops").GetComponent<UILabel>();
			_bodyRollCostPrice = first("bodyRollCostPrice").GetComponent<UILabel>();
			setButton(tapBodyConfirm, null, "bodyConfirm");
			setButton(tapBodyReroll, null, "bodyReroll");
			_phase1Tray = new Phase1Tray(first("phase1Tray"), this, tapActivate);
			_bodyDropsTray = new BodyDropsTray(first("bodyDropsTray"), this);
			_phase1 = first("phase1");
			_phase2 = first("phase2");
		}
		determinePhase ();
		_firstFill = false;
	}

	private void tapBodyConfirm()
	{
		// Both panels stay hidden until the commit reply arrives and the modal closes.
		setPhase (Phase.PhaseNone);
		Game.CONTROLLER.server.CapitalSourceCommit (afterCommit);
	}

	private void afterCommit(ServerRequest s)
	{
		close ();
	}

	private void tapBodyReroll()
	{
		setPhase (Phase.PhaseNone);

		// After the reroll reply, the phase is re-derived from the updated data. determinePhase is
		// also passed as the second callback, so the panels reappear on that path too.
		Game.CONTROLLER.server.CapitalOreSourceReroll (delegate(ServerRequest s) {
			determinePhase();
		}, determinePhase);
	}

	private void tapActivate(int typeId)
	{
		// Any source of this player's, in any state, blocks a new roll. The player must first
		// confirm its destruction, after which tapActivate retries with the same type and checks
		// the count again.
		if (Game.ME.alliance ["capital_ore_sources"].where ("userid", Game.ME.id, "=").count > 0) 
		{
			cancelCurrent(delegate{
				tapActivate(typeId);
			});
		} 
		else 
		{
			setPhase (Phase.PhaseNone);
			Game.CONTROLLER.server.CapitalOreSourceRoll (typeId, delegate(ServerRequest s) {
				determinePhase();
			});
		}
	}

	private void cancelCurrent(Action success)
	{
		List<ModalGeneralButton> list = new List<ModalGeneralButton> ();
		// Only the destroy choice continues the flow; it runs the success action after the server
		// replies.
		list.Add (new ModalGeneralButton (Stringuistics.get ("ModalSalvageModuleRoll", "destroy"), delegate {
			Game.CONTROLLER.server.CapitalOreSourceDestroy(delegate(ServerRequest s) {
				success();
			});
		}, "grey"));
		// Cancel does nothing, leaving the existing source and the current phase as they are.
		list.Add (new ModalGeneralButton (Stringuistics.get ("ModalSalvageModuleRoll", "cancel"), delegate {
		}, "grey"));
		Game.CONTROLLER.modalLauncher.general (Stringuistics.get ("ModalSalvageModuleRoll", "activate_warning"), list, null, null, null);
	}

	private void determinePhase()
	{
		// No pending row means nothing to confirm, so the type list is shown; otherwise the
		// pending source is shown.
		setPhase (pending == null ? Phase.Phase1 : Phase.Phase2);
		fixSubPanels ();
	}

	private void setPhase(Phase phase)
	{
		// For PhaseNone both panels are deactivated and the draw step below renders nothing.
		_phase1.SetActive (phase == Phase.Phase1);
		_phase2.SetActive (phase == Phase.Phase2);
		// Bringing the panel forward waits one frame after it is activated.
		if (phase == Phase.Phase1)
			Game.SINGLETON.WaitOneFrame (delegate{
				NGUITools.BringForward (_phase1);
			});

		if (phase == Phase.Phase2)
			Game.SINGLETON.WaitOneFrame (delegate{
				NGUITools.BringForward (_phase2);
			});

		// The contents are drawn a frame later, after the SetActive calls above.
		Action draw = delegate 
		{
			if(phase == Phase.Phase1)
			{
				_phase1Tray.fill();
			}
			else if(phase == Phase.Phase2)
			{
				ParadigmRow p = pending;
				// The rarity frame and currency icon come from the pending source's type row.
				TypeRow<string, object> r = TypeSelect.select("rarities", p.type().getInt("rarity"));
				TypeRow<string, object> c = TypeSelect.select("currencies", p.type().getInt("currency"));


				setImage("body", r.getString("frame"));
				setImage("bodyIcon", c.getString("icon"));
				setText("bodyLife", Stringuistics.get ("ModalSalvageModuleRoll", "life_span", Helpers.TimeToHuman (p.getInt ("duration"), 2, false, true)));
				setText("bodyTitle", Stringuistics.get ("ModalSalvageModuleRoll", "module_name", r.getString("name")));
				// The cost shown is RerollManager's salvage-module price for this pending source.
				int rerollCost = RerollManager.getRerollCost (RerollManager.RerollType.SalvageModule, p);
				setText("bodyRollCostPrice", "x" + rerollCost);

				_bodyDropsTray.fill(p);
			}
		};
		Game.SINGLETON.WaitOneFrame (draw);
	}

	private ParadigmRow pending
	{
		get
		{
			// Returns this player's alliance ore source in state "pending", or null when there is
			// none, which selects Phase1.
			return Game.ME.alliance["capital_ore_sources"].where("userid", Game.ME.id, "=").where("state", "pending", "=").first();
		}
	}

	private enum Phase
	{
		PhaseNone,
		Phase1,
		Phase2
	}

	private class Phase1Tray : Tray
	{
		private Action<int> _tapActivate;
		public Phase1Tray(GameObject tray, Modal m, Action<int> tapActivate) : base(tray, m)
		{
			_tapActivate = tapActivate;
		}
		
		public override void fill()
		{
			base.fill ();
			clear();
			// Source types appear in order of their rarity.
			foreach (TypeRow<string,object> type in TypeSelect.select ("capital_ore_sources").sort("rarity")) 
			{
				addChicklet(new Phase1Chicklet(type, this, _tapActivate));
			}
			afterFill();
		}
	}
	
	private class Phase1Chicklet : Chicklet
	{
		private TypeRow<string,object> _type;
		private TypeRow<string,object> _currencyType;
		private TypeRow<string,object> _rarityType;
		private Action<int> _tapActivate;
		
		public Phase1Chicklet(TypeRow<string, object> type, Tray t, Action<int> tapActivate) : base("chickletSalvageModuleRoll", t)
		{
			_type = type;
			_tapActivate = tapActivate;
			_currencyType = TypeSelect.select ("currencies", _type.getInt ("currency"));
			_rarityType = TypeSelect.select ("rarities", _type.getInt ("rarity"));
			fill();
		}
		private void fill()
		{
			setText ("title", _rarityType.getString ("name") + " Module");
			setImage ("background", _rarityType.getString("frame"));
			setImage ("icon", _currencyType.getString ("icon"));
			setText ("have", "You Have: " + has);
			setButton (tapActivate, null, "button");
			// The roll button's colour reflects how much of the required currency the player
			// holds.
			_tray.modal.setButtonColorWithValue(first ("roll"), has);
		}

		private void tapActivate()
		{
			// With none of the currency, the player is prompted to obtain 1 unit. This method is
			// the completion callback, so it runs again afterwards and re-reads the balance.
			if (has == 0) 
			{
				new ResolveCurrency (_currencyType.getInt ("id"), 1, tapActivate, delegate {
				}, ResolveCurrency.PromptMode.Prompt);
			}
			else
			{
				_tapActivate(_type.getInt("id"));
			}
		}

		private int has
		{
			get
			{
				// Read live from the player each time, so a refreshed balance is picked up.
				return Game.ME.currency(_currencyType.getInt("id"));
			}
		}
	}
	
	private class BodyDropsTray : Tray
	{
		public BodyDropsTray(GameObject tray, Modal m) : base(tray, m)
		{
		}
		public void fill(ParadigmRow pending)
		{
			base.fill ();
			clear();
			// The pending row stores its drops as a JSON string: a list of objects with "type",
			// "subtype" and "amount".
			List<object> dropList = MiniJSON.Json.Deserialize (pending.getString("drops")) as List<object>;
			foreach (object drop in dropList)
			{
				Dictionary<string,object> data = drop as Dictionary<string,object>;
				addChicklet(new BodyDropsChicklet(data, this));
			}
			afterFill();
		}
	}
	
	private class BodyDropsChicklet : Chicklet
	{
		public BodyDropsChicklet(Dictionary<string, object> d, Tray tray) : base("chickletSalvageProcessorPayout", tray)
		{
			// Rebuilds one drop as a single-element JSON array for Dropper: type "a", subtype 3
			// and amount 5 give [{"type":"a","subtype":3,"amount":5}]. Subtype and amount are
			// written unquoted.
			string data = "[{\"type\":\"" + d["type"] + "\",\"subtype\":" + d["subtype"] + ",\"amount\":" + d["amount"] + "}]";
			setText ("textChickletIconValue", "x" + d["amount"]);
			Dropper drops = new Dropper(data);
			setAtlasAndSprite(drops.atlasAndSprite, first("icon"), false);
		}
	}
}
