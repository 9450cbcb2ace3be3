/*
 * Builds a browsable encyclopedia of ships, interceptors and capital ship parts inside a modal,
 * with a list tray on the left and a detail tray on the right. Three tabs and six rarity buttons
 * drive refills: tab and filter changes call fillCategory, which rebuilds the left list from the
 * matching table and shows the last listed row in the right tray. Clicking a list entry calls
 * createCategoryInfo to rebuild the right tray for that row. The capital tab has a second level
 * kept in _currentCapitalTab, where -1 shows one entry per part group and 0 to 4 show that group's
 * rows. Stat stars on detail views come from each stat's place between table-wide minimum and
 * maximum values, which prepModal computes before any tab is filled.
 */
using UnityEngine;
using System.Collections.Generic;

public class ModalEncyclopedia : Modal {
	/// <summary>
	/// Opens on the ships tab; prepModal must run first because setTab relies on the tabs, trays
	/// and min/max stats that it fills in.
	/// </summary>
	public ModalEncyclopedia() : base() {
		// Show ship encyclopedia descriptions as default 
		prepModal();
		setTab(_tabs[0]);
	}

	/// <summary>
	/// Opens on the tab for the given type with the given row shown and highlighted; a type other
	/// than "ships" or "interceptors" gets no tab set by this constructor.
	/// </summary>
	public ModalEncyclopedia(Dictionary<string,object> item, string type) : base() {
		// Show ship or interceptor encyclopedia description from shipsTable chicklet
		// that was clicked
		prepModal();
		// setTab runs before createCategoryInfo because setTab refills the list and shows the last
		// row; the later call replaces that detail view with the clicked row.
		if (type == "ships") {
			setTab(_tabs[0]);
			createCategoryInfo(item, "ships");
		} else if (type == "interceptors") {
			setTab(_tabs[1]);
			createCategoryInfo(item, "interceptors");
		}

		// Figure out which chicklet to highlight and subsequent position to move chicklets to
		List<TypeRow<string,object>> ordered_table = TypeSelect.select(type).sort("rarity",false);
		for (int i = 0; i < ordered_table.Count; i++) {
			if (ordered_table[i].getInt("id") == System.Convert.ToInt32(item["id"])) {
				string category = (6-System.Convert.ToInt32(ordered_table[i]["rarity"])).ToString() + (ordered_table.Count - i).ToString();
				highlightCategory(category);
				
				// The scroll distance is one chicklet height per row after the match: with 10 rows
				// and i = 3 it is 240 * 6 = 1440.
				float offset = CHICKLET_SIZE*(ordered_table.Count - i - 1);
				Game.SINGLETON.WaitOneFrame(() => {
					_trayLeft.GetComponentInChildren<UIScrollView>().MoveRelative(new Vector3(0.0f,offset,0.0f));
				});
				break;
			}
		}
	}

///////////////////////////////////////////////////////////////////////////////
// Accessors
///////////////////////////////////////////////////////////////////////////////

	private const int CHICKLET_SIZE = 240;
	private bool _firstFill = true;
	private GameObject _trayLeft;
	private GameObject _trayRight;
	private GameObject _buttonContainer;
	/// <summary>
	/// Background sprite of the highlighted left-tray chicklet, kept so highlightCategory can give
	/// it its grey frame back; setTab clears it.
	/// </summary>
	private GameObject _highlightedCategory;
	/// <summary>
	/// Filled by prepModal in ships, interceptors, capital order; setTab, setFilter,
	/// refreshCurrentTab and convertToStars compare against these three indexes.
	/// </summary>
	private List<GameObject> _tabs = new List<GameObject>();
	/// <summary>
	/// Indexed by filter value: 0 is the cancel button and 1 to 5 are the rarity buttons, matching
	/// the rarity number fillCategory filters on.
	/// </summary>
	private List<GameObject> _rarityButtons = new List<GameObject>();
	private int _chickNum;
	/// <summary>
	/// Row keys of the five stat formulas, in the same order as the pairs getMinMaxStats returns
	/// for ships and interceptors; convertToStars indexes both with the same i.
	/// </summary>
	private string[] STAT_CATEGORIES = new string[]{"damage_func",
													"freq_func", 
													"plating_func", 
													"speed_func",
													"range_func"};
	/// <summary>
	/// Suffixes of the capital_ship_ tables; _currentCapitalTab indexes this array, and the index
	/// also picks description rows, prefabs and atlases.
	/// </summary>
	private string[] CAPITALSHIP_CATEGORIES = new string[]{"weapons", 
														   "plating",
														   "active",
														   "defense",
														   "passives"};

