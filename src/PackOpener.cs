/*
 * Walks the player through opening packs with modal prompts, offering elite packs before free
 * ones. Each reply either opens one pack, opens all of them in a loop through the items-received
 * modal's CLOSE event, or stops. When the current pack type runs out, the player is moved on to
 * free packs or offered the shop. done reports the number of open requests sent.
 */
using System;
using System.Collections.Generic;

public class PackOpener
{
	private bool _openAll;
	/// <summary>
	/// Counts PackOpen requests sent, for the analytics event in done.
	/// </summary>
	private int _count;

	private Action _laterCallback;

	/// <summary>
	/// Holds the currency of the pack type currently being opened; the prompt methods set it.
	/// </summary>
	private int _opening = Currency.FREE_PACK;

	public PackOpener(Action laterCallback = null)
	{
		_laterCallback = laterCallback;

		// Elite packs are offered before standard packs.
		if (Game.ME.currency(Currency.PACK) > 0)
		{
			promptToOpenElite();
		}
		else if (Game.ME.currency(Currency.FREE_PACK) > 0)
		{
			promptToOpen();
		} 
		else
		{
			replyOpenNone();
		}
	}

	private void promptToOpenElite()
	{
		_opening = Currency.PACK; 
		
		List<ModalGeneralButton> buttons = new List<ModalGeneralButton>();

		Action failCallback = replyOpenNone;

		// Choosing "later" on elite packs goes on to the free-pack prompt when free packs remain.
		if (Game.ME.currency(Currency.FREE_PACK) > 0)
		{
			failCallback = promptToOpen;
		}

		buttons.Add(new ModalGeneralButton(Stringuistics.get("PackOpener", "later"), failCallback, "grey"));
		buttons.Add(new ModalGeneralButton(Stringuistics.get("PackOpener", "open"), replyOpenOne, "orange"));

		if (Game.ME.currency(Currency.PACK) > 1)
		{
			buttons.Add(new ModalGeneralButton(Stringuistics.get("PackOpener", "open_all"), replyOpenAll, "orange"));
		}
		
		// Passes the count and a plural suffix, which is empty for exactly one pack and "s"
		// otherwise.
		string body =
			Stringuistics.get("PackOpener", "open_elite",  Game.ME.currency(Currency.PACK).ToString(), Game.ME.currency(Currency.PACK) == 1 ? "" : "s");

		ModalGeneral modal = Game.CONTROLLER.modalLauncher.general(body, buttons, null, null, null);
	}

	private void promptToOpen()
	{
		_opening = Currency.FREE_PACK; 

		List<ModalGeneralButton> buttons = new List<ModalGeneralButton>();
		
		buttons.Add(new ModalGeneralButton(Stringuistics.get("PackOpener", "later"), replyOpenNone, "grey"));
		buttons.Add(new ModalGeneralButton(Stringuistics.get("PackOpener", "open"), replyOpenOne, "orange"));

		if (Game.ME.currency(Currency.FREE_PACK) > 1)
		{
			buttons.Add(new ModalGeneralButton(Stringuistics.get("PackOpener", "open_all"), replyOpenAll, "orange"));
		}
		
		string body =
		    Stringuistics.get("PackOpener", "open_pack",  Game.ME.currency(Currency.FREE_PACK).ToString(), Game.ME.currency(Currency.FREE_PACK) == 1 ? "" : "s");
		
		ModalGeneral modal = Game.CONTROLLER.modalLauncher.general(body, buttons, null, null, null);
	}

	private void replyOpenOne()
	{
		_openAll = false;

		openOne();
	}

	private void replyOpenAll()
	{
		_openAll = true;
		
		openOne();	
	}

	private void replyOpenNone()
	{
		if (_laterCallback != null)
		{
			_laterCallback();
		}

		done();	
	}

	private void openOne()
	{
		// When the current type is used up, noMorePacks decides what comes next, which also ends
		// an open-all loop.
		if (Game.ME.currency(_opening) <= 0)
		{
			noMorePacks();
			
			return;
		}

		// With fewer than 3 open item slots, ResolveSlots takes over, with openOne and done as its
		// callbacks.
		if (Game.ME.itemSlotsOpen < 3)
		{
			new ResolveSlots(3, openOne, done);

			return;
		}
		
		_count++;
		
		Game.CONTROLLER.server.PackOpen(_opening, packOpened);
	}

	private void packOpened(ServerRequest s)
	{
		ModalItemsReceived modal = Game.CONTROLLER.modalLauncher.itemsReceived(s, true);
		modal.CLOSE += itemsReceivedClosed;
	}

	private void itemsReceivedClosed(object sender, EventArgs args)
	{
		// In open-all mode each closed modal opens the next pack, until openOne finds none left.
		if (_openAll)
		{
			openOne();
		} 
		else if (Game.ME.currency(_opening) > 0)
		{
			// This prompts again for the same pack type that was just opened.
			if (_opening == Currency.PACK)
			{
				promptToOpenElite();
			}
			else
			{
				promptToOpen();
			}
		}
		else
		{
			noMorePacks();
		}
	}

	private void noMorePacks()
	{
		// Example: with 3 elite and 2 free packs, opening all elite sends 3 requests, and then
		// this branch prompts for the free packs.
		if (_opening == Currency.PACK &&  Game.ME.currency(Currency.FREE_PACK) > 0)
		{
			promptToOpen(); 
		}
		else
		{
			string body = Stringuistics.get("PackOpener", "no_packs");

			List<ModalGeneralButton> buttons = new List<ModalGeneralButton>();
			
			buttons.Add(new ModalGeneralButton(Stringuistics.get("PackOpener", "no_button"), done, "grey"));
			buttons.Add(new ModalGeneralButton(Stringuistics.get("PackOpener", "yes_button"), toShop, "orange"));
			
			ModalGeneral modal = Game.CONTROLLER.modalLauncher.general(body, buttons, null, null, null);
		}
	}

	private void toShop()
	{
		Game.CONTROLLER.modalLauncher.shop(ModalShop.ShopCategory.Packs, false);
		done();
	}

	private void done()
	{
		// No event is sent when no pack was opened.
		if (_count > 0)
		{
			PublishingAnalyticsEvent.withName("OpenPacks").withMetric("count", _count, false).submit();
		}
	}
}
