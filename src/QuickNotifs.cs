/*
 * Shows short toast notifications one at a time through a static queue. send appends a notice and
 * tries to start the next; the shared _BUSY flag holds later notices until the playing one's
 * cleanUp calls done, which clears the flag and starts the next.
 */
using System.Collections.Generic;
using UnityEngine;
using System;
public class QuickNotifs {

  private static List<QuickNotif> _NOTICES = new List<QuickNotif>();
  private static bool _BUSY = false;

  public QuickNotifs ()
  {
    
  }

  public static void send ( string s, bool pullRight = false )
  {
    _NOTICES.Add( new QuickNotif( s, pullRight ) );
    doNext();
  }

  private static void doNext()
  {
    // While a notice is showing, new ones only wait in the list; done restarts the chain.
    if ( _BUSY ) return;
    if ( _NOTICES.Count > 0 )
    {
      _BUSY = true;
      QuickNotif qn = _NOTICES[0];
      _NOTICES.RemoveAt(0);
      qn.play(done);
    }
  }

  private static void done()
  {
    _BUSY = false;
    doNext();
  }

  private class QuickNotif
  {
    private string _s;
    private bool _pullRight;
    private Action _callback;
    private GameObject _g;

    public QuickNotif ( string s, bool pullRight )
    {
      _s = s;
      _pullRight = pullRight;
    }

    public void play(Action callback)
    {
      _callback = callback;

      _g = Helpers.create("ui/shared/sharedQuickNotif");
      _g.GetComponentInChildren<UILabel>().text = _s;

      // Anchors the toast to the UI camera at 250 from the bottom, and at 250 from the left or
      // 2800 when pullRight is set.
      Transform camera = GameObject.Find("UI Root").transform.Find("Camera");

      UIWidget w = _g.GetComponent<UIWidget>();
      w.bottomAnchor.target = camera;
      w.bottomAnchor.relative = 0.0f;
      w.bottomAnchor.absolute = 250;

      w.leftAnchor.target = camera;
      w.leftAnchor.relative = 0.0f;
      if ( !_pullRight )
        w.leftAnchor.absolute = 250;
      else
        w.leftAnchor.absolute = 2800;

      // The toast lives 1.5 seconds; cleanUp destroys it and then hands control back to the queue.
      Game.SINGLETON.DelayedCallback( cleanUp, 1.5f );
      SoundPlayer.PlaySound( "ding" );
      NGUITools.BringForward( _g );
    }

    private void cleanUp()
    {
      NGUITools.Destroy(_g);
      _g = null;
      _s = null;
      _callback();
      _callback = null;
    }
  }
}
