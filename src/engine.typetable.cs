using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using MiniJSON;
using System;



/// <summary>
/// Expresses a single row in a TypeTable.  Normal dictionary mechanics apply to getting column data, but additional
/// features are included for localization / conversion.
/// </summary>
public class TypeRow<TKey, TValue> : Dictionary<TKey, TValue>
{

    public TypeTable typeTable;
    public TKey curId;

    /// <summary>
    /// curId is a column name, not a row id: getString reads this[curId] to find the row's id for
    /// the localization key.
    /// </summary>
    public TypeRow(TKey id, TypeTable table = null)
    {
        curId = id;
        typeTable = table;
    }

    public int getInt(TKey column)
    {
        return Convert.ToInt32(this[column]);
    }

    /// <summary>
    /// Translated lookups use the key "&lt;table&gt;.&lt;id&gt;.&lt;column&gt;"; a result starting
    /// with "typedata" is taken as a miss and the raw column value is returned. Requires typeTable
    /// to be set when translate is true.
    /// </summary>
    public string getString(TKey column, bool translate = true)
    {
        if (!translate)
        {
            return Convert.ToString(this[column]);
        }
        string result = Stringuistics.get("typedata", typeTable.name + "." + Convert.ToString(this[curId]) + "." + (column as string));
        if (result.StartsWith("typedata"))
        {
            return Convert.ToString(this[column]);
        }
        return result;
    }

    public float getFloat(TKey column)
    {
        return Convert.ToSingle(this[column]);
    }

}

/// <summary>
/// Class that caches table links within TypeTable objects
/// </summary>
public class TypeSelect
{

    private static Dictionary<string, TypeTable> _TABLES = new Dictionary<string, TypeTable>();

    public static void register(string name, TypeTable table)
    {
        _TABLES[name] = table;
    }

    /// <summary>
    /// Return the type table by name.
    /// </summary>
    public static TypeTable select(string name)
    {
        if (!_TABLES.ContainsKey(name))
        {
            return null;
        }
        return _TABLES[name];
    }

    /// <summary>
    /// Return the specified row from the TypeTable
    /// </summary>
    public static TypeRow<string, System.Object> select(string name, System.Object row)
    {
        if (!_TABLES.ContainsKey(name))
        {
            return null;
        }
        int rowId = Convert.ToInt32(row);
        return _TABLES[name][rowId];
        
    }

    
}

/// <summary>
/// Caches serialized array of dictionaries that are deserialized into a list that is accessible
/// using our standard row syntax.  TypeTable is used to express almost all configuration pulled from the
/// public server.  You can cache a list of rows and access this mechanism with any arbitrary key, although
/// we convention around the static integer primary key to std simplicity level.
/// </summary>
public class TypeTable : IEnumerable<TypeRow<string, System.Object>>
{

    private Dictionary<string, TypeRow<string, System.Object>> _data;
    private string _name;
    private string _hash;


    /// <summary>
    /// Construct a new tyupe table with a row dictionary
    /// </summary>
    public TypeTable(string name)
    {
        _name = name;
        loadFromCache();
    }
    /// <summary>
    /// Construct a new tyupe table with a row dictionary
    /// </summary>
    public TypeTable(string name, Dictionary<string, System.Object> data)
    {
        _name = name;
        _data = new Dictionary<string, TypeRow<string, System.Object>>();
        foreach (KeyValuePair<string, System.Object> row in data)
        {
            TypeRow<string, System.Object> newRow = new TypeRow<string, System.Object>("id", this);
            Dictionary<string, System.Object> rowDict = row.Value as Dictionary<string, System.Object>;
            foreach (KeyValuePair<string, System.Object> column in rowDict)
            {
                newRow[column.Key] = column.Value;
            }
            _data[row.Key] = newRow;
        }
    }

    /// <summary>
    /// Return the number of rows in the table.
    /// </summary>
    public int getCount()
    {
        return _data.Count;
    }

    /// <summary>
    /// Return the name table (or category) that was passed in the constructor.
    /// </summary>
    public string name
    {
        get { return _name; }
    }

