using System;
using System.Collections.Generic;

/// <summary>
/// One object of the model (a user, an alliance, an operation ...): its named row sets, made on first ask.
/// </summary>
public class ParadigmObject
{
    private string _id;
    private string _type;
    private Paradigm _paradigm;
    private Dictionary<string, ParadigmRowSet> _rowSets = new Dictionary<string, ParadigmRowSet>();

    public ParadigmObject(string id, string type, Paradigm paradigm)
    {
        _id = id;
        _type = type;
        _paradigm = paradigm;
    }

    public string id
    {
        get { return _id; }
    }

    public string type
    {
        get { return _type; }
    }

    public Paradigm paradigm
    {
        get { return _paradigm; }
    }

    public ParadigmRowSet this[string name]
    {
        get { return getRowSet(name); }
    }

    public ParadigmRowSet getRowSet(string name)
    {
        ParadigmRowSet rowSet;
        if (!_rowSets.TryGetValue(name, out rowSet))
        {
            rowSet = new ParadigmRowSet(this, name);
            _rowSets[name] = rowSet;
        }
        return rowSet;
    }

    /// <summary>
    /// Empties every row set; the sets themselves, and the handlers on them, stay.
    /// </summary>
    public void reset()
    {
        foreach (ParadigmRowSet rowSet in _rowSets.Values)
        {
            rowSet.reset();
        }
    }

    /// <summary>
    /// Upserts the row that meta names (meta["row_set"], meta["key"]) with data.
    /// </summary>
    public void update(Dictionary<string, object> meta, Dictionary<string, object> data)
    {
        getRowSet(Convert.ToString(meta["row_set"])).update(meta, data);
    }

    public void delete(Dictionary<string, object> meta)
    {
        getRowSet(Convert.ToString(meta["row_set"])).delete(meta);
    }

    /// <summary>
    /// Every row set as { set: { key: { column: value } } }; setting it merges the sets given, raising no events.
    /// </summary>
    public Dictionary<string, object> nativeData
    {
        get
        {
            Dictionary<string, object> data = new Dictionary<string, object>();
            foreach (KeyValuePair<string, ParadigmRowSet> rowSet in _rowSets)
            {
                data[rowSet.Key] = rowSet.Value.nativeData;
            }
            return data;
        }
        set
        {
            foreach (KeyValuePair<string, object> rowSet in value)
            {
                getRowSet(rowSet.Key).nativeData = rowSet.Value as Dictionary<string, object>;
            }
        }
    }
}
