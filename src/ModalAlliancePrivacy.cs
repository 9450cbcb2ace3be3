/*
 * Shows an alliance's privacy settings in a modal and lets them be edited: a public or private
 * toggle, a minimum FP value stepped by arrow buttons, and a join code that can be reset through
 * the server. The constructor builds the visual and fills the labels from the alliance row. The
 * arrows only change label text. On close, the current openness and FP label texts go to the close
 * callback.
 */
using System;

using UnityEngine;

public class ModalAlliancePrivacy : Modal
{
    /// <summary>
    /// May be null, in which case close skips it; it receives the localized openness text and the
    /// FP number as text.
    /// </summary>
    private Action<string, string> _closeCallback;

    private bool _firstFill = true;
    private ParadigmRow _allianceInfo;
	private UILabel _privacySelector;
	private UILabel _minFpSelector;
	private UILabel _joinCode;
	private GameObject _changeButton;
	private TextFieldEditor _codeEditor;
	
	public ModalAlliancePrivacy(ParadigmRow allianceInfo, Action<string, string> closeCallback)
    {
        _closeCallback = closeCallback;
        _allianceInfo = allianceInfo;
        createVisual();
        fill();
    }
	
    private void fill()
    {
        if (_firstFill)
        {
			_privacySelector = first("privacySelector").GetComponent<UILabel>();
			// An openness of 2 shows the private label; any other value shows the public label.
			_privacySelector.text = _allianceInfo.getInt("openness") == 2 ? Stringuistics.get("ModalAlliancePrivacy", "private_alliance") : Stringuistics.get("ModalAlliancePrivacy", "public_alliance");
			_minFpSelector = first("FPselector").GetComponent<UILabel>();
			_minFpSelector.text = _allianceInfo.getString("min_fp");
			_joinCode = first("textJoinCode").GetComponent<UILabel>();
			_joinCode.text = _allianceInfo.getString("passcode").ToUpper();
			
			// Both arrows call the same toggle, because there are only two states.
			setButton(tapOpenness, first("privacySelector"), "left");
			setButton(tapOpenness, first("privacySelector"), "right");
			setButton(delegate() { tapFp(false); }, first("FPselector"), "left");
			setButton(delegate() { tapFp(true); }, first("FPselector"), "right");
			_changeButton = first("buttonChange");
			setButton(tapChange, _changeButton, "button");
        }
        
        _firstFill = false;
    }
	
	private void setChangeButton(bool flag)
	{
		// Turns the UIButton and its collider on or off together, so the button cannot be tapped
		// while a reset is pending. The alpha is set to 0.4 in both cases.
		first("button", _changeButton).GetComponent<UIButton>().enabled = flag;
		first("button", _changeButton).GetComponent<BoxCollider>().enabled = flag;
		first("button", _changeButton).GetComponent<UIButton>().UpdateColor(!flag);
		first("button", _changeButton).GetComponent<UISprite>().alpha = 0.4f;
	}
	
	private void tapChange()
	{
		// Disabled before the request so a second tap cannot send another reset; changeCallback
		// turns it back on.
		setChangeButton(false);
		Game.CONTROLLER.server.AllianceManageResetJoinKey(changeCallback);
	}
	
	private void changeCallback(ServerRequest r)
	{
		setChangeButton(true);
		// Reads the passcode from the alliance row, not from r, so the new code shows only if that
		// row was updated before this runs.
		_joinCode.text = _allianceInfo.getString("passcode").ToUpper();
	}
	
	private void tapFp(bool up)
	{
		// Step is 25000 up to 50000, 50000 up to 100000, and 100000 above. Going up from a
		// boundary doubles the value: 50000 becomes 100000 and 100000 becomes 200000. Going down,
		// 100000 becomes 50000 and 50000 becomes 25000. The result is clamped to 25000..1000000.
		int change = 100000;
		int curValue = Convert.ToInt32(_minFpSelector.text);
		if (curValue <= 50000)
		{
			change = up && curValue == 50000 ? 50000 : 25000;
		}
		else if (curValue <= 100000)
		{
			change = up && curValue == 100000 ? 100000 : 50000;
		}
		int newValue = up ? curValue + change : curValue - change;
		if (newValue < 25000)
			newValue = 25000;
		if (newValue > 1000000)
			newValue = 1000000;
		_minFpSelector.text = newValue.ToString();
	}
	
	private void tapOpenness()
	{
		string val = _privacySelector.text;
		// Any text other than the private string, including an unexpected one, switches to
		// private.
		if (val == Stringuistics.get("ModalAlliancePrivacy", "private_alliance"))
			val = Stringuistics.get("ModalAlliancePrivacy", "public_alliance");
		else
			val = Stringuistics.get("ModalAlliancePrivacy", "private_alliance");
		_privacySelector.text = val;
	}
	
	public override void close()
	{
		if (_closeCallback != null)
		{
			_closeCallback(_privacySelector.text, _minFpSelector.text);
		}
		
		base.close();
	}
}
