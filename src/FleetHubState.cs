/*
 * Runs the fleet hub screen as a state machine driven by taps. tapped sends a touched object to
 * its bay slot, the background, the hub icon or an event giver, and each state switches the fleet
 * UI between selector, side panel and toaster displays. A selected slot gets toaster buttons that
 * start server requests to remove, swap, rush, cancel or upgrade it. afterServerRequest then goes
 * back to idle or reopens the advanced view. The adding state blurs the parallax camera and opens
 * an inventory modal until a ship is picked or the modal closes. FancyUpgrade opens an upgrade
 * modal and plays a level-up effect if the craft's level rose.
 */
using System;
using System.Collections.Generic;
using UnityEngine;


public class FleetHubState : StateMachine, IModule
{
	public int skipFocusAfterEquip;
	/// <summary>
	/// Gates tapped: while false, every tap is ignored until allowTaps sets it back.
	/// </summary>
	bool _canTap = true;
	
	public FleetHubState()
	{
	}

	public void start()
	{
		if (Game.CONTROLLER.contextFleet.isViewing)
		{
		}
		
		// The machine always begins in idle, which shows the fleet selector display.
		toState<StateIdle>();
	}
	
	public StateMachine.State state
	{
		get { return _state; }
	}
	
	public void preventTaps()
	{
		_canTap = false;
	}
	
	public void allowTaps()
	{
		_canTap = true;
	}
	
	public void toIdle()
	{
		toState<StateIdle>();
	}
	
	/// <summary>
	/// A full slot goes straight to the advanced state and an empty one to the basic state. The
	/// cast then works for both because the advanced state derives from StateSlotSelected.
	/// </summary>
	public void slotSelect(FleetHubBaySlot slot)
	{
		if (slot.isFull)
		{
			toState<StateSlotSelectedAdvanced>();
		}
		else
		{
			toState<StateSlotSelected>();
		}
		(_state as StateSlotSelected).setBaySlot(slot);
	}
	
	/// <summary>
	/// Returns a slot for the basic, advanced and adding states, since all derive from
	/// StateSlotSelected. Every other state gives null.
	/// </summary>
	public FleetHubBaySlot getSelectedSlot()
	{
		if (_state as StateSlotSelected != null)
		{
			return (_state as StateSlotSelected).getBaySlot();
		} else
		{
			return null;
		}
	}
	
	public void tapped(GameObject o)
	{
		if (!_canTap)
		{
			return;
		}
		
		// Objects parented under fleetHubBay are bay pens, so the tap is passed to the matching
		// slot. The focus filter can reject the tap first.
		if (o.transform.parent != null && o.transform.parent.name=="fleetHubBay") 
		{
			// Fleet pens
			if (!GameSceneFocus.focusObjectTapFilter(o)) return;	
			
			FleetHubBaySlot slot = Game.CONTROLLER.contextFleet.getModule<FleetHubBayManager>().getSlotByGameObject(o);			
			slot.tapped();
		}
		else if (o.name == "meshMaker")
		{
			// Tapping the background leaves any state for idle and resets the currency indicator.
			// If already idle, nothing changes.
			if (!(_state is StateIdle))
			{
				Game.CONTROLLER.context.getModule<UIManagerFleet>().currencyIndicator.checkStateChange(false);
				toState<StateIdle>();
			}
			
		}
		else if (o.name == "hubCollider")
		{
			if (!GameSceneFocus.focusObjectTapFilter(o)) return;

			// tap the fleet icon
			if (!(_state is StateHubSelected))
			{				
				if (_state is TutorialState)
				{
					TutorialState bouncer = _state as TutorialState;		
					toState<StateHubSelected>();
				}
				else
				{
					toState<StateHubSelected>();
				}
				
			}				
		}
		else if (o.name == "eventBeacon(Clone)")
		{
			// The filter's result is not checked here, so a beacon tap always reaches its event
			// giver.
			GameSceneFocus.focusObjectTapFilter(o);
			o.GetComponent<AIEventGiver>().tapped();
		}
		else if (o.GetComponent<AIEventGiver>() != null)
		{
			o.GetComponent<AIEventGiver>().tapped();
		}
	}
	
