/*
 * Lists every row of "rift_regions" as a selectable entry. The entry whose "keycode" matches the
 * saved "riftRegion" preference, default 1, keeps its check icon. Tapping an entry stores that
 * keycode, runs the optional callback and closes the modal. Closing saves the server-backed
 * preferences, so the choice persists.
 */
using UnityEngine;
using System;

public class ModalRiftRegion : Modal 
{
	private TypeTable _regionTable;
	private TrayRegion _trayRegions;
	private Action _callback;
	private bool _firstFill = true;
	
	public ModalRiftRegion(Action callback)
	{
		_callback = callback;
		createVisual ();
		fill ();
	}
	
	private void fill()
	{
		if(_firstFill)
		{
			// The table must be loaded before the tray is created, because the tray's constructor
			// fills immediately and reads _regionTable.
			_regionTable = TypeSelect.select("rift_regions");
			_trayRegions = new TrayRegion(first("regions"), this);
		}
		_firstFill = false;
	}
	public override void close()
	{
		base.close ();
		// Saving after every close persists a region change made from any entry.
		ServerBackedPlayerPrefs.Save ();
	}

	private class TrayRegion : Tray
	{
		public TrayRegion(GameObject tray, Modal m) : base(tray, m)
		{
			fill ();
		}
		
		public override void fill()
		{
			base.fill();
			clear();
			// Rows are fetched by string id "1" through the row count. With 3 rows it asks for
			// "1", "2" and "3", so ids are expected to run from 1 with no gaps.
			for (int idx = 0; idx < ((ModalRiftRegion)ans)._regionTable.getCount (); idx ++) 
			{
				TypeRow<string,object> regionRow = ((ModalRiftRegion)ans)._regionTable.row((idx + 1) + string.Empty);
				addChicklet(new ChickletRegionSelect(regionRow, this));
			}
			afterFill();
		}
	}
	
	private class ChickletRegionSelect : Chicklet
	{
		private TypeRow<string,object> _regionRow;
		
		public ChickletRegionSelect(TypeRow<string, object> regionRow, Tray t) : base("chickletModalRegionSelect", t)
		{
			_regionRow = regionRow;
			fill();
		}
		private void fill()
		{
			// The check icon stays only on the matching entry; all other entries hide theirs.
			if (ServerBackedPlayerPrefs.GetInt ("riftRegion", 1) != _regionRow.getInt ("keycode"))
				NGUITools.SetActive (first ("iconCheck"), false);

			first("textRegionName").GetComponent<UILabel>().text = _regionRow.getString("name");
			setButton(changeRegion, _visual, "background");
		}

		private void changeRegion()
		{
			ServerBackedPlayerPrefs.SetInt ("riftRegion", _regionRow.getInt("keycode"));
			// The callback is optional; a null callback is skipped and the modal still closes.
			if (((ModalRiftRegion)((TrayRegion)_tray).modal)._callback != null)
			{
				((ModalRiftRegion)((TrayRegion)_tray).modal)._callback();
			}
			((ModalRiftRegion)((TrayRegion)_tray).modal).close ();
		}
	}
}
