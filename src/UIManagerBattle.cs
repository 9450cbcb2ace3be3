/*
 * Builds and drives the battle screen HUD. Create instantiates the screen prefab, starts it fully
 * transparent and attaches this component; Awake then resets the stars and progress bars, wires
 * the action and leave buttons to the context's BattleState, fills in captain and opponent details
 * from game data, and removes the parts the current context does not use. After that, battle code
 * pushes state in through the public methods and setters. Nearly every method looks up its
 * children by path under this transform on each call, so the prefab's child names are a contract:
 * a renamed or destroyed child makes the lookup return null and the chained call throw.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class UIManagerBattle : MonoBehaviour
{
    /// <summary>
    /// Read only in Awake, so changing it affects screens created afterwards; when false the leave
    /// button is only made transparent and its click handler is still registered.
    /// </summary>
    public static bool SHOW_LEAVE_BUTTON = true;

    /// <summary>
    /// Counts addCurrency calls that passed the visibility check; Awake reads it while it is still
    /// 0, so the resources label starts hidden.
    /// </summary>
    private int _currencies = 0;
    /// <summary>
    /// Set by hideLeaveButton so the button is destroyed at most once.
    /// </summary>
    private bool _leaveButtonHidden;
    private bool _actionButtonHidden;
    /// <summary>
    /// Currency type id to its chicklet; setCurrency indexes this directly, so the type must have
    /// been added first or it throws KeyNotFoundException. Adding the same id twice overwrites the
    /// entry, and the earlier chicklet stays in the grid without further updates.
    /// </summary>
    private Dictionary<int, GameObject> _currencyChicklets = new Dictionary<int, GameObject>();
    /// <summary>
    /// Which of the three stars is currently lit, so updateStars acts only on transitions; all
    /// false matches the inset sprites Awake sets.
    /// </summary>
    private bool[] _stars = new bool[3];
    private TrayCrew _trayCrew;
    /// <summary>
    /// Found with a global GameObject.Find path, not under this transform, so it binds to the first
    /// matching object in the scene.
    /// </summary>
    private UIProgressBar _pointBar;
    private UIDropCounter _dropCounter;
    private UIBattleProgressManager _battleProgressManager;
    /// <summary>
    /// Cleared in advanced battles after the resources panel is destroyed, which makes addCurrency
    /// return early.
    /// </summary>
    private bool _currenciesVisible = true;
    
    public UIManagerBattle()
    {
    }

    //============================================================================
    // Module Implementation
    //============================================================================

    public static UIManagerBattle Create()
    {
        // Instantiates the prefab and hides its root widget with alpha 0; adding the component to
        // an active object runs its Awake before AddComponent returns.
        GameObject visual = Helpers.create("ui/screens/screenBattle");
        visual.GetComponent<UIWidget>().alpha = 0;

        UIManagerBattle result = visual.AddComponent<UIManagerBattle>();

        return result;
    }

    //============================================================================
    // Accessors
    //============================================================================

    public UIDropCounter dropCounter
    {
        get
        {
            return _dropCounter;
        }
    }

    public UIBattleProgressManager battleProgressManager
    {
        get
        {
            return _battleProgressManager;
        }
    }

    public TrayCrew trayCrew
    {
        get
        {
            return _trayCrew;
        }
    }

    //============================================================================
    // Lifecycle
    //============================================================================
    
    void Awake()
    {
        // Resets the top-right block to zero stars and an empty bar labelled "0%", matching the
        // all-false _stars array.
        Transform topRight = transform.Find("topRight").Find("background");

        topRight.Find("stars").Find("star1").GetComponent<UISprite>().spriteName = "starMediumInset";
        topRight.Find("stars").Find("star2").GetComponent<UISprite>().spriteName = "starMediumInset";
        topRight.Find("stars").Find("star3").GetComponent<UISprite>().spriteName = "starMediumInset";
        topRight.Find("sharedOrangeProgressBar").GetComponent<UIProgressBar>().value = 0;
        topRight.Find("sharedOrangeProgressBar").Find("label").GetComponent<UILabel>().text = "0%";

        _pointBar = GameObject.Find("bottomLeft/sharedOrangeProgressBar").GetComponent<UIProgressBar>();

        Transform bottomRight = transform.Find("bottomRight");

        UIEventListener.Get(transform.Find("topRight").Find("actionButton").Find("button").gameObject).onClick += actionButton;
        UIEventListener.Get(transform.Find("topRight").Find("leaveButton").Find("button").gameObject).onClick += leaveButton;

        if (!SHOW_LEAVE_BUTTON)
        {
            transform.Find("topRight").Find("leaveButton").GetComponent<UIWidget>().alpha = 0;
        }

        Transform bottomLeft = transform.Find("bottomLeft");

        bottomLeft.Find("sharedOrangeProgressBar").GetComponent<UIProgressBar>().value = 0;
        // "0/10" matches the format pointProgress writes.
        bottomLeft.Find("sharedOrangeProgressBar").Find("label").GetComponent<UILabel>().text = "0/10";

        // The captain is the crew row flagged is_captain = 1 whose fleet equals this area's fleet
        // id; first() may yield null, handled below.
        int sectorId = Convert.ToInt32(Game.CONTROLLER.contextArea.fleet["id"]);
        ParadigmRow cap = Game.ME["crew"].where("is_captain", 1, "=").where("fleet", sectorId, "=").first();

        if (cap != null)
        {
            // The rarity's "thin" sprite is set on both the sprite and the button's normal state
            // so the button shows the same frame when idle.
            bottomLeft.Find("captainFrame").GetComponent<UISprite>().spriteName = Convert.ToString(TypeSelect.select("rarities", cap["rarity"])["thin"]);
            bottomLeft.Find("captainFrame").GetComponent<UIButton>().normalSprite = Convert.ToString(TypeSelect.select("rarities", cap["rarity"])["thin"]);
            bottomLeft.Find("captainFrame").Find("image").GetComponent<UISprite>().spriteName = Convert.ToString(TypeSelect.select("captain_images", cap["image"])["image"]);
            bottomLeft.Find("captainFrame").Find("abilityIcon").GetComponent<UISprite>().spriteName = Convert.ToString(TypeSelect.select("abilities", cap["active_ability"])["image"]);

            UIEventListener.Get(bottomLeft.Find("captainFrame").gameObject).onClick += captainClick;
        }
        else
        {
            // With no captain the frame is removed, so toggleCaptainAbility and tintCaptain must
            // not be called afterwards: their lookup of captainFrame returns null.
            Destroy(bottomLeft.Find("captainFrame").gameObject);
        }

        // hide currencies
        if (_currencies == 0)
        {
            // addCurrency sets this label's alpha back to 1 when the first currency arrives.
            transform.Find("topRight").Find("resources").Find("textScreenResources").GetComponent<UILabel>().alpha = 0;
        }

        fillPower();

        // The crew tray is built with no modal.
        _trayCrew = new TrayCrew(transform.Find("topLeft/crew/trayCrew").gameObject, null);


        // Advanced battles drop the resources panel entirely; the flag must be cleared too,
        // otherwise addCurrency would look up the destroyed panel.
        if (Game.CONTROLLER.context.mode ==  Context.CONTEXT_MODE.ADVANCED_BATTLE)
        {
            _currenciesVisible = false;
            NGUITools.Destroy(transform.Find("topRight").Find("resources").gameObject);
        }

        // Rush contexts keep the fleet bar and move the ability text up to y = 500; every other
        // context removes the fleet bar.
        if (Game.CONTROLLER.context is ContextRush)
        {
            Vector3 p = transform.Find("bottomLeft/abilityText").localPosition;
            p.y = 500;
            transform.Find("bottomLeft/abilityText").localPosition = p;
        }
        else
        {
            NGUITools.Destroy(transform.Find("bottomLeft").Find("fleetBar").gameObject);
        }

        _battleProgressManager = new UIBattleProgressManager(transform.Find("topRight").Find("background").gameObject);
        _dropCounter = new UIDropCounter(transform.Find("topLeft").Find("drops").gameObject);

        // The crew area stays invisible until showCrewArea sets its alpha to 1.
        transform.Find("topLeft/crew").GetComponent<UIWidget>().alpha = 0;
    }

    public void showCrewArea()
    {
        transform.Find("topLeft/crew").GetComponent<UIWidget>().alpha = 1;
    }

    //================================================================================
    // FP Capper
    //================================================================================
    public void updateFPCap(int remaining, float percent)
    {
        // Writes the remaining count as text and percent as the bar value; GetComponentInChildren
        // takes the first label and bar found under capBar.
        GameObject bar = transform.Find("topRight").Find("fpCapper").Find("capBar").gameObject;
        bar.GetComponentInChildren<UILabel>().text = remaining + string.Empty;
        bar.GetComponentInChildren<UIProgressBar>().value = percent;
    }

    //============================================================================
    private void fillPower()
    {
        // Picks the opponent panel by context: a non-zero sector means an NPC battle, otherwise
        // base raid, then fleet raid; anything else removes the opponent info and shrinks the
        // background to 290 high. The realtime block is removed in all four branches.
        Transform battleInfo = transform.Find("topRight").Find("background").Find("opponentInfo");
        Transform starDisplay = transform.Find("topRight").Find("background").Find("stars");
        Transform progressBar = transform.Find("topRight").Find("background").Find("sharedOrangeProgressBar");
        Transform realtimeInfo = transform.Find("topRight").Find("background").Find("realtime");

        //NPC Battle
        if (Game.CONTROLLER.contextArea.sector != 0)
        {
            // Name and displayed power both come from the sector's sectors2 row.
            battleInfo.Find("textScreenPlayer").GetComponent<UILabel>().text = TypeSelect.select("sectors2", Game.CONTROLLER.contextArea.sector).getString("display_name", true);
            battleInfo.Find("power").Find("powerBackground").GetComponentInChildren<UILabel>().text = TypeSelect.select("sectors2", Game.CONTROLLER.contextArea.sector).getString("display_fp", false);
            NGUITools.Destroy(realtimeInfo.gameObject);
        }
        else if (Game.CONTROLLER.contextArea.mode == Context.CONTEXT_MODE.BASERAID)
        { //Player Base Battle
            battleInfo.Find("textScreenPlayer").GetComponent<UILabel>().text = Convert.ToString(Game.CONTROLLER.contextArea.host.val("name"));
            // Only base raids switch the power background to the greenBar sprite; other branches
            // keep the prefab's sprite.
            battleInfo.Find("power").Find("powerBackground").GetComponent<UISprite>().spriteName = "greenBar";
            battleInfo.Find("power").Find("powerBackground").GetComponentInChildren<UILabel>().text = Convert.ToString(Game.CONTROLLER.contextArea.host.val("base_power"));
            NGUITools.Destroy(realtimeInfo.gameObject);
        }
        else if (Game.CONTROLLER.contextArea.mode == Context.CONTEXT_MODE.FLEETRAID)
        { //Player Fleet Battle
            battleInfo.Find("textScreenPlayer").GetComponent<UILabel>().text = Convert.ToString(Game.CONTROLLER.contextArea.host.val("name"));
            // Fleet raids show the defending fleet's power rather than a host value.
            battleInfo.Find("power").Find("powerBackground").GetComponentInChildren<UILabel>().text = Game.CONTROLLER.contextArea.defenseFleet.getString("power");
            NGUITools.Destroy(realtimeInfo.gameObject);
        }
        else
        {
            NGUITools.Destroy(battleInfo.gameObject);
            transform.Find("topRight").Find("background").GetComponent<UIWidget>().height = 290;
            NGUITools.Destroy(realtimeInfo.gameObject);
        }
    }

    public void shipsYou(int amount)
    {
        transform.Find("topRight").Find("background").Find("realtime").Find("shipsYou").GetComponentInChildren<UILabel>().text = string.Empty + amount; 
    }

    public void shipsThem(int amount)
    {
        transform.Find("topRight").Find("background").Find("realtime").Find("shipsThem").GetComponentInChildren<UILabel>().text = string.Empty + amount;
    }

    /// <summary>
    /// Disabling the collider as well as zeroing alpha keeps a hidden button from receiving clicks;
    /// after hideActionButton the lookup returns null and this throws.
    /// </summary>
    public void actionButtonVisible(bool visible)
    {
        GameObject actionButton = transform.Find("topRight").Find("actionButton").gameObject;
        actionButton.GetComponentInChildren<BoxCollider>().enabled = visible;
        actionButton.GetComponent<UIWidget>().alpha = visible ? 1.0f : 0.0f;
    }

    private void captainClick(GameObject g)
    {
    }

    private void actionButton(GameObject g)
    {
        // Clicks are forwarded to the current context's BattleState module.
        Game.CONTROLLER.context.getModule<BattleState>().actionButton();
    }

    private void leaveButton(GameObject g)
    {
        // The leave button maps to BattleState's surrender action.
        Game.CONTROLLER.context.getModule<BattleState>().surrenderButton();
    }

    public void hideLeaveButton()
    {
        // A second call returns early instead of looking up a button that is already gone.
        if(_leaveButtonHidden)
        {
            return;
        }

        _leaveButtonHidden = true;

        Destroy(transform.Find("topRight").Find("leaveButton").gameObject);
    }

    /// <summary>
    /// Same once-only pattern as hideLeaveButton; actionButtonText checks for the button's
    /// existence for the same reason.
    /// </summary>
    public void hideActionButton()
    {
        if (_actionButtonHidden)
        {
            return;
        }

        _actionButtonHidden = true;

        Destroy(transform.Find("topRight").Find("actionButton").gameObject);
    }

    /// <summary>
    /// Requires both captainFrame and selectedIndicator to exist; highlightNoShipChicklet destroys
    /// the indicator, after which this throws.
    /// </summary>
    public void toggleCaptainAbility(bool enable)
    {
        transform.Find("bottomLeft").Find("captainFrame").GetComponent<UISprite>().alpha = enable ? 1.0f : 0f;

        GameObject s = transform.Find("bottomLeft").Find("selectedIndicator").gameObject;

        // Enabling the TweenAlpha lets it animate the indicator; disabling it stops the animation
        // before alpha is forced to 0.
        s.GetComponent<TweenAlpha>().enabled = enable ? true : false;
        s.GetComponent<UISprite>().alpha = enable ? 1.0f : 0f;
    }

    public void togglePointBar(bool enable)
    {
        transform.Find("bottomLeft").Find("sharedOrangeProgressBar").GetComponent<UIWidget>().alpha = enable ? 1.0f : 0f;
    }

    public void addShipChicklet(GameObject c)
    {
        // Reparents the chicklet under shipGrid, then registers it with the grid's UIGrid.
        c.transform.parent = transform.Find("bottomLeft").Find("shipGrid").transform;

        transform.Find("bottomLeft").Find("shipGrid").GetComponent<UIGrid>().AddChild(c.transform);
    }

    public void highlightShipChicklet(GameObject c)
    {
        Transform t = transform.Find("bottomLeft").Find("selectedIndicator");

        // Moves the indicator in world space onto the chicklet's position.
        t.transform.position = c.transform.position;
    }

    public void highlightNoShipChicklet()
    {
        Transform t = transform.Find("bottomLeft").Find("selectedIndicator");

        // The indicator is destroyed rather than hidden, so highlightShipChicklet and
        // toggleCaptainAbility can no longer find it afterwards.
        if(t != null)
        {
            Destroy(t.gameObject);
        }
    }

    /// <summary>
    /// Takes a fraction; the label shows it as a rounded percentage, e.g. 0.456 becomes 45.6,
    /// rounds to 46 and reads "46%".
    /// </summary>
    public float battleProgress
    {
        set
        {
            Transform t = transform.Find("topRight").Find("background");
            t.Find("sharedOrangeProgressBar").GetComponent<UIProgressBar>().value = value;
            t.Find("sharedOrangeProgressBar").Find("label").GetComponent<UILabel>().text = Convert.ToString(Mathf.Round(value * 100.0f)) + "%";
        }
    }

    /// <summary>
    /// Star i (0 to 2) is lit when value &gt;= i + 1. From zero, value 2 lights stars 1 and 2 and
    /// leaves star 3; a later value 1 hides star 2 by alpha 0 while its sprite stays "starMedium".
    /// animate = false sets alpha to 1 directly.
    /// </summary>
    public void updateStars(int value, bool animate = true)
    {
        Transform t = transform.Find("topRight").Find("background");

        for (int i = 0; i < 3; i++)
        {
            if (!_stars[i] && value >= i + 1)
            {
                _stars[i] = true;

                UISprite sprite = t.Find("stars").Find("star" + (i + 1)).GetComponent<UISprite>();
                sprite.spriteName = "starMedium";

                if (animate)
                {
                    // Each tween is started toward its target and then given its start: scale 10x
                    // down to 1 over 0.7 s, alpha 0 to 1 over 0.5 s, and position from (-500,
                    // -500) to the star's current local position over 0.7 s.
                    TweenScale ts1 = TweenScale.Begin(sprite.gameObject, 0.7f, new Vector3(1.0f, 1.0f, 1.0f));
                    ts1.from = new Vector3(10.0f, 10.0f, 1.0f);

                    TweenAlpha ts2 = TweenAlpha.Begin(sprite.gameObject, 0.5f, 1.0f);
                    ts2.from = 0.0f;

                    TweenPosition ts3 = TweenPosition.Begin(sprite.gameObject, 0.7f, sprite.gameObject.transform.localPosition);
                    ts3.from = new Vector3(-500.0f, -500.0f, 0.0f);
                }
                else
                {
                    sprite.alpha = 1.0f;
                }

                // Raises the star's depth so it draws above its siblings.
                NGUITools.BringForward(sprite.gameObject);
            }

            if (_stars[i] && value < i + 1)
            {
                _stars[i] = false;

                UISprite sprite = t.Find("stars").Find("star" + (i + 1)).GetComponent<UISprite>();
                sprite.alpha = 0.0f;
            }
        }
    }

    public string actionButtonText
    {
        set
        {
            // The button may already be destroyed by hideActionButton, so the text is set only if
            // it is still found.
            if(transform.Find("topRight").Find("actionButton") != null)
            {
                transform.Find("topRight").Find("actionButton").Find("textButtonNext").GetComponent<UILabel>().text = value;
            }
        }
    }

    /// <summary>
    /// Takes a fraction shown out of ten, floored: 0.37 becomes 3.7, floors to 3 and reads "3/10".
    /// </summary>
    public float pointProgress
    {
        set
        {
            _pointBar.value = value;

            string label = Math.Floor(value * 10) + "/10";
            _pointBar.transform.Find("label").GetComponent<UILabel>().text = label;
        }
    }

    /// <summary>
    /// Creates a chicklet in the resources grid for one currency type, starting with an empty bar.
    /// The label reads "0/amount", except in planet raids, where it shows just the amount.
    /// </summary>
    public void addCurrency(int typeId, int amount)
    {
        if(!_currenciesVisible)
        {
            return;
        }
        _currencies ++;

        transform.Find("topRight").Find("resources").Find("textScreenResources").GetComponent<UILabel>().alpha = 1;

        GameObject c = Helpers.create("ui/chicklets/chickletBattleScreenBar");

        Transform grid = transform.Find("topRight").Find("resources").Find("grid");

        c.transform.parent = grid;
        // repositionNow asks the grid to lay out again now that the chicklet is parented under it.
        grid.GetComponent<UIGrid>().repositionNow = true;

        c.transform.Find("icon").gameObject.GetComponent<UISprite>().spriteName = Convert.ToString(TypeSelect.select("currencies", typeId)["icon"]);
        c.transform.Find("icon").gameObject.GetComponent<UISprite>().MakePixelPerfect();

        string bar = Game.CONTROLLER.context.mode == Context.CONTEXT_MODE.PLANETRAID ? amount.ToString() : "0/" + amount;
        c.transform.Find("sharedOrangeProgressBar").Find("label").GetComponent<UILabel>().text = bar;

        c.transform.Find("sharedOrangeProgressBar").GetComponent<UIProgressBar>().value = 0.0f; 

        _currencyChicklets[typeId] = c;

        assignCurrencyToolTip(typeId, c.gameObject);
    }

    private void assignCurrencyToolTip(int typeId, GameObject c)
    {
        Dictionary<string, object> type = TypeSelect.select("currencies", typeId);
    }

    /// <summary>
    /// Shows amount out of maxAmount: 3 of 12 gives a bar value of 0.25 and the label "3/12", or
    /// "12" in planet raids. Float division means a maxAmount of 0 yields infinity or NaN rather
    /// than an exception. In advanced battles addCurrency stores nothing, so this lookup throws.
    /// </summary>
    public void setCurrency(int typeId, int amount, int maxAmount)
    {
        GameObject c = _currencyChicklets[typeId];

        float progress = (float)amount / (float)maxAmount;

        string bar = Game.CONTROLLER.context.mode == Context.CONTEXT_MODE.PLANETRAID ? maxAmount.ToString() : amount + "/" + maxAmount;
        c.transform.Find("sharedOrangeProgressBar").Find("label").GetComponent<UILabel>().text = bar;

        c.transform.Find("sharedOrangeProgressBar").GetComponent<UIProgressBar>().value = progress;
    }

    /// <summary>
    /// Partly covers the captain portrait with the tint sprite at 0.8 alpha; requires the captain
    /// frame to exist.
    /// </summary>
    public void tintCaptain()
    {
        Transform bottomLeft = transform.Find("bottomLeft");

        bottomLeft.Find("captainFrame").Find("tint").GetComponent<UISprite>().alpha = 0.8f;
    }

    public void displayAbilityText(string s)
    {
        Transform bottomLeft = transform.Find("bottomLeft");

        bottomLeft.Find("abilityText").GetComponent<UILabel>().text = s;

        // A new TypewriterEffect is added on each call; at 2000 characters per second the text
        // appears almost at once, with each character fading in over 0.1 s.
        TypewriterEffect tw = bottomLeft.Find("abilityText").gameObject.AddComponent<TypewriterEffect>();
        tw.charsPerSecond = 2000;
        tw.fadeInTime = 0.1f;
    }

    public void shipDeployTimerHide()
    {
        Transform bottomRight = transform.Find("bottomRight");

        // Hiding and showing only change alpha, so the text set by shipDeployTimerSet persists
        // while hidden.
        bottomRight.Find("shipDeployTimer").GetComponent<UILabel>().alpha = 0;
    }

    public void shipDeployTimerShow()
    {
        Transform bottomRight = transform.Find("bottomRight");

        bottomRight.Find("shipDeployTimer").GetComponent<UILabel>().alpha = 1;
    }

    public void shipDeployTimerSet(string text)
    {
        Transform bottomRight = transform.Find("bottomRight");

        bottomRight.Find("shipDeployTimer").GetComponent<UILabel>().text = text;
    }

    /// <summary>
    /// Crew tray with no behaviour of its own; it passes the tray object and modal to Tray.
    /// </summary>
    public class TrayCrew : Tray
    {
        public TrayCrew(GameObject tray, Modal m) : base(tray, m)
        {
        }
    }
}
