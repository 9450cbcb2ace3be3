/*
 * Builds a rotating preview of one ship row for the skinner screen and swaps the material on its
 * first mesh renderer. start pauses camera movement and frames the camera, and dispose lifts that
 * pause, so each start needs a matching dispose. sharedMaterial is set directly on that renderer.
 */
using UnityEngine;

public class SkinnerShipRenderer : IModule
{
	ParadigmRow _ship;
	GameObject _shipObject;
	MeshRenderer _shipRenderer;

	public SkinnerShipRenderer(ParadigmRow ship) {
		_ship = ship;
	}

	public string shipName {
		// Name of the created GameObject, which SkinnerInteractions passes to SkinLoader; it is
		// valid only after start.
		get { return _shipObject.name; }
	}

	public string shipTable {
		get { return _ship.rowSet.name; }
	}

	public int skinId {
		get { return _ship.getInt("skin"); }
	}

	public int shipId {
		get { return _ship.getInt("id"); }
	}

	public void start() {
		Game.CONTROLLER.context.getModule<PauseManager>().pause(PauseManager.PauseType.CameraMove);
		CameraSetterUpper.positionCameraOn(new UnityEngine.Vector3(40, 0, -40), false, 0.5f, false);
		CameraSetterUpper.tweenZoom(0.1f);
		if(_ship.rowSet.name == "ships") {
			_shipObject = Game.CONTROLLER.context.getModule<ItemFactory>().createShip(_ship, Vector3.zero, false);
		} else if(_ship.rowSet.name == "interceptors") {
			// Interceptors are built with their host ship, found among the player's ships by
			// host_ship.
			ParadigmRow host = Game.ME["ships"][_ship.getInt("host_ship")];
			_shipObject = Game.CONTROLLER.context.getModule<ItemFactory>().createInterceptor(_ship, host, null, Vector3.zero, false);
			_shipObject.transform.localScale = new Vector3(3, 3, 3);		//avatar scale
		} else if(_ship.rowSet.name == "capital_ships") {
			_shipObject = Game.CONTROLLER.context.getModule<ItemFactory>().createCapitalShip(_ship, null, Vector3.zero, false, false, true);
		}
		// A row from any table other than these three leaves _shipObject null, so this line needs
		// one of them.
		_shipRenderer = _shipObject.GetComponentInChildren<MeshRenderer>();

		RotateObject r = _shipObject.AddComponent<RotateObject>();
		r.rotationSpeedX = 0;
		r.rotationSpeedY = 25f;
		r.rotationSpeedZ = 0;
	}

	public void setSkin(Material m) {
		_shipRenderer.sharedMaterial = m;
	}

	public void setSkinToDefault() {
		_shipRenderer.sharedMaterial = Helpers.getCraftOriginalMaterial(_shipRenderer.name);
	}

	public void dispose() {
		Game.CONTROLLER.context.getModule<PauseManager>().unpause(PauseManager.PauseType.CameraMove);
	}
}
