using UnityEngine;

/// <summary>
/// The black cover over the whole screen while one context gives way to the next: fadeOut puts it up at once, fadeIn
/// fades it away.
/// </summary>
public static class FadeOutTransition
{
    private const float FADE_IN_TIME = 0.5f;

    private static GameObject _cover;

    public static void fadeOut()
    {
        if (_cover == null)
        {
            GameObject root = GameObject.Find("UI Root");
            _cover = NGUITools.AddChild(root, Helpers.resourceLoad("etc/fadeOutTransition"));
            Transform cam = root.transform.Find("Camera");
            UISprite sprite = _cover.GetComponent<UISprite>();
            sprite.color = Color.black;
            sprite.leftAnchor.target = cam;
            sprite.rightAnchor.target = cam;
            sprite.rightAnchor.relative = 1;
            sprite.bottomAnchor.target = cam;
            sprite.topAnchor.target = cam;
            sprite.topAnchor.relative = 1;
        }
        _cover.SetActive(true);
        NGUITools.BringForward(_cover);
        TweenAlpha.Begin(_cover, 0f, 1f);
    }

    public static void fadeIn()
    {
        if (_cover != null)
        {
            EventDelegate.Add(TweenAlpha.Begin(_cover, FADE_IN_TIME, 0f).onFinished, hide);
        }
    }

    private static void hide()
    {
        _cover.SetActive(false);
    }
}
