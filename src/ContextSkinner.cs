/*
 * Runs the ship skinner for the one ship row passed in, which goes to the renderer module; the
 * mode is set to SHIP_SKINNER.
 */
using UnityEngine;

/**
 *  @desc       This context runs the Skinner.
 */
public class ContextSkinner : Context
{
	private ParadigmRow _ship;
	
    public ContextSkinner(ParadigmRow ship)
    {
		_ship = ship;
		_mode = Context.CONTEXT_MODE.SHIP_SKINNER;
    }

    /* INTERFACE context */
    protected override void addModules()
    {
        base.addModules();
        
        addModule(new ItemFactory(this));
        addModule(new UIScreenSkinner());
        addModule(new SkinnerShipRenderer(_ship));
        addModule(new SkinnerInteractions());
    }
    
    public override void dispose ()
    {
        base.dispose();
    }
}
