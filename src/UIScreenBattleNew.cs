/*
 * Battle screen: start builds the sub-displays the current battle mode needs and finds the trays,
 * sections and labels; other methods pass calls on to those parts. Raid modes get a currency
 * counter while other modes get a loot manager, so only one of those two getters returns a value.
 * Rift mode also polls the region label. dispose releases the trays, the buttons and the rift
 * timer.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class UIScreenBattleNew : ScreenSuper
{
	/// <summary>
	/// Kill-count row for one networked player, with the name in that player's colour and a ping
	/// light refreshed by a timer.
	/// </summary>
	public class ChickletPlayer : Chicklet
	{
		private string _name;
		private UILabel _playerName;
		private UILabel _killCount;
		private UISprite _ping;
		private TickingTimer _timer;

		public ChickletPlayer(PhotonPlayer p, Color c, Tray t) : base("chickletScreenBattleKill", t)
		{
			_name = p.name;
			_playerName = first("textPlayerName").GetComponent<UILabel>();
			_killCount = first("textKillCount").GetComponent<UILabel>();
			_ping = first("pingIndicator").GetComponent<UISprite>();
			// A name with "[-]" after its first character is split: the part up to and including
			// "[-]" is kept as a prefix and the rest is recoloured.
			int index = _name.IndexOf("[-]");
			Color32 consoleC = c;
			// Colour as six hex digits in NGUI's [RRGGBB] markup; e.g. pure red gives "FF0000" and
			// name "Bob" becomes "[FF0000]Bob[-]".
			string hexRGB = consoleC.r.ToString("X2") + consoleC.g.ToString("X2") + consoleC.b.ToString("X2");
			string name = "[" + hexRGB + "]" + _name + "[-]";
			string colorCode = "";
			if (index > 0)
			{
				name = "[" + hexRGB + "]" + _name.Substring(index + 3) + "[-]";
				colorCode = _name.Substring(0, index + 3);
			}
			_playerName.text = colorCode + name;
			int total = (colorCode + name).Length;
			first("pingIndicator").transform.position = new Vector3(-1 * total, first("pingIndicator").transform.position.y);
			_killCount.text = "0";
			_killCount.color = c;
			Vector2 lol = _playerName.printedSize;
			// Places the ping light 32 units left of the name's rendered width, replacing the x
			// set just above.
			_ping.transform.position = new Vector3(-lol.x - 32, _ping.transform.position.y, _ping.transform.position.z);
			setPingValue();
			_timer = new TickingTimer(2, 0, null, setPingValue);
		}

		public void setKillCount(int i)
		{
			_killCount.text = i.ToString();
		}

		/// <summary>
		/// Round trip above 500 is red, above 150 up to 500 is yellow, otherwise green; e.g. 200
		/// gives yellow.
		/// </summary>
		public void setPingValue()
		{
			int ping = PhotonNetwork.networkingPeer.RoundTripTime;
			if (ping > 500)
			{
				_ping.color = Color.red;
			}
			else if (ping > 150)
			{
				_ping.color = Color.yellow;
			}
			else
			{
				_ping.color = Color.green;
			}
		}

		public string name
		{
			get{return _name;}
		}

		public override void dispose ()
		{
			// Stops the ping timer before the base chicklet is disposed so it no longer writes to
			// the removed sprite.
			_timer.dispose();
			base.dispose();
		}
	}

	private UIBattleBarManager _abilityBarManager;
	private UIBattleLootManager _lootDisplay;
	private UIBattleProgressManager _battleProgressManager;
	private UIScreenBattleAbilityDisplay _battleDisplayText;
	private UIBattleObjectives _battleObjectives;
	private UIBattleButtons _battleButtons;
	private UIScreenBattleCurrencyCount _currencyCounter;

	private GameObject _abilitySection;
	private GameObject _crewSection;

	private UILabel _riftRegion;

	private Tray _shipTray;
	private Tray _crewTray;
	private Tray _playerKillsTray;

	private TickingTimer _riftRegionTimer;

	public UIScreenBattleNew() : base()
	{
	}

	public override void start ()
	{
		base.start();
		// Raids put the currency counter in the top-right section and make it visible; other modes
		// use the loot manager instead.
		if (Game.CONTROLLER.context.mode == Context.CONTEXT_MODE.BASERAID || Game.CONTROLLER.context.mode == Context.CONTEXT_MODE.PLANETRAID) {
			_currencyCounter = new UIScreenBattleCurrencyCount (_visual.transform.Find ("topRight").gameObject);
			_visual.transform.Find ("topRight").gameObject.SetActive (true);
		} else {
			_lootDisplay = new UIBattleLootManager();
		}
		_battleDisplayText = new UIScreenBattleAbilityDisplay();
		_battleObjectives = new UIBattleObjectives();

		_abilityBarManager = new UIBattleBarManager(_visual.transform.Find("bottom/bottomMiddle").gameObject);
		_battleProgressManager = new UIBattleProgressManager(_visual.transform.Find("top").gameObject);
		
		_battleButtons = new UIBattleButtons(_visual.transform.Find("bottom/bottomRight").gameObject);

		_shipTray = new Tray(_visual.transform.Find("bottom/bottomLeft/lineGuideShip/ship/trayShip").gameObject, null);
		_crewTray = new Tray(_visual.transform.Find("bottom/bottomRight/lineGuideCrew/crew/trayCrew").gameObject, null);
		_playerKillsTray = new Tray(_visual.transform.Find("topRight/trayTopRight").gameObject, null);
		_abilitySection = _visual.transform.Find("bottom/bottomLeft/lineGuideShip").gameObject;
		_crewSection = _visual.transform.Find("bottom/bottomRight/lineGuideCrew").gameObject;
		_riftRegion = _visual.transform.Find("bottom/bottomRight/regionText").gameObject.GetComponent<UILabel>();

		if (Game.CONTROLLER.context.mode == Context.CONTEXT_MODE.RIFT)
		{
			// Only rift battles poll the region; elsewhere the region label is hidden and the
			// timer stays null.
			_riftRegionTimer = new TickingTimer(0.5f, 0, null, setRiftRegion);
		}
		else
		{
			_riftRegionTimer = null;
			_riftRegion.gameObject.SetActive(false);
		}
	}

	public void setRiftRegion()
	{
		if (Game.CONTROLLER.context is ContextRift && ((Game.CONTROLLER.context as ContextRift).riftSettings != null))
		{
			int region = (Game.CONTROLLER.context as ContextRift).riftSettings.region;
			// A region of -1 or lower leaves the label as it was; otherwise the name comes from
			// the rift_regions row with that keycode.
			if (region > -1)
			{
				string name = TypeSelect.select("rift_regions").where("keycode", region).first().getString("name", true);
				_riftRegion.text = Stringuistics.get("UIScreenBattleNew", "riftRegion", name);
			}
		}
	}

	public void hideUi()
	{
		_visual.GetComponent<UIWidget>().alpha = 0;
	}
	public void updateDeploymentPoints(float cur, int max, bool tween)
	{
		_abilityBarManager.setDeployPoints(cur, max, tween);
	}

	public void updateAbilityPoints(float points, bool tween)
	{
		_abilityBarManager.setAbilityPoints(points, tween);
	}

	public void addShipChicklet(ChickletShip chicklet)
	{
		Tray useTray = _shipTray;

		useTray.addChicklet(chicklet);
	}

	public void addCrewChicklet(ChickletCrew chicklet)
	{
		Tray useTray = _crewTray;
		
		useTray.addChicklet(chicklet);
	}

	private void fillShips()
	{
		List<ParadigmRow> ships = Game.ME.getShipsInFleet(Game.ME.defaultFleet.getInt("id"));
	}

	private void fillCrew()
	{
		
	}

	public ChickletPlayer addRiftChickletFor(PhotonPlayer p, Color c)
	{
		// The kills tray is switched on when its first player row is added.
		_playerKillsTray.visual.SetActive(true);

		ChickletPlayer chicklet = new ChickletPlayer(p, c, _playerKillsTray);
		_playerKillsTray.addChicklet(chicklet);
		
		return chicklet;
	}

	public void waveText(string s)
	{
		// A null text is shown as empty.
		_battleProgressManager.text = (s != null ? s : string.Empty);
	}

	public void pregameText(string s, bool b, bool c = false)
	{
	}

	public void updateStars(int i)
	{
		_battleProgressManager.updateStars(i);
	}

	public void displayAbilityText(string s)
	{
	}

	public void actionButtonVisible(bool b)
	{
	}

	public string actionButtonText
	{
		set{}
	}

	public void setAbilitySectionActive(bool active)
	{
		_abilitySection.SetActive(active);
	}

	public void setCrewSectionActive(bool active)
	{
		_crewSection.SetActive(active);
	}

	public void hideLeaveButton()
	{
		_battleButtons.hideLeaveButton();
	}

	public void hideActionButton()
	{
	}

	public override void dispose ()
	{
		base.dispose();
		_shipTray.dispose();
		_crewTray.dispose();
		_playerKillsTray.dispose();
		_battleButtons.dispose();
		// Null outside rift battles, since start only creates it in rift mode.
		if (_riftRegionTimer != null)
		{
			_riftRegionTimer.dispose();
		}
	}

	/// <summary>
	/// Null in raid modes, where currencyCounter is used instead.
	/// </summary>
	public UIBattleLootManager lootDisplay
	{
		get{return _lootDisplay;}
	}

	public UIBattleProgressManager battleProgressManager
	{
		get {return _battleProgressManager;}
	}

	public UIScreenBattleAbilityDisplay battleDisplayText
	{
		get {return _battleDisplayText;}
	}

	/// <summary>
	/// Null outside base and planet raids.
	/// </summary>
	public UIScreenBattleCurrencyCount currencyCounter
	{
		get {return _currencyCounter;}
	}

	public GameObject screenVisual
	{
		get{return _visual;}
	}

	public Tray shipTray
	{
		get{return _shipTray;}
	}

	public Tray crewTray
	{
		get{return _crewTray;}
	}
}
