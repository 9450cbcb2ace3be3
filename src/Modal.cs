using Holoville.HOTween;
using System;
using System.Collections.Generic;
using UnityEngine;
using Object = UnityEngine.Object;

// carefull to instasiate modal, you take trait of the method Modal.GetModal<CrewModal>()

/// <summary>
/// base de la création d'une modal, préférez l'utilisation du script BaseModal
/// </summary>
public class Modal
{
    /// <summary>
    /// Enum for the type of modal (standard, sidePanel, SidePanelFixedSize)
    /// </summary>
    public enum WindowMode
    {
        Standard,
        SidePanel,						// side panel starts off minimized
        SidePanelFixedSize				// like side panel, but does not get fully bigger when activated
    }

    protected static List<Modal> _OPEN_MODALS = new List<Modal>(); //Registre de toutes les modal ouverte en même temps
    protected static int _MODAL_COUNT = 0; // Le nombre de modale ouverte
    protected static int _BASE_DEPTH_VALUE = 100;
    protected static int _MAX_INNER_PANEL_COUNT = 100; //Le nombre de Max panel ouvrable en fils d'une modal

    /// <summary>
    /// gestionnaire du blurre de la camera en arrière plan des modals
    /// </summary>
    protected static CameraBlurManager _camBlur; //handle blurring of camera behind modals 

    /// <summary>
    /// si il n'y a aucune modal d'ouverte : faux,
    /// si une modal est ouverte : Vrai (L'ensemble des modals est stocké dans _OPEN_MODALS)
    /// </summary>
    public static bool AnyOpen
    {
        get{ return _OPEN_MODALS.Count > 0; }
    }

    public static event Action<Modal> NEW_MODAL_OPEN;

    /// <summary>
    /// Fonction static retournant la première modal ouverte du type demandé (null si aucune)
    /// </summary>
    public static T GetModal<T>() where T : Modal
    {
        for(int i=0; i<_OPEN_MODALS.Count; i++)
        {
            // Modals are checked in opening order, so the oldest open modal of type T wins, and
            // subclasses of T match as well.
            if (_OPEN_MODALS[i] is T)
                return _OPEN_MODALS[i] as T;
        }
        return null;
    }

    /// <summary>
    /// Fonction static permettant de checker si une modal est ouverte sauf si la modal est dans la liste d'exception
    /// </summary>
    /// <param name="exceptions"></param>
    public static bool AnyOpenExcept(string[] exceptions)
    {
        for (int i=0;i<_OPEN_MODALS.Count;i++)
        {
            bool except = false;
            for (int ii = 0; ii < exceptions.Length; ii++)
            {
                // The names are compared with the full type name from ToString, including any
                // namespace, so a bare class name only matches types in the global namespace.
                if (exceptions[ii] == _OPEN_MODALS[i].GetType().ToString())
                    except = true;
            }
            if (!except)
                return true;
        }

        return false;
    }
    
    /// <summary>
    /// ferme toutes les modals d'affichés (supprime les gameobjets, vide le registre des modals (_OPEN_MODALS))
    /// </summary>
    public static void closeAllModals()
    {
        // The registry is copied first because close() on each modal removes it from _OPEN_MODALS
        // through disposeUi, which would shift the indices of a loop over the live list. Side
        // panels that are still sliding out stay registered until their delayed dispose runs, so
        // the Clear below drops them early.
        List<Modal> openModal = new List<Modal>(_OPEN_MODALS);
        for (int i = 0; i < openModal.Count; i++)
        {
            openModal[i].close();
        }
        _OPEN_MODALS.Clear();
    }

    protected string _openSoundEffect = "uiOpen";
    protected string _closeSoundEffect = "uiClose";
    protected float _blurSpeed = 0.1f;

    protected bool _blurAnimations = true;
    protected bool _transitionAnimations = true;
    protected bool _usePanel = true;

    protected GameObject _panel;
    protected GameObject _visual;
    protected ModalAnimator modalAnimator;
    protected List<GameObject> _callbackTracker;
    protected ModalAnimator _modalAnimator;
    protected int _rootPanelDepth = 0;
    protected bool _fastTray = false;

    protected bool _isClosed = false;
    protected WindowMode _windowMode = WindowMode.Standard;

    /// <summary>
    /// ouvre la modal (rajoute la modal en ouverd dans _OPEN_MODALS et instancie un GameObject modifiable contenant la modal
    /// </summary>
    /// 		
    /// <seealso cref="disposeUi"/>
    public virtual void open()
    {
        if (BEFORE_OPEN != null)
            BEFORE_OPEN(this, new EventArgs());

        if (_camBlur == null)
            _camBlur = new CameraBlurManager(Camera.main);

        // The animator is built once per instance and reused on later opens. It needs _visual to
        // hold a UIWidget, so createVisual must have run before open().
        if (_transitionAnimations)
        {
            if (_modalAnimator == null)
                _modalAnimator = new ModalAnimator(_visual.GetComponent<UIWidget>(), disposeUi);
            _modalAnimator.openAnimation(0.2f, 0.2f);
        }

        if (_usePanel)
        {
            // _visual is moved under a freshly created panel that is parented to "UI Root". That
            // panel is what disposeUi destroys, so the visual goes with it.
            _panel = Helpers.create("etc/modalPanel");
            _panel.transform.SetParent(GameObject.Find("UI Root").transform);
            _visual.transform.SetParent(_panel.transform);
        }

        //hook up all the close buttons
        if(_visual.transform.Find("sharedBackgroundLarge/sharedCloseButton/background"))
        {
            GameObject closeButton = first("sharedCloseButton");
            if (closeButton != null)
                UIEventListener.Get(closeButton.transform.Find("background").gameObject).onClick += delegate
                {
                    close();
                };
        }
        else if (_visual.transform.Find("sharedBackgroundSmall/sharedCloseButton/background"))
        {
            GameObject closeButton = first("sharedCloseButton");
            if (closeButton != null)
                UIEventListener.Get(closeButton.transform.Find("background").gameObject).onClick += delegate
                {
                    close();
                };
        }
        else if (_visual.transform.Find("background/sharedCloseButton/background"))
        {
            GameObject closeButton = first("sharedCloseButton");
            if (closeButton != null)
                UIEventListener.Get(closeButton.transform.Find("background").gameObject).onClick += 
                    delegate(GameObject x) { close(); };
        }

        if (_usePanel)
        {
            _panel.transform.localPosition = new Vector3(0, 0, 0);
            _panel.transform.localScale = new Vector3(1, 1, 1);
            // Each new modal sits at least _MAX_INNER_PANEL_COUNT above the deepest open root,
            // leaving room for up to that many inner panels numbered by fixSubPanels. With no
            // modal open the base is 100, so the first root gets depth 200, the next 300, and so
            // on.
            _rootPanelDepth = maxOpenModalRootDepth() + _MAX_INNER_PANEL_COUNT;
            UIPanel panel = _panel.GetComponent<UIPanel>();
            panel.depth = _rootPanelDepth;
        }
        // This runs after the root depth is set and before the modal joins the registry, so
        // maxOpenModalRootDepth never counts this modal against itself.
        fixSubPanels();

        _MODAL_COUNT++;

        _OPEN_MODALS.Add(this);

        if (OPEN != null)
            OPEN(this, new EventArgs());

        playOpen();
        // Side panels never blur the camera on open, but disposeUi unblurs for every mode whenever
        // _blurAnimations is true.
        if (_blurAnimations && _windowMode != WindowMode.SidePanel && _windowMode != WindowMode.SidePanelFixedSize)
            _camBlur.blurCamera(_blurSpeed);
        string classname = GetType ().Name;

        if (_windowMode == Modal.WindowMode.SidePanel || _windowMode == Modal.WindowMode.SidePanelFixedSize)
        {
            //turn off the background
            NGUITools.Destroy(_panel.transform.Find("Sprite"));

            Transform anchorBase = GameObject.Find("UI Root").transform.Find("Camera");
            Transform sizeBase = _visual.transform.Find("sharedBackgroundLarge");
            if (sizeBase == null)
                sizeBase = _visual.transform.Find("background");
            UIWidget widget = sizeBase.GetComponentInChildren<UIWidget>();

            int newLeftOffset = 0;
            int newRightOffset = 0;

            if (_windowMode == Modal.WindowMode.SidePanel)
            {
                widget.bottomAnchor.target = anchorBase;
                widget.bottomAnchor.relative = 0;
                widget.bottomAnchor.absolute = 0;
                widget.topAnchor.target = anchorBase;
                widget.topAnchor.relative = 1;
                widget.topAnchor.absolute = 0;

                // A SidePanel is stretched to the full camera height and given a fixed 1150-unit
                // width. SidePanelFixedSize keeps the height it has and uses its own widget width.
                newLeftOffset = -1150;
                newRightOffset = 0;
            }
            else
            {
                newLeftOffset = sizeBase.GetComponent<UIWidget>().width * -1;
                newRightOffset = 0;
            }

            //calculate the new position of the widget
            widget.leftAnchor.target = anchorBase;
            widget.rightAnchor.target = anchorBase;
            widget.leftAnchor.relative = 1;
            // Both edges start 500 units right of the final spot, anchored to the right edge of
            // the camera, and then tween back. For example, a 400-wide fixed panel starts at
            // -400+500=100 and 0+500=500, and ends at -400 and 0.
            widget.leftAnchor.absolute = newLeftOffset + 500;
            widget.rightAnchor.relative = 1;
            widget.rightAnchor.absolute = newRightOffset + 500;
            
            //activate the sliding
            HOTween.To(widget.leftAnchor, .5f, "absolute", newLeftOffset);
            HOTween.To(widget.rightAnchor, .5f, "absolute", newRightOffset);
        }

        // NEW_MODAL_OPEN is static and fires after the per-instance OPEN event, once the slide has
        // started, so handlers see the modal already in the registry.
        if (NEW_MODAL_OPEN != null)
            NEW_MODAL_OPEN(this);
    }

