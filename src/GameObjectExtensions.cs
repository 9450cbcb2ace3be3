using UnityEngine;

/// <summary>
/// GetActive on a GameObject, as an extension (go.GetActive()) or a static call.
/// </summary>
public static class GameObjectExtensions
{
    /// <summary>
    /// Whether the object is active in the scene: itself and all its parents.
    /// </summary>
    public static bool GetActive(this GameObject go)
    {
        return go.activeInHierarchy;
    }
}
