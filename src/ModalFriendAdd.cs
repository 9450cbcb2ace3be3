/*
 * Looks up a user by ID or by ref code, taken from one of two inputs and submitted by its button
 * or the input's submit event, and then asks the server to add them as a friend. Both paths feed
 * search; its reply either shows a message for codes -2, -3 and -4 or starts FriendAdd. The
 * _searching flag blocks new searches until the modal opened by the reply is closed.
 */
#region

using MiniJSON;
using UnityEngine;

#endregion

public class ModalFriendAdd : Modal
{
    private bool _searching;
    /// <summary>
    /// Guards fill so the button and submit handlers are attached only once.
    /// </summary>
    bool _firstFill = true;

    public ModalFriendAdd()
    {
        createVisual();
        fill();
    }
    
    private void fill()
    {
        if (_firstFill)
        {
            setButton(tapUIDSearch, null, "uidButton");
            first("uidInput").GetComponent<UIInput>().onSubmit.Add(new EventDelegate(delegate() { tapUIDSearch(); }));            
            setButton(tapRefCodeSearch, null, "refButton");
            first("refInput").GetComponent<UIInput>().onSubmit.Add(new EventDelegate(delegate() { tapRefCodeSearch(); }));
        }
        _firstFill = false;
    }

    private void tapUIDSearch()
    {
        if (_searching)
        {
            return;
        }

        search(first("uidInput").GetComponent<UILabel>().text);
    }

    private void tapRefCodeSearch()
    {
        if (_searching)
        {
            return;
        }

        search(refToUserid(first("refInput").GetComponent<UILabel>().text));
    }

    private void search(string userId)
    {
        // Stays set until the CLOSE event of the modal opened in afterSearch.
        _searching = true;
        Game.CONTROLLER.server.FriendSearch(userId, afterSearch);
    }

    private void afterSearch(ServerRequest s)
    {
        int code = System.Convert.ToInt32(s.parsed["code"]);

        ModalGeneral modal;

        if (code == -2)
        {
            modal = Game.CONTROLLER.modalLauncher.basicMessage(Stringuistics.get("ModalFriendAdd", "invalid_code"));
        }
        else if (code == -3)
        {
            modal = Game.CONTROLLER.modalLauncher.basicMessage(Stringuistics.get("ModalFriendAdd", "already_added"));
        }
        else if (code == -4)
        {
            modal = Game.CONTROLLER.modalLauncher.basicMessage(Stringuistics.get("ModalFriendAdd", "self_add"));
        }
        else
        {
            modal = Game.CONTROLLER.server.FriendAdd("" + s.parsed["id"], afterAdd, "" + s.parsed["name"]);
        }

        modal.CLOSE += delegate { _searching = false; };
    }

    private void afterAdd(ServerRequest s)
    {
        Game.CONTROLLER.modalLauncher.basicMessage(Stringuistics.get("ModalFriendAdd", "success"));
        close();
    }

    private string refToUserid(string text)
    {
        if (text.Length <= 2)
        {
            return "-1";
        }

        // The last character is dropped and the rest is parsed as hex: "1A3X" gives "1A3" = 419.
        // Input of two characters or fewer, or text that fails to parse or overflows, gives "-1".
        string ref2 = text.Substring(0, text.Length - 1);

        int id = -1;

        try
        {
            id = int.Parse(ref2, System.Globalization.NumberStyles.HexNumber);
        }
        catch (System.Exception)
        {
            id = -1;
        }

        return "" + id;
    }
}
