/*
 * Shows the end-of-battle summary: the constructor builds the visual, clears the static REPLAY
 * flag and fills the victory or defeat banner, the fleet power label and four summary sections.
 * The collect and replay buttons both end in tapCollect. It sends the summary through the supplied
 * callback and closes. If there are fewer open item slots than items won, it first opens an
 * inventory-full modal and waits for that modal's CLOSE event.
 */
using System;

public class ModalBattleSummaryNew:Modal
{
	/// <summary>
	/// Static, so it outlives this modal; each new summary resets it to false and only tapReplay
	/// sets it.
	/// </summary>
	public static bool REPLAY = false;
	private bool _victory;
	private Action _sendSummaryCallback;
	
	private UIBattleSummaryShips _shipFill;
	private UIBattleSummaryCurrency _currencyFill;
	private UIBattleSummaryItems _itemFill;
	private UIBattleSummaryObjectives _objectivesFill;
	
	private UILabel _textVictory;
	
	public ModalBattleSummaryNew (bool victory, Action sendSummaryCallback)
    {
        createVisual();
        REPLAY = false;
        _victory = victory;
        _sendSummaryCallback = sendSummaryCallback;
        
        _textVictory = _visual.transform.Find("top/textDefeatedContainer/textDefeated").GetComponent<UILabel>();
		
		fill();
    }
	
	void fill()
	{		
		setupButtons();
		
		fillVictory();
		
		_visual.transform.Find("top/fleetUpgrade/textFleetPowerContainer/textFleetPower").GetComponent<UILabel>().text = "FP: "+ Game.ME.totalFleetPower.ToString() ;
		
		_shipFill = new UIBattleSummaryShips();
		_currencyFill = new UIBattleSummaryCurrency();
		_itemFill = new UIBattleSummaryItems();
		_objectivesFill = new UIBattleSummaryObjectives();

	}
	
	void fillVictory ()
	{
		// Exactly one of the two banner containers stays active, chosen by the victory flag.
		_visual.transform.Find("top/textDefeatedContainer").gameObject.SetActive(!_victory);
		_visual.transform.Find("top/textVictoryContainer").gameObject.SetActive(_victory);
	}
	
	private void setupButtons ()
	{
		_visual.transform.Find("bottom/collectButton/button").GetComponent<UIButton>().onClick.Add(new EventDelegate(new EventDelegate.Callback(tapCollect)));
		_visual.transform.Find("bottom/replayButton/button").GetComponent<UIButton>().onClick.Add(new EventDelegate(new EventDelegate.Callback(tapReplay)));
	}
	
	void tapCollect ()
	{
		if (Game.ME.itemSlotsOpen < _itemFill.numberOfItems())
		{
			// Passes the overflow count: with 2 open slots and 5 items, getItems receives 3.
			ModalInventoryFull modal = Game.CONTROLLER.modalLauncher.summaryInventoryFull(_itemFill.getItems(_itemFill.numberOfItems() - Game.ME.itemSlotsOpen), null);
			
			modal.CLOSE += fullModalClose;
		}
		else
		{
			_sendSummaryCallback();
			close();
		}
	}
	
	void tapReplay ()
	{
		// Set before the shared collect path, so it is already true when the summary callback
		// runs.
		REPLAY = true;
		tapCollect();
	}
	
	void fullModalClose (object sender, EventArgs e)
	{
		_sendSummaryCallback();
		close();
	}
}
