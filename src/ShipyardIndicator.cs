using System;
using UnityEngine;

/// <summary>
/// The player's capital ship build shown over the alliance shipyard: a bar with the time left, "ready" once the ship
/// can be claimed, hidden while no build runs. Refreshed every second.
/// </summary>
public class ShipyardIndicator
{
    private GameObject _bar;
    private TickingTimer _timer;

    public ShipyardIndicator(BaseAllianceModule module)
    {
        _bar = Helpers.create("etc/bar2d/progressBarHub");
        _bar.name = "shipyardBar";
        _bar.transform.Find("tagRepair").gameObject.SetActive(false);
        _bar.GetComponent<BillboardObject>().trackedObject = module.gameObject;
        _bar.GetComponent<BillboardObject>().offset = new Vector3(0, 40, 0);
        update();
        _timer = new TickingTimer(1, 0, null, update);
    }

    private void update()
    {
        bool building = Convert.ToInt32(Game.ME.val("cs_start")) > 0;
        _bar.SetActive(building);
        if (!building)
        {
            return;
        }
        int timeLeft = ModalShipyard.capTimeLeft(Game.ME);
        BillboardObject billboard = _bar.GetComponent<BillboardObject>();
        billboard.text = timeLeft > 0 ? Helpers.TimeToHuman(timeLeft, 2, false, true) : Stringuistics.get("ShipyardIndicator", "ready");
        billboard.progress = 1 - timeLeft / (float)ModalShipyard.capTimeNeeded;
    }

    public void dispose()
    {
        _timer.dispose();
        UnityEngine.Object.Destroy(_bar);
    }
}
