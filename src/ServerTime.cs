using System;

/// <summary>
/// The server's clock in unix seconds: this machine's clock corrected by the offset of the last time the server sent.
/// </summary>
public static class ServerTime
{
    private static long _offset;

    private static long local
    {
        get { return DateTimeOffset.UtcNow.ToUnixTimeSeconds(); }
    }

    public static int get()
    {
        return (int)(local + _offset);
    }

    /// <summary>
    /// Takes the server's time from a reply.
    /// </summary>
    public static void set(long serverTime)
    {
        _offset = serverTime - local;
    }
}
