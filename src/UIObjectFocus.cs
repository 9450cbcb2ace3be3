/*
 * Draws attention to one UI element, or a named descendant of it, until it is clicked. The
 * constructor finds the target, creates a pointer for it and focuses it: optionally a blackout
 * panel and a raised UIPanel on the element, then a click listener on the target. A click runs
 * unfocus, which tears down the listener, highlight, pointer, blackout and panel, calls the
 * callback and drops all references, so the instance cannot be focused again.
 */
using UnityEngine;

public class UIObjectFocus
{
    private GameObject _uiObject;
    private GameObject _blackout;
    private GameObject _subButton;
    private bool _treatAsModal;
    private bool _destroyInsteadOfLift;
    private bool _removeOnClick;
    private GameObject _subButtonUiButton;
    private UIEventListener.VoidDelegate _clickDelegate;
    private System.Action _callback;
    private string _subButtonName;
    private float _blackoutAlpha = .3f;
    private UIObjectPointer _uiPointer;
    private UIHighlighter _uiHighlighter;
    private UIPanel _objectPanel;

    public UIObjectFocus(GameObject uiObject, string subButtonName = null, System.Action callback = null, float blackoutAlpha = .3f, bool treatAsModal = true, bool destroyLiftedItemOnClick = false, bool removeOnClick = true)
    {
        // A null object only logs; the instance stays empty and its callback never runs.
        if (uiObject == null)
        {
            Debug.LogError("UIObjectFocus given null");
            return;
        }
        _uiObject = uiObject;
        _subButtonName = subButtonName;
        _callback = callback;
        _blackoutAlpha = blackoutAlpha;
        _treatAsModal = treatAsModal;
        _destroyInsteadOfLift = destroyLiftedItemOnClick;
        _removeOnClick = removeOnClick;
        // With a name, the target is the first match of a depth-first search below uiObject;
        // without one it is uiObject itself.
        _subButton = _subButtonName != null ? DepthSearch(_uiObject, _subButtonName) : _uiObject;
       _uiPointer = new UIObjectPointer(_subButton);
        _clickDelegate = delegate (GameObject o)
        {
            // With removeOnClick false, a click leaves everything in place and the callback does
            // not run from here.
            if (_removeOnClick)
            {
                unfocus(true);
            }
        };
        focusElement();
    }

    public void showPointer(UIObjectPointer.PreferredOrientation orientation)
    {
        _uiPointer.drawPointer(orientation);
    }

    public void highlight()
    {
        _uiHighlighter = new UIHighlighter(_subButton);
        // The target's pulse comes from the new highlighter once the pointer's own colour tween is
        // removed.
        _uiPointer.removeColorTween();
    }
    
    private GameObject DepthSearch(GameObject obj, string name)
    {
        GameObject btn = null;
        int childCount = obj.transform.childCount;
        for (int i = 0; i < childCount; i++)
        {
            Transform child = obj.transform.GetChild(i);
            // Each child's whole subtree is searched before the next sibling, so a deeper match
            // under an earlier child wins over a shallower one under a later child.
            if (child.name.Equals(_subButtonName))
            {
                btn = child.gameObject;
            }
            else
            {
                btn = DepthSearch(child.gameObject, name);
            }

            if (btn != null)
            {
                break;
            }
        }
        return btn;
    }

    private void focusElement()
    {
        if (_uiObject == null)
        {
            unfocus(true);
            return;
        }
        if (_treatAsModal)
        {
            drawBlackout();
            _blackout.transform.localPosition = new Vector3(0, 0, 0);
            _blackout.transform.localScale = new Vector3(1, 1, 1);
            // Depths set here: the element's new panel 1000, the blackout 20000, and below, the
            // pointer widget 5001.
            UIPanel objectUi = _uiObject.AddComponent<UIPanel>();
            objectUi.depth = 1000;
            _objectPanel = objectUi;
            _blackout.GetComponent<UIPanel>().depth = 20000;
            NGUITools.BringForward(_blackout);
        }
        NGUITools.BringForward(_uiObject);
        // Deactivating and reactivating runs the element's OnDisable and OnEnable after the panel
        // and ordering changes.
        _uiObject.SetActive(false);
        _uiObject.SetActive(true);
        _subButtonUiButton = _subButton;
        UIEventListener.Get(_subButtonUiButton).onClick += _clickDelegate;
        _uiPointer.pointer.GetComponent<UIWidget>().depth = 5001;
    }

    public void unfocus(bool runCallback)
    {
        // Must run before dispose, which nulls the button reference this listener is removed from.
        UIEventListener.Get(_subButtonUiButton).onClick -= _clickDelegate;
        if (_uiHighlighter != null)
        {
            _uiHighlighter.remove();
        }
        if(_uiPointer != null)
        {
            _uiPointer.destroyPointer();
        }

        if (_blackout != null)
        {
            GameObject.Destroy(_blackout);
        }

        if (_objectPanel != null)
        {
            // Only the added UIPanel component is destroyed, not the element itself.
            GameObject.Destroy(_objectPanel);
        }

        if (_callback != null && runCallback)
        {
            _callback();
        }
        dispose();
    }

    public void dispose()
    {
        _uiPointer = null;
        _uiHighlighter = null;
        _uiObject = null;
        _blackout = null;
        _subButton = null;
        _subButtonUiButton = null;
        _uiPointer = null;
        _uiHighlighter = null;
        _clickDelegate = null;
    }

    private void drawBlackout()
    {
        _blackout = Helpers.create("etc/modalPanel");
        _blackout.GetComponentInChildren<UISprite>().alpha = _blackoutAlpha;
        _blackout.transform.SetParent(GameObject.Find("UI Root").transform);
        NGUITools.BringForward(_blackout.GetComponentInChildren<UIWidget>().gameObject);
    }
}
