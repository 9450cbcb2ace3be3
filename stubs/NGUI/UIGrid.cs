// Stand-in for NGUI: UIGrid lays its active children out in cells, UITable stacks them by their measured bounds.
using System.Collections.Generic;
using UnityEngine;

public class UIGrid : UIWidgetContainer
{
    public float cellWidth = 200f, cellHeight = 200f;
    public int maxPerLine;
    public bool repositionNow;

    void Start() { Reposition(); }
    void Update() { if (repositionNow) { repositionNow = false; Reposition(); } }

    public List<Transform> GetChildList()
    {
        var list = new List<Transform>();
        for (int i = 0; i < transform.childCount; i++)
            if (transform.GetChild(i).gameObject.activeSelf) list.Add(transform.GetChild(i));
        return list;
    }

    public Transform GetChild(int index)
    {
        List<Transform> list = GetChildList();
        return index >= 0 && index < list.Count ? list[index] : null;
    }

    public void AddChild(Transform t, bool sort = true)
    {
        if (t == null) return;
        t.parent = transform;
        Reposition();
    }

    public bool RemoveChild(Transform t)
    {
        List<Transform> list = GetChildList();
        if (!list.Remove(t)) return false;
        Place(list);
        return true;
    }

    public void Reposition() { Place(GetChildList()); }

    void Place(List<Transform> list)
    {
        for (int i = 0; i < list.Count; i++)
        {
            // Only fills rows from left to right. NGUI's UIGrid also has vertical and cell-snap
            // arrangements and can sort its children.
            int x = maxPerLine > 0 ? i % maxPerLine : i, y = maxPerLine > 0 ? i / maxPerLine : 0;
            list[i].localPosition = new Vector3(x * cellWidth, -y * cellHeight, list[i].localPosition.z);
        }
    }
}

public class UITable : UIWidgetContainer
{
    public bool repositionNow;

    void Start() { Reposition(); }
    void Update() { if (repositionNow) { repositionNow = false; Reposition(); } }

    /// <summary>
    /// Stacks the children downward in one column with no padding. NGUI's UITable also has columns,
    /// a direction and sorting.
    /// </summary>
    public void Reposition()
    {
        float y = 0f;
        for (int i = 0; i < transform.childCount; i++)
        {
            Transform t = transform.GetChild(i);
            if (!t.gameObject.activeSelf) continue;
            Bounds b = NGUIMath.CalculateRelativeWidgetBounds(t);
            t.localPosition = new Vector3(-b.min.x, y - b.max.y, t.localPosition.z);
            y -= b.size.y;
        }
    }
}
