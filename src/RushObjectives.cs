/*
 * Decides win or loss for a rush sector from objectives listed in the sector's building JSON.
 * start builds one objective per entry according to its role and subscribes to item destruction. A
 * destroyed pylon triggers scan at once; any other destruction triggers it only after the spawner
 * has sent everything and no enemies remain in the area. scan walks the objectives in list order
 * and declares a loss or a win through WinLossManager at most once, guarded by _declared. Only the
 * defend objective creates a scene object and works out a status of its own.
 */
using System;
using System.Collections.Generic;
using MiniJSON;
using UnityEngine;

public class RushObjectives : IModule {
  bool _declared;
  List<RushObjective> _objectives = new List<RushObjective>();
  public RushObjectives() { }
  public void start() {
    string data = TypeSelect.select("sectors2", Game.CONTROLLER.contextRush.sectorId).getString("building");
    List<object> lo = Json.Deserialize(data) as List<object>;
    foreach (object o in lo) {
      Dictionary<string, object> d = o as Dictionary<string, object>;
      string role = d["role"].ToString();
      // Roles other than defend, kill and activate are skipped silently.
      if (role.Equals("defend")) {
        _objectives.Add(new RushObjectiveDefend(d));
      } else if (role.Equals("kill")) {
        _objectives.Add(new RushObjectiveKill(d));
      } else if (role.Equals("activate")) {
        _objectives.Add(new RushObjectiveActivate(d));
      }
    }
    Game.CONTROLLER.context.getModule<DestroyedItemTracker>().ITEM_DESTROYED += itemDestroyed;
  }
  void itemDestroyed(object sender, DestroyedItemTracker.ItemDestroyedEventArgs e) {
    if (e.item is BasePylon) {
      scan();
    } else {
      if (Game.CONTROLLER.context.getModule<RushSpawner>().allSent && !Game.CONTROLLER.context.getModule<WinLossManager>().anyLiveEnemiesInArea) {
        scan();
      }
    }
  }
  /// <summary>
  /// An Undetermined objective stops the scan with no verdict. A Failed objective calls fail, and
  /// after that complete does nothing because _declared is already set, so objectives Complete then
  /// Failed end in a loss. An empty list wins at once.
  /// </summary>
  public void scan() {
    foreach (RushObjective o in _objectives) {
      if (o.getStatus == RushObjective.ObjectiveStatus.Undetermined) {
        return;
      } else if (o.getStatus == RushObjective.ObjectiveStatus.Failed) {
        fail();
      }
    }
    complete();
  }
  void fail() {
    if (_declared) {
      return;
    }
    _declared = true;
    Game.CONTROLLER.context.getModule<WinLossManager>().loss();
  }
  void complete() {
    if (_declared) {
      return;
    }
    _declared = true;
    Game.CONTROLLER.context.getModule<WinLossManager>().win();
  }
  public void dispose() {
    foreach (RushObjective o in _objectives) {
      o.dispose();
    }
  }
  class RushObjective {
    protected Dictionary<string, object> _d;
    public enum ObjectiveStatus { Undetermined, Complete, Failed }
    public RushObjective(Dictionary<string, object> d) {
      _d = d;
    }
    /// <summary>
    /// position is a three-number JSON list that is parsed again on every read.
    /// </summary>
    protected Vector3 location { get { return new Vector3(Convert.ToSingle((_d["position"] as List<object>)[0]), Convert.ToSingle((_d["position"] as List<object>)[1]), Convert.ToSingle((_d["position"] as List<object>)[2])); } }
    protected string model { get { return _d["model"].ToString(); } }
    protected float plating { get { return Convert.ToSingle(_d["plating"]); } }

    public virtual ObjectiveStatus getStatus { get { return ObjectiveStatus.Undetermined; } }

    public virtual void dispose() { }
  }
  class RushObjectiveDefend : RushObjective {
    BasePylon _pylon;
    UIDimensionalAlert _alert;
    /// <summary>
    /// Starts at 1, so the first reported value below 1 raises an alert.
    /// </summary>
    float _knownHealth = 1f;
    public RushObjectiveDefend(Dictionary<string, object> d) : base(d) {
      GameObject g = Game.CONTROLLER.context.getModule<ItemFactory>().createDefesePylon(location, model);
      _pylon = g.GetComponent<BasePylon>();
      _pylon.vitals.plating.baseValue = plating;
      _pylon.vitals.HEALTH_MODIFIED += healthModified;
    }
    void healthModified(float f) {
      // Only drops in health raise an alert: going from 1 to 0.8 shows one, while a later heal
      // from 0.8 to 0.9 does not. A live alert is renewed rather than stacked, and a new one is
      // created once the old one is disposed.
      if (f < _knownHealth) {
        if (_alert == null || _alert.disposed) { 
         _alert = new UIDimensionalAlert(_pylon.gameObject.transform.localPosition);
        } else {
          _alert.renew();
        }
      }
      _knownHealth = f;
    }
    public override ObjectiveStatus getStatus { get {
        // Destruction is checked first, so a lost pylon counts as Failed even after every wave is
        // out.
        if (_pylon.vitals.isDestroyed) {
          return ObjectiveStatus.Failed;
        } else if (Game.CONTROLLER.context.getModule<RushSpawner>().allSent && allEnemiesDestroyed()) {
          return ObjectiveStatus.Complete;
        } else{
          return base.getStatus;
        }
      } }
    bool allEnemiesDestroyed() { 
      return true;
    }
    public override void dispose() {
      base.dispose();
      // Unhooks from the pylon's vitals so healthModified no longer runs.
      _pylon.vitals.HEALTH_MODIFIED -= healthModified;
    }
  }
  class RushObjectiveKill : RushObjective {
    public RushObjectiveKill(Dictionary<string, object> d) : base(d) { }
  }
  class RushObjectiveActivate : RushObjective {
    public RushObjectiveActivate(Dictionary<string, object> d) : base(d) { }
  }
}
