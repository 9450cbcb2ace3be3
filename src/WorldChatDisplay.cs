/*
 * Chat panel run as a state machine of nested ChatState classes. StatePreload waits for the
 * player's user data, builds the widget and moves to StateClosed, which drops the connection and
 * hides the panel. A tab push then goes to StateConnecting, which adds a WorldChatData component,
 * waits for it to connect, sets the channel and moves to StateChatting. StateChatting feeds
 * received messages into a buffered label and submits input. The channel string decides whether
 * display returns the global label or the alliance label. The static OPEN flag and DISPLAY_CHANGE
 * event publish whether the panel is open.
 */
using UnityEngine;
using System;

public class WorldChatDisplay
{
	private GameObject _visual;
	private ChatState _currentState;
    private string _channel = "world";
    private string _buffer = string.Empty;
	private UIInput _input;
	private	GameObject _displayGlobalGO;
	private	GameObject _displayAllianceGO;
	private	UILabel	_displayGlobal;
	private	UILabel	_displayAlliance;
	private UIWidget _cont;

	private WorldChatData _data;

	private UILabel _tabText;
	public static event EventHandler<EventArgs> DISPLAY_CHANGE;

	public static bool OPEN = false;

	private bool _hidden = false;

	private TabCommander _tabs;
    /// <summary>
    /// Startup is delayed three seconds through DelayedCallback.
    /// </summary>
    public WorldChatDisplay()
	{
		Game.SINGLETON.DelayedCallback(start, 3.0f);
	}

    /// <summary>
    /// Always reconnects through StateConnecting, even from StateChatting. display needs
    /// createVisual to have run first.
    /// </summary>
    public void forceChannel(string channel, string message, bool open = true)
    {
    	_channel = channel;
		toState<StateConnecting>();

		if (open)
		{
			openVisual();
		}

		if (message != null)
		{
			display.text += message;
		}
    }

    /// <summary>
    /// The connection restarts only while chatting. In any other state the channel is just stored
    /// for the next connect.
    /// </summary>
    public void switchChannel(string channel, string message)
    {
    	_channel = channel;
    	if (display != null && _currentState is StateChatting)
    	{
			toState<StateConnecting>();

			if (message != null)
			{
				display.text += message;
			}
    	}
    }

    public void sendToChannel(string channel, string message)
    {
		if (_data == null)
		{
			return;
		}

    	// _channel takes the argument, but the data channel and the submit both use the player's
    	// alliance name. With no alliance, only _channel changes.
    	_channel = channel;
		if (Game.ME.alliance != null)
		{
			string allianceName = Game.ME.alliance.val ("name").ToString ();
			_visual.transform.Find("sharedBackgroundLarge").Find ("background").Find ("alliance").Find ("buttonAlliance").GetComponentInChildren<UIButton>().normalSprite = "tabDarkBlue";
			_visual.transform.Find("sharedBackgroundLarge").Find ("background").Find ("global").Find ("buttonGlobal").GetComponentInChildren<UIButton>().normalSprite = "tabMedBlue";
			_data.setChannel(allianceName);
			if (message != null)
			{
				_data.submit(message, allianceName);
			}
		}
    }

	private void start()
	{
		toState<StatePreload>();
	}

	private void tapTab()
	{
		_currentState.tabPush();
	}

	private void submit()
	{
		_currentState.send(_input.value);
		_input.value = string.Empty;
	}

	private void toGlobal()
	{
		switchChannel("world", null);
	}

	private void toAlliance()
	{
		switchChannel(Game.ME.alliance.val ("name").ToString(), null);
	}

	/// <summary>
	/// The old state exits first, so its event handlers are removed. setMachine comes before enter
	/// because enter uses _machine. T needs a parameterless constructor and must derive from
	/// ChatState, or the cast throws.
	/// </summary>
	private void toState<T>()
	{
		if (_currentState != null)
		{
			_currentState.exit();
		}

		_currentState = (ChatState)(Activator.CreateInstance(typeof(T)));
		_currentState.setMachine(this);
		_currentState.enter();
	}

