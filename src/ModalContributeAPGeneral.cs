/*
 * A modal for choosing how much of a currency to contribute and sending that amount to the server.
 * The constructor records the target, the step size, an optional balance cap and an optional
 * maximum, builds the visual, and calls fill. fill caches the labels, wires the contribute,
 * cancel, plus and minus controls, sets the currency through determineTargetType, and draws the
 * starting values. Plus and minus change _currentAmount by the increment once on press, then
 * repeatedly through PressAndHold until release. Contributing either asks ResolveCurrency to cover
 * a shortfall and retries, or sends the amount to the chosen endpoint and closes, passing the
 * reply to the optional callback.
 */
using System;
using UnityEngine;

public class ModalContributeAPGeneral : Modal
{
    public enum TargetType
    {
        APForge,
        OperationContribute,
    }

    private TargetType _targetType;
    private System.Action<ServerRequest> _callback;
    private int _index;
    /// <summary>
    /// Currency type id; it starts at 1, but determineTargetType sets it to 25 for both targets.
    /// </summary>
    private int _currency = 1;
    private int _currentAmount;
    private int _increment = 1;
    /// <summary>
    /// Snapshot of the player's balance taken in determineTargetType; unlike the have label, it is
    /// not refreshed.
    /// </summary>
    private int _totalCurrency;
    private bool _capped;
    /// <summary>
    /// Set only when a positive maxValue is passed; a maxValue of 0 means there is no maximum.
    /// </summary>
    private bool _isMaxed;
    private int _maxValue;
    /// <summary>
    /// Makes fill's setup run only once, so the handlers are not added twice if fill is called
    /// again.
    /// </summary>
    private bool _firstFill = true;
    private PressAndHold _pressAndHold;
    private GameObject _contributePlusButton;
    private GameObject _contributeButton;
    private UILabel _textModalCurrency;
    private UILabel _iconTextCost;
    private UILabel _textModalCost;
    private UILabel _iconTextHave;
    private UILabel _textModalHave;
    private UILabel _textModalTitle;
    private UILabel _textLevel;

    public ModalContributeAPGeneral(int index, int increment, TargetType target, int maxValue = 0, bool capped = false, System.Action<ServerRequest> callback = null) : base()
    {
        _targetType = target;
        _callback = callback;
        _increment = increment;
        _index = index;
        _capped = capped;

        if (maxValue > 0)
        {
            _isMaxed = true;
            _maxValue = maxValue;
        }

        createVisual();
        fill();
    }

    private void fill()
    {
        if (_firstFill == true)
        {
            _textModalCurrency = first("textModalCurrency").GetComponent<UILabel>();
            _iconTextCost = first("iconTextCost").GetComponent<UILabel>();
            _textModalCost = first("textModalCost").GetComponent<UILabel>();
            _iconTextHave = first("iconTextHave").GetComponent<UILabel>();
            _textModalHave = first("textModalHave").GetComponent<UILabel>();
            _textModalTitle = first("textModalTitle").GetComponent<UILabel>();
            _textLevel = first("textMessage").GetComponent<UILabel>();


            _contributePlusButton = first("contributePlus");
            // The enabled state is toggled on the first child of contributeButton, which carries
            // the UIButton.
            _contributeButton = first("contributeButton").transform.GetChild(0).gameObject;

            setButton(tapContributeButton, null, "contributeButton");
            setButton(tapCancelButton, null, "cancelButton");

            // Contributing starts disabled because the amount starts at 0.
            _contributeButton.GetComponent<UIButton>().isEnabled = false;

            // Pressing starts repeated increases, and releasing stops them.
            UIEventListener.Get(first("contributePlus")).onPress += (g, press) =>
            {
                if (press)
                {
                    upgradePress();
                }
                else
                {
                    upgradeRelease();
                }
            };

            UIEventListener.Get(first("contributeMinus")).onPress += (g, press) =>
            {
                if (press)
                {
                    downgradePress();
                }
                else
                {
                    downgradeRelease();
                }
            };

            // This must run before updateAll, which reads _currency and _totalCurrency.
            determineTargetType();

            updateAll();

            _textModalCurrency.text = TypeSelect.select("currencies", _currency).getString("name", true);

            first("iconCost").GetComponentInChildren<UISprite>().spriteName = TypeSelect.select("currencies", _currency).getString("icon", false);
            first("iconHave").GetComponentInChildren<UISprite>().spriteName = TypeSelect.select("currencies", _currency).getString("icon", false);
        }

        _firstFill = false;
    }

