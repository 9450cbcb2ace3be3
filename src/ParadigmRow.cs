using System;
using System.Collections.Generic;

/// <summary>
/// One row of a ParadigmRowSet: its columns as the server sent them, with typed getters, the type row that its "type"
/// column names in the type table named like its set, and an UPDATE event raised when its columns change.
/// </summary>
public class ParadigmRow
{
    private ParadigmRowSet _rowSet;
    private Dictionary<string, object> _data = new Dictionary<string, object>();

    public event EventHandler<ParadigmEventArgs> UPDATE;

    public ParadigmRow(ParadigmRowSet rowSet, Dictionary<string, object> data)
    {
        _rowSet = rowSet;
        if (data != null)
        {
            foreach (KeyValuePair<string, object> column in data)
            {
                _data[column.Key] = column.Value;
            }
        }
    }

    public ParadigmRowSet rowSet
    {
        get { return _rowSet; }
    }

    /// <summary>
    /// A missing column reads as null.
    /// </summary>
    public object this[string column]
    {
        get
        {
            object value;
            return _data.TryGetValue(column, out value) ? value : null;
        }
    }

    public int getInt(string column)
    {
        return Convert.ToInt32(this[column]);
    }

    public float getFloat(string column)
    {
        return Convert.ToSingle(this[column]);
    }

    /// <summary>
    /// Rows hold the player's own data, which has no translations: the value is returned as it is.
    /// </summary>
    public string getString(string column, bool translate = false)
    {
        return Convert.ToString(this[column]);
    }

    /// <summary>
    /// The row of the type table named like this row's set, at this row's "type"; null when there is none.
    /// </summary>
    public TypeRow<string, object> type()
    {
        if (_rowSet == null || this["type"] == null)
        {
            return null;
        }
        return TypeSelect.select(_rowSet.name, this["type"]);
    }

    public Dictionary<string, object> nativeData
    {
        get { return new Dictionary<string, object>(_data); }
    }

    /// <summary>
    /// Merges the given columns into the row, then raises UPDATE unless Paradigm.SEND_EVENTS is off.
    /// </summary>
    public void update(Dictionary<string, object> data)
    {
        foreach (KeyValuePair<string, object> column in data)
        {
            _data[column.Key] = column.Value;
        }
        if (UPDATE != null && Paradigm.SEND_EVENTS)
        {
            UPDATE(this, new ParadigmEventArgs(this, _rowSet, _rowSet == null ? null : _rowSet.paradigmObject));
        }
    }

    /// <summary>
    /// The row after this one in its set, wrapping round to the first.
    /// </summary>
    public ParadigmRow next()
    {
        return neighbour(1);
    }

    /// <summary>
    /// The row before this one in its set, wrapping round to the last.
    /// </summary>
    public ParadigmRow prev()
    {
        return neighbour(-1);
    }

    private ParadigmRow neighbour(int step)
    {
        List<ParadigmRow> rows = new List<ParadigmRow>(_rowSet.rows.Values);
        int index = rows.IndexOf(this);
        if (index < 0)
        {
            return this;
        }
        return rows[(index + step + rows.Count) % rows.Count];
    }
}
