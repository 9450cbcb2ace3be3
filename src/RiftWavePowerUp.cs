/*
 * Tracks three rift power-ups whose value grows the longer each goes unpicked. A pick hands its
 * value to a consumer: tactical points, deploy points, or a pylon heal instruction sent to the
 * master client. After that, all three pass counters rise by one and the picked one resets to 1.
 * getValue and text work out the current amount from the counter and the tier's base values.
 */
using System;
using System.Collections.Generic;
using MiniJSON;
using UnityEngine;
using ExitGames.Client.Photon;

public class RiftWavePowerUp : IModule {
  public enum PowerUps { Tactical, Pylon, Deploy }
  Dictionary<PowerUps, int> _passes;
  public RiftWavePowerUp() {
    _passes = new Dictionary<PowerUps, int>();
    _passes[PowerUps.Tactical] = 1;
    _passes[PowerUps.Pylon] = 1;
    _passes[PowerUps.Deploy] = 1;
  }

  public void start() { }
  public void used(PowerUps p) {
    if (p == PowerUps.Tactical) {
      Game.CONTROLLER.context.getModule<TacticalPoints>().givePoints(getValue(p));
    } else if (p == PowerUps.Deploy) {
      Game.CONTROLLER.context.getModule<RiftFleetPoints>().give(getValue(p), true);
    } else if (p == PowerUps.Pylon) { 
      Hashtable h = new Hashtable();
      h["0"] = "pylonHeal";
      h["player"] = PhotonNetwork.player.ID;
      h["amount"] = getValue(p);
      Game.CONTROLLER.context.getModule<RiftInstructionrReceiver>().sendToMaster(h);
    }
    // For example, counters 1, 1, 1 and a Pylon pick leave Tactical 2, Deploy 2 and Pylon 1.
    _passes[PowerUps.Tactical]++;
    _passes[PowerUps.Pylon]++;
    _passes[PowerUps.Deploy]++;
    _passes[p] = 1;
  }
  public int getValue(PowerUps p) {
    // The counter is capped at 5 and raised to the power 1.4: 1 gives 1, 2 gives about 2.64, and 5
    // or more gives about 9.52. With a tier base of 10, a second-pass pick rounds to 26.
    float baseVal = Mathf.Pow(Math.Min(5, _passes[p]), 1.4f);
    TypeRow<string, object> db = TypeSelect.select("rift_tiers", Game.CONTROLLER.contextRift.riftSettings.tier);
    if (p == PowerUps.Tactical) {
      return Mathf.RoundToInt(baseVal * db.getFloat("base_power_up_tactical"));
    } else if (p == PowerUps.Pylon) {
      return Mathf.RoundToInt(baseVal * db.getFloat("base_power_up_pylon"));
    } else if (p == PowerUps.Deploy) {
      return Mathf.RoundToInt(baseVal * db.getFloat("base_power_up_dp"));
    } else {
      return -1;
    }
  }
  public string text(PowerUps p) {
    if (p == PowerUps.Tactical) {
      return Stringuistics.get("RiftWavePowerUp", "tactical_points", getValue(p) + "");
    } else if (p == PowerUps.Pylon) {
      return Stringuistics.get("RiftWavePowerUp", "pylon_plating", getValue(p) + "");
    } else if (p == PowerUps.Deploy) {
      return Stringuistics.get("RiftWavePowerUp", "deploy_points", getValue(p) + "");
    } else {
      return string.Empty;
    }
  }
  public void dispose() { }
}
