/// <summary>
/// Explains why a fleet crew slot is blocked and offers a fix. It compares the captain's fleet size
/// now with the size after the supply from level function 20. When the captain can't grow further
/// or the slot index is beyond the upgraded size, the button opens captain selection, and that
/// branch alone has text for a missing captain. Otherwise the text names the level needed, and the
/// button opens the captain upgrade. Every button here closes the modal.
/// </summary>
public class ModalCrewSlotRequirements : Modal {
	private bool _firstFill = true;
	private int _slotIndex;

	public ModalCrewSlotRequirements(int bayIndex) {
		_slotIndex = bayIndex;
		createVisual();
		fill();
	}

	private void fill() {
		int fleet = Game.ME.defaultFleet.getInt("id");
		ParadigmRow captain = Game.ME["crew"].where("fleet", fleet, "=").where("is_captain", 1, "=").first();
		int slotSupply = System.Convert.ToInt32(TypeSelect.select("level_functions", 20)["level_func"]);
		int captainSupply = Game.ME.captainFleetSize(captain);
		int captainUpgradedSupply = Game.ME.captainFleetSize(captain, slotSupply);
		setButton(() => { close(); }, null, "closeButton");

		// With a current supply of 4 and an upgraded supply of 5, slot 6 takes this branch with
		// the slot_index text, while slot 5 goes to the upgrade branch.
		if (captainSupply >= captainUpgradedSupply || _slotIndex > captainUpgradedSupply) {
			// captain cant support more bays or slotIndex is greater than captainUpgradedSupply
			bool swapMode = true;
			string description = Stringuistics.get("ModalCrewSlotRequirements", "captain_cannot_support_anymore", captainSupply.ToString());
			string button = Stringuistics.get("ModalCrewSlotRequirements", "swap_captain");
			if (captain == null) {
				// With no captain, selection opens in equip mode instead of swap mode.
				swapMode = false;
				description = Stringuistics.get("ModalCrewSlotRequirements", "no_captain_equiped");
				button = Stringuistics.get("ModalCrewSlotRequirements", "equip_captain");
			} else if (_slotIndex > captainUpgradedSupply) {
				description = Stringuistics.get("ModalCrewSlotRequirements", "slot_index_not_supported", captainUpgradedSupply.ToString());
			}

			setButton(() => {
				// Captain selection opens only inside the fleet context. Anywhere else the button
				// just closes the modal.
				if (Game.CONTROLLER.context is ContextFleet) {
					Game.CONTROLLER.context.getModule<FleetHubState>().toIdle();
					Game.CONTROLLER.modalLauncher.selectCaptain(Game.ME.defaultFleet, swapMode, null);
				}
				close();
			}, null, "swapCapButton");

			setText("textModalDescription", description);
			first("swapCapButton", null).GetComponentInChildren<UILabel>().text = button;
		} else {
			// we are bay supply locked, the captain just needs more levels to support more bays
			int exp = Game.ME.captainStartLevelToIncreaseFleetSize(captain);
			setText("textModalDescription", Stringuistics.get("ModalCrewSlotRequirements", "captain_needs_upgrade", captainSupply.ToString(), exp.ToString()));
			first("swapCapButton", null).GetComponentInChildren<UILabel>().text = Stringuistics.get("ModalCrewSlotRequirements", "upgrade_captain");
			setButton(() => {
				Game.CONTROLLER.modalLauncher.inventoryUpgrade(
					captain,
					null,
					false
				);
				this.close();
			}, null, "swapCapButton");
		}

		_firstFill = false;
	}
}
