/*
 * Lets the player view and change the email address stored on the server. EmailGet prefills the
 * editor. A saved text is checked against an address pattern before EmailUpdate is called, and the
 * modal closes once the success message is dismissed.
 */
using System.Text.RegularExpressions;

public class ModalSupportMessageEmail:global::Modal
{
    TextFieldEditor _emailEditor;
    public ModalSupportMessageEmail()
    {
        createVisual();
        setButton(close,null,"cancelButton");
        setupEmailEditor();
        
        Game.CONTROLLER.server.EmailGet(loadExisting);

    }

    /// <summary>
    /// Disposes the editor that the constructor created before running the base close.
    /// </summary>
    public override void close ()
    {
        _emailEditor.dispose();
        base.close ();
    }

    void loadExisting(ServerRequest req)
    {
        if(System.Convert.ToInt32(req.parsed["code"]) == 1)
        {
            _emailEditor.defaultText = req.parsed["email"].ToString();
        }
    }
    void setupEmailEditor()
    {
        _emailEditor = new TextFieldEditor(first("textModalInput"),first("confirmButton"));
        _emailEditor.lengthMax = 100;
        _emailEditor.SAVE_TEXT+= (string savedText)=>{changedEmail(savedText);};
    }
    void changedEmail(string savedText)
    {
        // The match ignores case and is anchored with \A and \Z, so the whole text must fit the
        // pattern.
        bool isEmail = Regex.IsMatch(savedText, @"\A(?:[a-z0-9!#$%&'*+/=?^_`{|}~-]+(?:\.[a-z0-9!#$%&'*+/=?^_`{|}~-]+)*@(?:[a-z0-9](?:[a-z0-9-]*[a-z0-9])?\.)+[a-z0-9](?:[a-z0-9-]*[a-z0-9])?)\Z",RegexOptions.IgnoreCase);
        if(isEmail)
            Game.CONTROLLER.server.EmailUpdate(savedText,changedEmailCallback);
        else
            Game.CONTROLLER.modalLauncher.basicMessage(Stringuistics.get("ModalSupportMessageEmail","invalid_email"));
    }
    void changedEmailCallback(ServerRequest req)
    {
        if(System.Convert.ToInt32(req.parsed["code"]) == 1)
        {
            Modal m = Game.CONTROLLER.modalLauncher.basicMessage(Stringuistics.get("ModalSupportMessageEmail","email_saved"));
            m.CLOSE += delegate(object sender, System.EventArgs e)
            {
                close();
            };
        }
        else if(System.Convert.ToInt32(req.parsed["code"]) == -2)
        {
            // Code -2 shows the server's not-valid notice; any other failing code shows nothing.
            Game.CONTROLLER.modalLauncher.basicMessage(Stringuistics.get("ModalSupportMessageEmail","email_not_valid"));
        }
        
    }
}
