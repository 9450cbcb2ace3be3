using UnityEngine;

/// <summary>
/// A warning marker at a spot of the battle, such as a pylon under attack, shown for a few seconds; renew keeps it up
/// for as long again. Once it is gone it is disposed.
/// </summary>
public class UIDimensionalAlert
{
    private const float SHOW_TIME = 3f;

    private GameObject _visual;
    private TickingTimer _timer;
    private bool _disposed;

    public UIDimensionalAlert(Vector3 position)
    {
        _visual = Helpers.create("etc/dimensionalAlert");
        _visual.transform.localPosition = position;
        renew();
    }

    public bool disposed
    {
        get { return _disposed; }
    }

    public void renew()
    {
        if (_timer != null)
        {
            _timer.dispose();
        }
        _timer = new TickingTimer(SHOW_TIME, 1, dispose);
    }

    private void dispose()
    {
        _disposed = true;
        Object.Destroy(_visual);
    }
}
