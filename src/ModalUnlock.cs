/*
 * Tells the player a feature is locked and shows their highest fleet power against the required
 * amount, as text and as a progress bar.
 */
using UnityEngine;

public class ModalUnlock:global::Modal
{
    string _title;
    string _message;
    int _fpReq;

    public ModalUnlock(string title, string message, int requiredFleetPower)
    {
        _title = title;
        _message = message;
        _fpReq = requiredFleetPower;

        createVisual();
        setButton(close,null,"continueButton");

        fill();
    }
    void fill()
    {
        setText("textModalTitle", _title);
        setText("textModalDescription", _message);
        
        setText("textProgressBarFleetPower", Game.ME["fleets"].max("power")+"/"+_fpReq);
        float sliderValue = ((float)Game.ME["fleets"].max("power") / _fpReq);
        // For example, 300 of 600 gives 0.5; any excess fills the bar, and zero power still shows
        // a 0.01 sliver.
        sliderValue = Mathf.Clamp(sliderValue, 0.01f,1f);
        first("progressBarBackground").GetComponent<UISlider>().value = sliderValue;
    }
    
}
