/*
 * Shows a temporary UI toast whose number counts from a start value to an end value, for fleet
 * power, base power or an item gain. Each constructor records the values and immediately calls
 * doIt. doIt plays a sound, attaches the prefab under the UI Root, fills in the title or item
 * icon, and starts a HOTween tween on the public power field. The tween refreshes the label on
 * each update and, when done, schedules a closing sound and the optional callback.
 */
using Holoville.HOTween;
using Holoville.HOTween.Core;
using System;
using System.Collections.Generic;
using UnityEngine;

public class PowerUpIndicator
{
    public enum Mode
    {
        FleetPower,
        BasePower,
        Item
    };

    /// <summary>
    /// Counts every indicator ever built and is used to stack each new panel's depth above the
    /// earlier ones.
    /// </summary>
    static int numberOfIndicators = 0;

    GameObject _gameObject;
    UILabel _power;
    Mode _mode;
    Dictionary<string, object> _item;
    int _startPower;
    int _endPower;
    Action _callback;
    public int power;

    public PowerUpIndicator(Dictionary<string, object> item, Mode mode, Action callback)
    {
        this._mode = mode;
        this._item = item;
        this._callback = callback;
        // if the item has an amount, use it
        int amountToTween = 1;
        // Item amount, defaulting to 1. Start and end are equal, so the number does not change
        // during the tween.
        if (item.ContainsKey("amount"))
        {
            amountToTween = Convert.ToInt32(item["amount"]);
        }
        this._startPower = amountToTween;
        this._endPower = amountToTween;
        PowerUpIndicator.numberOfIndicators++;
        doIt();
    }

    public PowerUpIndicator(Dictionary<string, object> item, Mode mode, Action callback, int amount)
    {
        this._mode = mode;
        this._item = item;
        this._callback = callback;
        this._startPower = amount;
        this._endPower = amount;
        PowerUpIndicator.numberOfIndicators++;
        doIt();
    }

    public PowerUpIndicator(int startPower, int endPower, Mode mode = Mode.FleetPower)
    {
        this._mode = mode;
        this._startPower = startPower;
        this._endPower = endPower;
        PowerUpIndicator.numberOfIndicators++;
        doIt();
    }

    private void doIt()
    {
        playSound();

        string name = "sharedPowerUp";
        if (_mode == Mode.Item) { name = "sharedItemToast"; }

        GameObject resource = Helpers.resourceLoad("ui/shared/" + name);
        GameObject aUiRoot = GameObject.Find("UI Root");
        _gameObject = NGUITools.AddChild(aUiRoot, resource);
        _power = _gameObject.transform.Find("background").Find("body").GetComponentInChildren<UILabel>();
        // The third indicator gets depth 100300, so it draws over the first two.
        _gameObject.GetComponent<UIPanel>().depth = 100000 + numberOfIndicators * 100;

        if (_mode == Mode.BasePower)
        {
            _gameObject.transform.Find("background").Find("title").GetComponentInChildren<UILabel>().text = Stringuistics.get("PowerUpIndicator", "base_power_up");
        }

        if (_mode == Mode.Item)
        {
            // A Dropper with an empty list holds just this item, so its atlasAndSprite describes
            // that item.
            Dropper d = new Dropper("[]");

            //set item type and subtype to the same
            if (!_item.ContainsKey("subtype"))
            {
                // Writes into the caller's dictionary, so the default subtype stays on the item
                // that was passed in.
                _item["subtype"] = _item["typeid"];
            }
            d.list.Add(_item);

            UISprite animBg = _gameObject.transform.Find("background").Find("animBg").GetComponent<UISprite>();
            object[] atlasAndSprite = d.atlasAndSprite;
            animBg.atlas = atlasAndSprite[0] as UIAtlas;
            animBg.spriteName = atlasAndSprite[1] as string;
        }

        if (_mode == Mode.Item)
        {
            _power.text = "x" + _startPower.ToString();
        }
        else
        {
            _power.text = _startPower.ToString();   // don't use string.format on this, it produces inexplicably bad results.
        }
        power = _startPower;

        TweenParms parms = new TweenParms();
        // HOTween finds the field by its name, so power must stay public and keep this name.
        parms.Prop("power", _endPower);
        parms.OnUpdate(update);
        // After a 0.25 second delay the count runs for one second.
        parms.Delay(.25f);
        parms.OnComplete(close);

        // HOTween animation
        HOTween.To(this, 1.0f, parms).Play();

    }

    private void playSound()
    {
        // Only FleetPower uses the fleet sound; BasePower and Item both play basePowerUp.
        SoundPlayer.PlaySound(_mode == Mode.FleetPower ? "fleetPowerUp" : "basePowerUp");
    }

    private void close()
    {
        Helpers.Socket.DelayedCallback(() =>
        {
            SoundPlayer.PlaySound("fleetPowerDown");
        }, .5f);

        if (_callback != null)
        {
            // The callback runs 0.25 seconds after the tween finishes, and the power-down sound
            // follows at 0.5 seconds.
            Game.SINGLETON.DelayedCallback(_callback, .25f);
        }
    }

    private void update()
    {
        if (_mode == Mode.Item)
        {
            _power.text = "x" + power.ToString();
        }
        else
        {
            _power.text = power.ToString();     // don't use strings.format on this! it has bizarre results!
        }
    }
}
