using UnityEngine;
using System;
using System.Collections.Generic;

/**
 * Sets which ship to select.
 */
public class DeploymentManagerSelection {

    /// <summary>
    /// If true, user is allowed to switch between ships for deployment.
    /// </summary>
    public static bool canSelectShip = true;
    private DeploymentManager _deploymentManager; 

    private ParadigmRow _selected;
    List<BaseCraft> _shipsWithSelection = new List<BaseCraft>();

    /// <summary>
    /// Creates a management of which ship is selected
    /// </summary>
    /// <param name="deploymentManager">The instance of the deployment module</param>
    public DeploymentManagerSelection(DeploymentManager deploymentManager) {
        _deploymentManager = deploymentManager;
    }

    /// <summary>
    /// Will attempt to select the 'best' ship.
    /// </summary>
    public void selectBest() {
        setSelection(getBest());
    }

    /// <summary>
    /// Returns the ParadigmRow that is selected.
    /// </summary>
    public ParadigmRow selection {
        get {
            return _selected;
        }
    }

    /// <summary>
    /// Same as setSelection(ParadigmRow)
    /// </summary>
    public void setSelection(GameObject g) {
        // When canSelectShip is false, clicks on ships are ignored; the ParadigmRow overload does
        // not check this flag.
        if (canSelectShip) {
            BaseCraft b = g.GetComponent<BaseCraft>();
            if (b is BaseShip || b is BaseCapitalShip) {
                setSelection(b.row);
            } else if (b is BaseEscort) {
                setSelection((b as BaseEscort).hostShipObject.GetComponent<BaseCraft>().row);
            } else if (b is BaseInterceptor) {
                setSelection((b as BaseInterceptor).hostShipObject.GetComponent<BaseCraft>().row);
            }
        }
    }

    /// <summary>
    /// Will call whatever is needed to 'become selected '
    /// </summary>
    /// <param name="ship">This PardigmRow will be what's selected.</param>
    public void setSelection(ParadigmRow ship) {
        _selected = ship;
        _deploymentManager.chicklets.becomeUISelected(_selected);
        // The ring is shown only for a ship that is on the field; an undeployed selection only
        // updates the chicklet UI and clears any rings.
        if (_deploymentManager.availability.isDeployed(ship)) {
            setSelectionRing(Game.CONTROLLER.context.getModule<PlayerManager>().rowToCraft(ship));
        } else {
            removeAllSelections();
        }
    }

    /// <summary>
    /// Will attempt to select a 'best' ship.
    /// </summary>
    public void autoSelect() {
        if (_deploymentManager.availability.anythingAvailable) {
            selectBest();
        } else if (!(Game.CONTROLLER.context is ContextRift)) {
            setSelectionRing(Game.CONTROLLER.context.getModule<PlayerManager>().rowToCraft(_selected));
        }
    }

    /// <summary>
    /// Uses certain sort functions ot determine what's a good ship to select in the deployment view.
    /// </summary>
    public ParadigmRow getBest() {
        // The shared availability list is sorted in place, and ava[0] throws when no ships are
        // available.
        List<ParadigmRow> ava = _deploymentManager.availability.availableShips;
        ava.Sort(new BestShipComparer());
        ParadigmRow c = ava[0];
        // The cost of the last ship after sorting is the fallback: in rift or rush the loop stops
        // at the first ship the player can afford or the first one with that same cost.
        int expensivey = _deploymentManager.availability.riftDeploymentCost(ava[ava.Count-1]);
        if (Game.CONTROLLER.context.mode == Context.CONTEXT_MODE.RIFT || Game.CONTROLLER.context.mode == Context.CONTEXT_MODE.RUSH) {
            foreach (ParadigmRow p in ava) {
                // c is assigned before the test, so if nothing matches, c ends as the last ship in
                // the list.
                c = p;
                if (Game.CONTROLLER.context.getModule<DeploymentManager>().availability.canAffordFleetPoints(p) || _deploymentManager.availability.riftDeploymentCost(p) == expensivey) {
                    break;
                }
            }
        }
        return c;
    }

    void setSelectionRing(BaseCraft craft) {
        removeAllSelections();
        // Capital ships get only their own ring; other ships also ring their live escorts and
        // interceptors.
        if (!(craft is BaseCapitalShip)) {
            foreach (BaseItem i in BaseItem.ALL) {

                if (i.vitals.isDestroyed) {
                    continue;
                }

                if (i is BaseEscort && (i as BaseEscort).hostShipObject == craft.gameObject) {
                    showSelectionOn(i as BaseCraft);
                }
                if (i is BaseInterceptor && (i as BaseInterceptor).hostShipObject == craft.gameObject) {
                    showSelectionOn(i as BaseCraft);
                }
            }
        }
        showSelectionOn(craft);
    }

    void showSelectionOn(BaseCraft b) {
        _shipsWithSelection.Add(b);
        b.showSelect(true);
    }

    /// <summary>
    /// Deselects ALL ships.
    /// </summary>
    public void removeAllSelections() {
        // _shipsWithSelection is cleared after each call, and crafts already destroyed are skipped.
        foreach (var b in _shipsWithSelection) {
            if (b != null) {
                b.showSelect(false);
            }
        }
        _shipsWithSelection.Clear();
    }

    /// <summary>
    /// Cleanup.
    /// </summary>
    public void dispose() {
    }
}
