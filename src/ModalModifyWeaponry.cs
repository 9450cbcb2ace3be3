/*
 * Shows one ship's weapon slots in a scrolling tray and lets the player upgrade, remove or equip
 * weapons unless the modal is opened read-only. fill rebuilds the whole tray from the owning
 * user's weaponry rows whose host_ship matches this ship. It makes one chicklet per equipped
 * weapon and one per remaining open slot, and records the equipped chicklets by row in _chicklets.
 * Both server callbacks and the equip modal's close event lead back into fill, so the tray is
 * redrawn from the current rows. After an upgrade the view scrolls back to the upgraded weapon and
 * can chain another upgrade of the same row.
 */
using System;
using System.Collections.Generic;

using UnityEngine;
using Object = UnityEngine.Object;

public class ModalModifyWeaponry : Modal {

	/// <summary>
	/// The ship row whose slots are shown; its "weaponry" value is the slot count and its "id"
	/// filters the user's weaponry rows.
	/// </summary>
	private ParadigmRow _ship;
	private bool        _readOnly;

	private GameObject _tray;

	private ParadigmRow _scrollRow;

	/// <summary>
	/// Maps each equipped weapon row to its chicklet from the latest fill; it is rebuilt from
	/// scratch on each fill, so entries from an earlier fill are gone.
	/// </summary>
	private Dictionary<ParadigmRow, GameObject> _chicklets;



	private bool _firstFill = true;

	//----------------------------------------------------------------------------------------------

	public ModalModifyWeaponry(ParadigmRow ship, bool readOnly = false) {
		_ship     = ship;
		_readOnly = readOnly;

		createVisual();

		// _tray must be found before fill, which clears and refills it.
		_tray = first("sharedTrayV");

		fill();
	}

	private void fill() {
		setText("textModalTitle", Stringuistics.get("ModalModifyWeaponry", "modify_weaponry", rarityName(_ship["rarity"]), Convert.ToString(_ship["name"]), Convert.ToString(_ship["level"])));

		trayClear(_tray);

		ParadigmRowSet weaponry = (_ship.rowSet.paradigmObject as User)["weaponry"].where("host_ship", _ship.getInt("id"), "=");

		_chicklets = new Dictionary<ParadigmRow, GameObject>();

		//--- ACTIVE WEAPONS ----

		tray2CreateChicklets(weaponry, "chickletShipModification4", fillWeaponry, _tray);

		//--- EMPTY WEAPONS SLOTS ----

		for (int i = weaponry.count; i < _ship.getInt("weaponry"); i++) {
			// One open-slot chicklet per slot beyond those already filled: with 2 weapons and a
			// ship "weaponry" of 4, i runs over 2 and 3 for two open slots, and there are none
			// when the weapons already fill the count.
			tray2CreateChicklet(_ship, "chickletShipModification3", fillEmptyWeaponry, _tray);
		}

		trayLift(_tray);

		_firstFill = false;
	}

