// Stand-in for the OneSignal push SDK: IdsAvailable hands out a stable player id and no push token; a push that the
// push service hands over (Deliver) goes to the game's notification callback, the game running.
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;
using UnityEngine;

public class OneSignal
{
    public enum LOG_LEVEL { NONE, FATAL, ERROR, WARN, INFO, DEBUG, VERBOSE }
    public delegate void IdsAvailableCallback(string playerID, string pushToken);
    public delegate void NotificationReceived(string message, Dictionary<string, object> additionalData, bool isActive);

    public class UnityBuilder
    {
        public UnityBuilder HandleNotificationReceived(NotificationReceived callback)
        {
            s_Received = callback;
            return this;
        }

        public void EndInit() { }
    }

    static NotificationReceived s_Received;

    public static void Deliver(string message, Dictionary<string, object> additionalData) => s_Received?.Invoke(message, additionalData, true);

    public static UnityBuilder StartInit(string appID, string googleProjectNumber = null) => new UnityBuilder();
    public static void SetLogLevel(LOG_LEVEL logLevel, LOG_LEVEL visualLevel) { }
    public static void IdsAvailable(IdsAvailableCallback callback) =>
        callback(new Guid(MD5.HashData(Encoding.UTF8.GetBytes("onesignal" + SystemInfo.deviceUniqueIdentifier))).ToString(), null);
}
