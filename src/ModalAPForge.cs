/*
 * Shows the alliance forge modal, made of a tray of forge reward types with their progress toward
 * a price, a tray of alliance members whose forge_in is above zero, and a currency balance label.
 * The constructor builds the visual and fills everything once. Open and close add and remove the
 * balance handler on the currencies table events. Tapping a reward chicklet launches a
 * contribution modal. Its callback refreshes that chicklet, claims the reward from the server when
 * the reply's got equals 1, and refills the member tray through the owning modal's updateGenerous.
 */
using System;
using System.Linq;
using UnityEngine;

public class ModalAPForge : Modal
{
    bool _firstFill = true;
    TrayRewards _trayRewards;
    TrayGenerous _trayGenerous;
    UILabel _balance;

    public ModalAPForge()
    {
        createVisual();
        fill();
    }

    public override void open()
    {
        base.open();
        // Each open subscribes once, so close must run before the next open or the handler is
        // attached twice.
        Game.ME["currencies"].UPDATE += updateBalance;
        Game.ME["currencies"].ADD += updateBalance;
    }

    public override void close()
    {
        base.close();
        Game.ME["currencies"].UPDATE -= updateBalance;
        Game.ME["currencies"].ADD -= updateBalance;
    }

    void fill()
    {
        // Tray and label lookups happen only on the first fill; later calls reuse them and only
        // refresh contents.
        if (_firstFill)
        {
            _trayRewards = new TrayRewards(first("trayRewards"), this);
            _trayGenerous = new TrayGenerous(first("trayGenerous"), this);

            _balance = first("apBalance").GetComponentInChildren<UILabel>();
        }

        _trayRewards.fill();
        updateBalance();
        updateGenerous();

        _firstFill = false;
    }

    public void updateGenerous()
    {
        _trayGenerous.fill();
    }

    /// <summary>
    /// The optional arguments let this method serve both as an event handler and as a direct call
    /// from fill.
    /// </summary>
    void updateBalance(object sender = null, ParadigmEventArgs e = null)
    {
        _balance.text = "x" + Game.ME.currency(25);
    }

    class TrayGenerous : Tray
    {
        public TrayGenerous(GameObject tray, Modal modal) : base(tray, modal)
        {
        }

        public override void fill()
        {
            base.fill();
            clear();

            foreach (ParadigmRow join in Game.ME.alliance["members"].sort("forge_in", true))
            {
                int amount = join.getInt("forge_in");
                // Members with zero or negative forge_in get no chicklet.
                if (amount > 0) addChicklet(new ChickletGenerous(join, this));
            }

            afterFill();
        }
    }

    class ChickletGenerous : Chicklet
    {
        public ChickletGenerous(ParadigmRow join, Tray tray) : base("chickletAPForgeGenerous", tray)
        {
            setText("textChickletStatus", join.getInt("forge_in"));
            setText("textChickletName", (Game.MODEL.get(join.getString("userid"), "user") as User).nameOnly);
            // Names sort opposite to contribution: forge_in 2500 gives 999997500, padded to
            // 000999997500, which is lexically smaller than the name for 100, so larger
            // contributors come first in name order.
            _visual.name = (1000000000 - join.getInt("forge_in")).ToString().PadLeft(12, '0');
        }

    }

    class TrayRewards : Tray
    {
        public TrayRewards(GameObject tray, Modal modal) : base(tray, modal)
        {
        }

        public override void fill()
        {
            base.fill();
            clear();

            foreach (TypeRow<string,object> type in TypeSelect.select("alliance_ap_forge"))
            {
                addChicklet(new ChickletForgeReward(type, this));
            }

            afterFill();
        }
    }

    class ChickletForgeReward : Chicklet
    {
        TypeRow<string, object> _type;
        TypeRow<string, object> _rarityType;
        UIProgressBar _pBar;
        UILabel _pBarText;

        public ChickletForgeReward(TypeRow<string, object> type, Tray tray) : base("chickletAPForgeReward", tray)
        {
            _type = type;
            _rarityType = TypeSelect.select("rarities", _type.getInt("rarity"));
            setImage("background", _rarityType.getString("thin"));

            setText("textChickletTitle", _type.getString("name", true));
            setButton(tapContribute);
            _pBar = _visual.GetComponentInChildren<UIProgressBar>();
            _pBarText = first("progressBar").GetComponentInChildren<UILabel>();
            fill();
        }

        void fill()
        {
            // For example, has 300 and needed 1200 give 0.25, a bar filled to a quarter, and the
            // text 300/1200 (25%).
            float val = (float)has / (float)needed;
            _pBar.value = val;
            _pBarText.text = has + "/" + needed + " (" + Math.Round(val * 100) + "%)";

            Dropper drop = new Dropper(_type.getString("reward"));
            setAtlasAndSprite(drop.atlasAndSprite, first("icon"), false);
            setText("iconLabel", "x" + drop.getAmount(0));
        }

        /// <summary>
        /// Reads the alliance's forge entry for this reward id; while no entry exists, progress
        /// counts as zero.
        /// </summary>
        int has { get {
            ParadigmRow entry = Game.ME.alliance["alliance_ap_forge"][_type.getInt("id")];
            if (entry == null) return 0;
            return entry.getInt("amount");
        } }
        int needed { get { return _type.getInt("price"); } }

        void tapContribute()
        {
            int has = 0;
            ParadigmRow entry = Game.ME.alliance["alliance_ap_forge"][_type.getInt("id")];
            if (entry != null) has = Game.ME.alliance["alliance_ap_forge"][_type.getInt("id")].getInt("amount");
            int needed = _type.getInt("price");

            // Passes the amount still missing, needed minus has; for example, 300 of 1200 passes
            // 900.
            Game.CONTROLLER.modalLauncher.contributeAPGeneral(_type.getInt("id"), 1000, ModalContributeAPGeneral.TargetType.APForge, needed - has, false, afterContribution);

        }

        void afterContribution(ServerRequest s)
        {
            fill();

            int got = Convert.ToInt32(s.parsed["got"]);
            // A got value of 1 triggers the reward claim, whose reply goes to afterReward; any
            // other value only plays a sound. The member tray is refilled in both cases.
            if (got == 1)
            {
                Game.CONTROLLER.server.APForgeClaimReward(_type.getInt("id"), afterReward);
            }
            else SoundPlayer.PlaySound("thunk");

            (_tray.modal as ModalAPForge).updateGenerous();
        }

        void afterReward(ServerRequest s)
        {
            SoundPlayer.PlaySound("missionComplete");

            // Refills after the claim so the bar and icon reflect the alliance data as it stands
            // after the reward.
            fill();

            Game.CONTROLLER.modalLauncher.basicMessage(Stringuistics.get("ModalAPForge", "nice_work", new string[]{_type.getString("name", true)}));
            (_tray.modal as ModalAPForge).updateGenerous();
        }

        int contribution
        {
            get
            {
                int diff = needed - has;
                return Math.Min(diff, 1000);
            }
        }

    }

}
