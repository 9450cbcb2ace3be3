/*
 * Collects a support message with a title, a body and a bug-or-suggestion choice, then sends it by
 * email through the server. Sending first fetches the player's stored address with EmailGet.
 * validateMessage then checks that an address exists and that both fields are long enough and
 * changed from their defaults before calling EmailSend. _pendingSend blocks repeat sends while a
 * request is out; it is cleared on each validation failure and when the send reply arrives.
 */
using UnityEngine;

public class ModalSupportMessage:global::Modal
{
    GameObject _titleMessage;
    GameObject _descriptionMessage;
    GameObject _checkBoxBug;
    GameObject _checkBoxSuggestion;
    UISprite _reasonBugCheck;
    UISprite _reasonSuggestionCheck;
    string _title;
    string _message;
    string _defaultTitle;
    string _defaultMessage;
    bool _reasonBug;
    bool _pendingSend;
    
    public ModalSupportMessage()
    {
        createVisual();
        updateCache();
    }
    
    /// <summary>
    /// Caches the widgets and wires the buttons. It records each input's initial text as its
    /// default, so an untouched field counts as unfilled, and selects bug as the reason.
    /// </summary>
    void updateCache()
    {
        _titleMessage = first("textModalTitleInput",first("labelTitle"));
        _descriptionMessage = first("displayCont",first("labelBody"));
        
        _reasonBugCheck = first("check",first("reasonBug")).GetComponent<UISprite>();
        _reasonSuggestionCheck = first("check",first("reasonSuggestion")).GetComponent<UISprite>();
        
        setButton(()=>{Game.CONTROLLER.modalLauncher.supportEmail();},null,"emailButton");
        setButton(pressedSend,null,"sendButton");
        setButton(()=>{selectReason(true);},null,"reasonBug");
        setButton(()=>{selectReason(false);},null,"reasonSuggestion");
        
        _defaultTitle = _titleMessage.GetComponent<UIInput>().value;
        _defaultMessage = _descriptionMessage.GetComponent<UIInput>().value;
        
        selectReason(true);
    }
    
    /// <summary>
    /// Exactly one check mark is visible at a time.
    /// </summary>
    void selectReason(bool bug)
    {
        _reasonBug = bug;
        _reasonBugCheck.alpha = _reasonBug?1:0;
        _reasonSuggestionCheck.alpha = _reasonBug?0:1;
    }
    
    void pressedSend()
    {
        if(!_pendingSend)
        {
            _pendingSend = true;
            
            // The text is captured now, so edits made during the request don't change what gets
            // validated.
            _title = _titleMessage.GetComponentInChildren<UILabel>().text;
            _message = _descriptionMessage.GetComponentInChildren<UILabel>().text;
            
            Game.CONTROLLER.server.EmailGet(validateMessage);
        }
    }
    
    void validateMessage(ServerRequest req)
    {
        if(System.Convert.ToInt32(req.parsed["code"]) == 1)
        {
            var e = req.parsed["email"];
            // An empty stored address falls through to the failure message below.
            if(!e.Equals(string.Empty))
            {
                //validate fields
                if(_title.Length < 5 || _title.Equals(_defaultTitle))
                {
                    Game.CONTROLLER.modalLauncher.basicMessage(Stringuistics.get("ModalSupportMessage","help_developers"));
                    _pendingSend = false;
                    return;
                }
                
                if(_message.Length < 20 || _message.Equals(_defaultMessage))
                {
                    Game.CONTROLLER.modalLauncher.basicMessage(Stringuistics.get("ModalSupportMessage","brief_description"));
                    _pendingSend = false;
                    return;
                }
            
                // The reason is sent as a localized bug or suggestion string; _pendingSend stays
                // set until sendMessageCallback runs.
                Game.CONTROLLER.server.EmailSend(_title,_message, _reasonBug? Stringuistics.get("ModalSupportMessage","bug"): Stringuistics.get("ModalSupportMessage","suggestion"), sendMessageCallback);
                return;
            }
        }
        
        //this means something didn't work out right:
        Game.CONTROLLER.modalLauncher.basicMessage(Stringuistics.get("ModalSupportMessage","failed_to_send_email"));
        _pendingSend = false;
    }
    
    /// <summary>
    /// The modal closes only after the success message is dismissed; on failure it stays open and
    /// shows no message.
    /// </summary>
    void sendMessageCallback(ServerRequest req)
    {
        _pendingSend = false;
        if(System.Convert.ToInt32(req.parsed["code"]) == 1)
        {
            Modal m = Game.CONTROLLER.modalLauncher.basicMessage(Stringuistics.get("ModalSupportMessage","email_sent"));
            m.CLOSE += delegate(object sender, System.EventArgs e)
            {
                close();
            };
        }
    }
    
}
