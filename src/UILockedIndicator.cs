/*
 * Locks or unlocks the rift and alliance buttons based on the highest fleet power. It checks on
 * construction and on every fleets table update until dispose detaches the handler.
 */
using UnityEngine;

public class UILockedIndicator {
    UISprite _lockIconRift;
    UISprite _lockIconAlliance;
    UISprite _iconRift;
    UISprite _iconAlliance;

    public UILockedIndicator(Transform uiManager) {
        _lockIconAlliance = uiManager.Find("bottomLeft").Find("allianceButton").Find("lockIcon").gameObject.GetComponent<UISprite>();
        _iconAlliance = uiManager.Find("bottomLeft").Find("allianceButton").Find("icon").gameObject.GetComponent<UISprite>();
        _lockIconRift = uiManager.Find("bottomRight").Find("riftButton").Find("button").Find("lockIcon").gameObject.GetComponent<UISprite>();
        _iconRift = uiManager.Find("bottomRight").Find("riftButton").Find("button").Find("battleIcon").gameObject.GetComponent<UISprite>();
        update();

        Game.ME["fleets"].UPDATE += update;
    }

    void update(object sender = null, ParadigmEventArgs e = null) {
        float maxPower = Game.ME["fleets"].max("power");

        // Below the level_func value of level_functions row 73, the rift lock icon shows and the
        // rift icon dims to 0.4 alpha. At or above that value, both revert.
        if (maxPower < TypeSelect.select("level_functions",73).getInt("level_func")) {
            _lockIconRift.alpha = 1;
            _iconRift.alpha = 0.4f;
        } else {
            _lockIconRift.alpha = 0;
            _iconRift.alpha = 1;
        }

        // The alliance button unlocks at the row 57 threshold, or whenever Game.ME.alliance is set
        // even if power is below that threshold.
        if (maxPower >= TypeSelect.select("level_functions",57).getInt("level_func") || Game.ME.alliance != null) {
            _lockIconAlliance.alpha = 0;
            _iconAlliance.alpha = 1.0f;
        } else {
            _lockIconAlliance.alpha = 1;
            _iconAlliance.alpha = 0.4f;
        }
    }

    public void dispose() {
        Game.ME["fleets"].UPDATE -= update;
    }
}