	// Deseletct from the side panel (Not from a ship)
	public void deselect()
	{
		toState<StateIdle>();
	}
	
	
	class StateIdle : State
	{
		public StateIdle() {}

		public override void enter()
		{
			base.enter();

			Game.CONTROLLER.context.getModule<UIManagerFleet>().toDisplayState(UIManagerFleet.DisplayState.FleetSelector);
		}
	}



	/// <summary>
	/// Selects the hub itself. It clears the toaster, focuses the crew side panel and rings the
	/// hub's ringAnchor with the hub-style circle.
	/// </summary>
	class StateHubSelected : State
	{		
		private GameObject _ringAnchor	;
		
		public StateHubSelected() { }
	
		public override void enter()
		{
			base.enter();
		
			Game.CONTROLLER.contextFleet.getModule<UIManagerFleet>().bottomMiddle.toaster.setState(new List<GameObject>(), String.Empty, true);
			_ringAnchor = Game.CONTROLLER.contextFleet.getModule<FleetHubFleetSelector>().hub.gameObject.transform.Find("ringAnchor").gameObject;
			
			Game.CONTROLLER.context.getModule<UIManagerFleet>().sidePanelManager.setCrewFocus();
			Game.CONTROLLER.context.getModule<UIManagerFleet>().toDisplayState(UIManagerFleet.DisplayState.SidePanel);
			Game.CONTROLLER.contextFleet.getModule<FleetHubBayManager>().circleManager.focusBay(_ringAnchor.transform, SelectionCircleManager.RingStyle.HubCircle);
		}
		
		void fleetChanged(object sender, EventArgs e)
		{
			_machine.toState<StateIdle>();
		}
		
		/// <summary>
		/// Undoes enter in reverse: it clears the panel focus, returns to the selector display and
		/// hides the ring. The ring is hidden only when a HubBillboardUpdater module is present.
		/// </summary>
		public override void exit()
		{
			Game.CONTROLLER.context.getModule<UIManagerFleet>().sidePanelManager.clearFocus(true);
			Game.CONTROLLER.context.getModule<UIManagerFleet>().toDisplayState(UIManagerFleet.DisplayState.FleetSelector);
			
			if (Game.CONTROLLER.contextFleet.getModule<HubBillboardUpdater>()!=null)
			{
				Game.CONTROLLER.contextFleet.getModule<FleetHubBayManager>().circleManager.unfocus();
			}
			
		}
	}
	
	
	
	class TutorialState : State
	{
		public TutorialState() { }
	}

	/// <summary>
	/// Base slot state; the advanced and adding states reuse its drawing, toaster and server
	/// callbacks. setBaySlot must be called right after entering, because every member here reads
	/// _slot.
	/// </summary>
	class StateSlotSelected : State
	{
		protected FleetHubBaySlot _slot;
		
		private FleetHubFleetSelector _itemCreator;

		public StateSlotSelected() { }


		public override void enter()
		{
			base.enter();
			_itemCreator = Game.CONTROLLER.contextFleet.getModule<FleetHubFleetSelector>();
			// Subscribed on every enter and removed in exit, so a fleet-change event drops any
			// slot state back to idle.
			_itemCreator.BEFORE_FLEET_CHANGED += fleetChanged;						
		}

		public FleetHubBaySlot getBaySlot()
		{
			return _slot;
		}

		public virtual void setBaySlot(FleetHubBaySlot slot)
		{
			_slot = slot;
			
			// A full slot holding a capital ship is handed to the advanced state, which shows the
			// side panel instead of the toaster.
			if (_slot.isFull && _slot.craftRow.rowSet.name == "capital_ships")
			{
				StateMachine.State advanced = _machine.toState<StateSlotSelectedAdvanced>();
				(advanced as StateSlotSelectedAdvanced).setBaySlot(_slot);
			}
			else
			{
				Game.CONTROLLER.context.getModule<UIManagerFleet>().toDisplayState(UIManagerFleet.DisplayState.Toaster);
				drawSelect();				
				setToaster();
			}
		}