    /// <summary>
    /// Play open sound
    /// </summary>
    public virtual void playOpen()
    {
        if (_openSoundEffect != null)
            SoundPlayer.PlaySound(_openSoundEffect);
    }

    /// <summary>
    /// Play close sound.
    /// </summary>
    public virtual void playClose()
    {
        if (_closeSoundEffect != null)
            SoundPlayer.PlaySound(_closeSoundEffect);
    }

    /// <summary>
    /// Create the specified name.
    /// </summary>
    /// <param name="name">Name.</param>
    public GameObject create(string name)
    {
        return Helpers.create(name);
    }

    /// <summary>
    /// ferme la modal (anime la fermeture) ; gére le retrait de la modal du registre
    /// </summary>
    /// 		
    /// <seealso cref="disposeUi"/>
    /// swiz_uses
    public virtual void close()
    {
        if (BEFORE_CLOSE != null)
            BEFORE_CLOSE(this, new EventArgs());

        if (_transitionAnimations && _modalAnimator != null)
        {
            // A standard modal is disposed at once, in the same call that starts its close
            // animation, so the animation does not keep the modal registered. The disposeUi
            // callback given to the animator could fire again later.
            if (_windowMode == Modal.WindowMode.Standard)
            {
                _modalAnimator.closeAnimation(0.1f, 0.1f);
                disposeUi();
            }
            else  // close side panel
            {
                Transform sizeBase = _visual.transform.Find("sharedBackgroundLarge");
                if (sizeBase == null)
                    sizeBase = _visual.transform.Find("background");
                UIWidget widget = sizeBase.GetComponentInChildren<UIWidget>();
                // The slide-out distance is the measured width of the widget. Because the tween is
                // relative (the final true), both edges move right by that width from wherever
                // they are.
                int offset = (int)NGUIMath.CalculateRelativeWidgetBounds(widget.transform).size.x;
                   
                HOTween.To(widget.leftAnchor, .5f, "absolute", offset, true);
                HOTween.To(widget.rightAnchor, .5f, "absolute", offset, true);

                // The 0.51 s delay is just longer than the 0.5 s slide. Until it fires the modal
                // stays in _OPEN_MODALS and closed stays false, so calling close() again in that
                // window starts a second slide and a second dispose.
                Game.SINGLETON.DelayedCallback(
                    disposeUi, 0.51f);
            }
        }
        else
        {
            disposeUi();
        }
    }

    /// <summary>
    /// détruit le contenu de la modal (destructions des gameobject, corrections des valeurs static et callback de fermerture)
    /// </summary>
    private void disposeUi()
    {
        // The counter and registry change before the CLOSE handlers run, so handlers that query
        // AnyOpen or GetModal no longer see this modal.
        _OPEN_MODALS.Remove(this);

        // This flag backs the closed property and is never reset, even if open() is called again
        // on the same instance.
        _isClosed = true;

        NGUITools.Destroy(_panel);
        _panel = null;
        _visual = null;

        // _MODAL_COUNT is decremented here even for modals registered through addToModalList,
        // which never incremented it, so the count can drift from _OPEN_MODALS.Count.
        _MODAL_COUNT--;

        if (CLOSE != null)
            CLOSE(this, new EventArgs());

        playClose();

        // This unblurs for side panels too, although open() never blurred for them.
        if (_blurAnimations)
            _camBlur.unblurCamera(_blurSpeed);
    }

    private int maxOpenModalRootDepth()
    {
        int retVal = _BASE_DEPTH_VALUE;
        foreach (Modal m in _OPEN_MODALS)
        {
            if (retVal < m._rootPanelDepth)
                retVal = m._rootPanelDepth;
        }
        return retVal;
    }

    //HELPER FUNCTIONS


    /// <summary>
    /// Initialize the visual.
    /// </summary>
    protected void createVisual()
    {
        // The prefab name is the class name with its first letter lowercased. A class CrewModal,
        // for example, loads "ui/modals/crewModal".
        string className = Char.ToLowerInvariant(GetType().Name[0]) + GetType().Name.Substring(1);
        _visual = this.create("ui/modals/" + className);
    }

    /// <summary>
    /// Quicks the name of the string.
    /// </summary>
    /// <returns>The string.</returns>
    /// <param name="id">Identifier.</param>
    protected string quickStr(int id)
    {
        return TypeSelect.select("level_functions", id)["level_func"] as string;
    }

    /// <summary>
    /// Return the Int Representation of the current hp bonus associated to the threat level
    /// </summary>
    /// <returns>The name of the hp bonus associated to the threat level</returns>
    /// <param name="id">the id of the hp bonus associated to the threat level</param>
    protected int quickInt(int id)
    {
        return (int)TypeSelect.select("level_functions", id).getInt("level_func");
    }

    /// <summary>
    /// sets the sprite of a widget
    /// </summary>
    /// <param name="widgetName">Widget name to set.</param>
    /// <param name="spriteName">Sprite name to set.</param>
    /// <param name="root">Root.</param>
    /// <param name="readjustSize">If set to <c>true</c> readjust size.</param>
    /// swiz_uses
    public void setImage(String widgetName, String spriteName, GameObject root = null, bool readjustSize = true)
    {
        first(widgetName, root).GetComponent<UISprite>().spriteName = spriteName;
       
        if (readjustSize)
        {
            first(widgetName, root).GetComponent<UISprite>().MakePixelPerfect();
        }
    }

