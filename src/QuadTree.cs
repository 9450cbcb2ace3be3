/*
 * A point quadtree of QuadTreeNode entries over a fixed Rect, answering nearest-object queries by
 * position. insert walks down to the quad whose bounds hold a node's position and splits a quad
 * into four equal children once its bucket reaches the maximum size. removeDirect takes a node out
 * of its own quad, lowers the object count of every ancestor and asks the parent to fold its
 * children back when few objects remain. The nearest search starts at the deepest quad holding the
 * query point and climbs through parents, using the per-quad searchIsActive flag to skip quads
 * already on the current call path.
 */
using UnityEngine;
using System;
using System.Collections.Generic;


public class QuadTree
{
    /// <summary>
    /// Bucket capacity; also the total at or below which condenseTree folds children back into a
    /// parent.
    /// </summary>
    private int _maxBucketSize;
    /// <summary>
    /// Number of nodes in this quad and all its descendants; insert adds one at every level it
    /// passes through, and removeDirect subtracts one along the parent chain.
    /// </summary>
    private int _objectCount;
    /// <summary>
    /// Set while nearestUpwardsSearch is running in this quad, so a child or parent reached again
    /// through the recursion is not entered twice; DrawDebug also paints such quads green.
    /// </summary>
    private bool searchIsActive = false;


    private Rect _bounds;
    private List<QuadTreeNode> _storedObjects;
    private QuadTree[] _subTrees;

    private QuadTree _parent;

    public QuadTree(int maxSize, Rect bounds, QuadTree parent = null, int index = -1)
    {
        _bounds = bounds;
        _maxBucketSize = maxSize;
        // The list is pre-sized to the bucket capacity; just before a split it briefly holds one
        // more.
        _storedObjects = new List<QuadTreeNode>(maxSize);
        _parent = parent;
    }

    private bool isLeaf
    {
        get { return _storedObjects.Count == 0; }
    }

    public GameObject getNearestGameObject(Vector2 point)
    {
        GameObject r = null;
        // Descends to the deepest quad containing the point and searches outwards from there;
        // starting with float.MaxValue as the squared distance lets the first node examined become
        // the best.
        QuadTreeNode n = getTreeWithPoint(point).nearestUpwardsSearch(point, float.MaxValue);
        if (n != null)
        {
            r = n.gameObject;
        }

        return r;
    }

    private QuadTree getTreeWithPoint(Vector2 point)
    {
        QuadTree r = this;

        if (_subTrees != null)
        {
            for (int i = 0; i < _subTrees.Length; i++)
            {
                // Rect.Contains includes xMin and yMin but excludes xMax and yMax, so a point
                // inside this quad matches exactly one child; if no child matches, this quad
                // itself is returned.
                if (_subTrees[i].containsPoint(point))
                {
                    r = _subTrees[i].getTreeWithPoint(point);
                }
            }
        }

        return r;
    }

    private QuadTreeNode nearestUpwardsSearch(Vector2 point, float bestDist, QuadTreeNode best = null)
    {
        searchIsActive = true;

        // Pruning: a quad is searched only if it holds objects and its nearest edge is closer than
        // the best found so far. bestDist is a squared distance throughout, matching boundsDistSqr
        // and SqrMagnitude.
        if (_objectCount > 0 && boundsDistSqr(point) < bestDist)
        {
            if (_subTrees == null)
            {
                for (int i = 0; i < _storedObjects.Count; i++)
                {
                    float d = Vector2.SqrMagnitude(point - _storedObjects[i].getPosition());
                    if (d < bestDist)
                    {
                        best = _storedObjects[i];
                        bestDist = d;
                    }
                }
            }
            else
            {
                for (int i = 0; i < _subTrees.Length; i++)
                {
                    // Skips the child the search climbed up from, which still has its flag set.
                    if (!_subTrees[i].searchIsActive)
                    {
                        best = _subTrees[i].nearestUpwardsSearch(point, bestDist, best);
                        if (best != null)
                        {
                            // Recomputes bestDist from the returned node, because the child
                            // returns only the node and not its distance.
                            bestDist = Vector2.SqrMagnitude(point - best.getPosition());
                        }
                    }
                }
            }
        }

        // Climbing to the parent carries the current best along; the parent then visits its other
        // children but not this one, which is still flagged.
        if (_parent != null && !_parent.searchIsActive)
        {
            best = _parent.nearestUpwardsSearch(point, bestDist, best);
        }

        // Cleared only after the parent call returns, so the whole upward chain stays flagged for
        // the duration of the search.
        searchIsActive = false;

        return best;
    }


