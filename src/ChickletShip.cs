using System;
using UnityEngine;
using Holoville.HOTween;

/// <summary>
/// Fleet ship card in battle. It shows an idle section before deployment and an action section
/// after it, covering deploy cost, ability cooldown and health.
/// </summary>
public class ChickletShip : Chicklet
{
    private bool _visible = true;

    private BaseCraft _craft;
    /// <summary>
    /// This is the BaseCraft that updates the percentage remaining outside of combat.
    /// Only one chicklet should have this reference.  Changing the value should
    /// remove the listener from the old one and add it to the new one.
    /// </summary>
    private BaseCraft _healthMonitorTarget;

    private GameObject _idleSection;
    private GameObject _actionSection;
    private GameObject _emptyFrame;
    private GameObject _selectionHighlight;
    private GameObject _frameRarity;

    private ParadigmRow _ship;
    private TickingTimer _timer;
    private TypeRow<string, object> _shipAbility;

    private UISprite _deathSprite;
    private UISprite _abilityIconSprite;
    private UISprite _shipSprite;
    private UISprite _abilitySprite;
    private UIProgressBar _hpBar;
    private UIProgressBar _cooldownBar;
    private UILabel _textShipLevel;
    private UILabel _textAbilityLevel;
    private UILabel _deployPoints;
    private UILabel _abilityPoints;
    private UILabel _textPrestigeLevel;

    private Tweener _cooldownTween;

    private TweenAlpha _frameAlphaTween;

    private bool _isCapitalShip;

    private int _abilityLevel;
    private int _shipLevel;
    private int _prestigeLevel;

    private bool _prevCanDeploy = true;
    private bool _prevCanUseAbility = true;

    private float _cooldownRemaining;

    /// <summary>
    /// Fills the card before adding listeners, so point events cannot reach a half-built card.
    /// dispose must run to remove them.
    /// </summary>
    public ChickletShip(ParadigmRow ship, Tray t) : base("chickletScreenBattleShip", t)
    {
        _ship = ship;

        fill();
        setupListeners();
    }

    private void fill()
    {
        _cooldownRemaining = 0;
        _idleSection   = _visual.transform.Find("idle").gameObject;
        _emptyFrame    = _visual.transform.Find("frameEmpty").gameObject;
        _actionSection = _visual.transform.Find("action").gameObject;
        _frameRarity   = _visual.transform.Find("frameRarity").gameObject;
        _hpBar         = _actionSection.transform.Find("barHP").GetComponentInChildren<UIProgressBar>();
        _frameAlphaTween = _visual.transform.Find("frameRarity").GetComponent<TweenAlpha>();
        _abilityIconSprite = _actionSection.transform.Find("iconAbility").GetComponent<UISprite>();
        _selectionHighlight = _frameRarity.transform.Find("alpha").gameObject;
        _deathSprite = _idleSection.transform.Find("death").GetComponent<UISprite>();
        _cooldownBar   = _actionSection.transform.Find("barCD").GetComponent<UIProgressBar>();

        // A null ship gives an empty bay frame that has no click handler and no icons.
        if (_ship == null)
        {
            setHighlight(false);
            _actionSection.SetActive(false);
            _idleSection.SetActive(false);
            _frameRarity.SetActive(false);
            _emptyFrame.SetActive(true);
        }
        else
        {
            _isCapitalShip = (_ship.rowSet.name == "capital_ships");

            setHighlight(false);
            setupClick();
            fillIcons();
            fillLevels();
            fillPoints();
            fillFrameRarity();
            setShipDead(false);
            setIdle(true);
            setChickletName();
        }

        // Forcing the cached state to false makes the next check see a change, so the alpha gets
        // reapplied a frame later, once the modules are ready.
        Game.SINGLETON.WaitOneFrame(delegate
        {
            _prevCanDeploy = false;
            checkStateChange();
        });
    }


