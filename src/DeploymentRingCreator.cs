/*
 * Places one deployment ring per ship of the given fleet on an arc, then reports back once the
 * player has deployed them all. The constructor pauses movement, damage, fire and camera movement,
 * blocks UI input, computes the arc positions and starts a chain: pan the camera to the next
 * position, add a deploy position there, then call nextRing again through a delayed callback. When
 * positions run out, the camera zooms out, pans to the end point and input returns. Deployed ships
 * are counted through the DeploymentManager event until the count reaches the fleet size.
 */
using System.Collections.Generic;
using UnityEngine;

public class DeploymentRingCreator
{
    private List<Vector3> deployPos = new List<Vector3>();
    private int _totalShipCount;
    private float _degreesBetweenRings = 10f;
    private float _distAwayFromEnemies = 200f;
    private int numShipsDeployed;
    private int _fleetId;
    private System.Action _deployedAllShipsCallback;
    private System.Action _cameraPanDoneCallback;
    private Vector3 _panToAtEnd;
    private UIBlocker _uiBlocker;

    public DeploymentRingCreator(int fleetId, float degreesBetweenRings, float distAwayFromEnemies, System.Action onAllShipsDeployed, Vector3? panToAtEnd = null, System.Action cameraPanDoneCallback = null)
    {
        _deployedAllShipsCallback = onAllShipsDeployed;
        _cameraPanDoneCallback = cameraPanDoneCallback;
        _degreesBetweenRings = degreesBetweenRings;
        _distAwayFromEnemies = distAwayFromEnemies;
        _fleetId = fleetId;
        // With no end point given, the final pan goes to (-100, 0, 0).
        _panToAtEnd = panToAtEnd == null ? new Vector3(-100, 0, 0) : panToAtEnd.Value;
        // Subscribed before any ring exists so every deploy is counted; onShipDeploy removes the
        // handler once the count reaches the fleet size.
        Game.CONTROLLER.context.getModule<DeploymentManager>().PlayerDeployedShip += onShipDeploy;
        Game.CONTROLLER.context.getModule<PauseManager>().pause(PauseManager.PauseType.Movemenet);
        Game.CONTROLLER.context.getModule<PauseManager>().pause(PauseManager.PauseType.Damage);
        Game.CONTROLLER.context.getModule<PauseManager>().pause(PauseManager.PauseType.Fire);
        Game.CONTROLLER.context.getModule<PauseManager>().pause(PauseManager.PauseType.CameraMove);
        UIBlocker.block();
        buildRingPositions();
        nextRing();
    }

    private Vector3 nextPosition(int index)
    {
        // Index of the middle ship, truncated: 5 ships give 2.5 then 2, so with 10 degrees and 200
        // units index 0 sits at -20 degrees, about (187.9, 0, -68.4), and index 2 at (200, 0, 0).
        // With 4 ships, indices 0 to 3 get -20, -10, 0 and 10 degrees.
        float shipAvg = (int)(_totalShipCount / 2f);
        float posx = _distAwayFromEnemies * Mathf.Cos(Mathf.Deg2Rad * _degreesBetweenRings * (index - shipAvg));
        float posz = _distAwayFromEnemies * Mathf.Sin(Mathf.Deg2Rad * _degreesBetweenRings * (index - shipAvg));
        return new Vector3(posx, 0, posz);
    }

    private void buildRingPositions()
    {
        // The count of ships whose fleet matches, taken once here, fixes both the number of rings
        // and the total onShipDeploy waits for.
        int deployableShips = Game.ME["ships"].where("fleet", _fleetId).count;
        _totalShipCount = deployableShips;
        for (int i = 0; i < deployableShips; i++)
        {
            deployPos.Add(nextPosition(i));
        }
    }

    private void nextRing()
    {
        if (deployPos.Count > 0)
        {
            // The ring is added only after the pan to its position finishes, in
            // spawnDeploymentRing.
            CameraSetterUpper.positionCameraOn(deployPos[0], true, .35f, true, spawnDeploymentRing);
        }
        else
        {
            allRingsPlaced();
        }
    }

    private void spawnDeploymentRing()
    {
        Game.CONTROLLER.context.getModule<DeploymentManager>().restrictor.addDeployPosition(deployPos[0], 75f);
        deployPos.RemoveAt(0);
        // The position just used is removed first, so the next nextRing call sees the following
        // one; nextRing is passed to Game.SINGLETON.DelayedCallback rather than called directly.
        Game.SINGLETON.DelayedCallback(nextRing);
    }

    private void allRingsPlaced()
    {
        CameraSetterUpper.tweenZoom(.75f, false, cameraZoomTweenDone);
        // The block panel goes away here; the second unblock after the final pan finds no panel
        // and does nothing unless block ran in between.
        UIBlocker.unblock();
    }

    private void cameraZoomTweenDone()
    {
        CameraSetterUpper.positionCameraOn(_panToAtEnd, true, .5f, true, cameraPanTweenDone);
    }

    private void cameraPanTweenDone()
    {
        if(_cameraPanDoneCallback != null)
        {
            _cameraPanDoneCallback();
        }
        Game.CONTROLLER.context.getModule<PauseManager>().unpause(PauseManager.PauseType.CameraMove);
        UIBlocker.unblock();
        // With an empty fleet no deploy event can arrive, so one call is made here:
        // numShipsDeployed becomes 1, which passes the check against 0 and finishes deployment.
        if (_totalShipCount == 0)
        {
            onShipDeploy();
        }
    }

    private void onShipDeploy()
    {
        numShipsDeployed++;
        // Both conditions are needed: without a completion callback the handler stays subscribed
        // and the pause override is not released.
        if (numShipsDeployed >= _totalShipCount && _deployedAllShipsCallback != null)
        {
            Game.CONTROLLER.context.getModule<DeploymentManager>().PlayerDeployedShip -= onShipDeploy;
            Game.CONTROLLER.context.getModule<PauseManager>().unpauseOverride();
            _deployedAllShipsCallback();
        }
    }
}
