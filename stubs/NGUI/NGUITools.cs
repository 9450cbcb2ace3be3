// Stand-in for NGUI: NGUITools (object tree and depth helpers), NGUIMath (widget bounds) and NGUIText (markup stripping).
using System.Collections.Generic;
using System.Text.RegularExpressions;
using UnityEngine;

public static class NGUITools
{
    public static string clipboard { get; set; } = "";

    // The component of type T on go itself, without making one on a blank object.
    internal static T Own<T>(GameObject go) where T : Component
    {
        T[] all = go.GetComponentsInChildren<T>(true);
        return all.Length > 0 && all[0].gameObject == go ? all[0] : null;
    }

    public static GameObject AddChild(GameObject parent, GameObject prefab)
    {
        GameObject go = Object.Instantiate(prefab);
        if (parent != null)
        {
            Transform t = go.transform;
            t.parent = parent.transform;
            t.localPosition = Vector3.zero;
            t.localRotation = Quaternion.identity;
            t.localScale = Vector3.one;
            go.layer = parent.layer;
        }
        return go;
    }

    // Activating also activates the children when none of them is active, as NGUI does.
    public static void SetActive(GameObject go, bool state)
    {
        if (go == null) return;
        go.SetActive(state);
        if (!state) return;
        Transform t = go.transform;
        for (int i = 0; i < t.childCount; i++) if (t.GetChild(i).gameObject.activeSelf) return;
        for (int i = 0; i < t.childCount; i++) SetActive(t.GetChild(i).gameObject, true);
    }

    // The object leaves the tree at once; Unity removes it at the end of the frame.
    public static void Destroy(Object obj)
    {
        if (obj == null) return;
        if (obj is Transform t) obj = t.gameObject;
        if (obj is GameObject go) go.transform.parent = null;
        Object.Destroy(obj);
    }

    public static void BringForward(GameObject go) { AdjustDepth(go, 1000); }
    public static void PushBack(GameObject go) { AdjustDepth(go, -1000); }
    public static void MarkParentAsChanged(GameObject go) { }

    // A panel moves with the panels below it, anything else with its widgets; then the depths are renumbered.
    static void AdjustDepth(GameObject go, int by)
    {
        if (go == null) return;
        if (Own<UIPanel>(go) != null)
        {
            foreach (UIPanel p in go.GetComponentsInChildren<UIPanel>(true)) p.depth += by;
            NormalizePanelDepths();
            return;
        }
        UIWidget[] widgets = go.GetComponentsInChildren<UIWidget>(true);
        foreach (UIWidget w in widgets) w.depth += by;
        if (widgets.Length > 0) Normalize(Object.FindObjectsOfType<UIWidget>(), w => w.depth, (w, d) => w.depth = d);
    }

    // Renumbers the depths from 0 in their order; equal depths stay equal.
    public static void NormalizePanelDepths() { Normalize(Object.FindObjectsOfType<UIPanel>(), p => p.depth, (p, d) => p.depth = d); }

    static void Normalize<T>(T[] items, System.Func<T, int> get, System.Action<T, int> set) where T : Object
    {
        var list = new List<T>(items);
        list.Sort((a, b) => get(a) != get(b) ? get(a).CompareTo(get(b)) : a.GetInstanceID().CompareTo(b.GetInstanceID()));
        int next = -1, last = int.MinValue;
        foreach (T item in list)
        {
            if (get(item) != last || next < 0) { last = get(item); next++; }
            set(item, next);
        }
    }
}

public static class NGUIMath
{
    public static Bounds CalculateAbsoluteWidgetBounds(Transform trans) => Calculate(null, trans);
    public static Bounds CalculateRelativeWidgetBounds(Transform trans) => Calculate(trans, trans);
    public static Bounds CalculateRelativeWidgetBounds(Transform relativeTo, Transform content) => Calculate(relativeTo, content);

    // Encloses the corners of the active, enabled widgets under content, in relativeTo's space (world space when null).
    static Bounds Calculate(Transform relativeTo, Transform content)
    {
        bool any = false;
        Vector3 min = Vector3.zero, max = Vector3.zero;
        if (content != null)
            foreach (UIWidget w in content.GetComponentsInChildren<UIWidget>())
            {
                if (!w.enabled) continue;
                w.LocalRect(out Vector2 a, out Vector2 b);
                for (int i = 0; i < 4; i++)
                {
                    Vector3 p = w.transform.TransformPoint(new Vector3(i < 2 ? a.x : b.x, i % 2 == 0 ? a.y : b.y, 0f));
                    if (relativeTo != null) p = relativeTo.InverseTransformPoint(p);
                    if (!any) { min = max = p; any = true; }
                    else { min = Vector3.Min(min, p); max = Vector3.Max(max, p); }
                }
            }
        if (!any) return new Bounds(relativeTo == null && content != null ? content.position : Vector3.zero, Vector3.zero);
        Bounds bounds = new Bounds(min, Vector3.zero);
        bounds.Encapsulate(max);
        return bounds;
    }
}

public static class NGUIText
{
    static readonly Regex Symbols = new Regex(@"\[(?:[0-9a-fA-F]{6}|[0-9a-fA-F]{8}|-|/?[bius]|/?su[bp]|/?c|url=[^\]]*|/url)\]");
    public static string StripSymbols(string text) => text == null ? null : Symbols.Replace(text, "");
}