	private void fillWeaponry(GameObject chicklet, ParadigmRow row) {
		_chicklets[row] = chicklet;

		GameObject emblemTitle = first("sharedMedBlueFrameEmblemTitle", chicklet);
		GameObject background  = first("background", emblemTitle);
		GameObject emblemLabel = first("emblemTitle", background);

		setText("textChickletTitle", row["name"] + " [" + row["upgrade"] + "/" + row["max_upgrade"] + "]", emblemLabel);

		int maxUpgrade = Convert.ToInt32(row["max_upgrade"]);
		string function = Convert.ToString(row["impact_func"]);

		// Both values come from the row's impact function, at the current and at the next upgrade;
		// e.g. upgrade 2 of max 5 evaluates it at 2 and 3, and the next value is shown only while
		// upgrade stays below max.
		float current = Functions.run(function,  row["upgrade"]);
		float next    = Functions.run(function,  row.getInt("upgrade") + 1);
		string impacts = Convert.ToString(row["impacts"]);

		string bonus = Stringuistics.get("ModalModifyWeaponry", "bonus_now");
		bonus += current + " " + impacts;

		if (Convert.ToInt32(row["upgrade"]) < maxUpgrade) {
			bonus += Stringuistics.get("ModalModifyWeaponry", "next");
			bonus += next + " " + impacts;
		}

		setText("textChickletDescription", bonus, background);

		GameObject upButton = first("sharedUpButton", background);

		// The slot is read now, so the remove lambda captures the number instead of the row.
		int slot = row.getInt("slot");

		// The upgrade button is destroyed in read-only mode or once upgrade reaches max_upgrade,
		// so a maxed weapon offers no upgrade tap.
		if (_readOnly || row.getInt("upgrade") >= maxUpgrade) {
			if (upButton != null) {
				NGUITools.Destroy(upButton);
			}
		} else {
			setButton(() => requestUpgrade(row), upButton, "button");
		}

		GameObject remove = first("sharedGreyButton", background);

		if (_readOnly) {
			NGUITools.Destroy(remove);
		} else {
			setButton(() => requestRemove(slot), remove, "button");
		}

		setImage("Sprite", Convert.ToString(row["image"]), chicklet);

		//-- Sortings --

		chicklet.transform.name = Convert.ToString(999 - Convert.ToInt32(row["upgrade"]));
	}

	private void fillEmptyWeaponry(GameObject chicklet, ParadigmRow row) {
		GameObject emblemTitle = first("sharedMedBlueFrameEmblemTitle", chicklet);
		GameObject background  = first("background", emblemTitle);
		GameObject emblemLabel = first("emblemTitle", background);

		setText("textChickletTitle", Stringuistics.get("ModalModifyWeaponry", "open_slot"), emblemLabel);

		if (_readOnly) {
			NGUITools.Destroy(first("sharedGreyButton", null));
		} else {
			setButton(requestEquip, chicklet, "button");
		}

	}

	private void requestUpgrade(ParadigmRow row) {
		// Remembered so that the callback can scroll to this weapon and repeat the upgrade.
		_scrollRow = row;

		Game.CONTROLLER.server.ShipWeaponryUpgrade(_ship, row.getInt("slot"), requestUpgradeCallback, true);
	}

	private void requestUpgradeCallback(ServerRequest s, bool again) {
		// Refill first: scrolling must target the new chicklet objects, and _chicklets only holds
		// them after fill.
		fill();

		if (_scrollRow != null && _chicklets.ContainsKey(_scrollRow)) {
			scrollToChicklet(_chicklets[_scrollRow]);
		}

		// When the server reports again, the same row is upgraded once more, and this callback
		// runs again after each reply.
		if (again && _scrollRow != null) {
			requestUpgrade(_scrollRow);
		}
	}

	private void requestRemove(int slot) {
		Game.CONTROLLER.server.ShipWeaponryRemove(_ship, slot, s => fill());
	}

	private void requestEquip() {
		ModalEquipWeaponToShip m = Game.CONTROLLER.modalLauncher.weaponEquip(_ship);
		// Refill when the equip modal closes so that a newly equipped weapon shows up.
		m.CLOSE += (a, b) => fill();
	}


	private void scrollToChicklet(GameObject gameObject) {
		Action callback = () => {
			if (gameObject != null) {
				Bounds posBtn = NGUIMath.CalculateRelativeWidgetBounds(_tray.transform.parent, gameObject.transform);
				// Only a chicklet whose center lies below the tray parent's origin moves the view:
				// a center y of -120 gives a move of 120 upward, while a positive center y is
				// clamped to 0 and nothing moves.
				float yCi = Math.Min(0, posBtn.center.y);
				yCi *= -1;

				_tray.GetComponent<UIScrollView>().MoveRelative(new Vector3(0, yCi, 0));
			}
		};
		// Deferred through WaitOneFrame; the null check skips a chicklet destroyed in the
		// meantime.
		Game.SINGLETON.WaitOneFrame(callback);
	}

}
