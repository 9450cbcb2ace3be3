/*
 * Turns one shared small-background prefab into several dialog layouts, one per constructor, by
 * switching children under sharedBackgroundSmall/background on or off and filling their labels.
 * The layouts are a plain message, a title with description, a title and subtitle with an optional
 * currency cost, a title with lower text and image, and a five-star rating prompt. Cost layouts
 * show the price beside the current amount from Game.ME.currency for the same currency type. Every
 * constructor except the rating one builds its bottom buttons through createButtons, which wires
 * each button to close the dialog before running the caller's callback.
 */
#region

using System.Collections.Generic;
using UnityEngine;

#endregion

public class ModalGeneral : Modal
{
    /// <summary>
    /// Holds every button object made by createButtons, in list order, so code outside the dialog
    /// can reach them.
    /// </summary>
    public List<GameObject> buttonList = new List<GameObject>();

    public ModalGeneral(string message, List<ModalGeneralButton> buttons, CurrencyAmount cost = null)
    {
        createVisual();

        // Without a cost the dialog is only the description text; with one, the message moves into
        // the title block as a subtitle, with cost and balance icons.
        if (cost == null)
        {
            activate("sharedBackgroundSmall/background/textModalDescription");
            deactivate("sharedBackgroundSmall/background/highTitleUnderlined");

            deactivate("sharedBackgroundSmall/background/largeStarGrid");
            deactivate("sharedBackgroundSmall/background/smallStarGrid");
            deactivate("sharedBackgroundSmall/background/textModalLower");
            deactivate("sharedBackgroundSmall/background/upgradeDescriptionBox");

            deactivate("sharedBackgroundSmall/background/lowIconWidget");
            deactivate("sharedBackgroundSmall/background/horizontallyCentredIconWithText");


            setText("textModalDescription", message);
        }
        else
        {
            deactivate("sharedBackgroundSmall/background/textModalDescription");
            deactivate("sharedBackgroundSmall/background/highTitleUnderlined/textModalTitle");
            deactivate("sharedBackgroundSmall/background/highTitleUnderlined/line");

            deactivate("sharedBackgroundSmall/background/largeStarGrid");
            deactivate("sharedBackgroundSmall/background/smallStarGrid");
            deactivate("sharedBackgroundSmall/background/textModalLower");
            deactivate("sharedBackgroundSmall/background/lowIconWidget");
            deactivate("sharedBackgroundSmall/background/horizontallyCentredIconWithText");
            activate("sharedBackgroundSmall/background/highTitleUnderlined/textModalSubTitle");

            UILabel subTitle = first("textModalSubTitle").GetComponent<UILabel>();
            // The subtitle grows in height with its text and is pivoted at the bottom, so extra
            // lines extend upward from its bottom edge.
            subTitle.overflowMethod = UILabel.Overflow.ResizeHeight;
            subTitle.pivot          = UIWidget.Pivot.Bottom;

            setText("textModalSubTitle", message, first("highTitleUnderlined"));
            setText("textModalCurrency", currencyName(cost.type), first("highTitleUnderlined"));
            // An amount of 0 shows "xFREE" and 25 shows "x25"; this layout uses the literal word,
            // while the other cost layouts take it from Stringuistics.
            setText("iconText", "x" + (cost.amount == 0 ? "FREE" : cost.amount.ToString()), first("cost"));
            setAtlasAndSprite(currencyAtlas(cost.type), currencyIcon(cost.type), first("icon", first("cost")), false);
            setAtlasAndSprite(currencyAtlas(cost.type), currencyIcon(cost.type), first("icon", first("total")), false);
            setText("iconText", "x" + Game.ME.currency(cost.type), first("total"));
        }

        createButtons(buttons);
    }

