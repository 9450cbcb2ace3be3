/*
 * Shows the rift tiers as chicklets with stars, bonus and teaser drops, along with the active
 * fleet and chosen region, and launches a rift battle for an unlocked tier. _min_fp is a fleet
 * power threshold read from a level function row on each construction and shared by the modal and
 * its nested chicklets: it hides the custom button and locks tier 1. Other tiers unlock once their
 * prerequisite tier has five wins.
 */
using System;
using UnityEngine;

public class ModalRift : Modal {

    private UILabel _title;
    private UILabel _promo;
    private UILabel _fleetName;
    private UILabel _regionName;
    /// <summary>
    /// Static so the nested chicklet class can read it as ModalRift._min_fp.
    /// </summary>
    private static int _min_fp;

    private RiftTierTray _tray;

    private bool _firstFill = true;

    public ModalRift() { 
        _min_fp = TypeSelect.select("level_functions",73).getInt("level_func");
        createVisual();
        fill();
    }

    private void fill() {
        if (_firstFill) {
            _tray = new RiftTierTray(first("trayRifts"),this);

            _title = first("textModalTitle").GetComponent<UILabel>();
            _promo = first("textModalDescription").GetComponent<UILabel>();
            _fleetName = first("textModalFleet").GetComponent<UILabel>();
            _regionName = first("textRegionName").GetComponent<UILabel>();

            setButton(tapChangeRegion,null,"buttonRegion");
            setButton(tapChangeFleet,null,"changeFleetButton");

            // This test uses the summed power of all fleets, while the tier 1 lock uses the
            // strongest single fleet.
            if ((int)Game.ME["fleets"].sum("power") < _min_fp) {
                first("buttonCustom").SetActive(false);
            }else{
                setButton (tapCustom,null,"buttonCustom");
            }
        }
        // The region is stored as a keycode in the server-backed prefs, defaulting to 1. Its
        // display name comes from the first rift_regions row with that keycode.
        _regionName.text = TypeSelect.select("rift_regions").where("keycode",ServerBackedPlayerPrefs.GetInt("riftRegion", 1)).first().getString("name");
        updateFleetName();

        _tray.fill();

        _firstFill = false;
    }

    private void tapChangeFleet() {
        Game.CONTROLLER.modalLauncher.selectFleet(selectedFleet);
    }

    private void tapChangeRegion() {
        Game.CONTROLLER.modalLauncher.riftRegionSelection(updateRegionName);
    }

    private void tapCustom() {
        Game.CONTROLLER.modalLauncher.riftCustom(close);
    }

    /// <summary>
    /// The chosen row is not used; the label is re-read from the default fleet.
    /// </summary>
    private void selectedFleet(ParadigmRow s) {
        updateFleetName();
    }

    private void updateRegionName() {
        _regionName.text = TypeSelect.select("rift_regions").where("keycode",ServerBackedPlayerPrefs.GetInt("riftRegion", 1)).first().getString("name");
    }

    private void updateFleetName() {
        _fleetName.text = Stringuistics.get("ModalRift","active_fleet",new string[] {Game.ME.defaultFleet.getString("name")});
    }

    private class RiftTierTray : Tray {

        public RiftTierTray(GameObject tray,ModalRift modal) : base (tray,modal) {

        }

        public override void fill() {
            base.fill();
            clear();

            TypeTable types = TypeSelect.select("rift_tiers");
            foreach (TypeRow<string,object> type in types) {
                addChicklet(new RiftTierChicklet(this,type));
            }

            afterFill();
        }
    }

    private class RiftTierChicklet : Chicklet {

        private TypeRow<string,object> _tier;
        private ParadigmRow _row;
        private UIGrid _trayDrops;

        private GameObject _overlay;