		/// <summary>
		/// A full slot outlines each craft in its bay; an empty slot gets the bay ring at its
		/// ringAnchor. clearSelect removes both kinds of highlight.
		/// </summary>
		protected void drawSelect()
		{
			var crafts = _slot.bayVisual.GetComponentsInChildren<BaseCraft>();            
            
			if (_slot.isFull)
			{
				foreach (BaseCraft c in crafts)
				{
					c.showSelect(true, -5);
				}
			}
			else
			{
				Game.CONTROLLER.contextFleet.getModule<FleetHubBayManager>().circleManager.focusBay(_slot.bayVisual.transform.Find("ringAnchor").transform);
			}
		}

		void clearSelect()
		{
			Game.CONTROLLER.contextFleet.getModule<FleetHubBayManager>().circleManager.unfocus();
			foreach (BaseCraft crafts in _slot.bayVisual.GetComponentsInChildren<BaseCraft>())
			{               
				crafts.showSelect(false, -1);
			}
		}

		protected void setToaster()
		{
			List<GameObject> buttons = new List<GameObject>();
			string name = _slot.name;
			// Without a slot row the rank stays at 5, which the upgrade check and rarity lookup
			// then use.
			int rank = 5;

			if (_slot != null && _slot.slotRow != null)
			{
				rank = _slot.slotRow.getInt("upgrade");
			}

			bool construct = false;
			// A slot under construction gets only rush and cancel buttons. A full slot gets remove
			// and swap.
			if (_slot.isUnderContruction)
			{
				construct = true;
				buttons.Add(BaseState.createButton(Stringuistics.get("FleetHubState", "rush_button"), tapRush, "rush", null));

				buttons.Add(BaseState.createButton(Stringuistics.get("FleetHubState", "cancel_button"), tapCancel, "cancel", null));
			}
			else if (_slot.isFull)
			{
				buttons.Add(BaseState.createButton(Stringuistics.get("FleetHubState", "remove_button"), tapRemove, "removeShip", null));
				buttons.Add(BaseState.createButton(Stringuistics.get("FleetHubState", "swap_button"), tapSwap, "swap", null));
			}
			else
			{
				// The upgrade button is offered when there is no slot row yet, or when the rank is
				// below the type's max_upgrade and rarity upgrades are enabled.
				if (_slot.slotRow == null ||
				    (rank < _slot.slotRow.type().getInt("max_upgrade") && Config.ENABLE_FLEET_BAY_RARITY_UPGRADE))
				{
					buttons.Add(BaseState.createButton(Stringuistics.get("FleetHubState", "upgrade_button"), tapUpgrade, "upgrade", null));
				}

				// construct is still false in this branch, so an empty slot always switches to the
				// adding state and returns before any toaster text is set.
				if (!construct || rank >= 1)
				{
					tapAddShip();
					return;
				}
			}

			// The rarity shown is one rank ahead while building: rank 2 under construction shows
			// rarity 3's name plus the under-construction text.
			name = name + " (" + TypeSelect.select("rarities", rank + (construct ? 1 : 0)).getString("name", true) + (construct ? Stringuistics.get("FleetHubState", "under_construction") + ")" : ")");

			// For a slot holding a craft, the rarity label is replaced by the craft's name and
			// level. Capital ships use their rarity name and interceptors use their upgrade value.
			if (_slot.craftRow != null)
			{
				if (_slot.craftRow.rowSet.name == "ships") 
				{
					name = Stringuistics.get("FleetHubState", "bottom_middle_toaster_text", new String[]{
						_slot.craftRow.type().getString("name", true),
						_slot.craftRow.getString("level")});
				}
				if (_slot.craftRow.rowSet.name == "capital_ships")
				{
					name = Stringuistics.get("FleetHubState", "bottom_middle_toaster_text", new String[]{
						TypeSelect.select("capital_ship_rarities", _slot.craftRow.getInt("rarity")).getString("name", true),
						_slot.craftRow.getString("level")});
				}
				if (_slot.craftRow.rowSet.name == "interceptors")
				{
					name = Stringuistics.get("FleetHubState", "bottom_middle_toaster_text", new String[]{
						_slot.craftRow.type().getString("name", true),
						_slot.craftRow.getString("upgrade")});
				}
			}
			Game.CONTROLLER.contextFleet.getModule<UIManagerFleet>().bottomMiddle.toaster.setState(buttons, name, true);
		}
				