    private void fillIcons()
    {
        _shipSprite   = _idleSection.transform.Find("iconShip").GetComponent<UISprite>();
        _abilitySprite = _actionSection.transform.Find("iconAbility").GetComponent<UISprite>();

        if (_isCapitalShip)
        {
            TypeRow<string, object> rarity = TypeSelect.select("capital_ship_rarities", _ship.getInt("rarity"));
            _shipSprite.atlas = GameObject.Find("Socket").GetComponent<Socket>().AtlasAlliance;
            _shipSprite.spriteName = rarity.getString("flat");
            TypeRow<string, object> ability = null;

            // If this ship has no active slot, ability stays null and the rarity flat is reused as
            // the ability icon, leaving _shipAbility unset.
            ParadigmRow active = Game.ME["capital_ship_active"].where("host", _ship.getInt("id"), "=").first();

            // NOTE: Ability remains null if the active slot is not found.  No need to error.
            if (active != null)
            {
                ability = TypeSelect.select("capital_ship_active", active.getInt("type"));

            }
            if (ability == null)
            {
                _abilitySprite.atlas = GameObject.Find("Socket").GetComponent<Socket>().AtlasAlliance;
                _abilitySprite.spriteName = rarity.getString("flat");
            }
            else
            {
                _shipAbility = TypeSelect.select("abilities", ability.getInt("ability"));
                _abilitySprite.spriteName = _shipAbility.getString("image");
            }
        }
        else
        {
            _shipSprite.spriteName = _ship.getString("flat");
            _shipAbility = TypeSelect.select("abilities", _ship.getInt("ability"));
            _abilitySprite.spriteName = _shipAbility.getString("image");
        }
    }

    private void fillLevels()
    {
        _textShipLevel = _idleSection.transform.Find("textShipLevel").GetComponent<UILabel>();
        _textAbilityLevel  = _actionSection.transform.Find("textAbilityLevel").GetComponent<UILabel>();
        _textPrestigeLevel = _idleSection.transform.Find("textShipPrestige").GetComponent<UILabel>();

        _shipLevel = _ship.getInt("level");

        _textShipLevel.text  = "Lv. " + _shipLevel;

        _prestigeLevel = _ship.getInt("prestige_level");

        if (_prestigeLevel > 0)
        {
            _textPrestigeLevel.text = "" + _prestigeLevel;
            _textPrestigeLevel.alpha = 1;
        }

        if (_shipAbility != null)
        {
            // For capital ships this repeats the active slot lookup and relies on it succeeding,
            // which holds because _shipAbility is only set when the slot was found.
            _abilityLevel = _isCapitalShip ? Game.ME["capital_ship_active"].where("host", _ship.getInt("id"), "=").first().getInt("upgrade") : _ship.getInt("ability_upgrade");
            _textAbilityLevel.text = "Lv. " + _abilityLevel;
        }
    }

    private void fillPoints()
    {
        _deployPoints  = _idleSection.transform.Find("textPointDrop").GetComponent<UILabel>();
        _abilityPoints = _actionSection.transform.Find("textPointAbility").GetComponent<UILabel>();

        _deployPoints.text = Convert.ToString(Game.CONTROLLER.context.getModule<DeploymentManager>().availability.riftDeploymentCost(_ship));

        if (_shipAbility != null)
        {
            // The cast cost is computed from the ability's cost function at the current ability
            // level and truncated to an int.
            _abilityPoints.text = $"{(int)Functions.run(_shipAbility.getString("cast_cost_func"), _abilityLevel)}";
        }

        // Capital ships never show an ability point cost.
        _abilityPoints.enabled = !_isCapitalShip;
    }

    private void fillFrameRarity()
    {
        UISprite backgroundRarity = _visual.transform.Find("frameRarity/backgroundRarity").GetComponent<UISprite>();
        // The sprite name is "item" plus the rarity name, so each rarity needs a matching sprite
        // in the atlas.
        backgroundRarity.spriteName = $"item{TypeSelect.select("rarities", _ship.getInt("rarity")).getString("name", true)}";
        _frameAlphaTween.enabled = false;
        _emptyFrame.SetActive(false);
    }


    private void setHighlight(bool on){
        // The highlight draws a translucent orange when selected and a dark 70 percent overlay
        // otherwise.
        _selectionHighlight.GetComponent<UISprite>().color = on ? new Color(1.0f, 0.5411f, 0.0274f, 0.4f) : new Color(0, 0, 0, 0.7f);
    }

    private void pointChange(int points)
    {
        checkStateChange();
    }

