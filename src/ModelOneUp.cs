/*
 * Spawns a currency's model at a host's position, floats it up 100 units over one second after a
 * random delay of up to 0.25 s, and then destroys it. When the model name is empty, nothing is
 * spawned.
 */
using UnityEngine;
using Holoville.HOTween;

public class ModelOneUp : MonoBehaviour 
{
	public static GameObject Create(GameObject host, int currencyTypeId)
	{
		var model = System.Convert.ToString(TypeSelect.select("currencies", currencyTypeId)["model"]);
		if(model != string.Empty)
		{
			var icon1 = Helpers.create("etc/" + model);
            icon1.AddComponent<ModelOneUp>();
			icon1.transform.position = host.transform.position;
		}
		// Returns null even when a model was spawned.
		return null;
	}

    void Start()
    {
        Vector3 pos = transform.position;
        pos += new Vector3(0, 100, 0);
        HOTween.To(gameObject.transform, 1.0f, new TweenParms().Prop("position", pos).Delay(Random.Range(0f, 0.25f)).OnComplete(done));
    }

    private void done()
    {
        Destroy(gameObject);
    }
}
