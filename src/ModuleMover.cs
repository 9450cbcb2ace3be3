/*
 * Lets the player relocate a module: move() shows a cancel button, collects every grid cell with
 * no module on it and places a lowered grid marker on each. When a marker is picked, selected()
 * moves the target there, sends the new x and z to the server and calls cancel(), which destroys
 * the markers and ends the move in BaseState. dispose() runs cancel() only while a move is in
 * progress.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Timers;

public class ModuleMover : IModule
{
    private bool _active = false;

    private ContextBase _context;
    private BaseModule _target;

    private List<BaseDummy> _dummies;

    private List<Vector3> _pointList;

    private Dictionary<Vector3, int> _moduleMap;

    /// <summary>
    /// Six neighbour offsets; each changes x + z by an even amount, so neighbours stay on the same
    /// lattice that createPointList uses.
    /// </summary>
    public static Vector3[] ADJECENTS =
        new Vector3[] {
            new Vector3(1, 0, 1),
            new Vector3(0, 0, 2),
            new Vector3(-1, 0, 1),
            new Vector3(-1, 0, -1),
            new Vector3(0, 0, -2),
            new Vector3(1, 0, -1)
        };

    public ModuleMover(ContextBase context)
    {
        _context = context;
    }

    public void start ()
    {

    }

    /// <summary>
    /// Order matters: the point list must exist before createDummies reads it.
    /// </summary>
    public void move (GameObject g)
    {
        _target = g.GetComponent<BaseModule>();

        setButtons();

        createPointList();
        createDummies();

        _active = true;
    }

    private void setButtons()
    {
        List<GameObject> l = new List<GameObject>();

        l.Add(BaseState.createButton(
            Stringuistics.get("ModuleMover", "cancel_button"),
            cancel, "cancel"
            ));

        Game.CONTROLLER.context.getModule<UIManagerBase>().bottomMiddle.toaster.setState(l,
            Stringuistics.get("ModuleMover", "select_location"), true);
    }

    private void createPointList()
    {
        updateModuleMap();
        _pointList = new List<Vector3>();
        // Builds the staggered grid: x runs from -10 to 11, and z gets +1 on even x, so x and z
        // always share parity (x = 0 gives z from -26 to 30, x = 1 gives z from -27 to 29).
        for (int i = -10; i < 12; i++)
        {
            for (int b = -27; b < 30; b = b + 2)
            {
                int odd = 0;

                if (i % 2 == 0)
                {
                    odd = 1;
                }

                // Cells that already hold a module are left out, so markers appear only on free
                // cells.
                if (Game.ME["modules"]
                        .where("x", i, "=")
                        .where("z", b + odd, "=")
                        .count > 0
                   )
                {
                    continue;
                }

                _pointList.Add(new Vector3(i, 0, b + odd));
            }
        }
    }

    public void updateModuleMap()
    {
        _moduleMap = new Dictionary<Vector3, int>();
        ParadigmRowSet rs = Game.ME["modules"];
        foreach (ParadigmRow pr in rs)
        {
            Vector3 v = new Vector3(Convert.ToSingle(pr["x"]), 0, Convert.ToSingle(pr["z"]));
            // Modules of type 1 are stored as 2, all others as 1.
            if (Convert.ToSingle(pr["type"]) == 1)
            {
                _moduleMap[v] = 2;
            }
            else
            {
                _moduleMap[v] = 1;
            }
        }
    }

    private bool isInPointList(Vector3 location)
    {
        foreach (Vector3 v in _pointList)
        {
            // Only an exact position match counts.
            if (Vector3.Distance(v, location) == 0)
            {
                return true;
            }
        }

        return false;
    }

    private void createDummies()
    {
        _dummies = new List<BaseDummy>();
        foreach (Vector3 v in _pointList)
        {
            GameObject g = Helpers.create("etc/grid");

            BaseDummy bd = g.AddComponent<BaseDummy>();

            Vector3 space = _context.getModule<BaseArea>().gridToSpace(v);

            // Drops each marker 50 units below the grid position.
            space += new Vector3(0, -50, 0);

            g.transform.position = space;
            _dummies.Add(bd);
        }
    }

    public void cancel()
    {
        foreach (BaseDummy bd in _dummies)
        {
            UnityEngine.Object.Destroy(bd.gameObject);
        }

        _context.getModule<BaseState>().moveEnd(_target.gameObject);
        _target = null;
        _active = false;
    }

    public void selected(BaseItem b)
    {
        Vector3 v = _context.getModule<BaseArea>().spaceToGrid(b.transform.position);

        // The module is moved locally at once; the server call has no callback here.
        _target.transform.position = b.transform.position;

        Game.CONTROLLER.server.ModuleMove(_target.row,
            (int)v.x, (int)v.z);
        cancel();
    }

    public void dispose()
    {
        if (_active)
        {
            cancel();
        }
    }
}