    private void setupListeners(){
        Game.CONTROLLER.context.getModule<TacticalPoints>().TACTICAL_BALANCE_CHANGED += pointChange;

        // The rift fleet points module may be absent, and the tactical points module is assumed
        // present.
        if (Game.CONTROLLER.context.getModule<RiftFleetPoints>() != null)
        {
            Game.CONTROLLER.context.getModule<RiftFleetPoints>().DEPLOY_POINTS_CHANGED += pointChange;
        }
    }

    private void removeListeners(){
        Game.CONTROLLER.context.getModule<TacticalPoints>().TACTICAL_BALANCE_CHANGED -= pointChange;

        if (Game.CONTROLLER.context.getModule<RiftFleetPoints>() != null)
        {
            Game.CONTROLLER.context.getModule<RiftFleetPoints>().DEPLOY_POINTS_CHANGED -= pointChange;
        }

        if (_craft != null)
        {
            _craft.DEATH_NOTIFICATION -= checkStateChange;
        }

        if (_healthMonitorTarget != null)
        {
            _healthMonitorTarget.vitals.HEALTH_MODIFIED -= healthUpdate;
        }
    }

    private void setupClick(){
        // Set, not added, as reset fills the same card again.
        UIEventListener.Get(_visual).onClick = g => tapped();
        UIEventListener.Get(_visual).onPress = (g, b) => pressDeploy(b);
    }

    /// <summary>
    /// Show a tween on the cooldown bar for cooldown. Does not emit
    /// </summary>
    /// <param name="cdTime">Cooldown time.</param>
    public void tweenCooldown(float cdTime)
    {
        _cooldownRemaining = cdTime;
        _cooldownBar.value = 1.0f;

        TweenParms p = new TweenParms();
        p.Prop("value", 0);
        p.OnComplete(doneCooldown);
        p.Ease(EaseType.Linear);
        _cooldownTween = HOTween.To(_cooldownBar, cdTime, p);

        setCanUseAbility(false);
    }


    // Sets a chicklets name to be its bay index for faster lookups later
    // padstring to 4 to be safe
    private void setChickletName()
    {
        // For example, bay index 7 gives the name "0007". Zero-padding keeps string order equal to
        // numeric order.
        _visual.name = getBayIndex().ToString().PadLeft(4, '0');
    }

    // Returns this ships bay index in the fleet, used for chicklet naming
    private int getBayIndex()
    {
        int fleetId = Game.CONTROLLER.context.fleet.getInt("id");
        ParadigmRowSet fleetSlotRows = Game.ME["fleet_slots"];
        // Expects exactly the slot in the current fleet that holds this ship.
        int bayIndex = Game.ME["fleet_slots"].where("fleet_id", fleetId, "=").where("contains_type", ship.rowSet.name, "=").where("contains", ship.getInt("id"), "=").first().getInt("type");
        return bayIndex;
    }

    private void doneCooldown()
    {
        _cooldownTween = null;
        _cooldownRemaining = 0;
        checkStateChange();
    }

    /// <summary>
    /// Sets the way ablities interface behaves based on whether the ship can activate or not.
    /// </summary>
    /// <param name="canUse"></param>
    private void setCanUseAbility(bool canUse)
    {
        // Only changes on a state change, so the cached flag must always match what is displayed.
        // That is why fill forces it.
        if (_prevCanUseAbility != canUse)
        {
            if (canUse)
            {
                _abilityIconSprite.alpha = 1;
            }
            else
            {
                _abilityIconSprite.alpha = 0.3f;
            }

            _prevCanUseAbility = canUse;
        }
    }

    /// <summary>
    /// Sets the way the chicklet behaves based on whether the ship can be deployed (or not).
    /// </summary>
    /// <param name="canDeploy"></param>
    private void setCanDeploy(bool canDeploy)
    {
        if (_prevCanDeploy != canDeploy)
        {
            //This used to pull the deploy point tab in or out.  Don't forget that this has done that (in case we want to bring that behavior back).
            _visual.GetComponent<UIWidget>().alpha = canDeploy ? 1 : 0.5f;

            _prevCanDeploy = canDeploy;
        }
    }

    /// <summary>
    /// Turns on and off the death icon.
    /// </summary>
    /// <param name="dead"></param>
    private void setShipDead(bool dead)
    {
        _deathSprite.gameObject.SetActive(dead);
    }

