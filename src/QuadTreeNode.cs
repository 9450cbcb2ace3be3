/*
 * Ties a GameObject to the QuadTree that holds it, if any, and Remove asks that tree to drop the
 * node.
 */
using UnityEngine;

public class QuadTreeNode
{
    public QuadTree tree;
    public GameObject gameObject;

    public QuadTreeNode(GameObject o)
    {
        gameObject = o;
    }

    public void Remove()
    {
        if (tree != null)
        {
            tree.removeDirect(this);
        }
    }

    public Vector2 getPosition()
    {
        // Position on the ground plane: (10, 5, -3) maps to (10, -3).
        return new Vector2(gameObject.transform.position.x,gameObject.transform.position.z);
    }
}
