/*
 * Shows a single item or capital ship with its name tinted by rarity and a coloured starburst, and
 * closes on a tap anywhere. One constructor starts from a row. Rows from capital_ships use the
 * capital ship rarity type and the alliance atlas; any other row uses its own type, a rarity-name
 * prefix and the flats atlas. The other constructor starts from a bare type dictionary and labels
 * flats starting with "xp" as an XP card. fill then parses both colours from "r,g,b" strings.
 */
using System;
using System.Collections.Generic;

using Object = UnityEngine.Object;


public class ModalOohLala : Modal {

	public enum ShowType { Standard, Prestige }
	private ParadigmRow _row;
	private Dictionary<string, object> _typeRow;
	private TypeRow<string, object> _rarity;
	private UIAtlas _atlas;
	private ShowType _showtype;
	private string _name = "";
	private string _flat = "";

	private bool _firstFill = true;

	//----------------------------------------------------------------------------------------------

	public ModalOohLala(ParadigmRow row, ShowType type = ShowType.Standard) {
		_row = row;
		// Opening and closing animations are switched off before createVisual builds the view.
		_blurAnimations = false;
		_transitionAnimations = false;
		_showtype = type;


		if (_row.rowSet.name == "capital_ships") {
			_typeRow = TypeSelect.select("capital_ship_rarities", _row.getInt("rarity"));
			_name = _typeRow["name"] + "";
			_atlas = UnityEngine.GameObject.Find("Socket").GetComponent<Socket>().AtlasAlliance;
		} else {
			_typeRow = row.type();
			_name = TypeSelect.select("rarities", _typeRow["rarity"])["name"] + " " + _typeRow["name"];
			_atlas = UnityEngine.GameObject.Find("Socket").GetComponent<Socket>().AtlasFlats;

		}


		_flat = _typeRow["flat"] + "";
		_rarity = TypeSelect.select("rarities", _typeRow["rarity"]);

		createVisual();

		fill();
	}

	public ModalOohLala(Dictionary<string, object> typeRow, ShowType type = ShowType.Standard) {
		_blurAnimations = false;
		_transitionAnimations = false;
		_showtype = type;
		_typeRow = typeRow;

		if (Convert.ToString(_typeRow["flat"]).Substring(0, 2) == "xp") {
			_name = _typeRow["name"] + " " + Stringuistics.get("ModalOohLala", "xp_card");
		} else { 
			_name = "" + _typeRow["name"];
		}


		_flat = _typeRow["flat"] + "";
		_rarity = TypeSelect.select("rarities", _typeRow["rarity"]);
		_atlas = UnityEngine.GameObject.Find("Socket").GetComponent<Socket>().AtlasFlats;

		createVisual();

		fill();
	}


	private void fill() {
		string itemName = "";
		string itemColor = "";
		string itemStarburstColor = "";

		setAtlasAndSprite(_atlas, _flat, first("item"));

		if (_showtype == ShowType.Prestige) {
			// Prestige reads _row, which only the row constructor sets. The starburst moves from
			// red toward yellow by 25 per level: level 4 gives "255,100,0", and level 11 or more
			// caps at "255,255,0".
			int prestigeLevel = _row.getInt("prestige_level");
			itemStarburstColor = "255," + Math.Min(255, prestigeLevel*25) + ",0";
			itemColor = "212,212,212";
			itemName = "Prestige " + prestigeLevel;
		} else if (_showtype == ShowType.Standard) {
			itemStarburstColor = "255,255,255";
			itemColor = _rarity["text_color"]+"";
			itemName = _name;
		}

		string[] colors = itemColor.Split(',');

		// Each component is divided by 255, so "212,212,212" becomes a grey of about 0.83.
		first("textModalCaption").GetComponentInChildren<UILabel>().color = new UnityEngine.Color(Convert.ToSingle(colors[0])/255,Convert.ToSingle(colors[1])/255,Convert.ToSingle(colors[2])/255);

		colors = itemStarburstColor.Split(',');
		first("starburst").GetComponent<UISprite>().color = new UnityEngine.Color(Convert.ToSingle(colors[0])/255,Convert.ToSingle(colors[1])/255,Convert.ToSingle(colors[2])/255);


		setText("textModalCaption", itemName);

		// The "hit" button under the root visual catches taps anywhere.
		setButton(clickAnywhere, _visual, "hit");

		_firstFill = false;
	}

	private void clickAnywhere() {
		_blurAnimations = false;
		_transitionAnimations = false;
		close();
	}

	public override void playOpen() {
		SoundPlayer.PlaySound("missionComplete");
	}

}