    /// <summary>
    /// Sets the atlas and sprite.
    /// </summary>
    /// <param name="atlasAndSprite">Atlas and sprite.</param>
    /// <param name="image">Image.</param>
    /// <param name="readjustSize">If set to <c>true</c> readjust size.</param>
    /// swiz_uses
    public void setAtlasAndSprite(object[] atlasAndSprite, GameObject image, bool readjustSize = false)
    {
        setAtlasAndSprite(atlasAndSprite[0] as UIAtlas, atlasAndSprite[1] as String, image, readjustSize);
    }

    /// <summary>
    /// Sets the atlas and sprite.
    /// </summary>
    /// <param name="atlas">Atlas.</param>
    /// <param name="sprite">Sprite.</param>
    /// <param name="image">Image.</param>
    /// <param name="readjustSize">If set to <c>true</c> readjust size.</param>
    /// swiz_uses
    public void setAtlasAndSprite(string atlas, string sprite, GameObject image, bool readjustSize = false)
    {
        setAtlasAndSprite(getAtlas(atlas), sprite, image, readjustSize);
    }

	/// <summary>
    /// Sets the atlas and sprite.
	/// </summary>
	/// <param name="atlas">Atlas.</param>
    /// <param name="sprite">Sprite.</param>
    /// <param name="image">Image.</param>
    /// <param name="readjustSize">If set to <c>true</c> readjust size.</param>
    /// swiz_uses
    public void setAtlasAndSprite(UIAtlas atlas, string sprite, GameObject image, bool readjustSize = false)
	{
        UISprite uisprite = image.GetComponent<UISprite>();
        if (uisprite == null)
        {
            uisprite = image.GetComponentInChildren<UISprite>();
        }

        uisprite.atlas = atlas;
        uisprite.spriteName = sprite;
        
        if(readjustSize)
        {
            uisprite.MakePixelPerfect();
        }
    }

    /// <summary>
    /// Sets the text.
    /// </summary>
    /// <param name="widgetName">Widget name.</param>
    /// <param name="text">Text.</param>
    /// <param name="root">Root.</param>
    /// swiz_uses
    public void setText(String widgetName, System.Object text, GameObject root = null)
    {
        first(widgetName, root).GetComponent<UILabel>().text = Convert.ToString(text);
    }

    /// <summary>
    /// Sets the button.
    /// </summary>
    /// <param name="callback">Callback.</param>
    /// <param name="widgetName">Widget name.</param>
    /// <param name="root">Root.</param>
    /// swiz_uses
    public void setButton(Action callback, GameObject root = null, String widgetName = "button")
    {
        GameObject button = first(widgetName, root);
        if (button.GetComponent<BoxCollider>() == null)
        {
            button = button.GetComponentInChildren<BoxCollider>().gameObject;
        }
        UIEventListener.Get(button).onClick += delegate(GameObject x)
        {
            callback();
        };
    }

    /// <summary>
    /// Converts a button to its disabled version
    /// </summary>
    /// <param name="widgetName">Widget name.</param>
    /// <param name="root">Root.</param>
    /// swiz_uses
    public void disableButton(GameObject root = null, String widgetName = "button")
    {
        first(widgetName, root).GetComponent<UIButton>().isEnabled = false;
    }

    /// <summary>
    /// Converts a button to its enabled version
    /// </summary>
    /// <param name="widgetName">Widget name.</param>
    /// <param name="root">Root.</param>
    /// swiz_uses
    public void enableButton(GameObject root = null, String widgetName = "button")
    {
        first(widgetName, root).GetComponent<UIButton>().isEnabled = true;
    }

    /// <summary>
    /// Findt the specified widgetName.
    /// </summary>
    /// <param name="widgetName">Widget name.</param>
    /// <param name="root">Root.</param>	
    /// swiz_uses
    public GameObject first(String widgetName, GameObject root = null)
    {
        if (root == null)
        {
            root = _visual;
        }
        
        // The search is depth-first and includes root itself, so the first match by name wins even
        // if it is deeply nested. Returns null when nothing matches, and most callers then
        // dereference the result without a check.
        foreach(Transform t in root.transform.GetComponentsInChildren<Transform>())
        {
            if (t.name == widgetName)
            {
                return t.gameObject;
            }
        }
        return null;
    }

    /// <summary>
    /// Gets the chicklets.
    /// </summary>
    /// <returns>The chicklets.</returns>
    /// <param name="typeTable">Type table.</param>
    /// <param name="chickletName">Chicklet name.</param>
    /// <param name="populationCallback">Population callback.</param>
    /// <param name="trayTable">Tray table.</param>
    /// swiz_uses
    protected void createChicklets(TypeTable typeTable, String chickletName, Action<GameObject, Dictionary<string, System.Object>> populationCallback, GameObject trayTable = null)
    {
        if (trayTable == null)
        {
            // The default tray is the "table" under the first "sharedTrayHorizontal" in the
            // visual. If that object is missing, first is called with a null root and searches the
            // whole visual.
            trayTable = first("table", first("sharedTrayHorizontal"));
        }

        foreach (Dictionary<string, System.Object> item in typeTable)
        {
            GameObject chicklet = this.create("ui/chicklets/" + chickletName);
            addChickletToTray(chicklet, trayTable);
            populationCallback(chicklet, item);
            // The position is reset after the population callback, so any position the callback
            // sets is overwritten. The same holds in every createChicklets overload.
            chicklet.transform.localPosition = new Vector3(0, 0, 0);
        }
    }

    /// <summary>
    /// Gets the chicklets.
    /// </summary>
    /// <param name="list">List.</param>
    /// <param name="chickletName">Chicklet name.</param>
    /// <param name="populationCallback">Population callback.</param>
    /// <param name="trayTable">Tray table.</param>
    /// swiz_uses
    protected void createChicklets(List<Dictionary<string, System.Object>> list, String chickletName, Action<GameObject, Dictionary<string, System.Object>> populationCallback, GameObject trayTable = null)
    {
        if (trayTable == null)
        {
            trayTable = first("table", first("sharedTrayHorizontal"));
        }

		foreach (Dictionary<string, System.Object> item in list)
        {
            GameObject chicklet = this.create("ui/chicklets/" + chickletName);
            addChickletToTray(chicklet, trayTable);
            populationCallback(chicklet, item);
            chicklet.transform.localPosition = new Vector3(0, 0, 0);
        }
    }

    /// <summary>
    /// Gets the chicklets.
    /// </summary>
    /// <param name="item">Item.</param>
    /// <param name="chickletName">Chicklet name.</param>
    /// <param name="populationCallback">Population callback.</param>
    /// <param name="trayTable">Tray table.</param>
    /// swiz_uses
    protected void createChicklets(Dictionary<string, System.Object> item, String chickletName, Action<GameObject, Dictionary<string, System.Object>> populationCallback, GameObject trayTable = null)
    {
        if (trayTable == null)
        {
            trayTable = first("table", first("sharedTrayHorizontal"));
        }

        GameObject chicklet = this.create("ui/chicklets/" + chickletName);
        addChickletToTray(chicklet, trayTable);
        populationCallback(chicklet, item);
        chicklet.transform.localPosition = new Vector3(0, 0, 0);
    }