	private GameObject _currentTab; // indicator
	/// <summary>
	/// -1 means the capital tab shows its group list; 0 to 4 index CAPITALSHIP_CATEGORIES. Ships
	/// and interceptors also run with -1, which several helpers branch on.
	/// </summary>
	private int _currentCapitalTab = -1; // indicator
	/// <summary>
	/// Index into _rarityButtons and the rarity used to filter rows; 0 means unfiltered.
	/// </summary>
	private int _currentFilter;
	/// <summary>
	/// Placeholder row for chicklets with no table row behind them: the capital top chicklet, the
	/// group entries and the back button.
	/// </summary>
	private TypeRow<string,object> _empty = new TypeRow<string,object>("id",null);
	/// <summary>
	/// Each holds one [min, max] pair per stat from getMinMaxStats: three pairs for capital
	/// weapons, five for the other two.
	/// </summary>
	private float[][] _shipInfo;
	private float[][] _interceptorInfo;
	private float[][] _capitalWeaponInfo;

///////////////////////////////////////////////////////////////////////////////
// Overrides
///////////////////////////////////////////////////////////////////////////////

	private void prepModal() {
		// createVisual must come first because every lookup below searches _visual.
		createVisual();

		// The server is told the encyclopedia was viewed only when the player's wiki_read stat row
		// is missing or its c value is not positive.
		if (Game.ME["stats"].where("tag", "wiki_read", "=").count <= 0 || Game.ME["stats"].where("tag", "wiki_read", "=").first().getInt("c") <= 0) {
			Game.CONTROLLER.server.ViewEncyclopedia(null);
		}

		_trayLeft = first("sharedTrayV", first("trayLeft", _visual));
		_trayRight = first("sharedTrayV", first("trayRight", _visual));
		_buttonContainer = first("buttons", _visual);

		_tabs.Add(first("sharedTabButtonShips", _visual));
		_tabs.Add(first("sharedTabButtonInterceptors", _visual));
		_tabs.Add(first("sharedTabButtonCapitalShips", _visual));

		// Order matters: the list index equals the filter value that setFilter receives and uses
		// to scale buttons.
		_rarityButtons.Add(first("buttonCancel", first("buttons", _visual)));
		_rarityButtons.Add(first("buttonCommon", first("buttons", _visual)));
		_rarityButtons.Add(first("buttonRare", first("buttons", _visual)));
		_rarityButtons.Add(first("buttonEpic", first("buttons", _visual)));
		_rarityButtons.Add(first("buttonLegendary", first("buttons", _visual)));
		_rarityButtons.Add(first("buttonImmortal", first("buttons", _visual)));

		setButton(delegate() {
			setTab(_tabs[0]);
		}, _visual, "sharedTabButtonShips");

		setButton(delegate() {
			setTab(_tabs[1]);
		}, _visual, "sharedTabButtonInterceptors");

		setButton(delegate() {
			setTab(_tabs[2]);
		}, _visual, "sharedTabButtonCapitalShips");

		setButton(delegate() {
			setFilter(0);
		}, _visual, "buttonCancel");

		setButton(delegate() {
			setFilter(1);
		}, _visual, "buttonCommon");

		setButton(delegate() {
			setFilter(2);
		}, _visual, "buttonRare");

		setButton(delegate() {
			setFilter(3);
		}, _visual, "buttonEpic");

		setButton(delegate() {
			setFilter(4);
		}, _visual, "buttonLegendary");

		setButton(delegate() {
			setFilter(5);
		}, _visual, "buttonImmortal");

		// Get min/max stats for each category
		_shipInfo = getMinMaxStats("ships");
		// These must be set before any setTab call, since detail views run convertToStars against
		// them.
		_interceptorInfo = getMinMaxStats("interceptors");
		_capitalWeaponInfo = getMinMaxStats("capital_ship_weapons");

		// _currentFilter starts at 0, so this call returns at once without filling; the
		// constructors fill through setTab afterwards.
		setFilter(0);
		_firstFill = false;
	}

	public override void open() {
		base.open();
	}

	public override void close() {
		base.close();
	}

///////////////////////////////////////////////////////////////////////////////
// Refresher functions
///////////////////////////////////////////////////////////////////////////////

	private void fill() {
		// Refills the ships list unfiltered while keeping the left tray's scroll position.
		fillCategory(false, 0, "ships");
	}