    private float boundsDistSqr(Vector2 point)
    {
        // Per-axis distance from the point to the rectangle, zero when the point lies within that
        // axis' span. Example: bounds centred at (0,0) with width 10 and point (8,0) give nx =
        // max(8 - 5, 0) = 3 and ny = 0, so the result is 9.
        float nx = Math.Max(Math.Abs(point.x - _bounds.center.x) - _bounds.width / 2f, 0f);
        float ny = Math.Max(Math.Abs(point.y - _bounds.center.y) - _bounds.height / 2f, 0f);
        return nx * nx + ny * ny;
    }

    private bool containsPoint(Vector2 point)
    {
        return _bounds.Contains(point);
    }

    public QuadTreeNode insert(QuadTreeNode node)
    {
        // The node records the quad that holds it; splitTree and condenseTree update this as nodes
        // move, and removeDirect relies on it.
        node.tree = this;

        // Counted at every level on the way down, before the receiving leaf is known.
        _objectCount++;

        // With a full bucket the node is added first, so splitTree redistributes it into the four
        // new children along with the others.
        if (_storedObjects.Count >= _maxBucketSize)
        {
            //This Quad is too big!
            _storedObjects.Add(node);
            splitTree();
        }
        else if (_subTrees == null)
        {
            //Store the object in this quad.
            _storedObjects.Add(node);
        }
        else
        {
            Vector2 pos = node.getPosition();

            //If we have subtrees, try each of them to see if the object fits into any of them.
            for (int i = 0; i < _subTrees.Length; i++)
            {
                // Because Rect.Contains uses half-open bounds, a position inside this quad matches
                // exactly one child.
                if (_subTrees[i].containsPoint(pos))
                {
                    _subTrees[i].insert(node);
                }
            }
        }

        return node;
    }

    public QuadTreeNode insert(GameObject o)
    {
        // Wraps the GameObject and returns the wrapper, which the caller needs later for
        // removeDirect.
        QuadTreeNode newQN = new QuadTreeNode(o);

        insert(newQN);

        return newQN;
    }

    /// <summary>
    /// Meant to be called on the quad that stores the node (node.tree). Counts drop here and in
    /// every ancestor, then the parent checks whether its children can collapse.
    /// </summary>
    public void removeDirect(QuadTreeNode node)
    {
        _storedObjects.Remove(node);
        _objectCount--;

        for (QuadTree q = _parent; q != null; q = q._parent)
        {
            q._objectCount--;
        }
        node.tree = null;

        if (_parent != null)
        {
            _parent.condenseTree();
        }
    }

    public bool ContainsLocation(Vector2 location)
    {
        return _bounds.Contains(location);
    }

    /// <summary>
    /// Condenses the tree if there are not enough object to justify it being split.
    /// IMPORTANT NOTE: condensing trees re-adds nodes to the end of the lists.
    /// This has the side effect of all nodes being rearranged, and may _changed their sort order by depth.
    /// </summary>
    void condenseTree()
    {
        // Collapses only when the subtree total fits in one bucket. Example: capacity 4 with three
        // nodes left across the children gives 3 <= 4, so all three move up here and the children
        // are dropped.
        if (_objectCount <= _maxBucketSize && _subTrees != null)
        {
            for (int i = 0; i < _subTrees.Length; i++)
            {
                for (int j = 0; j < _subTrees[i]._storedObjects.Count; j++)
                {
                    _storedObjects.Add(_subTrees[i]._storedObjects[j]);
                    _subTrees[i]._storedObjects[j].tree = this;
                }

                _subTrees[i]._storedObjects.Clear();
                _subTrees[i] = null;
            }

            // The check then repeats at the parent, whose total may now also fit in one bucket.
            if (_parent != null)
            {
                _parent.condenseTree();
            }

            _subTrees = null;
        }
    }