        public RiftTierChicklet(RiftTierTray tray,TypeRow<string,object> tier) : base("chickletRiftTier",tray) {
            _tier = tier;
            _trayDrops = first("grid",first("riftDrop")).GetComponent<UIGrid>();
            _overlay = first("darkOverlay");

            // Tier ids above 5 all use the rarity 5 background.
            first ("background").GetComponent<UISprite>().spriteName = TypeSelect.select("rarities",Math.Min(5,_tier.getInt("id"))).getString("thin");

            setText("textChickletName",_tier.getString("name"));

            // Tiers not marked LIVE hide the info block and keep the coming-soon text; the LIVE
            // branch hides that text instead.
            if (!_tier.getString("playable").Equals("LIVE")) {
                first ("info").SetActive(false);
            }else{
                first ("textChickletComing").SetActive(false);
                setText("textChickletPlayers",Stringuistics.get("ModalRift","max_players",new string[] {_tier.getInt("max_players").ToString()}));
                if (_tier.getFloat("wave_energy_mult") == 1f) {
                    setText("textChickletBonus",Stringuistics.get ("ModalRift","no_bonus"));
                }else{
                    // The multiplier is shown as a percent gain, so 1.5 gives 150 - 100 = 50.
                    setText("textChickletBonus",Stringuistics.get ("ModalRift","bonus",new string[]{((int)(_tier.getFloat("wave_energy_mult")*100f)-100).ToString()}));
                }

                _row = Game.ME["rift_tiers"][_tier.getInt("id")];

                int earnedStars = 0;
                if (_row != null) {
                    // Stars cap at five; a tier never played has no row and shows none.
                    earnedStars = Math.Min (5,_row.getInt("wins"));
                }

                // Stars 1 through earnedStars switch to the lit sprite in white.
                for (int i=1;i<=earnedStars;i++) {
                    first ("star"+i).GetComponentInChildren<UISprite>().spriteName = "star";
                    first ("star"+i).GetComponentInChildren<UISprite>().color = Color.white;
                }

                Dropper drops = new Dropper(_tier.getString("drop_teaser"));
                // Adds one drop chicklet per teaser reward to the grid, with its art picked by
                // reward index.
                for (int i=0;i<drops.totalRewards;i++) {
                    GameObject _rift_reward = Helpers.create("ui/chicklets/chickletRiftDrop");

                    _trayDrops.AddChild(_rift_reward.transform);

                    NGUITools.BringForward (_rift_reward.GetComponentInChildren<UISprite>().gameObject);

                    setAtlasAndSprite (drops.selectAtlasAndSprite(i),_rift_reward,false);
                    // After one frame the drop panel is brought forward again; the null check
                    // covers the chicklet being gone by then.
                    Game.SINGLETON.WaitOneFrame(delegate() {
                        if (_trayDrops != null) {
                            NGUITools.BringForward (_trayDrops.GetComponentInParent<UIPanel>().gameObject);
                        }
                    });
                }

                if (hasPreReq) {
                    first ("iconLocked").SetActive(false);
                    _overlay.SetActive(false);
                    setButton(tapPlay,null,"buttonPlay");
                }else{
                    // Locked tiers still get a button, which explains the lock, and their drops
                    // are dimmed to 0.4 alpha.
                    first ("textButtonPlay").GetComponent<UILabel>().text = Stringuistics.get("ModalRift","locked");
                    setButton (tapLocked,null,"buttonPlay");
                    if (_trayDrops != null) {
                        _trayDrops.GetComponentInParent<UIPanel>().alpha = 0.4f;
                    }
                }
            }
        }

        private void tapPlay() {
            RiftMatchSettings settings = new RiftMatchSettings();
            settings.tier = _tier.getInt("id");

            // The battle uses the default fleet, and the modal's close is passed as a callback.
            new BattleLauncher(Context.CONTEXT_MODE.RIFT,Game.ME.defaultFleet,_tray.modal.close,null,settings);
        }

        private void tapLocked() {
            // Uses the same test as hasPreReq: the single strongest fleet, for tier 1 only.
            if (_tier.getInt("id") == 1 && Game.ME["fleets"].max("power") < ModalRift._min_fp) {
                Game.CONTROLLER.modalLauncher.basicMessage(Stringuistics.get("ModalRift","lacking_fleet_power"));
            }else{
                // Reached for every locked case except tier 1 short of power; the message names
                // the prerequisite tier.
                string prog = TypeSelect.select("rift_tiers",_tier.getInt("prereq")).getString("name");
                Game.CONTROLLER.modalLauncher.basicMessage(Stringuistics.get("ModalRift","need_stars",new string[]{prog}));
            }
        }

        /// <summary>
        /// Tier 1 is locked when no fleet reaches the power threshold. Otherwise a prerequisite of
        /// 0 means open, and any other prerequisite needs a row for that tier with at least 5 wins,
        /// the full star count.
        /// </summary>
        private bool hasPreReq {
            get {
                if (_tier.getInt("id") == 1 && Game.ME["fleets"].max("power") < ModalRift._min_fp) {
                    return false;
                }

                int prereq = _tier.getInt("prereq");
                if (prereq == 0) {
                    return true;
                }

                ParadigmRow row = Game.ME["rift_tiers"][prereq];
                return !(row == null || row.getInt("wins") < 5);
            }
        }
    }
}
