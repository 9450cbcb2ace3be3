/*
 * Shows dropped items that did not fit the inventory, animates them, and lets the player either
 * buy slots or discard the drops. Buying calls the optional callback and closes; discarding
 * removes every drop from the item tracker and closes.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class ModalInventoryFull : Modal
{
    Tray _tray;
    bool _firstFill = true;

    List<ItemDropInfo> _drops;
    Action _boughtCallback;

    public ModalInventoryFull(List<ItemDropInfo> drops, Action boughtSlotsCallback = null)
    {
        _boughtCallback = boughtSlotsCallback;

        _drops = drops;
        createVisual();
        _tray = new Tray((GameObject)_visual.transform.Find("sharedTrayH").gameObject, this);
        fill();
    }

    void fill()
    {
        // Button handlers are added only on the first fill so repeated fills do not stack
        // duplicate taps.
        if (_firstFill)
        {
            ((UIButton)_visual.transform.Find("shopButton/button").GetComponent(typeof(UIButton))).onClick.Add(new EventDelegate(tapBuySlots));
            ((UIButton)_visual.transform.Find("backButton/button").GetComponent(typeof(UIButton))).onClick.Add(new EventDelegate(tapDiscard));
        }
        for (int i = 0; i < _drops.Count; i++)
        {
            _tray.addChicklet(new ChickletSummaryItem(_tray, _drops[i]));
        }
        // Animation starts on every chicklet in the tray, not only those just added.
        for (int i = 0; i < _tray.count; i++)
        {
            (_tray.getChicklet(i) as ChickletSummaryItem).startAnimation();
        }

        _firstFill = false;
    }

    public override void close()
    {
        base.close();
    }

    void tapBuySlots()
    {
        // ResolveSlots takes the items to add: the surplus drops plus the open slots they
        // overflow. If resolving fails it falls back to discarding.
        ResolveSlots r = new ResolveSlots(_drops.Count + Game.ME.itemSlotsOpen, boughtSlots, tapDiscard);
    }

    void tapDiscard()
    {
        // Each drop is removed from the item tracker before the popup closes; this method is also
        // passed to ResolveSlots.
        for (int i = 0; i < _drops.Count; i++)
        {
            Game.CONTROLLER.context.getModule<Droppables>().itemTracker.removeItem(_drops[i]);
        }
        close();
    }

    void boughtSlots()
    {
        if (_boughtCallback != null)
        {
            _boughtCallback();
        }
        close();
    }
}