    private void splitTree()
    {
        //Assuming everything is in bounds, this algorithm should put each node in exactly one subtree.
        _subTrees = new QuadTree[4];
        // Child order: 0 is (min x, min y), 1 is higher x with min y, 2 is min x with higher y,
        // and 3 is higher in both.
        float minX = _bounds.xMin;
        float minY = _bounds.yMin;
        float subWidth = _bounds.width / 2;
        float subHeight = _bounds.height / 2;


        _subTrees[0] = new QuadTree(_maxBucketSize, new Rect(minX, minY, subWidth, subHeight), this, 0);
        _subTrees[1] = new QuadTree(_maxBucketSize, new Rect(minX + subWidth, minY, subWidth, subHeight), this, 1);
        _subTrees[2] = new QuadTree(_maxBucketSize, new Rect(minX, minY + subHeight, subWidth, subHeight), this, 2);
        _subTrees[3] = new QuadTree(_maxBucketSize, new Rect(minX + subWidth, minY + subHeight, subWidth, subHeight),
            this, 3);


        //Reinserting all stored objects into their new sub-trees.
        foreach (QuadTreeNode node in _storedObjects)
        {
            Vector2 pos = node.getPosition();
            // Each node goes into the one child whose half-open rectangle holds it; insert on that
            // child also raises the child's count.
            for (int i = 0; i < _subTrees.Length; i++)
            {
                if (_subTrees[i].containsPoint(pos))
                {
                    _subTrees[i].insert(node);
                }
            }
        }

        //Removing all stored objects from this tree.
        _storedObjects.Clear();
    }

    public void DrawDebug(Color c)
    {
        if (searchIsActive)
        {
            c = Color.green;
        }

        // Lines are drawn in the XZ plane at height 0, with the tree's y mapped to world z.
        Debug.DrawLine(new Vector3(_bounds.xMin, 0, _bounds.yMin), new Vector3(_bounds.xMin, 0, _bounds.yMax), c);
        Debug.DrawLine(new Vector3(_bounds.xMin, 0, _bounds.yMin), new Vector3(_bounds.xMax, 0, _bounds.yMin), c);
        Debug.DrawLine(new Vector3(_bounds.xMax, 0, _bounds.yMax), new Vector3(_bounds.xMax, 0, _bounds.yMin), c);
        Debug.DrawLine(new Vector3(_bounds.xMax, 0, _bounds.yMax), new Vector3(_bounds.xMin, 0, _bounds.yMax), c);


        for (int i = 0; i < _storedObjects.Count; i++)
        {
            Vector2 p = _storedObjects[i].getPosition();
            // A 10-unit square centred on each stored node's position.
            Rect b = new Rect(p.x - 5f, p.y - 5f, 10f, 10f);
            Debug.DrawLine(new Vector3(b.xMin, 0, b.yMin), new Vector3(b.xMin, 0, b.yMax), c);
            Debug.DrawLine(new Vector3(b.xMin, 0, b.yMin), new Vector3(b.xMax, 0, b.yMin), c);
            Debug.DrawLine(new Vector3(b.xMax, 0, b.yMax), new Vector3(b.xMax, 0, b.yMin), c);
            Debug.DrawLine(new Vector3(b.xMax, 0, b.yMax), new Vector3(b.xMin, 0, b.yMax), c);
        }

        if (_subTrees != null)
        {
            for (int i = 0; i < _subTrees.Length; i++)
            {
                if (_subTrees[i] != null)
                {
                    _subTrees[i].DrawDebug(c);
                }
            }
        }
    }

    public void clear()
    {
        if (_subTrees != null)
        {
            for (int i = 0; i < _subTrees.Length; i++)
            {
                // Each child empties itself first; with every count at zero, the condenseTree
                // below then drops the children.
                _subTrees[i].clear();
            }
        }

        _objectCount = 0;
        _storedObjects.Clear();

        condenseTree();
    }
}
