/*
 * Tracks the base screen's tap-selection state as a string ("idle", "focused", "moving" or
 * "buying") and turns each tap into a focus change, toaster buttons, a move, a purchase or a
 * battle deployment, depending on the context mode. selected is the entry point. In local, visit
 * and alliance modes it focuses modules and fills the bottom toaster with buttons from
 * createButton, whose callbacks act on _focus. In raid, battle and rush modes it forwards taps to
 * droppables or the DeploymentManager. move hands the focus to ModuleMover until moveEnd returns
 * to idle, and buyModule owns a ModuleBuyer until buyModuleCancel or dispose releases it.
 */
using UnityEngine;
using System.Collections.Generic;

public class BaseState : IModule
{
    private ContextArea _context;
    private GameObject _focus;
    private ModuleBuyer _moduleBuyer;
    /// <summary>
    /// Comparisons against this field are exact string matches, so in local, visit and alliance
    /// modes any value other than the four listed states makes selected ignore every tap.
    /// </summary>
    private string _state = "idle";
    /// <summary>
    /// A single ring instance is reparented from focus to focus and destroyed only when the focus
    /// is cleared.
    /// </summary>
    private GameObject _focusRing;
    public BaseState(ContextArea context)
    {
        _context = context;
    }
    public void start()
    {
    }
    /// <summary>
    /// Re-runs selection on the current focus with viaTouch false, so the toaster is rebuilt
    /// without firing the module's tap action; with no focus, in local, visit or alliance mode,
    /// this clears the toaster just as a tap on empty space would.
    /// </summary>
    public void refreshSelected()
    {
        selected(_focus, false);
    }
    public void buyModule(int typeId)
    {
        // Purchases are refused in alliance mode with a message, and the state is left unchanged.
        if (_context.mode == Context.CONTEXT_MODE.ALLIANCE)
        {
            Game.CONTROLLER.modalLauncher.basicMessage(Stringuistics.get("BaseState", "base_required"), Stringuistics.get("BaseState", "okay_button"));
            return;
        }
        // Any move or purchase already in progress is cancelled first, so only one is active at a
        // time; buyModuleCancel disposes the old buyer before a new one is made below.
        if (_state == "moving")
        {
            Game.CONTROLLER.context.getModule<ModuleMover>().cancel();
        }
        else if (_state == "buying")
        {
            buyModuleCancel();
        }
        _state = "buying";
        _moduleBuyer = new ModuleBuyer(typeId);
    }
    public void buyModuleCancel()
    {
        // Within this class it is called only while the state is "buying", which guarantees that
        // buyModule has already set _moduleBuyer.
        _moduleBuyer.dispose();
        _state = "idle";
    }
    /// <summary>
    /// An object carrying an AIEventGiver takes priority in every mode. Otherwise local, visit and
    /// alliance modes run the focus state machine, and the raid, advanced battle and rush modes
    /// select or deploy. viaTouch false, as sent by refreshSelected, stops focusModule from firing
    /// the module's tap action; moveEnd uses the default of true.
    /// </summary>
    public void selected(GameObject o, bool viaTouch = true)
    {
        // A null o skips this check and falls through to the null handling below.
        if (o != null && o.GetComponent<AIEventGiver>() != null)
        {
            o.GetComponent<AIEventGiver>().tapped();
        }
        else if (_context.mode == Context.CONTEXT_MODE.LOCAL ||
                 _context.mode == Context.CONTEXT_MODE.VISIT ||
                 _context.mode == Context.CONTEXT_MODE.ALLIANCE)
        {
            // Only while focused or idle does a tap change the focus; while moving or buying, a
            // tap is forwarded only when it lands on a BaseDummy, and every other tap is ignored.
            if (_state == "focused" || _state == "idle")
            {
                // A null tap, a tap on "meshMaker" or a tap on an item that is not a module counts
                // as tapping empty space: the state goes idle and the toaster is cleared.
                if (o != null && o.name != "meshMaker" &&
                    (o.GetComponent<BaseItem>() is BaseModule || o.GetComponent<BaseItem>() is BaseAllianceModule))
                {
                    BaseItem b = o.GetComponent<BaseItem>();
                    if (b is BaseModule || b is BaseAllianceModule)
                    {
                        _state = "focused";
                        if (_context.mode == Context.CONTEXT_MODE.LOCAL)
                        {
                            focusModule(b as BaseModule, viaTouch);
                        }
                        else if (_context.mode == Context.CONTEXT_MODE.VISIT)
                        {
                            focusVisitModule(b as BaseModule, viaTouch);
                        }
                        else if (_context.mode == Context.CONTEXT_MODE.ALLIANCE)
                        {
                            // The bottom-middle slot switches to the toaster before
                            // focusAllianceModule fills it; the empty-tap branch switches it back
                            // to alliance info.
                            Game.CONTROLLER.context.getModule<UIManagerAllianceNew>().bottomMiddle.setItem(UIBottomMiddleManager.Item.Toaster);
                            focusAllianceModule((b as BaseAllianceModule), viaTouch);
                        }
                    }
                }
                else
                {
                    _state = "idle";
                    if (_context.mode == Context.CONTEXT_MODE.LOCAL)
                    {
                        Game.CONTROLLER.context.getModule<UIManagerBase>().bottomMiddle.toaster.destroyButtons();
                        Game.CONTROLLER.context.getModule<UIManagerBase>().bottomMiddle.toaster.setText(string.Empty);
                    }
                    else if (_context.mode == Context.CONTEXT_MODE.VISIT)
                    {
                        (_context as ContextBase).uiManagerVisit.clearToaster();
                    }
                    else if (_context.mode == Context.CONTEXT_MODE.ALLIANCE)
                    {
                        Game.CONTROLLER.context.getModule<UIManagerAllianceNew>().bottomMiddle.setItem(UIBottomMiddleManager.Item.AllianceInfo);
                        Game.CONTROLLER.context.getModule<UIManagerAllianceNew>().bottomMiddle.toaster.destroyButtons();
                        Game.CONTROLLER.context.getModule<UIManagerAllianceNew>().bottomMiddle.toaster.setText(string.Empty);
                    }
                }
                // This runs after both branches, so the ring follows a new module focus or is
                // removed after an empty tap.
                focusSet(o);
            }
            else if (_state == "moving" && o != null)
            {
                BaseItem b = o.GetComponent<BaseItem>();
                if (b is BaseDummy)
                {
                    // While a move is active, ModuleMover gets the tapped dummy; the move finishes
                    // through moveEnd.
                    _context.getModule<ModuleMover>().selected(b);
                }
            }
            else if (_state == "buying" && o != null)
            {
                BaseItem b = o.GetComponent<BaseItem>();
                if (b is BaseDummy)
                {
                    // The active ModuleBuyer receives the tapped dummy as the placement target.
                    _moduleBuyer.selected(b);
                }
            }
        }
        else if (_context.mode == Context.CONTEXT_MODE.BASERAID ||
                 _context.mode == Context.CONTEXT_MODE.FLEETRAID ||
                 _context.mode == Context.CONTEXT_MODE.PLANETRAID ||
                 _context.mode == Context.CONTEXT_MODE.ADVANCED_BATTLE ||
                 _context.mode == Context.CONTEXT_MODE.RUSH)
        {
            // In battle modes a null tap only writes a log line.
            if (o == null)
                Debug.Log("?");
            else
            {
                // When the scene focus filter rejects the object, the tap is dropped entirely.
                if (!GameSceneFocus.focusObjectTapFilter(o))
                    return;
                // Order matters: in rush mode a child of a BaseDroppable is tapped first, then a
                // "craftCollider" object selects its parent craft, and any other tap becomes a
                // deploy request at the TouchManager's last click point.
                if (_context.mode == Context.CONTEXT_MODE.RUSH && o.transform.parent != null && o.transform.parent.GetComponent<BaseDroppable>() != null)
                    o.transform.parent.GetComponent<BaseDroppable>().tapped();
                else if (o.transform.name.StartsWith("craftCollider"))
                    _context.getModule<DeploymentManager>().selection.setSelection(o.transform.parent.gameObject);
                else
                    _context.getModule<DeploymentManager>().deployRequest(_context.getModule<TouchManager>().lastClickPoint);
            }
        }
    }
    /// <summary>
    /// Visit mode shows only a label with the module name and level, without any buttons.
    /// </summary>
    private void focusVisitModule(BaseModule module, bool viaTouch)
    {
        (_context as ContextBase).uiManagerVisit.setToaster(module.row.type()["name"] + " (" + Stringuistics.get("BaseState", "level_text", module.row["upgrade"].ToString()) + ")");
    }
    /// <summary>
    /// Ready production is collected first, and the buttons are then chosen from the upgrade level.
    /// A missing row counts as level 0, which shows the "not constructed" label and only a
    /// construct button. A built module gets an upgrade button when its type's max_upgrade is above
    /// 1, plus one extra button for type ids 4, 5 or 7.
    /// </summary>
    private void focusAllianceModule(BaseAllianceModule module, bool viaTouch = true)
    {
        if (module.production != null && module.production.ready) module.production.collect();
        SoundPlayer.PlaySound("buildingFocus", module.transform.position);
        List<GameObject> buttons = new List<GameObject>();
        int upgrade = 0;
        if (module.row != null) upgrade = module.row.getInt("upgrade");
        string name = module.allianceModuleType.getString("name", true) + " (" + Stringuistics.get("BaseState", "level_text", upgrade.ToString()) + ")";
        if (upgrade == 0)
            name = module.allianceModuleType.getString("name", true) + " (" + Stringuistics.get("BaseState", "not_constructed") + ")";

        if (upgrade == 0)
            buttons.Add(createButton(Stringuistics.get("BaseState", "construct_button"), construct, "modify"));
        else if (upgrade > 0)
        {
            int maxLevel = TypeSelect.select("alliance_modules")[module.allianceModuleType.getInt("id")].getInt("max_upgrade");
            if (maxLevel > 1)
                buttons.Add(createButton(Stringuistics.get("BaseState", "upgrade_button"), allianceUpgrade, "upgrade"));
        }

        if (upgrade > 0 && (module.allianceModuleType.getInt("id") == 4))
            buttons.Add(createButton(Stringuistics.get("BaseState", "lab_button"), labOpen, "schematic"));

        if (module.allianceModuleType.getInt("id") == 5 && upgrade > 0)
            buttons.Add(createButton(Stringuistics.get("BaseState", "transmute_button"), remnantTransmute, "transmute"));

        if (module.allianceModuleType.getInt("id") == 7 && upgrade > 0)
            buttons.Add(createButton(Stringuistics.get("BaseState", "shipyard_button"), shipyard, "constructShip"));

        Game.CONTROLLER.context.getModule<UIManagerAllianceNew>().bottomMiddle.toaster.setState(buttons, name);
    }
    /// <summary>
    /// In local mode, a touch on a module with tapAction fires tapThat before the buttons are
    /// built. The move button is always added. A positive cons_start marks construction in progress
    /// and offers cancel and rush. Otherwise, upgrade is offered below max_upgrade when no type 6
    /// extraction has started, and nanobots for defense types.
    /// </summary>
    private void focusModule(BaseModule module, bool viaTouch = true)
    {
        if (_context.mode == Context.CONTEXT_MODE.LOCAL && module.tapAction && viaTouch)
            module.tapThat();

        SoundPlayer.PlaySound("buildingFocus", module.transform.position);
        List<GameObject> buttons = new List<GameObject>();
        buttons.Add(createButton(Stringuistics.get("BaseState", "move_button"), move, "move"));

        if (System.Convert.ToInt32(module.row["cons_start"]) > 0) //in progress
        {
            buttons.Add(createButton(Stringuistics.get("BaseState", "cancel_button"), cancelUpgrade, "cancel"));
            bool free = false;
            // The rush label gets the free-cost text when the time left is at or under the free
            // skip time, e.g. 120 left against a skip time of 300 gives free.
            if (ModuleCBar.constructionTimeLeft(module.row) <= Game.ME.freeConstructionSkipTime) free = true;
            buttons.Add(createButton(Stringuistics.get("BaseState", "rush_button") + (free ? Stringuistics.get("BaseState", "free_cost") : string.Empty), rush, "rush"));
        }
        else
        {
            bool upgradeable = true;
            int upgrade = System.Convert.ToInt32(module.row["upgrade"]);
            int maxUpgrade = System.Convert.ToInt32(module.row.type()["max_upgrade"]);
            // For example, upgrade 3 with max_upgrade 3 leaves upgradeable false, so no upgrade
            // button is shown.
            upgradeable &= upgrade < maxUpgrade; //only if available upgrade slots.
            if (System.Convert.ToInt32(module.row["type"]) == 6 &&
               System.Convert.ToInt32(module.row["ex_time_start"]) > 0) //if extracting
                upgradeable = false; //no upgrading while extracting
            
            if(upgradeable)
                buttons.Add(createButton(Stringuistics.get("BaseState", "upgrade_button"), this.upgrade, "upgrade"));
            // Nanobots use the same level limit but skip the extraction check, and they apply only
            // to types whose defense field is 1.
            if (upgrade < maxUpgrade && System.Convert.ToInt32(module.row.type()["defense"]) == 1)
                buttons.Add(createButton(Stringuistics.get("BaseState", "nanobots_button"), nanobots, "nanoRush"));
        }
        // The instant button depends only on an active extraction of a type 6 module, not on
        // construction state; its callback is the extraction's own skip method.
        if (System.Convert.ToInt32(module.row["type"]) == 6 &&
            module.planetaryExtraction.extracting)
        {
            buttons.Add(createButton(Stringuistics.get("BaseState", "instant_button"), module.planetaryExtraction.skip, "rush"));
        }
        string s = module.row.type()["name"] + " (" + Stringuistics.get("BaseState", "level_text", module.row["upgrade"].ToString()) + ")";
        Game.CONTROLLER.context.getModule<UIManagerBase>().bottomMiddle.toaster.setState(buttons, s);
    }

