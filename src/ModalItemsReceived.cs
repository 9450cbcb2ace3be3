/*
 * Shows the items from a server response, or a single reward dictionary, as chicklets in a shared
 * horizontal tray, and fills each one through populateChicklet based on its "type" field. In
 * reveal mode each chicklet starts behind curtains. Tapping a curtain or the orange button calls
 * reveal, which plays the chicklet's tweens, drops it from _toReveal and may open one oohLala
 * popup for a high-rarity item. When _toReveal empties, the button's label changes to collect-all,
 * and the next press closes the modal. close and baseClose delay the real close until pending
 * reveals have animated and no oohLala popup is still open.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class ModalItemsReceived : Modal 
{
	
	//==================================
	//	Constructor+Init
	//==================================
	
	public ModalItemsReceived(ServerRequest s, bool revealMode = false)
	{
		createVisual();
		// Must be set before any chicklet is created, because initItemChicklet reads it to decide
		// whether the curtains stay.
		_revealMode = revealMode;

		if(_revealMode)
		{
			setRevealButton();
		}

		List<object> drops = null;

		// "drops" takes precedence over "att". With neither key the list is empty, so the header
		// shows 0 items and no chicklets are made.
		if(s.parsed.ContainsKey("drops"))
		{
			drops = s.parsed["drops"] as List<object>;
		}
		else if(s.parsed.ContainsKey("att")) 
		{
			drops = s.parsed["att"] as List<object>;
		}
		else
		{
			drops = new List<object>();
		}

		// Besides the count text, this binds collectAll to the orange button, so the reveal_all
		// label set above and the handler end up on the same button.
		setTopBox(drops.Count);

		for(int i = 0; i < drops.Count; i++) 
		{
			Dictionary<string, object> d = drops[i] as Dictionary<string,object>;
			// initItemChicklet is passed as the callback that fills each new chicklet from its
			// dictionary.
			tray2CreateChicklet(d, "chickletItemReceived", initItemChicklet, first("sharedTrayH"));
		}

	}

	/// <summary>
	/// Single-reward variant. It does not call createVisual or setTopBox, so the orange button gets
	/// its collectAll handler here only in reveal mode.
	/// </summary>
	public ModalItemsReceived(Dictionary<string, object> s, bool revealMode = false) {

		_revealMode = revealMode;
		
		if(_revealMode)
		{
			setRevealButton();
			setButton (collectAll, first("sharedOrangeButton"));
		}

		tray2CreateChicklet(s, "chickletItemReceived", initItemChicklet, first("sharedTrayH"));
		trayFix (first ("grid"));
	}


	//==================================
	//	Methods
	//==================================
	
	public override void playOpen() {
		// Reveal mode plays the itemsReceived sound in place of the base opening behaviour.
		if (_revealMode) {
			SoundPlayer.PlaySound("itemsReceived");
		} else {
			base.playOpen();
		}
	}


	/// <summary>
	/// Only changes the label. The click handler is attached by setTopBox or by the dictionary
	/// constructor.
	/// </summary>
	void setRevealButton()
	{
		GameObject button = first ("sharedOrangeButton");
		setText ("textButtonCollect", Stringuistics.get ("ModalItemsReceived", "reveal_all"), button);
	}


	void initItemChicklet(GameObject c, Dictionary<string,object> j) 
	{
		if(!_revealMode)
		{
			// Without reveal mode the curtains are destroyed, so the item shows at once.
			NGUITools.Destroy (first("curtains", c));
		}
		else
		{
			// The chicklet is queued for reveal, and its curtain becomes a button that reveals
			// only this chicklet.
			_toReveal.Add (c);
			setButton (()=>
			           {
						reveal(c);
			},c,"curtains");
			tray2DeclareCollidable(first("sharedTrayH"), first("curtains", c));
		}
		// The name is a random number from 0 to 4999 and can repeat, but _map is keyed by the
		// GameObject itself, so a repeated name does not affect lookups.
		c.name = UnityEngine.Random.Range (0, 5000).ToString ();

		// reveal reads this entry later to find the item's type and id for the oohLala rarity
		// check.
		_map [c] = j;
		populateChicklet (this,j,c);
	}

	/// <summary>
	/// Static and given the modal, so any Modal can reuse it. Each branch sets the rarity
	/// background, the title, the rarity and subtitle labels, and the icon, and hides "texture"
	/// except for skins. An unrecognised type leaves the chicklet untouched.
	/// </summary>
	public static void populateChicklet(Modal m, Dictionary<string,object> j, GameObject c) 
	{
		string t = Convert.ToString(j["type"]);
		if (t == "ship") 
		{
			// "id" is an instance id in the player's ships. type() gives the definition row that
			// supplies rarity, name and the flat image.
			ParadigmRow ship = Game.ME["ships"][Convert.ToInt32(j["id"])];
			m.setRarity ("background", ship.type()["rarity"], c, true);
			m.setText ("textChickletTitle", ship.type()["name"], c);
			m.setText ("textChickletRarity", TypeSelect.select ("rarities", Convert.ToInt32 (ship.type()["rarity"]))["name"], c);
			m.setText ("textChickletSubtitle", "Ship", c);
			m.setButton (()=>{
				Game.CONTROLLER.modalLauncher.viewShip(ship.type());
			},c,"button");
			m.setImage("icon", ship.type()["flat"] as string, c);
			m.first("texture", c).SetActive(false);

		}
		else if (t == "int") 
		{
			ParadigmRow interceptor = Game.ME["interceptors"][Convert.ToInt32(j["id"])];
			m.setRarity ("background", interceptor.type()["rarity"], c, true);
			m.setText ("textChickletTitle", interceptor.type()["name"], c);
			m.setText ("textChickletRarity", TypeSelect.select ("rarities", Convert.ToInt32 (interceptor.type()["rarity"]))["name"], c);
			m.setText ("textChickletSubtitle", "Interceptor", c);
			m.setButton (()=>{
				Game.CONTROLLER.modalLauncher.viewInterceptor(interceptor.type());
			},c,"button");

			m.setImage("icon", interceptor.type()["flat"] as string, c);
			m.first("texture", c).SetActive(false);
		}
		else if (t == "xpcard") 
		{
			// XP cards use "typeid" to reach the definition row directly. The rarity name is
			// resolved through the rarities table.
			string rarityName = TypeSelect.select("rarities", TypeSelect.select("xp_cards", Convert.ToInt32(j["typeid"])).getString("rarity")).getString("name");
			m.setRarity ("background", TypeSelect.select("xp_cards", Convert.ToInt32(j["typeid"]))["rarity"], c, true);
			m.setText ("textChickletTitle", TypeSelect.select("xp_cards", Convert.ToInt32(j["typeid"]))["name"] + " XP Card", c);
			m.setText ("textChickletRarity", rarityName, c);
			m.first("textChickletSubtitle", c).SetActive(false);		
			m.first("sharedGreyButton", c).SetActive(false);		
			m.setImage("icon", TypeSelect.select ("xp_cards", j["typeid"])["flat"] as string, c);
			m.first("texture", c).SetActive(false);
		}
		else if (t == "badge") 
		{
			// The badge's typeid serves both as the rarity level and as the key into rarities.
			m.setRarity ("background", Convert.ToInt32 (j["typeid"]), c, true);
			m.setText ("textChickletTitle", TypeSelect.select ("captain_badges", Convert.ToInt32 (j["typeid"]))["name"], c);
			m.setText ("textChickletRarity", TypeSelect.select ("rarities", Convert.ToInt32 (j["typeid"]))["name"], c);
			m.first("textChickletSubtitle", c).SetActive(false);		
			m.first("sharedGreyButton", c).SetActive(false);		
			m.setImage("icon", TypeSelect.select("captain_badges", j["typeid"])["flat"] as string, c);
			m.first("texture", c).SetActive(false);
		}
		else if (t == "currency") 
		{
			// Currencies default to rarity 1 when the drop carries no "rarity" key.
			int rarity = 1;

			if(j.ContainsKey("rarity"))
			{
				rarity = Convert.ToInt32(j["rarity"]);
			}

			m.setRarity ("background", rarity, c, true);
			m.setText ("textChickletTitle", m.currencyName(j["typeid"]), c);
			m.first("textChickletRarity", c).SetActive(false);		
			m.setText ("textChickletSubtitle", "x "+Convert.ToString(j["amount"]), c);
			m.first("sharedGreyButton", c).SetActive(false);
			// Prestige Token sprites live in the second atlas and every other currency in the UI
			// atlas. The atlas is set before setImage picks the sprite.
			m.first("icon", c).GetComponent<UISprite>().atlas = (m.currencyName(j["typeid"]) == "Prestige Token") ? m.getAtlas2() : m.getUIAtlas();

			m.setImage("icon", TypeSelect.select ("currencies", j["typeid"])["icon"] as string, c);
			m.first("texture", c).SetActive(false);

		}
		else if(t == "capital_ship_active" || t == "capital_ship_passives" || t == "capital_ship_defense")
		{
			// Two lookups: the instance id leads to the player's component row, whose "type"
			// selects the definition in the table named by t. Title and icon come from the
			// definition's linked ability.
			int capitalComponentId = Convert.ToInt32 (j["id"]);
			TypeRow<string,object> capitalComponent = TypeSelect.select (t, Game.ME[t][capitalComponentId].getInt("type"));

			m.setRarity ("background", capitalComponent.getInt("rarity"), c, true);
			m.setText ("textChickletTitle", TypeSelect.select ("abilities", capitalComponent.getInt("ability")).getString("name"), c);
			m.first("textChickletRarity", c).SetActive(false);	
			m.first("textChickletSubtitle", c).SetActive(false);	
			m.first("sharedGreyButton", c).SetActive(false);

			m.first("icon", c).GetComponent<UISprite>().atlas = m.getAbilityAtlas();
			m.setImage("icon", TypeSelect.select ("abilities", capitalComponent.getInt("ability")).getString("image", false), c);
			m.first("texture", c).SetActive(false);
		}
		else if(t == "capital_ship_weapons")
		{
			// Weapons, like plating below, take their name and flat image from the component
			// definition itself, drawn from the second atlas.
			int capitalComponentId = Convert.ToInt32 (j["id"]);
			TypeRow<string,object> capitalComponent = TypeSelect.select (t, Game.ME[t][capitalComponentId].getInt("type"));
			
			m.setRarity ("background", capitalComponent.getInt("rarity"), c, true);
			m.setText ("textChickletTitle", capitalComponent.getString("name"), c);
			m.first("textChickletRarity", c).SetActive(false);	
			m.first("textChickletSubtitle", c).SetActive(false);	
			m.first("sharedGreyButton", c).SetActive(false);
			
			m.first("icon", c).GetComponent<UISprite>().atlas = m.getAtlas2();
			m.setImage("icon", capitalComponent.getString("flat", false), c);
			m.first("texture", c).SetActive(false);
		}
		else if(t == "capital_ship_plating")
		{
			int capitalComponentId = Convert.ToInt32 (j["id"]);
			TypeRow<string,object> capitalComponent = TypeSelect.select (t, Game.ME[t][capitalComponentId].getInt("type"));
			
			m.setRarity ("background", capitalComponent.getInt("rarity"), c, true);
			m.setText ("textChickletTitle", capitalComponent.getString("name"), c);
			m.first("textChickletRarity", c).SetActive(false);	
			m.first("textChickletSubtitle", c).SetActive(false);	
			m.first("sharedGreyButton", c).SetActive(false);
			
			m.first("icon", c).GetComponent<UISprite>().atlas = m.getAtlas2();
			m.setImage("icon", capitalComponent.getString("flat", false), c);
			m.first("texture", c).SetActive(false);
		}




		else if(t == "crew")
		{
			// Crew data comes from the player's own crew row. The title is fixed text, the
			// subtitle holds the crew name, and the portrait comes from captain_images.
			int myCrewId = Convert.ToInt32(j["id"]);
			ParadigmRow row = Game.ME[t][myCrewId];
			string crewName = (string)row.getString("name");
			int crewImageId = (int)row.getInt("image");
			int rarity = (int)row.getInt("rarity");

			m.setRarity ("background", rarity, c, true);
			m.setText ("textChickletTitle", "Crew Member", c);
			m.first("textChickletRarity", c).SetActive(false);	
			m.setText ("textChickletSubtitle", crewName, c);
			m.first("sharedGreyButton", c).SetActive(false);


			m.first("icon", c).GetComponent<UISprite>().atlas = m.getCrewAtlas();
			m.setImage("icon", TypeSelect.select ("captain_images", crewImageId).getString ("image", false), c);			
			m.first("texture", c).SetActive(false);
		}
		else if(t == "title" || t == "titles")
		{			
			// Titles always use rarity 5 and the crown sprite.
			m.setRarity ("background", 5, c, true);
			m.setText ("textChickletTitle", TypeSelect.select("titles", Convert.ToInt32(j["typeid"]))["name"], c);
			m.setText ("textChickletRarity", "Title", c);
			m.first("textChickletSubtitle", c).SetActive(false);		
			m.first("sharedGreyButton", c).SetActive(false);
			m.first("icon", c).GetComponent<UISprite>().atlas = m.getUIAtlas();

			m.setImage("icon", "crown", c);
			m.first("texture", c).SetActive(false);
		}
		else if(t == "skin" || t == "skins")
		{
			// Skins hide the sprite icon and instead load a texture from a bundle, keyed by the
			// skin's name and version.
			TypeRow<string,object> skinInfo = TypeSelect.select("skins", Convert.ToInt32(j["typeid"]));

			m.setRarity ("background", 5, c, true);
			m.setText ("textChickletTitle", skinInfo["name"], c);
			m.setText ("textChickletRarity", "Skin", c);
			m.first("textChickletSubtitle", c).SetActive(false);		
			m.first("sharedGreyButton", c).SetActive(false);
			m.first("icon", c).SetActive(false);

			UITexture skinTexture = m.first("texture", c).GetComponent<UITexture>();
			SkinLoader.LoadTextureFromBundle(skinInfo.getString("skin"), skinInfo.getInt("version"), skinTexture);
		}
	}

	void reveal(GameObject c, bool oohlala = true)
	{
		// This guard makes repeat calls harmless, such as a curtain tapped after collectAll has
		// already revealed it.
		if(!_toReveal.Contains(c))
		{
			return;
		}

		SoundPlayer.PlaySound("curtainOpen");

		_toReveal.Remove (c);
		
		UITweener[] tweens = c.GetComponentsInChildren<UITweener>();
		
		foreach(UITweener tw in tweens) {
			tw.enabled = true;
		}
		
		// Disabling the curtain's collider stops it catching taps once it has opened.
		first("curtains", c).GetComponentInChildren<BoxCollider>().enabled = false;
		

		// After the last reveal the label becomes collect_all, and the next press of collectAll
		// closes the modal.
		if (_toReveal.Count == 0) {
			GameObject button = first ("sharedOrangeButton");
			setText ("textButtonCollect", Stringuistics.get ("ModalItemsReceived", "collect_all"), button);
		}

		// At most one popup per modal, for the first revealed ship, interceptor, XP card or badge
		// with rarity 4 or more. For example, a rarity-3 ship triggers nothing, a later rarity-4
		// interceptor opens the popup, and any item after that is skipped.
		if (oohlala && !_doneOohLala) 
		{
			Dictionary<string,object> j = _map[c] as Dictionary<string,object>;
			string t = Convert.ToString(j["type"]);
			
			if (t == "int" || t == "ship") {
				
				string type = (t == "int") ? "interceptors" : "ships";
				ParadigmRow row = Game.ME[type][Convert.ToInt32(j["id"])];
				
				int rarity = Convert.ToInt32(row.type()["rarity"]);
				
				if (rarity >= 4) {
					_doneOohLala = true;
					// Subscribing to CLOSE clears _oohLalaOpen, so baseClose can stop waiting.
					ModalOohLala m = Game.CONTROLLER.modalLauncher.oohLala(row, ModalOohLala.ShowType.Standard);
					m.CLOSE += ohhLaLaClosed;
					_oohLalaOpen = true;
				}
				
			} else if (t == "xpcard" || t == "badge") {
				
				string type = (t == "xpcard") ? "xp_cards" : "captain_badges";
				var row = TypeSelect.select (type, j["typeid"]);
				
				int rarity = Convert.ToInt32(row["rarity"]);
				
				if (rarity >= 4) {
					_doneOohLala = true;
					var m = Game.CONTROLLER.modalLauncher.oohLala (row);
					m.CLOSE += ohhLaLaClosed;
					_oohLalaOpen = true;
				}
			}
		}
	}

	void ohhLaLaClosed(object sender, System.EventArgs e)
	{
		_oohLalaOpen = false;
	}
	
	/// <summary>
	/// The first press reveals everything. A press with nothing left to reveal closes the modal.
	/// </summary>
	void collectAll()
	{
		if (_toReveal.Count > 0) {

			// reveal removes entries from _toReveal, so the loop goes over a copy. Changing a List
			// while enumerating it throws.
			List<GameObject> myCopy = new List<GameObject>();

			foreach(GameObject g in _toReveal)
			{
				myCopy.Add (g);
			}

			foreach(GameObject g in myCopy)
			{
				reveal(g);
			}
		} else {
			baseClose();
		}
	}
	
	private void setTopBox(int numItems) {
		// The item count is passed as the single argument of the localised string.
		setText ("textModalRecieved", Stringuistics.get ("ModalItemsReceived", "total_items_received", new string[] { Convert.ToString (numItems) }));
		setButton (collectAll, first("sharedOrangeButton"));
	}
	
	public override void close()
	{
		// _closing is never reset, so once closing has started, further close calls do nothing.
		if(_closing)
		{
			return;
		}

		_closing = true;

		// Pending items are revealed first, and the close waits one second so the curtain tweens
		// can play.
		if (_toReveal.Count > 0) {
			collectAll();

			Game.SINGLETON.DelayedCallback(()=>{
				baseClose();
			}, 1f);
		} else {
			baseClose();
		}
	}

	void baseClose()
	{

		// While a popup is open this re-checks every 0.1 seconds through a delayed callback
		// instead of closing beneath it.
		if(_oohLalaOpen)
		{
			Game.SINGLETON.DelayedCallback(()=>{ baseClose(); }, 0.1f);
		}
		else
		{
			base.close();
		}
	}

	//==================================
	//	Members
	//==================================
	
	private bool _revealMode;
	private bool _doneOohLala;
	private bool _oohLalaOpen;
	private bool _closing;
	private List<GameObject> _toReveal = new List<GameObject>();
	private Dictionary<GameObject,object> _map = new Dictionary<GameObject, object>();
}