    private void tapContributeButton()
    {
        if (_currentAmount > Game.ME.currency(_currency))
        {
            // On a shortfall ResolveCurrency is asked for the difference, with this method as the
            // retry; e.g. 50 chosen with 30 owned asks for 20. The empty fail callback leaves the
            // modal open.
            new ResolveCurrency(_currency, _currentAmount - Game.ME.currency(_currency), tapContributeButton, fail: () => { }, promptMode: ResolveCurrency.PromptMode.Prompt);
        }
        else
        {

            if (_targetType == TargetType.APForge)
            {
                Game.CONTROLLER.server.APForgeContributeNew(_index, _currentAmount, afterUpgrade);
            }
            else if (_targetType == TargetType.OperationContribute)
            {
                Game.CONTROLLER.server.OperationsTierContribute(_index, _currentAmount, afterUpgrade);
            }

            // The modal closes as soon as the request is sent, so afterUpgrade only forwards the
            // reply to the callback.
            close();
        }
    }

    private void afterUpgrade(ServerRequest s)
    {
        if (_callback != null)
        {
            _callback(s);
        }
    }

    private void tapCancelButton()
    {
        close();
    }

    private void upgradePress()
    {
        increase();
        _pressAndHold = new PressAndHold(increase);
    }

    private void upgradeRelease()
    {
        // Release expects a matching press to have created _pressAndHold.
        _pressAndHold.dispose();
        _pressAndHold = null;
    }

    private void downgradePress()
    {
        decrease();
        _pressAndHold = new PressAndHold(decrease);
    }

    private void downgradeRelease()
    {
        _pressAndHold.dispose();
        _pressAndHold = null;
    }

    /// <summary>
    /// E.g. with increment 10, the cap on and a balance of 25, the amounts go 10, 20, then 30 is
    /// cut to 25 and plus is disabled. The balance cap is checked first, and the maximum applies
    /// only when the cap did not trigger.
    /// </summary>
    private void increase()
    {
        _currentAmount += _increment;

        // don't allow to go over current currency
        if (_capped == true && _currentAmount > _totalCurrency)
        {
            _currentAmount = _totalCurrency;
            _contributePlusButton.GetComponent<UIButton>().isEnabled = false;
        }
        else if (_isMaxed == true && _currentAmount >= _maxValue)
        {
            _currentAmount = Math.Min(_currentAmount, _maxValue);
            _contributePlusButton.GetComponent<UIButton>().isEnabled = false;
        }

        // Any positive amount enables contribute.
        if (_currentAmount > 0)
        {
            _contributeButton.GetComponent<UIButton>().isEnabled = true;
        }

        updateAll();
    }

    /// <summary>
    /// The amount never drops below 0. Plus is enabled again when the amount is under the balance,
    /// or under the maximum, since increase may have disabled it. Contribute is disabled again at
    /// 0.
    /// </summary>
    private void decrease()
    {
        _currentAmount -= _increment;
        _currentAmount = Math.Max(_currentAmount, 0);

        if (_capped == true && _currentAmount < _totalCurrency)
        {
            _contributePlusButton.GetComponent<UIButton>().isEnabled = true;
        }
        else if (_isMaxed == true && _currentAmount < _maxValue)
        {
            _contributePlusButton.GetComponent<UIButton>().isEnabled = true;
        }

        if (_currentAmount <= 0)
        {
            _contributeButton.GetComponent<UIButton>().isEnabled = false;
        }

        updateAll();
    }

    /// <summary>
    /// Both targets use currency 25 and start from 0, so the target only selects the endpoint used
    /// in tapContributeButton.
    /// </summary>
    private void determineTargetType()
    {
        if (_targetType == TargetType.APForge)
        {
            _currency = 25;
            _currentAmount = 0;
            _totalCurrency = Game.ME.currency(_currency);
        }
        else if (_targetType == TargetType.OperationContribute)
        {
            _currency = 25;
            _currentAmount = 0;
            _totalCurrency = Game.ME.currency(_currency);
        }
    }

    private void updateAll()
    {
        updateCounter();
        updateTitle();
        updateCost();
        updateHave();
    }

    private void updateCost()
    {
        _iconTextCost.text = "x" + _currentAmount;
        // Red marks an amount above the balance snapshot.
        _iconTextCost.color = _currentAmount <= _totalCurrency ? Color.white : Color.red;
    }

    private void updateHave()
    {
        // The text shows the live balance, while the color is checked against the snapshot.
        _iconTextHave.text = "x" + Game.ME.currency(_currency);
        _iconTextHave.color = _currentAmount <= _totalCurrency ? Color.white : Color.red;
    }

    private void updateCounter()
    {
        _textLevel.text = "+" + _currentAmount;
    }

    private void updateTitle()
    {
        _textModalTitle.text = "Contribute " + _currentAmount + " " + TypeSelect.select("currencies", _currency).getString("name", true);
    }
}