    /// <summary>
    /// Reads the focused alliance module's placement type. A type_id of 6 only shows a coming-soon
    /// message. An hq_req above the level of placement entry 1 shows the required level, e.g.
    /// hq_req 3 against 2. Otherwise the server constructs it, and the callback reloads the
    /// alliance context with the default fleet.
    /// </summary>
    private void construct()
    {
        TypeRow<string, object> placementType = _focus.GetComponent<BaseAllianceModule>().placementType;
        int hq_req = placementType.getInt("hq_req");
        int max = Game.ME.alliance["alliance_module_placements"][1].getInt("upgrade");

        if (placementType.getInt("type_id") == 6)
        {
            Game.CONTROLLER.modalLauncher.basicMessage(Stringuistics.get("BaseState", "coming_soon"), Stringuistics.get("BaseState", "okay_button"));
        }
        else if (hq_req > max)
        {
            Game.CONTROLLER.modalLauncher.basicMessage(Stringuistics.get("BaseState", "alliance_hq_level", hq_req.ToString()), Stringuistics.get("BaseState", "okay_button"));
        }
        else
        {
            Game.CONTROLLER.server.AllianceModuleConstruct(placementType.getInt("id"), (ServerRequest s) => {
                new ContextLoader(Context.CONTEXT_MODE.ALLIANCE, Game.ME.defaultFleet);
            });
        }
    }

