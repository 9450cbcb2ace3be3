/*
 * Shows one alliance module placement: its current and next upgrade effects, how far member
 * infusions have gone toward the next level, a list of contributors, and two buttons that infuse a
 * fifth or all of the player's module currency. updateCache recomputes every figure from the
 * placement row, its module type and the level functions. fill calls updateCache and then redraws
 * from those figures. On the first pass it also caches UI objects and asks the server for the
 * names of contributors the client does not know. The names reply and each infusion reply call
 * fill again.
 */
using Holoville.HOTween;
using System;
using System.Collections.Generic;
using UnityEngine;

public class ModalAllianceUpgradeModule : Modal
{
    private bool _firstFill = true;
    private ParadigmRow _modulePlacement;
	private TypeRow<string, object> _placementType;
	private TypeRow<string, object> _moduleType;
	private int _upgradeNow;
	private int _upgradeNext;
	private bool _maxUpgrade;
	/// <summary>
	/// Replaced by the module type's infuse value in updateCache before it is read.
	/// </summary>
	private int _currency = 18;
	private bool _noCobalt;
	private int _productionNow;
	private int _productionNext;
	private int _productionMax;
	private int _storageNow;
	private int _storageNext;
	private int _storageMax;
	private int _infusionNeededLast;
	private int _infusionNeededNext;
	private int _lowInfuse;
	private int _allInfuse;
	private long _totalInfused;
	private long _infuseGap;
	private GameObject _tray;
	private GameObject _maxedText;
	private GameObject _noInfusionsText;
	private GameObject _lowAM;
	private GameObject _allAM;
	private GameObject _amBar;
	private float _amProgress;
	/// <summary>
	/// Filled by contributionNamesCallback and read by fillInfusionChicklet.
	/// </summary>
	private Dictionary<int, string> _nameList;

    public ModalAllianceUpgradeModule(ParadigmRow modulePlacement)
	{
		_modulePlacement = modulePlacement;
		_nameList = new Dictionary<int, string>();
        createVisual();
        fill();
    }
	
	private void updateCache()
	{
		// The UI lookups and the name request happen only on the first pass, so later fills do not
		// repeat them.
		if (_firstFill) 
		{
			_tray = first("sharedTrayV");
			_maxedText = first("textModalMaxed");
			_noInfusionsText = first("textModalNoInfusions");
			_lowAM = first("lowAM");
			_allAM = first("allAM");
			_amBar = first("amProgressBar");
			getContributionNames();
		}
		
		_placementType = TypeSelect.select("alliance_module_placements", _modulePlacement.getInt("id"));
		_moduleType = TypeSelect.select("alliance_modules", _modulePlacement.getInt("type_id"));
		_currency = _moduleType.getInt("infuse");
		// Maxed once the current upgrade is at or above the type's max_upgrade.
		_maxUpgrade = _modulePlacement.getInt("upgrade") >= _moduleType.getInt("max_upgrade");
		string impact1FuncName = _moduleType.getString("impact1_func", false);
		string impact2FuncName = _moduleType.getString("impact2_func", false);
		_upgradeNow = _modulePlacement.getInt("upgrade");
		_upgradeNext = _upgradeNow + 1;
		// impact1 drives production and impact2 drives storage. Each is evaluated at the current,
		// next and max levels and floored.
		_productionNow = (int) Mathf.Floor(Functions.run(impact1FuncName, _upgradeNow));
		_productionNext = (int) Mathf.Floor(Functions.run(impact1FuncName, _upgradeNext));
		_productionMax = (int) Mathf.Floor(Functions.run(impact1FuncName, _moduleType.getInt("max_upgrade")));
		_storageNow = (int) Mathf.Floor(Functions.run(impact2FuncName, _upgradeNow));
		_storageNext = (int) Mathf.Floor(Functions.run(impact2FuncName, _upgradeNext));
		_storageMax = (int) Mathf.Floor(Functions.run(impact2FuncName, _moduleType.getInt("max_upgrade")));
		string upgradeCostFunction = _moduleType.getString("upgrade_cost_func", false);
		// The cost at a level serves as a threshold on total_infusion; level 1 has no earlier
		// threshold, so its baseline is 0.
		_infusionNeededLast = (int) Mathf.Floor(Functions.run(upgradeCostFunction, _upgradeNow));
		if (_upgradeNow == 1)
        	_infusionNeededLast = 0;
		// At max, the next cost is not recomputed, so the field keeps its previous value (0 on the
		// first pass).
		if (!_maxUpgrade)
			_infusionNeededNext = (int) Mathf.Floor(Functions.run(upgradeCostFunction, _upgradeNext));
		_noCobalt = Game.ME.currency(_currency) == 0;
		_totalInfused = Convert.ToInt64(_modulePlacement.getString("total_infusion"));
		_infuseGap = _infusionNeededNext - _totalInfused;
		// A fifth of the balance, floored; a balance of 23 gives 4.
		_lowInfuse = (int) Mathf.Floor( (float) Game.ME.currency(_currency) / 5);
		_allInfuse = Game.ME.currency(_currency);
		// Fraction of the way from this level's threshold to the next. For example, last 1000,
		// next 3000 and total 1500 give 500/2000 = 0.25.
		_amProgress = (_modulePlacement.getFloat("total_infusion") - _infusionNeededLast) / ((float)(_infusionNeededNext) - (float)_infusionNeededLast);
		string violarium = TypeSelect.select("currencies", _currency).getString("icon", false);
		setImage("icon", violarium, first("lowAM"), false);
		setImage("icon", violarium, first("allAM"), false);
	}

