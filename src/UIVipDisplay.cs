/*
 * Keeps the VIP widget current: the level label, the remaining time, a count badge, and button
 * sprites chosen from the VIP level's rarity tier. A one-second timer calls update, which also
 * runs at construction and again one frame later. getCount and counterExtendVIP are static, so the
 * badge count can be worked out without an instance. Tapping the background opens the VIP modal,
 * and dispose stops the timer.
 */
using UnityEngine;
using System;
using Holoville.HOTween;

public class UIVipDisplay
{
    private GameObject _vipDisplay;
    private TickingTimer _timer;
    private UILabel _vipLevel;
    private UILabel _vipTime;
    private UIWidget _vipDot;
    private UILabel _vipDotValue;
    private UISprite _icon;
    private UIButton _button;

    public UIVipDisplay(GameObject vipDisplay)
    {
        _vipDisplay = vipDisplay;
        _timer = new TickingTimer(1f, 0, null, update);
        var b = vipDisplay.transform.Find("background");
        _vipLevel = b.Find("vipLevel").GetComponentInChildren<UILabel>();
        _vipTime = b.Find("vipTime").GetComponentInChildren<UILabel>();
        _vipDotValue = b.Find("sharedCounter").GetComponentInChildren<UILabel>();
        _vipDot = b.Find("sharedCounter").GetComponentInChildren<UIWidget>();
        _icon = b.GetComponent<UISprite>();
        _button = b.GetComponent<UIButton>();
        UIEventListener.Get(b.gameObject).onClick += tapMe;
        update();
        Game.SINGLETON.WaitOneFrame(update);
    }

    public static int getCount(int timeLeft)
    {
        int count = 0;
        // Adds one for a nonzero balance of currency 57 and one when counterExtendVIP is true.
        // While VIP time remains, it also adds the number of reward tiers that ModalVip reports.
        if (Game.ME.currency(57) > 0)
        {
            count++;
        }
        if (counterExtendVIP)
        {
            count++;
        }
        if (Game.ME.vipTimeLeft > 0)
        {
            count += ModalVip.rewardTiersAvailable;
        }

        return count;
    }

    public static bool counterExtendVIP
    {
        get
        {
            // Only once VIP has expired (vip_until at or before now), returns true as soon as the
            // player holds any currency named by a vip_extends row.
            int duration = Convert.ToInt32(Game.ME.val("vip_until")) - ServerTime.get();
            if (duration <= 0)
            {
                foreach (var t in TypeSelect.select("vip_extends"))
                {
                    if (Game.ME.currency(t.getInt("currency")) > 0)
                    {
                        return true;
                    }
                }
            }
            return false;
        }
    }

    void tapMe(GameObject g)
    {
        Game.CONTROLLER.modalLauncher.vip();
    }

    void update()
    {
        _vipLevel.text = "" + Game.ME.vip;
        int duration = Convert.ToInt32(Game.ME.val("vip_until")) - ServerTime.get();
        // With vip_until 5000 and server time 4000, 1000 seconds are formatted; zero or less shows
        // the not_active string.
        _vipTime.text = duration <= 0 ? Stringuistics.get("UIVipDisplay", "not_active") : Helpers.TimeToHuman(duration, 2, false, true);
        // Update dot
        int count = getCount(duration);
        if (count <= 0)
        {
            _vipDot.alpha = 0;
        }
        else
        {
            _vipDot.alpha = 1;
            _vipDotValue.text = "" + count;
        }

        // Update button sprites
        var tier = TypeSelect.select("rarities", TypeSelect.select("vips", Game.ME.vip).getInt("rarity")).getString("tier", false);
        // The sprite name comes from the current VIP level's row, through its rarity id, to the
        // tier string of the rarities row. It is applied to the icon and to all three button
        // states, so the button looks the same when hovered or pressed.
        _icon.spriteName = tier;
        _button.normalSprite = tier;
        _button.hoverSprite = tier;
        _button.pressedSprite = tier;
    }

    public void dispose()
    {
        _timer.dispose();
        _timer = null;
    }
}