    /// <summary>
    /// Title over a centered description, with no subtitle or cost box.
    /// </summary>
    public ModalGeneral(string topText, string centerText, List<ModalGeneralButton> buttons)
    {
        createVisual();
        activate("sharedBackgroundSmall/background/textModalDescription");
        activate("sharedBackgroundSmall/background/highTitleUnderlined");

        deactivate("sharedBackgroundSmall/background/largeStarGrid");
        deactivate("sharedBackgroundSmall/background/smallStarGrid");
        deactivate("sharedBackgroundSmall/background/textModalLower");
        deactivate("sharedBackgroundSmall/background/lowIconWidget");
        deactivate("sharedBackgroundSmall/background/horizontallyCentredIconWithText");
        deactivate("sharedBackgroundSmall/background/highTitleUnderlined/textModalSubTitle");
        deactivate("sharedBackgroundSmall/background/highTitleUnderlined/upgradeDescriptionBox");

        setText("textModalDescription", centerText);
        setText("textModalTitle", topText, first("highTitleUnderlined"));

        createButtons(buttons);
    }

    public ModalGeneral(string topText, string subText, List<ModalGeneralButton> buttons, CurrencyAmount ca)
    {
        createVisual();
        deactivate("sharedBackgroundSmall/background/textModalDescription");
        activate("sharedBackgroundSmall/background/highTitleUnderlined");

        deactivate("sharedBackgroundSmall/background/largeStarGrid");
        deactivate("sharedBackgroundSmall/background/smallStarGrid");
        deactivate("sharedBackgroundSmall/background/textModalLower");
        deactivate("sharedBackgroundSmall/background/lowIconWidget");
        deactivate("sharedBackgroundSmall/background/horizontallyCentredIconWithText");
        activate("sharedBackgroundSmall/background/highTitleUnderlined/textModalSubTitle");

        setText("textModalTitle", topText, first("highTitleUnderlined"));
        setText("textModalSubTitle", subText, first("highTitleUnderlined"));

        createButtons(buttons);

        // Cost and balance are filled only when ca is given; otherwise the upgradeDescriptionBox
        // is hidden.
        if (ca != null)
        {
            setText("textModalCurrency", currencyName(ca.type), first("highTitleUnderlined"));

            setText("iconText", "x" + (ca.amount == 0 ? Stringuistics.get("ModalGeneral", "topup_free") : ca.amount.ToString()), first("cost"));
            setAtlasAndSprite(currencyAtlas(ca.type), currencyIcon(ca.type), first("icon", first("cost")), false);
            setAtlasAndSprite(currencyAtlas(ca.type), currencyIcon(ca.type), first("icon", first("total")), false);
            setText("iconText", "x" + Game.ME.currency(ca.type), first("total"));
        }
        else
        {
            deactivate("sharedBackgroundSmall/background/upgradeDescriptionBox");
            activate("sharedBackgroundSmall/background/highTitleUnderlined/textModalSubTitle");
        }

    }

    /// <summary>
    /// Same layout as the overload above, with an extra string parameter and an optional cost.
    /// </summary>
    public ModalGeneral(string topText, string subText, string update, List<ModalGeneralButton> buttons, CurrencyAmount ca = null)
    {
        createVisual();
        deactivate("sharedBackgroundSmall/background/textModalDescription");
        activate("sharedBackgroundSmall/background/highTitleUnderlined");

        deactivate("sharedBackgroundSmall/background/largeStarGrid");
        deactivate("sharedBackgroundSmall/background/smallStarGrid");
        deactivate("sharedBackgroundSmall/background/textModalLower");
        deactivate("sharedBackgroundSmall/background/lowIconWidget");
        deactivate("sharedBackgroundSmall/background/horizontallyCentredIconWithText");
        activate("sharedBackgroundSmall/background/highTitleUnderlined/textModalSubTitle");


        setText("textModalTitle", topText, first("highTitleUnderlined"));
        setText("textModalSubTitle", subText, first("highTitleUnderlined"));

        createButtons(buttons);

        if (ca == null)
        {
            deactivate("sharedBackgroundSmall/background/upgradeDescriptionBox");        
        }
        else
        {
            setText("textModalCurrency", currencyName(ca.type), first("highTitleUnderlined"));

            setText("iconText", "x" + (ca.amount == 0 ? Stringuistics.get("ModalGeneral", "topup_free") : ca.amount.ToString()), first("cost"));
            setAtlasAndSprite(currencyAtlas(ca.type), currencyIcon(ca.type), first("icon", first("cost")), false);
            setAtlasAndSprite(currencyAtlas(ca.type), currencyIcon(ca.type), first("icon", first("total")), false);
            setText("iconText", "x" + Game.ME.currency(ca.type), first("total"));
        }
    }

