/*
 * Plays a scripted conversation: a JSON array of entries is shown one entry at a time as chicklets
 * in a vertical tray, typed out by TeletypeBetter. The button, a tap anywhere on the visual and
 * one call a frame after construction all advance through addDialog, which closes the modal and
 * runs the done callback once the list is empty. Standard mode takes portraits from
 * captain_images; EventSystem mode takes the name, portrait and a theme colour from
 * event_characters. CURRENT holds the open dialog.
 */
using System;
using System.Collections.Generic;
using MiniJSON;
using UnityEngine;

public class ModalDialog : Modal
{
	public enum Mode
	{
		Standard,
		EventSystem
	}

	private List<object> _text;

	private Action _doneCallback;

	public static ModalDialog CURRENT;

	private TeletypeBetter _lastTeletype;

	private ModalDialog.Mode _mode;

	public ModalDialog(string ml, Action doneCallback, ModalDialog.Mode mode = ModalDialog.Mode.Standard)
	{
		_mode = mode;
		createVisual();
		_text = (Json.Deserialize(ml) as List<object>);
		setButton(new Action(addDialog), null);
		UIEventListener.Get(_visual).onClick += delegate(GameObject go)
		{
			addDialog();
		};
		// Shows the first entry a frame later, by which time _doneCallback has been set.
		Game.SINGLETON.WaitOneFrame(new Action(addDialog));
		_doneCallback = doneCallback;
	}

	public override void open()
	{
		CURRENT = this;
		base.open();
		_panel.transform.Find("Sprite").GetComponent<UISprite>().alpha = 0.75f;
	}

	public override void close()
	{
		CURRENT = null;
		base.close();
	}

	private void addDialog()
	{
		// Advancing past the last entry closes the dialog first, then runs _doneCallback, which
		// must not be null.
		if (_text.Count == 0)
		{
			close();
			_doneCallback();
		}
		else
		{
			// A line that is still typing is finished at once before the next one is added.
			if (_lastTeletype != null)
			{
				_lastTeletype.skipToEnd();
			}
			Dictionary<string, object> dictionary = _text[0] as Dictionary<string, object>;
			_text.RemoveAt(0);
			tray2CreateChicklet(dictionary, "chickletDialog", new Action<GameObject, Dictionary<string, object>>(populateChicklet), first("sharedTrayV"));
			// The final entry relabels the button.
			if (_text.Count == 0)
			{
				first("text", first("sharedOrangeButton")).GetComponent<UILabel>().text = Stringuistics.get("ModalDialog", "end_transmission");
			}
			tray2ScrollToBottom(first("sharedTrayV"));
		}
	}

	private void populateChicklet(GameObject chicklet, Dictionary<string, object> data)
	{
		string giverName = Convert.ToString(data["giver"]);
		string textToDisplay = Convert.ToString(data["text"]);
		string portrait = "crew1";
		if (_mode == Mode.EventSystem)
		{
			// A missing theme means friendly; the colours are NGUI tags: green, yellow for neutral
			// and red for hostile.
			string theme = (!data.ContainsKey("theme")) ? "friendly" : (string.Empty + data["theme"]);
			string color = "00ff00";
			if (theme == "neutral")
			{
				color = "ffff00";
			}
			else if (theme == "hostile")
			{
				color = "ff0000";
			}
			TypeRow<string, object> typeRow = TypeSelect.select("event_characters", Convert.ToInt32(data["giver"]));
			giverName = "[" + color + "]" + typeRow.getString("name", true) + "[-]";
			portrait = typeRow.getString("portrait", false);
		}
		else if (_mode == Mode.Standard)
		{
			portrait = Convert.ToString(TypeSelect.select("captain_images", data["image"])["image"]);
		}
		_lastTeletype = new TeletypeBetter(first("text", chicklet).GetComponent<UILabel>(), Convert.ToString(textToDisplay), 0.01f, 10, giverName + "\n");
		// A portrait of the form URL:address is loaded remotely; this check needs a portrait of at
		// least four characters.
		if (portrait.Substring(0, 4) == "URL:")
		{
			RemoteImageLoader.LoadImage(portrait.Substring(4), delegate(Material m)
			{
				GameObject go = first("portrait", chicklet);
				go.GetComponentInChildren<UISprite>().enabled = false;
				UITexture texture = go.AddComponent<UITexture>();
				UIWidget[] widgets = texture.GetComponentsInChildren<UIWidget>();
				foreach (UIWidget widget in widgets)
				{
					widget.pivot = UIWidget.Pivot.Top;
				}
				texture.enabled = true;
				texture.material = m;
				// Brought forward a frame later, after the texture is set up.
				Game.SINGLETON.WaitOneFrame(delegate
				{
					NGUITools.BringForward(go);
				});
				texture.MakePixelPerfect();
			});
			setImage("portrait", "crew1", null);
		}
		else
		{
			setImage("portrait", portrait, chicklet);
		}
	}
}
