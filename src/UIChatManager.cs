using System;
using UnityEngine;

/// <summary>
/// The badge on the alliance chat button: lit while the alliance has a post newer than the player's last read of the
/// chat (their last_chat).
/// </summary>
public class UIChatManager
{
    private UISprite _dot;
    private Alliance _alliance;

    public UIChatManager(GameObject discussion)
    {
        _dot = discussion.transform.Find("sharedCounter").GetComponent<UISprite>();
        _alliance = Game.ME.alliance;
        Game.ME["users"].UPDATE += update;
        if (_alliance != null)
        {
            _alliance["alliances"].UPDATE += update;
        }
        update();
    }

    private void update(object sender = null, ParadigmEventArgs e = null)
    {
        bool unread = _alliance != null && Convert.ToInt32(_alliance.val("last_chat")) > Convert.ToInt32(Game.ME.val("last_chat"));
        _dot.alpha = unread ? 1 : 0;
    }

    public void dispose()
    {
        Game.ME["users"].UPDATE -= update;
        if (_alliance != null)
        {
            _alliance["alliances"].UPDATE -= update;
        }
    }
}