	public void hidden(bool b)
	{
		// Unchanged values return early. If the widget is not built yet, createVisual applies the
		// flag one frame after it builds the widget.
		if (_hidden == b)
		{
			return;
		}
		_hidden = b;

		if (_cont != null)
		{
			// Passing true deactivates the container and false activates it.
			_cont.gameObject.SetActive(!b);
		}
	}

	public void openVisual()
	{
		OPEN = true;

		if (Game.CONTROLLER.context is ContextFleet)
		{
			// Opening in a fleet context first sends the fleet hub to idle.
			Game.CONTROLLER.contextFleet.getModule<FleetHubState>().toIdle();
		}

		if (DISPLAY_CHANGE != null)
		{
			DISPLAY_CHANGE(this, new EventArgs());
		}
		// A left anchor offset of -758 slides the panel into view, and closeVisual sets it back to
		// 0.
		_cont.leftAnchor.absolute = -758;
	}

	public void closeVisual()
	{
		OPEN = false;
		if (DISPLAY_CHANGE != null)
		{
			DISPLAY_CHANGE(this, new EventArgs());
		}
		_cont.leftAnchor.absolute = 0;
	}

	public void allianceNotif(bool leaving = false)
	{
		bool show = true;
		if (leaving)
		{
			show = false;
		}
		// Leaving hides the alliance tab button, and joining shows it and registers it again.
		_visual.transform.Find("sharedBackgroundLarge").Find ("background").Find ("alliance").Find ("buttonAlliance").gameObject.SetActive(show);
		if (show)
		{
			_tabs.addTab(_visual.transform.Find("sharedBackgroundLarge").Find ("background").Find ("alliance").Find ("buttonAlliance").gameObject, toAlliance);
		}
	}

    public void createVisual()
	{
		if (_visual == null)
		{
			// The widget is built only once, since later calls find _visual set.
			_visual = NGUITools.AddChild (GameObject.Find ("UI Root"), Helpers.resourceLoad ("ui/shared/sharedChatWidget"));

			_cont = _visual.transform.Find("sharedBackgroundLarge").GetComponent<UIWidget>();
			_cont.leftAnchor.target = GameObject.Find("UI Root").transform;
			_cont.leftAnchor.relative = 1.0f;

			_input = _visual.GetComponentInChildren<UIInput> ();
			_input.onSubmit.Add (new EventDelegate (submit));

			_displayGlobalGO = _visual.transform.Find("sharedBackgroundLarge").Find ("background").Find ("global").Find ("displayCont").gameObject;
			_displayAllianceGO = _visual.transform.Find("sharedBackgroundLarge").Find ("background").Find ("alliance").Find ("displayCont").gameObject;
			_displayGlobal = _visual.transform.Find("sharedBackgroundLarge").Find ("background").Find ("global").Find ("displayCont").GetComponentInChildren<UILabel> ();
			_displayAlliance = _visual.transform.Find("sharedBackgroundLarge").Find ("background").Find ("alliance").Find ("displayCont").GetComponentInChildren<UILabel> ();
			
			UIButton tab = _visual.transform.Find("sharedBackgroundLarge").Find ("tab").GetComponentInChildren<UIButton>();
			tab.onClick.Add (new EventDelegate (tapTab));

			UIButton submitBut = _visual.transform.Find("sharedBackgroundLarge").Find ("background").Find ("sendButton").GetComponentInChildren<UIButton>();
			submitBut.onClick.Add (new EventDelegate (submit));

			_tabs = new TabCommander(false);
			_tabs.addTab(_visual.transform.Find("sharedBackgroundLarge").Find ("background").Find ("global").Find ("buttonGlobal").gameObject, toGlobal);
			if (Game.ME.alliance != null)
			{
				_tabs.addTab(_visual.transform.Find("sharedBackgroundLarge").Find ("background").Find ("alliance").Find ("buttonAlliance").gameObject, toAlliance);
			}
			else
			{
				_visual.transform.Find("sharedBackgroundLarge").Find ("background").Find ("alliance").Find ("buttonAlliance").gameObject.SetActive(false);
			}

			if (Config.isBigScreen)
			{
				_visual.transform.Find("sharedBackgroundLarge").Find ("background").GetComponent<UIWidget>().height = 1600;
				display.GetComponent<UIWidget>().transform.localPosition = new Vector3(-365, -680, 0);
			}

			_tabText = visual.transform.Find ("sharedBackgroundLarge").Find ("tab").GetComponentInChildren<UILabel> ();

			if (_hidden)
			{
				Game.SINGLETON.WaitOneFrame(delegate(){_cont.gameObject.SetActive(false);});
			}
			// Keeps the widget parented to the UI root after its anchors and lookups are set up.
			_visual.transform.parent = GameObject.Find("UI Root").transform;
		}
	}

