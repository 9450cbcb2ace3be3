/*
 * Drives the rift battle screen and its enemy waves. A lazily created singleton loads the screen
 * prefab and wires its anchors, panels and buttons in Awake; game code then calls its methods to
 * switch layouts and to show pregame text, tactical progress, ship chicklets, player kill trays
 * and guidance. Taps on start, invite and leave leave the screen through the TAP_START_NOW event
 * or the game controller's modal launcher. RiftWaveMaker reads the current tier's wave data and
 * schedules one WaveSender per entry at cumulative delays. It counts finished sends down so that
 * allSent turns true after the last entry fires, and only the master client spawns ships.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Random = UnityEngine.Random;

public class RiftUI : MonoBehaviour {
  GameObject _topLeft, _topRight, _bottomLeft, _bottomRight, _topMid;
  GameObject _startNowButton;
  GameObject _tacticalBar;
  UIProgressBar _tacticalProgress;
  UILabel _tacticalText;
  UIGrid _shipGrid;
  GameObject _selectedIndicator;
  TrayPlayers _trayPlayers;
  TrayCrew _trayCrew;
  UILabel _guidance, _waveText;
  GameObject _inviteButton;
  /// <summary>
  /// Raised from the start-now button through tapStartNow with empty EventArgs.
  /// </summary>
  public event EventHandler<EventArgs> TAP_START_NOW;

  static RiftUI _SINGLETON;
  /// <summary>
  /// Built on first access by instantiating the screen prefab and adding this component; Unity runs
  /// Awake during AddComponent on an active object, so the returned instance is already wired.
  /// SINGLETON_DISPOSE destroys the object and clears the field, so the next access builds a fresh
  /// screen.
  /// </summary>
  public static RiftUI SINGLETON {
    get {
      if (_SINGLETON == null) {
        GameObject g = Helpers.create("ui/screens/screenRift");
        _SINGLETON = g.AddComponent<RiftUI>();
      }
      return _SINGLETON;
    }
  }
  public static void SINGLETON_DISPOSE() {
    if (_SINGLETON != null) {
      Destroy(_SINGLETON.gameObject);
      _SINGLETON = null;
    }
  }
  public void dispose() { SINGLETON_DISPOSE(); }
  //  INIT  //
  void Awake() {
    // Anchoring all four sides to the UI Root camera at relative 0 and 1 stretches the screen
    // widget over the whole camera view. Every lookup below is by child name, so a renamed prefab
    // child makes this method fail with a null reference.
    Transform uiRootCamera = GameObject.Find("UI Root").transform.Find("Camera");
    UIWidget widget = transform.GetComponent<UIWidget>();
    widget.leftAnchor.target = uiRootCamera;
    widget.leftAnchor.relative = 0.0f;
    widget.rightAnchor.target = uiRootCamera;
    widget.rightAnchor.relative = 1.0f;
    widget.bottomAnchor.target = uiRootCamera;
    widget.bottomAnchor.relative = 0.0f;
    widget.topAnchor.target = uiRootCamera;
    widget.topAnchor.relative = 1.0f;
    _topLeft = gameObject.transform.Find("topLeft").gameObject;
    _topRight = gameObject.transform.Find("topRight").gameObject;
    _bottomLeft = gameObject.transform.Find("bottomLeft").gameObject;
    _bottomRight = gameObject.transform.Find("bottomRight").gameObject;
    _topMid = gameObject.transform.Find("topMid").gameObject;
    UIEventListener.Get(transform.Find("topRight").Find("leaveButton").Find("button").gameObject).onClick += tapLeave;
    _tacticalBar = _bottomLeft.transform.Find("tacticalBar").gameObject;
    _tacticalProgress = _tacticalBar.GetComponentInChildren<UIProgressBar>();
    _tacticalText = _tacticalBar.GetComponentInChildren<UILabel>();
    _shipGrid = _bottomLeft.transform.Find("shipGrid").GetComponentInChildren<UIGrid>();
    _selectedIndicator = _bottomLeft.transform.Find("selectedIndicator").gameObject;
    // TrayCrew is exposed through trayCrew, while TrayPlayers is reachable only through
    // addChickletFor.
    _trayCrew = new TrayCrew(_topLeft.transform.Find("crew").Find("trayCrew").gameObject);
    _trayPlayers = new TrayPlayers(_topRight.transform.Find("trayPlayers").gameObject);
    Transform t = _bottomLeft.transform.Find("guidance");
    _guidance = t.GetComponentInChildren<UILabel>();
    // Keeps the guidance label's y and z from the prefab but pins its local x to 2.
    Vector3 gp = t.localPosition;
    t.localPosition = new Vector3(2f, gp.y, gp.z);
    _startNowButton = _topMid.transform.Find("waiting").Find("startNow").gameObject;
    _startNowButton.GetComponentInChildren<UIButton>().onClick.Add(new EventDelegate(tapStartNow));
    // The wave text and invite button are found by name across the whole scene rather than under
    // this screen's transform.
    _waveText = GameObject.Find("textScreenWave").GetComponentInChildren<UILabel>();
    _inviteButton = GameObject.Find("inviteButton").gameObject;
    UIEventListener.Get(_inviteButton.GetComponentInChildren<UIButton>().gameObject).onClick += tapInviteButton;
  }

  void Start() {
  }
  /// <summary>
  /// Layout states: toNone hides all five panels, toPregame shows the two top corners and the
  /// top-middle waiting area, and toGame shows all four corners and hides the waiting area.
  /// </summary>
  public void toNone() {
    NGUITools.SetActive(_topLeft, false);
    NGUITools.SetActive(_topRight, false);
    NGUITools.SetActive(_bottomLeft, false);
    NGUITools.SetActive(_bottomRight, false);
    NGUITools.SetActive(_topMid, false);
  }
  public void toPregame() {
    NGUITools.SetActive(_topLeft, true);
    NGUITools.SetActive(_topRight, true);
    NGUITools.SetActive(_bottomLeft, false);
    NGUITools.SetActive(_bottomRight, false);
    NGUITools.SetActive(_topMid, true);
  }
  public void toGame() {
    NGUITools.SetActive(_topLeft, true);
    NGUITools.SetActive(_topRight, true);
    NGUITools.SetActive(_bottomLeft, true);
    NGUITools.SetActive(_bottomRight, true);
    NGUITools.SetActive(_topMid, false);
  }
  /// <summary>
  /// A null string hides the waiting area and leaves both buttons as they were; otherwise the
  /// label, the start-now button and the invite button are set together, with the invite button
  /// hidden unless asked for.
  /// </summary>
  public void pregameText(string s, bool button, bool inviteButton = false) {
    if (s == null) {
      NGUITools.SetActive(_topMid, false);
    } else {
      NGUITools.SetActive(_topMid, true);
      _topMid.GetComponentInChildren<UILabel>().text = s;
      NGUITools.SetActive(_startNowButton, button);
      _inviteButton.SetActive(inviteButton);
    }
  }
  void tapInviteButton(GameObject g) {
    Game.CONTROLLER.modalLauncher.riftInvite();
  }
  //  TACTICAL  //
  public float pointProgress { set {
      _tacticalProgress.value = value;
      string s = Math.Floor((value * 10f)) + "/10";
      _tacticalText.text = s;
    } }
  public void addShipChicklet(GameObject c) {
    // Passing false drops the world position so the chicklet takes the grid's local layout;
    // MarkParentAsChanged then lets NGUI widgets under it find their new panel.
    c.transform.SetParent(_shipGrid.gameObject.transform, false);
    _shipGrid.AddChild(c.transform);
    NGUITools.MarkParentAsChanged(c);
  }
  public void highlightShipChicklet(GameObject c) {
    // One indicator serves the whole grid and is moved onto the chicklet's world position.
    _selectedIndicator.transform.position = c.transform.position;
  }
  public void highlightNoShipChicklet() {
    Destroy(_selectedIndicator);
  }
  //  PLAYERS  //
  public ChickletPlayer addChickletFor(PhotonPlayer p, Color c) {
    // The tray re-lays itself out with afterFill after every single add, not once per batch.
    ChickletPlayer cp = _trayPlayers.addChickletFor(p, c);
    _trayPlayers.afterFill();
    return cp;
  }
  //  GUIDANCE  //
  public void guidance(string s) {
    // Destroying the old TypewriterEffect and adding a new one restarts the reveal animation for
    // the new text; Destroy is deferred to the end of the frame, so both components briefly
    // coexist.
    _guidance.text = s;
    if (_guidance.GetComponent<TypewriterEffect>() != null) {
      Destroy(_guidance.GetComponent<TypewriterEffect>());
    }
    _guidance.gameObject.AddComponent<TypewriterEffect>();
  }

  void tapStartNow() {
    // The null check keeps this from throwing when nothing has subscribed.
    if (TAP_START_NOW != null) {
      TAP_START_NOW(this, new EventArgs());
    }
  }

  public void waveText(string s) {
    _waveText.text = s;
  }

  void tapLeave(GameObject go) {
    // Asks for confirmation first: the yes button switches the controller to the ME context, and
    // the no button's empty delegate performs no action of its own.
    List<ModalGeneralButton> lmgb = new List<ModalGeneralButton>();
    lmgb.Add(new ModalGeneralButton(Stringuistics.get("RiftUI", "yes_button"), delegate {
      Game.CONTROLLER.toContext(Context.CONTEXT_MODE.ME);
    }, "grey"));
    lmgb.Add(new ModalGeneralButton(Stringuistics.get("RiftUI", "no_button"), delegate { }, "orange"));
    Game.CONTROLLER.modalLauncher.general(Stringuistics.get("RiftUI", "leave_battle"), lmgb);
  }

  public void bigMessage(string s) {
    // Sends the message through the shared QuickNotifs channel instead of a label on this screen.
    QuickNotifs.send(s, false);
  }

  public TrayCrew trayCrew { get { return _trayCrew; } }

  //  TRAYS, members  //
  class TrayPlayers : Tray {
    /// <summary>
    /// The class is private to RiftUI, so player chicklets can only be added through
    /// RiftUI.addChickletFor, which also calls afterFill.
    /// </summary>
    public TrayPlayers(GameObject tray, Modal m = null) : base(tray, m) { }
    public ChickletPlayer addChickletFor(PhotonPlayer p, Color c) {
      ChickletPlayer cp = new ChickletPlayer(p, c, this);
      addChicklet(cp);
      return cp;
    }
  }
  //  CHICKLETS  //
  public class ChickletPlayer : Chicklet {
    string _name;
    /// <summary>
    /// Uses the chickletRiftPlayer template. The player's name is copied once at construction, and
    /// both the name label and the kills label are tinted with the given color.
    /// </summary>
    public ChickletPlayer(PhotonPlayer p, Color c, Tray t) : base("chickletRiftPlayer", t) {
      _name = p.name;
      setText("name", p.name);
      first("name").GetComponentInChildren<UILabel>().color = c;
      first("kills").GetComponentInChildren<UILabel>().color = c;
    }
    /// <summary>
    /// Nothing sets the kills text at construction; it changes only through this call.
    /// </summary>
    public void setKillCount(int i) {
      setText("kills", i + "");
    }
    public string name { get { return _name; } }
  }

  //  TRAYS, not members  //
  public class TrayCrew : Tray {
    public TrayCrew(GameObject tray, Modal m = null) : base(tray, m) { }
  }
}


/// <summary>
/// One instance serves one wave number, and _waveId is 1-based because sendWaves indexes the wave
/// list with _waveId - 1.
/// </summary>
public class RiftWaveMaker {
  int _waveId;
  bool _allSent;
  int _waveCount;

  public RiftWaveMaker(int waveId) {
    _waveId = waveId;
  }

  void gotWave(ServerRequest s) {

  }

  /// <summary>
  /// wave_data is a JSON list of waves, and each wave is a list of [user, fleet, optional delay]
  /// entries. Delays add up and default to 2 seconds, so entries with delays none, 5, none fire at
  /// 2, 7 and 9 seconds. Each WaveSender schedules itself in its constructor, so nothing keeps a
  /// reference to it.
  /// </summary>
  public void sendWaves() {
    string wavedata = TypeSelect.select("rift_tiers", Game.CONTROLLER.contextRift.riftSettings.tier).getString("wave_data");
    List<object> lwaves = MiniJSON.Json.Deserialize(wavedata) as List<object>;
    List<object> waves = lwaves[_waveId - 1] as List<object>;
    _waveCount = waves.Count;
    float wait = 0;
    for (int x = 0; x < waves.Count; x++) {
      List<object> l = waves[x] as List<object>;
      int user = Convert.ToInt32(l[0]);
      int fleet = Convert.ToInt32(l[1]);
      wait += l.Count >= 3 ? Convert.ToSingle(l[2]) : 2f;
      new WaveSender(user, fleet, wait, decrementWaveCounter);
    }
  }

  /// <summary>
  /// Each WaveSender calls this once after its send, and allSent turns true when the count set in
  /// sendWaves reaches zero.
  /// </summary>
  void decrementWaveCounter() {
    _waveCount--;
    if (_waveCount == 0) {
      _allSent = true;
    }
  }

  public bool allSent { get { return _allSent; } }

  /// <summary>
  /// Fires one entry. A total delay of exactly 0, which only happens when the first entry's own
  /// delay is 0, sends inline during sendWaves; any other delay goes through the game's delayed
  /// callback.
  /// </summary>
  class WaveSender {
    int _user;
    int _fleet;
    float _delay;
    Action _decrement;
    public WaveSender(int user, int fleet, float delay, Action decrement) {
      _user = user;
      _fleet = fleet;
      _delay = delay;
      _decrement = decrement;
      if (_delay == 0) {
        sendWave();
      } else {
        Game.SINGLETON.DelayedCallback(sendWave, delay);
      }
    }
    void sendWave() {
      // Every client sets the entry's user to team 1 and decrements the counter, but only the
      // master client spawns. The ships and capital ships of one entry share one random spawn
      // point.
      User u = Game.MODEL.get(_user + "", "user") as User;
      Game.CONTROLLER.context.getModule<PlayerManager>().GetPlayer(u).team = 1;
      if (PhotonNetwork.isMasterClient) {
        Vector3 v = Helpers.randomSpawnPoint(1f);
        sendShips(u, _fleet, v);
        sendCapShips(u, _fleet, v);
      }
      _decrement.Invoke();
    }
    void sendShips(User u, int fleet, Vector3 v) {
      // Each ship row of the user whose fleet column equals the entry's fleet becomes one rift
      // ship group at the spawn point.
      ParadigmRowSet shipGroups = u["ships"].where("fleet", fleet, "=");
      foreach (ParadigmRow r in shipGroups) {
        Game.CONTROLLER.context.getModule<RiftItemFactory>().createShipGroupRift(r, v, 1);
      }
    }
    void sendCapShips(User u, int fleet, Vector3 v) {
      // Each join row for the fleet names a capital ship by id, which is looked up in the user's
      // capital_ships and passed to the factory together with the fleet's own row.
      ParadigmRowSet capShipGroups = u["capital_ship_joins"].where("fleet", fleet, "=");
      ParadigmRowSet capShips = u["capital_ships"];
      ParadigmRow fleetRow = u["fleets"][fleet];
      foreach (ParadigmRow r in capShipGroups) {
        ParadigmRow capShip = capShips[r.getInt("capital_ship")];
        Game.CONTROLLER.context.getModule<RiftItemFactory>().createCapShipRift(capShip, fleetRow, v, 1);
      }
    }
  }
}