	/// <summary>
	/// Rebuilds the left tray for a type and rarity filter, then the right tray with a default
	/// detail view. resetPosition applies only to the left tray; the right tray always resets.
	/// Chicklets are named (6 - rarity) followed by their distance from the end of the list, so the
	/// last row always ends in 1; highlightCategory and the constructor rebuild names the same way.
	/// </summary>
	private void fillCategory(bool resetPosition, int rarityFilter, string type) {
		trayClear(_trayLeft, resetPosition);
		trayClear(_trayRight, true);
		// Rarity buttons are shown by default and hidden only on the capital group list below.
		_buttonContainer.SetActive(true);

		List<TypeRow<string,object>> category = new List<TypeRow<string,object>>();
		if (type.Equals("capital")) {
			// Capital views start with a top description chicklet named "0", filled from
			// _currentCapitalTab.
			trayLift(_trayRight);
			tray2CreateChicklet(_empty, "chickletEncyclopediaTop", fillCapitalTopInfo, _trayRight, "0");

			// At the group level the list has one entry per CAPITALSHIP_CATEGORIES item and no
			// rows, so the method returns before the row loop, the highlight and any detail view.
			if (_currentCapitalTab < 0) {
				for (int i = 0; i < CAPITALSHIP_CATEGORIES.Length; i++) {
					System.Action<GameObject, System.Collections.Generic.Dictionary<string, object>> prepare = (s, o) => { fillCategoryChicklet(s, o, type, i); };
					tray2CreateChicklet(_empty, "chickletEncyclopediaCategory", prepare, _trayLeft, "capitalGroup" + i);
				}
				_buttonContainer.SetActive(false);

				trayLift(_trayLeft);
				return;
			} else {
				// Inside a group, rows come from capital_ship_ plus the group suffix, e.g.
				// capital_ship_plating, and a back chicklet named "0" goes first.
				if (rarityFilter > 0) {
					category = TypeSelect.select("capital_ship_" + CAPITALSHIP_CATEGORIES[_currentCapitalTab]).where("rarity",rarityFilter.ToString(),"=").sort("rarity",false);
				} else {
					category = TypeSelect.select("capital_ship_" + CAPITALSHIP_CATEGORIES[_currentCapitalTab]).sort("rarity",false);
				}
				tray2CreateChicklet(_empty, "chickletEncyclopediaCategory", returnButton, _trayLeft, "0");
			}
		} else {
			if (rarityFilter > 0) {
				category = TypeSelect.select(type).where("rarity",rarityFilter.ToString(),"=").sort("rarity",false);
			} else {
				category = TypeSelect.select(type).sort("rarity",false);
			}
		}
		
		// Example: five rows whose rarities in list order are 3, 3, 2, 2, 1 are named 35, 34, 43,
		// 42 and 51.
		for (int i = 0; i < category.Count; i++) {
			System.Action<GameObject, System.Collections.Generic.Dictionary<string, object>> prepare = (s, o) => { fillCategoryChicklet(s, o, type, 0); };
			tray2CreateChicklet(category[i], "chickletEncyclopediaCategory", prepare, _trayLeft, (6-System.Convert.ToInt32(category[i]["rarity"])).ToString() + (category.Count-i).ToString());
		}
		trayLift(_trayLeft);

		fixSubPanels();

		// With no matching rows nothing is highlighted and the right tray keeps only what was
		// built above. Otherwise the last row is shown, and its name ends in 1 because count - i
		// is 1 for it.
		if (category.Count != 0) {
			createCategoryInfo(category[category.Count-1], type);

			string innerName = (6-System.Convert.ToInt32(category[category.Count-1]["rarity"])).ToString() + "1";
			highlightCategory(innerName);
		}
 	}

	/// <summary>
	/// Fills one left-tray chicklet. On the capital group list it labels a group and opens that
	/// group on click; otherwise it shows a row's rarity frame, name and icon, and a click shows
	/// its details and highlights it. capitalCategory is read only on the group list.
	/// </summary>
	private void fillCategoryChicklet(GameObject chicklet, System.Collections.Generic.Dictionary<string, object> row, string type, int capitalCategory = 0) {
		if (type == "capital" && _currentCapitalTab < 0) {
			// Group labels are the suffix with its first letter capitalised, e.g. plating becomes
			// Plating; groups 2 and 3 use localized text instead.
			string name = CAPITALSHIP_CATEGORIES[capitalCategory].Substring(0,1).ToUpper() + CAPITALSHIP_CATEGORIES[capitalCategory].Substring(1);
			if (capitalCategory == 2) {
				name = Stringuistics.get("ModalEncyclopedia","active_offensive");
			} else if (capitalCategory == 3) {
				name = Stringuistics.get("ModalEncyclopedia","active_defensive");
			}

			setText("text", name, chicklet);

			// A group's frame colour comes from its first rarity-2 row; for groups 2 and up the
			// icon comes from that row's ability, since those rows point into the abilities table.
			row = TypeSelect.select("capital_ship_" + CAPITALSHIP_CATEGORIES[capitalCategory]).where("rarity","2","=").first();
			setBackgroundRarity(row, chicklet);
			if (capitalCategory >= 2) {
				row = TypeSelect.select("abilities", row["ability"]);
			}
			setChickletImageHelper(row,chicklet,capitalCategory);

			setButton(delegate() {
				createCapitalChicklets(capitalCategory);
			}, chicklet, "sharedFrame");
		} else {
			setBackgroundRarity(row, chicklet);
			// Only capital groups 2 to 4 show the linked ability's name and icon instead of the
			// row's own; ships and interceptors take the else path because setTab sets
			// _currentCapitalTab to -1.
			if (_currentCapitalTab >= 2) {
				TypeRow<string,object> capitalAbility = TypeSelect.select("abilities", row["ability"]);
				setText("text", capitalAbility["name"], chicklet);
				setChickletImageHelper(capitalAbility,chicklet);
			} else {
				setText("text", row["name"], chicklet);
				setChickletImageHelper(row,chicklet);
			}

			setButton(delegate() {
				createCategoryInfo(row, type);
			}, chicklet, "sharedFrame");

			setButton(delegate() {
				highlightCategory(chicklet.name);
			}, chicklet, "sharedFrame");
		}

		tray2DeclareCollidable(first("sharedTrayV",first("trayLeft",null)), first("sharedFrame",chicklet));
	}

