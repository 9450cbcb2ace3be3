/// <summary>
/// Announces a newly gained module type with its name, flat image and description, plays a sound on
/// open, and closes on the continue button.
/// </summary>
public class ModalNewModule : Modal {

	private ParadigmRow _module;

	private bool _firstFill = true;

	//----------------------------------------------------------------------------------------------

	public ModalNewModule(ParadigmRow module) {
		_module = module;

		createVisual();

		fill();
	}

	private void fill() {
		setText("textModalSubTitle", _module.type()["name"] + "");

		setImage("flat", _module.type()["flat"] + "");

		setText("textModalDescription", _module.type()["description"]);

		if (_firstFill) {
			setButton(close, null, "continue");
		}

		_firstFill = false;
	}


	public override void playOpen() {
		SoundPlayer.PlaySound("newModuleType");
	}

}