    /// <summary>
    /// These toaster callbacks act on _focus as focusSet left it, and each GetComponent expects the
    /// focus to carry the module type that its button was built for.
    /// </summary>
    private void rush()
    {
        _focus.GetComponent<BaseModule>().cBar.rush();
    }
    private void cancelUpgrade()
    {
        _focus.GetComponent<BaseModule>().cBar.cancel();
    }
    private void labOpen()
    {
        Game.CONTROLLER.modalLauncher.allianceLab(_focus.GetComponent<BaseAllianceModule>().row);
    }
    private void allianceUpgrade()
    {
        Game.CONTROLLER.modalLauncher.allianceUpgradeModule(_focus.GetComponent<BaseAllianceModule>().row);
    }
    private void upgrade()
    {
        Game.CONTROLLER.modalLauncher.moduleUpgrade(_focus.GetComponent<BaseModule>().row, false);
    }
    /// <summary>
    /// Switching to "moving" routes later taps to ModuleMover until moveEnd resets the state to
    /// idle.
    /// </summary>
    private void move()
    {
        _state = "moving";
        _context.getModule<ModuleMover>().move(_focus);
    }
    /// <summary>
    /// Opens the same modal as upgrade, with the flag true instead of false.
    /// </summary>
    private void nanobots()
    {
        Game.CONTROLLER.modalLauncher.moduleUpgrade(_focus.GetComponent<BaseModule>().row, true);
    }
    /// <summary>
    /// Plays the drop sound at the new position and reports a moduleMoved mission event with count
    /// 1. The state is reset to idle before selected runs, so the tap is handled as a focus change
    /// and not forwarded to ModuleMover again.
    /// </summary>
    public void moveEnd(GameObject newFocus)
    {
        SoundPlayer.PlaySound("buildingDrop", newFocus.transform.position);
        MissionEventTracker.EventOccured("moduleMoved", 1);
        _state = "idle";
        selected(newFocus);
    }
    private void shipyard()
    {
        Game.CONTROLLER.modalLauncher.shipyard();
    }
    private void remnantTransmute()
    {
        Game.CONTROLLER.modalLauncher.remnantTransute();
    }

