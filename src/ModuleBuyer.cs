/*
 * Lets the player choose where to build a new module. The constructor finds every empty grid cell
 * next to an existing module, places a grid ghost object at each one, and puts a prompt and a
 * Cancel button in the toaster. createPointList must run before createGhosts, because the ghosts
 * are placed from _pointList. selected converts a clicked ghost's world position to grid
 * coordinates, sends the purchase request, and then cancels through BaseState. dispose clears the
 * toaster and destroys the ghosts.
 */
using UnityEngine;
using System.Collections.Generic;

public class ModuleBuyer
{
    private List<BaseDummy> _dummies = null;
    private int _typeId;
    private List<Vector3> _pointList;

///////////////////////////////////////
	public ModuleBuyer(int typeId)
	{
		_typeId = typeId;
		createPointList();
		createGhosts();
		
		var states = new List<GameObject>();
		states.Add(BaseState.createButton("Cancel", cancel, "cancel"));
		// The prompt appends the module type's name from the modules table, looked up by typeId.
		Game.CONTROLLER.context.getModule<UIManagerBase>().bottomMiddle.toaster.setState(states, "Select Location for " + TypeSelect.select("modules", typeId)["name"]);
	}
///////////////////////////////////////
    public void selected(BaseItem b)
    {
        // Only x and z are sent, truncated by the int casts; the grid y is ignored.
        Vector3 gridLoc = Game.CONTROLLER.context.getModule<BaseArea>().spaceToGrid(b.transform.position);
        Game.CONTROLLER.server.ModuleBuy(_typeId, (int)gridLoc.x, (int)gridLoc.z);
        // Cancels right after sending the request, without waiting for the server's reply.
        cancel();
    }
///////////////////////////////////////
    private void cancel()
    {
		Game.CONTROLLER.context.getModule<BaseState>().buyModuleCancel();
	}
///////////////////////////////////////
    public void dispose()
    {
		Game.CONTROLLER.context.getModule<UIManagerBase>().bottomMiddle.toaster.destroyButtons();
		Game.CONTROLLER.context.getModule<UIManagerBase>().bottomMiddle.toaster.setText(string.Empty);
        foreach (BaseDummy d in _dummies)
        {
			GameObject.Destroy(d.gameObject);
        }
        // dispose sets both lists to null once the ghosts are destroyed.
        _dummies = null;
        _pointList = null;
    }

    /////////////////////////////////////////
    private void createPointList()
    {
        _pointList = new List<Vector3>();
        ParadigmRowSet modules = Game.ME["modules"];
        foreach (ParadigmRow r in modules)
        {
            foreach(Vector3 v in ModuleMover.ADJECENTS)
            {
                // Adds each ADJECENTS offset to a module's stored x, y and z. For example, with a
                // module at (2,0,3) and an offset of (1,0,0), the cell (3,0,3) is kept only if no
                // module occupies it and it is not already in the list.
                Vector3 test = new Vector3(System.Convert.ToSingle(r["x"]) + v.x,
                                              System.Convert.ToSingle(r["y"]) + v.y,
                                              System.Convert.ToSingle(r["z"]) + v.z);
                if(!moduleExistsAt(test) && !isInPointList(test))
                {
                    _pointList.Add(test);
                }
            }
        }
    }
    
    //////////////////////////////////////////
    private bool isInPointList(Vector3 location)
    {
		foreach (Vector3 v in _pointList)
        {
            // A distance of exactly zero means the same coordinates, so duplicates are dropped
            // only on an exact match.
            if (Vector3.Distance(v, location) == 0) { return true; }
        }
        return false;
    }
    
    //////////////////////////////////////////
    private bool moduleExistsAt(Vector3 location)
    {
		ParadigmRowSet modules = Game.ME["modules"];
        foreach (ParadigmRow r in modules)
        {
            // Compares the converted floats exactly, and checks each module row against the
            // candidate cell.
            if (System.Convert.ToSingle(r["x"]) == location.x
                && System.Convert.ToSingle(r["y"]) == location.y
                && System.Convert.ToSingle(r["z"]) == location.z) 
				{ return true; }
        }
        return false;
    }

    /////////////////////////////////////////
    private void createGhosts()
    {
        _dummies = new List<BaseDummy>();
        foreach(Vector3 v in _pointList)
        {
			GameObject grid = Helpers.create("etc/grid");
			BaseDummy bd = grid.AddComponent<BaseDummy>();
            Vector3 ghostLocation = Game.CONTROLLER.context.getModule<BaseArea>().gridToSpace(v);
            // Each ghost is lowered 50 units below the world position of its grid cell.
            ghostLocation += new Vector3(0,-50f,0);
			grid.transform.position = ghostLocation;
            _dummies.Add(bd);
        }
    }
}
