using System;
using UnityEngine;

/// <summary>
/// Craft skins from the skins table: each is an image at the skin's address (under the game server when relative),
/// fetched anew for each version. LoadSkin makes a material for a craft's model from it; LoadTextureFromBundle shows
/// it on a UITexture.
/// </summary>
public static class SkinLoader
{
    public static void LoadSkin(string skin, int version, string modelName, Action<Material> done)
    {
        RemoteImageLoader.LoadImage(url(skin, version), delegate(Material image)
        {
            Material material = new Material(Helpers.getCraftOriginalMaterial(modelName));
            material.mainTexture = image.mainTexture;
            done(material);
        });
    }

    public static void LoadTextureFromBundle(string skin, int version, UITexture texture, Action done = null)
    {
        RemoteImageLoader.LoadImage(url(skin, version), delegate(Material image)
        {
            if (texture != null)
            {
                texture.material = image;
            }
            if (done != null)
            {
                done();
            }
        });
    }

    private static string url(string skin, int version)
    {
        return (skin.Contains("://") ? skin : Config.SERVER + skin) + "?v=" + version;
    }
}
