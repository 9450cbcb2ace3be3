using System;
using System.Collections.Generic;
using UnityEngine;
using Holoville.HOTween;

/// <summary>
/// A text that rises over an item for a second and then goes back to the OneUpPool.
/// </summary>
public class BaseOneUpText : MonoBehaviour
{
	private const float RISE = 40f;
	private const float REPEAT_SECONDS = 1f;

	/// <summary>
	/// With once, the same text is not shown again over the same item within REPEAT_SECONDS (the item's OneUpLog keeps
	/// when each text was last shown).
	/// </summary>
	public void run(GameObject owner, string text, Color color, bool once)
	{
		BaseItem item = owner.GetComponent<BaseItem>();
		if (once && item != null)
		{
			if (item.OneUpLog == null) item.OneUpLog = new Dictionary<string, DateTime>();
			DateTime last;
			if (item.OneUpLog.TryGetValue(text, out last) && (DateTime.Now - last).TotalSeconds < REPEAT_SECONDS)
			{
				done();
				return;
			}
			item.OneUpLog[text] = DateTime.Now;
		}
		GetComponent<TextMesh>().text = text;
		GetComponent<MeshRenderer>().material.color = color;
		transform.position = owner.transform.position;
		HOTween.To(transform, 1f, new TweenParms().Prop("position", transform.position + Vector3.up * RISE).OnComplete(done));
	}

	private void done()
	{
		Game.CONTROLLER.context.getModule<OneUpPool>().returnToPool(gameObject);
	}
}