	public void addMessage(WorldChatData.ChatEvent chat)
	{
		// Messages are built with bracket colour tags, and the player's own name gets its own
		// colour. Messages are buffered, and at most one flush is pending at a time, 0.5 seconds
		// after the first buffered message.
		string name = "00ff00";
		string tagColor = "00ffff";
		if (chat.userId == Game.ME.id)
		{
			name = "ffff00";
		}

		string username = chat.author;
		if (chat.dev == "1")
		{
			username = "[DEV] " + username;
		}

		string tag = string.Empty;
		if (chat.alliance != string.Empty && chat.alliance != null)
		{
			tag = "[" + chat.alliance + "]";
		}
		_buffer += "\n[b][" + name + "]" + username + "[-][/b] [b][" + tagColor + "]" + tag + "[-][/b] " + chat.body;
		if (!_willFlush)
		{
			_willFlush = true;
			Game.SINGLETON.DelayedCallback(
				delegate()
				{
					// display is resolved at flush time, so buffered text goes to whichever
					// channel is current then.
					display.text += _buffer;
					_buffer = string.Empty;
					// Only the newest 5000 characters are kept. With 5200, the first 200 are
					// dropped.
					if (display.text.Length > 5000)
					{
						display.text = display.text.Substring(display.text.Length - 5000);
					}
					_willFlush = false;
				}, 0.5f);
		}
	}

	private void flushBuffer()
	{
		if (_buffer != string.Empty)
		{
		}
	}

	public void dataClose()
	{
		if (_data != null)
		{
			// The WorldChatData component is destroyed, and dataConnect adds a new one to the
			// "Socket" object when one is needed again.
			UnityEngine.GameObject.Destroy(_data);
			_data = null;
		}
	}

	public void dataConnect()
	{
		if (_data == null)
		{
			_data = GameObject.Find("Socket").AddComponent<WorldChatData>();
		}
	}

	private bool _willFlush = false;

	public string channel
	{
		get
		{
			return _channel;
		}
	}

	public WorldChatData data
	{
		get
		{
			return _data;
		}
	}

	public GameObject visual
	{
		get
		{
			return _visual;
		}
	}

	public UILabel display
	{
		get
		{
			// Reading display switches which container is active. "world" and names ending in
			// "_Chat" use the global label, and anything else uses the alliance label, which gets
			// an intro line while it is empty.
			if (_channel == "world" || _channel.EndsWith ("_Chat"))
			{
				_displayGlobalGO.SetActive(true);
				_displayAllianceGO.SetActive(false);
				return _displayGlobal;
			}
			else
			{
				_displayGlobalGO.SetActive(false);
				_displayAllianceGO.SetActive(true);

				if (_displayAlliance.text == string.Empty)
				{
					_displayAlliance.text = "\n\n[b]" + Stringuistics.get("WorldChatDisplay", "alliance_chat_message")+ "[/b]\n";
				}
				return _displayAlliance;
			}
		}
	}

	public UIWidget cont
	{
		get
		{
			return _cont;
		}
	}

	public UILabel tabText
	{
		get
		{
			return _tabText;
		}
	}

	private class StateChatting : ChatState
	{
		public StateChatting()
		{

		}

		public override void enter ()
		{
			// The subscription made here is removed in exit, so every entry must be paired with a
			// toState call.
			_machine.data.MESSAGE_RECEIVED += messageReceived;
		}

