/*
 * Works as a factory for the game's modal dialogs. Most methods build one specific modal, call
 * open() on it, and return it, so the caller keeps a handle it can close or configure; the void
 * ones open a modal and keep no handle. Some methods check the game state before opening anything:
 * the sale popups give way when any modal is already open, and moduleUpgrade, battle and apForge
 * look at sector stars or alliance operation tiers and may show a message instead. The helpers
 * general and basicMessage build ModalGeneral dialogs from a message and a button list, and
 * several other methods in this class reuse them. The class has no fields, and some methods reach
 * it again through Game.CONTROLLER.modalLauncher instead of this.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class ModalLauncher 
{
    /// <summary>
    /// The constructor is empty because the launcher keeps no state between calls.
    /// </summary>
    public ModalLauncher() {}

	/// <summary>
	/// Picks a ModalGeneral constructor from the optional strings it was given. update is used only
	/// when title is also set, so general("Hi", null, null, null, "x") drops "x" and falls through
	/// to the message-only overload. A null buttons argument becomes an empty list, so the
	/// constructor never receives null there.
	/// </summary>
	public ModalGeneral general(string message, List<ModalGeneralButton> buttons = null, CurrencyAmount ca = null, string title = null, string update = null)
	{
		if (buttons == null)
			buttons = new List<ModalGeneralButton>();
		
		ModalGeneral mg;
		
		if (update != null && title != null)
			mg = new ModalGeneral(title, message, update, buttons, ca);
		else if (title != null)
			mg = new ModalGeneral(title, message, buttons, ca);
		else
			mg = new ModalGeneral(message, buttons, ca);
		// The dialog is opened before it is returned, so callers get a live modal they can close
		// later; salvageProcessor relies on this for its loading message.
		mg.open();

		return mg;
	}

    /// <summary>
    /// Builds a dialog with one grey button. A null or empty buttonText is replaced by the
    /// localized okay label. callback is passed on unchanged, even when it is null.
    /// </summary>
    public ModalGeneral basicMessage(string text, string buttonText = null, System.Action callback = null)
    {
        if (string.IsNullOrEmpty(buttonText))
        {
            buttonText = Stringuistics.get("ModalLauncher", "okay_button");
        }
        var btns = new List<ModalGeneralButton> { new ModalGeneralButton(buttonText, callback, "grey") };
        var mg = new ModalGeneral(text, btns, null);
        mg.open();
        return mg;
    }

    /// <summary>
    /// Uses the ModalGeneral overload that takes an Action&lt;int&gt; in place of a message and
    /// buttons.
    /// </summary>
    public ModalGeneral ratings(Action<int> callback)
    {
        ModalGeneral mg = new ModalGeneral(callback);
        mg.open();
        return mg;
    }



    /// <summary>
    /// Opens a thank-you dialog for rating. Both of its buttons have empty click handlers, so
    /// neither one runs any game logic.
    /// </summary>
    public void generalMessage()
    {
        var buttons = new List<ModalGeneralButton> { };
        buttons.Add(new ModalGeneralButton(Stringuistics.get("ModalLauncher", "rate_us"), () => { }, "orange"));
        buttons.Add(new ModalGeneralButton(Stringuistics.get("ModalLauncher", "no_thanks"), () => { }, "grey"));

        // The last argument comes from a chained table lookup. The level_func of row 28 in
        // level_functions is converted to an int and used as an id into drop_sets, and that row's
        // image is taken with as string, which gives null if the value is not a string.
        var mg = new ModalGeneral
          (
          Stringuistics.get("ModalLauncher", "thank_you_rating")
            , Stringuistics.get("ModalLauncher", "rating_share")
              , Stringuistics.get("ModalLauncher", "thank_you_reward"),
            buttons,
            TypeSelect.select("drop_sets", Convert.ToInt32(TypeSelect.select("level_functions", 28)["level_func"]))["image"] as string
        );
        mg.open();
    }



    public ModalRiftRegion riftRegionSelection(System.Action callback)
    {
        ModalRiftRegion mri = new ModalRiftRegion(callback);
        mri.open();
        return mri;
    }



    public void shopMoreInfo(string tableName, int typeId)
    {
    }



    public ModalInventory myItems(ModalInventory.InventoryConfig config)
    {
        ModalInventory mi = new ModalInventory(config);
        mi.open();
        return mi;
    }



    public ModalInventoryDetail inventoryDetail(ParadigmRow item)
    {
        ModalInventoryDetail mid = new ModalInventoryDetail(item);
        mid.open();
        return mid;
    }



    public ModalInventoryUpgrade inventoryUpgrade(ParadigmRow item, System.Action inventoryCallback = null, bool resolvingSlots = false)
    {
        ModalInventoryUpgrade miu = new ModalInventoryUpgrade(item, inventoryCallback, resolvingSlots);
        miu.open();
        return miu;
    }



		public ModalInventoryUpgradeSettings inventoryUpgradeSettings()
    {
        ModalInventoryUpgradeSettings miu = new ModalInventoryUpgradeSettings();
        miu.open();
        return miu;
    }



    public ModalInventoryFilter inventoryFilter(string rowset, System.Action<ModalInventoryUpgradeSettings.Option, string> filterCallback, ModalInventoryUpgradeSettings.Option option)
    {
        ModalInventoryFilter mif = new ModalInventoryFilter(rowset, filterCallback, option);
        mif.open();
        return mif;
    }



    /// <summary>
    /// No handle is returned, so callers cannot close this modal directly. toDefense is passed
    /// straight to ModalMessages.
    /// </summary>
    public void messages(bool toDefense = false)
    {
        new ModalMessages(toDefense).open();
    }



    //Returns null if one is already open
    public ModalSpecialSale sales(SaleContainer defaultType = null, bool fromPrompter = false)
    {
        // Nothing is queued when this check fails, so callers must handle a null result and retry
        // on their own if they still want the sale shown.
        if (Modal.AnyOpen)
            return null;

        ModalSpecialSale ms = new ModalSpecialSale(defaultType, fromPrompter);
        ms.open();
        return ms;
    }



    public void settings()
    {
        new ModalSettings().open();
    }



    public void missions()
    {
        new ModalMissions().open();
    }



    /// <summary>
    /// itemsReceived builds and opens the modal the same way as itemsRecievedWithModalReturned;
    /// both hand back the opened modal.
    /// </summary>
    public ModalItemsReceived itemsReceived(ServerRequest s, bool curtains = false)
    {
        ModalItemsReceived mir = new ModalItemsReceived(s, curtains);
        mir.open();
        return mir;
    }




    public ModalItemsReceived itemsRecievedWithModalReturned(ServerRequest r, bool curtains = false)
    {
        ModalItemsReceived mr = new ModalItemsReceived(r, curtains);
        mr.open();
        return mr;
    }



    public ModalShop shop(ModalShop.ShopCategory initialCategory = ModalShop.ShopCategory.None, bool disableBack = false)
    {
        // initialCategory defaults to ShopCategory.None and disableBack to false, and both go
        // straight to ModalShop.
        ModalShop ms = new ModalShop(initialCategory, disableBack);
        ms.open();
        return ms;
    }
    
    
    
    public ModalSelectCrew selectCaptain(ParadigmRow fleet, bool swapMode = false, Action<ParadigmRow> callback = null)
    {
        // Always passes CallToMake.CAPTAIN, followed by the fixed flags false and true after
        // swapMode. What those flags mean is decided by ModalSelectCrew's constructor.
        ModalSelectCrew msc = new ModalSelectCrew(fleet, ModalSelectCrew.CallToMake.CAPTAIN, swapMode, false, true, callback);
        msc.open();
        return msc;
    }
    
    
    
    public ModalSelectFleet selectFleet(System.Action<ParadigmRow> callback, bool returnOnly = false, List<ParadigmRow> fleets = null)
    {
        // A null fleets list is passed through unchanged, and ModalSelectFleet decides what it
        // shows in that case.
        ModalSelectFleet msf = new ModalSelectFleet(callback, returnOnly, fleets);
        msf.open();
        return msf;
    }




    public ModalNewCrew crewRecruit(ParadigmRow crew)
    {
        ModalNewCrew mnc = new ModalNewCrew(crew);
        mnc.open();
        return mnc;
    }



    public ModalRecruitCrewMember recruitNewCrewMember()
    {
        ModalRecruitCrewMember mrcm = new ModalRecruitCrewMember();
        mrcm.open();
        return mrcm;
    }



    /// <summary>
    /// Nanobot upgrades are allowed only when the player's row for sector 11 exists and has
    /// most_stars of at least 1. For example, a call with nanobots true and that sector at 0 stars
    /// shows the requirement message and never opens ModalUpgradeModule. When nanobots is false the
    /// sector check is ignored.
    /// </summary>
    public void moduleUpgrade(ParadigmRow module, bool nanobots = false)
    {
        bool have_nano_bot = false;
        // The indexer can give null when the player has no row for this sector yet, so the next
        // line checks for null before reading stars.
        ParadigmRow sector = Game.ME ["sectors"] [11];
        if (sector != null && sector.getInt("most_stars") >= 1)
        {
            have_nano_bot = true;
        }
        if (nanobots && ! have_nano_bot)
        {
            Game.CONTROLLER.modalLauncher.basicMessage(Stringuistics.get("ModalLauncher", "nano_bot_req"),
                                                   Stringuistics.get("ModalLauncher", "okay_button"));
        }
        else
        {
            new ModalUpgradeModule(module, nanobots).open();
        }
    }



    public void junk(ServerRequest s)
    {
    }



    /// <summary>
    /// Takes the first of the player's ships with id 12 and passes whatever first() yields to
    /// inventoryUpgrade, using the default callback and with resolvingSlots left false.
    /// </summary>
    public void itemUpgrade()
    {
        ParadigmRow trainingShip = Game.ME["ships"].where("id", 12, "=").first();
        inventoryUpgrade(trainingShip);
    }



    public ModalEquipWeaponToShip weaponEquip(ParadigmRow ship, System.Action<Dictionary<string, object>> callback = null)
    {
        ModalEquipWeaponToShip meqs = new ModalEquipWeaponToShip(ship, callback);
        meqs.open();
        return meqs;
    }



    public ModalEquipToCapitalShip equipToCapitalShip(ParadigmRow ship, ModalShipCapitalModification.MultiMode mode,
                                                                System.Action<ParadigmRow> callback = null)
    {
        ModalEquipToCapitalShip meq = new ModalEquipToCapitalShip(ship, mode, callback);
        meq.open();
        return meq;
    }



    public ModalEncyclopedia viewInterceptor(Dictionary<string, object> interceptor)
    {
        ModalEncyclopedia mie = new ModalEncyclopedia(interceptor, "interceptors");
        mie.open();
        return mie;
    }



    public ModalEncyclopedia viewShip(Dictionary<string, object> ship)
    {
        ModalEncyclopedia mie = new ModalEncyclopedia(ship, "ships");
        mie.open();
        return mie;
    }



    public void battle(bool warnForSlots = true)
    {
        // The minimum sector for battles is the level_func of row 75 in level_functions.
        int minSector = TypeSelect.select("level_functions", 75).getInt("level_func");
        
        ParadigmRow sectorRow = Game.ME ["sectors"] [minSector];
        // A missing sector row counts the same as zero stars. For example, if level_func is 5 and
        // sector 5 has most_stars 0, the player sees the pvp_req message with "5" filled in, and
        // ModalBattle is not opened.
        if (sectorRow == null || sectorRow.getInt("most_stars") <= 0)
        {
            List<ModalGeneralButton> buttons = new List<ModalGeneralButton>
            {
                new ModalGeneralButton (Stringuistics.get("ModalLauncher", "okay_button"), () => 
                { 
                    // The orange button sends the player to the sector screen to earn the stars
                    // they need.
                    sector(true); 
                }, "orange")
            };
            general(Stringuistics.get("ModalLauncher", "pvp_req", minSector.ToString()), buttons);
            // The early return keeps ModalBattle from opening on top of the requirement message.
            return;
        }
        new ModalBattle().open();
    }




    public ModalSector sector(bool warnForSlots = true)
    {
        ModalSector ms = new ModalSector();
        ms.open();
        return ms;
    }



    /// <summary>
    /// Builds one of two layouts. With okayOnly set, there is a single orange okay button and the
    /// message names the number of slots needed. Otherwise there are go back, continue and burn
    /// item buttons, and a generic no-space message is shown. needed only appears in the okayOnly
    /// message.
    /// </summary>
    public void slotsWarn(int needed, System.Action continueCallback = null, System.Action backCallback = null, bool okayOnly = false)
    {
        List<ModalGeneralButton> buttons = new List<ModalGeneralButton>();
        if (okayOnly)
        {
            buttons.Add(new ModalGeneralButton(Stringuistics.get("ModalLauncher", "okay_button"),
                                                  (continueCallback == null ? () => { } : continueCallback), "orange"));
        
        }else
        {
            buttons.Add(new ModalGeneralButton(Stringuistics.get("ModalLauncher", "go_back_button"),
                                                  (backCallback == null ? () => { } : backCallback)));
            buttons.Add(new ModalGeneralButton(Stringuistics.get("ModalLauncher", "continue_button"), continueCallback));
            // Burning hands continueCallback on to slotWarnBurn, so the flow that asked for free
            // slots is passed along to the upgrade screen.
            buttons.Add(new ModalGeneralButton(Stringuistics.get("ModalLauncher", "burn_item"), () => 
            { 
                slotWarnBurn(continueCallback); 
            }, "orange"));
        }

        // This default is always overwritten by one of the two branches below.
        string mlMessage = String.Empty;
        if (okayOnly)
        {
            mlMessage = Stringuistics.get("ModalLauncher", "req_inventory_slot", needed.ToString());
        }else
        {
            mlMessage = Stringuistics.get("ModalLauncher", "no_inventory_space");
        }
        general(mlMessage, buttons);
    }



    /// <summary>
    /// When Game.ME.logicalUpgrade() returns null, the player only sees a close-only message.
    /// Otherwise LogicalBurnTarget chooses the item, and inventoryUpgrade opens for it with
    /// resolvingSlots true and the caller's callback as its inventory callback.
    /// </summary>
    void slotWarnBurn(System.Action callback)
    {
        if (Game.ME.logicalUpgrade() == null)
        {
            Game.CONTROLLER.modalLauncher.basicMessage(Stringuistics.get("ModalLauncher", "nothing_to_upgrade"),
                                                   Stringuistics.get("ModalLauncher", "close_button"));
        }
        else
        {
            LogicalBurnTarget burnTarget = new LogicalBurnTarget();
            ParadigmRow target = burnTarget.get();
            // miu is assigned but not used further; the upgrade modal runs on its own once it is
            // opened.
            ModalInventoryUpgrade miu = Game.CONTROLLER.modalLauncher.inventoryUpgrade(target, callback, resolvingSlots: true);
        }
    }



    public void repairFleet(ParadigmRow fleet, System.Action<bool> engage)
    {
        new ModalRepairFleet(fleet, engage).open();
    }



    public void extractResources()
    {
        // Takes the first row of the player's extractor set and opens the extraction modal for it.
        ParadigmRow extractor = Game.ME["extractor"].first();
        new ModalExtractResources(extractor).open();
    }



    public ModalBattleSummary battleSummary(ServerRequest s)
    {
        ModalBattleSummary mbs = new ModalBattleSummary(s);
        mbs.open();
        return mbs;
    }



    /// <summary>
    /// ml is passed to ModalDialog as given, and mode defaults to Standard.
    /// </summary>
    public ModalDialog dialog(string ml, System.Action callback, ModalDialog.Mode mode = ModalDialog.Mode.Standard)
    {
        ModalDialog md = new ModalDialog(ml, callback, mode);
        md.open();
        return md;
    }



    public ModalCurrencyWon currencyWon(int currencyTypeId, int amount)
    {
        ModalCurrencyWon md = new ModalCurrencyWon(currencyTypeId, amount);
        md.open();
        return md;
    }


    /// <summary>
    /// This overload takes a player-owned row and lets the caller choose the ShowType.
    /// </summary>
    public ModalOohLala oohLala(ParadigmRow shipOrInterceptor, ModalOohLala.ShowType type = ModalOohLala.ShowType.Standard)
    {
        ModalOohLala mol = new ModalOohLala(shipOrInterceptor, type);
        mol.open();
        return mol;
    }


    /// <summary>
    /// This overload takes a raw type dictionary in place of a player-owned row and always uses
    /// ShowType.Standard.
    /// </summary>
    public ModalOohLala oohLala(Dictionary<string, object> typeRow)
    {
        ModalOohLala mol = new ModalOohLala(typeRow, ModalOohLala.ShowType.Standard);
        mol.open();
        return mol;
    }



    public ModalModuleUpgraded moduleUpgraded(ParadigmRow module)
    {
        ModalModuleUpgraded mou = new ModalModuleUpgraded(module);
        mou.open();
        return mou;
    }



    public ModalNewModule newModule(ParadigmRow module)
    {
        ModalNewModule mnm = new ModalNewModule(module);
        mnm.open();
        return mnm;
    }



    /// <summary>
    /// xpStart and xpEnd are passed unchanged, so the caller supplies both the before and after
    /// values.
    /// </summary>
    public ModalUpgraded upgraded(ParadigmRow item, int xpStart, int xpEnd)
    {
        ModalUpgraded mu = new ModalUpgraded(item, xpStart, xpEnd);
        mu.open();
        return mu;
    }




    public ModalLeaderboard leaderboards()
    {
        ModalLeaderboard ml = new ModalLeaderboard();
        ml.open();
        return ml;
    }



    public ModalModifyWeaponry modifyWeaponry(ParadigmRow ship, bool readOnly)
    {
        ModalModifyWeaponry mmw = new ModalModifyWeaponry(ship, readOnly);
        mmw.open();
        return mmw;
    }



    public ModalAttackNoticeBots attackNoticeBots(ServerRequest s)
    {
        ModalAttackNoticeBots mb = new ModalAttackNoticeBots(s);
        mb.open();
        return mb;
    }



    //Returns null if one is already open
    public ModalPackSale packSale(Dictionary<string, object> packType)
    {
        if (Modal.AnyOpen)
            return null;

        ModalPackSale ps = new ModalPackSale(packType);
        ps.open();
        return ps;
    }




    //Returns null if one is already open
    public ModalSalePop salePop(int saleTypeId)
    {
        if (Modal.AnyOpen)
            return null;

        ModalSalePop sp = new ModalSalePop(saleTypeId);
        sp.open();
        return sp;
    }




    public ModalBonusCode bonusCode()
    {
        ModalBonusCode mc = new ModalBonusCode();
        mc.open();
        return mc;
    }




    public ModalSettingsLanguage settingsLanguage()
    {
        ModalSettingsLanguage ms = new ModalSettingsLanguage();
        ms.open();
        return ms;
    }



    public ModalSettingsTitle settingsTitle(System.Action callback)
    {
        ModalSettingsTitle ms = new ModalSettingsTitle(callback);
        ms.open();
        return ms;
    }



    public ModalAllianceJoin allianceJoin()
    {
        ModalAllianceJoin mj = new ModalAllianceJoin();
        mj.open();
        return mj;
    }



    public ModalAllianceLab allianceLab(ParadigmRow placement = null)
    {
        ModalAllianceLab ml = new ModalAllianceLab(placement);
        ml.open();
        return ml;
    }



    /// <summary>
    /// allianceId defaults to -1. setAll(false) is called on the modal after open(), so it acts on
    /// the modal that is already shown.
    /// </summary>
    public ModalAllianceManageNew allianceManageNew(int allianceId = -1, System.Action modalAllianceClose = null, bool viewMode = false)
    {
        ModalAllianceManageNew mm = new ModalAllianceManageNew(allianceId, modalAllianceClose, viewMode);
        mm.open();
        mm.setAll(false);
        return mm;
    }




    public ModalAlliancePrivacy alliancePrivacy(ParadigmRow allianceinfo, System.Action<string, string> closeCallback)
    {
        ModalAlliancePrivacy map = new ModalAlliancePrivacy(allianceinfo, closeCallback);
        map.open();
        return map;
    }



    public ModalAllianceUpgradeModule allianceUpgradeModule(ParadigmRow placement)
    {
        ModalAllianceUpgradeModule maum = new ModalAllianceUpgradeModule(placement);
        maum.open();
        return maum;
    }



    public ModalShipCapitalModification capitalShip(ParadigmRow capitalShip, bool readOnly = false)
    {
        ModalShipCapitalModification mcs = new ModalShipCapitalModification(capitalShip, readOnly);
        mcs.open();
        return mcs;
    }



    public ModalSocial social()
    {
        ModalSocial s = new ModalSocial();
        s.open();
        return s;
    }



    public ModalReferralCode referralCode()
    {
        ModalReferralCode mrc = new ModalReferralCode();
        mrc.open();
        return mrc;
    }



    public ModalFriendAdd friendAdd()
    {
        ModalFriendAdd mfa = new ModalFriendAdd();
        mfa.open();
        return mfa;
    }



    public ModalChat chat()
    {
        ModalChat mc = new ModalChat();
        mc.open();
        return mc;
    }



    /// <summary>
    /// replyTo defaults to 0 when the post is not a reply target chosen by the caller.
    /// </summary>
    public ModalChatPost chatPost(int replyTo = 0)
    {
        ModalChatPost mcp = new ModalChatPost(replyTo);
        mcp.open();
        return mcp;
    }



    public ModalChatIntro chatIntro()
    {
        ModalChatIntro mci = new ModalChatIntro();
        mci.open();
        return mci;
    }



    public ModalAllianceOperations allianceOperations()
    {
        ModalAllianceOperations mao = new ModalAllianceOperations();
        mao.open();
        return mao;
    }



    public ModalOperationsSummary operationsSummary(ServerRequest s, bool fastMode)
    {
        ModalOperationsSummary mos = new ModalOperationsSummary(s, fastMode);
        mos.open();
        return mos;
    }



    public ModalChatAttach chatAttach(string current, System.Action<string> callback)
    {
        ModalChatAttach mca = new ModalChatAttach(current, callback);
        mca.open();
        return mca;
    }



    public ModalSetName setName()
    {
        ModalSetName msn = new ModalSetName();
        msn.open();
        return msn;
    }




    public ModalCapShipRarity capitalShipRarity(ParadigmRow capShip, System.Action<bool> callback = null)
    {
        ModalCapShipRarity mcsr = new ModalCapShipRarity(capShip, callback);
        mcsr.open();
        return mcsr;
    }




    /// <summary>
    /// The forge opens only if every operations row is either rarity 1 or has an active tier with
    /// time left. The loop stops at the first row that fails. For example, a row with rarity 2 and
    /// 0 seconds left blocks the forge, shows cannot_open_forge, and the method returns null. An
    /// empty operations table leaves allOn true, so the forge opens.
    /// </summary>
    public ModalAPForge apForge()
    {
        bool allOn = true;
        foreach (TypeRow<string, object> tr in TypeSelect.select("operations"))
        {
            int time = Game.ME.alliance.tierActivationTimeLeft(tr.getInt("id"));
            // A row passes when it has rarity 1, whatever its activation time, or when its
            // alliance tier still has time greater than zero.
            bool on = (tr.getInt("rarity") == 1 || time > 0);
            
            if (!on)
            {
                allOn = false;
                break;
            }
        }
        
        if (!allOn)
        {
            Game.CONTROLLER.modalLauncher.basicMessage(Stringuistics.get("ModalLauncher", "cannot_open_forge"));
            // Callers must handle null, which means a message was shown in place of the forge.
            return null;
        }
        
        ModalAPForge maf = new ModalAPForge();
        maf.open();
        return maf;
    }




    public ModalWaveSummary waveSummary()
    {
        ModalWaveSummary mws = new ModalWaveSummary();
        mws.open();
        return mws;
    }


    public ModalRiftSummary riftSummary()
    {
        ModalRiftSummary mrs = new ModalRiftSummary();
        mrs.open();
        return mrs;
    }


    public ModalRift rift()
    {
        ModalRift mr = new ModalRift();
        mr.open();
        return mr;
    }

    public ModalRiftCustom riftCustom(System.Action callback)
    {
        ModalRiftCustom mrc = new ModalRiftCustom(callback);
        mrc.open();
        return mrc;
    }

    public ModalRiftInvite riftInvite()
    {
        ModalRiftInvite mr = new ModalRiftInvite();
        mr.open();
        return mr;
    }

    public ModalEncyclopedia encyclopedia()
    {
        ModalEncyclopedia me = new ModalEncyclopedia();
        me.open();
        return me;
    }

    public ModalRiftScores riftScores()
    {
        ModalRiftScores mrs = new ModalRiftScores();
        mrs.open();
        return mrs;
    }

    public ModalRemnantTransmute remnantTransute()
    {
        ModalRemnantTransmute mrt = new ModalRemnantTransmute();
        mrt.open();
        return mrt;
    }



    public ModalReferSettings referSettings()
    {
        ModalReferSettings mrs = new ModalReferSettings();
        mrs.open();
        return mrs;
    }




    public ModalWheel wheel()
    {
        ModalWheel mw = new ModalWheel();
        mw.open();
        return mw;
    }




    public ModalUnlock unlock(string title, string message, int fleetPowerRequirement)
    {
        ModalUnlock mu = new ModalUnlock(title, message, fleetPowerRequirement);
        mu.open();
        return mu;
    }



    public ModalAutoBurn autoBurn()
    {
        ModalAutoBurn mab = new ModalAutoBurn();
        mab.open();
        return mab;
    }




    /// <summary>
    /// Offers two choices for an item that has reached max level: pick a new auto-burn target,
    /// which opens autoBurn, or clear the current one. The message names the item through its name
    /// field.
    /// </summary>
    public void changeAutoBurnTarget(ParadigmRow curTarget)
    {
        List<ModalGeneralButton> buttons = new List<ModalGeneralButton>();
        // The row set's name is captured here so the clear button can send it to the server later
        // without holding on to the row.
        string type = curTarget.rowSet.name;

        buttons.Add(new ModalGeneralButton(Stringuistics.get("ModalLauncher", "set_target"), () =>
        {
            autoBurn();
        }));

        buttons.Add(new ModalGeneralButton(Stringuistics.get("ModalLauncher", "clear_target"), () =>
        {
            // Sends target id 0 for this row set type through SetABTarget.
            Game.CONTROLLER.server.SetABTarget(type, 0);
        }));
        
        string mlMessage = Stringuistics.get("ModalLauncher", "max_level_reached", curTarget.getString("name"));
        general(mlMessage, buttons);
    }



    public ModalCrewSlotRequirements displayCaptainUpgradeRequirements(int bayIndex = 3)
    {
        // bayIndex defaults to 3 when the caller does not choose a bay.
        ModalCrewSlotRequirements mcsr = new ModalCrewSlotRequirements(bayIndex);
        mcsr.open();
        return mcsr;
    }



    public ModalContributeAPGeneral contributeAPGeneral(int index, int increment, ModalContributeAPGeneral.TargetType target, int maxValue = 0, bool capped = false, System.Action<ServerRequest> callback = null)
    {
        // maxValue defaults to 0 and capped to false, and the callback receives the ServerRequest;
        // all of these go straight to the modal.
        ModalContributeAPGeneral mca = new ModalContributeAPGeneral(index, increment, target, maxValue, capped, callback);
        mca.open();
        return mca;
    }




    public ModalUpgradeGeneral upgradeGeneral(ParadigmRow target, System.Action callback = null)
    {
        ModalUpgradeGeneral mug = new ModalUpgradeGeneral(target, callback);
        mug.open();
        return mug;
    }




    public ModalSupportMessage supportMessage()
    {
        ModalSupportMessage msm = new ModalSupportMessage();
        msm.open();
        return msm;
    }


    public ModalSupportMessageEmail supportEmail()
    {
        ModalSupportMessageEmail msm = new ModalSupportMessageEmail();
        msm.open();
        return msm;
    }




    public ModalDailyLoginReward dailyLoginReward()
    {
        ModalDailyLoginReward mdlr = new ModalDailyLoginReward();
        mdlr.open();
        return mdlr;
    }



    /// <summary>
    /// By default canClickScreen is true, and the first UISprite found under the opened modal's
    /// panel is then deactivated. Passing false leaves that sprite active.
    /// </summary>
    public ModalAdvisor advisor(int typeId, bool canClickScreen = true)
    {
        ModalAdvisor ma = new ModalAdvisor(typeId);
        ma.open();
        if (canClickScreen)
        {
            ma.panel.GetComponentInChildren<UISprite>().gameObject.SetActive(false);
        }
        return ma;
    }



    public ModalCapitalShipSource capitalShipSource()
    {
        ModalCapitalShipSource mcss = new ModalCapitalShipSource();
        mcss.open();
        return mcss;
    }




    public ModalSalvageModuleRoll salvageRoll()
    {
        ModalSalvageModuleRoll msmr = new ModalSalvageModuleRoll();
        msmr.open();
        return msmr;
    }




    public void salvageProcessor()
    {
        // A loading message is opened first, and its handle is kept so the server callback can
        // close it.
        Modal mm = general(Stringuistics.get("ModalLauncher", "loading"));

        // capital_ore_sources is reset before the request is sent, so the collection is cleared
        // before the server response arrives.
        Game.ME.alliance["capital_ore_sources"].reset();
        
        // we have to get all ore sources and batteries before they open
        Game.CONTROLLER.server.GetAllianceSalvage((ServerRequest s) => 
        {
            // The loading modal is closed before ModalSalvageProcessor is built and opened, so the
            // two dialogs are never shown together.
            mm.close();
            ModalSalvageProcessor msps = new ModalSalvageProcessor();
            msps.open();
        });
    }



    public ModalShipyard shipyard()
    {
        ModalShipyard ms = new ModalShipyard();
        ms.open();
        return ms;
    }



    public ModalVip vip()
    {
        ModalVip mv = new ModalVip();
        mv.open();
        return mv;
    }



    public ModalVipExtend vipExtend()
    {
        ModalVipExtend mv = new ModalVipExtend();
        mv.open();
        return mv;
    }



    public ModalItemsChest itemsChest(string ml)
    {
        ModalItemsChest mic = new ModalItemsChest(ml);
        mic.open();
        return mic;
    }

    public ModalEvents events(ParadigmRow eventRow = null)
    {
        ModalEvents me = new ModalEvents(eventRow);
        me.open();
        return me;
    }

    public ModalBattleSummaryNew battleSummaryNew(bool victory, System.Action sendSummaryCallback)
    {
        ModalBattleSummaryNew mbsn = new ModalBattleSummaryNew(victory, sendSummaryCallback);
        mbsn.open();
        return mbsn;
    }



    public ModalRiftWaiting riftWaiting(System.Action startNow, System.Action startRequest)
    {
        // Both actions are handed to the waiting modal unchanged; this method does not call either
        // of them.
        ModalRiftWaiting mrw = new ModalRiftWaiting(startNow, startRequest);
        mrw.open();
        return mrw;
    }




    public ModalInventoryFull summaryInventoryFull(List<ItemDropInfo> drops, System.Action boughtSlotsCallback = null)
    {
        // boughtSlotsCallback is optional and is passed to ModalInventoryFull together with the
        // list of drops.
        ModalInventoryFull mif = new ModalInventoryFull(drops, boughtSlotsCallback);
        mif.open();
        return mif;
    }



    /// <summary>
    /// All three side-panel methods take a FleetHubBaySlot and a readOnly flag; they differ only in
    /// which modal class they open.
    /// </summary>
    public ModalSidePanelCs sidePanelCapital(FleetHubBaySlot capitalShip, bool readOnly)
    {
        ModalSidePanelCs msp = new ModalSidePanelCs(capitalShip, readOnly);
        msp.open();
        return msp;
    }

    public ModalSidePanelShip sidePanelShip(FleetHubBaySlot slot, bool readOnly)
    {
        ModalSidePanelShip msp = new ModalSidePanelShip(slot, readOnly);
        msp.open();
        return msp;
    }

    public ModalSidePanelInter sidePanelInter(FleetHubBaySlot slot, bool readOnly)
    {
        ModalSidePanelInter msp = new ModalSidePanelInter(slot, readOnly);
        msp.open();
        return msp;
    }



    public ModalSidePanelFleetName setFleetName(System.Action callback = null)
    {
        ModalSidePanelFleetName mspfn = new ModalSidePanelFleetName(callback);
        mspfn.open();
        return mspfn;
    }



    public ModalConnectionAlert connectionAlert(System.Action callback = null)
    {
        ModalConnectionAlert mca = new ModalConnectionAlert(callback);
        mca.open();
        return mca;
    }




    public ModalLadder ladder()
    {
        ModalLadder l = new ModalLadder();
        l.open();
        return l;
    }
}
