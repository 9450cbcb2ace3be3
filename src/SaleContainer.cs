/*
 * Holds the data for one sale offer, built either from a player's sale row plus its sales_assigned
 * type or from explicit values. promo turns the payout JSON into readable text. cost, saleTimeLeft
 * and isActive are computed on each read from the VIP state and the current server time.
 */
using System;
using UnityEngine;
using System.Collections.Generic;

public class SaleContainer 
{
	private bool _isGlobal = true;

	public string urlBanner;
	public string title;
	public string payoutML;
	public string alliancePayoutML;
	public int startTime;
	public int endTime;
	public int maxBuys;
	public int iap;
	public int id;
	public int pops;
	private int _cost;

	public SaleContainer(ParadigmRow sale)
	{
		int saleType = sale.getInt("type");

		TypeRow<string, object> saleAssigned = TypeSelect.select("sales_assigned", saleType);

		// Sales built from a row are not global; the explicit constructor leaves _isGlobal at its
		// default of true.
		_isGlobal = false;

		// The sale starts assign_delay after the row's start_time; e.g. start 1000 and delay 60
		// give 1060.
		int startTime = sale.getInt("start_time") + saleAssigned.getInt("assign_delay");

		// An expired sale returns early and leaves all public fields at their defaults, so endTime
		// is 0 and isActive is false.
		if(ServerTime.get() > saleAssigned.getInt("duration") + startTime)
		{
			return;
		}

		this.id = saleType;
		this.title = saleAssigned.getString("promo", true);
		this.urlBanner = saleAssigned.getString("banner", true);
		this.startTime = startTime;
		// assign_delay is added again on top of a start that already includes it; e.g. start 1060,
		// duration 3600 and delay 60 give 4720.
		this.endTime = startTime + saleAssigned.getInt("duration") + saleAssigned.getInt("assign_delay");
		this.maxBuys = saleAssigned.getInt("max_buys");
		this.iap = saleAssigned.getInt("iap");
		this.payoutML = saleAssigned.getString("payout_ml", true);
		// Row-based sales carry no alliance payout, so hasAllianceGifts is false.
		this.alliancePayoutML = string.Empty;
		this.pops = saleAssigned.getInt("pops");
		_cost = saleAssigned.getInt("cost");
	}

	public SaleContainer(int id, string title, string banner, int startTime, int endTime, int cost, int maxBuys, int iap, string payoutML, string alliancePayoutML, int pops)
	{
		this.id = id;
		this.title = title;
		this.urlBanner = banner;
		this.startTime = startTime;
		this.endTime = endTime;
		this.maxBuys = maxBuys;
		this.iap = iap;
		this.payoutML = payoutML;
		this.alliancePayoutML = alliancePayoutML;
		this.pops = pops;
		_cost = cost;
	}

	/// <summary>
	/// Each payout entry adds its amount, an "x ", the name for its type, and ", ". Two entries
	/// give "5x A, 2x B, ", keeping the trailing comma. A type that matches no branch adds only the
	/// amount. Title and skin names go through Stringuistics templates, and a positive maxBuys
	/// appends the max_buys text.
	/// </summary>
	private string getPayoutString()
	{
		JSONContainer j = new JSONContainer(payoutML);
		string promo = string.Empty;

		List<object> payout = j.getList();

		for(int i = 0; i < payout.Count; i++)
		{
			JSONContainer json = payout[i] as JSONContainer;	

			promo += json.getValue("amount") + "x ";
			
			if(json.getValue("type").ToString() == "currency")
			{
				promo += TypeSelect.select("currencies", Convert.ToInt32(json.getValue("subtype"))).getString("name", true);
			}
			else if(json.getValue("type").ToString() == "xp_cards")
			{
				promo += TypeSelect.select("xp_cards", Convert.ToInt32(json.getValue("subtype"))).getString("name", true);
			}
			else if(json.getValue("type").ToString() == "title" ||
			        json.getValue("type").ToString() == "titles")
			{
				promo += Stringuistics.get("ModalSpecialSale", "title", TypeSelect.select("titles", Convert.ToInt32(json.getValue("subtype"))).getString("name", true));
			}
			else if(json.getValue("type").ToString() == "skin" ||
			        json.getValue("type").ToString() == "skins")
			{
				promo += Stringuistics.get("ModalSpecialSale", "skin", TypeSelect.select("skins", Convert.ToInt32(json.getValue("subtype"))).getString("name", true));
			}
			else if(json.getValue("type").ToString() == "drop")
			{
				promo += TypeSelect.select("drop_sets", Convert.ToInt32(json.getValue("subtype"))).getString("name", true);
			}

			promo += ", ";
		}

		if(maxBuys > 0)
		{
			promo += " ";
			promo += Stringuistics.get("SaleContainer", "max_buys", maxBuys.ToString());
		}

		return promo;
	}



	public string promo
	{
		get
		{
			return getPayoutString();
		}
	}

	public bool hasAllianceGifts
	{
		get
		{
			return alliancePayoutML != string.Empty;
		}
	}

	public int saleTimeLeft
	{
		get
		{
			// Negative once the sale has ended.
			return endTime - ServerTime.get();
		}
	}

	public bool isGlobal
	{
		get
		{
			return _isGlobal;
		}
	}

	public int cost
	{
		get
		{
			// The discounted price applies only while VIP time remains; e.g. cost 100 with a
			// discount of 0.8 gives 80. Math.Round rounds halves to even.
			int cost = (int)Math.Round(_cost * Game.ME.vipPackageDiscount);
			
			if(Game.ME.vipTimeLeft > 0)
			{
				return cost;
			}
			
			return _cost;
		}
	}
	
	public bool isActive
	{
		get
		{
			// Active from startTime inclusive up to endTime exclusive.
			return endTime > ServerTime.get() && startTime <= ServerTime.get();
		}
	}
}
