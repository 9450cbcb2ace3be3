/*
 * Describes one bottom button for ModalGeneral: its label, its prefab color, and a click action
 * wrapped to take the GameObject that createButtons' click registration passes.
 */
using UnityEngine;
public struct ModalGeneralButton
{
    //---------------------------------------------------------------
    // PUBLIC
    //---------------------------------------------------------------

    public string           label;
    public System.Action<GameObject>  callback;
    public string           color;

    //---------------------------------------------------------------
    // INIT
    //---------------------------------------------------------------

    public ModalGeneralButton( string label, System.Action callback = null, string color = "grey" )
    {
        this.label        = label;
        
        // A null callback becomes an empty action, so a click never invokes a null delegate.
        if ( callback == null ) callback = ()=>{};
        
        this.callback = (GameObject go) =>
        {
            callback();
        };

        this.color  = color;
    }
}
