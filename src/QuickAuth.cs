/*
 * Authenticates the device by sending the auth endpoint an MD5 of two salted MD5 hashes of its
 * unique identifier, then stores the returned user id and key in Config and invokes the caller's
 * callback.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class QuickAuth
{
    private Action _callback;

    public QuickAuth (Action callback)
    {
      _callback = callback;

      string device = SystemInfo.deviceUniqueIdentifier;
      string hash = Helpers.MD5( Helpers.MD5( device + "SALT_PLACEHOLDER_1" ) + Helpers.MD5( device + "SALT_PLACEHOLDER_2" ) );

      new ServerRequest(
        "",
        localCallback,
        new Dictionary<string, string> { { "hash", hash } },
        Config.AUTH_ENDPOINT,
        false,
        true
      );
    }

    private void localCallback( ServerRequest r )
    {
      Config.USER_ID = r.parsed["u"] as string;
      Config.AUTH = r.parsed["k"] as string;
      _callback();
    }
}
