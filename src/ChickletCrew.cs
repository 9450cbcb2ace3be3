/*
 * Builds a battle tray tile for one crew member. With a crew row it loads the active ability,
 * fills icons, level and rarity, and wires taps to the callback with that row. Without one it
 * hides the idle and rarity frames and never wires a tap. The visual's name serves as the tray's
 * sort key, and used() overwrites it before resorting.
 */
using UnityEngine;
using System;

public class ChickletCrew : Chicklet
{
	private ParadigmRow _crew;
	private TypeRow<string,object> _active;
	private int _activeUpgrade;

	private Action<ParadigmRow> _callback;

	private GameObject _highlight;
	private GameObject _frameEmpty;
	private UISprite _redOverlay;

	public ChickletCrew(ParadigmRow crew, Action<ParadigmRow> callback, Tray t) : base("chickletScreenBattleCrew", t){
		_callback = callback;

		_crew = crew;
		_frameEmpty = _visual.transform.Find("frameEmpty").gameObject;
		_redOverlay = _visual.transform.Find("idle/death").GetComponent<UISprite>();
		_highlight = _visual.transform.Find("highlight").gameObject;

		if (_crew != null) {
			_active = TypeSelect.select("abilities", _crew.getInt( "active_ability" ));
			_activeUpgrade = _crew.getInt ("active_ability_upgrade");

			_frameEmpty.SetActive(false);

			// Taps are wired only in fill, so an empty slot never invokes the callback.
			fill ();
		}else{
			// you don't have one, so don't use your ability
			_visual.transform.Find("idle").gameObject.SetActive(false);
			_visual.transform.Find("frameRarity").gameObject.SetActive(false);
			setName();
		}

		_highlight.SetActive(false);
	}

	private void fill() {
		UIEventListener.Get(_visual).onClick += tap;

		setImage("iconCrew", TypeSelect.select("captain_images", _crew.getInt ("image")).getString ("image"));
		setImage("iconCrewAbility", _active.getString("image"));
		_visual.transform.Find("idle/textCrewLevel").GetComponent<UILabel>().text = "Lv. " + _crew.getString("active_ability_upgrade");

		UISprite raritySprite = _visual.transform.Find("frameRarity/backgroundRarity").GetComponent<UISprite>();
		raritySprite.spriteName = "item" + TypeSelect.select("rarities", _crew.getInt("rarity")).getString("name");

		// The red overlay starts hidden; used() later tweens its alpha to 0.5.
		_redOverlay.alpha = 0;

		setName();
	}

	public void used() {
		TweenAlpha.Begin(_redOverlay.gameObject, 0.3f, 0.5f);

		// The name is replaced before resortChicklets, so the tray sees the new key.
		_visual.name = "999";
		tray.resortChicklets ();
	}

	private void tap(GameObject g) {
		_callback(_crew);
	}

	private void setName() {
		// Empty slots get "9999"; otherwise, for example, rarity 3 and level 12 give "7_988".
		_visual.name = (_crew == null)? "9999" : ( (10 - _crew.getInt("rarity")).ToString() + "_" + (1000 - _crew.getInt("level")).ToString() );
	}
}
