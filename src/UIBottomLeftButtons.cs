/*
 * Handles the bottom-left buttons that switch between the fleet, home base and alliance screens.
 * The constructor wires each button's click and highlights the current screen's button in blue.
 * When the alliance button has a lock icon, it also keeps that lock in step with the player's
 * fleets through an update handler that dispose removes.
 */
using System;

public class UIBottomLeftButtons
{
  private UnityEngine.GameObject _visual;
	private UIBaseIndicator _baseIndicator;
  private UISprite _lockIconAlliance;
	private UISprite _iconAlliance;
	
  public UIBottomLeftButtons(UnityEngine.GameObject visual)
  {
    _visual = visual;

    // Attach the event to each button
    UIEventListener.Get(_visual.transform.Find("fleetsButton").Find("background").gameObject).onClick += tapFleets;
    UIEventListener.Get(_visual.transform.Find("baseButton").Find("background").gameObject).onClick += tapBase;
    UIEventListener.Get(_visual.transform.Find("allianceButton").Find("background").gameObject).onClick += tapAlliance;
	
		// The lock icon is optional. Without it, both alliance sprites stay null, and update and
		// dispose do nothing.
		if(_visual.transform.Find("allianceButton").Find("lockIcon") != null)
		{
    	_lockIconAlliance = _visual.transform.Find("allianceButton").Find("lockIcon").gameObject.GetComponent<UISprite>();
			_iconAlliance = _visual.transform.Find("allianceButton").Find("icon").gameObject.GetComponent<UISprite>();
		}

    if (Game.CONTROLLER.context is ContextFleet)
    {
      _visual.transform.Find("fleetsButton").Find("background").GetComponent<UISprite>().spriteName = "ICON_BG_BLUE";
			// normalSprite is set as well, so the button's state sprite matches the blue highlight
			// rather than only the current sprite.
			_visual.transform.Find("fleetsButton").Find("background").GetComponent<UIButton>().normalSprite = "ICON_BG_BLUE";
    }
    else if (Game.CONTROLLER.context is ContextBase)
    {
			if(Game.CONTROLLER.contextBase.mode == Context.CONTEXT_MODE.ALLIANCE)
			{
      		_visual.transform.Find("allianceButton").Find("background").GetComponent<UISprite>().spriteName = "ICON_BG_BLUE";
					_visual.transform.Find("allianceButton").Find("background").GetComponent<UIButton>().normalSprite = "ICON_BG_BLUE";
			}
      else
			{
      	_visual.transform.Find("baseButton").Find("background").GetComponent<UISprite>().spriteName = "ICON_BG_BLUE";
				_visual.transform.Find("baseButton").Find("background").GetComponent<UIButton>().normalSprite = "ICON_BG_BLUE";
			}
    }

		if(_lockIconAlliance != null)
		{
    	update();
    	// The handler is subscribed only when the lock exists, matching the guarded unsubscribe in
    	// dispose; dispose must run to detach it.
    	Game.ME["fleets"].UPDATE += update;
		}
  }

  private void tapFleets(UnityEngine.GameObject go)
	{
    if (!(Game.CONTROLLER.context is ContextFleet))
    {
      Game.CONTROLLER.toContext(Context.CONTEXT_MODE.FLEET);
    }
  }

  private void tapBase(UnityEngine.GameObject go)
  {
    // Creating a ContextLoader is what switches to the player's base; nothing happens if the
    // player is already there.
    if (Game.CONTROLLER.context.mode != Context.CONTEXT_MODE.ME)
    {
      new ContextLoader(Context.CONTEXT_MODE.ME, null);
    }
  }

  private void tapAlliance(UnityEngine.GameObject go)
  {
    // A positive alliance id opens the alliance screen with the default fleet. Otherwise the join
    // dialog opens, or failing that the unlock dialog with the required value from level function
    // 57.
    if (Convert.ToInt32(Game.ME["users"][string.Empty]["alliance"]) > 0)
    {
      new ContextLoader(Context.CONTEXT_MODE.ALLIANCE, Game.ME.defaultFleet);
    }
    else if (Game.ME.needToJoinAlliance())
    {
      Game.CONTROLLER.modalLauncher.allianceJoin();
    }
    else
    {
      int requiredTier = TypeSelect.select("level_functions", 57).getInt("level_func");
      Game.CONTROLLER.modalLauncher.unlock(Stringuistics.get("UIBottomLeftButtons", "alliance_locked"), Stringuistics.get("UIBottomLeftButtons", "alliance_locked_message"), requiredTier);
    }
  }

  private void update( object sender = null, ParadigmEventArgs e = null)
  {
    if (_lockIconAlliance == null)
    {
      return;
    }
		
		float power = Game.ME["fleets"].max("power");
    // The alliance is unlocked when the strongest fleet's power reaches the level function 57
    // value, or when the player has an alliance. With a threshold of 1000, a max power of 1200
    // hides the lock and shows the icon at full alpha, while 800 shows the lock and dims the icon
    // to 0.4.
    if ( power >= TypeSelect.select("level_functions", 57).getInt("level_func") || Game.ME.alliance != null)
    {
      _lockIconAlliance.alpha = 0;
			_iconAlliance.alpha =1;
    }
    else
    {
      _lockIconAlliance.alpha = 1;
			_iconAlliance.alpha = .4f;
    }
  }

  public void dispose()
  {
    if (_lockIconAlliance != null)
    {
      Game.ME["fleets"].UPDATE -= update;
    }
  }
}
