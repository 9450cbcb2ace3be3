/*
 * Bottom-centre toast panel with a typed-out text label and a horizontal row of buttons. The
 * constructor creates its prefab under the given parent. setState or setButtons replace the
 * current buttons: old ones fade down and out before they are destroyed, and new ones are laid out
 * centred, sliding up into place when animated. The toaster keeps the caller's list and parents
 * the buttons under its own container.
 */
using System.Collections.Generic;
using UnityEngine;

public class UIToaster
{
    public static float BUTTON_DISTANCE = 220f;

    private GameObject _bottomMid;
    private GameObject _visual;
    private UILabel _label;
    private GameObject _container;

    private List<GameObject> _buttons;

    public UIToaster(GameObject bottomMid)
    {
        _bottomMid = bottomMid;
        _visual = Helpers.create("ui/shared/sharedToaster", null, true);
        _visual.transform.SetParent(_bottomMid.transform, false);
        _label = _visual.GetComponentInChildren<UILabel>();
        _container = _visual.transform.Find("buttonContainer").gameObject;
    }

    //+ Public API
    public void setState(List<GameObject> buttons, string text, bool animate = true)
    {
        setButtons(buttons, animate);
        setText(text);
    }

    public void setButtons(List<GameObject> buttons, bool animate=true)
    {
        destroyButtons();
        _buttons = buttons;

        // The first x position centres the row: three buttons at 220 apart start at -330 + 110 =
        // -220, which gives -220, 0 and 220; a single button sits at 0.
        float start = buttons.Count * BUTTON_DISTANCE / -2f + BUTTON_DISTANCE / 2f;
        if (animate)
        {
            foreach (var g in buttons)
            {
                g.SetActive(true);
                g.transform.SetParent(_container.transform, false);
                g.transform.localPosition = new Vector3(start, -100f, 0f);
                // Each button starts 100 units below its slot and nearly transparent, then tweens
                // to full alpha and y 0 over half a second.
                g.GetComponent<UIWidget>().alpha = 0.01f;
                Holoville.HOTween.HOTween.To(g.GetComponent<UIWidget>(), 0.5f, "alpha", 1f);
                Holoville.HOTween.HOTween.To(g.transform, 0.5f, "localPosition", new Vector3(start, 0f, 0f));
                start += BUTTON_DISTANCE;
            }
        }
        else
        {
            foreach (var g in buttons)
            {
                g.SetActive(true);
                g.transform.SetParent(_container.transform, false);
                g.transform.localPosition = new Vector3(start, 0f, 0f);
                start += BUTTON_DISTANCE;
            }
        }
    }

    public void setText(string text)
    {
        new TeletypeBetter(_label, text, 0.01f);
    }

    public void destroyButtons()
    {
        if (_buttons != null)
        {
            for (int i = 0; i < _buttons.Count; i++)
            {
                destroyButton(_buttons[i]);
            }
        }
        _buttons = null;
    }

    //+ Private
    private void destroyButton(GameObject g)
    {
        // The collider is disabled first so the button cannot be tapped during its half-second
        // exit tween.
        var box = g.GetComponentInChildren<BoxCollider>();
        if (box != null)
        {
            box.enabled = false;
        }

        Holoville.HOTween.HOTween.To(g.GetComponent<UIWidget>(), 0.5f, "alpha", 0.01f);
        var v = g.transform.localPosition;
        v.y = -100f;
        Holoville.HOTween.HOTween.To(g.transform, 0.5f, "localPosition", v);
        // The destroy waits for the 0.5-second tween to finish. The null check skips objects Unity
        // has already destroyed, for example along with the toaster's visual.
        Game.SINGLETON.DelayedCallback(() => { if (g != null) { GameObject.Destroy(g); } }, 0.5f);
    }

    //+ Deallocate
    public UnityEngine.GameObject visual
    {
        get { return _visual; }
    }

    public void dispose()
    {
        // Destroying the visual also destroys the button container and any buttons parented to it.
        GameObject.Destroy(_visual);
    }
}
