using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A sign over a scene object, such as a progress bar over a module: each frame it stands at the tracked object's
/// position plus the offset, facing the camera. It shows a text and a progress (the "fill" child scaled across).
/// </summary>
public class BillboardObject : MonoBehaviour
{
    public GameObject trackedObject;
    public Vector3 offset;

    public string text
    {
        set { GetComponentInChildren<Text>().text = value; }
    }

    /// <summary>
    /// From 0 (empty) to 1 (full).
    /// </summary>
    public float progress
    {
        set { transform.Find("fill").localScale = new Vector3(Mathf.Clamp01(value), 1f, 1f); }
    }

    void LateUpdate()
    {
        if (trackedObject != null)
        {
            transform.position = trackedObject.transform.position + offset;
        }
        transform.rotation = Camera.main.transform.rotation;
    }
}