    /// <summary>
    /// Gets the chicklets.
    /// </summary>
    /// <param name="rowSet">Row set.</param>
    /// <param name="chickletName">Chicklet name.</param>
    /// <param name="populationCallback">Population callback.</param>
    /// <param name="trayTable">Tray table.</param>
    /// swiz_uses
    protected void createChicklets(ParadigmRowSet rowSet, String chickletName, Action<GameObject, ParadigmRow> populationCallback, GameObject trayTable = null)
    {
        if (trayTable == null)
        {
            trayTable = first("table", first("sharedTrayHorizontal"));
        }

        foreach (ParadigmRow row in rowSet)
        {
            GameObject chicklet = this.create("ui/chicklets/" + chickletName);
            addChickletToTray(chicklet, trayTable);
            populationCallback(chicklet, row);
            chicklet.transform.localPosition = new Vector3(0, 0, 0);
        }
    }

    /// <summary>
    /// Gets the chicklets.
    /// </summary>
    /// <param name="row">Row.</param>
    /// <param name="chickletName">Chicklet name.</param>
    /// <param name="populationCallback">Population callback.</param>
    /// <param name="trayTable">Tray table.</param>
    /// swiz_uses
    protected void createChicklets(ParadigmRow row, String chickletName, Action<GameObject, ParadigmRow> populationCallback, GameObject trayTable = null)
    {
        if (trayTable == null)
        {
            trayTable = first("table", first("sharedTrayHorizontal"));
        }

        GameObject chicklet = this.create("ui/chicklets/" + chickletName);
        addChickletToTray(chicklet, trayTable);
        populationCallback(chicklet, row);
        chicklet.transform.localPosition = new Vector3(0, 0, 0);
    }

    protected void addChickletToTray(GameObject c, GameObject trayTable)
    {
        c.transform.SetParent(trayTable.transform);
        // The chicklet's widget is replaced by a UIPanel so each tile draws in its own panel, one
        // step above the deepest enclosing panel.
        Object.Destroy(c.GetComponent<UIWidget>());
		UIPanel panel = c.AddComponent<UIPanel>();
		// locals all contained in trays must be parented to another container
		UIPanel[] panels = c.GetComponentsInParent<UIPanel>();
		int baseDepth = 0;
		foreach(UIPanel subPanel in panels){
			// Taking the maximum over every ancestor panel, plus one, keeps the tile in front of
			// the tray and of the modal that holds it.
			baseDepth = System.Math.Max(baseDepth, subPanel.depth);
		}
		// Static widgets and culling while dragging save redraw work for rows of tiles that only
		// scroll. SetDirty forces one rebuild so the new settings take effect.
		panel.widgetsAreStatic = true;
		panel.cullWhileDragging = true;
		panel.SetDirty();
		panel.depth = (baseDepth+1);
        c.transform.localPosition = new Vector3(0, 0, 0);
    }


    //CRAZY OBJECT DETECTION HELPERS
    /// <summary>
    /// Determines whether the object is a ship.
    /// </summary>
    /// <returns><c>true</c> if is ship the specified row; otherwise, <c>false</c>.</returns>
    /// <param name="row">Represent the hud element.</param>
    /// swiz_uses
    public bool isShip(ParadigmRow row)
    {
        return (row.rowSet == Game.ME["ships"]);
    }

    /// <summary>
    /// Determines whether the object is a currency.
    /// </summary>
    /// <returns><c>true</c> if is currency the specified row; otherwise, <c>false</c>.</returns>
    /// <param name="row">Represent the hud element.</param>
    /// swiz_uses
    public bool isCurrency(ParadigmRow row)
    {
        return (row.rowSet == Game.ME["currencies"]);
    }

    /// <summary>
    /// Determines whether the object is a crew.
    /// </summary>
    /// <returns><c>true</c> if is crew the specified row; otherwise, <c>false</c>.</returns>
    /// <param name="row">Represent the hud element.</param>
    /// swiz_uses
    public bool isCrew(ParadigmRow row)
    {
        return (row.rowSet == Game.ME["crew"]);
    }

    /// <summary>
    /// Determines whether the object is a interceptor.
    /// </summary>
    /// <returns><c>true</c> if is interceptor the specified row; otherwise, <c>false</c>.</returns>
    /// <param name="row">Represent the hud element.</param>
    /// swiz_uses
    public bool isInterceptor(ParadigmRow row)
    {
        return (row.rowSet == Game.ME["interceptors"]);
    }

    /// <summary>
    /// Determines whether the object is a captain badge.
    /// </summary>
    /// <returns><c>true</c> if is captain badges the specified row; otherwise, <c>false</c>.</returns>
    /// <param name="row">Represent the hud element.</param>
    /// swiz_uses
    public bool isCaptainBadges(ParadigmRow row)
    {
        return (row.rowSet == Game.ME["captain_badges"]);
    }

    /// <summary>
    /// Determines whether the object is a xp card.
    /// </summary>
    /// <returns><c>true</c> if is XP card the specified row; otherwise, <c>false</c>.</returns>
    /// <param name="row">Represent the hud element.</param>
    /// swiz_uses
    public bool isXPCard(ParadigmRow row)
    {
        return (row.rowSet == Game.ME["xp_cards"]);
    }

    //Helpers to find the name and the icon of the objects
    /// <summary>
    /// Gets the name of the rarity.
    /// </summary>
    /// <returns>The name of the rarity.</returns>
    /// <param name="rarity">Id of the rarity.</param>
    protected string rarityName(System.Object rarity)
    {
        return TypeSelect.select("rarities", Convert.ToInt32(rarity))["name"] as string;
    }

    /// <summary>
    /// Gets the name of the currency.
    /// </summary>
    /// <returns>The name of the currency.</returns>
    /// <param name="typeId">Type identifier.</param>
    /// swiz_uses
    public string currencyName(System.Object typeId)
    {
        return TypeSelect.select("currencies", typeId)["name"] as string;
    }

    /// <summary>
    /// Gets the name of the currency's icon.
    /// </summary>
    /// <returns>The name of the currency's icon.</returns>
    /// <param name="typeId">Type identifier.</param>
    protected string currencyIcon(System.Object typeId)
    {
        return TypeSelect.select("currencies", typeId)["icon"] as string;
    }


    //getting the atlas for the currency icon 
    /// <summary>
    /// Gets the currency atlas.
    /// </summary>
    /// <returns>The currency atlas.</returns>
    /// <param name="typeId">Type identifier.</param>
    protected UIAtlas currencyAtlas(System.Object typeId)
    {
        return getAtlas(TypeSelect.select("currencies", typeId)["atlas"] as string);
    }

    /// <summary>
    /// Gets the name of the drop.
    /// </summary>
    /// <returns>The name of the drop.</returns>
    /// <param name="typeId">Type identifier.</param>
    protected string dropName(System.Object typeId)
    {
        return TypeSelect.select("drop_sets", typeId)["name"] as string;
    }

    /// <summary>
    /// Gets the name of the drop's icon.
    /// </summary>
    /// <returns>The name of the drop's icon.</returns>
    /// <param name="typeId">Type identifier.</param>
    protected string dropIcon(System.Object typeId)
    {
        return TypeSelect.select("drop_sets", typeId)["image"] as string;
    }

    /// <summary>
    /// Gets the name of the ship.
    /// </summary>
    /// <returns>The name of the ship.</returns>
    /// <param name="typeId">Type identifier.</param>
    protected string shipName(System.Object typeId)
    {
        return TypeSelect.select("ships", typeId)["name"] as string;
    }