    private void fill()
    {
		updateCache();
		
        if (_firstFill)
        {
			// darkBox holds three panels. Type 4 keeps lab, type 1 keeps LastHits, and every other
			// type keeps building.
			if (_moduleType.getInt("id") == 4)
			{
				first("building", first("darkBox")).SetActive(false);
				first("LastHits", first("darkBox")).SetActive(false);
			}
			else if (_moduleType.getInt("id") == 1)
			{
				first("building", first("darkBox")).SetActive(false);
				first("lab", first("darkBox")).SetActive(false);
			}
			else
			{
				first("lab", first("darkBox")).SetActive(false);
				first("LastHits", first("darkBox")).SetActive(false);
			}
			setButton(tapLowAM, _lowAM, "button");
			setButton(tapAllAM, _allAM, "button");
		}
		
		if (_moduleType.getInt("id") == 4)
		{
			string impact1FuncName = _moduleType.getString("impact1_func", false);
			string impact2FuncName = _moduleType.getString("impact2_func", false);
			
			// Indexed 1 to 5 so the loop counter is also the index; entry 0 is never read.
			string[] downTimes = new string[] { "", "textModalCommonUp", "textModalRareUp", "textModalEpicUp", "textModalLegendaryUp", "textModalImmortalUp" };
			// Function 64 is the base time function all of the factor
			setText(downTimes[1], Helpers.TimeToHuman(Functions.run(TypeSelect.select("level_functions", 64).getString("level_func", false)), 2));
			for (int i = 2; i <= 5; i++)
			{
				// The tier's impact2 factor scales the impact1 value at each level, truncated to
				// int. For example, a factor of 1.5 and an impact1 of 3600 give 5400.
				float factor = Functions.run(impact2FuncName, i);
				int currentFactored = (int)(Functions.run(impact1FuncName, _upgradeNow) * factor);
				int nextFactored = (int)(Functions.run(impact1FuncName, _upgradeNext) * factor);
				setText(downTimes[i], Helpers.TimeToHuman(currentFactored, 2) + "->" + 
				                      Helpers.TimeToHuman(nextFactored, 2));
			}
			
		}
		else if (_moduleType.getInt("id") == 1)
		{
			// Type 1 shows the alliance's balances of currencies 37 to 41, one per row.
			setText("textModalImmortalUp", "x" + Game.ME.alliance.currency(41));
			setText("textModalLegendaryUp", "x" + Game.ME.alliance.currency(40));
			setText("textModalEpicUp", "x" + Game.ME.alliance.currency(39));
			setText("textModalRareUp", "x" + Game.ME.alliance.currency(38));
			setText("textModalCommonUp", "x" + Game.ME.alliance.currency(37));
		}
		else
		{
			setText("textModalProduction", Stringuistics.get("ModalAllianceUpgradeModule", "hourly_production") + _productionNow + (_maxUpgrade ? string.Empty : " -> "+_productionNext));
			setText("textModalStorage", Stringuistics.get("ModalAllianceUpgradeModule", "storage_max") + _storageNow + (_maxUpgrade ? string.Empty : " -> "+_storageNext));

			// Each bar compares the current value with the max-level value, so a maxed module
			// shows full bars.
			setProgress("hourlyProgressBar", (float) _productionNow / (float) _productionMax);
			setProgress("storageProgressBar", (float) _storageNow / (float) _storageMax);
		}

		setText("textModalDescription", _moduleType.getString("description"));
		setText("textModalInfuse", Stringuistics.get("ModalAllianceUpgradeModule", "upgrade_level", _moduleType.getString("name"), Convert.ToString(_upgradeNow)));
		
		// The tray is rebuilt on every fill. The no-infusions text stays visible only if the loop
		// adds no rows.
		trayClear(_tray, true);
		_noInfusionsText.SetActive(true);
		foreach (ParadigmRow r in Game.ME.alliance["alliance_module_infusions"].where("type", _modulePlacement.getInt("type")).sort("amount", true))
		{
			_noInfusionsText.SetActive(false);
			tray2CreateChicklet(r, "chickletMemberInfuse", fillInfusionChicklet, _tray);
		}
		
		// The infuse buttons show only when the module is not maxed and the player holds some
		// currency. Otherwise the message explains why, and the maxed message takes priority.
		_lowAM.SetActive(!_maxUpgrade && !_noCobalt);
		_allAM.SetActive(!_maxUpgrade && !_noCobalt);
		_maxedText.SetActive(_maxUpgrade || _noCobalt);
		_maxedText.GetComponent<UILabel>().text = _maxUpgrade ? Stringuistics.get("ModalAllianceUpgradeModule", "upgraded_max") : Stringuistics.get("ModalAllianceUpgradeModule", "no_currency_to_upgrade", TypeSelect.select("currencies", _currency).getString("name"));
		
		if (!_maxUpgrade && !_noCobalt)
		{
			setText("iconText", "" + _lowInfuse, _lowAM);
			setText("iconText", "" + _allInfuse, _allAM);
		}
		
		if (!_maxUpgrade)
		{
			// Progress within the current level. With total 1500, last 1000 and next 3000 it reads
			// 500/2000.
			setText("progressBarText", "" + (_totalInfused - _infusionNeededLast) + "/" + (_infusionNeededNext - _infusionNeededLast));
			setProgress("amProgressBar", _amProgress);
		}
		else
			_amBar.SetActive(false);
		
		setImage("icon", _moduleType.getString("flat", false), first("imageBox"), false);
		
		_firstFill = false;
    }
	
