/*
 * Lists the upgrade filter options that fit a row set as tappable entries and reports the chosen
 * one back through a callback. loadOptions fills two parallel lists, options and their localized
 * labels, so index i of one matches index i of the other. The tray builds one entry per option;
 * each entry marks itself against the current option, and tapping one stores it, calls the
 * callback and closes the popup.
 */
using System.Collections.Generic;
using UnityEngine;

public class ModalInventoryFilter : Modal {
	System.Action<ModalInventoryUpgradeSettings.Option, string> _selectCallback;
	
	bool _firstFill = true;

	string _rowset;
    public int translator = 0;

	TrayFilter _trayFilter;
	ModalInventoryUpgradeSettings.Option _optionSet;

    private List<ModalInventoryUpgradeSettings.Option> _options = new List<ModalInventoryUpgradeSettings.Option>();
    private List<string> _optionTranslations = new List<string>();

    /// <summary>
    /// loadOptions and the stored option must be in place before createVisual and fill, since
    /// building the tray reads both lists and each entry compares against _optionSet.
    /// </summary>
    public ModalInventoryFilter( string rowset, System.Action<ModalInventoryUpgradeSettings.Option, string> inventoryCallback, ModalInventoryUpgradeSettings.Option optionSet) {
        _rowset = rowset;
        loadOptions();
        _selectCallback = inventoryCallback;
        _optionSet = optionSet;
        createVisual();
        fill();
    }

    private void loadOptions()
    {
        // Every row set gets all items and xp cards; ships, capital_ships and crew each add two
        // more, and any other name gets only these two.
        _options.Add(ModalInventoryUpgradeSettings.Option.all_items);
        _optionTranslations.Add(Stringuistics.get("ModalInventoryFilter", "all_items"));
        _options.Add(ModalInventoryUpgradeSettings.Option.xp_cards);
        _optionTranslations.Add(Stringuistics.get("ModalInventoryFilter", "xp_cards"));
        if (_rowset == "ships")
        {
            _options.Add(ModalInventoryUpgradeSettings.Option.ships);
            _optionTranslations.Add(Stringuistics.get("ModalInventoryFilter", "ships"));
            _options.Add(ModalInventoryUpgradeSettings.Option.interceptors);
            _optionTranslations.Add(Stringuistics.get("ModalInventoryFilter", "interceptors"));
        }
        if (_rowset == "capital_ships")
        {
            _options.Add(ModalInventoryUpgradeSettings.Option.decod_schem);
            _optionTranslations.Add(Stringuistics.get("ModalInventoryFilter", "decoded_schematics"));
            _options.Add(ModalInventoryUpgradeSettings.Option.schem);
            _optionTranslations.Add(Stringuistics.get("ModalInventoryFilter", "schematics"));
        }
        if (_rowset == "crew")
        {
            _options.Add(ModalInventoryUpgradeSettings.Option.crew_badges);
            _optionTranslations.Add(Stringuistics.get("ModalInventoryFilter", "crew_badges"));
            _options.Add(ModalInventoryUpgradeSettings.Option.crew_member);
            _optionTranslations.Add(Stringuistics.get("ModalInventoryFilter", "crew_member"));
        }
    }

	void fill(){
		// The tray is created only once; its constructor fills it.
		if (_firstFill) {
			_trayFilter = new TrayFilter(first("filter"), this);
		}


		_firstFill = false;
	}



	class TrayFilter:Tray{
		public TrayFilter(GameObject tray, Modal m):base(tray, m){
            fill();
        }
		
		public override void fill(){
			base.fill();
			clear();
			// Walks the option list by index and pairs each option with the label at the same
			// index.
			for(int i = 0; i < (ans as ModalInventoryFilter)._options.Count; i++){
                addChicklet(new ChickletFilter((ans as ModalInventoryFilter)._options[i], (ans as ModalInventoryFilter)._optionTranslations[i], this));
            }
			afterFill();
		}
	}
	
	class ChickletFilter:Chicklet{
		ModalInventoryUpgradeSettings.Option _option;
        string _optionTranslation;
		
		public ChickletFilter(ModalInventoryUpgradeSettings.Option option, string optionTranslation, Tray t):base("chickletInventoryFilter", t){
			_optionTranslation = optionTranslation;
			_option = option;

            fill();
		}
		
		void fill(){
			// The check icon stays on only for the entry matching the currently set option.
			if (((_tray as TrayFilter).modal as ModalInventoryFilter)._optionSet != _option) {
				NGUITools.SetActive(first("iconCheck"), false);
			}
			
			(first("textFilterName").GetComponent<UILabel>()).text = _optionTranslation;
			setButton(changeFilter, _visual, "background");
		}
		
		void changeFilter(){
			((_tray as TrayFilter).modal as ModalInventoryFilter)._optionSet = _option;
			// The callback is optional; the option is stored and the popup closes either way.
			if(((_tray as TrayFilter).modal as ModalInventoryFilter)._selectCallback != null){
                ((_tray as TrayFilter).modal as ModalInventoryFilter)._selectCallback(_option, _optionTranslation);
			}
			((_tray as TrayFilter).modal as ModalInventoryFilter).close();
		}
	}
}