		public override void exit ()
		{
			_machine.data.MESSAGE_RECEIVED -= messageReceived;
		}

		private void messageReceived(object sender, WorldChatData.ChatEvent chatEvent)
		{
			_machine.addMessage(chatEvent);
			if (!OPEN)
			{
				// A message that arrives while the panel is closed tints the tab text. Opening the
				// panel through the tab sets it back to white.
				TweenColor.Begin(_machine.tabText.gameObject, 0.5f, Color.red);
			}
		}

		public override void tabPush ()
		{
			base.tabPush ();
			if (OPEN)
			{
				_machine.closeVisual();
			}
			else
			{
				_machine.openVisual();
				_machine.tabText.color = Color.white;
			}
		}

		public override void send(string m)
		{
			// Empty input is not sent.
			if (m != string.Empty)
			{
				_machine.data.submit(m, _machine.channel);
			}
		}
	}

	private class StateConnecting : ChatState
	{
		public StateConnecting()
		{
		}

		public override void enter ()
		{
			_machine.dataConnect();
			// The handler is subscribed before isConnected is checked. If already connected, the
			// state moves on at once.
			_machine.data.CONNECTED += connected;
			if (_machine.data.isConnected)
			{
				alreadyConnected();
			}
			else
			{
				_machine.display.text += "\nConnecting...";
			}
		}

		private void alreadyConnected()
		{
			_machine.data.setChannel(_machine.channel);
			_machine.toState<StateChatting>();
		}

		public override void tabPush ()
		{
			base.tabPush ();
			if (OPEN)
			{
				_machine.closeVisual();
			}
			else
			{
				_machine.openVisual();
				_machine.tabText.color = Color.white;
			}
		}

		private void connected(object sender, EventArgs e)
		{
			// The connected and intro text go to the current channel's label before the channel is
			// set on the data.
			_machine.display.text += "\nConnected!";
			if (_machine.channel == "world")
			{
				_machine.display.text += "\n\n[b]"+ Stringuistics.get("WorldChatDisplay", "public_chat_message") + "[/b]\n";
			}
			else
			{
				_machine.display.text += "\n\n[b]"+ Stringuistics.get("WorldChatDisplay", "alliance_chat_message") + "[/b]\n";
			}
			alreadyConnected();
		}

		public override void exit ()
		{
			_machine.data.CONNECTED -= connected;
		}
	}

	private class StateClosed : ChatState
	{
		public StateClosed()
		{
		}

		public override void enter ()
		{
			// Entering StateClosed disconnects, clears the current label and slides the panel
			// away.
			base.enter ();
			_machine.dataClose();
			_machine.display.text = string.Empty;
			_machine.closeVisual();
		}

		public override void tabPush ()
		{
			base.tabPush ();
			// From StateClosed, the tab reconnects and opens the panel together.
			_machine.toState<StateConnecting>();
			_machine.openVisual();
		}
	}

	private class StatePreload : ChatState
	{
		public StatePreload()
		{
		}

		public override void enter ()
		{
			base.enter ();
			test ();
		}

		private void test()
		{
			// Checks once a second until Game.ME and its user data exist, then builds the widget
			// and moves to StateClosed.
			if (Game.ME != null && Game.ME["users"] != null && Game.ME["users"][string.Empty] != null)
			{
				_machine.createVisual();
				_machine.display.text = string.Empty;
				_machine.toState<StateClosed>();
			}
			else
			{
				Game.SINGLETON.DelayedCallback(test, 1.0f);
			}
		}
	}

	/// <summary>
	/// Base state whose hooks do nothing. Subclasses override only what they handle, and setMachine
	/// must be called before any hook runs.
	/// </summary>
	private class ChatState
	{
		protected WorldChatDisplay _machine;
		public ChatState()
		{
		}
		public virtual void send(string m)
		{

		}
		public virtual void exit()
		{

		}
		public virtual void enter()
		{

		}
		public virtual void tabPush()
		{
		}
		public void setMachine(WorldChatDisplay machine)
		{
			_machine = machine;
		}
	}
}
