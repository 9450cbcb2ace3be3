/*
 * Tracks a production module's collectable output as a small state machine and shows or hides its
 * floating resource icon. Every second, tick checks whether the condition behind the current state
 * still holds; if not, it calls toUnknown. toUnknown picks construction, recently collected,
 * storage full, pending or not pending from the module row and the server clock. collect plays
 * feedback, hides the icon and asks the server to collect, and the reply returns the machine to
 * unknown. dispose stops the ticking and removes the icon.
 */
using UnityEngine;
using System;
 
public class ResourceProduction {

  private enum STATE { UNKOWN, CONSTRUCTION, PENDING, STORAGE_FULL, NOT_PENDING, RECENT, COLLECTING, DISPOSED }
  private STATE _state = STATE.UNKOWN;
  private bool _storageCurrency = false;
  private int _produces = 0;

  private GameObject _indicator;
  private BaseModule _module;

  public ResourceProduction ( BaseModule module )
  {
    _module = module;
    _produces = Convert.ToInt32(module.row.type()["produces"]);
    // Whether some module type stores this currency; only then can storage count as full.
    _storageCurrency = !(TypeSelect.select("modules").where( "stores", _produces, "=" ).first() == null);
    toUnknown();
    // Starts the once-per-second loop, which ends once the state is DISPOSED.
    tick();
  }

  public bool ready()
  {
    return (_state == STATE.PENDING || _state == STATE.STORAGE_FULL);
  }

  public bool iconVisible()
  {
    return _state == STATE.PENDING || _state == STATE.STORAGE_FULL;
  }

  public void dispose()
  {
    toDisposed();
  }

  public void collect()
  {
    toCollecting();
  }

  private void collectionComplete(ServerRequest s)
  {
    toUnknown();
  }

  private void tick()
  {
    if(_state == STATE.DISPOSED) { return; }
    // Rescheduled before the checks, so the loop continues whatever state results. COLLECTING has
    // no exit check here; collectionComplete moves it on.
    Helpers.Socket.DelayedCallback( tick, 1.0f );
    if(_state == STATE.CONSTRUCTION && !construction)  { toUnknown(); }
    if(_state == STATE.NOT_PENDING  && currencyPendingAmount > 0) { toUnknown(); }
    if(_state == STATE.STORAGE_FULL && !storageFull)  { toUnknown(); }
    if(_state == STATE.PENDING      && currencyPendingAmount == 0)  { toUnknown(); }
    if(_state == STATE.RECENT       && !recent() )  { toUnknown(); }
  }
  private bool recent()
  {
    // Collected within the last 30 seconds of server time.
    return _module.row.getInt("last_collect") > ServerTime.get() - 30;
  }

  private void toUnknown()
  {
    // Priority order: construction, then a recent collection, then any stored or pending currency,
    // split by whether storage is full.
    if(construction) 
    {
      toConstruction();
    }
    else if(recent())
    {
      toRecent();
    }
    else if(currencyStored || currencyPending) 
    {
      if(_storageCurrency && storageFull)
      { 
        toStorageFull();
      }
      else
      {
        toPending();
      }
    }
    else 
    {
      toNotPending();
    }
  }

  private void toConstruction()
  {
    _state = STATE.CONSTRUCTION;
  }
  private void toRecent()
  {
    destroyIndicator();
    _state = STATE.RECENT;
  }
  private void toPending()
  {
    setIndicator(pendingPrefab);
    _state = STATE.PENDING;
  }
  private void toStorageFull()
  {
    setIndicator(fullPrefab);
    _state = STATE.STORAGE_FULL;
  }
  private void toNotPending()
  {
    destroyIndicator();
    _state = STATE.NOT_PENDING;
  }
  private void toCollecting()
  {
    if(_state != STATE.COLLECTING)
    {
      // When storage is full nothing is sent to the server; the player gets a notice and the state
      // is re-derived.
      if(_storageCurrency && storageFull)
      {
        SoundPlayer.PlaySound( "resourceCollectFull" );
        oneUpText(Stringuistics.get("ResourceProduction", "storage_full"));
        toUnknown();
      }
      else
      {
        SoundPlayer.PlaySound( "resourceCollect" );
        oneUpText( "+" + currencyPendingAmount + " " + TypeSelect.select("currencies", _module.row.type()["produces"])["name"]);
        // Set before the server call, so repeated collect calls while waiting for the reply are
        // ignored.
        _state = STATE.COLLECTING;
        destroyIndicator();
        if (Convert.ToInt32(_module.row.type()["produces"]) == 2)
          MissionEventTracker.EventOccured("collectCarbon", 1);

        Game.CONTROLLER.server.ModuleCollect(
          _module.row, 
          collectionComplete
        );
      }
    }
  }
  private void toDisposed()
  {
    _state = STATE.DISPOSED;
    destroyIndicator();
  }