	/// <summary>
	/// The group is stored before fillCategory runs, because fillCategory reads _currentCapitalTab
	/// to pick the table; the scroll position is reset.
	/// </summary>
	private void createCapitalChicklets(int capitalCategory) {
		_currentCapitalTab = capitalCategory;
		fillCategory(true, 0, "capital");
	}

	/// <summary>
	/// Replaces the right tray contents with one detail chicklet for row; any other type string
	/// leaves the tray empty. Capital prefabs are picked by group, e.g.
	/// chickletEncyclopediaBottomWeapons for group 0. The clear removes the top chicklet, so the
	/// bottom prefab fills its own top frame.
	/// </summary>
	private void createCategoryInfo(System.Collections.Generic.Dictionary<string, object> row, string type) {
		trayClear(_trayRight, true);

		if (type.Equals("ships")) {
			tray2CreateChicklet(row, "chickletEncyclopediaShip", fillShipInfo, _trayRight, null);
		} else if (type.Equals("interceptors")) {
			tray2CreateChicklet(row, "chickletEncyclopediaInterceptor", fillInterceptorInfo, _trayRight, null);
		} else if (type.Equals("capital")) {
			string prefabName = "chickletEncyclopediaBottom" + CAPITALSHIP_CATEGORIES[_currentCapitalTab].Substring(0,1).ToUpper() + CAPITALSHIP_CATEGORIES[_currentCapitalTab].Substring(1);
			tray2CreateChicklet(row, prefabName, fillCapitalBottomInfo, _trayRight, "1");
		}
		
		trayLift(_trayRight);
	}

	private void fillShipInfo(GameObject chicklet, System.Collections.Generic.Dictionary<string, object> row) {
		setText("textChickletTitle", row["name"], chicklet);

		setChickletImage(row, chicklet, null, "flat");

		GameObject pictureBox = first("pictureBox", chicklet);
		if (pictureBox) {
			pictureBox.GetComponent<UISprite>().spriteName = TypeSelect.select("rarities", System.Convert.ToInt32(row["rarity"]))["thin"] as string;
		}
		// The base text is keyed by table_name ships and this row's id; ability and escort bonus
		// sentences are appended only when those fields are not "0".
		string desc = TypeSelect.select("encyclopedia_descriptions").where("table_name","ships","=").where("table_id",row["id"].ToString(),"=").first().getString("description");
		if (!row["ability"].Equals("0")) {
			desc += Stringuistics.get("ModalEncyclopedia","active_ability", Functions.abilityDescription(row["ability"], 1));
		}
		if (!row["escort_bonus"].Equals("0")) {
			desc += Stringuistics.get("ModalEncyclopedia","escort_ability", Functions.abilityDescription(row["escort_bonus"], 1));
		}
		setText("textChickletDescription", desc, chicklet);

		// Stars use the ships min/max because _currentTab is the ships tab here.
		setStars(chicklet, row);

		// valueContainer is looked up under blueBoxRight through first with a null root, unlike
		// the title and description above, which use the chicklet.
		GameObject values = first("valueContainer", first("blueBoxRight", null));
		setText("text1", row["max_level"], values);
		setText("text2", row["weaponry"], values);
		setText("text3", row["escorts"], values);
		setText("text4", row["interceptors"], values);
	}

