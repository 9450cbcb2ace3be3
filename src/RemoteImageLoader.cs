using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Downloads images by address (each once) and hands each over as a material for a UITexture. A failed download is
/// logged and calls nothing back.
/// </summary>
public static class RemoteImageLoader
{
    private static readonly Dictionary<string, Material> LOADED = new Dictionary<string, Material>();

    public static void LoadImage(string url, Action<Material> done)
    {
        Material material;
        if (LOADED.TryGetValue(url, out material))
        {
            done(material);
            return;
        }
        Game.SINGLETON.StartCoroutine(load(url, done));
    }

    private static IEnumerator load(string url, Action<Material> done)
    {
        WWW www = new WWW(url);
        yield return www;
        if (!string.IsNullOrEmpty(www.error))
        {
            Debug.LogWarning("RemoteImageLoader: " + url + ": " + www.error);
            yield break;
        }
        Material material = new Material(Shader.Find("Unlit/Transparent Colored"));
        material.mainTexture = www.texture;
        LOADED[url] = material;
        done(material);
    }
}