    /// <summary>
    /// Return a specific row from the table by row id
    /// </summary>
    public TypeRow<string, System.Object> row(string row)
    {
        if (!_data.ContainsKey(row))
        {
            return null;
        }
        return _data[row];
    }

    /// <summary>
    /// Return a specific row from the table by row id
    /// </summary>
    public TypeRow<string, System.Object> row(int row)
    {
        return this.row(row.ToString());
    }

    /// <summary>
    /// Return a specific row from the table by row id
    /// </summary>
    public TypeRow<string, System.Object> this[int row]
    {
        get
        {
            return this.row(row);
        }
    }

    /// <summary>
    /// Return a specific row from the table by row id
    /// </summary>
    public TypeRow<string, System.Object> this[string row]
    {
        get
        {
            return this.row(row);
        }
    }

    /// <summary>
    /// Return a dictionary of dictionaries, with the normal dictionary type clobbered by our explicit typerow expression
    /// </summary>
    IEnumerator IEnumerable.GetEnumerator()
    {
        foreach (var row in _data)
        {
            yield return row.Value;
        }
    }

    /// <summary>
    /// Return a dictionary of dictionaries, with the normal dictionary type clobbered by our explicit typerow expression
    /// </summary>
    IEnumerator<TypeRow<string, System.Object>> IEnumerable<TypeRow<string, System.Object>>.GetEnumerator()
    {
        foreach (var row in _data)
        {
            yield return row.Value;
        }
    }

    /// <summary>
    /// Return the serialized JSON for inserting into the cache
    /// </summary>
    public string serialized()
    {
        return Json.Serialize(_data);
    }

    /// <summary>
    /// Load from PlayerPrefs ie CacheBucket with stringified JSON
    /// </summary>
    public void loadFromCache()
    {
        this._hash = PlayerPrefs.GetString(_name + "_hash", string.Empty);
        string data = PlayerPrefs.GetString(_name + "_data", string.Empty);
        if (data == string.Empty || _hash == string.Empty)
        {
            _data = new Dictionary<string, TypeRow<string, System.Object>>();
            _hash = string.Empty;
        }
        else
        {
            try
            {
                _data = new Dictionary<string, TypeRow<string, System.Object>>();
                Dictionary<string, System.Object> values;
                values = Json.Deserialize(data) as Dictionary<string, System.Object>;
                _data = new Dictionary<string, TypeRow<string, object>>();
                foreach (KeyValuePair<string, System.Object> row in values)
                {
                    TypeRow<string, System.Object> newRow = new TypeRow<string, System.Object>("id", this);
                    Dictionary<string, System.Object> rowDict = row.Value as Dictionary<string, System.Object>;
                    foreach (KeyValuePair<string, System.Object> column in rowDict)
                    {
                        newRow[column.Key] = column.Value;
                    }
                    _data[row.Key] = newRow;
                }
                
            }
            catch (Exception)
            {
                _data = new Dictionary<string, TypeRow<string, System.Object>>();
                _hash = string.Empty;
            }
        }
    }

    /// <summary>
    /// The hash and data are written as a pair so loadFromCache treats them as one version.
    /// </summary>
    public void writeToCache(string hash)
    {
        PlayerPrefs.SetString(_name + "_hash", hash);
        PlayerPrefs.SetString(_name + "_data", serialized());
    }

    /// <summary>
    /// Return the current hash for this table (tables are semi-mvc)
    /// </summary>
    public string hash
    {
        get { return _hash; }
    }

    #region QUERY FUNCTIONALITY
    /// <summary>
    /// Return a sorted list of rows based on the passed column.
    /// </summary>
    /// <param name="column">The column to sort across.</param>
    public List<TypeRow<string, System.Object>> sort(string column, bool desc = false)
    {
        List<TypeRow<string, System.Object>> containerList = new List<TypeRow<string, System.Object>>();

        foreach (KeyValuePair<string, TypeRow<string, System.Object>> val in _data)
        {
            containerList.Add(val.Value);
        }

        // Compares the column values as floats.
        containerList.Sort(
            delegate(TypeRow<string, System.Object> a, TypeRow<string, System.Object> b)
            {
                if (!desc)
                {
                    return Convert.ToSingle(a[column]).CompareTo(Convert.ToSingle(b[column]));
                }
                else
                {
                    return Convert.ToSingle(b[column]).CompareTo(Convert.ToSingle(a[column]));
                }

            }
        );
        return containerList;
    }

