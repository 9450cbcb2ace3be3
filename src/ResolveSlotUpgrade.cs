/*
 * Makes sure a fleet has no slot upgrade in progress before the caller goes on. The constructor
 * looks for that fleet's slot with a positive cons_start. If there is none, it calls success at
 * once, before the constructor returns. Otherwise it offers to skip the running upgrade for the
 * price from skipCost, and the server reply decides between success and failure.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class ResolveSlotUpgrade {

  private int _fleetId;
  private Action _success, _fail;
  private ParadigmRow _current;

  public ResolveSlotUpgrade (int fleetId, Action success = null, Action fail = null) {
    _fleetId = fleetId;
    _success = success;
    _fail = fail;
    
    begin();
  }
  
  public static int skipCost(ParadigmRow slotRow) {
    string unlockFunc = slotRow.type().getString("unlock_time", false);
    int upgrade = slotRow.getInt("upgrade");
    
    // Get max duration
    int maxTime = Mathf.FloorToInt(Functions.run(unlockFunc, upgrade + 1));
    
    // Calculate the time when the upgrade will be finished
    int consFinish = slotRow.getInt("cons_start") + maxTime;
    
    // The amount of time left until upgrade is complete
    int timeLeft = consFinish - ServerTime.get();
    
    // Convert the time left until complete to credits
    return Functions.skipCost(timeLeft);
  }
  
  private void begin () {
    // See if there's a currently upgrading slot
    _current = Game.ME["fleet_slots"].where("fleet_id", _fleetId, "=").where("cons_start", 0, ">").first();

    if (_current == null) {
      success();
    } else {
      prompt(); 
    }
  }
  
  private void prompt() {
    string message = Stringuistics.get("ResolveSlotUpgrade", "upgrade_busy");
    List<ModalGeneralButton> buttons = new List<ModalGeneralButton> ();
    buttons.Add(new ModalGeneralButton (Stringuistics.get("ResolveSlotUpgrade", "no_button"), () => fail(), "grey"));
    buttons.Add(new ModalGeneralButton (Stringuistics.get("ResolveSlotUpgrade", "yes_button"), skip, "orange"));
    
    Game.CONTROLLER.modalLauncher.general(message, buttons, new CurrencyAmount(1, skipCost(_current)));
  } 
  
  private void skip() {
    // The request names the slot by its type id, not by its row id.
    Game.CONTROLLER.server.SlotUpgradeSkip(_fleetId, _current.type().getInt("id"), afterRequest, false);    
  } 
  
  private void afterRequest (ServerRequest s) {
    // Only a response code of "1" counts as success; any other code calls fail.
    if (s.parsed["code"].ToString() == "1") {
      success();  
    } else {
      fail();  
    }  
  }  
  
  private void success () {
    if (_success != null)
      _success();
  } 
     
  private void fail () {
    if (_fail != null)
      _fail();    
  }  
}