	private void fillInfusionChicklet(GameObject c, ParadigmRow r)
	{
		// The user id is read as a string for the model lookup and as an int for the name cache.
		User u = Game.MODEL.get(r.getString("userid"), "user") as User;
		// A name of "0" means the user's name is unknown locally. The name fetched from the server
		// is used if that user's id was in the reply.
		if (u.val("name").ToString().Equals("0") && _nameList.ContainsKey(r.getInt("userid")))
		{
			setText("textChickletName", _nameList[r.getInt("userid")].Trim(), c);
		}
		else
		{
			setText("textChickletName", u.val("name").ToString().Trim(), c);
		}
		setText("textChickletInfusedValue", r.getString("amount"), c);
	}

	private void getContributionNames()
	{
		// Collects the ids of users whose local name is "0" as a comma list, such as "12,40,". The
		// trailing comma is trimmed, and the request is sent only if the list is not empty.
		string userList = string.Empty;
		foreach (ParadigmRow r in Game.ME.alliance["alliance_module_infusions"].where("type", _modulePlacement.getInt("type")))
		{
			User u = Game.MODEL.get(r.getString("userid"), "user") as User;
			if (u.val("name").ToString().Equals("0"))
			{
				userList += r.getString("userid") + ",";
			}
		}
		
		if (!userList.Equals(string.Empty))
		{
			Game.CONTROLLER.server.GetAllianceContributionNames(userList.TrimEnd(new char[]{','}), contributionNamesCallback);
		}
	}

	private void contributionNamesCallback(ServerRequest r)
	{
		// Names are read only when userList is a dictionary; its keys are user ids as strings.
		// fill runs either way.
		object names = r.parsed["userList"];
		if (names is Dictionary<string, object>)
		{
			Dictionary<string, object> namesDict = names as Dictionary<string, object>;
			foreach (KeyValuePair<string, object> kv in namesDict)
			{
				_nameList.Add(Convert.ToInt32(kv.Key), kv.Value.ToString());
			}
		}
		
		fill();
	}

    private void tapLowAM()
    {
		// The animation starts at once without waiting for the reply, and the reply triggers a
		// full redraw.
		Game.CONTROLLER.server.AllianceModuleInfuse(_modulePlacement, _lowInfuse, delegate(ServerRequest s) 
		{
			fill();
		});

		infuseAnimation();
    }

    private void tapAllAM()
    {
		Game.CONTROLLER.server.AllianceModuleInfuse(_modulePlacement, _allInfuse, delegate(ServerRequest s) 
		{
			fill();
		});

		infuseAnimation();
    }

    private void infuseAnimation()
    {
        SoundPlayer.PlaySound("drill");
        // Fades the burst in over 0.25, spins it two full turns over 2 with a relative rotation,
        // and fades it out after a 1.5 delay. The angle is reset first so every play starts from
        // zero.
        UISprite _burstImage = first("burst").GetComponent<UISprite>();
        Transform _burstTransform = first("burst").transform;

        HOTween.To(_burstImage, 0.25f, "alpha", 1f);
        _burstTransform.eulerAngles = Vector3.zero;
        HOTween.To(_burstTransform, 2, new TweenParms().Prop("rotation", new Vector3(0, 0, 720), true).Ease(EaseType.EaseInOutCubic));
        HOTween.To(_burstImage, 0.25f, "alpha", 0f, false, EaseType.Linear, 1.5f);
    }
}