    /// <summary>
    /// Unlike the ParadigmRowSet version, "==" is not accepted here and yields false for every row.
    /// </summary>
    private bool test(int v1, int v2, string oper)
    {
        if (oper == "=")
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
    /// <summary>
    /// Any operator other than "=" is treated as "!=".
    /// </summary>
    private bool testString(string v1, string v2, string oper)
    {
        if (oper == "=")
        {
            return v1 == v2;
        }
        else
        {
            return v1 != v2;
        }
    }
    /// <summary>
    /// Return a new TypeTable subset that contains just rows that fulfill the requirement argument passed.
    /// </summary>
    public TypeTable where(string column, string value, string oper = "=")
    {
        Dictionary<string, System.Object> details = new Dictionary<string, System.Object>();
        foreach (KeyValuePair<string, TypeRow<string, System.Object>> test in _data)
        {
            TypeRow<string, System.Object> row = test.Value;
            if (testString(Convert.ToString(row[column]), value, oper))
            {
                details[test.Key] = row;
            }
        }
        return new TypeTable(_name, details);
    }

    /// <summary>
    /// Return a new TypeTable subset that contains just rows that fulfill the requirement argument passed.
    /// </summary>
    public TypeTable where(string column, int value, string oper = "=")
    {
        Dictionary<string, System.Object> details = new Dictionary<string, System.Object>();
        foreach (KeyValuePair<string, TypeRow<string, System.Object>> kvp in _data)
        {
            TypeRow<string, System.Object> row = kvp.Value;
            if (test(Convert.ToInt32(row[column]), value, oper))
            {
                details[kvp.Key] = row;
            }
        }
        return new TypeTable(_name, details);
    }

    /// <summary>
    /// Return the first row in the record set for getting the values of a row object directly (without finds by id).
    /// </summary>
    public TypeRow<string, System.Object> first()
    {
        foreach (KeyValuePair<string, TypeRow<string, System.Object>> kvp in _data)
        {
            return kvp.Value;
        }
        return null;
    }

    /// <summary>
    /// Get a random row from the table.
    /// </summary>
    public TypeRow<string, System.Object> random()
    {
        List<System.Object> rows = new List<System.Object>();
        foreach (KeyValuePair<string, TypeRow<string, System.Object>> kvp in _data)
        {
           rows.Add(kvp.Value);
        }
        if (rows.Count > 0)
        {
            return rows[UnityEngine.Random.Range(0, rows.Count)] as TypeRow<string, System.Object>;
        }
        else
        {
            return null;
        }

    }

    /// <summary>
    /// Return the largest value of the column across all rows.
    /// </summary>
    public float max(string column)
    {
        float valMax = -9999;
        foreach (KeyValuePair<string, TypeRow<string, System.Object>> kvp in _data)
        {
            TypeRow<string, System.Object> row = kvp.Value;
            valMax = Mathf.Max(Convert.ToSingle(row[column]), valMax);
        }
        return valMax;
    }
    
    /// <summary>
    /// Return the values of the column in every row as strings.
    /// </summary>
    public List<string> listString(string column)
    {
        List<string> result = new List<string>();
        foreach (KeyValuePair<string, TypeRow<string, System.Object>> row in _data)
        {
            TypeRow<string, System.Object> item = row.Value;
            result.Add(Convert.ToString(item[column]));
        }
        return result;
    }

    /// <summary>
    /// Return true if the table contains the current row!
    /// </summary>
    public bool containsRow(TypeRow<string, System.Object> typeRow)
    {
        return this._data.ContainsValue(typeRow);
    }


  

    #endregion

}