    /// <summary>
    /// Instantiates the shared button prefab and sets its label, icon sprite and pixel-perfect
    /// size, swapping the atlas only when one is given. Clicks on the "background" child run
    /// callback and ignore the clicked object. The caller takes the returned object, which here is
    /// passed to the toaster's setState.
    /// </summary>
    public static GameObject createButton(string label, System.Action callback, string sprite, UIAtlas atlas = null)
    {
        GameObject o = Helpers.create("ui/shared/sharedScreenButton");
        o.transform.Find("label").GetComponent<UILabel>().text = label;
        o.transform.Find("icon").GetComponent<UISprite>().spriteName = sprite;
        o.transform.Find("icon").GetComponent<UISprite>().MakePixelPerfect();
        if (atlas != null)
            o.transform.Find("icon").GetComponent<UISprite>().atlas = atlas;
        UIEventListener.Get(o.transform.Find("background").gameObject).onClick += (GameObject go) => callback();
        return o;
    }
    /// <summary>
    /// Stores the new focus, and a null or "meshMaker" focus removes the ring. An object without a
    /// BaseItem is replaced by its nearest BaseItem ancestor. Crafts get no ring, and any other
    /// item gets the ring parented at its local origin.
    /// </summary>
    private void focusSet(GameObject newFocus)
    {
        _focus = newFocus;

        //If there's nothing to focus on we can return.
        if (_focus == null || _focus.name == "meshMaker")
        {
            if (_focusRing != null)
            {
                GameObject.Destroy(_focusRing);
                _focusRing = null;
            }
            return;
        }

        //Check if object is craft 
        bool craft = (_focus.transform.parent.GetComponent<BaseCraft>() != null) ? true : false;

        if (_focus.GetComponent<BaseItem>() == null)
        {
            // For example, a tapped child collider of a module is replaced by the module's own
            // object.
            _focus = _focus.GetComponentInParent<BaseItem>().gameObject;
        }

        //Only setup ring if it is null or the focus has no transform or parent
        if (_focusRing == null ||
            _focus.transform == null ||
            _focus.transform.parent == null)
        {
            if (!craft)
            {
                _focusRing = Helpers.create("etc/buildingSelect");
            }
        }

        //If focus is a craft, remove focus ring selector and return
        if (craft) { return; }
        
        // Parenting at local zero centres the ring on the item and keeps it following the item.
        _focusRing.transform.SetParent(_focus.transform);
        _focusRing.transform.localPosition = Vector3.zero;
        _focusRing.SetActive(true);
    }
    /// <summary>
    /// Only a pending purchase is released here; no other state holds anything for this class to
    /// free.
    /// </summary>
    public void dispose()
    {
        if (_state == "buying")
            buyModuleCancel();
    }
    /// <summary>
    /// Holds the focus after focusSet, which may be a BaseItem ancestor of the tapped object.
    /// </summary>
    public GameObject focussed
    {
        get { return _focus; }
    }
    public string state
    {
        get { return _state; }
    }
}
