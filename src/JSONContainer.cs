/*
 * Wraps MiniJSON output in a tree of containers. Each object or array becomes a JSONContainer,
 * nested objects and arrays are wrapped recursively, and scalars are stored as they are. A
 * container holds either a dictionary or a list, chosen by isList. Its accessors return null when
 * asked with the wrong kind of key. The indexers return the nested containers directly.
 */
using UnityEngine;
using System.Collections.Generic;

public class JSONContainer {

    private List<object> innerList;
    private Dictionary<string, object> innerDictionary;
    /// <summary>
    /// Counts only direct entries, so {"a":1,"b":[1,2]} gives 2.
    /// </summary>
    public int numberOfElements = 0;
    private bool isList = false;

    public JSONContainer(string json){
        object jsonObject = MiniJSON.Json.Deserialize(json);
        buildObjectContainer(jsonObject);    
    }

    /// <summary>
    /// Used by buildObjectContainer to wrap nested values that are already deserialized.
    /// </summary>
    private JSONContainer(object json) {

        buildObjectContainer(json);
    }
    

    public void printAllKeys() {
        if (innerDictionary != null) {
            foreach (KeyValuePair<string, object> kvp in innerDictionary) {
                Debug.Log(kvp.Key + " " + kvp.Value.ToString());
            }
        } else {
            Debug.Log("DICTIONARY IS EMPTY!!!!!!!!!!");
        }
    }

    /// <summary>
    /// If json is neither a dictionary nor a list, such as a bare number or null, both inner
    /// collections stay null and isList stays false.
    /// </summary>
    void buildObjectContainer (object json) {
        if (json is Dictionary<string, object>) {
            isList = false;
            Dictionary<string, object> dict = (Dictionary<string, object>)json;
            innerDictionary = new Dictionary<string, object>();
            foreach (KeyValuePair<string, object> pair in dict) {
                numberOfElements++;
                if ((pair.Value is Dictionary<string, object>) || (pair.Value is List<object>)) {
                    innerDictionary.Add(pair.Key, new JSONContainer(pair.Value));

                } else {
                    innerDictionary.Add(pair.Key, pair.Value);
                }
            }
        } else if (json is List<object>) {
            isList = true;
            innerList = new List<object>();
            List<object> list = (List<object>)json;
            foreach (object item in list) {
                numberOfElements++;
                if ((item is Dictionary<string, object>) || (item is List<object>)) {

                    innerList.Add(new JSONContainer (item));
                } else {
                    innerList.Add(item);
                }
            }
        }
        
    }

    /// <summary>
    /// The cast uses as, so a value of another type, such as a string stored where a JSONContainer
    /// is asked for, comes back null just like a missing key.
    /// </summary>
    public T getValue<T>(string key) where T : class {
        if (!isList) {
            if (!innerDictionary.ContainsKey(key)) {
                UnityEngine.Debug.Log("dictionary does not contain key " + key);
                return null;
            }

            T child = innerDictionary[key] as T;
            return child;

        }
        return null;
    }

    public object getValue (string key) {
        if (!isList && innerDictionary.ContainsKey(key)) {
            return innerDictionary[key];
        }
        return null ;
    }

    /// <summary>
    /// An index out of range throws from the list indexer rather than returning null.
    /// </summary>
    public T getValue<T>(int index) where T : class {
        if (isList) {

            T child = innerList[index] as T;
            return child;
        }
        return null;
    }

    public object getValue(int index) {
        if (isList) {

            return innerList[index];

        }
        return null;
    }

    public List<object> getList () {
        return innerList;
    }

    /// <summary>
    /// The cast throws when the key holds a scalar, since only objects and arrays are wrapped.
    /// </summary>
    public JSONContainer this[string key] {
        get{
            return (JSONContainer)innerDictionary[key];
        }    
    }

    public JSONContainer this[int idx] {
        get{
            return (JSONContainer)innerList[idx];
        }    
    }

}
