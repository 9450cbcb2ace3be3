using System.Collections.Generic;

/// <summary>
/// Hands the push notifications that arrive while the game runs to the player's processPush, one after another.
/// </summary>
public static class PushListener
{
    private static readonly Queue<Dictionary<string, object>> _waiting = new Queue<Dictionary<string, object>>();
    private static bool _busy;

    public static void start()
    {
        PublishingEngineKeyTracker.OnOneSignalNotification += received;
    }

    private static void received(string message, Dictionary<string, object> additionalData, bool isActive)
    {
        _waiting.Enqueue(additionalData ?? new Dictionary<string, object>());
        next();
    }

    private static void next()
    {
        if (_busy || _waiting.Count == 0)
        {
            return;
        }
        _busy = true;
        Game.ME.processPush(_waiting.Dequeue(), delegate
        {
            _busy = false;
            next();
        });
    }
}