    /// <summary>
    /// Gets the rarity of the ship.
    /// </summary>
    /// <returns>The rarity of the ship.</returns>
    /// <param name="typeId">Type identifier.</param>
    protected int shipRarity(System.Object typeId)
    {
        return Convert.ToInt32(TypeSelect.select("ships", typeId)["rarity"]);
    }

    /// <summary>
    /// Gets the icon of the ship.
    /// </summary>
    /// <returns>The icon of the ship.</returns>
    /// <param name="typeId">Type identifier.</param>
    protected string shipIcon(System.Object typeId)
    {
        return TypeSelect.select("ships", typeId)["flat"] as string;
    }

    /// <summary>
    /// Gets the name of the interceptor.
    /// </summary>
    /// <returns>The name of the interceptor.</returns>
    /// <param name="typeId">Type identifier.</param>
    protected string interceptorName(System.Object typeId)
    {
        return TypeSelect.select("interceptors", typeId)["name"] as string;
    }

    /// <summary>
    /// Gets the rarity of the interceptoe.
    /// </summary>
    /// <returns>The rarity of the interceptor.</returns>
    /// <param name="typeId">Type identifier.</param>
    protected int interceptorRarity(System.Object typeId)
    {
        return Convert.ToInt32(TypeSelect.select("interceptors", typeId)["rarity"]);
    }

    /// <summary>
    /// Gets the icon of the interceptor.
    /// </summary>
    /// <returns>The icon of the interceptor.</returns>
    /// <param name="typeId">Type identifier.</param>
    protected string interceptorIcon(System.Object typeId)
    {
        return TypeSelect.select("interceptors", typeId)["flat"] as string;
    }

    /// <summary>
    /// Gets the name of the badge.
    /// </summary>
    /// <returns>The name of the badge.</returns>
    /// <param name="typeId">Type identifier.</param>
    protected string badgeName(System.Object typeId)
    {
        return TypeSelect.select("captain_badges", typeId)["name"] as string;
    }

    /// <summary>
    /// Gets the icon of the badge.
    /// </summary>
    /// <returns>The icon of the badge.</returns>
    /// <param name="typeId">Type identifier.</param>
    protected string badgeIcon(System.Object typeId)
    {
        return TypeSelect.select("captain_badges", typeId)["flat"] as string;
    }

    /// <summary>
    /// Gets the name of the ship's XP.
    /// </summary>
    /// <returns>The name of the ship's XP.</returns>
    /// <param name="typeId">Type identifier.</param>
    protected string xpName(System.Object typeId)
    {
        return TypeSelect.select("xp_cards", typeId)["name"] as string;
    }

    /// <summary>
    /// Gets the icon of the ship's XP.
    /// </summary>
    /// <returns>The icon of the ship's XP.</returns>
    /// <param name="typeId">Type identifier.</param>
    protected string xpIcon(System.Object typeId)
    {
        return TypeSelect.select("xp_cards", typeId)["flat"] as string;
    }

    /// <summary>
    /// Gets the unassigned crews.
    /// </summary>
    /// <returns>The unassigned crews.</returns>
    protected ParadigmRowSet getUnassignedCrews()
    {
        return Game.ME["crew"].where("fleet", 0);
    }

    /// <summary>
    /// Gets the unassigned ships.
    /// </summary>
    /// <returns>The unassigned ships.</returns>
    protected ParadigmRowSet getUnassignedShips()
    {
        // An unassigned ship has both its fleet and its host_ship equal to 0.
        return Game.ME["ships"].where("fleet", 0).where("host_ship", 0);
    }

    /// <summary>
    /// Gets the name of the ship.
    /// </summary>
    /// <returns>The name of the ship.</returns>
    /// <param name="ship">Ship.</param>
    protected string shipName(ParadigmRow ship)
    {
        return Convert.ToString(ship.type()["name"]);
    }

    //Atlass managing 
    /// <summary>
    /// Gets the atlas from the atlas's name.
    /// </summary>
    /// <returns>The atlas.</returns>
    /// <param name="atlasName">Atlas name.</param>
    public UIAtlas getAtlas(string atlasName)
    {
        // Unknown names fall back to the main UI atlas, so a mistyped atlas name shows sprites
        // from the wrong atlas without any error.
        switch (atlasName)
        {
            case "uiAtlas":
                return getUIAtlas();

            case "atlas2":
                return getAtlas2();

            case "flats":
                return getFlatAtlas();

            case "crewImages":
                return getCrewAtlas();

            case "allianceAtlas":
                return getAllianceAtlas();

            case "abilityIconAtlas":
                return getAbilityAtlas();
            default:
                return getUIAtlas();
        }
    }

    /// <summary>
    /// Gets the user interface atlas.
    /// </summary>
    /// <returns>The user interface atlas.</returns>
    public UIAtlas getUIAtlas()
    {
        Socket sk = GameObject.Find("Socket").GetComponent<Socket>();
        GameObject atlas = sk.UI_ATLAS;
        UIAtlas uAtlas = atlas.GetComponent<UIAtlas>();
        return uAtlas;
    }

    /// <summary>
    /// Gets the flat atlas.
    /// </summary>
    /// <returns>The flat atlas.</returns>
    public UIAtlas getFlatAtlas()
    {
        Socket sk = GameObject.Find("Socket").GetComponent<Socket>();
        GameObject atlas = sk.FLATS;
        UIAtlas uAtlas = atlas.GetComponent<UIAtlas>();
        return uAtlas;
    }

    /// <summary>
    /// Gets the crew atlas.
    /// </summary>
    /// <returns>The crew atlas.</returns>
    public UIAtlas getCrewAtlas()
    {
        Socket sk = GameObject.Find("Socket").GetComponent<Socket>();
        GameObject atlas = sk.CREW;
        UIAtlas uAtlas = atlas.GetComponent<UIAtlas>();
        return uAtlas;
    }

    /// <summary>
    /// Gets the alliance atlas.
    /// </summary>
    /// <returns>The alliance atlas.</returns>
    public UIAtlas getAllianceAtlas()
    {
        Socket sk = GameObject.Find("Socket").GetComponent<Socket>();
        GameObject atlas = sk.ALLIANCE_ATLAS;
        UIAtlas uAtlas = atlas.GetComponent<UIAtlas>();
        return uAtlas;
    }

    /// <summary>
    /// Gets the ability atlas.
    /// </summary>
    /// <returns>The ability atlas.</returns>
    public UIAtlas getAbilityAtlas()
    {
        Socket sk = GameObject.Find("Socket").GetComponent<Socket>();
        GameObject atlas = sk.ABILITY_ICONS_ATLAS;
        UIAtlas uAtlas = atlas.GetComponent<UIAtlas>();
        return uAtlas;
    }

    /// <summary>
    /// Gets the atlas2.
    /// </summary>
    /// <returns>The atlas2.</returns>
    public UIAtlas getAtlas2()
    {
        Socket sk = GameObject.Find("Socket").GetComponent<Socket>();
        GameObject atlas = sk.ALTAS2;
        UIAtlas uAtlas = atlas.GetComponent<UIAtlas>();
        return uAtlas;
    }

