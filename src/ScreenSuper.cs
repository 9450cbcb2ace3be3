/*
 * Base screen module: start builds the screen's GameObject from a prefab path derived from the
 * concrete class name, and dispose destroys it. The helpers find named widgets under that object
 * and wire click callbacks to them.
 */
using UnityEngine;

public class ScreenSuper : IModule
{
	protected GameObject _visual; //Main screen object
	
	public virtual void start()
	{
		createVisual();
	}
	
	public virtual void dispose()
	{
		GameObject.Destroy(_visual);
	}

	/// <summary>
	/// The widget named widgetName must exist under root, or under the screen visual when root is
	/// null. If that widget has no BoxCollider itself, the click is attached to the first
	/// descendant that has one.
	/// </summary>
	public void setButton(System.Action callback, GameObject root = null, string widgetName = "button")
	{
		GameObject button = first(widgetName, root);

		if(button.GetComponent<BoxCollider>() == null)
		{
			button = button.GetComponentInChildren<BoxCollider>().gameObject;
		}
		
		UIEventListener.Get(button).onClick += delegate(GameObject x) {
			callback ();
		};
	}
	
	protected void createVisual()
	{
		//Create a visual thru convention. We transform screenName into its asset path, look it up, and create it
		string screenName = char.ToLowerInvariant(this.GetType().Name[0]) + this.GetType().Name.Substring(1);

		// A subclass named MainMenu loads "ui/screens/mainMenu".
		_visual = Helpers.create("ui/screens/" + screenName);
	}

	public GameObject first(string widgetName, GameObject root = null)
	{
		if(root == null)
			root = _visual;
		// GetComponentsInChildren includes root's own Transform, so root itself can match. The
		// first match in that order wins, and null means there was no match.
		Transform[] all = root.transform.GetComponentsInChildren<Transform>();
		for(int i=0; i < all.Length; i++)
		{	
			if(all[i].name == widgetName)
				return all[i].gameObject;
		}
		
		return null;
	}
}
