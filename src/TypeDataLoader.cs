using System;
using System.Collections.Generic;
using MiniJSON;
using UnityEngine;

/// <summary>
/// Brings the type tables up to date: sends the hash of every table in the PlayerPrefs cache (GetTypes), caches the
/// tables that the server sends back ({ types: { name: { hash, rows } } }), registers every table with TypeSelect,
/// then calls back with the reply.
/// </summary>
public class TypeDataLoader
{
    private const string CACHED_TABLES = "type_tables";

    private Action<ServerRequest> _callback;
    private Dictionary<string, TypeTable> _tables = new Dictionary<string, TypeTable>();

    public TypeDataLoader(Action<ServerRequest> callback)
    {
        _callback = callback;
        Dictionary<string, object> hashes = new Dictionary<string, object>();
        foreach (object name in Json.Deserialize(PlayerPrefs.GetString(CACHED_TABLES, "[]")) as List<object>)
        {
            TypeTable table = new TypeTable(Convert.ToString(name));
            _tables[table.name] = table;
            hashes[table.name] = table.hash;
        }
        new ServerRequest("GetTypes", loaded, new Dictionary<string, string> { { "hashes", Json.Serialize(hashes) } });
    }

    private void loaded(ServerRequest s)
    {
        if (s.parsed.ContainsKey("types"))
        {
            foreach (KeyValuePair<string, object> sent in s.parsed["types"] as Dictionary<string, object>)
            {
                Dictionary<string, object> table = sent.Value as Dictionary<string, object>;
                TypeTable typeTable = new TypeTable(sent.Key, table["rows"] as Dictionary<string, object>);
                typeTable.writeToCache(Convert.ToString(table["hash"]));
                _tables[sent.Key] = typeTable;
            }
        }
        foreach (KeyValuePair<string, TypeTable> table in _tables)
        {
            TypeSelect.register(table.Key, table.Value);
        }
        PlayerPrefs.SetString(CACHED_TABLES, Json.Serialize(new List<string>(_tables.Keys)));
        _callback(s);
    }
}