    /// <summary>
    /// Sets the rarity border image and text colors based on the input rarity
    /// </summary>
    /// <param name="widgetName">The name of the main border widget in the modal</param>
    /// <param name="rarity">Rarity to set.</param>
    /// <param name="root">Root.</param>
    /// <param name="chicklet">If set to <c>true</c> chicklet.</param>
    /// swiz_uses
    public void setRarity(string widgetName, System.Object rarity, GameObject root = null, bool chicklet = false)
    {
        GameObject b = first(widgetName, root);
        string size = b.GetComponent<UISprite>().spriteName;
        string prefix = "Modal";
        if (chicklet)
        {
            prefix = "Chicklet";
        }
        if (size.StartsWith("FRAME_MAIN"))
        {
            // Only frames whose current sprite starts with FRAME_MAIN or FRAME_THIN are swapped
            // for the rarity's matching frame. Any other sprite is left as is, while the text
            // colours below still change.
            b.GetComponent<UISprite>().spriteName = TypeSelect.select("rarities", Convert.ToInt32(rarity))["frame"] as string;
        }
        else if (size.StartsWith("FRAME_THIN"))
        {
            b.GetComponent<UISprite>().spriteName = TypeSelect.select("rarities", Convert.ToInt32(rarity))["thin"] as string;
        }

        // The label names are built from the prefix, for example "textModalTitle" or
        // "textChickletTitle". The title, rarity and description labels are searched under the
        // border itself, but the colour and subtitle labels only under its "background" child.
        GameObject text1 = first("text" + prefix + "Title", b);
        if (text1)
        {
            text1.GetComponent<UILabel>().color = Helpers.stringToColor(TypeSelect.select("rarities", Convert.ToInt32(rarity))["text_color"] as string);
        }
        GameObject text6 = first("text" + prefix + "Rarity", b);
        if (text6)
            text6.GetComponent<UILabel>().color = Helpers.stringToColor(TypeSelect.select("rarities", Convert.ToInt32(rarity))["text_color"] as string);
        GameObject text2 = first("text" + prefix + "Description", b);
        if (text2)
            text2.GetComponent<UILabel>().color = Helpers.stringToColor(TypeSelect.select("rarities", Convert.ToInt32(rarity))["text_color"] as string);
        GameObject text3 = first("text" + prefix + "Color", first("background", b));
        if (text3)
            text3.GetComponent<UILabel>().color = Helpers.stringToColor(TypeSelect.select("rarities", Convert.ToInt32(rarity))["text_color"] as string);
        GameObject text4 = first("text" + prefix + "Subtitle", first("background", b));
        if (text4)
            text4.GetComponent<UILabel>().color = Helpers.stringToColor(TypeSelect.select("rarities", Convert.ToInt32(rarity))["text_color"] as string);
    }

    /// <summary>
    /// Sets the progress bar value.
    /// </summary>
    /// <param name="widgetName">Widget name.</param>
    /// <param name="progress">Progress.</param>
    /// <param name="root">Root.</param>
    protected void setProgress(string widgetName, float progress, GameObject root = null)
    {
        first(widgetName, root).GetComponentInChildren<UIProgressBar>().value = progress;
    }

    /// <summary>
    /// Activate the specified gameobject using its place in gameObject tree path.
    /// </summary>
    /// <param name="path">Its path in the gameObject tree</param>
    /// <param name="root">Root.</param>
    protected void activate(string path, GameObject root = null)
    {
        if (root == null)
        {
            root = _visual;
        }

        Transform currObject = root.transform.Find(path);
        if (currObject == null) return;
        Vector3 temp = currObject.localPosition;

        // Objects are hidden by moving them 100000 units down instead of deactivating them. Any y
        // below -90000 counts as already hidden, so calling this twice does not shift the object
        // twice. For example, y = 20 becomes -99980 and then returns to 20.
        if (temp.y > -90000) return;
        temp.y += 100000;
        currObject.localPosition = temp;
    }

    /// <summary>
    /// Deactivates the specifide gameobject using its place in the gameObject tree.
    /// </summary>
    /// <param name="path">Path.</param>
    /// <param name="root">Root.</param>
    protected void deactivate(string path, GameObject root = null)
    {
        if (root == null)
        {
            root = _visual;
        }

        Transform currObject = root.transform.Find(path);
        if (currObject == null) return;
        Vector3 temp = currObject.localPosition;

        // This is the mirror of activate. The -90000 threshold guards against a double shift, so
        // an object laid out near y = -90000 or lower would be misread as hidden.
        if (temp.y < -90000) return;
        temp.y -= 100000;
        currObject.localPosition = temp;
    }

    /// <summary>
    /// Activate the specified root.
    /// </summary>
    /// <param name="root">Root.</param>
    protected void activate(GameObject root)
    {
        Transform currObject = root.transform;
        if (currObject == null) return;
        Vector3 temp = currObject.localPosition;

        if (temp.y > -90000) return;
        temp.y += 100000;
        currObject.localPosition = temp;
    }

    /// <summary>
    /// Deactivate the specified root.
    /// </summary>
    /// <param name="root">Root.</param>
    protected void deactivate(GameObject root)
    {
        Transform currObject = root.transform;
        if (currObject == null) return;
        Vector3 temp = currObject.localPosition;

        if (temp.y < -90000) return;
        temp.y -= 100000;
        currObject.localPosition = temp;
    }

    /// <summary>
    /// Trays the fix.
    /// </summary>
    /// <param name="comp">Comp.</param>
    /// <param name="reposition">If set to <c>true</c> reposition.</param>
    protected void trayFix(Component comp, bool reposition = false)
    {
        Action delayedCallback = new System.Action(() =>
        {
            // This runs one frame later so that tiles added this frame exist and have been laid
            // out. Child scale is forced to 1 before the table or grid repositions.
            int count = comp.transform.childCount;
            for (int i = 0; i < count; i++)
                comp.transform.GetChild(i).localScale = Vector3.one;
            if (comp is UITable)
                ((UITable)comp).repositionNow = true;
            else if (comp is UIGrid)
                ((UIGrid)comp).repositionNow = true;
            if (reposition)
                comp.transform.parent.parent.localPosition = Vector3.zero;
        });
        GameObject.Find("Socket").GetComponent<Socket>().WaitOneFrame(delayedCallback);
    }

    /// <summary>
    /// Trays the fix.
    /// </summary>
    /// <param name="tray">Tray.</param>
    /// <param name="reposition">If set to <c>true</c> reposition.</param>
    protected void trayFix(GameObject tray, bool reposition = false)
    {
        Component comp = tray.GetComponentInChildren<UITable>();
        // A UITable is preferred over a UIGrid. If neither is found, comp is null and the deferred
        // callback throws.
        if(comp == null)
            comp = tray.GetComponentInChildren<UIGrid>();
        
        trayFix(comp, reposition);
    }

    /// <summary>
    /// Trays the lift.
    /// </summary>
    /// <param name="tray">Tray.</param>
    public void trayLift(GameObject tray)
    {
        Game.SINGLETON.WaitOneFrame(delegate()
            {
                // The null check matters because the tray may be destroyed during the one-frame
                // wait.
                if (tray != null)
                {
                    NGUITools.BringForward(tray.GetComponentInChildren<UIGrid>().gameObject);
                }
            }
        );
    }

    /// <summary>
    /// Trays the clear.
    /// </summary>
    /// <param name="table">Table.</param>
    protected void trayClear(UIGrid table)
    {
        int count = table.transform.childCount;
        // Children are destroyed from last to first so the child indices stay valid while the tree
        // shrinks.
        for (int i = count - 1; i >= 0; i--)
        {
            NGUITools.Destroy(table.transform.GetChild(i).gameObject);
        }
    }

