/*
 * Shows a counter dot with the number of salvage actions available, recounting whenever currencies
 * update or the salvage processor activates until dispose unsubscribes both.
 */
using UnityEngine;

public class UISalvageIndicator
{
	private GameObject _button;
	private UIWidget _dot;
	private UILabel _dotText;

	public UISalvageIndicator(GameObject button)
	{
		_button = button;
		_dot = _button.transform.Find("counter").GetComponent<UIWidget>();
		_dotText = _button.transform.Find("counter").GetComponentInChildren<UILabel>();

		Game.ME["currencies"].UPDATE += update;
		ModalSalvageProcessor.PROCESSOR_ACTIVATED += updateCount;

		update();
	}

	public static int count
	{
		get {
			// One for an activation dot, plus the salvage currency only when an alliance source is
			// active; e.g. activatable, 2 sources and 3 salvages give 4, and with no sources it
			// gives 1.
			return (canActivate ? 1 : 0) + (allianceActives > 0 ? salvages : 0);
		}
	}

	public void dispose()
	{
		Game.ME["currencies"].UPDATE -= update;
		ModalSalvageProcessor.PROCESSOR_ACTIVATED -= updateCount;
	}

	private void update(object sender = null, ParadigmEventArgs args = null)
	{
		updateCount();
	}

	private void updateCount()
	{
		int c = count;
		_dotText.text = c + "";
		// The dot is hidden at zero while its label still holds "0".
		_dot.alpha = (c == 0 ? 0 : 1);
	}

	private static bool canActivate
	{
		get {
			return ModalSalvageProcessor.hasActivateDot;
		}
	}

	private static int allianceActives
	{
		get {
			return ModalSalvageProcessor.activeSources;
		}
	}

	private static int salvages
	{
		get {
			return Game.ME.currency(55);
		}
	}
}
