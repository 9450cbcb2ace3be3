/*
 * Wraps one UI prefab instance, made by Helpers.create from "ui/chicklets/" plus a name, and gives
 * setters that change its widgets by name. Each setter finds its widget through first, which
 * searches the visual, or a root passed in, and takes the first object whose name matches. The
 * setters then change sprites, labels, click handlers or rarity trim on that object. Once dispose
 * has run, the visual is null, so any setter called without a root throws.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class Chicklet
{
	static private Dictionary<string, GameObject> _RESOURCES = new Dictionary<string, GameObject>();
	
	/// <summary>
	/// Default search root for every lookup through first; set once by the constructor and cleared
	/// by dispose.
	/// </summary>
	protected GameObject _visual;
	protected Tray _tray;

	public Chicklet(string chickletName, Tray tray)
	{
		_tray = tray;
		
		// The name only picks the prefab path; for example "reward" loads "ui/chicklets/reward".
		_visual = Helpers.create("ui/chicklets/" + chickletName);
	}
	
	public virtual void dispose()
	{
		NGUITools.Destroy(_visual);
		_visual = null;
        _tray = null;
	}
	
	public void setImage(string widgetName, string spriteName, GameObject root = null, bool readjustSize = true)
	{
		// first returns null when no widget matches, so a missing name or a widget without a
		// UISprite throws here.
		first(widgetName, root).GetComponent<UISprite>().spriteName = spriteName;
        // MakePixelPerfect resizes the widget to the new sprite's native size; this runs a second
        // search by name.
        if (readjustSize) first(widgetName, root).GetComponent<UISprite>().MakePixelPerfect();
	}
	
	public void setText(string widgetName, object text, GameObject root = null)
	{
		// Convert.ToString accepts numbers and other values, and turns a null into an empty
		// string.
		first(widgetName, root).GetComponent<UILabel>().text = Convert.ToString(text);
	}
	
	public void setPressAndHoldButton(Action callbackBefore, Action callbackAfter, GameObject root = null, string widgetName = "button")
	{
		GameObject parent = first(widgetName, root);
		// When the named object has no BoxCollider, the first collider found among its children
		// takes the input; if none exists, this throws.
		if (parent.GetComponent<BoxCollider>() == null)
			parent = parent.GetComponentInChildren<BoxCollider>().gameObject;
		new SinglePressAndHold(callbackBefore, callbackAfter, parent);
	}
	
	public void setButton(Action callback, GameObject root = null, string widgetName = "button")
	{
		GameObject parent = first(widgetName, root);
		if (parent.GetComponent<BoxCollider>() == null)
			parent = parent.GetComponentInChildren<BoxCollider>().gameObject;
		// Handlers are added, not replaced, so binding the same widget twice runs the callback
		// twice per click.
		UIEventListener.Get(parent).onClick += delegate (GameObject args) {
			callback();
		};
	}
	
	//
	// Helper method to set the atlas and sprite of your materials from an [atlas, sprite] pair
	//
	public void setAtlasAndSprite(object[] atlasAndSprite, GameObject image, bool readjustSize = false)
	{
		// Index 0 must hold the UIAtlas and index 1 the sprite name; a value of the wrong type
		// becomes null through the "as" casts.
		setAtlasAndSprite(atlasAndSprite[0] as UIAtlas, atlasAndSprite[1] as string, image, readjustSize);
	}
	
	//
	// Give it an UIAtlas and a string sprite name.  If the image has no UISprite of its own,
	// the first UISprite found among its children is updated instead.
	//
	public void setAtlasAndSprite(UIAtlas atlas, string sprite, GameObject image, bool readjustSize = false)
	{
		UISprite mat = image.GetComponent<UISprite>();
		if (mat == null) mat = image.GetComponentInChildren<UISprite>();
		mat.atlas = atlas;
		mat.spriteName = sprite;
		if (readjustSize) mat.MakePixelPerfect();
	}
	
	public GameObject first(string widgetName, GameObject root = null)
	{
		if (root == null)
			root = _visual;
		// The list includes the root itself and, by Unity's default, only active descendants.
		Transform[] all = root.transform.GetComponentsInChildren<Transform>();
		for (int i = 0; i < all.Length; i++)
		{
			// Matching is by exact name, and the first hit in traversal order wins; later objects
			// with the same name are never reached.
			if (all[i].name == widgetName)
				return all[i].gameObject;
		}
		return null;
	}
	
	// Helper for adjusting the trim of the chicklets on all these pieces
	public void setRarity(string widgetName, object rarity, GameObject root = null)
	{
		GameObject trim = first(widgetName, root);
		string sprite = trim.GetComponent<UISprite>().spriteName;
		// The current sprite's prefix picks which entry of the rarity row to use: a
		// "FRAME_THIN..." sprite gets the "thin" entry. A sprite with neither prefix keeps its
		// image, but the labels below are still recoloured.
		if (sprite.StartsWith("FRAME_MAIN"))
			trim.GetComponent<UISprite>().spriteName = TypeSelect.select("rarities", Convert.ToInt32(rarity))["frame"] as string;
		else if (sprite.StartsWith("FRAME_THIN"))
			trim.GetComponent<UISprite>().spriteName = TypeSelect.select("rarities", Convert.ToInt32(rarity))["thin"] as string;
		
		// Title and description are searched under the trim object, not under the whole visual, so
		// they must be nested inside it.
		GameObject title = first("textChickletTitle", trim);
		if (title != null)
			title.GetComponent<UILabel>().color = Helpers.stringToColor(TypeSelect.select("rarities", Convert.ToInt32(rarity))["text_color"] as string);
			
		GameObject description = first("textChickletDescription", trim);
		if (description != null)
			description.GetComponent<UILabel>().color = Helpers.stringToColor(TypeSelect.select("rarities", Convert.ToInt32(rarity))["text_color"] as string);
	}
	
	public GameObject visual {get{return _visual;}}
    public Tray tray {get{return _tray;}}
}
