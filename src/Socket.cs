using System;
using System.Collections;
using UnityEngine;

/// <summary>
/// The scene's "Socket" object: the UI atlases that the screens draw from, and delayed calls on the engine's frames.
/// </summary>
public class Socket : MonoBehaviour
{
    // Atlas objects that the scene assigns; one left unassigned is taken from the Socket's child of that name.
    public GameObject UI_ATLAS;
    public GameObject FLATS;
    public GameObject CREW;
    public GameObject ALLIANCE_ATLAS;
    public GameObject ABILITY_ICONS_ATLAS;
    public GameObject ALTAS2;

    protected void Awake()
    {
        UI_ATLAS = UI_ATLAS ?? transform.Find("UI_ATLAS").gameObject;
        FLATS = FLATS ?? transform.Find("FLATS").gameObject;
        CREW = CREW ?? transform.Find("CREW").gameObject;
        ALLIANCE_ATLAS = ALLIANCE_ATLAS ?? transform.Find("ALLIANCE_ATLAS").gameObject;
        ABILITY_ICONS_ATLAS = ABILITY_ICONS_ATLAS ?? transform.Find("ABILITY_ICONS_ATLAS").gameObject;
        ALTAS2 = ALTAS2 ?? transform.Find("ALTAS2").gameObject;
    }

    public UIAtlas AtlasUI { get { return UI_ATLAS.GetComponent<UIAtlas>(); } }
    public UIAtlas AtlasFlats { get { return FLATS.GetComponent<UIAtlas>(); } }
    public UIAtlas AtlasCrew { get { return CREW.GetComponent<UIAtlas>(); } }
    public UIAtlas AtlasAlliance { get { return ALLIANCE_ATLAS.GetComponent<UIAtlas>(); } }
    public UIAtlas AtlasAbilityIcons { get { return ABILITY_ICONS_ATLAS.GetComponent<UIAtlas>(); } }
    public UIAtlas Atlas2 { get { return ALTAS2.GetComponent<UIAtlas>(); } }

    /// <summary>
    /// Calls back on the next frame.
    /// </summary>
    public void WaitOneFrame(Action callback)
    {
        StartCoroutine(waitOneFrame(callback));
    }

    /// <summary>
    /// Calls back once the given seconds of game time have passed (none: on the next frame).
    /// </summary>
    public void DelayedCallback(Action callback, float seconds = 0f)
    {
        StartCoroutine(delayedCallback(callback, seconds));
    }

    private IEnumerator waitOneFrame(Action callback)
    {
        yield return null;
        callback();
    }

    private IEnumerator delayedCallback(Action callback, float seconds)
    {
        yield return new WaitForSeconds(seconds);
        callback();
    }
}
