/// <summary>
/// Base for one tutorial step: run does nothing once the tutorial is skipped, and each subclass
/// must eventually call toNextStep. TutorialBlocker blocks or unblocks input and then advances at
/// once.
/// </summary>
public abstract class TutorialStep {
	protected Tutorial _tutorial;

	public abstract void tutorialStepAction();
	
	public TutorialStep(Tutorial tut) {
		_tutorial = tut;
	}

	public void run() {
		if (TutorialManager.skipped) {
			return;
		}

		tutorialStepAction();
	}
	
	public void finished() {
		_tutorial.toNextStep();
	}
}

public class TutorialBlocker : TutorialStep {
	private bool _block;

	public TutorialBlocker(bool block, Tutorial t) : base(t) {
		_block = block;
	}
	public override void tutorialStepAction () {
		if (_block) {
			UIBlocker.block(100);
		} else {
			UIBlocker.unblock();
		}

		_tutorial.toNextStep();
	}
}