  private void oneUpText( string s )
  {
    Game.CONTROLLER.context.getModule<ItemFactory>().createOneUpText( 
      _module.gameObject, s, Color.white );
  }

  private string fullPrefab
  {
    get
    {
      return "full";
    }
  }

  private string pendingPrefab
  {
    get
    {
      // Currency ids 2 to 6 pick the icon; any other id falls back to carbon.
      if (_produces == 2)
        return "carbon";
      else if (_produces == 3)
        return "matterCold";
      else if (_produces == 4)
        return "matterDark";
      else if (_produces == 5)
        return "matterOmega";
      else if (_produces == 6)
        return "matterPrime";

      return "carbon";
    }
  }

  private void setIndicator(String prefabName)
  {
    destroyIndicator();
    if(_module != null && _module.transform != null)
    {
      _indicator = ResourceIndicator.CreateResourceIndicator(prefabName, _module.gameObject);
    }
  }

  private void destroyIndicator()
  {
    // Unity's overloaded bool check treats a destroyed object as false.
    if(_indicator)
    {
      GameObject.Destroy(_indicator);
    }
  }

  private bool construction  { get { return Convert.ToInt32(_module.row["cons_start"]) > 0; }}
  private bool currencyStored { get { return Convert.ToInt32(_module.row["currency_stored"]) > 0; }}

  private int currencyPendingAmount
  {
    get
    {
      // Capacity at the module's upgrade level, which caps the result.
      int max = Mathf.FloorToInt(Functions.run(_module.row.type().getString("impact2_func"),_module.row.getInt("upgrade")));

      int resource = _module.row.type().getInt("produces");
      float musieMod =  (_module.row.rowSet.paradigmObject as User).vipResourceBonusMultipler(resource);

      int elapsed = ServerTime.get() - Convert.ToInt32(_module.row["last_sync"]);
      float perFunc = Functions.run(_module.row.type()["impact1_func"],_module.row["upgrade"]);
      float perSecond = perFunc/3600; // hours to seconds

      // Example: 3600 per hour is 1 per second. With 50 seconds since last_sync and a 1.5 VIP
      // multiplier that gives 75, plus 4 stored makes 79, capped by max.
      int pending = System.Math.Min(max, (int)System.Math.Floor(elapsed * perSecond * musieMod) + Mathf.FloorToInt(_module.row.getFloat("currency_stored")));

      return pending;
    }
  }

  private bool currencyPending
  {
    get
    {
      int elapsed = ServerTime.get() - Convert.ToInt32(_module.row["last_sync"]);
      float perFunc = Functions.run(_module.row.type()["impact1_func"],_module.row["upgrade"]);
      float perSecond = perFunc/3600; // hours to seconds
      // Seconds needed for one unit. Example: 1800 per hour is 0.5 per second, so 2 seconds are
      // needed.
      float bare = Mathf.Ceil(1/perSecond); // bare minimum for 1 resource
      return elapsed >= bare;
    }
  }

  private bool storageFull
  {
    get{ 
      // Full when the player's amount of this currency is at or above their storage for it.
      if(_storageCurrency)return Game.ME.currencyStorage(_produces) <= Game.ME.currency(_produces); 
      return false; 
    }
  }
}
