/*
 * Places an alliance module on the area grid from its placement row and looks up its module type.
 * Start then creates helper objects depending on whether the module is built (row set), whether it
 * extracts resources, and its type id. Destruction disposes the created production, schematics and
 * shipyard helpers. The message methods manage a single text indicator.
 */
using UnityEngine;

public class BaseAllianceModule : BaseItem {

	public TypeRow<string, object> placementType;
	public ParadigmRow row;

	public TypeRow<string, object> allianceModuleType;

	AllianceModuleSchematics _schematics;
	GameObject _message;
	ShipyardIndicator _shipyardIndicator;
	AllianceResourceProduction _production;
	AllianceModuleNotConstructed _notConstructed;
	
	public BaseAllianceModule() : base() { }
	
	void Start() {
		allianceModuleType = TypeSelect.select("alliance_modules", placementType.getInt("type_id"));
		// Converts grid x/z from the placement row to world space, with the grid y fixed at 0.
		gameObject.transform.position = Game.CONTROLLER.context.getModule<BaseArea>().gridToSpace(new Vector3(placementType.getInt("x"), 0, placementType.getInt("z")));

		// A null row marks a module that is not constructed.
		if (row == null) {
			_notConstructed = new AllianceModuleNotConstructed(this);
		}
		
		// We have resource extraction
		if (allianceModuleType.getInt("extracts") != 0 && row != null) {
			_production = new AllianceResourceProduction(this);
		}
		
		if (allianceModuleType.getInt("id") == 4) {
			_schematics = new AllianceModuleSchematics(this);
		} 
		
		if (allianceModuleType.getInt("id") == 7 && row != null && row.getInt("upgrade") >= 1) {
			_shipyardIndicator = new ShipyardIndicator(this);
		}
	}

	/// <summary>
	/// Base cleanup runs first; each helper is disposed and cleared only if it was created.
	/// </summary>
	protected override void OnDestroyCalled() {
		base.OnDestroyCalled();
		
		
		if (_production != null) { _production.dispose(); _production = null; }
		if (_schematics != null) { _schematics.dispose(); _schematics = null; }
		if (_shipyardIndicator != null) { _shipyardIndicator.dispose(); _shipyardIndicator = null; }
	}
	
	public AllianceResourceProduction production {
		get { return _production; }
	}
	
	public void hideMessage() {
		if (_message != null) {
			Destroy(_message);
			_message = null;
		}
	}
	
	/// <summary>
	/// Creates the indicator only once, so later calls return the existing one and ignore the new
	/// text.
	/// </summary>
	public GameObject showMessage(string s) {
		if (_message == null) {
			_message = ResourceIndicator.CreateTextIndicator(s, gameObject);
		}
		
		return _message;
	}
}
