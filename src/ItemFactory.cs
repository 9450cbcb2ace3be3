/*
 * Builds the scene objects of this game: capital ships, ships with their interceptors and escorts,
 * pylons, modules, portals, drops, projectiles and markers. Most creators follow one path:
 * instantiate a prefab by path key, attach or fetch a Base component, give it its data row, call
 * startVitals, parent it under the owning player's object, and for craft, add it to a fleet. The
 * AI component is then picked from the context: a ContextRift instance first, then the context's
 * mode. createShipGroup, resurrect and cloneCraft all reuse createShip, createInterceptor and
 * createEscort. The context and a static tower counter are the only shared state; events report
 * new ships to listeners.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// Every creator resolves its player through PlayerManager, but some go through _context and others
/// through Game.CONTROLLER.context, so both must point at usable modules when these methods run.
/// </summary>
public class ItemFactory : IModule {

    /// <summary>
    /// The context this factory was built for; whether it is a ContextRift and its mode decide
    /// which AI and ability setup each craft receives.
    /// </summary>
    protected Context _context;

    public ItemFactory(Context context) {
        _context = context;
	}

    // A static counter used to allow procedural placement of towers
    public static int _TOWER_COUNTER = 0;

    public delegate void HostShipAdded(ParadigmRow ship, BaseCraft shipBaseItem);

    /// <summary>
    /// Raised through notifyShipAdd by createShip and createCapitalShip only; interceptors and
    /// escorts never raise it.
    /// </summary>
    public event HostShipAdded HOST_SHIP_ADDED;
    
    public delegate void ShipGroupAdded(ParadigmRow ship, BaseCraft shipBaseItem);

    /// <summary>
    /// Raised once at the end of createShipGroup, after the host, all interceptors and all escorts
    /// exist, with the host's BaseCraft.
    /// </summary>
    public event HostShipAdded SHIP_GROUP_ADDED;

    public delegate void CapitalShipAdded(ParadigmRow ship, BaseCraft shipBaseItem);

    /// <summary>
    /// Raised by createCapitalShip right after HOST_SHIP_ADDED, so listeners on both see a capital
    /// ship twice.
    /// </summary>
    public event HostShipAdded CAPITAL_SHIP_ADDED;

    public void start()
    {

    }

    /// <summary>
    /// Builds the fleet hub for the player named by Game.CONTROLLER.contextFleet.who, not
    /// necessarily the local player.
    /// </summary>
    public GameObject createFleetHub() {
        
        string key = "fleetHub/fleetHub";
        GameObject fleetHub = Helpers.create(key);

        Player p = _context.getModule<PlayerManager>().GetPlayer(Game.CONTROLLER.contextFleet.who);
        fleetHub.transform.SetParent(p.gameObject.transform);

        // Assumes the prefab's second child holds the bay buttons, at least eight of them, in
        // order.
        GameObject cButtons = fleetHub.transform.GetChild(1).gameObject;

        // Each of the eight buttons gets its own bay, placed 170 units back on the button's local
        // z axis.
        for (int i = 0; i < 8; i++) {
            GameObject hubBay = Helpers.create("fleetHub/fleetHubBay");
            hubBay.name = "fleetHubBay";
            GameObject button = cButtons.transform.GetChild(i).gameObject;
            hubBay.transform.SetParent(button.transform);
            hubBay.transform.localRotation = new Quaternion(0, 0, 0, 0);
            hubBay.transform.localPosition = new Vector3(0, 0, -170);
        }
      
        return fleetHub;
    
    }

    /// <summary>
    /// The model comes from the alliance_modules type looked up by placementType's type_id; a null
    /// placementRow picks the generic base model, though the type lookup still runs first.
    /// </summary>
    public GameObject createAllianceModule(TypeRow<string, object> placementType, ParadigmRow placementRow) {
        TypeRow<string, object> type = TypeSelect.select("alliance_modules", placementType.getInt("type_id"));

        GameObject module;

        string key = (placementRow == null) ? "amodules/aBase" : "amodules/"+type.getString("model");
        module = Helpers.create(key);

        BaseAllianceModule baseModule = module.AddComponent<BaseAllianceModule>();
        baseModule.row = placementRow;
        baseModule.placementType = placementType;

        //get the players gameobject
        Player p = _context.getModule<PlayerManager>().GetPlayer(Game.ME);

        module.transform.SetParent(p.gameObject.transform);

        return module;
    }

    /// <summary>
    /// Picks the tower color in rotation from the static counter: counter 0 gives riftTowerGreen, 1
    /// red, 2 blue, 3 green again, since 3 % 3 is 0.
    /// </summary>
    public GameObject createPylon(User owner, Vector3 location) {
        
        List<string> forTower = new List<string>{"riftTowerGreen", "riftTowerRed", "riftTowerBlue"};

        string key = "modules/" + forTower[_TOWER_COUNTER % forTower.Count];
        GameObject tower = Helpers.create(key);
        _TOWER_COUNTER += 1;

        //get the players gameobject
        Player p = Game.CONTROLLER.context.getModule<PlayerManager>().GetPlayer(owner);
        // location is applied as a local position, so it is relative to the owner's player object.
        tower.transform.SetParent(p.gameObject.transform);
        tower.transform.localPosition = location;      
        
        BasePylon pylon = tower.AddComponent<BasePylon>();
        // Vitals are started before the AI component is attached.
        pylon.startVitals();
        tower.AddComponent<AIRiftPylon>();

        return tower;
    
    }
    
    /// <summary>
    /// Unlike createPylon, this tower always belongs to the local player, takes its model path from
    /// the caller and is made friendly before getting building AI.
    /// </summary>
    public GameObject createDefesePylon(Vector3 location, string modelPath) {
        
        string key = "modules/" + modelPath;
        GameObject tower = Helpers.create(key);

        //get the players gameobject
        Player p = Game.CONTROLLER.context.getModule<PlayerManager>().GetPlayer(Game.ME);
        tower.transform.SetParent(p.gameObject.transform);
        tower.transform.localPosition = location;      
        
        BasePylon pylon = tower.AddComponent<BasePylon>();
      
        pylon.startVitals();

        pylon.becomeFriendly();

        tower.AddComponent<AIBuilding>();

        return tower;
    
    }

    /// <summary>
    /// The bare catch falls back to the generic "modules/module" prefab when reading the model or
    /// creating it throws for any reason.
    /// </summary>
    public GameObject createModule (ParadigmRow module) {
        GameObject g;
        try {
            g = Helpers.create("modules/"+module.type()["model"]);
        } catch {
            g = Helpers.create("modules/module");
        }
        BaseModule bm = g.AddComponent<BaseModule>();
        bm.row = module;
        bm.startVitals();
        
        //get the players gameobject
        Player p = _context.getModule<PlayerManager>().GetPlayer(module.rowSet.paradigmObject as User);
        g.transform.SetParent(p.gameObject.transform);
        
        // Only modules whose type has defense equal to 1 get an AI: home and visit modes get the
        // cannon spin component, every other mode gets AIDefenseModule.
        if (Convert.ToInt32(module.type()["defense"]) == 1) {
            if(_context.mode == Context.CONTEXT_MODE.HOME || _context.mode == Context.CONTEXT_MODE.VISIT) {
                AICannonSpin cs = g.AddComponent<AICannonSpin>();
            } else {
                AIDefenseModule dm = g.AddComponent<AIDefenseModule>();
            }
        } 

        // Team 0 marks the local player's side and 1 everyone else; the test compares the row
        // set's owner with Game.ME.
        bm.team = (Game.ME == module.rowSet.paradigmObject) ? 0 : 1;

        return g;
    }

    /// <summary>
    /// The portal prefab is nested in an empty container, and BasePortal sits on the container
    /// rather than the prefab; team defaults to 1.
    /// </summary>
    public GameObject createPortal(Vector3 position, int team = 1) {
        
        //we are creating a container as a means to doing an extra, parented rotation. this is used
        //because the player will always want to appear in the direction that they are facing while
        //transitioning between areas. this aids that.
        
        GameObject containerObject = new GameObject();
        
        GameObject portal = Helpers.create("modules/portal");
        portal.transform.SetParent(containerObject.transform, false);

        BasePortal bp = containerObject.AddComponent<BasePortal>();
        bp.team = team;

        // The position is set while the container has no parent, and SetParent with false keeps
        // local values, so position ends up relative to the BaseArea transform.
        containerObject.transform.position = position;
        containerObject.transform.SetParent(Game.CONTROLLER.context.getModule<BaseArea>().transform, false);

        return containerObject;
    }

    /// <summary>
    /// Builds a capital ship from a template plus a pooled model chosen by the rarity row. With
    /// setPosition true the height is forced to 75. The ship joins fleetJoined's id, or fleet 1
    /// when fleetJoined is null.
    /// </summary>
    public GameObject createCapitalShip(ParadigmRow capShip, ParadigmRow fleetJoined, Vector3 point, bool forceFriendly = false, bool isResurrection = false, bool setPosition = true) {
        
        TypeRow<string, object> type = TypeSelect.select("capital_ship_rarities", (object)capShip.getInt("rarity"));

        if (setPosition) {
            point.y = 75f;
        }

        GameObject ent = Helpers.create("etc/cs_template", point);
        ent.name = type.getString("model");

        GameObject model = Game.CONTROLLER.context.getModule<ShipPool>().getFromPool("aships/", type.getString("model"));

        model.transform.SetParent(ent.transform);
        model.transform.localPosition = Vector3.zero;
        model.transform.localRotation = Quaternion.identity;

        int skinID = capShip.getInt("skin");

        // A skin id of 0 means no skin. The callback only swaps the material if the pooled model
        // is still active when it runs.
        if (skinID != 0) {

            TypeRow<string, object> skin = TypeSelect.select ("skins", skinID);

            SkinLoader.LoadSkin(skin.getString ("skin", true), skin.getInt ("version"), model.name, (Material m) => {            
                if (model.GetActive())
                    model.GetComponent<MeshRenderer>().sharedMaterial = m;
            });

        }

        BaseCapitalShip baseCapShip = ent.GetComponent<BaseCapitalShip>();
        baseCapShip.row = capShip;
        baseCapShip.startVitals();

        // The resurrected flag is set after startVitals, on the vitals that call set up.
        if (isResurrection) {
            baseCapShip.vitals.resurrected = true;
        }

        //get the players gameobject
        Player p = _context.getModule<PlayerManager>().GetPlayer(capShip.rowSet.paradigmObject as User);

        //what fleet did this capital ship belong to?
        p.getFleet(fleetJoined == null ? 1 : (int)fleetJoined.getInt("id")).AddShip(baseCapShip, p);

        // A ContextRift is checked before any mode, so a rift context takes this branch whatever
        // its mode. This branch does not set team, while the final branch does. SHIP_SKINNER mode
        // gets no AI at all.
        if(_context is ContextRift) {
            ent.AddComponent<AIRiftCraft>();

            // Sub-vitals are started before passives are instantiated and before
            // TheCreator.Create, both here and in the final branch.
            baseCapShip.vitals.subVitals.start();

            _context.getModule<AbilityCore>().instantiatePassivesFor(baseCapShip);

            TheCreator.Create(baseCapShip);

        } else if(_context.mode == Context.CONTEXT_MODE.HOME || _context.mode == Context.CONTEXT_MODE.VISIT) {
            ent.AddComponent<AIShipExplore>();
        } else if (_context.mode == Context.CONTEXT_MODE.FLEET) {
            ent.AddComponent<AIFleetHubCraft>();
            TheCreator.Create(baseCapShip);
        } else if(_context.mode == Context.CONTEXT_MODE.SHIP_SKINNER) {
            
        } else {
            ent.AddComponent<AIRiftCraft>();

            baseCapShip.team = (Game.ME == capShip.rowSet.paradigmObject) ? 0 : 1;

            baseCapShip.vitals.subVitals.start();

            _context.getModule<AbilityCore>().instantiatePassivesFor(baseCapShip);

            TheCreator.Create(baseCapShip);

        }

        // Friendliness is applied after the AI branch, so it is set on top of whatever the branch
        // did.
        if (forceFriendly) {
            BaseItem entItem = ent.GetComponent<BaseItem>();
            entItem.becomeFriendly();
        }

        // The world position is applied again after the components have been added, using the
        // possibly height-adjusted point.
        ent.transform.position = point;

        // Order matters to listeners: HOST_SHIP_ADDED first, then CAPITAL_SHIP_ADDED, then the
        // collider is added.
        notifyShipAdd(capShip, baseCapShip);

        if(CAPITAL_SHIP_ADDED != null)
            CAPITAL_SHIP_ADDED(capShip, baseCapShip);
        
        addCollider(baseCapShip);

        return ent;
    }
    
    /// <summary>
    /// Creates a host ship and everything it carries, and returns the host first, then every
    /// interceptor, then every escort. With setPosition the heights are 75 for the host, 30 for
    /// interceptors and 75 again for escorts. point defaults to the origin.
    /// </summary>
    public List<GameObject> createShipGroup(ParadigmRow ship, Vector3 point = new Vector3(), bool forceFriendly = false, bool setPosition = true) {

        List<GameObject> gameObjectList = new List<GameObject> ();

        // The row set's owner supplies the interceptors and ships tables searched below.
        User user = ship.rowSet.paradigmObject as User;

        if (setPosition) {
            point.y = 75;
        }

        GameObject entityShip = createShip(ship, point);

        BaseShip baseShip = entityShip.GetComponent<BaseShip> ();

        gameObjectList.Add(entityShip);

        if (forceFriendly) {
            BaseItem itemShip = entityShip.GetComponent<BaseItem>();
            itemShip.becomeFriendly();
        }

        if (setPosition) {
            point.y = 30;
        }

        // Each interceptor row hosted by this ship spawns count plus fuses craft; for example
        // count 3 with fuses 2 gives five objects with indexes 0 to 4, each also registered on the
        // host's interceptorsList.
        ParadigmRowSet interceptorsForShip = user["interceptors"].where("host_ship", Convert.ToInt32(ship["id"]), "=");
        foreach (ParadigmRow interceptor in interceptorsForShip) {
            for (int i = 0, numberOfInterceptors = (Convert.ToInt32(interceptor.type()["count"])+Convert.ToInt32(interceptor["fuses"])); i < numberOfInterceptors; i++) {
                //create an interceptor
                GameObject ent = createInterceptor(interceptor,ship, entityShip, point, false, i);

                baseShip.interceptorsList.Add(ent.GetComponent<BaseInterceptor>());

                if (forceFriendly) {
                    BaseItem entItem = ent.GetComponent<BaseItem>();
                    entItem.becomeFriendly();
                }

                gameObjectList.Add(ent);
                
            }
        }

        if (setPosition) {
            point.y = 75;
        }

        // Escorts are rows of the same user's ships table whose host_ship is this ship's id, one
        // object per row.
        ParadigmRowSet escortsForShip = user["ships"].where("host_ship", Convert.ToInt32(ship["id"]), "=");
        foreach (ParadigmRow escort in escortsForShip) {

            GameObject ent = createEscort(escort,ship, entityShip, point);

            baseShip.escortsList.Add(ent.GetComponent<BaseEscort>());

            if (forceFriendly) {
                BaseItem entItem = ent.GetComponent<BaseItem>();
                entItem.becomeFriendly();
            }

            gameObjectList.Add(ent);
                
         }

        if(SHIP_GROUP_ADDED != null)
            SHIP_GROUP_ADDED(ship, entityShip.GetComponent<BaseCraft>());

        return gameObjectList;
    }

    /// <summary>
    /// Builds a standalone ship from the template and a pooled model named by its type, and puts it
    /// in the fleet given by its own fleet column. It raises HOST_SHIP_ADDED but not
    /// CAPITAL_SHIP_ADDED.
    /// </summary>
    public GameObject createShip(ParadigmRow ship, Vector3 point, bool isResurrection = false) {
        
        GameObject ent = Helpers.create("etc/ship_template", point);
        ent.name = ship.type()["model"] as string;

        GameObject model = Game.CONTROLLER.context.getModule<ShipPool>().getFromPool("ships/", ship.type()["model"] as string);

        int skinID = ship.getInt("skin");

        // The skin request is made before the model is parented; the callback only touches the
        // material if the model is active when it runs.
        if (skinID != 0) {

            TypeRow<string, object> skin = TypeSelect.select ("skins", skinID);

            SkinLoader.LoadSkin(skin.getString ("skin", true), skin.getInt ("version"), model.name, (Material m) => {            
                if (model.GetActive())
                    model.GetComponent<MeshRenderer>().sharedMaterial = m;
            });

        }

        model.transform.SetParent(ent.transform);
        model.transform.localPosition = Vector3.zero;
        model.transform.localRotation = Quaternion.identity;

        BaseShip baseShip = ent.GetComponent<BaseShip>();
        baseShip.row = ship;
        baseShip.startVitals();

        if (isResurrection) {
            baseShip.vitals.resurrected = true;
        }

        //get the players gameobject
        Player p = _context.getModule<PlayerManager>().GetPlayer(ship.rowSet.paradigmObject as User);

        //what fleet did this ship belong to?
        p.getFleet(ship["fleet"]).AddShip(baseShip, p);

        // Same context routing as for capital ships: rift contexts first, then home or visit,
        // fleet, ship skinner (no AI), and otherwise rift AI with a team assignment.
        if(_context is ContextRift) {
            
            ent.AddComponent<AIRiftCraft>();
        
            _context.getModule<AbilityCore>().instantiatePassivesFor(baseShip);

            TheCreator.Create(baseShip);
        }
        else if(_context.mode == Context.CONTEXT_MODE.HOME || _context.mode == Context.CONTEXT_MODE.VISIT) {
            ent.AddComponent<AIShipExplore>();
        } else if (_context.mode == Context.CONTEXT_MODE.FLEET) {
            
            ent.AddComponent<AIFleetHubCraft>();
            TheCreator.Create(baseShip);
        } else if(_context.mode == Context.CONTEXT_MODE.SHIP_SKINNER) {
            
        } else {
            ent.AddComponent<AIRiftCraft>();
            
            baseShip.team = (Game.ME == ship.rowSet.paradigmObject) ? 0 : 1;

            _context.getModule<AbilityCore>().instantiatePassivesFor(baseShip);

            TheCreator.Create(baseShip);

        }

        notifyShipAdd (ship, baseShip);
        
        addCollider(baseShip);

        return ent;
    }

    /// <summary>
    /// Adds a sphere collider child only when the config is PlayerAll and the craft's row belongs
    /// to the local player. SetParent with false keeps the prefab's local offsets relative to the
    /// craft. The radius is the craft's colliderSize.
    /// </summary>
    private void addCollider(BaseCraft c) {
        
        if(ContextConfig.ItemFactory_shipColliders == ContextConfig.ItemFactory_ShipColliders.PlayerAll 
            && c.row.rowSet.paradigmObject == Game.ME
        ) {
            GameObject g = Helpers.create("etc/craftCollider");
            g.transform.SetParent(c.gameObject.transform, false);
            g.GetComponent<SphereCollider>().radius = c.colliderSize;
        }
        
    }

    /// <summary>
    /// Capital ships read their fleet from their first capital_ship_joins row. Other rows use their
    /// fleet column, falling back to the host ship's fleet when it is 0 and a host is set. Example:
    /// fleet 0, host_ship 12, ship 12 in fleet 3 gives 3; fleet 0 with no host stays 0.
    /// </summary>
    private int detectFleet(ParadigmRow row) {
        if(row.rowSet.name == "capital_ships") {
            return row.rowSet.paradigmObject["capital_ship_joins"].where("capital_ship", row.getInt("id"), "=").first().getInt("fleet");
        } else {
            int fleet = row.getInt("fleet");
            if(fleet == 0 && row.getInt ("host_ship") != 0) {
                ParadigmRow hostShip = row.rowSet.paradigmObject["ships"].get(row.getString ("host_ship"));
                fleet = hostShip.getInt("fleet");
            }   
            return fleet;
        }
    }

    /// <summary>
    /// Returns null for a null row. Otherwise the interceptor stores its index and host, and joins
    /// the fleet that detectFleet reports for the host ship row, so it follows its host.
    /// </summary>
    public GameObject createInterceptor(ParadigmRow inter, ParadigmRow hostShip, GameObject hostShipObject, Vector3 point, bool isResurrection = false, int interceptorIndex = 0) {
       
        if(inter == null)
            return null;

        GameObject ent = Helpers.create("etc/interceptor_template", point);
        ent.name = inter.type()["model"] as string;

        GameObject model = Game.CONTROLLER.context.getModule<ShipPool>().getFromPool("interceptors/", inter.type()["model"] as string);

        model.transform.SetParent(ent.transform);
        model.transform.localPosition = Vector3.zero;
        model.transform.localRotation = Quaternion.identity;

        BaseInterceptor baseInter = ent.GetComponent<BaseInterceptor>();
        baseInter.interceptorIndex = interceptorIndex;
        baseInter.row = inter;
        baseInter.hostShip = hostShip;
        baseInter.hostShipObject = hostShipObject;
        baseInter.startVitals();

        if (isResurrection) {
            baseInter.vitals.resurrected = true;
        }

        //get the players gameobject
        Player p = _context.getModule<PlayerManager>().GetPlayer(inter.rowSet.paradigmObject as User);
        
        p.getFleet(detectFleet(hostShip)).AddShip(baseInter, p);

        // Scale is reset to 1 on the root after the fleet has taken the craft.
        baseInter.transform.localScale = new Vector3(1, 1, 1);

        int skinID = inter.getInt("skin");

        if (skinID != 0) {

            TypeRow<string, object> skin = TypeSelect.select ("skins", skinID);

            SkinLoader.LoadSkin(skin.getString ("skin", true), skin.getInt ("version"), model.name, (Material m) => {
               if (model.GetActive())
                model.GetComponent<MeshRenderer>().sharedMaterial = m;
            });

        }

        // Interceptors use AIInterceptorExplore in home and visit modes. Otherwise the routing
        // matches createShip, including team assignment only in the final branch.
        if(_context is ContextRift) {
            ent.AddComponent<AIRiftCraft>();

            _context.getModule<AbilityCore>().instantiatePassivesFor(baseInter);
        
            TheCreator.Create(baseInter);

        } else if(_context.mode == Context.CONTEXT_MODE.HOME || _context.mode == Context.CONTEXT_MODE.VISIT) {
            ent.AddComponent<AIInterceptorExplore>();

        } else if (_context.mode == Context.CONTEXT_MODE.FLEET) {
            ent.AddComponent<AIFleetHubCraft>();
            TheCreator.Create(baseInter);
        } else if(_context.mode == Context.CONTEXT_MODE.SHIP_SKINNER) {
            
        } else {
            ent.AddComponent<AIRiftCraft>();
            
            baseInter.team = (Game.ME == inter.rowSet.paradigmObject) ? 0 : 1;

            _context.getModule<AbilityCore>().instantiatePassivesFor(baseInter);
        
            TheCreator.Create(baseInter);

        }
        
        addCollider(baseInter);

        return ent;
    }
    
    /// <summary>
    /// Builds an escort from the ship's model, sets its host row and object, and puts it in the
    /// host's fleet via detectFleet.
    /// </summary>
    public GameObject createEscort(ParadigmRow ship, ParadigmRow hostShip, GameObject hostShipObject, Vector3 point, bool isResurrection = false) {
        
        GameObject ent = Helpers.create("etc/escort_template", point);
        ent.name = ship.type()["model"] as string;

        GameObject model = Game.CONTROLLER.context.getModule<ShipPool>().getFromPool("ships/", ship.type()["model"] as string);

        model.transform.SetParent(ent.transform);
        model.transform.localPosition = Vector3.zero;
        model.transform.localRotation = Quaternion.identity;

        BaseEscort baseEscort = ent.GetComponent<BaseEscort>();
        baseEscort.row = ship;
        baseEscort.hostShip = hostShip;
        baseEscort.hostShipObject = hostShipObject;
        baseEscort.startVitals();

        if (isResurrection) {
            baseEscort.vitals.resurrected = true;
        }

        //get the players gameobject
        Player p = _context.getModule<PlayerManager>().GetPlayer(ship.rowSet.paradigmObject as User);
        p.getFleet(detectFleet(hostShip)).AddShip(baseEscort, p);
        
        // The MeshRenderer sits on the model itself, so this shrinks the whole model to 70 percent
        // while the template root keeps its scale.
        model.GetComponent<MeshRenderer>().transform.localScale = new Vector3((float)0.7, (float)0.7, (float)0.7);

        int skinID = ship.getInt("skin");

        if (skinID != 0) {

            TypeRow<string, object> skin = TypeSelect.select ("skins", skinID);

            SkinLoader.LoadSkin(skin.getString ("skin", true), skin.getInt ("version"), model.name, (Material m) => {            
                if (model.GetActive())
                    model.GetComponent<MeshRenderer>().sharedMaterial = m;
            });

        }

        // RUSH mode, read from Game.CONTROLLER.context, shares the rift setup. There is no
        // SHIP_SKINNER branch here, so that mode falls to the final branch.
        if(_context is ContextRift || Game.CONTROLLER.context.mode == Context.CONTEXT_MODE.RUSH) {

            ent.AddComponent<AIRiftCraft>();

            // The escort_bonus ability is created at the escort row's level only when the bonus id
            // is positive and this is not a resurrection, so a revived escort does not receive it
            // again.
            if(Convert.ToInt32 (ship.type ()["escort_bonus"]) > 0 && !isResurrection) {
                _context.getModule<AbilityCore>().instantiateAbility(Convert.ToInt32 (ship.type ()["escort_bonus"]), Convert.ToInt32 (ship ["level"]), baseEscort, ship, null, true);
            }

            _context.getModule<AbilityCore>().instantiatePassivesFor(baseEscort);

            TheCreator.Create(baseEscort);

        } else if(_context.mode == Context.CONTEXT_MODE.HOME || _context.mode == Context.CONTEXT_MODE.VISIT) {
            ent.AddComponent<AIEscortExplore>();
        } else if (_context.mode == Context.CONTEXT_MODE.FLEET) {
            ent.AddComponent<AIFleetHubCraft>();
            TheCreator.Create(baseEscort);
        } else {

            ent.AddComponent<AIRiftCraft>();
            
            ent.GetComponent<BaseEscort>().team = (Game.ME == ship.rowSet.paradigmObject) ? 0 : 1;

            if(Convert.ToInt32 (ship.type ()["escort_bonus"]) > 0 && !isResurrection) {
                _context.getModule<AbilityCore>().instantiateAbility(Convert.ToInt32 (ship.type ()["escort_bonus"]), Convert.ToInt32 (ship ["level"]), baseEscort, ship, null, true);
            }
            _context.getModule<AbilityCore>().instantiatePassivesFor(baseEscort);
            TheCreator.Create(baseEscort);

        }
        
        addCollider(baseEscort);

        return ent;
    }

    /// <summary>
    /// Does nothing while fire is paused. Projectile types whose style is "bullet" go to
    /// ProjectileManager; any other style takes a pooled BaseProjectile object and is configured
    /// through its AIRiftProjectile.
    /// </summary>
    public void createProjectile(object projectileType, GameObject shooter, GameObject target, ProjectilePayload payload) {

        //is the player paused from firing?
        if(Game.CONTROLLER.context.getModule<PauseManager>().isPaused(PauseManager.PauseType.Fire)) {
            
            return;
            
        }
        
        // The type arrives as object and is converted once, so boxed numbers or numeric strings
        // both work with Convert.
        int projectileTypeCast = Convert.ToInt32(projectileType);

        //let's check if the projectile we want to create is beam or a bullet
        if(TypeSelect.select("projectiles", projectileTypeCast).getString("style", true) == "bullet") {
            
            ProjectileManager.GetInstance().createProjectile(
                type: projectileTypeCast,
                shooter: shooter,
                target: target,
                payload: payload
            );
            
            
        } else {
            //order of ops shouldnt matter in launching the beam projectile, so let the managed projects run amok

            GameObject g = BaseProjectile.getFromPool();
            AIRiftProjectile arProj = g.GetComponent<AIRiftProjectile>();
            arProj.setParams(projectileTypeCast, shooter, target, payload);
            
        }

        
    }

    /// <summary>
    /// Position is set before parenting with worldPositionStays false, so the waypoint location
    /// becomes relative to the PlayerManager's parent.
    /// </summary>
    public GameObject createWaypointIndicator(Waypoint w) {
        GameObject g = Helpers.create("etc/waypointRing", null, true);
        g.transform.position = w.location;
        g.transform.SetParent(Game.CONTROLLER.context.getModule<PlayerManager>().transform.parent, false);
        BaseWaypointIndicator wpw = g.AddComponent<BaseWaypointIndicator>();

        return g;
        
    }

    /// <summary>
    /// Wraps the drop visual in an empty container that carries BaseDroppable and the payload. Item
    /// and XP drops pick a prefab by rarity 1 to 5, currency drops by sub-type 3 to 6, and chests
    /// use a single prefab.
    /// </summary>
    public GameObject createDroppable(DroppablePayload payload) {
        
        
        GameObject containerObject = new GameObject();
        
        GameObject droppable = null;
        
        if(payload.droppableType == DroppablePayload.DropperableType.Item) {
            if(payload.rarity == 1) {
                droppable = Helpers.create("etc/drop/dropItemCommon");
            } else if(payload.rarity == 2) {
                droppable = Helpers.create("etc/drop/dropItemRare");
            } else if(payload.rarity == 3) {
                droppable = Helpers.create("etc/drop/dropItemEpic");
            } else if(payload.rarity == 4) {
                droppable = Helpers.create("etc/drop/dropItemLegendary");
            } else if(payload.rarity == 5) {
                droppable = Helpers.create("etc/drop/dropItemImmortal");
            }
        } else if(payload.droppableType == DroppablePayload.DropperableType.Currency) {
            
            int currencyType = Convert.ToInt32(payload.subType);
            
            if(currencyType == 3) {
                droppable = Helpers.create("etc/drop/dropCurrencyMatterCold");
            } else if(currencyType == 4) {
                droppable = Helpers.create("etc/drop/dropCurrencyMatterDark");
            } else if(currencyType == 5) {
                droppable = Helpers.create("etc/drop/dropCurrencyMatterOmega");
            } else if(currencyType == 6) {
                droppable = Helpers.create("etc/drop/dropCurrencyMatterPrime");
            }
            
            // Currency visuals scale with the payload weight; only the item/itemGeo child is
            // resized, not the container.
            float baseC = this.calcCurrencyScale(payload.weight);
            
            Vector3 containerScale = new Vector3(baseC, baseC, baseC);
            
            droppable.transform.Find("item/itemGeo").localScale = containerScale;
            
            // Zeroed while unparented, so after SetParent with false the visual sits at the
            // container's origin.
            droppable.transform.position = Vector3.zero;
            
            
        }else if(payload.droppableType == DroppablePayload.DropperableType.XP) {
            if(payload.rarity == 1) {
                droppable = Helpers.create("etc/drop/dropXpCommon");
            } else if(payload.rarity == 2) {
                droppable = Helpers.create("etc/drop/dropXpRare");
            } else if(payload.rarity == 3) {
                droppable = Helpers.create("etc/drop/dropXpEpic");
            } else if(payload.rarity == 4) {
                droppable = Helpers.create("etc/drop/dropXpLegendary");
            } else if(payload.rarity == 5) {
                droppable = Helpers.create("etc/drop/dropXpImmortal");
            }
            // XP drops are renamed "dropXp" whatever their rarity; other drops keep the prefab's
            // instance name.
            droppable.name = "dropXp";
        } else if (payload.droppableType == DroppablePayload.DropperableType.Chest) {
            droppable = Helpers.create("etc/drop/dropChest");
        }
        droppable.transform.SetParent(containerObject.transform, false);

        BaseDroppable dp = containerObject.AddComponent<BaseDroppable>();
        dp.payload = payload;
        // The container is placed under the PlayerManager's parent, not under any player object.
        containerObject.transform.SetParent(Game.CONTROLLER.context.getModule<PlayerManager>().transform.parent, false);

        return containerObject;
    }
    
    /// <summary>
    /// Returns 1 plus the amount divided by 100, with the added part capped at 1. For example, 50
    /// gives 1.5 and 250 gives 2. A negative amount is not clamped, so -50 gives 0.5.
    /// </summary>
    public float calcCurrencyScale(float currencyAmount) {
        
        float newScale = 1;
        
        const float divisor = 100;
        newScale += Mathf.Min(1, currencyAmount / divisor);
        
        return newScale;
    }

    /// <summary>
    /// Marks the old item's vitals as resurrected and recreates the same kind of craft with the
    /// resurrection flag. The new craft is then moved to the old object's exact position, so the
    /// height chosen per branch is overwritten. health is a percentage: 40 sets plating to 0.4.
    /// Items that are not ships, interceptors or escorts return null.
    /// </summary>
    public GameObject resurrect(GameObject g, float health) {
        GameObject newClone = null;

        BaseItem item = g.GetComponent<BaseItem>();
        item.vitals.resurrected = true;

        // Each test converts with as and relies on UnityEngine.Object's bool conversion, so a
        // failed cast counts as false and the next branch is tried.
        if(item as BaseShip) {
            
            Vector3 point = item.transform.position;
            point.y = 75;
            newClone = createShip((item as BaseShip).row, point, true);
            
        } else if (item as BaseInterceptor) {
            Vector3 point = item.transform.position;
            point.y = 30;
            newClone = createInterceptor((item as BaseInterceptor).row, (item as BaseInterceptor).hostShip, (item as BaseInterceptor).hostShipObject, point, true);
        } else if (item as BaseEscort) {
            Vector3 point = item.transform.position;
            point.y = 75;
            newClone = createEscort((item as BaseEscort).row, (item as BaseEscort).hostShip, (item as BaseEscort).hostShipObject, point, true);
        }

        if (newClone != null) {
            newClone.transform.position = g.transform.position;

            newClone.GetComponent<BaseItem>().vitals.setPlatingPercent(health / 100f);
        }

        return newClone;
    }

    /// <summary>
    /// Spawns a copy of a craft row near creator and returns null if either argument is null.
    /// Interceptor rows attach to the creator at height 30, ship rows without a host become free
    /// ships, and ship rows with a host become escorts of the creator. Any other table returns
    /// null.
    /// </summary>
    public GameObject cloneCraft(ParadigmRow row, BaseCraft creator, float health) {
        
        GameObject newClone = null;
        if(row == null || creator == null) {
            return newClone;
        }

        string paradigmName = row.rowSet.name;

        if(paradigmName.Equals("interceptors")) {
            Vector3 point = creator.gameObject.transform.position;
            point.y = 30;
            newClone = createInterceptor(row, creator.row, creator.gameObject, point, false, 0);
        } else if(paradigmName.Equals("ships") && row.getInt("host_ship") == 0) {
            Vector3 location = creator.gameObject.transform.position;
            // The integer overload of Random.Range excludes its upper bound, so the offset on x
            // and z is a whole number from -15 to 14.
            location = location + new Vector3(UnityEngine.Random.Range(-15, 15), 0, UnityEngine.Random.Range(-15, 15));
            location.y = 75;
            newClone = createShip(row, location, false);
        } else if(paradigmName.Equals("ships") && row.getInt("host_ship") != 0) {
            Vector3 location = creator.gameObject.transform.position;
            location = location + new Vector3(UnityEngine.Random.Range(-15, 15), 0, UnityEngine.Random.Range(-15, 15));
            location.y = 75;
            newClone = createEscort(row, creator.row, creator.gameObject, location, false);
        }

        if(newClone != null) {
            // Unlike resurrect, this scales the plating base value rather than setting a percent:
            // health 50 halves it.
            newClone.GetComponent<BaseCraft>().vitals.plating.baseValue *= (health / 100.0f);
        }

        return newClone;

    }

    /// <summary>
    /// Adds one interceptor, index 0, from the first interceptor row hosted by this ship, at the
    /// ship's position and height 30. Returns null if the object has no BaseShip or the ship hosts
    /// no interceptor rows.
    /// </summary>
    public GameObject addInterceptor(GameObject g) {
        BaseShip bs = g.GetComponent<BaseShip>();
        if(bs != null) {
            ParadigmRow inter = bs.row.rowSet.paradigmObject["interceptors"].where("host_ship", Convert.ToInt32(bs.row["id"]), "=").first();
            if(inter != null) {
                Vector3 point = bs.gameObject.transform.position;
                point.y = 30;
                return createInterceptor(inter, bs.row, bs.gameObject, point, false, 0);
            }
        }

        return null;
    }

    /// <summary>
    /// Create a deployment position for a ship group to move towards, should they be in a rift level.
    /// </summary>
    /// <returns>The deployment position.</returns>
    /// <param name="location">Location to spawn the deployment position.</param>
    /// <param name="radius">Radius of the deployment for the group.</param>
    public GameObject createDeploymentPosition(Vector3 location, float radius) {
        
        string key = "etc/deploymentPosition";
        GameObject module = Helpers.create(key);
        
        module.transform.SetParent(_context.getModule<PlayerManager>().transform.parent, false);
        module.transform.localPosition = location;
        
        Transform circle = module.transform.Find("resize");
        UIWidget circleWidget = circle.GetComponent<UIWidget>();
        // The radius is truncated to an int and used for both width and height of the widget, so
        // 12.7 becomes a 12 by 12 circle.
        circleWidget.SetDimensions((int)radius,(int)radius);
        
        return module;
    }

    /// <summary>
    /// Places an event beacon 100 units above the local player's object. TheCreator.Create runs on
    /// its dummy item before the AIEventGiver is added and handed the tap callback.
    /// </summary>
    public GameObject createNewEventGiver(Action tapCallback) {
        string key = "etc/eventsBeacon/eventBeacon";
        GameObject beacon = Helpers.create(key);
        BaseDummy dummy = beacon.AddComponent<BaseDummy>();

        //get the players gameobject
        Player p = _context.getModule<PlayerManager>().GetPlayer(Game.ME);

        beacon.transform.SetParent(p.gameObject.transform);
        beacon.transform.localPosition = new Vector3(0, 100, 0);

        TheCreator.Create(dummy);

        AIEventGiver ai = beacon.AddComponent<AIEventGiver>();
        
        ai.tapCallback = tapCallback;
        
        return beacon;
    }

    public void createOneUpText(GameObject owner, string text, Color color) {
        // The text object comes from OneUpPool rather than a fresh prefab instance.
        GameObject upText = Game.CONTROLLER.context.getModule<OneUpPool>().getFromPool("etc/", "oneUpText");
        BaseOneUpText textComponent = upText.GetComponent<BaseOneUpText>();

        textComponent.run(owner, text, color, true);
    }

    /// <summary>
    /// Object.Destroy is deferred until the end of the frame, so childCount and GetChild indexes
    /// stay valid while the loop walks every child of the object tagged "pool". The projectile pool
    /// is cleared afterwards.
    /// </summary>
    public void dispose() {
        Transform pool = GameObject.FindGameObjectWithTag("pool").transform;
        var children = pool.childCount;
        for(int i = 0; i < children; ++i) {
            GameObject.Destroy(pool.GetChild(i).gameObject);
        }
	    BaseProjectile.clearPool();
    }

    /// <summary>
    /// The single place that raises HOST_SHIP_ADDED; it does nothing when there are no subscribers.
    /// </summary>
    private void notifyShipAdd(ParadigmRow ship, BaseCraft b) {
        if (HOST_SHIP_ADDED != null)
            HOST_SHIP_ADDED (ship, b);
    }
}