    /// <summary>
    /// Trays the clear.
    /// </summary>
    /// <param name="tray">Tray.</param>
    /// <param name="resetPosition">If set to <c>true</c> reset position.</param>
    protected void trayClear(GameObject tray, bool resetPosition = true)
    {
        Component table = tray.GetComponentInChildren<UITable>();
        if(table == null)
            table = tray.GetComponentInChildren<UIGrid>();

        int count = table.transform.childCount;
        for (int i = count - 1; i >= 0; i--)
        {
            NGUITools.Destroy(table.transform.GetChild(i).gameObject);
        }
        
        if(resetPosition)
            trayResetPosition( tray );
    }

    /// <summary>
    /// Trays the reset position.
    /// </summary>
    /// <param name="tray">Tray.</param>
    protected void trayResetPosition(GameObject tray)
    {
        if (tray != null && tray.GetComponentInChildren<UIScrollView>() != null)
        {
            // The scroll view is reset now and again next frame, because the destroyed children
            // are only removed at the end of this frame and the bounds change then.
            tray.GetComponentInChildren<UIScrollView>().ResetPosition();
            GameObject.Find("Socket").GetComponent<Socket>().WaitOneFrame(tray.GetComponentInChildren<UIScrollView>().ResetPosition);

        }
    }

    /// <summary>
    /// Tray2s the create chicklets.
    /// </summary>
    /// <param name="typeTable">Type table.</param>
    /// <param name="chickletName">Chicklet name.</param>
    /// <param name="populationCallback">Population callback.</param>
    /// <param name="tray">Tray.</param>
    /// swiz_uses
    protected void tray2CreateChicklets(TypeTable typeTable, String chickletName, Action<GameObject, Dictionary<string, System.Object>> populationCallback, GameObject tray)
    {
        foreach (Dictionary<string, System.Object> row in typeTable)
        {
            tray2CreateChicklet(row, chickletName, populationCallback, tray);
        }
    }

    /// <summary>
    /// Tray2s the create chicklets.
    /// </summary>
    /// <param name="typeTable">Type table.</param>
    /// <param name="chickletName">Chicklet name.</param>
    /// <param name="populationCallback">Population callback.</param>
    /// <param name="tray">Tray.</param>
    /// swiz_uses
    protected void tray2CreateChicklets(List<Dictionary<string, System.Object>> typeTable, String chickletName, Action<GameObject, Dictionary<string, System.Object>> populationCallback, GameObject tray)
    {
        foreach (Dictionary<string, System.Object> row in typeTable)
        {
            tray2CreateChicklet(row, chickletName, populationCallback, tray);
        }
    }

    /// <summary>
    /// Tray2s the create chicklets.
    /// </summary>
    /// <param name="typeTable">Type table.</param>
    /// <param name="chickletName">Chicklet name.</param>
    /// <param name="populationCallback">Population callback.</param>
    /// <param name="tray">Tray.</param>
    /// swiz_uses
    protected void tray2CreateChicklets(List<TypeRow<String, System.Object>> typeTable, String chickletName, Action<GameObject, Dictionary<string, System.Object>> populationCallback, GameObject tray)
    {
        foreach (TypeRow<String, System.Object> row in typeTable)
        {
            tray2CreateChicklet(row, chickletName, populationCallback, tray);
        }
    }

    /// <summary>
    /// Tray2s the create chicklets.
    /// </summary>
    /// <param name="list">List.</param>
    /// <param name="chickletName">Chicklet name.</param>
    /// <param name="populationCallback">Population callback.</param>
    /// <param name="tray">Tray.</param>
    /// swiz_uses
    protected void tray2CreateChicklets(List<ParadigmRow> list, String chickletName, Action<GameObject, ParadigmRow> populationCallback, GameObject tray)
    {
        foreach (ParadigmRow row in list)
        {
            tray2CreateChicklet(row, chickletName, populationCallback, tray);
        }
    }

    /// <summary>
    /// Tray2s the create chicklets.
    /// </summary>
    /// <param name="set">Set.</param>
    /// <param name="chickletName">Chicklet name.</param>
    /// <param name="populationCallback">Population callback.</param>
    /// <param name="tray">Tray.</param>
    /// swiz_uses
    protected void tray2CreateChicklets(ParadigmRowSet set, String chickletName, Action<GameObject, ParadigmRow> populationCallback, GameObject tray)
    {
        foreach (ParadigmRow row in set)
        {
            tray2CreateChicklet(row, chickletName, populationCallback, tray);
        }
    }

    /// <summary>
    /// Tray2s the create chicklet.
    /// </summary>
    /// <param name="row">Row.</param>
    /// <param name="chickletName">Chicklet name.</param>
    /// <param name="populationCallback">Population callback.</param>
    /// <param name="tray">Tray.</param>
    /// <param name="name">Name.</param>
    /// swiz_uses
    protected void tray2CreateChicklet(Dictionary<string, System.Object> row, String chickletName, Action<GameObject, Dictionary<string, System.Object>> populationCallback, GameObject tray, string name = null)
    {
        // chicklet creation
        GameObject chicklet = Helpers.resourceLoad("ui/chicklets/" + chickletName);
        // NGUITools.AddChild puts the copy under the grid and matches its layer. tray2AddChicklet
        // then looks up a child named exactly "grid" directly under the tray, which must be the
        // same grid.
        GameObject ob = tray.GetComponentInChildren<UIGrid>().gameObject;
        GameObject chickChild = NGUITools.AddChild(ob, chicklet);
        if (name != null)
        {
            chickChild.name = name;
        }

        // chicklet gets into a tray
        tray2AddChicklet(tray, chickChild);

        // Population runs after the cell size was measured, so content the callback adds does not
        // widen the grid cells.
        populationCallback(chickChild, row);
    }

    /// <summary>
    /// Tray2s the create chicklet.
    /// </summary>
    /// <param name="row">Row.</param>
    /// <param name="chickletName">Chicklet name.</param>
    /// <param name="populationCallback">Population callback.</param>
    /// <param name="tray">Tray.</param>
    /// <param name="name">Name.</param>
    /// swiz_uses
    protected void tray2CreateChicklet(ParadigmRow row, String chickletName, Action<GameObject, ParadigmRow> populationCallback, GameObject tray, string name = null)
    {
        // chicklet creation
        GameObject childGameObject = NGUITools.AddChild(tray.GetComponentInChildren<UIGrid>().gameObject, Helpers.resourceLoad("ui/chicklets/" + chickletName));

        if (name != null)
        {
            childGameObject.name = name;
        }

        // chicklet gets into a tray
        tray2AddChicklet(tray, childGameObject);

        populationCallback(childGameObject, row);
    }

    /// <summary>
    /// Tray2s the create chicklet abstract.
    /// </summary>
    /// <param name="thing">Thing.</param>
    /// <param name="chickletName">Chicklet name.</param>
    /// <param name="populationCallback">Population callback.</param>
    /// <param name="tray">Tray.</param>
    /// <param name="name">Name.</param>
    /// swiz_uses
    protected void tray2CreateChickletAbstract(System.Object thing, String chickletName, Action<GameObject, System.Object> populationCallback, GameObject tray, string name = null)
    {
        // chicklet creation
        GameObject childGameObject = NGUITools.AddChild(tray.GetComponentInChildren<UIGrid>().gameObject, Helpers.resourceLoad("ui/chicklets/" + chickletName));

        if (name != null)
        {
            childGameObject.name = name;
        }

        // chicklet gets into a tray
        tray2AddChicklet(tray, childGameObject);

        populationCallback(childGameObject, thing);
    }