		void tapLevelUp()
		{
			new FleetHubState.FancyUpgrade(_slot, true);
		}

		void tapUpgradeActive()
		{
			new FleetHubState.FancyUpgrade(_slot, false);
		}
		void tapUpgradeInter()
		{
			new FleetHubState.FancyUpgrade(_slot, false);
		}
		
		void tapAdvanced()
		{		
			StateSlotSelectedAdvanced advanced = _machine.toState<StateSlotSelectedAdvanced>() as StateSlotSelectedAdvanced;
			advanced.setBaySlot(_slot);
		}

		/// <summary>
		/// A craft with a destroy_time above zero is still being repaired, so removing it is
		/// refused with a message. Otherwise the slot is emptied on the server and the machine
		/// returns to idle.
		/// </summary>
		void tapRemove()
		{
			if (_slot.craftRow.getInt("destroy_time") > 0)
			{
				Game.CONTROLLER.modalLauncher.basicMessage(Stringuistics.get("FleetHubState", "remove_repair_message"));
				return;
			}
			new Server.SlotCraftRemove(_slot.fleetId, _slot.slotType.getInt("id"), delegate(ServerRequest r)
				{ _machine.toState<StateIdle>(); }, true, true);
		}

		void tapSwap()
		{
			if (_slot.craftRow.getInt("destroy_time") > 0)
			{
				Game.CONTROLLER.modalLauncher.basicMessage(Stringuistics.get("FleetHubState", "remove_repair_message"));
				return;
			}
			// Swapping reuses the adding state with swapMode set, so the ship picked there
			// replaces the current one instead of filling an empty slot.
			StateSlotSelectedAdding adding = _machine.toState<StateSlotSelectedAdding>() as StateSlotSelectedAdding;
			adding.swapMode = true;
			adding.setBaySlot(_slot);
		}

		void selectedSwapShip(ParadigmRow row)
		{
			new Server.SlotCraftSwap(_slot.fleetId, _slot.slotType.getInt("id"), row.getInt("id"), row.rowSet.name, afterServerRequest, true, true, true);
		}

		void tapAddShip()
		{
			StateSlotSelectedAdding adding = _machine.toState<StateSlotSelectedAdding>() as StateSlotSelectedAdding;		
			adding.setBaySlot(_slot);
		}

		/// <summary>
		/// Rush and cancel take the fleet id from the fleet selector's current fleet rather than
		/// from the slot.
		/// </summary>
		void tapRush()
		{
			Game.CONTROLLER.server.SlotUpgradeSkip(Game.CONTROLLER.context.getModule<FleetHubFleetSelector>().current.getInt("id"), _slot.slotType.getInt("id"), afterServerRequest, true);
		}

		void tapCancel()
		{
			Game.CONTROLLER.server.SlotUpgradeCancel(Game.CONTROLLER.context.getModule<FleetHubFleetSelector>().current.getInt("id"), _slot.slotType.getInt("id"), afterServerRequest, true);
		}

		void tapUpgrade()
		{
			int fleetId = Game.CONTROLLER.context.getModule<FleetHubFleetSelector>().current.getInt("id");
			// If any slot in this fleet already has cons_start of 1 or more, ResolveSlotUpgrade is
			// opened first. It gets tapUpgrade as its callback, so the upgrade is tried again
			// afterwards.
			if (Game.CONTROLLER.contextFleet.who["fleet_slots"].where("fleet_id", fleetId, "=").where("cons_start", 1, ">=").count > 0)
			{
				new ResolveSlotUpgrade(fleetId, tapUpgrade, null);						
			}
			else
			{
				Game.CONTROLLER.server.SlotUpgradeBegin(Game.CONTROLLER.context.getModule<FleetHubFleetSelector>().current.getInt("id"), _slot.slotType.getInt("id"), afterServerRequest, true);
			}
		}

		/// <summary>
		/// After a request, an empty slot row or one with upgrade 0 returns to idle. Any other slot
		/// re-enters the advanced state, which redraws it from its current data.
		/// </summary>
		protected void afterServerRequest(ServerRequest s)
		{
			if (_slot.slotRow == null || _slot.slotRow.getInt("upgrade") == 0)
			{
				_machine.toState<StateIdle>();
				return;
			}

			StateSlotSelected sel = _machine.toState<StateSlotSelectedAdvanced>() as StateSlotSelected;
			sel.setBaySlot(_slot);
		}