	/// <summary>
	/// Same layout as fillShipInfo without ability text; the two values shown are max upgrade and
	/// count.
	/// </summary>
	private void fillInterceptorInfo(GameObject chicklet, System.Collections.Generic.Dictionary<string, object> row) {
		setText("textChickletTitle", row["name"], chicklet);

		setChickletImage(row, chicklet, null, "flat");

		GameObject pictureBox = first("pictureBox", chicklet);
		if (pictureBox) {
			pictureBox.GetComponent<UISprite>().spriteName = TypeSelect.select("rarities", System.Convert.ToInt32(row["rarity"]))["thin"] as string;
		}
		string desc = TypeSelect.select("encyclopedia_descriptions").where("table_name","interceptors","=").where("table_id",row["id"].ToString(),"=").first().getString("description");
		setText("textChickletDescription", desc, chicklet);

		setStars(chicklet, row);

		GameObject values = first("valueContainer", first("blueBoxRight", null));
		setText("text1", row["max_upgrade"], values);
		setText("text2", row["count"], values);
	}

	private void fillCapitalTopInfo(GameObject chicklet, System.Collections.Generic.Dictionary<string, object> row) {
		// Set description
		string desc = TypeSelect.select("encyclopedia_descriptions").where("table_name","no_table","=").where("table_id",_currentCapitalTab,"=").first().getString("description");
		setText("textChickletDescription", desc, first("topFrame", chicklet));
	}

	/// <summary>
	/// Fills a capital detail chicklet that holds both a top frame and a bottom frame. Each group
	/// branch writes its own texts; groups 2 to 4 then swap row for the linked ability, so the
	/// closing image and title come from the ability.
	/// </summary>
	private void fillCapitalBottomInfo(GameObject chicklet, System.Collections.Generic.Dictionary<string, object> row) {
		fillCapitalTopInfo(chicklet, row);

		GameObject pictureBox = first("pictureBox", first("bottomFrame",chicklet));
		if (pictureBox) {
			pictureBox.GetComponent<UISprite>().spriteName = TypeSelect.select("rarities", System.Convert.ToInt32(row["rarity"]))["thin"] as string;
		}

		// Weapons list every capital_ship_weapon_abilities entry with the row's rarity, then add
		// the encyclopedia flavor text at rarity 4 or above and the description text below that.
		if (_currentCapitalTab == 0) {
			TypeRow<string,object> descriptions = TypeSelect.select("encyclopedia_descriptions").where("table_name","capital_ship_weapons","=").where("table_id",row["id"].ToString(),"=").first();
			string abilities = Stringuistics.get("ModalEncyclopedia","ability_list");

			TypeTable abilities_avail = TypeSelect.select("capital_ship_weapon_abilities").where("rarity",row["rarity"].ToString(),"=");
			if (abilities_avail.getCount() == 0) {
				abilities += Stringuistics.get("ModalEncyclopedia","none_avail") + "\n";
			}
			foreach (TypeRow<string,object> ab in abilities_avail) {
				abilities += "-" + Functions.abilityDescription(ab.getInt("ability"), 1) + "\n";
			}
			abilities += "\n";

			if (System.Convert.ToInt32(row["rarity"]) >= 4) {
				abilities += descriptions.getString("flavor");
			} else {
				abilities += descriptions.getString("description");
			}
			setText("textChickletDescription", abilities, first("bottomFrame",chicklet));

			abilities = row["description"].ToString();
			setText("textChickletFlavour", abilities, first("bottomFrame",chicklet));

			setStars(chicklet, row);
		} else if (_currentCapitalTab == 1) {
			string flavor = TypeSelect.select("encyclopedia_descriptions").where("table_name","capital_ship_plating","=").where("table_id",row["id"].ToString(),"=").first().getString("flavor");
			setText("textChickletDescription", flavor, first("bottomFrame",chicklet));

			string abilities = Stringuistics.get("ModalEncyclopedia","ability_list");
			TypeTable abilities_avail = TypeSelect.select("capital_ship_plating_abilities").where("rarity",row["rarity"].ToString(),"=");
			foreach (TypeRow<string,object> ab in abilities_avail) {
				abilities += "-" + Functions.abilityDescription(ab.getInt("ability"), 1) + "\n";
			}
			if (abilities_avail.getCount() == 0) {
				abilities += Stringuistics.get("ModalEncyclopedia","no_plating_ability");
			}
			setText("textChickletAbilities", abilities, first("bottomFrame",chicklet));
			trayResetPosition(first("traySharedV",first("blueBox2",chicklet)));

			// Stars are hidden from the top down: rarity 3 hides two, star5 and star4, and leaves
			// three.
			int hiddenStars = 5-System.Convert.ToInt32(row["rarity"]);
			for (int i = 0; i < hiddenStars; i++) {
				first("star" + (5-i), first("starContainer", chicklet)).SetActive(false);
			}
		} else if (_currentCapitalTab >= 2) {
			string desc = TypeSelect.select("encyclopedia_descriptions").where("table_name","capital_ship_" + CAPITALSHIP_CATEGORIES[_currentCapitalTab],"=").where("table_id",row["id"].ToString(),"=").first().getString("description");
			desc += "\n\n" + Functions.abilityDescription(System.Convert.ToInt32(row["ability"]), 1);
			setText("textChickletDescription", desc, first("bottomFrame",chicklet));

			if (_currentCapitalTab == 2) {
				desc = Stringuistics.get("ModalEncyclopedia","offensive_ability");
			} else if (_currentCapitalTab == 3) {
				desc = Stringuistics.get("ModalEncyclopedia","defensive_ability");
			} else if (_currentCapitalTab == 4) {
				desc = Stringuistics.get("ModalEncyclopedia","buff_ability");
			}
			setText("textChickletFlavour", desc, first("bottomFrame",chicklet));

			row = TypeSelect.select("abilities", row["ability"]);
		}

		// Groups 0 and 1 draw the row's flat field from Atlas2; for groups 2 to 4 row is now the
		// ability, drawn from the ability icon atlas.
		setChickletImageHelper(row,chicklet);
		setText("textChickletTitle", row["name"], first("bottomFrame",chicklet));
	}

