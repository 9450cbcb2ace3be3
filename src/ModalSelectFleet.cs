/*
 * Shows the player's fleets in a vertical tray so one can be picked, and passes the chosen fleet
 * row to the caller's callback. The constructor builds the visual, fills one chicklet per fleet,
 * and starts a refresh loop that rewrites each fleet's launch-readiness text about once a second.
 * Each fleet chicklet gets two horizontal trays: capital ships and ships in the top one, and crew
 * grouped by rarity in the bottom one. `_fleets` is shared by `fill` and the refresh loop, which
 * pairs grid child i with `_fleets[i]`. `close` sets `_scheduled`, so the next tick returns and
 * does not reschedule, which ends the loop.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class ModalSelectFleet : Modal {
	private Action<ParadigmRow> _callback;
	private bool _returnOnly;
	private List<ParadigmRow> _fleets;

	private GameObject _noFleets;
	private bool _scheduled;
	private bool _found;

	/// <summary>
	/// Guards work that only the first `fill` may do, such as looking up and caching the "no
	/// fleets" label.
	/// </summary>
	private bool _firstFill = true;

	public ModalSelectFleet(Action<ParadigmRow> callback, bool returnOnly = false, List<ParadigmRow> fleets = null) {
		this._callback = callback;
		this._returnOnly = returnOnly;
		this._fleets = fleets;

		createVisual();
		fill();

		// Runs the first refresh right away; later refreshes reschedule themselves.
		scheduleNextTick();
	}

	private void fill() {
		if (_firstFill) {
			_noFleets = first("textModalNoFleet");
		}

		// With no list passed in, every fleet of the player is shown, sorted by "power". The
		// loaded list is kept, so the refresh loop reads the same order the chicklets were built
		// in.
		if (this._fleets == null) {
			this._fleets = Game.ME["fleets"].sort("power", true);
		}

		tray2CreateChicklets(this._fleets, "chickletSelectFleet", fillFleetChicklet, first("sharedTrayV"));

		// The "no fleets" label shows only when the list is empty; with one or more fleets its
		// alpha is 0.
		_noFleets.GetComponent<UIWidget>().alpha = this._fleets.Count == 0 ? 1 : 0;
		_firstFill = false;
	}

	private void fillFleetChicklet(GameObject chicklet, ParadigmRow fleet) {
		setText("textChickletFleet", fleet["name"], chicklet);
		setText("textChickletFPValue", fleet["power"], chicklet);

		GameObject trayTop = first("sharedTrayHTop", chicklet);
		// Capital ships are found through the join table by fleet id, and each one is drawn from
		// its capital ship row.
		tray2CreateChicklets(Game.ME["capital_ship_joins"].where("fleet", fleet.getInt("id"), "="), 
		                     "chickletSelectFleetPictureBox", 
		                     delegate(GameObject c, ParadigmRow j) {
			fillPictureBoxCapShip(c, j);
			// Filling any picture box hides the chicklet's "empty" label, so it stays visible only
			// for a fleet with no members.
			first("textChickletEmpty", chicklet).GetComponent<UILabel>().alpha = 0;
		}, trayTop);
		tray2CreateChicklets(Game.ME["ships"].where("fleet", Convert.ToInt32(fleet.getInt("id")), "="),
		                     "chickletSelectFleetPictureBox",
		                     delegate(GameObject c, ParadigmRow j) {
			fillPictureBox(c, j);
			first("textChickletEmpty", chicklet).GetComponent<UILabel>().alpha = 0;
		}, trayTop);

		// A fleet with no ships and no capital ships gets no launch button and no launch text.
		// Crew alone do not make it launchable.
		if (Game.ME["ships"].where("fleet", Convert.ToInt32(fleet.getInt("id")), "=").count == 0
		    && Game.ME["capital_ship_joins"].where("fleet", fleet.getInt("id"), "=").count == 0) {
			first("sharedGreyButton", chicklet).SetActive(false);
			first("textChickletLaunch", chicklet).GetComponent<UILabel>().alpha = 0;
		} else {
			// Binding the tap to `pickFleet` is put off by one frame through
			// `Game.SINGLETON.WaitOneFrame`.
			Game.SINGLETON.WaitOneFrame(delegate {
				setButton(
					delegate {
						pickFleet(fleet);
					}, chicklet, "button");

			});
			int timeLeft = Repairs.timeLeft(fleet);
			// A repair time of 0 shows the "ready to launch" text. Otherwise the remaining time is
			// turned into readable text, with 2 passed as the second argument, and shown as "ready
			// in".
			setText("textChickletLaunch", timeLeft == 0 ? Stringuistics.get("ModalSelectFleet", "ready_to_launch") : Stringuistics.get("ModalSelectFleet", "ready_in", Helpers.TimeToHuman(Repairs.timeLeft(fleet), 2, false, true)), chicklet);
		}

		GameObject trayBottom = first("sharedTrayHBottom", chicklet);
		// Rarity values run from the size of the rarities table down to 1. Each crew group for a
		// rarity, sorted by level, is added to the bottom tray after the group above it.
		for (int i = TypeSelect.select("rarities").getCount(); i >= 1; i--) {
			tray2CreateChicklets(Game.ME["crew"].where("fleet", Convert.ToInt32(fleet["id"]), "=").where("rarity", i, "=").sort("level", true), 
			                     "chickletSelectFleetPictureBox",
			                     fillPictureBox, trayBottom);
		}

		GameObject trayH = first("touch", first("sharedTrayHTop", chicklet));
		GameObject trayH2 = first("touch", first("sharedTrayHBottom", chicklet));

		// Registers the touch areas of both horizontal trays as collidable with the vertical fleet
		// tray.
		tray2DeclareCollidable(first("sharedTrayV"), trayH);
		tray2DeclareCollidable(first("sharedTrayV"), trayH2);
	}

	private void fillPictureBoxCapShip(GameObject c, ParadigmRow join) {
		ParadigmRow ship = Game.ME["capital_ships"].where("id", join.getInt("capital_ship"), "=").first();
		TypeRow<string, object> rarity = TypeSelect.select("capital_ship_rarities", ship.getInt("rarity"));
		
		// Names the box "0" followed by 100 minus the level, padded to 4 digits. A level 15 ship
		// becomes "00085", so higher levels give smaller names when names are compared as strings.
		c.name = "0" + (100 - ship.getInt("level")).ToString("D4");
		deactivate("box/xMark", c);
		first("box", c).GetComponent<UISprite>().spriteName = TypeSelect.select("rarities", ship.getInt("rarity"))["thin"] as string;
		first("icon", c).GetComponent<UISprite>().atlas = GameObject.Find("Socket").GetComponent<Socket>().AtlasAlliance;
		// The icon comes from the capital ship's rarity row ("flat"). The frame uses the thin
		// sprite of the general rarity with the same number.
		setImage("icon", rarity.getString("flat"), c, false);
		setText("textChickletLevel", "Lvl " + ship["level"], c);
		
		tray2DeclareCollidable(first("sharedTrayH", c), first("icon", c));
		
		tray2DeclareCollidable(first("sharedTrayV"), first("icon", c));
	}
	
	private void fillPictureBox(GameObject chicklet, ParadigmRow row) {
		setText("textChickletLevel", "Lvl " + row["level"], chicklet);
		
		// The name is "0", then 6 minus the rarity, then 100 minus the level padded to 4 digits,
		// then destroy_time. For example, rarity 2, level 15 and destroy_time 300 give
		// "040085300".
		chicklet.name = "0" + (6 - row.getInt("rarity")) + (100 - row.getInt("level")).ToString("D4") + row["destroy_time"];
		first("box", chicklet).GetComponent<UISprite>().spriteName = TypeSelect.select("rarities", row.getInt("rarity"))["thin"] as string;
		// When destroy_time is 0, the cross mark is hidden and the name becomes "1" plus the same
		// two parts with no time. The same row then gives "140085".
		if (Convert.ToInt32(row["destroy_time"]) == 0) {
			deactivate("box/xMark", chicklet);
			chicklet.name = "1" + (6 - row.getInt("rarity")) + (100 - row.getInt("level")).ToString("D4");
		}
		
		// A nonzero image value means a captain portrait from the crew atlas. Otherwise the ship
		// type's flat image from the flat atlas is used.
		if (Convert.ToInt32(row["image"]) != 0) {
			first("icon", chicklet).GetComponent<UISprite>().atlas = getCrewAtlas();
			setImage("icon", TypeSelect.select("captain_images", row["image"])["image"] as string, chicklet, false);
		} else {
			first("icon", chicklet).GetComponent<UISprite>().atlas = getFlatAtlas();
			setImage("icon", TypeSelect.select("ships", row["type"])["flat"] as string, chicklet, false);
		}

		tray2DeclareCollidable(first("sharedTrayH", chicklet), first("icon", chicklet));

		tray2DeclareCollidable(first("sharedTrayV"), first("icon", chicklet));
	}

	private void pickFleet(ParadigmRow fleet) {
		// Unless the modal was opened in return-only mode, the chosen fleet id is stored as
		// "defaultFleet" in PlayerPrefs.
		if (!_returnOnly) {
			PlayerPrefs.SetInt("defaultFleet", fleet.getInt("id"));
		}
		// The modal is closed before the callback runs. Closing also sets `_scheduled`, which
		// stops the refresh loop.
		close();
		this._callback(fleet);
	}

	private void scheduleNextTick() {
		// `_scheduled` acts as a stop flag. Only `close` sets it.
		if (this._scheduled) {
			return;
		}
		
		for (int i = 0; i < first("grid").transform.childCount; i++) {
			// Grid child i is matched with entry i of the fleet list the chicklets were built from.
			int timeLeft = Repairs.timeLeft(this._fleets[i]);
			setText("textChickletLaunch", timeLeft == 0 ? Stringuistics.get("ModalSelectFleet", "ready_to_launch") : Stringuistics.get("ModalSelectFleet", "ready_in", Helpers.TimeToHuman(Repairs.timeLeft(this._fleets[i]), 2, false, true)), first("grid").GetComponent<UIGrid>().transform.GetChild(i).gameObject);
		}
		// Re-arms itself after 1 second, so the loop keeps running until the modal is closed.
		Helpers.Socket.DelayedCallback(scheduleNextTick, 1.0f);
	}

	public override void close() {
		_scheduled = true;
		base.close();
	}

}
