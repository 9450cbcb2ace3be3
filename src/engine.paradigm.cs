/*
 * Keeps one named collection of ParadigmRow objects keyed by string, applies update and delete
 * messages to it, and raises before and after events around each change. update and delete read
 * the row key from meta["key"]. update either creates a row from data or passes data to the
 * existing row's own update. The query helpers build new row sets or lists that share the same row
 * objects but hold their own dictionaries, and the numeric helpers read column values through
 * Convert.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public class ParadigmRowSet : IEnumerable<ParadigmRow>
{
    #region PROPERTIES

    private ParadigmObject _paradigmObject;
    private string _name;
    /// <summary>
    /// The key-to-row map. A dictionary passed to the constructor is used directly, not copied, so
    /// later changes through either reference show in both.
    /// </summary>
    private Dictionary<string, ParadigmRow> _rows = new Dictionary<string, ParadigmRow>();

    #endregion

    #region INIT

    public ParadigmRowSet(ParadigmObject paradigmObject, string name, Dictionary<string, ParadigmRow> rows = null)
    {
        _paradigmObject = paradigmObject;
        _name = name;
        if (rows != null)
        {
            _rows = rows;
        }
    }

    #endregion

    #region HANDLERS

    /// <summary>
    /// Each event fires only when it has subscribers and Paradigm.SEND_EVENTS is true. Sets made by
    /// where, or by the constructor, start with no subscribers.
    /// </summary>
    public event EventHandler<ParadigmEventArgs> UPDATE;
    public event EventHandler<ParadigmEventArgs> BEFORE_UPDATE;
    public event EventHandler<ParadigmEventArgs> ADD;
    public event EventHandler<ParadigmEventArgs> BEFORE_ADD;
    public event EventHandler<ParadigmEventArgs> DELETE;
    public event EventHandler<ParadigmEventArgs> BEFORE_DELETE;

    #endregion

    #region FUNCTIONS

    public void reset()
    {
        // Swaps in a new empty map instead of clearing the old one, so sets made earlier by where
        // keep their rows, and no DELETE events fire.
        _rows = new Dictionary<string, ParadigmRow>();
    }

    #endregion

    #region BUILDER

    public Dictionary<string, ParadigmRow> rows
    {
        get
        {
            return _rows;
        }
    }

    public void update(Dictionary<string, object> meta, Dictionary<string, object> data)
    {
        // meta["key"] must be a string: any other type becomes null through the as cast, and
        // ContainsKey throws on a null key.
        ParadigmRow row = get(meta["key"] as string);

        // BEFORE_UPDATE fires even for a key not yet present, with a null row. For a new key the
        // order is BEFORE_UPDATE, BEFORE_ADD, ADD, UPDATE; for an existing key it is
        // BEFORE_UPDATE, UPDATE.
        if (BEFORE_UPDATE != null && Paradigm.SEND_EVENTS)
        {
            BEFORE_UPDATE(this, new ParadigmEventArgs(row, this, _paradigmObject));
        }

        if (row == null)
        {
            if (BEFORE_ADD != null && Paradigm.SEND_EVENTS)
            {
                BEFORE_ADD(this, new ParadigmEventArgs(null, this, _paradigmObject));
            }
            row = new ParadigmRow(this, data);
            _rows[meta["key"] as string] = row;
            if (ADD != null && Paradigm.SEND_EVENTS)
            {
                ADD(this, new ParadigmEventArgs(row, this, _paradigmObject));
            }
        }
        else
        {
            row.update(data);
        }

        if (UPDATE != null && Paradigm.SEND_EVENTS)
        {
            UPDATE(this, new ParadigmEventArgs(row, this, _paradigmObject));
        }
    }

    public void delete(Dictionary<string, object> meta)
    {
        // An unknown key leaves the set unchanged and raises no events.
        ParadigmRow row = get(meta["key"] as string);

        if (row != null)
        {
            if (BEFORE_DELETE != null && Paradigm.SEND_EVENTS)
            {
                BEFORE_DELETE(this, new ParadigmEventArgs(row, this, _paradigmObject));
            }
            _rows.Remove(meta["key"] as string);
            if (DELETE != null && Paradigm.SEND_EVENTS)
            {
                // DELETE still receives the removed row, which is no longer in the set.
                DELETE(this, new ParadigmEventArgs(row, this, _paradigmObject));
            }
        }
    }

    public ParadigmRow get(string key)
    {
        if (_rows.ContainsKey(key))
        {
            return _rows[key];
        }
        return null;
    }

    public ParadigmRow this[string key]
    {
        get { return get(key); }
    }

    public ParadigmRow this[int key]
    {
        // Integer keys are looked up as their decimal text, so 7 finds the row stored under "7".
        get { return get(key.ToString()); }
    }

    public ParadigmObject paradigmObject
    {
        get { return _paradigmObject; }
    }

    public string name
    {
        get { return _name; }
    }

    public int count
    {
        get { return _rows.Count; }
    }
    #endregion
    #region IEnumerables    
    IEnumerator IEnumerable.GetEnumerator()
    {
        foreach (var r in _rows)
        {
            yield return r.Value;
        }
    }

    IEnumerator<ParadigmRow> IEnumerable<ParadigmRow>.GetEnumerator()
    {
        foreach (var r in _rows)
        {
            yield return r.Value;
        }
    }
    #endregion
    #region UTILITIES
    private bool test(int v1, int v2, string oper)
    {
        // Both "=" and "==" mean equality. Any unrecognised operator yields false, so where then
        // returns an empty set.
        if (oper == "=" || oper == "==")
        {
            return v1 == v2;
        }
        else if (oper == ">")
        {
            return v1 > v2;
        }
        else if (oper == ">=")
        {
            return v1 >= v2;
        }
        else if (oper == "<")
        {
            return v1 < v2;
        }
        else if (oper == "<=")
        {
            return v1 <= v2;
        }
        else if (oper == "!=")
        {
            return v1 != v2;
        }
        return false;
    }
    #endregion
    #region QUERY FUNCTIONALITY
    /// <summary>
    /// Return a new row set subset that contains just rows that fulfill the requirement argument passed.
    /// </summary>
    public ParadigmRowSet where(string column, int value, string oper = "=")
    {
        Dictionary<string, ParadigmRow> details = new Dictionary<string, ParadigmRow>();
        foreach (KeyValuePair<string, ParadigmRow> kvp in _rows)
        {
            ParadigmRow row = kvp.Value;
            // Column values go through Convert.ToInt32, so a value such as "12" compares as 12.
            if (test(Convert.ToInt32(row[column]), value, oper))
            {
                details[kvp.Key] = kvp.Value;
            }
        }
        // The subset keeps the same name and owner object and shares the row objects, so changing
        // a row in the subset changes it here too.
        return new ParadigmRowSet(_paradigmObject, _name, details);
    }

    /// <summary>
    /// Return a new row set subset that contains just rows that fulfill the requirement argument passed.
    /// </summary>
    public ParadigmRowSet where(string column, string value, string oper = "=")
    {
        Dictionary<string, ParadigmRow> details = new Dictionary<string, ParadigmRow>();
        foreach (KeyValuePair<string, ParadigmRow> test in _rows)
        {
            ParadigmRow row = test.Value;
            // Only "=" and "!=" are honoured here; any other operator matches no row.
            if (Convert.ToString(row[column]) == value && oper == "=")
            {
                details[test.Key] = test.Value;
            }
            if (Convert.ToString(row[column]) != value && oper == "!=")
            {
                details[test.Key] = test.Value;
            }
        }
        return new ParadigmRowSet(_paradigmObject, _name, details);
    }

    /// <summary>
    /// Return the first row in the record set for getting the values of a row object directly (without finds by id).
    /// </summary>
    public ParadigmRow first()
    {
        foreach (KeyValuePair<string, ParadigmRow> kvp in _rows)
        {
            // Returns whichever row the dictionary enumerates first, which is not a sorted order;
            // an empty set gives null.
            return kvp.Value;
        }
        return null;
    }

    /// <summary>
    /// The comparer compares the float values directly; equal values do not keep their relative
    /// order, as the sort is not stable.
    /// </summary>
    public List<ParadigmRow> sort(string column, bool desc = false)
    {
        List<ParadigmRow> containerList = new List<ParadigmRow>();

        foreach (KeyValuePair<string, ParadigmRow> val in _rows)
        {
            containerList.Add(val.Value);
        }

        containerList.Sort(
            delegate(ParadigmRow a, ParadigmRow b)
            {
                if (!desc) {
                    // Column values are compared as floats, so "10" sorts after "9".
                    return Convert.ToSingle(a[column]).CompareTo(Convert.ToSingle(b[column]));
                } else {
                    // Descending order swaps the operands rather than negating the result.
                    return Convert.ToSingle(b[column]).CompareTo(Convert.ToSingle(a[column]));
                }
                
            }
        );
        return containerList;
    }

    public float max(string column)
    {
        // Because the result starts at 0, a set of only negative values, such as -3 and -1,
        // returns 0, and an empty set also returns 0.
        float result = 0;
        foreach (var row in this)
        {
            result = Mathf.Max(result, Convert.ToSingle(row[column]));
        }
        return result;
    }
    public float sum(string column)
    {
        // An empty set sums to 0.
        float result = 0;
        foreach (var row in this)
        {
            result += Convert.ToSingle(row[column]);
        }
        return result;
    }
    #endregion
    public Dictionary<string, object> nativeData
    {
        get
        {
            Dictionary<string, object> data = new Dictionary<string, object>();
            foreach (var testRow in _rows)
            {
                // Each row's own nativeData is nested under its key, giving a dictionary from key
                // to row data.
                data[testRow.Key] = testRow.Value.nativeData;
            }
            return data;
        }
        set
        {
            // Adds or overwrites rows from the given dictionary without clearing existing ones and
            // without raising events. Each value is cast to a dictionary with as before it is
            // passed to ParadigmRow.
            foreach (KeyValuePair<string, System.Object> testRow in value)
            {
                rows[testRow.Key] = new ParadigmRow(this, testRow.Value as Dictionary<string, object>);
            }
        }
    }
    
}