    /// <summary>
    /// Shows the small star grid and the lower text, with imageName set as the icon inside
    /// textModalLower.
    /// </summary>
    public ModalGeneral(string topText, string subText, string lowText, List<ModalGeneralButton> buttons,
        string imageName)
    {
        createVisual();

        deactivate("sharedBackgroundSmall/background/textModalDescription");
        activate("sharedBackgroundSmall/background/highTitleUnderlined");

        deactivate("sharedBackgroundSmall/background/largeStarGrid");
        activate("sharedBackgroundSmall/background/smallStarGrid");
        activate("sharedBackgroundSmall/background/textModalLower");
        deactivate("sharedBackgroundSmall/background/lowIconWidget");
        deactivate("sharedBackgroundSmall/background/horizontallyCentredIconWithText");
        activate("sharedBackgroundSmall/background/highTitleUnderlined/textModalSubTitle");
        deactivate("sharedBackgroundSmall/background/highTitleUnderlined/upgradeDescriptionBox");

        setText("textModalTitle", topText, first("highTitleUnderlined"));
        setText("textModalSubTitle", subText, first("highTitleUnderlined"));

        setText("textModalLower", lowText);
        setImage("icon", imageName, first("textModalLower"), false);

        createButtons(buttons);
    }

    /// <summary>
    /// Rating prompt on the large star grid; it creates no bottom buttons, and its title is the
    /// literal "Rate Us" while the subtitle is localized.
    /// </summary>
    public ModalGeneral(System.Action<int> starChoice)
    {
        // Captured by every star delegate; each tap rewrites it before passing it to rateFunction.
        int currentStarChoice = 5;
        createVisual();
        deactivate("sharedBackgroundSmall/background/textModalDescription");
        activate("sharedBackgroundSmall/background/highTitleUnderlined");

        activate("sharedBackgroundSmall/background/largeStarGrid");
        deactivate("sharedBackgroundSmall/background/smallStarGrid");
        deactivate("sharedBackgroundSmall/background/textModalLower");
        deactivate("sharedBackgroundSmall/background/lowIconWidget");
        deactivate("sharedBackgroundSmall/background/horizontallyCentredIconWithText");
        activate("sharedBackgroundSmall/background/highTitleUnderlined/textModalSubTitle");
        deactivate("sharedBackgroundSmall/background/highTitleUnderlined/upgradeDescriptionBox");

        setText("textModalTitle", "Rate Us", first("highTitleUnderlined"));
        setText("textModalSubTitle", Stringuistics.get("ModalGeneral", "rate_us"), first("highTitleUnderlined"));

        switchStars(currentStarChoice);

        setButton(delegate()
        {
            switchStars(1);
            currentStarChoice = 1;

            rateFunction(currentStarChoice);
            // starChoice is called after rateFunction has already called close.
            starChoice(1);


        }, first("sharedStarButton1"));

        setButton(delegate()
        {
            switchStars(2);
            currentStarChoice = 2;
            rateFunction(currentStarChoice);
            starChoice(2);


        }, first("sharedStarButton2"));

        setButton(delegate()
        {
            switchStars(3);
            currentStarChoice = 3;
            rateFunction(currentStarChoice);
            starChoice(3);
        }, first("sharedStarButton3"));

        setButton(delegate()
        {
            switchStars(4);
            currentStarChoice = 4;
            rateFunction(currentStarChoice);
            starChoice(4);
        }, first("sharedStarButton4"));

        setButton(delegate()
        {
            switchStars(5);
            currentStarChoice = 5;
            rateFunction(currentStarChoice);
            starChoice(5);
        }, first("sharedStarButton5"));
    }

