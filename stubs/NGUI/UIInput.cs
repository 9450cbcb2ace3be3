// Stand-in for NGUI: UIInput (value shown on its label, Submit runs onSubmit), UIProgressBar and UISlider.
using System.Collections.Generic;
using UnityEngine;

public class UIInput : MonoBehaviour
{
    public List<EventDelegate> onSubmit = new List<EventDelegate>();
    public bool isSelected;
    string mValue = "", mDefault = "";

    public string value { get => mValue; set { mValue = value ?? ""; Show(); } }
    public string defaultText { get => mDefault; set { mDefault = value ?? ""; Show(); } }

    // Stand-in for the keyboard's Enter: the value typed so far is submitted (as NGUI's Submit does).
    public void Submit()
    {
        if (gameObject.activeInHierarchy) EventDelegate.Execute(onSubmit);
    }

    // The label is the first one on the object or below it; an object without one gets its own.
    void Show()
    {
        UILabel[] labels = GetComponentsInChildren<UILabel>(true);
        UILabel label = labels.Length > 0 ? labels[0] : gameObject.AddComponent<UILabel>();
        label.text = mValue.Length > 0 ? mValue : mDefault;
    }
}

public class UIProgressBar : UIWidgetContainer
{
    float mValue = 1f;
    public float value { get => mValue; set => mValue = Mathf.Clamp01(value); }
}

public class UISlider : UIProgressBar { }
