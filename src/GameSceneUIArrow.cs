using UnityEngine;

/// <summary>
/// An arrow over the scene object that holds this component, bobbing above it and pointing down at it; it goes with
/// the component.
/// </summary>
public class GameSceneUIArrow : MonoBehaviour
{
    private const float HEIGHT = 60f;
    private const float BOB = 10f;

    private GameObject _arrow;

    void Start()
    {
        _arrow = Helpers.create("etc/sceneArrow");
        _arrow.transform.SetParent(transform, false);
        _arrow.transform.localPosition = new Vector3(0f, HEIGHT, 0f);
        TweenPosition bob = TweenPosition.Begin(_arrow, 0.5f, new Vector3(0f, HEIGHT + BOB, 0f));
        bob.style = UITweener.Style.PingPong;
    }

    void OnDestroy()
    {
        if (_arrow != null)
        {
            Destroy(_arrow);
        }
    }
}