    /// <summary>
    /// Tray2s the add chicklet.
    /// </summary>
    /// <param name="tray">Tray.</param>
    /// <param name="chicklet">Chicklet.</param>
    protected void tray2AddChicklet(GameObject tray, GameObject chicklet)
    {
        UIGrid grid = tray.transform.Find("grid").GetComponent<UIGrid>();
        // In fast mode the transform is only added to the grid's child list, skipping the grid's
        // immediate layout pass. repositionNow below then lays everything out once on the grid's
        // next update.
        if (_fastTray)
        {
            // do not compute directly
            grid.GetChildList().Add(chicklet.transform);
        }
        else
        {
            // add and compute
            grid.AddChild(chicklet.transform);
        }
        grid.repositionNow = true;

        // chicklet positioning
        Bounds cellBounds = NGUIMath.CalculateRelativeWidgetBounds(chicklet.transform);
        // Cells only ever grow to fit the largest tile seen, plus a 13-unit gap. For example,
        // tiles 120 and 140 wide give a cell width of 153.
        grid.cellWidth = System.Math.Max(grid.cellWidth, cellBounds.size.x + 13);
        grid.cellHeight = System.Math.Max(grid.cellHeight, cellBounds.size.y + 13);

        UIWidget cellBoundsForWidth = chicklet.GetComponent<UIWidget>();
        if (cellBoundsForWidth != null)
        {
            // The tile's own widget is sized to the measured bounds, truncated to whole units, so
            // tiles with children that overflow the root widget report their full size.
            cellBoundsForWidth.width = (int)cellBounds.size.x;
            cellBoundsForWidth.height = (int)cellBounds.size.y;
        }
    }

    /// <summary>
    /// Tray2s the declare collidable.
    /// </summary>
    /// <param name="tray">Tray.</param>
    /// <param name="collidable">Collidable.</param>
    protected void tray2DeclareCollidable(GameObject tray, GameObject collidable)
    {
        if (collidable.GetComponent<BoxCollider>() == null)
        {
            // The scroll drag goes on the object that carries the BoxCollider, since NGUI only
            // sends drag events to colliders. If no collider is found this throws.
            collidable = collidable.GetComponentInChildren<BoxCollider>().gameObject;
        }
        UIDragScrollView ds = collidable.AddComponent<UIDragScrollView>();
        ds.mSnapTray = tray;
    }

    /// <summary>
    /// Scrolls the tray so that the bottom of its grid is visible
    /// </summary>
    /// <param name="tray">Tray.</param>
    /// <param name="waitOneFrame">If set to <c>true</c> wait one frame.</param>
    protected void tray2ScrollToBottom(GameObject tray, bool waitOneFrame = true)
    {
        Action delayedCallback = new System.Action(() =>
        {
            // The grid is searched across the whole modal, not under tray, so a modal with several
            // grids may measure the wrong one.
            UIGrid grid = first("grid").GetComponent<UIGrid>();
            var cellBoundsForHeight = NGUIMath.CalculateRelativeWidgetBounds(grid.transform);
            
            float cellBoundHeight = cellBoundsForHeight.size.y;
            Vector3 target = tray.transform.localPosition;
			
			float viewHeight = tray.GetComponent<UIPanel>().GetViewSize().y;
			// The scroll target is the content height minus the visible height, and never less
			// than 0. For example, 900-unit content in a 400-unit view scrolls to y = 500, while
			// shorter content stays at 0.
			target.y = System.Math.Max(0, cellBoundHeight - viewHeight);
			// The 50 is the spring strength passed to SpringPanel, so the tray glides to the
			// target.
			SpringPanel.Begin(tray, target, 50);
        });
        if (waitOneFrame)
        {
            GameObject.Find("Socket").GetComponent<Socket>().WaitOneFrame(delayedCallback);
        }
        else
        {
            // invoke now
            delayedCallback();
        }
    }


    /// <summary>
    /// increment all of the panel depth by the root panel depth
    /// </summary>
    public void fixSubPanels()
    {
        // A root depth of zero means no panel was created (_usePanel false, or open() not run
        // yet), so the inner panels keep their own depths.
        if (_rootPanelDepth == 0)
        {
            return;
        }
        UIPanel[] subPanels = _visual.GetComponentsInChildren<UIPanel>();
        for (int i = 0; i < subPanels.Length; i++)
        {
            UIPanel panel = subPanels[i];
            // Inner panels are numbered consecutively above the root in the order
            // GetComponentsInChildren returns them. With a root of 200 and three inner panels they
            // get 201, 202 and 203, which stays below the next modal only while there are fewer
            // than _MAX_INNER_PANEL_COUNT of them.
            panel.depth = _rootPanelDepth + 1 + i;
        }
    }

    public GameObject visual
    {
        get
        {
            return _visual;
        }
    }

    public GameObject panel
    {
        get
        {
            return _panel;
        }
    }

    /// <summary>
    /// forces an update to modal object visibility
    /// </summary>
    /// <param name="g">the object</param>
    /// <param name="state">the state to set to</param>
    public void setActive(GameObject g, bool state)
    {
        bool oldState = g.GetActive();
        if (state == oldState)
            return;

        if (state)
        {
            g.SetActive(true);
            // reenable and fix the depth
            Game.SINGLETON.WaitOneFrame(()=>NGUITools.BringForward(g));
        }
        else
        {
            g.SetActive(false);
        }
    }

    /// <summary>
    /// checks to see if the modal is closed
    /// </summary>
    public bool closed
    {
        get
        {
            return _isClosed;
        }
    }

    /// <summary>
    /// used to change the orange/grey colors of the battery icons
    /// </summary>
    /// <param name="button"></param>
    /// <param name="value"></param>
    public void setButtonColorWithValue(GameObject button, int value)
    {
        // Zero and negative values both turn grey, and only values of at least 1 turn orange.
        if (value <= 0)
            setButtonGrey(button);
        else
            setButtonOrange(button);
    }

    // not sure why spriteName needs to directly refer to atlas sprite - the atlas should be derived from button's root
    /// <summary>
    /// set the button to the grey color
    /// </summary>
    /// <param name="button">the button to set</param>
    public void setButtonGrey(GameObject button)
    {
		button.GetComponentInChildren<UIButton>().normalSprite = "greyLongButtonUp";
		button.GetComponentInChildren<UILabel>().color = Color.white;
    }

    /// <summary>
    /// set the button to the orange color
    /// </summary>
    /// <param name="button">the button to set</param>
    public void setButtonOrange(GameObject button)
    {
		button.GetComponentInChildren<UIButton>().normalSprite = "orangeLongButtonUp";
        button.GetComponentInChildren<UILabel>().color = Color.black;
    }

    /// <summary>
    /// this modal belongs to the list _OPEN_MODALS (this is usefull for modals that are not opened through open())
    /// </summary>
    protected void addToModalList()
    {
        // This is the registry for modals shown without open(). They get no panel depth, no
        // counter increment and no events, but disposeUi still decrements _MODAL_COUNT for them.
        if(!_OPEN_MODALS.Contains(this))
         _OPEN_MODALS.Add(this);
    }

    private void tweenClose(TweenEvent p_callbackData)
    {
        disposeUi();

    }


    //Below all the events addition
    /// <summary>
    /// Called just before a modal is open
    /// </summary>
    public event EventHandler<EventArgs> BEFORE_OPEN;

    /// <summary>
    /// Called just after a modal is open
    /// </summary>
    public event EventHandler<EventArgs> OPEN;

    /// <summary>
    /// Called just before the modal is close
    /// </summary>
    public event EventHandler<EventArgs> BEFORE_CLOSE;

    /// <summary>
    /// called just after the modal is close
    /// </summary>
    public event EventHandler<EventArgs> CLOSE;

}
