/*
 * Previews the skins the player picks on the skinner screen and, on leaving, saves the choice to
 * the server before loading the fleet context. A skin row with id 0 restores the default look and
 * is saved as a removal.
 */
using UnityEngine;

public class SkinnerInteractions : IModule
{
	ParadigmRow _targetSkin;
	SkinnerShipRenderer _shipRenderer;
	UIScreenSkinner _screen;
	bool hasSelected = false;

	public void dispose() {

	}

	public void start() {
		_shipRenderer = Game.CONTROLLER.context.getModule<SkinnerShipRenderer>();
		_screen = Game.CONTROLLER.context.getModule<UIScreenSkinner>();
		_screen.GO_HOME += saveSkinAndExit;
		_screen.SKIN_SELECTED += skinSelected;
	}

	private void skinSelected(ParadigmRow skin) {
		// Needed because picking the default and picking nothing both leave _targetSkin null; only
		// picking nothing skips the server call.
		hasSelected = true; 

		if(skin.getInt("id") == 0) {
			_targetSkin = null;
			_shipRenderer.setSkinToDefault();
		} else {
			_targetSkin = skin;
			SkinLoader.LoadSkin(skin.getString("skin"), skin.getInt("version"), _shipRenderer.shipName, setSkinToShip);
		}
	}

	private void setSkinToShip(Material m) {
		_shipRenderer.setSkin(m);
	}

	private void saveSkinAndExit() {
		if(hasSelected) {
			if(_targetSkin != null) {
				Game.CONTROLLER.server.SetSkin(_targetSkin.getInt("id"), _shipRenderer.shipId, _shipRenderer.shipTable, doneCB);
			} else {
				Game.CONTROLLER.server.RemoveSkin(_shipRenderer.shipId, _shipRenderer.shipTable, doneCB);
			}
		} else {
			doneCB(null);
		}
	}

	private void doneCB(ServerRequest req) {
		SoundPlayer.PlaySound("uiClose");
		new ContextLoader(Context.CONTEXT_MODE.FLEET, null);
	}
}
