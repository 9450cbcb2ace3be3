using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Buckets items by their x/z position into a cols by rows grid over the bounds (items outside fall in the edge cells),
/// so the items nearest a point are found by looking at the cells around it only.
/// </summary>
public class SpatialHashGrid
{
	/// <summary>
	/// An item's handle: the cell it is stored in and the point it was at.
	/// </summary>
	public class GridPosition
	{
		public int x;
		public int y;
		public Vector2 point;
	}

	private Rect _bounds;
	private int _cols;
	private int _rows;
	private List<BaseItem>[,] _cells;

	public SpatialHashGrid(Rect bounds, int cols, int rows)
	{
		_bounds = bounds;
		_cols = cols;
		_rows = rows;
		_cells = new List<BaseItem>[cols, rows];
		for (int x = 0; x < cols; x++)
			for (int y = 0; y < rows; y++)
				_cells[x, y] = new List<BaseItem>();
	}

	public GridPosition add(BaseItem item)
	{
		GridPosition p = new GridPosition();
		place(p, item.GetPosition());
		_cells[p.x, p.y].Add(item);
		return p;
	}

	public void remove(BaseItem item, GridPosition p)
	{
		_cells[p.x, p.y].Remove(item);
	}

	/// <summary>
	/// Moves the item to the cell of its current position.
	/// </summary>
	public void updateItem(BaseItem item, GridPosition p)
	{
		int x = p.x, y = p.y;
		place(p, item.GetPosition());
		if (x != p.x || y != p.y)
		{
			_cells[x, y].Remove(item);
			_cells[p.x, p.y].Add(item);
		}
	}

	/// <summary>
	/// The items (that pass the filter) of the first ring of cells around the point that holds any, and of the ring
	/// beyond it (an item there can be nearer than one in a corner of the first), nearest first. Empty without a point.
	/// </summary>
	public List<BaseItem> closestItemsFromPoint(GridPosition p, Func<BaseItem, bool> filter = null)
	{
		List<BaseItem> found = new List<BaseItem>();
		if (p == null) return found;
		int last = Math.Max(_cols, _rows);
		for (int r = 0; r <= last; r++)
		{
			for (int x = p.x - r; x <= p.x + r; x++)
				for (int y = p.y - r; y <= p.y + r; y++)
				{
					if (x < 0 || y < 0 || x >= _cols || y >= _rows || (Math.Abs(x - p.x) != r && Math.Abs(y - p.y) != r)) continue;
					foreach (BaseItem item in _cells[x, y])
						if (item != null && (filter == null || filter(item))) found.Add(item);
				}
			if (found.Count > 0 && last > r + 1) last = r + 1;
		}
		found.Sort((a, b) => Vector2.Distance(a.GetPosition(), p.point).CompareTo(Vector2.Distance(b.GetPosition(), p.point)));
		return found;
	}

	private void place(GridPosition p, Vector2 point)
	{
		p.point = point;
		p.x = Math.Min(Math.Max(Mathf.FloorToInt((point.x - _bounds.x) / _bounds.width * _cols), 0), _cols - 1);
		p.y = Math.Min(Math.Max(Mathf.FloorToInt((point.y - _bounds.y) / _bounds.height * _rows), 0), _rows - 1);
	}
}
