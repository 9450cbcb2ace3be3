/*
 * Tallies drops by rarity, but only in a rush context. The constructor binds five rarity icons and
 * their child labels, then hides the icons one frame later in setup. increment adds a weight to a
 * rarity's count, reveals that icon and shows the new total. In any other context the visual is
 * destroyed and the lists stay empty.
 */
using UnityEngine;
using System.Collections.Generic;

public class UIDropCounter {
    GameObject _visual;
    List<UISprite> _icons = new List<UISprite>();
    List<UILabel> _counters = new List<UILabel>();
    List<int> _counts = new List<int>();

    public UIDropCounter(GameObject visual) {
        _visual = visual;

        if (Game.CONTROLLER.context is ContextRush) {
            // Slot 0 is a null placeholder, so rarity values 1 to 5 index the lists directly.
            // _counters and _counts are padded the same way below.
            _icons.Add(null);
            _icons.Add(_visual.transform.Find("common").GetComponent<UISprite>());
            _icons.Add(_visual.transform.Find("rare").GetComponent<UISprite>());
            _icons.Add(_visual.transform.Find("epic").GetComponent<UISprite>());
            _icons.Add(_visual.transform.Find("legendary").GetComponent<UISprite>());
            _icons.Add(_visual.transform.Find("immortal").GetComponent<UISprite>());

            _counters.Add(null);
            _counts.Add(0);
            for (var i = 1; i <= 5; ++i) {
                _counters.Add(_icons[i].GetComponentInChildren<UILabel>());
                _counts.Add(0);
            }

            Game.SINGLETON.WaitOneFrame(setup);
        } else {
            NGUITools.Destroy(_visual);
        }
    }

    void setup() {
        for (var i = 1; i <= 5; ++i) {
            _icons[i].alpha = 0.0f;
        }
    }

    public void increment(int rarity, int weight=1) {
        _counts[rarity] += weight;
        _icons[rarity].alpha = 1.0f;
        _counters[rarity].text = _counts[rarity].ToString();
    }
}