	// While on chicklets display, when "X" is hit, this market is set
	private void returnButton(GameObject chicklet, System.Collections.Generic.Dictionary<string, object> row) {
		GameObject icon = first("icon", chicklet);
		icon.GetComponent<UISprite>().atlas = GameObject.Find("Socket").GetComponent<Socket>().AtlasUI;
		setImage("icon","cancel",chicklet);

		// setTab on the capital tab resets _currentCapitalTab to -1 and rebuilds the group list.
		setButton(delegate() {
			setTab(_tabs[2]);
		}, chicklet, "sharedFrame");
		setText("text","Back", chicklet);
	}

///////////////////////////////////////////////////////////////////////////////
// Helpers
///////////////////////////////////////////////////////////////////////////////

	// Refill the chicklets of the current tab
	private void refreshCurrentTab() {
		// Refills the current tab with no rarity filter and a reset scroll position.
		if (_currentTab == _tabs[0]) {
			fillCategory(true, 0, "ships");
		} else if (_currentTab == _tabs[1]) {
			fillCategory(true, 0, "interceptors");
		} else if (_currentTab == _tabs[2]) {
			fillCategory(true, 0, "capital");
		}
	}
	/// <summary>
	/// The chicklet is found by name in the left tray, so the name must follow the scheme
	/// fillCategory uses; the previous highlight gets its grey frame back first.
	/// </summary>
	private void highlightCategory(string chickletName) {
		if (_highlightedCategory != null) {
			_highlightedCategory.GetComponent<UISprite>().spriteName = "FRAME_THIN_GREY";
		}
		_highlightedCategory = first("background", first(chickletName,first("sharedTrayV",first("trayLeft",null))));
		_highlightedCategory.GetComponent<UISprite>().spriteName = "barBg";
	}

	// Set the chicklet image a row sprite from an atlas and sprite
	private void setChickletImage(System.Collections.Generic.Dictionary<string, object> row, GameObject chicklet, UIAtlas atlas = null, string imageName = "flat") {
		// The sprite name is the string value of row[imageName], looked up in atlas; the atlas
		// defaults to the flats atlas.
		if (atlas == null) {
			atlas = GameObject.Find("Socket").GetComponent<Socket>().AtlasFlats;
		}
		setAtlasAndSprite(atlas, row[imageName].ToString(), first("icon", chicklet), false);
	}

	// Assorted logic to handle messy chicklet setting logic for capital stuff
	private void setChickletImageHelper(System.Collections.Generic.Dictionary<string, object> row, GameObject chicklet, int capitalCategory = -1) {
		// A current capital group or an explicit capitalCategory in 0 to 4 overrides the default
		// flats atlas: 0 and 1 use Atlas2 with the flat field, 2 to 4 use the ability icon atlas
		// with the image field. Example: on the group list _currentCapitalTab is -1, so
		// capitalCategory 3 picks the ability atlas.
		UIAtlas atlas = GameObject.Find("Socket").GetComponent<Socket>().AtlasFlats;
		string imageName = "flat";
		if ((_currentCapitalTab >= 0 && _currentCapitalTab <= 1) || (capitalCategory >= 0 && capitalCategory <= 1)) {
			atlas = GameObject.Find("Socket").GetComponent<Socket>().Atlas2;
		} else if ((_currentCapitalTab >= 2 && _currentCapitalTab <= 4) || (capitalCategory >= 2 && capitalCategory <= 4)) {
			atlas = GameObject.Find("Socket").GetComponent<Socket>().AtlasAbilityIcons;
			imageName = "image";
		}
		setChickletImage(row, chicklet, atlas, imageName);
	}

