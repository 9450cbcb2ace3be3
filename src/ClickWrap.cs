/*
 * Binds a callback to a fixed argument, so that a handler receiving a GameObject can call it and
 * ignore the object.
 */
using System;

public class ClickWrap<T>
{
    public Action<T> callback;
    public T param;

    public ClickWrap(Action<T> callback, T param)
    {
        this.callback = callback;
        this.param = param;
    }

    public void run(UnityEngine.GameObject g)
    {
        callback(param);
    }
}
