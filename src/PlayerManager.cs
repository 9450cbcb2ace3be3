/*
 * Owns one Player per User under a shared container object and maps data rows to scene objects.
 * Players are created lazily on first request, and a null user maps to a single shared neutral
 * user. Most lookups search the container's child components, while rowToCraft scans the global
 * BaseItem.ALL list instead.
 */
using System.Collections.Generic;
using UnityEngine;

public class PlayerManager : IModule
{
	private Dictionary<User, Player> _players = new Dictionary<User, Player>();
	private User _neutral;
	private GameObject _gameObject;

	public PlayerManager ()
    {
        _gameObject = Helpers.create("etc/Players");
        // The container is parented under the BaseArea module, so the context must already hold
        // that module when this is constructed.
        _gameObject.transform.SetParent(Game.CONTROLLER.context.getModule<BaseArea>().transform);
    }

    public void start()
    {
    }
    
    public Player GetPlayer(User u)
    {
        string playerId = null;

        if (u == null)
        {
            // The neutral user is created once with id "-1" and reused, so every null request
            // returns the same player.
            if (_neutral == null) { _neutral = new User("-1", "user", Game.ME.paradigm); }
            u = _neutral;
            playerId = "neutral";
        }
        else
        {
            playerId = u.id;
        }

        // Players are keyed by the User object itself.
        if (_players.ContainsKey(u) == false)
        {
            this._players[u] = Player.Create(playerId);
            _players[u].gameObject.transform.SetParent(this._gameObject.transform);
        }

        return this._players[u];
    }
    
    public BaseModule rowToModule(ParadigmRow row)
    {
        // Only components under the players' container are searched, and by Unity's default
        // inactive objects are skipped.
        BaseModule[] modules = _gameObject.GetComponentsInChildren<BaseModule>();
        for (int i = 0; i < modules.Length; ++i)
        {
            if (modules[i].row == row)
            {
                return modules[i];
            }
        }
        return null;
    }
    
    public BaseShip rowToShip(ParadigmRow row)
    {
        BaseShip[] modules = _gameObject.GetComponentsInChildren<BaseShip>();
        foreach (BaseShip b in modules)
        {
            if (b.row == row) { return b; }
        }
        return null;
    }
    
    public BaseCraft rowToCraft(ParadigmRow row)
    {
        string setName = row.rowSet.name;
        // Rows from any other set cannot be crafts, so the scan is skipped.
        if (setName != "interceptors" && setName != "ships" && setName != "capital_ships") { return null; }

        int count = BaseItem.ALL.Count;
        BaseItem item = null;
        BaseCraft craft = null;
        for (int i = 0; i < count; ++i)
        {
            item = BaseItem.ALL[i];
            if (item is BaseCraft == false) { continue; }

            craft = (BaseCraft)item;
            if (craft.row == row) { return craft; }
        }

        return null;
    }
    
    public BaseCapitalShip rowToCapShip(ParadigmRow row)
    {
        BaseCapitalShip[] modules = _gameObject.GetComponentsInChildren<BaseCapitalShip>();
        foreach (BaseCapitalShip b in modules)
        {
            if (b.row == row) { return b; }
        }
        return null;
    }

    public GameObject gameObject
    {
        get { return _gameObject; }
    }

    public Transform transform
    {
        get { return _gameObject.transform; }
    }
    
    public void dispose()
    {
        // Destroying the container also removes every Player object parented under it.
        GameObject.Destroy(_gameObject);
    }
}
