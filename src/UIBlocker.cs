/*
 * Keeps at most one nearly transparent modal panel under the UI root to absorb input; block
 * creates it if absent and unblock destroys it.
 */
using UnityEngine;

public class UIBlocker
{
    private static GameObject blockPanel;

    public UIBlocker()
    {
    }

    public static void block(int depth = 100)
    {
        // Repeated calls do nothing, so a different depth argument is ignored until unblock runs.
        if (blockPanel == null)
        {
            blockPanel = Helpers.create("etc/modalPanel");
            GameObject uiRoot = GameObject.Find("UI Root");
            blockPanel.transform.SetParent(uiRoot.transform);
            blockPanel.GetComponent<UIPanel>().alpha = 0.01f;
            blockPanel.GetComponent<UIPanel>().depth = depth;
        }
    }

    public static void unblock()
    {
        if (blockPanel != null)
        {
            GameObject.Destroy(blockPanel);
            blockPanel = null;
        }
    }
}
