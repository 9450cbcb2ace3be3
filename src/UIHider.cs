/*
 * Hides the fleet hub chat widget and watches for the fleet UI, retrying every 0.1 seconds until
 * each is found. Each search has its own timer, created only when the first attempt fails and no
 * timer is running, and disposed by the search that succeeds. showFleetHubUi stops the chat search
 * and makes the chat fully visible again.
 */
using UnityEngine;

public class UIHider
{
    private TickingTimer _uiFindTimer;
    private TickingTimer _chatFindTimer;
    public UIHider()
    {

    }

    public void hideFleetHubUi()
    {
        bool uiRemoved = findAndHideUi();
        bool chatRemoved = findAndHideChat();

        if(!uiRemoved && _uiFindTimer == null)
        {
            _uiFindTimer = new TickingTimer(.1f, 0, null, () => { findAndHideUi(); });
        }
        if (!chatRemoved && _chatFindTimer == null)
        {
            _chatFindTimer = new TickingTimer(.1f, 0, null, () => { findAndHideChat(); });
        }
    }

    public void showFleetHubUi()
    {
        if (_chatFindTimer != null)
        {
            _chatFindTimer.dispose();
            _chatFindTimer = null;
        }
        // Does nothing if the chat widget is not present.
        GameObject chat = GameObject.Find("sharedChatWidget(Clone)");
        if (chat != null)
        {
            chat.GetComponent<UIPanel>().alpha = 1f;
        }
    }

    private bool findAndHideUi()
    {
        // Only checks that the topLeft object exists and stops its timer; it changes no alpha.
        if (GameObject.Find("topLeft") != null)
        {
            if (_uiFindTimer != null)
            {
                _uiFindTimer.dispose();
                _uiFindTimer = null;
            }
            return true;
        }
        return false;
    }

    private bool findAndHideChat()
    {
        if (GameObject.Find("sharedChatWidget(Clone)") != null)
        {
            // Hidden by alpha 0, so the widget stays in the scene and showFleetHubUi can restore
            // it.
            GameObject.Find("sharedChatWidget(Clone)").GetComponent<UIPanel>().alpha = 0f;
            if (_chatFindTimer != null)
            {
                _chatFindTimer.dispose();
                _chatFindTimer = null;
            }
            return true;
        }
        return false;
    }
}