    protected void createButtons(List<ModalGeneralButton> buttons)
    {
        GameObject buttonsParent = first("buttons");
        // Buttons are added in list order under the buttons object; an empty list adds none.
        for (int i = 0; i < buttons.Count; i++)
        {
            string buttonName = "ui/shared/sharedGreyButton";
            // Only the exact string "orange" selects the orange prefab; any other color, including
            // the default grey, gets the grey one.
            if (buttons[i].color == "orange")
            {
                buttonName = "ui/shared/sharedOrangeButton";
            }
            GameObject currentButton = Helpers.create(buttonName);
            currentButton.transform.Find("text").GetComponent<UILabel>().text =
                buttons[i].label;
            currentButton.transform.parent = buttonsParent.transform;
            // close is added before the caller's callback, and onClick runs its handlers in the
            // order they were added, so the callback runs after this dialog's close.
            UIEventListener.Get(currentButton.transform.Find("button").gameObject).onClick +=
                delegate { close(); };
            UIEventListener.Get(currentButton.transform.Find("button").gameObject).onClick +=
                new UIEventListener.VoidDelegate(buttons[i].callback);

            buttonList.Add(currentButton);
        }
    }

    private void setStarLight(string widgetName, GameObject root)
    {
        // Light and dark differ only in the UIButton's normal sprite, star versus starInset.
        first(widgetName, root).GetComponent<UIButton>().normalSprite = "star";
    }

    private void setStarDark(string widgetName, GameObject root)
    {
        first(widgetName, root).GetComponent<UIButton>().normalSprite = "starInset";
    }

    /// <summary>
    /// Lights stars 2 to n and darkens the rest; star 1 is never touched and keeps its prefab
    /// sprite. Any value other than 1 to 4, such as the initial 5 or 0, lights all four; 3 lights 2
    /// and 3 and darkens 4 and 5.
    /// </summary>
    private void switchStars(int stars)
    {
        if (stars == 1)
        {
            setStarDark("button", first("sharedStarButton2"));
            setStarDark("button", first("sharedStarButton3"));
            setStarDark("button", first("sharedStarButton4"));
            setStarDark("button", first("sharedStarButton5"));

        }
        else if (stars == 2)
        {
            setStarLight("button", first("sharedStarButton2"));
            setStarDark("button", first("sharedStarButton3"));
            setStarDark("button", first("sharedStarButton4"));
            setStarDark("button", first("sharedStarButton5"));
        }
        else if (stars == 3)
        {
            setStarLight("button", first("sharedStarButton2"));
            setStarLight("button", first("sharedStarButton3"));
            setStarDark("button", first("sharedStarButton4"));
            setStarDark("button", first("sharedStarButton5"));
        }
        else if (stars == 4)
        {
            setStarLight("button", first("sharedStarButton2"));
            setStarLight("button", first("sharedStarButton3"));
            setStarLight("button", first("sharedStarButton4"));
            setStarDark("button", first("sharedStarButton5"));
        }
        else
        {
            setStarLight("button", first("sharedStarButton2"));
            setStarLight("button", first("sharedStarButton3"));
            setStarLight("button", first("sharedStarButton4"));
            setStarLight("button", first("sharedStarButton5"));
        }
    }

    private void rateFunction(int rating)
    {
        // The rating is not used here; the method only closes the dialog, and the caller receives
        // the value through starChoice.
        close();
    }
}
