// Stand-in for NGUI: UISprite (atlas and sprite name), UITexture (material) and UIAtlas.
using UnityEngine;

public class UIAtlas : MonoBehaviour { }

public class UISprite : UIWidget
{
    public UIAtlas atlas;
    public string spriteName = "";
}

public class UITexture : UIWidget
{
    public Material material;
}