		void fleetChanged(object sender, EventArgs e)
		{
			_machine.toState<StateIdle>();
		}

		/// <summary>
		/// Unsubscribes from the fleet event before clearing focus and highlights, so a stale state
		/// can no longer react to fleet changes.
		/// </summary>
		public override void exit()
		{
			_itemCreator.BEFORE_FLEET_CHANGED -= fleetChanged;						
			Game.CONTROLLER.context.getModule<UIManagerFleet>().sidePanelManager.clearFocus(true);
			clearSelect();
		}
	}

	class StateSlotSelectedAdvanced : StateSlotSelected
	{
		public StateSlotSelectedAdvanced() { }

		public override void setBaySlot(FleetHubBaySlot slot)
		{
			_slot = slot;
			Game.CONTROLLER.context.getModule<UIManagerFleet>().toDisplayState(UIManagerFleet.DisplayState.SidePanel);
			Game.CONTROLLER.context.getModule<UIManagerFleet>().sidePanelManager.setFocus(_slot);
			UIManagerFleet man = Game.CONTROLLER.context.getModule<UIManagerFleet>();
			// The currency indicator switches on only when the slot holds a capital ship; every
			// other slot switches it off.
			if (_slot.craftRow != null && _slot.craftRow.rowSet.name == "capital_ships")
			{
				man.currencyIndicator.checkStateChange(true);
			}
			else
			{
				man.currencyIndicator.checkStateChange(false);
			}
			drawSelect();			
			setToaster();			
		}
	}

	/// <summary>
	/// Picks a ship from an inventory modal for an empty slot, or for a swap when swapMode is set.
	/// </summary>
	class StateSlotSelectedAdding : StateSlotSelected
	{
		CameraBlurManager _parallaxCamBlur;
		ModalInventory _m;
		/// <summary>
		/// Set at the start of exit. Closing the modal during exit then does not trigger a second
		/// transition to idle from modalClosed.
		/// </summary>
		bool _exited;

		public bool swapMode = false;

		public StateSlotSelectedAdding() {}

		public override void enter()
		{
			base.enter();
			_parallaxCamBlur = new CameraBlurManager(GameObject.Find("Parallax/ParallaxCamera").GetComponent<Camera>());
		}

		public override void setBaySlot(FleetHubBaySlot slot)
		{
			_slot = slot;
			Game.CONTROLLER.context.getModule<UIManagerFleet>().toDisplayState(UIManagerFleet.DisplayState.Toaster);
			Game.CONTROLLER.context.getModule<UIManagerFleet>().bottomMiddle.toaster.destroyButtons();
			Game.CONTROLLER.context.getModule<UIManagerFleet>().bottomMiddle.toaster.setText(String.Empty);
			drawSelect();
			Game.CONTROLLER.context.getModule<UIManagerFleet>().toDisplayState(UIManagerFleet.DisplayState.SidePanel);

			// The blur and zoom run only after the camera reaches the bay.
			CameraSetterUpper.positionCameraOn(_slot.bayVisual.transform.position, true, 0.5f, true, delegate
				{
					_parallaxCamBlur.blurCamera(0.5f);
					CameraSetterUpper.tweenZoom(0.2f, true);
				});

			// Interceptor slots list unequipped interceptors and escort slots list unequipped
			// ships. Any other capacity lists unequipped ships and capital ships.
			ModalInventory.InventoryConfig.ItemFilter filter = (_slot.capacity == FleetHubBaySlot.Capacity.Inter)
				? ModalInventory.InventoryConfig.ItemFilter.UnequipedInterceptors
				: (_slot.capacity == FleetHubBaySlot.Capacity.Escort)
					? ModalInventory.InventoryConfig.ItemFilter.UnequipedShips
					: ModalInventory.InventoryConfig.ItemFilter.UnequipedShipsAndCapitalShips;
			// When rarity upgrades are enabled, the slot's upgrade rank caps the rarity of
			// selectable items; otherwise the cap is 5.
			ModalInventory.InventoryConfig config = new ModalInventory.InventoryConfig()
				.setItemFilter(filter)
				.setInteractionMode(ModalInventory.InventoryConfig.InteractionMode.InstantSelection)
				.setSelectionCallback(selectedAddShip)
				.setWindowMode(Modal.WindowMode.SidePanel)
				.setMaxRarity( Config.ENABLE_FLEET_BAY_RARITY_UPGRADE ? _slot.slotRow.getInt("upgrade") : 5)		// THERE IS A SLOT RANK, TO WHICH SHIP RANK CAN BE EQUAL, BUT NOT MORE THAN.
				.setNumColumnsPerPage(3)
				.setNumItemsPerPage(Config.isBigScreen? 15 : 9);
			
			_m = Game.CONTROLLER.modalLauncher.myItems(config);			
			_m.CLOSE += modalClosed;
		}