    /// <summary>
    /// Turns on and off the idle section of the chicklet.  True = idle, false = not idle.
    /// </summary>
    /// <param name="idle"></param>
    private void setIdle(bool idle)
    {
        _idleSection.SetActive(idle);
        _actionSection.SetActive(!idle);
        if (!idle) {
            Game.SINGLETON.WaitOneFrame(delegate
            {
            });
        }
    }

    private void pressDeploy(bool down)
    {
        if (_craft != null)
        {
            // A destroyed craft ignores press-down but still handles release, so a range shown
            // earlier still gets hidden.
            if (down && _craft.vitals.isDestroyed) {
                return;
            }

            _craft.showRange(down);
        }
    }

    /// <summary>
    /// Each call adds another death listener and only the latest craft is unsubscribed, so call
    /// this once per card.
    /// </summary>
    public void setCraft(BaseCraft c)
    {
        _craft = c;
        _craft.DEATH_NOTIFICATION += checkStateChange;
    }

    public void tapped()
    {
        // Taps are ignored while the cooldown runs, including the deploy path, and on empty bays.
        if (_cooldownTween != null || _ship == null)
        {
            return;
        }

        if (Game.CONTROLLER.context.getModule<DeploymentManager>().availability.isDeployed(_ship))
        {
            Game.CONTROLLER.context.getModule<DeploymentManager>().requestAbility(_ship);
        }
        else
        {
            Game.CONTROLLER.context.getModule<DeploymentManager>().selection.setSelection(_ship);
        }

    }

    public void becomeUISelected(bool selected)
    {
        if (_ship == null) {
            return;
        }
            
        setHighlight(selected);
        _frameAlphaTween.enabled = selected;

        if (!selected)
        {
            _frameRarity.GetComponent<UIWidget>().alpha = 1;
        }
    }

    public void reset()
    {
        fill();
    }

    public void wasDeployed()
    {
        setIdle(false);
        checkStateChange();
    }

    public void checkStateChange()
    {
        if (_ship == null)
        {
            return;
        }

        //Not deployed.
        if (!Game.CONTROLLER.context.getModule<DeploymentManager>().availability.isDeployed(_ship))
        {
            //Disable chicklet if we can't afford to deploy.
            //Not checking for cooldown here unless there is a value set for turnaround time.
            //This is mostly so that the deploy tab animates into place at startup.  Feels weird if it's too early.

            bool canDeploy = true;

            if (_craft != null)
            {
                // A tracked craft with no plating left cannot be redeployed even if enough points
                // are available.
                canDeploy = _craft.vitals.platingRemaining > 0;
            }

            canDeploy = canDeploy && Game.CONTROLLER.context.getModule<DeploymentManager>().availability.canAffordFleetPoints(_ship);

            setCanDeploy(canDeploy);
        }
        else //We are deployed.  Check out selection/targeting state for the chicklet behaviors.
        {
            // The ability is usable only when the deployment manager allows it and no local
            // cooldown is running.
            bool canUse = Game.CONTROLLER.context.getModule<DeploymentManager>().availability.isAbilityAvailable(_ship) && _cooldownRemaining <= 0;

            setCanUseAbility(canUse);

            setCanDeploy(true);
        }
    }

    public void resetHealthBar()
    {
        _hpBar.value = 1;
    }

    /// <summary>
    /// Moves the single health listener from the old craft to the new one. craft must not be null.
    /// </summary>
    public void monitorHealth(BaseCraft craft)
    {
        if (_healthMonitorTarget != null)
        {
            _healthMonitorTarget.vitals.HEALTH_MODIFIED -= healthUpdate;
        }

        _healthMonitorTarget = craft;
        _healthMonitorTarget.vitals.HEALTH_MODIFIED += healthUpdate;
    }

    private void healthUpdate(float percent)
    {
        _hpBar.value = percent;
    }

    public override void dispose()
    {
        base.dispose();

        if (_frameAlphaTween != null)
        {
            GameObject.Destroy(_frameAlphaTween);
        }

        removeListeners();
    }

    public ParadigmRow ship
    {
        get { return _ship; }
    }

    public bool visible
    {
        get { return _visible; }
    }
}
