/*
 * Shows a message in a small dialog whose copy button puts the text on the clipboard and whose
 * close button closes it; WebGL builds also log the message to the browser console.
 */
using UnityEngine;

public class ModalDevInfo : Modal
{
	public ModalDevInfo(string message)
	{
		createVisual();

		if (Application.platform == RuntimePlatform.WebGLPlayer)
		{
			Application.ExternalCall("console.log", new object[]
			{
				message
			});
		}

		this._visual.transform.Find("sharedBackgroundSmall/text").GetComponent<UILabel>().text = message;
		this._visual.transform.Find("sharedBackgroundSmall/copy/button").GetComponent<UIButton>().onClick.Add(new EventDelegate(new EventDelegate.Callback(delegate()
		{
			NGUITools.clipboard = message;
		})));

		this._visual.transform.Find("sharedBackgroundSmall/close/button").GetComponent<UIButton>().onClick.Add(new EventDelegate(new EventDelegate.Callback(delegate()
		{
			this.close();
		})));
	}
}