		/// <summary>
		/// Closing the modal by hand cancels the pick and returns to idle.
		/// </summary>
		void modalClosed(object sender, EventArgs e)
		{
			if (!_exited)
			{
				_machine.toState<StateIdle>();
			}
		}

		public override void exit()
		{
			_exited = true;

			// base.exit clears the selection before the modal is closed and the camera is
			// unblurred.
			base.exit();

			if (!_m.closed)
			{
				_m.close();
			}
			
			_parallaxCamBlur.unblurCamera(0.2f);	
		}

		/// <summary>
		/// Both requests return through afterServerRequest, which redraws the slot or returns to
		/// idle.
		/// </summary>
		void selectedAddShip(ParadigmRow row)
		{
			if (swapMode)
			{
                new Server.SlotCraftSwap(_slot.fleetId, _slot.slotType.getInt("id"), row.getInt("id"), row.rowSet.name, afterServerRequest, Config.ENABLE_FLEET_BAY_RARITY_UPGRADE, true, true);
            }
			else
			{
                new Server.SlotCraftAdd(_slot.fleetId, _slot.slotType.getInt("id"), row.getInt("id"), row.rowSet.name, afterServerRequest, Config.ENABLE_FLEET_BAY_RARITY_UPGRADE);
			}
		}
	}


	/// <summary>
	/// Opens a level-up or general upgrade modal for a slot's craft and compares levels when the
	/// modal reports back.
	/// </summary>
	public class FancyUpgrade
	{
		FleetHubBaySlot _slot;
		int _startLevel;
		bool _levelUpMode;

		public FancyUpgrade(FleetHubBaySlot slot, bool levelUpMode = false)
		{
			_slot = slot;
			_levelUpMode = levelUpMode;
			// Captured before the modal opens, so upgraded can tell whether this modal raised the
			// level.
			_startLevel = level;
				
			if (levelUpMode)
			{
				Game.CONTROLLER.modalLauncher.inventoryUpgrade(_slot.craftRow, upgraded, false);
			}
			else
			{
				Game.CONTROLLER.modalLauncher.upgradeGeneral(_slot.craftRow, upgraded);
			}
		}

		/// <summary>
		/// Interceptors always use upgrade. Other crafts use level in level-up mode and
		/// ability_upgrade otherwise, so both readings use the same field.
		/// </summary>
		int level
		{
			get
			{
				if (_slot.capacity == FleetHubBaySlot.Capacity.Inter)
				{
					return _slot.craftRow.getInt("upgrade");
				}
				else
				{
					return _slot.craftRow.getInt(_levelUpMode ? "level" : "ability_upgrade");
				}
			}
		}

		void upgraded()
		{
			// Only a real increase plays the effect: a start of 3 that is still 3 does nothing. A
			// rise to 4 moves the camera and schedules kaboom.
			if (level > _startLevel)
			{
				Game.SINGLETON.DelayedCallback(kaboom, 1);
				CameraSetterUpper.positionCameraOn(_slot.bayVisual.transform.position, true, 0.5f, false, delegate
				{					
					CameraSetterUpper.tweenZoom(0.2f, false);
				});
			}
		}

		void kaboom()
		{			
			new DroppableXpTracker.LevelUpAnimation(_slot.shipVisual.GetComponent<BaseCraft>(), _slot.craftRow.getInt("upgrade"));
		}
	}
}
