/*
 * Builds a fleet picker from the shared selector prefab under the given parent, showing the
 * current fleet's name and power. Left and right arrows step through fleet rows. The current row
 * is tracked so its power label follows row updates. Each step is also pushed to the fleet hub's
 * selector module and crew billboard.
 */
using UnityEngine;
using Holoville.HOTween;
using Holoville.HOTween.Core;

public class UIFleetSelector {
    GameObject _visual;
    ParadigmRow _current;
    UILabel _label;
    UILabel _fleetPower;
    Vector3 _risenPosition;
    Vector3 _hiddenPosition;
    Tweener tween;

    public UIFleetSelector(GameObject bottomMid) {
        // The widget is widened to 600 and placed at y 130, which is kept as the risen position;
        // the hidden position is y -600.
        _visual = NGUITools.AddChild(bottomMid,Helpers.resourceLoad("ui/shared/sharedSelector"));
        _visual.GetComponent<UIWidget>().width = 600;
        _visual.transform.localPosition = new Vector3(0f,130f,0f);
        _hiddenPosition = new Vector3(0f,-600f,0f);
        _risenPosition = _visual.transform.localPosition;

        UIEventListener.Get(_visual.transform.Find("left").gameObject).onClick += delegate(GameObject go) { tapLeft(); };
        UIEventListener.Get(_visual.transform.Find("right").gameObject).onClick += delegate(GameObject go) { tapRight(); };

        _label = _visual.GetComponent<UILabel>();
        _fleetPower = _visual.transform.Find("fleetPower").GetComponent<UILabel>();

        // Starts from the fleet that the hub's selector module already holds.
        setCurrent(Game.CONTROLLER.contextFleet.getModule<FleetHubFleetSelector>().current);
    }

    public GameObject visual {
        get {
            return _visual;
        }
    }

    public void draw() {
        _label.text = _current.getString("name");
        _fleetPower.text = _current.getString("power");

        User user = Game.CONTROLLER.contextFleet.who;
        // With at most one fleet, both arrows are deactivated.
        if (user["fleets"].count <= 1) {
            _visual.transform.Find("left").gameObject.SetActive(false);
            _visual.transform.Find("right").gameObject.SetActive(false);
        }
    }

    void tapLeft() {
        setCurrent(_current.prev());
        Game.CONTROLLER.contextFleet.getModule<FleetHubFleetSelector>().setFleet(_current);
        Game.CONTROLLER.contextFleet.getModule<HubBillboardUpdater>().updateCrewCounterBillboard();
    }

    void tapRight() {
        setCurrent(_current.next());
        Game.CONTROLLER.contextFleet.getModule<FleetHubFleetSelector>().setFleet(_current);
        Game.CONTROLLER.contextFleet.getModule<HubBillboardUpdater>().updateCrewCounterBillboard();
    }

    void setCurrent(ParadigmRow r) {
        // Moves the UPDATE subscription from the previous row to the new one, so only the
        // displayed fleet refreshes the power label.
        if (_current != null) {
            _current.UPDATE -= currentUpdate;
        }
        _current = r;
        _current.UPDATE += currentUpdate;
        draw();
    }

    void currentUpdate(object sender, ParadigmEventArgs args) {
        _fleetPower.text = _current.getString("power");
    }

    public void dispose() {
        // The null checks let dispose run more than once without error.
        if (_current != null) {
            _current.UPDATE -= currentUpdate;
            _current = null;
        }
        if (_visual != null) {
            GameObject.Destroy(_visual);
            _visual = null;
        }
    }
}
