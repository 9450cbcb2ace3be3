/*
 * Flashes a scene object to point the player at it and restores it afterwards. The constructor
 * attaches a GameSceneUIArrow and records each child MeshRenderer object, except the health bar
 * and level parts, with its material colour, or each UISprite when there are no MeshRenderers at
 * all. highlight then adds a ping-pong TweenColor to every recorded object, and stopPointing
 * removes the arrow and tweens and puts the recorded colours back.
 */
using System.Collections.Generic;
using UnityEngine;

public class GameScenePointer
{
    Color startColor = new Color(1f, 1f, 1f, 1f);
    Color endColor = new Color(0f, 0f, 0f, 1f);
    static float FLASH_INTERVAL = .7f;
    private List<GameObject> _sceneObjects;
    private List<Color> _originalColors;
    private GameObject _sceneObject;
    private List<TweenColor> _tweens;
    private GameSceneUIArrow _gameSceneUiArrow;

    public GameScenePointer(GameObject objectInScene)
    {
        _sceneObject = objectInScene;
        _sceneObjects = new List<GameObject>();
        _tweens = new List<TweenColor>();
        _originalColors = new List<Color>();
        _gameSceneUiArrow = objectInScene.AddComponent<GameSceneUIArrow>();

        MeshRenderer[] mRenderers = _sceneObject.GetComponentsInChildren<MeshRenderer>();
        foreach (MeshRenderer m in mRenderers)
        {
            // Excluded parts keep their normal look while the rest flashes.
            if (!m.name.Equals("healthBar") && !m.name.Equals("level") && !m.name.Equals("levelGeo"))
            {
                _sceneObjects.Add(m.gameObject);
                if(m.material != null && m.material.HasProperty("_Color"))
                {
                    _originalColors.Add(m.material.color);
                }
                else
                {
                    // Materials without a _Color property record white, keeping the colour list
                    // index-aligned with _sceneObjects.
                    _originalColors.Add(new Color(1, 1, 1));
                }
            }
        }

        // Sprites are used only when there are no MeshRenderers; if renderers exist but all are
        // excluded by name, nothing is recorded and highlight adds no tweens.
        if (mRenderers.Length == 0)
        {
            UISprite[] sprites = _sceneObject.GetComponentsInChildren<UISprite>();
            foreach (UISprite m in sprites)
            {
                _sceneObjects.Add(m.gameObject);
                _originalColors.Add(m.color);
            }
        }
    }

    public void highlight()
    {
        //make sure we can even find the material; this could cause issues with something like a gameObject having no renderer
        if (_originalColors.Count > 0)
        {
            foreach (GameObject m in _sceneObjects)
            {
                TweenColor tc = m.AddComponent<TweenColor>();
                tc.from = startColor;
                tc.to = endColor;
                tc.duration = FLASH_INTERVAL;
                // The curve runs from 1 at time 0 down to 0 at FLASH_INTERVAL.
                tc.animationCurve = AnimationCurve.EaseInOut(0, 1, FLASH_INTERVAL, 0);
                tc.style = UITweener.Style.PingPong;
                _tweens.Add(tc);
            }
        }
    }

    public void stopPointing()
    {
        int i = 0;

        if(_gameSceneUiArrow != null)
        {
            GameObject.Destroy(_gameSceneUiArrow);
        }
        //put back the original colors
        foreach (TweenColor t in _tweens)
        {
            // Tweens and colours are paired by position; after a single highlight call there is
            // exactly one tween per recorded colour, in the same order.
            t.value = _originalColors[i];
            GameObject.Destroy(t);
            i++;
        }
        _tweens.Clear();
        _sceneObjects.Clear();
    }

    public GameObject getFocusedObject()
    {
        return _sceneObject;
    }
}
