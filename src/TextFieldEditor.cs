using System;
using UnityEngine;

/// <summary>
/// Makes a text field editable: the field takes typing (a UIInput showing its text), and submitting it, or tapping the
/// button once the text was changed, saves the text: SAVE_TEXT when its length is within lengthMin and lengthMax,
/// else LENGTH_INVALID and the saved text comes back. Tapping the button with the text unchanged starts the editing.
/// </summary>
public class TextFieldEditor
{
    public event Action<string> SAVE_TEXT;
    public event Action<string> LENGTH_INVALID;

    public int lengthMin = 0;
    public int lengthMax = int.MaxValue;

    private UIInput _input;
    private GameObject _button;
    private EventDelegate _submit;
    private string _saved;

    public TextFieldEditor(GameObject field, GameObject button)
    {
        _input = field.GetComponent<UIInput>() ?? field.AddComponent<UIInput>();
        _saved = field.GetComponentInChildren<UILabel>().text;
        _input.value = _saved;
        _submit = EventDelegate.Add(_input.onSubmit, save);
        _button = button.GetComponent<BoxCollider>() != null ? button : button.GetComponentInChildren<BoxCollider>().gameObject;
        UIEventListener.Get(_button).onClick += tapButton;
    }

    /// <summary>
    /// The text that the field holds as saved, shown in it.
    /// </summary>
    public string defaultText
    {
        set
        {
            _saved = value;
            _input.value = value;
        }
    }

    private void tapButton(GameObject g)
    {
        if (_input.value == _saved)
        {
            _input.isSelected = true;
        }
        else
        {
            save();
        }
    }

    private void save()
    {
        string text = _input.value;
        _input.isSelected = false;
        if (text.Length < lengthMin || text.Length > lengthMax)
        {
            _input.value = _saved;
            if (LENGTH_INVALID != null)
            {
                LENGTH_INVALID(text);
            }
            return;
        }
        _saved = text;
        if (SAVE_TEXT != null)
        {
            SAVE_TEXT(text);
        }
    }

    public void dispose()
    {
        _input.onSubmit.Remove(_submit);
        UIEventListener.Get(_button).onClick -= tapButton;
        SAVE_TEXT = null;
        LENGTH_INVALID = null;
    }
}
