/*
 * Manages a scrollable tray of Chicklet items laid out by a UIGrid or, when the grid child has
 * none, a UITable. addChicklet reparents each item's visual under the layout, grows the grid cells
 * to fit, and sets the depths of nested panels. clear and dispose release the items. Subclasses
 * fill the tray through the virtual fill, and once dispose sets _disposed, several methods return
 * early.
 */
using UnityEngine;
using System.Collections.Generic;	
using System;

public class Tray
{
	protected GameObject _tray;
	protected enum Behaviour{Grid, Table};
	protected List<Chicklet> _chicklets = new List<Chicklet>();
	protected Modal ans;
	protected bool _fastTray;

	private bool _disposed;
	private UIGrid _grid;
	private UITable _table;
	private UIWidgetContainer _container;
	protected Behaviour _behaviour;

	public Tray(GameObject tray, Modal modal)
	{
		_tray = tray;
		ans = modal;

		// Both layouts are looked up on the child named grid, and _container points at whichever
		// one exists.
		_grid = _tray.transform.Find("grid").GetComponent<UIGrid>();
		_container = _grid;

		if(_grid == null)
		{
			_behaviour = Behaviour.Table;
			_table = _tray.transform.Find("grid").GetComponent<UITable>();
			_container = _table;
		}
	}

	public void addChicklet(Chicklet c)
	{
		if(_disposed) return;

		_chicklets.Add(c);

		NGUITools.BringForward(c.visual);
				
		c.visual.transform.SetParent(_container.transform, false);

		NGUITools.MarkParentAsChanged(c.visual);
		
		Bounds meas = NGUIMath.CalculateRelativeWidgetBounds(c.visual.transform);

		// Grid cells grow to the largest item seen and never shrink; e.g. items 100 and 120 wide
		// leave cellWidth at 120.
		if(_behaviour == Behaviour.Grid)
		{
			_grid.repositionNow = true;
			_grid.cellWidth = Math.Max(_grid.cellWidth, meas.size.x);
			_grid.cellHeight = Math.Max(_grid.cellHeight, meas.size.y);
		}
		else
		{
			_table.repositionNow = true;
		}

		UIWidget w = c.visual.GetComponent<UIWidget>();
		
		if(w != null)
		{
			// The item's root widget is resized to its measured content bounds.
			w.width = (int)meas.size.x;
			w.height = (int)meas.size.y;
		}

		fixSubPanels(c);
	}

	public void fixSubPanels(Chicklet c)
	{
		UIPanel[] panels = c.visual.GetComponentsInChildren<UIPanel>();

		for(int i = 0; i < panels.Length; i++)
		{
			UIPanel p = panels[i];
			
			// Each nested panel gets the tray panel's depth plus its index, so the panels inside
			// an item draw above the tray in order.
			p.depth = _tray.GetComponent<UIPanel>().depth + i;
		}
	}

	public void afterFill()
	{
		if(_disposed || visual == null || visual.GetComponentInChildren<UIScrollView>() == null) return;
		visual.GetComponentInChildren<UIScrollView>().ResetPosition();
		Game.SINGLETON.WaitOneFrame(() => {
			NGUITools.BringForward(visual.transform.Find("grid").gameObject);
		});
	}

	public virtual void fill()
	{
		//nothing in base
	}

	public virtual void clear()
	{
		if(_disposed) return;

		foreach(Chicklet c in _chicklets)
		{
			c.dispose();
		}

		_chicklets.Clear();
	}

	public virtual void dispose()
	{
		// Items are cleared before the fields are nulled, because clear needs _chicklets;
		// afterwards _disposed makes the guarded calls return early.
		clear();

		_tray = null;
		ans = null;
		_grid = null;
		_table = null;
		_container = null;
		_chicklets = null;

		_disposed = true;
	}

	public void removeChicklet(Chicklet c)
	{
		// Only the grid is told to drop the child; in table mode the item is just removed from the
		// list and disposed.
		if(_behaviour == Behaviour.Grid)
		{
			_grid.RemoveChild(c.visual.transform);
		}
		
		_chicklets.Remove(c);
		c.dispose();
	}

	public Modal modal
	{
		get
		{
			return ans;
		}
	}

	public GameObject visual
	{
		get
		{
			return _tray;
		}
	}

	public void declareCollidable(GameObject collidable)
	{
		if(_disposed || collidable.GetComponentInChildren<BoxCollider>() == null) return;

		collidable = collidable.GetComponentInChildren<BoxCollider>().gameObject;

		UIDragScrollView dsv = collidable.AddComponent<UIDragScrollView>();
		dsv.mSnapTray = _tray;
	}

	public void resetScroll()
	{
		_tray.GetComponent<UIScrollView>().ResetPosition();
	}

	public void scrollTo(Chicklet c)
	{
		Action move = () => {
			if(c != null)
			{
				Bounds meas = NGUIMath.CalculateRelativeWidgetBounds(_tray.transform.parent, c.visual.transform);

				// Only a negative center y causes a move, and it is negated; e.g. -200 moves the
				// view by 200 on y, while a positive center gives 0.
				float cposy = Math.Min(0f, meas.center.y);
				cposy *= -1;
				_tray.GetComponent<UIScrollView>().MoveRelative(new Vector3(0f,cposy,0f));
			}
		};

		Game.SINGLETON.WaitOneFrame(move);
	}

	public void scrollTo(int i)
	{
		scrollTo(_chicklets[i]);
	}

	public void resortChicklets()
	{
		if(_behaviour == Behaviour.Grid)
		{
			_grid.Reposition();
		}
		else
		{
			_table.Reposition();
		}
	}

	public Chicklet getChicklet(int i)
	{
		return _chicklets[i];
	}

	public int count
	{
		get
		{
			return _chicklets.Count;
		}
	}
}
