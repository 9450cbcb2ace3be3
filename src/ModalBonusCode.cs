/// <summary>
/// Lets the player redeem a bonus code typed into the codeText label, which is cached on the first
/// fill along with the submit button wiring. The server's reply code picks the outcome. On 1, the
/// returned message is shown, read as a SERVER_MESSAGES id when it parses to a nonzero number. This
/// modal then closes, and the received-items modal opens once the message is dismissed. Codes -4,
/// -5 and any other code show separate localized errors and leave this modal open for another try.
/// </summary>
public class ModalBonusCode:Modal
{
	private UILabel _label;
	
	public ModalBonusCode()
	{
		createVisual();
		fill();
	}
	
	private bool _firstFill = true;
	void fill()
	{
		updateCache();
		
		if(_firstFill)
		{
			setButton(tapSubmit, null, "submitButton");
		}
		
		_firstFill = false;
	}
	
	void updateCache()
	{
		if(_firstFill)
		{
			_label = first("codeText").GetComponentInChildren<UILabel>();
		}
	}
	
    void tapSubmit()
    {
        Game.CONTROLLER.server.BonusCode(_label.text, callbackSumbit);
    }
	
	void callbackSumbit(ServerRequest r)
	{
		int code = System.Convert.ToInt32(r.parsed[P.code]);
		
		if (code == 1)   
		{
			string message = r.parsed["message"].ToString();
			int msgId = 0;
			int.TryParse(message, out msgId);
			
			if(msgId != 0)
			{
				message = TypeSelect.select(Table.SERVER_MESSAGES, msgId).getString(P.message);
			}
			
			ModalGeneral modalGeneral = Game.CONTROLLER.modalLauncher.basicMessage(message, Stringuistics.get("ModalBonusCode", "okay_button"));
			
			close();
			modalGeneral.CLOSE += (object sender, System.EventArgs e) =>
			{
				Game.CONTROLLER.modalLauncher.itemsReceived(r);
			};
		}
		else if(code == -4)
		{
			Game.CONTROLLER.modalLauncher.basicMessage(Stringuistics.get("ModalBonusCode", "same_group_claimed"), Stringuistics.get("ModalBonusCode", "okay_button"));
		}
		else if(code == -5)
		{
			Game.CONTROLLER.modalLauncher.basicMessage(Stringuistics.get("ModalBonusCode", "expired_key"), Stringuistics.get("ModalBonusCode", "okay_button"));
		}
		else
		{
			Game.CONTROLLER.modalLauncher.basicMessage(Stringuistics.get("ModalBonusCode", "invalid_key"), Stringuistics.get("ModalBonusCode", "okay_button"));
		}
	}
}
