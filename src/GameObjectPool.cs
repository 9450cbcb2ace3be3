using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A context's pool of prefab instances: getFromPool hands back a returned instance of that prefab when there is one,
/// else a new one; returnToPool hides an instance under the scene's "pool" object for reuse. Objects destroyed meanwhile
/// (ItemFactory.dispose destroys the pool object's children) are dropped.
/// </summary>
public class GameObjectPool : IModule
{
	private string _tag;
	private Dictionary<string, Stack<GameObject>> _free = new Dictionary<string, Stack<GameObject>>();
	private Dictionary<int, string> _paths = new Dictionary<int, string>();

	/// <summary>
	/// Instances get the tag given (when one is) so that their holders can find them among their children.
	/// </summary>
	public GameObjectPool(string tag = null)
	{
		_tag = tag;
	}

	public void start()
	{
	}

	public GameObject getFromPool(string folder, string name)
	{
		string path = folder + name;
		Stack<GameObject> free;
		if (_free.TryGetValue(path, out free))
		{
			while (free.Count > 0)
			{
				GameObject g = free.Pop();
				if (g != null)
				{
					g.SetActive(true);
					return g;
				}
			}
		}
		GameObject made = Helpers.create(path);
		if (_tag != null) made.tag = _tag;
		_paths[made.GetInstanceID()] = path;
		return made;
	}

	public void returnToPool(GameObject g)
	{
		if (g == null) return;
		string path;
		if (!_paths.TryGetValue(g.GetInstanceID(), out path)) path = g.name;
		if (!_free.ContainsKey(path)) _free[path] = new Stack<GameObject>();
		if (_free[path].Contains(g)) return;
		g.SetActive(false);
		g.transform.SetParent(GameObject.FindGameObjectWithTag("pool").transform, false);
		_free[path].Push(g);
	}

	/// <summary>
	/// Destroys the instances waiting for reuse.
	/// </summary>
	public void dispose()
	{
		foreach (Stack<GameObject> free in _free.Values)
			foreach (GameObject g in free)
				if (g != null) Object.Destroy(g);
		_free.Clear();
		_paths.Clear();
	}
}
