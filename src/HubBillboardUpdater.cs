/*
 * Shows a crew counter on the hub billboard, such as 3 of 5, and hides it when the default fleet's
 * crew is at or above its maximum. It is also hidden while viewing another base or when
 * sectorStars(2) is not above zero. It redraws on each update of the player's crew rows.
 * updateListener removes any old handler first, so the handler is never added twice. dispose
 * clears the billboard and stops listening.
 */
using System;
using UnityEngine;


public class HubBillboardUpdater : IModule
{

	private GameObject _billBoardCounter;
	private bool _isListening = false;
	private ParadigmRowSet _crew;
	
	public HubBillboardUpdater()
	{
		
	}

	public void start()
	{
		_billBoardCounter = Game.CONTROLLER.contextFleet.getModule<FleetHubFleetSelector>().hub.gameObject.transform.Find("crewText").gameObject;
		_crew = Game.ME["crew"];
		updateListener();
		updateCrewCounterBillboard();
	}

	public void updateCrewCounterBillboard()
	{
		updateCrewCounterBillboard(null, null);
	}

	public void dispose()
	{
		_billBoardCounter = null;
		stopListening();
	}

	void updateListener()
	{
		stopListening();
		_crew.UPDATE += updateCrewCounterBillboard;
		_isListening = true;
	}

	void stopListening()
	{
		if (_isListening)
		{
			_crew.UPDATE -= updateCrewCounterBillboard;
			_isListening = false;
		}
	}

	void updateCrewCounterBillboard(object o, ParadigmEventArgs e)
	{
		// Also guards updates that arrive after dispose has cleared the billboard.
		if (Game.ME == null || _billBoardCounter == null)
		{
			return;
		}
		
		int notSetup = Game.ME.getCrewCountOfDefaultFleet();
		int maxCount = Game.ME.getCrewMaxOfDefaultFleet();

		if (notSetup >= maxCount || (Game.CONTROLLER.context as ContextFleet).isViewing || Game.ME.sectorStars(2) <= 0)
		{
			_billBoardCounter.SetActive(false);
		}
		else
		{
			_billBoardCounter.SetActive(true);
			TextMesh mesh = _billBoardCounter.transform.Find("text").GetComponent<TextMesh>();
			String str = Stringuistics.get("HubBillboardUpdater", "crew_size",
				new String[]
				{ notSetup.ToString(), maxCount.ToString() });
			mesh.text = str;
		}
	}
	
}
