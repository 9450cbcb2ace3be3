using System;
using System.Collections.Generic;
using MiniJSON;

/// <summary>
/// The model: every ParadigmObject by type and id, made on first ask, and the change sets that the server and
/// other players send.
/// </summary>
public class Paradigm
{
    /// <summary>
    /// While false, row sets and rows raise no events.
    /// </summary>
    public static bool SEND_EVENTS = true;

    private Dictionary<string, ParadigmObject> _objects = new Dictionary<string, ParadigmObject>();

    /// <summary>
    /// The object of that type and id, made on first ask as the class named after its type (User for "user",
    /// Alliance for "alliance" ...), or as a plain ParadigmObject when there is none.
    /// </summary>
    public ParadigmObject get(string id, string type = "user")
    {
        string key = type + "|" + id;
        ParadigmObject result;
        if (!_objects.TryGetValue(key, out result))
        {
            Type objectClass = typeof(Paradigm).Assembly.GetType(char.ToUpperInvariant(type[0]) + type.Substring(1));
            if (objectClass != null && objectClass.IsSubclassOf(typeof(ParadigmObject)))
            {
                result = (ParadigmObject)Activator.CreateInstance(objectClass, id, type, this);
            }
            else
            {
                result = new ParadigmObject(id, type, this);
            }
            _objects[key] = result;
        }
        return result;
    }

    /// <summary>
    /// Applies a list of changes, each { object, object_id, row_set, key, data }: the row is upserted with data, or
    /// deleted when data is null or missing.
    /// </summary>
    public void apply(List<object> changes)
    {
        foreach (object item in changes)
        {
            Dictionary<string, object> change = item as Dictionary<string, object>;
            ParadigmObject target = get(Convert.ToString(change["object_id"]), Convert.ToString(change["object"]));
            object data;
            if (change.TryGetValue("data", out data) && data is Dictionary<string, object>)
            {
                target.update(change, (Dictionary<string, object>)data);
            }
            else
            {
                target.delete(change);
            }
        }
    }

    /// <summary>
    /// Takes one object as serialized for another player ({ type, id, data: { set: { key: row } } }) into the model,
    /// through row set updates. With reset, the sets named in data are emptied first.
    /// </summary>
    public void deserialze(string json, bool reset = false)
    {
        Dictionary<string, object> serialized = Json.Deserialize(json) as Dictionary<string, object>;
        string type = Convert.ToString(serialized["type"]);
        string id = Convert.ToString(serialized["id"]);
        List<object> changes = new List<object>();
        foreach (KeyValuePair<string, object> rowSet in serialized["data"] as Dictionary<string, object>)
        {
            if (reset)
            {
                get(id, type).getRowSet(rowSet.Key).reset();
            }
            foreach (KeyValuePair<string, object> row in rowSet.Value as Dictionary<string, object>)
            {
                Dictionary<string, object> change = new Dictionary<string, object>();
                change["object"] = type;
                change["object_id"] = id;
                change["row_set"] = rowSet.Key;
                change["key"] = row.Key;
                change["data"] = row.Value;
                changes.Add(change);
            }
        }
        apply(changes);
    }
}