	// Set the chicklet border given the rarity level
	private void setBackgroundRarity(System.Collections.Generic.Dictionary<string, object> row, GameObject chicklet) {
		// The frame sprite is the thin entry for this rarity in the rarities table; a chicklet
		// with no pictureBox is left unchanged.
		int rarity = System.Convert.ToInt32(row["rarity"]);
		
		GameObject outline = first("sharedFrame", chicklet);
		GameObject pictureBox = first("pictureBox", outline);
		if (pictureBox) {
			pictureBox.GetComponent<UISprite>().spriteName = TypeSelect.select("rarities", System.Convert.ToInt32(rarity))["thin"] as string;
		}
	}

	// Set the currently highlighted tab and refresh what presented chicklets to match
	private void setTab(GameObject newTab) {
		// Filter, capital group and highlight are cleared before the refill, so the capital tab
		// always opens on its group list.
		_currentTab = newTab;

		resetFilter();
		_currentCapitalTab = -1;
		_highlightedCategory = null;
		foreach (GameObject t in _tabs) {
			// The selected tab gets the dark sprite and the others the medium one; every tab's
			// width is reset to 260.
			t.GetComponentInChildren<UIButton>().normalSprite = (t == newTab) ? "tabDarkBlue" : "tabMedBlue";
			t.GetComponentInChildren<UISprite>().width = 260;
		}

		if (_currentTab == _tabs[0]) {
			fillCategory(true, 0, "ships");
		} else if (_currentTab == _tabs[1]) {
			fillCategory(true, 0, "interceptors");
		} else if (_currentTab == _tabs[2]) {
			fillCategory(true, 0, "capital");
		}
	}

	// Set the currently highlighted rarity filter and refresh what presented chicklets to match
	private void setFilter(int newFilter) {
		// Pressing the active filter again toggles back to 0 through a recursive call. Example: at
		// filter 3, pressing 3 restores button 3 to full scale and refills unfiltered. Pressing 0
		// while already at 0 does nothing.
		if (newFilter == _currentFilter && _currentFilter == 0) {
			return;
		} else if (newFilter == _currentFilter) { // Deselect button to go back to default setting
			setFilter(0);
			return;
		}

		// The chosen button shrinks to 0.85 and the previous one goes back to 1; the cancel button
		// at index 0 is never shrunk.
		if (newFilter != 0) {
			_rarityButtons[newFilter].GetComponent<Transform>().localScale = new Vector3 (0.85f, 0.85f, 0.85f);
		}
		_rarityButtons[_currentFilter].GetComponent<Transform>().localScale = new Vector3 (1.00f, 1.00f, 1.00f);
		_currentFilter = newFilter;

		string currentCategory = string.Empty;
		if (_currentTab == _tabs[0]) {
			currentCategory = "ships";
		} else if (_currentTab == _tabs[1]) {
			currentCategory = "interceptors";
		} else if (_currentTab == _tabs[2]) {
			currentCategory = "capital";
		}
		// Keeps the left scroll position while keeping only rows whose rarity equals newFilter.
		fillCategory(false, newFilter, currentCategory);
	}

	// Set the rarity filter back to default
	private void resetFilter() {
		// Only resets state and does not refill, so callers such as setTab fill afterwards.
		_rarityButtons[_currentFilter].GetComponent<Transform>().localScale = new Vector3 (1.00f, 1.00f, 1.00f);
		_currentFilter = 0;
	}

	// Get a list of stats pertaining to one category; ships, interceptors, or cap weapons
	private float[][] getMinMaxStats(string category) {
		List<float> statOne = new List<float>();
		List<float> statTwo = new List<float>();
		List<float> statThree = new List<float>();
		List<float> statFour = new List<float>();
		List<float> statFive = new List<float>();

		TypeTable table = TypeSelect.select(category);
		// After sorting, index upper holds each list's largest value.
		int upper = table.getCount() - 1;
		if (category.Equals("capital_ship_weapons")) {
			foreach (TypeRow<string,object> row in table) {
				// Only the lower bound of a damage_range is used: "40-60" gives 40.
				statOne.Add(System.Convert.ToSingle(row.getString("damage_range").Split('-')[0]));
				statTwo.Add(1/Functions.run(row.getString("freq_func"),1));
				statThree.Add(Functions.run(row.getString("range_func"),1));
			}

			statOne.Sort();
			statTwo.Sort();
			statThree.Sort();

			float[] stats_one = {statOne[0],statOne[upper]};
			float[] stats_two = {statTwo[0],statTwo[upper]};
			float[] stats_three = {statThree[0],statThree[upper]};
			float[][] weaponStats = {stats_one,stats_two,stats_three};
			return weaponStats;
		}
		
		foreach (TypeRow<string,object> row in table) {
			statOne.Add(Functions.run(row.getString("damage_func"),1));
			statTwo.Add(1/Functions.run(row.getString("freq_func"),1));
			statThree.Add(Functions.run(row.getString("plating_func"),1));
			statFour.Add(Functions.run(row.getString("speed_func"),1));
			statFive.Add(Functions.run(row.getString("range_func"),1));
		}

		statOne.Sort();
		statTwo.Sort();
		statThree.Sort();
		statFour.Sort();
		statFive.Sort();
		float[] stats1 = {statOne[0],statOne[upper]};
		float[] stats2 = {statTwo[0],statTwo[upper]};
		float[] stats3 = {statThree[0],statThree[upper]};
		float[] stats4 = {statFour[0],statFour[upper]};
		float[] stats5 = {statFive[0],statFive[upper]};
		float[][] stats = {stats1,stats2,stats3,stats4,stats5};
		return stats;
	}

