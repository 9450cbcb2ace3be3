using System;
using System.Collections.Generic;
using MiniJSON;
using UnityEngine;

/// <summary>
/// The object that the web page's script messages (SendMessage('PublishingReceiver', name, json)): each message is
/// handed, as a dictionary, to the listener that the waiting login or payment has set.
/// </summary>
public class PublishingReceiver : MonoBehaviour
{
    public static Action<Dictionary<string, object>> GooglePlayWebReadyListener;
    public static Action<Dictionary<string, object>> KongregateLoginListener;
    public static Action<Dictionary<string, object>> KongregatePaymentListener;

    public void GooglePlayWebReady(string json)
    {
        pass(GooglePlayWebReadyListener, json);
    }

    public void KongregateLogin(string json)
    {
        pass(KongregateLoginListener, json);
    }

    public void KongregatePayment(string json)
    {
        pass(KongregatePaymentListener, json);
    }

    private void pass(Action<Dictionary<string, object>> listener, string json)
    {
        if (listener != null)
        {
            listener(Json.Deserialize(json) as Dictionary<string, object>);
        }
    }
}
