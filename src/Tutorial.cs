/*
 * Runs a tutorial as an ordered list of steps, one at a time. A subclass adds its steps in its
 * constructor. run starts at a given index unless isTutorialComplete already holds. Each step
 * calls toNextStep when it finishes. Running past the last step reports progress for _id to the
 * server and asks the manager for the next tutorial.
 */
using System.Collections.Generic;
using UnityEngine;

public abstract class Tutorial
{
    protected TutorialManager _manager;
    
	private static int tutorialNumber = 0;
    private int _id = 0;

    private List<TutorialStep> _steps = new List<TutorialStep>();

    private int _curStep = 0;

    public Tutorial(TutorialManager manager)
    {
        _steps = new List<TutorialStep>();
        // The static counter numbers tutorials in construction order, so the first one built gets
        // id 1 and the second gets id 2.
        tutorialNumber++;
        _id = tutorialNumber;

        _manager = manager;
    }

    public void addStep(TutorialStep s)
    {
        _steps.Add(s);
    }

    public void run(int step = 0)
    {
        Debug.Log(this.GetType().ToString() + " step: " + this._curStep);
        if (this.isTutorialComplete() == true)
        {
            tutorialComplete();
        }
        else
        {
            // _curStep is stored here so that a later toNextStep continues from the index passed
            // in rather than from zero.
            this._curStep = step;
            this._steps[step].run();        
        }
    }

    public void toNextStep()
    {
        _curStep++;
        
        if (_curStep < this._steps.Count)
        {
            this._steps[this._curStep].run();
        }
        else
        {
			Debug.Log( GetType() + " is complete!");
            tutorialComplete();
        }


    }

    public abstract bool isTutorialComplete();


    public virtual void tutorialComplete()
    {
        Game.CONTROLLER.server.SetTutorialProgress(_id, null);
        _manager.doNextTutorial();
    }
}