	// Fill chicklet rarity stars - using the star mapping calc
	private void setStars(GameObject chicklet, System.Collections.Generic.Dictionary<string, object> row) {
		// stars[i] counts half stars to remove from row i+1: whole stars go from star5 downward,
		// and an odd count turns the next star into a half star. Example: 3 hides star5, then
		// 3/2.0 = 1.5 exceeds 1, so star4 becomes a half star.
		int[] stars = convertToStars(row);
		for (int i = 0; i < stars.Length; i++) {
			// The star container is found under blueBoxLeft through first with a null root.
			GameObject child = first("row" + (i+1), first("starContainer", first("blueBoxLeft", null)));
			int j = 0;
			for (; j < stars[i]/2; j++) {
				first("star" + (5-j), child).SetActive(false);
			}
			if (stars[i]/2.0 > stars[i]/2) {
				GameObject star = first("star" + (5-j), child);
				star.GetComponent<UISprite>().spriteName = "starHalf";

				// readjust sprite component dimensions
				star.GetComponent<Transform>().localScale = new Vector3(0.5f,1f);
				Vector3 vPos = star.GetComponent<Transform>().localPosition;
				vPos.Set(vPos.x - 12.2f, vPos.y, vPos.z);
				star.GetComponent<Transform>().localPosition = vPos;
			}
		}
	}

	// Given a row containing stat parameters, return a converted array where
	// each index represents the matching calculated rarity star number
	private int[] convertToStars(System.Collections.Generic.Dictionary<string, object> row) {
		// Each stat's range is cut into eight equal steps, and the result is 8 minus the number of
		// steps the value sits above the minimum, truncated. Example: min 10, max 50 and value 30
		// give step 5, val 4 and result 4, so setStars removes two stars. For a row of the same
		// table, a value at the maximum gives 0 and one at the minimum gives 8.
		int[] ret = new int[5];
		int iters = 5;
		// Capital weapons have only three stat pairs; the remaining entries stay 0, so those star
		// rows hide nothing.
		if (_currentCapitalTab == 0) {
			iters = 3;
		}

		for (int i = 0; i < iters; i++) {
			float max = 0;
			float val = 0;
			if (_currentTab == _tabs[0]) {
				max = (_shipInfo[i][1] - _shipInfo[i][0])/8;
				// Frequency is inverted as in getMinMaxStats, so the value is on the same scale as
				// the stored min and max.
				if (i == 1) {
					val = (1/Functions.run(row[STAT_CATEGORIES[i]],1) - _shipInfo[i][0])/max;
				} else {
					val = (Functions.run(row[STAT_CATEGORIES[i]],1) - _shipInfo[i][0])/max;
				}
			} else if (_currentTab == _tabs[1]) {
				max = (_interceptorInfo[i][1] - _interceptorInfo[i][0])/8;
				if (i == 1) {
					val = (1/Functions.run(row[STAT_CATEGORIES[i]],1) - _interceptorInfo[i][0])/max;
				} else {
					val = (Functions.run(row[STAT_CATEGORIES[i]],1) - _interceptorInfo[i][0])/max;
				}
			} else if (_currentTab == _tabs[2] && _currentCapitalTab == 0) {
				max = (_capitalWeaponInfo[i][1] - _capitalWeaponInfo[i][0])/8;
				if (i == 0) {
					// Uses the same lower-bound parsing as getMinMaxStats.
					val = (System.Convert.ToSingle(row["damage_range"].ToString().Split('-')[0]) - _capitalWeaponInfo[i][0])/max;
				} else if (i == 1) {
					val = (1/Functions.run(row["freq_func"],1) - _capitalWeaponInfo[i][0])/max;
				} else {
					val = (Functions.run(row["range_func"],1) - _capitalWeaponInfo[i][0])/max;
				}
			}
			// When no tab branch matches, val stays 0 and the result is 8.
			ret[i] = (int)(8 - val);
		}

		return ret;
	}
}
