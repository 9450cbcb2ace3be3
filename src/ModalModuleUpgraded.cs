/// <summary>
/// Shows a module's level-up from the previous level to its current "upgrade" value, with its
/// type's art and upgrade text, and closes on the claim button.
/// </summary>
public class ModalModuleUpgraded : Modal {

	private ParadigmRow _module;

	private bool _firstFill = true;

	//----------------------------------------------------------------------------------------------

	public ModalModuleUpgraded(ParadigmRow module) {
		_module = module;

		createVisual();

		fill();
	}

	private void fill() {
		setText("textModalSubTitle", _module.type()["name"] + " New Level:");

		// The old level is derived, not stored: an upgrade of 4 shows 3, then 4.
		setText("oldLevel", (System.Convert.ToInt32(_module["upgrade"]) - 1) + "");
		setText("newLevel", System.Convert.ToInt32(_module["upgrade"]) + "");

		setImage("flat", _module.type()["flat"] + "");

		string description = _module.type()["upgrade"] + "";

		if (description.Contains("%IMPACT1")) {
			// The placeholder gets the type's impact1 function evaluated at the new level, cut to
			// an integer.
			description = description.Replace("%IMPACT1", (int)Functions.run(_module.type()["impact1_func"], _module["upgrade"]) + "");
		}

		setText("textModalDescription", description);

		if (_firstFill) {
			setButton(clickClaim, null, "claimButton");
		}

		_firstFill = false;
	}

	private void clickClaim() {
		close();
	}

	public override void playOpen() {
		SoundPlayer.PlaySound("baseImproved");
	}

}
