/*
 * Drives a five-tab social modal for referrals, friends, chests, messages and achievements. Each
 * tab has a nested Tray subclass that fills itself with Chicklet rows built from Game.ME data
 * sets, type tables or server responses. The constructor builds the visual and runs fill once.
 * That first fill caches child objects, wires buttons, subscribes updateDots to change events on
 * several Game.ME sets and queues tapRefer one frame later. Tabs switch by changing panel alpha,
 * and only the refer tab's countdown timer is started by tab taps. close undoes the event
 * subscriptions, stops that timer and disposes three of the trays.
 */
using UnityEngine;
using System.Collections.Generic;

public class ModalSocial : Modal
{
    /// <summary>
    /// Built once in updateCache. Tabs are added in the same order as the panel indices that
    /// setContFocus uses (0 refer to 4 achievements).
    /// </summary>
    private TabCommander   _tabs;

    /// <summary>
    /// Panel containers, one per tab. Child lookups for trays and labels are scoped to these
    /// because several panels reuse the same child names.
    /// </summary>
    private GameObject    _contRefer;
    private GameObject    _contFriends;
    private GameObject    _contChests;
    private GameObject    _contMessages;
    private GameObject    _contAchievements;

    /// <summary>
    /// The free-prize button and its countdown text. updateFreePrize shows exactly one of them at a
    /// time.
    /// </summary>
    private GameObject    _refPrizeButton;
    private GameObject    _refPrizeText;
    /// <summary>
    /// Counter badges on the refer, chests and messages tabs. setDot shows or hides each one.
    /// </summary>
    private GameObject    _refDot;
    private GameObject    _chestDot;
    private GameObject    _messageDot;

    /// <summary>
    /// Null means no countdown is running. refPrizeTimerOn creates it only if it is null, and
    /// refPrizeTimerOff disposes it and resets it to null, so repeated on or off calls are
    /// harmless.
    /// </summary>
    private TickingTimer  _refPrizeTimer;

    private TrayChests         _trayChests;
    private TrayFriends        _trayFriends;
    private TrayPrizes         _trayPrizes;
    private TrayMessages       _trayMessages;
    private TrayAchievements   _trayAchievements;

    /// <summary>
    /// Guards the one-time setup in updateCache and fill. fill sets it to false at its end, so any
    /// later fill would only refresh the badges.
    /// </summary>
    private bool          _firstFill = true;

    // -------------------------------------------------------------------------

    public ModalSocial()
    {
        // createVisual must run before fill, because updateCache finds every cached object by name
        // under the visual.
        createVisual();
        fill();
    }

    public override void open()
    {
        base.open();
    }

    public override void close()
    {
        // Stops the countdown first, so updateFreePrize is no longer ticked once the modal is
        // gone.
        refPrizeTimerOff();

        _trayChests.dispose();
        _trayFriends.dispose();
        _trayPrizes.dispose();

        // These seven removals mirror the seven subscriptions added in fill, one for one. A
        // handler left attached would keep calling updateDots on a closed modal.
        Game.ME["users"][""].UPDATE          -= updateDots;
        Game.ME["currencies"].UPDATE         -= updateDots;
        Game.ME["currencies"].ADD            -= updateDots;
        Game.ME["referral_prizes"].UPDATE    -= updateDots;
        Game.ME["referral_prizes"].ADD       -= updateDots;
        Game.ME["chests"].UPDATE             -= updateDots;
        Game.ME["chests"].ADD                -= updateDots;
        base.close();
    }

    // -------------------------------------------------------------------------
    // cache the configuration data we need
    // -------------------------------------------------------------------------

    private void updateCache()
    {
        // All lookups happen only on the first fill; later calls keep the references cached here.
        if (_firstFill)
        {
            // Tab order here fixes the index each tap handler passes to setContFocus, so adding or
            // reordering tabs means updating both places.
            _tabs = new TabCommander(false);
            _tabs.addTab(first("tab_refer"),        tapRefer);
            _tabs.addTab(first("tab_friends"),      tapFriends);
            _tabs.addTab(first("tab_chests"),       tapChests);
            _tabs.addTab(first("tab_messages"),     tapMessages);
            _tabs.addTab(first("tab_achievements"), tapAchievements);

            _contRefer        = first("cont_refer");
            _contFriends      = first("cont_friends");
            _contChests       = first("cont_chests");
            _contMessages     = first("cont_messages");
            _contAchievements = first("cont_achievements");

            // The prize text and button live inside the refer panel, so they are looked up there
            // rather than across the whole visual.
            _refPrizeText     = first("textPrizeTimer", _contRefer);
            _refPrizeButton   = first("freePrizeButton", _contRefer);

            // Each tray receives this modal so its chicklets can reach it later through
            // tray.modal, for updateDots, updateKeyBalance or tapFriends. The third argument is
            // the label a tray uses for empty or loading text, or for the achievements count.
            _trayChests       = new TrayChests(first("sharedTrayH", _contChests), this);
            _trayFriends      = new TrayFriends(first("sharedTrayH", _contFriends), this, first("textModalNoFriends", _contFriends));
            _trayPrizes       = new TrayPrizes(first("prizeTray", _contRefer), this, first("textModalNoRewards", _contRefer));
            _trayMessages     = new TrayMessages(first("sharedTrayV", _contMessages), this, first("textModalNoMessages", _contMessages));
            // sharedTrayV appears in both the messages and achievements panels, so the parent
            // container picks the right one.
            _trayAchievements = new TrayAchievements(first("sharedTrayV", _contAchievements), this, first("achieveCount", _contAchievements));

            // Each badge is the sharedCounter child of its own tab button.
            _refDot           = first("sharedCounter", first("tab_refer"));
            _chestDot         = first("sharedCounter", first("tab_chests"));
            _messageDot       = first("sharedCounter", first("tab_messages"));
        }
    }

    // -------------------------------------------------------------------------

    private void fill()
    {
        // Runs first so every reference used below and in updateDots already exists.
        updateCache();

        if (_firstFill)
        {
            // The referral code is written once; later fills do not refresh it.
            setText("textModalCodeValue", Game.ME.referralCode, _contRefer);
            setButton(tapClaimRefPrize, _contRefer, "freePrizeButton");
            
            // tapRefer is deferred by one frame instead of called directly, so the initial focus,
            // countdown and prize tray fill happen after construction completes.
            Game.SINGLETON.WaitOneFrame(tapRefer);
            // updateDots takes an optional sender and event-args pair, so it can serve as the
            // handler for these events and also be called with no arguments. The gifts and
            // messages sets are not subscribed, so their badge counts change only when updateDots
            // is called directly.
            Game.ME["users"][""].UPDATE          += updateDots;
            Game.ME["currencies"].UPDATE         += updateDots;
            Game.ME["currencies"].ADD            += updateDots;
            Game.ME["referral_prizes"].UPDATE    += updateDots;
            Game.ME["referral_prizes"].ADD       += updateDots;
            Game.ME["chests"].UPDATE             += updateDots;
            Game.ME["chests"].ADD                += updateDots;
            setButton(tapAddFriend,                         null,    "addFriendButton");
            setButton(tapReferSettings,                     null,    "refSettings");
        }

        // Runs on every fill, so the badges reflect current data even when no event has fired yet.
        updateDots();

        _firstFill = false;
    }

    private void tapFacebookInvite()
    {
        
    }

    private void tapReferSettings()
    {
        Game.CONTROLLER.modalLauncher.referSettings();
    }

    private void tapAddFriend()
    {
        // When the add-friend modal closes, addFriendClosed calls tapFriends, which switches focus
        // to the friends panel and refetches the list.
        Modal m = Game.CONTROLLER.modalLauncher.friendAdd();
        m.CLOSE += addFriendClosed;
    }

    private void addFriendClosed(object sender, System.EventArgs e)
    {
        tapFriends();
    }

    private void tapClaimRefPrize()
    {
        // The result arrives asynchronously in callbackRefPrize.
        Game.CONTROLLER.server.ReferralFreePrize(callbackRefPrize);
    }

    private void callbackRefPrize(ServerRequest s)
    {
        // The response is passed to ItemsReceivedSyncronous. Badges and the countdown are
        // refreshed afterwards, and refPrizeTimerOn is a no-op if a timer already exists.
        new ItemsReceivedSyncronous(s);
        updateDots();
        refPrizeTimerOn();
        updateFreePrize();
    }

    // -------------------------------------------------------------------------

    private void tapRefer()
    {
        // Each tap handler follows the same order: focus its panel, start or stop the refer
        // countdown, then fill its tray. Only the refer tab keeps the timer running.
        setContFocus(0);
        refPrizeTimerOn();
        updateFreePrize();
        _trayPrizes.fill();
    }

    private void tapFriends()
    {
        setContFocus(1);
        // Leaving the refer tab disposes the countdown timer, so updateFreePrize stops ticking
        // while its panel is invisible.
        refPrizeTimerOff();
        _trayFriends.fill();
    }

    private void tapChests()
    {
        setContFocus(2);
        refPrizeTimerOff();
        _trayChests.fill();
        // The chests, messages and achievements tabs also refresh the balance label after filling.
        updateKeyBalance();
    }

    private void tapMessages()
    {
        setContFocus(3);
        refPrizeTimerOff();
        _trayMessages.fill();
        updateKeyBalance();
    }

    private void tapAchievements()
    {
        setContFocus(4);
        refPrizeTimerOff();
        _trayAchievements.fill();
        updateKeyBalance();
    }

    // -------------------------------------------------------------------------

    public void updateDots(object sender = null, ParadigmEventArgs e = null)
    {
        // Counts both data sets, matching TrayPrizes, which lists gifts and referral prizes
        // together. For example, 2 referral prizes and 3 gifts show 5.
        int referCount = Game.ME["referral_prizes"].count + Game.ME["gifts"].count;
        setDot(referCount, _refDot);

        // The chest badge is the sum of two counters kept by Chests.SINGLETON.
        int chestCount = Chests.SINGLETON.ready + Chests.SINGLETON.canStart;
        setDot(chestCount, _chestDot);

        int messageCount = 0;
        // The claimed filter is only run when the set is non-empty; otherwise the count stays 0.
        if (Game.ME["messages"].count > 0)
        {
            messageCount = Game.ME["messages"].where("claimed", 0).count;
        }
        setDot(messageCount, _messageDot);
    }

    private void setDot(int amount, GameObject dot)
    {
        // Only an amount of exactly zero hides the badge. Any other value is shown as the label's
        // text.
        if (amount == 0)
        {
            setActive(dot, false);
        }
        else
        {
            setActive(dot, true);
            dot.GetComponentInChildren<UILabel>().text = amount.ToString();
        }
    }

    // -------------------------------------------------------------------------

    private void refPrizeTimerOn()
    {
        if (_refPrizeTimer == null)
            _refPrizeTimer = new TickingTimer(1.0f, 0, null, updateFreePrize);
    }

    private void refPrizeTimerOff()
    {
        if (_refPrizeTimer != null)
        {
            _refPrizeTimer.dispose();
            _refPrizeTimer = null;
        }
    }

    private void updateFreePrize()
    {
        // A value of exactly 0 shows the claim button. Any other value hides it and shows the
        // formatted time instead, for example "next_prize" filled with TimeToHuman of the
        // remaining seconds.
        int timeLeft = Game.ME.timeToReferralPrize;
        if (timeLeft == 0)
        {
            setActive(_refPrizeButton, true);
            setActive(_refPrizeText,   false);
        }
        else
        {
            setActive(_refPrizeButton, false);
            setActive(_refPrizeText,   true);
            _refPrizeText.GetComponentInChildren<UILabel>().text = Stringuistics.get("ModalSocial", "next_prize", Helpers.TimeToHuman(timeLeft, 2));
        }
    }

    /// <summary>
    /// Panels are hidden by alpha, not deactivated, so all five stay active. An index outside 0 to
    /// 4 leaves every panel transparent. For example, 2 gives only the chests panel alpha 1.
    /// </summary>
    private void setContFocus(int contRef)
    {
        _contRefer.GetComponent<UIWidget>().alpha        = (contRef == 0) ? 1.0f : 0.0f;
        _contFriends.GetComponent<UIWidget>().alpha      = (contRef == 1) ? 1.0f : 0.0f;
        _contChests.GetComponent<UIWidget>().alpha       = (contRef == 2) ? 1.0f : 0.0f;
        _contMessages.GetComponent<UIWidget>().alpha     = (contRef == 3) ? 1.0f : 0.0f;
        _contAchievements.GetComponent<UIWidget>().alpha = (contRef == 4) ? 1.0f : 0.0f;
    }

    public void updateKeyBalance()
    {
        // Looks up keyBalance anew on each call and shows currency 24 prefixed with "x"; a balance
        // of 7 shows "x7". ChickletChests also calls this after an instant open.
        setText("textModalKeyValue", "x" + Game.ME.currency(24), first("keyBalance"));
    }

    // -------------------------------------------------------------------------
    // tray for prizes
    // -------------------------------------------------------------------------

    private class TrayPrizes : Tray
    {
        /// <summary>
        /// Label under the prize tray that shows the no-rewards or loading text. It is cleared once
        /// the names arrive.
        /// </summary>
        private GameObject _message;
        
        public TrayPrizes(GameObject tray, ModalSocial modal, GameObject message) : base(tray, modal)
        {
            _message = message;
        }
        
        /// <summary>
        /// Old rows are cleared on every fill. When both sets are empty only the message is shown;
        /// otherwise rows are built later in gotNames, after ReferralPrizeNames responds.
        /// </summary>
        public override void fill()
        {
            base.fill();
            clear();

            if (Game.ME["referral_prizes"].count + Game.ME["gifts"].count == 0)
            {
                _message.GetComponent<UILabel>().text = Stringuistics.get("ModalSocial", "no_referral_rewards");
            }
            else
            {
                _message.GetComponent<UILabel>().text = Stringuistics.get("ModalSocial", "loading_prizes");
                Game.CONTROLLER.server.ReferralPrizeNames(gotNames);
            }
        }

        private void gotNames(ServerRequest s)
        {
            _message.GetComponent<UILabel>().text = string.Empty;

            // Gifts and referral prizes share a total limit of 200 rows, and gifts are added
            // first. With 150 gifts, the cap for prizes becomes 50; with 250 gifts, 200 are shown
            // and the cap drops to 0, so no referral prizes appear.
            int count = 0;
            int cap   = 200;

            foreach (ParadigmRow data in Game.ME["gifts"])
            {
                if (count >= cap) break;
                addChicklet(new ChickletPrizes(data, this));
                ++count;
            }

            // Subtracts the gifts already added so the second loop uses only what remains of the
            // 200.
            cap -= count;
            count = 0;

            foreach (ParadigmRow data in Game.ME["referral_prizes"])
            {
                if (count >= cap) break;
                addChicklet(new ChickletPrizes(data, this));
                ++count;
            }

            // Called once after all rows are added rather than per row.
            afterFill();
        }
    }

    // -------------------------------------------------------------------------

    private class ChickletPrizes : Chicklet
    {
        /// <summary>
        /// The server id for referral prize claims. Gifts instead use the row's own id when
        /// claimed.
        /// </summary>
        private int _prizeId;
        private ParadigmRow _row;
        /// <summary>
        /// Copy of _tray taken in tapCollect. The claim callbacks run after removeChicklet and
        /// reach the modal through this copy, then clear it.
        /// </summary>
        private Tray _tmpTray;
        /// <summary>
        /// _expires is true only when the row's expires value is above 0. _expireTime is then the
        /// absolute server time of expiry: send time plus duration.
        /// </summary>
        private bool _expires;
        private int _expireTime;
       
        private UILabel    _labelExpire;
        private TickingTimer _timer;

        public ChickletPrizes(ParadigmRow prize, Tray tray) : base("chickletSocialReferPrize", tray)
        {
            _row = prize;
            string prizeBody = prize.getString("body");
            // The actor's user is read from Game.MODEL, and its name replaces {name} in the body.
            User other = Game.MODEL.get(prize.getString("actor"), "user") as User;
            prizeBody = prizeBody.Replace("{name}", other.val("name") as string);

            int amount = 0;

            // Rows from the gifts set and from referral_prizes differ in fields, icon source and
            // claim call, so the set name chooses the branch.
            if (prize.rowSet.name == "gifts")
            {
                amount = prize.getInt("d_amount");
                //The data structure for drops is a little weird, so this may not be totally obvious...
                //Basically, create a dropset, and use dropper on it since it only has one item in it.
                string dropString = "[{\"type\":\"" + prize.getString("d_type") + "\",\"subtype\":" + prize.getString("d_subtype") + ",\"amount\":" + prize.getInt("d_amount") + "}]";
                Dropper d = new Dropper(dropString);
                setAtlasAndSprite(d.atlasAndSprite, first("icon"), false);
            }
            else
            {
                // For referral prizes, {val} is filled with the subtype and the icon comes from
                // the currency row named by the row's currency field.
                prizeBody = prizeBody.Replace("{val}", "" + prize.getInt("subtype"));
                setImage("icon", TypeSelect.select("currencies", prize.getInt("currency")).getString("icon"), null, false);

                // An amount of -1 makes the subtype the displayed amount; any other amount is
                // shown as is.
                if (prize.getInt("amount") == -1)
                {
                    amount = prize.getInt("subtype");
                }
                else
                {
                    amount = prize.getInt("amount");
                }
            }

            setText("textChickletValue", "x" + amount);
            setText("textChickletDescription",  prizeBody);
            setButton(tapCollect, null, "collectButton");

            _labelExpire = first("expires").GetComponentInChildren<UILabel>();

            _prizeId = prize.getInt("id");           
            _expires = prize.getInt("expires") > 0;
            if (_expires)
            {
                // For example, a time of 1000 and an expires value of 600 give an expiry at 1600.
                _expireTime = prize.getInt("time") + prize.getInt("expires");
            }

            // The timer is started only for prizes that are still live. updateExpires always runs
            // once so the label is set even with no timer.
            if (_expires && !expired)
            {
                timerOn();
            }
            updateExpires();
            
        }

        

        private void timerOn()
        {
            if (_timer == null)
                _timer = new TickingTimer(1.0f, 0, null, updateExpires);
        }

        private void timerOff()
        {
            if (_timer != null)
            {
                _timer.dispose();
                _timer = null;
            }
        }

        public override void dispose()
        {
            timerOff();
            base.dispose();
        }

        /// <summary>
        /// Three label states: never expires, expired, or remaining time. The first two also stop
        /// the timer, so it ticks only while a countdown is shown.
        /// </summary>
        private void updateExpires()
        {
            if (!_expires)
            {
                _labelExpire.text = Stringuistics.get("ModalSocial", "never_expires");
                timerOff();
            }
            else if (expired)
            {
                _labelExpire.text = Stringuistics.get("ModalSocial", "expired");
                // An expired row turns its collect button into a grey clear button. For gifts,
                // tapping it then goes to promptToClear instead of claiming.
                first("collectButton").GetComponentInChildren<UILabel>().color = Color.white;
                first("collectButton").GetComponentInChildren<UILabel>().text = Stringuistics.get("ModalSocial", "clear");
                UIButton label = first("collectButton").GetComponentInChildren<UIButton>();
                label.normalSprite = "greyLongButtonUp";
                timerOff();
            }
            else
            {
                _labelExpire.text = Stringuistics.get("ModalSocial", "expires_in", Helpers.TimeToHuman(expiresIn));
            }
        }

        /// <summary>
        /// Seconds until expiry against server time. With an expiry at 1600 and a server time of
        /// 1540, this gives 60.
        /// </summary>
        private int expiresIn
        {
            get
            {
                return _expireTime - ServerTime.get();
            }
        }

        /// <summary>
        /// Strictly less than, so at the exact expiry second the prize is not yet expired and
        /// expiresIn is 0.
        /// </summary>
        private bool expired
        {
            get
            {
                return _expireTime < ServerTime.get();
            }
        }

        private void tapCollect()
        {   
            // Must be captured before removeChicklet, since every claim callback reads the modal
            // through _tmpTray.
            _tmpTray = _tray;

            if (_row.rowSet.name == "gifts")
            {
                // Only gifts can be revived or cleared. An expired referral prize still goes
                // straight to ReferralPrizeClaim.
                if (_expires && expired)
                {
                    promptToClear();
                }
                else if (_row.type().getInt("open") == 1)
                {
                    // The row is removed before the request is sent, so it cannot be tapped twice
                    // while the claim is pending.
                    _tray.removeChicklet(this);
                    Game.CONTROLLER.server.GiftClaim(_row.getInt("id"), false, false, gotPrizeAsync);
                }
                else
                {
                    _tray.removeChicklet(this);
                    Game.CONTROLLER.server.GiftClaim(_row.getInt("id"), false, false, gotPrize);
                }
            }
            else
            {
                _tray.removeChicklet(this);
                Game.CONTROLLER.server.ReferralPrizeClaim(_prizeId, gotPrize);
            }
        }

        private void promptToClear()
        {
            // The revive cost comes from a level_functions row and is charged in currency 1. The
            // same amount is shown as the price in the prompt.
            int reviveSeconds = TypeSelect.select("level_functions", 90).getInt("level_func");
            List<ModalGeneralButton> buttons = new List<ModalGeneralButton>();
            buttons.Add(new ModalGeneralButton(Stringuistics.get("ModalSocial", "clear_gift"), confirmClear, "grey"));
            buttons.Add(new ModalGeneralButton(Stringuistics.get("ModalSocial", "receive_gift"), confirmRevive, "orange"));
            // _tmpTray was already set in tapCollect before this prompt, so confirmClear and
            // confirmRevive can still reach the modal in their callbacks.
            Game.CONTROLLER.modalLauncher.general(Stringuistics.get("ModalSocial", "gift_expired"), buttons, new CurrencyAmount(1, reviveSeconds), null         );
        }

        private void confirmRevive()
        {
            int reviveSeconds = TypeSelect.select("level_functions", 90).getInt("level_func");

            // When the balance is short, the work is handed to ResolveCurrency with confirmRevive
            // and an empty delegate as its callbacks, and the row stays in place.
            if (Game.ME.currency(1) < reviveSeconds)
            {
                new ResolveCurrency(1, reviveSeconds, confirmRevive, delegate() { });
            }
            else
            {
                _tray.removeChicklet(this);
                // Revive and clear differ only in GiftClaim's two flags: clear passes true as the
                // first flag and revive as the second.
                Game.CONTROLLER.server.GiftClaim(_row.getInt("id"), false, true, gotPrize);
            }
            
        }

        private void confirmClear()
        {
            _tray.removeChicklet(this);
            Game.CONTROLLER.server.GiftClaim(_row.getInt("id"), true, false, afterClear);
        }

        /// <summary>
        /// Clearing returns no items, so only the badges are refreshed.
        /// </summary>
        private void afterClear(ServerRequest s)
        {
            (_tmpTray.modal as ModalSocial).updateDots();
            _tmpTray = null;
        }

        private void gotPrizeAsync(ServerRequest s)
        {            
            Game.CONTROLLER.modalLauncher.itemsReceived(s, true);
            (_tmpTray.modal as ModalSocial).updateDots();
            _tmpTray = null;           
        }

        private void gotPrize(ServerRequest s)
        {   
            new ItemsReceivedSyncronous(s);
            (_tmpTray.modal as ModalSocial).updateDots();
            _tmpTray = null;
        }
    }

    // -------------------------------------------------------------------------
    // tray for friends
    // -------------------------------------------------------------------------

    private class TrayFriends : Tray
    {
        /// <summary>
        /// Label under the friends tray that shows loading, empty or blank text.
        /// </summary>
        private GameObject _message;
        private bool       _busy = false;

        public TrayFriends(GameObject tray, ModalSocial modal, GameObject message) : base(tray, modal)
        {
            _message = message;
        }

        /// <summary>
        /// Old rows are cleared and the loading text is shown until FriendsGet answers. Rows are
        /// then built in gotFriends.
        /// </summary>
        public override void fill()
        {
            base.fill();

            clear();
            _busy = true;
            _message.GetComponent<UILabel>().text = Stringuistics.get("ModalSocial", "loading_friends");
            Game.CONTROLLER.server.FriendsGet(gotFriends);
        }

        private void gotFriends(ServerRequest s)
        {            
            // The response carries a count and a data list. A count of 0 shows the empty message
            // and the list is not read.
            int count = System.Convert.ToInt32(s.parsed["count"]);

            if (count == 0)
            {
                _message.GetComponent<UILabel>().text = Stringuistics.get("ModalSocial", "no_friends_added");
            }
            else
            {
                _message.GetComponent<UILabel>().text = string.Empty;
                fillFriendsTray(s.parsed["data"] as List<object>);
            }
            _busy = false;
        }

        private void fillFriendsTray(List<object> data)
        {
            foreach (object o in data)
            {
                // Each entry is a dictionary with id, name, capt, referred and sector keys, all
                // read by ChickletFriends.
                addChicklet(new ChickletFriends(o as Dictionary<string, object>, "chickletSocialFriends", this));
            }
            afterFill();
        }
    }

    // -------------------------------------------------------------------------

    private class ChickletFriends : Chicklet
    {
        string _userid;
        public ChickletFriends(Dictionary<string,object>data, string prefab, Tray tray) : base(prefab, tray)
        {
            // The id is kept as a string because viewFleet, toContext, DirectGift and FriendRemove
            // all take it in that form.
            _userid = System.Convert.ToString(data["id"]);

            setText("textChickletTitle",     data["name"]);
            setImage("portrait", TypeSelect.select("captain_images", data["capt"]).getString("image"), null, false);

            // Only a referred value of 1 keeps the prefab's referred label; otherwise the label is
            // blanked.
            bool referred = System.Convert.ToInt32(data["referred"]) == 1;

            if (!referred)
            {
                setText("textChickletReferred",  string.Empty);
            }
            setText("textChickletSector",    "Sector: " + data["sector"]);
            
            
            setButton(viewFleets,      null, "viewButton");
            setButton(visit,           null, "visitButton");
            setButton(gift,            null, "giftButton");
            setButton(tapRemove,       null, "remove");
        }        

        private void viewFleets()
        {
            // The modal closes only through the delegate passed to viewFleet.
            Game.CONTROLLER.viewFleet(_userid, delegate() { _tray.modal.close(); });
        }

        private void visit()
        {
            // The modal is closed before the context switch to visiting this user.
            _tray.modal.close();
            Game.CONTROLLER.toContext(Context.CONTEXT_MODE.VISIT, null, 0, _userid);
        }

        private void gift()
        {
            Game.CONTROLLER.modalLauncher.chatAttach(string.Empty, postGift);
        }

        /// <summary>
        /// An empty string means nothing was attached, and no gift is sent. Otherwise the first
        /// action's subtype becomes the prize id; for example, [{"subtype":12}] sends prize 12.
        /// </summary>
        private void postGift(string s)
        {
            if (s != string.Empty)
            {
                List<object> actionList = MiniJSON.Json.Deserialize(s) as List<object>;
                Dictionary<string, object> actionDict = actionList[0] as Dictionary<string, object>;
                int prizeId = System.Convert.ToInt32(actionDict["subtype"]);

                Game.CONTROLLER.server.DirectGift(_userid, prizeId);
                Game.CONTROLLER.modalLauncher.basicMessage("Gift Sent!");
            }
        }

        private void tapRemove()
        {
            Game.CONTROLLER.server.FriendRemove(_userid, afterRemove);
        }

        /// <summary>
        /// The friend list is refetched through the modal's tapFriends, which also keeps the
        /// friends panel focused.
        /// </summary>
        private void afterRemove(ServerRequest s)
        {
           (_tray.modal as ModalSocial).tapFriends();
        }
    }

    // -------------------------------------------------------------------------

    private class TrayChests : Tray
    {
        public TrayChests(GameObject tray, ModalSocial modal) : base(tray, modal) {}

        /// <summary>
        /// Lists one chicklet per currency row flagged with chest equal to 1, sorted by id.
        /// </summary>
        public override void fill()
        {
            base.fill();
            clear();

            List<TypeRow<string,object>> list = TypeSelect.select("currencies").where("chest", 1).sort("id");

            foreach (TypeRow<string, object> data in list)
            {
                addChicklet(new ChickletChests(data, "chickletSocialChests", this));
            }

            afterFill();
        }
    }

    // -------------------------------------------------------------------------

    private class ChickletChests : Chicklet
    {
        /// <summary>
        /// _typeId is both the chest's currency id and the key passed to every Chests.SINGLETON and
        /// server chest call.
        /// </summary>
        private int         _typeId;
        private TypeRow<string, object> _type;

        private GameObject _main;
        private GameObject _open;
        private ModalSocial _modalSocial;
        private TickingTimer _timer;
        GameObject _openButton;
        GameObject _skipButton;
        /// <summary>
        /// Blocks a second collect or instant open while one request is pending. Collect resets it
        /// when the items modal closes; instant open resets it in its callback.
        /// </summary>
        private bool _openningChest = false;
        /// <summary>
        /// Static art and button wiring are set only once. fill is called again after each server
        /// callback to reset counts and button state.
        /// </summary>
        private bool _firstFill = true;

        public ChickletChests(TypeRow<string, object> type, string prefab, Tray tray) : base(prefab, tray)
        {
            _modalSocial = tray.modal as ModalSocial;

            _main = first("main");
            _open = first("open");

            _type = type;
            _typeId = type.getInt("id");

            // Both buttons sit inside the main view. Only one is normally visible, chosen by fill
            // and tickChest.
            _openButton = first("openButton", _main);
            _skipButton = first("skipButton", _main);

            fill();
        }

        private void fill()
        {
            // The rarity id is derived from the type id. For example, type 20 gives rarity 2,
            // whose frame becomes the background.
            int rarityId = _typeId - 18;

            if (_firstFill)
            {
                setImage("background", TypeSelect.select("rarities", rarityId).getString("frame"), _visual);
                setText("textChickletTitle", _type.getString("name"), first("open", _visual));
                setText("textChickletTitle", _type.getString("name"), first("main", _visual));
                setImage("icon", _type.getString("icon"), first("main", _visual));

                // openButton and skipButton share tapOpen, which decides between collect, skip or
                // showing the open view based on the chest state.
                setButton(() => tapOpen(), _visual, "openButton");
                setButton(() => tapOpen(), _visual, "skipButton");
                setButton(() => tapOpenInstant(), _visual, "buttonOpenInstant");
                setButton(() => tapOpenFree(), _visual, "buttonOpenFree");
                setButton(() => tapOpenCancel(), _visual, "buttonCancel");
                setText("textChickletDuration",   Helpers.TimeToHuman(Chests.SINGLETON.duration(_typeId)), first("freeDuration", _visual));
            }

            // Every fill returns to the main view with the open view hidden.
            _main.SetActive(true);
            _open.SetActive(false);

            NGUITools.BringForward(_main);

            setText("textChickletChest",      Stringuistics.get("ModalSocial","you_have"), _main);
            setText("textChickletChestValue", Game.ME.currency(_typeId),                   _main);
            // tickChest overwrites the "you have" text with the time-left text when a chest is
            // opening.
            tickChest();

            _firstFill = false;
            // A chest still counting down gets the per-tick timer and the skip button. Otherwise
            // the open button shows when the player holds one of these chests or a finished chest
            // waits to be collected.
            if (Chests.SINGLETON.isOpening(_typeId) && Chests.SINGLETON.timeLeft(_typeId) > 0)
            {
                startTimer();
                _skipButton.SetActive(true);
                _openButton.SetActive(false);
            }
            else
            {
                _skipButton.SetActive(false);
                _openButton.SetActive(Game.ME.currency(_typeId) > 0 || Chests.SINGLETON.isOpening(_typeId));
            }
            
        }

        public override void dispose()
        {
            endTimer();
            _main = null;
            _open = null;
            _modalSocial = null;
            base.dispose();
        }

        /// <summary>
        /// Does nothing unless this chest is opening and the main view is active.
        /// </summary>
        public void tickChest()
        {
            if (Chests.SINGLETON.isOpening(_typeId))
            {
                if(!_main.GetActive() ) return;
                int tl = Chests.SINGLETON.timeLeft(_typeId);

                setText("textChickletChest", Stringuistics.get("ModalSocial", "time_left"), _main);

                // At zero or below, the timer stops and the row shows ready with the open button.
                // Otherwise it shows the remaining time and the skip button.
                if (tl <= 0)
                {
                    endTimer();
                    setText("textChickletChestValue", Stringuistics.get("ModalSocial", "ready"), _main);
                    _skipButton.SetActive(false);
                    _openButton.SetActive(true);
                    
                }
                else
                {
                    setText("textChickletChestValue", Helpers.TimeToHuman(tl), _main);
                    _skipButton.SetActive(true);
                    _openButton.SetActive(false);

                }
            }
            
        }

        private void tapOpen()
        {
            if (Chests.SINGLETON.isOpening(_typeId))
            {
                // A time left of exactly 0 collects, guarded by _openningChest. Any other time
                // left sends a skip request.
                int tl = Chests.SINGLETON.timeLeft(_typeId);

                if (tl == 0)
                {
                    if (!_openningChest)
                    {
                        _openningChest = true;
                    }
                    else
                    {
                        return;
                    }
                    Game.CONTROLLER.server.ChestOpenCollect(_typeId, callbackCollected);
                }
                else
                {
                    Game.CONTROLLER.server.ChestOpenSkip(_typeId, callbackCollected);
                }
            }
            else
            {
                // A chest not yet started opens the choice view. BringForward waits one frame,
                // after the view has been activated.
                _main.SetActive(false);
                _open.SetActive(true);
                Game.SINGLETON.WaitOneFrame(delegate() { NGUITools.BringForward(_open); });
            }
        }

        private void callbackCollected(ServerRequest s)
        {
            Modal m = Game.CONTROLLER.modalLauncher.itemsReceived(s, true);
            // The guard is reset only when the items modal closes, so collect cannot fire again
            // while the rewards are on screen.
            m.CLOSE += delegate(object sender, System.EventArgs e){ _openningChest = false;};
            
            fixButtonDepth();
            // fixButtonDepth runs before fill because it activates both buttons; fill then hides
            // whichever one does not apply.
            fill();
        }

        private void tapOpenInstant()
        {
            if (!_openningChest)
            {
                _openningChest = true;
            }
            else
            {
                return;
            }
            Game.CONTROLLER.server.ChestOpenInstant(_typeId, callbackOpenInstant, false);
        }

        private void callbackOpenInstant(ServerRequest s)
        {
            _openningChest = false;
            Game.CONTROLLER.modalLauncher.itemsReceived(s, true);
            // An instant open can change the balance shown by updateKeyBalance, so it is refreshed
            // here.
            _modalSocial.updateKeyBalance();
            fixButtonDepth();
            fill();
        }

        private void tapOpenFree()
        {
            Game.CONTROLLER.server.ChestOpenBegin(_typeId, callbackOpenFree);
        }

        /// <summary>
        /// After the opening begins, fill sees the chest as opening and starts the countdown timer.
        /// </summary>
        private void callbackOpenFree(ServerRequest s)
        {
            SoundPlayer.PlaySound("thunk");
            fixButtonDepth();
            fill();
        }

        /// <summary>
        /// Returns from the choice view to the main view without any server call.
        /// </summary>
        private void tapOpenCancel()
        {
            _main.SetActive(true);
            _open.SetActive(false);
            NGUITools.BringForward(_main);
        }

        private void fixButtonDepth()
        {
                _main.SetActive(true);
                _openButton.SetActive(true);
                _skipButton.SetActive(true);
                // Button sprites are set to depth 100 and their labels to 101, so each label draws
                // above its sprite.
                first("button", _openButton).GetComponent<UISprite>().depth = 100;
                first("button", _skipButton).GetComponent<UISprite>().depth = 100;
                first("textButtonOpen", _openButton).GetComponent<UILabel>().depth = 101;
                first("textButtonSkip", _skipButton).GetComponent<UILabel>().depth = 101;
        }

        private void startTimer()
        {
            if (_timer == null)
                _timer = new TickingTimer(1.0f, 0, null, tickChest);
        }

        private void endTimer()
        {
            if (_timer != null)
            {
                _timer.dispose();
                _timer = null;
            }
        }
    }

    // -------------------------------------------------------------------------

    private class TrayMessages : Tray
    {
        UILabel _emptyText;
        public TrayMessages(GameObject tray, ModalSocial modal, GameObject emptyMsg) : base(tray, modal)
        {
            // The empty-state label is shown or hidden through alpha, not by deactivating it.
            _emptyText = emptyMsg.GetComponent<UILabel>();
        }

        /// <summary>
        /// Old rows are cleared, then messages are synced with the server. Rows are built only in
        /// the callback, one per message with claimed equal to 0.
        /// </summary>
        public override void fill()
        {
            clear();
            Game.CONTROLLER.server.SyncAllMessages((ServerRequest r) =>
            { 
                ParadigmRowSet msgs = Game.ME["messages"].where("claimed", 0);

                if (msgs.count == 0)
                {
                    _emptyText.alpha = 1.0f;
                    _emptyText.text = Stringuistics.get("ModalMessages", "no_current_message");
                }
                else
                {
                    _emptyText.alpha = 0.0f;
                    foreach (ParadigmRow data in msgs)
                    {
                        ChickletMessage c = new ChickletMessage(data, this);
                        addChicklet(c);
                    }
                }
            });
        }

        /// <summary>
        /// Recomputes the empty state from local data after a claim, without another server sync.
        /// </summary>
        public void checkEmpty()
        {
            ParadigmRowSet msgs = Game.ME["messages"].where("claimed", 0);
            if (msgs.count == 0)
            {
                _emptyText.alpha = 1.0f;
                _emptyText.text = Stringuistics.get("ModalMessages", "no_current_message");
            }
            else
            {
                _emptyText.alpha = 0.0f;
            }
        }
    }

    // -------------------------------------------------------------------------

    private class ChickletMessage : Chicklet
    {
        private ParadigmRow     _message;
        private TrayMessageRewards _rewardTray;

        private string _url;

        public ChickletMessage(ParadigmRow message, TrayMessages tray) : base("chickletSocialMessages", tray)
        {
            _message = message;

            // Each message owns a nested reward tray, built inside this chicklet's own visual.
            _rewardTray           = new TrayMessageRewards(first("rewardTray", _visual), tray.modal);

            // A message with no attachment relabels its claim button as dismiss.
            if(message.getString("att") == null || message.getString("att") == "")
            	_visual.transform.Find("background/claimButton/textButtonClaim").GetComponent<UILabel>().text = Stringuistics.get("ModalSocial","chicklet_dismiss"); 

            // The claim button sends MessageClaim. The action button opens _url, which fill sets
            // once it has stripped the link from the body.
            setButton(() => { Game.CONTROLLER.server.MessageClaim(message.getInt("id"), claimCallback); }, null, "button");
            setButton(() => { Helpers.OpenURL(_url); }, _visual.transform.Find("background/actionButton").gameObject, "button");
            fill();

        }

        /// <summary>
        /// Removes the first [URL]...[/URL] span from the text passed by reference and returns what
        /// was between the markers. For example, "See [URL]abc[/URL] now" returns "abc" and leaves
        /// "See  now".
        /// </summary>
        private string stripURL(ref string message)
        {
            string urlStart = "[URL]";
            string urlEnd = "[/URL]";
            int startStart = message.IndexOf(urlStart);
            int startEnd = message.IndexOf(urlEnd);

            // With no start or end marker the body is left as it is and an empty URL is returned.
            // The caller then hides the action button.
            if (startStart == -1 || startEnd == -1) { return string.Empty; }

            string url = message.Substring(startStart + urlStart.Length, startEnd - (startStart + urlStart.Length));
            string newBody = message.Substring(0, startStart); 
            newBody += message.Substring(startEnd + urlEnd.Length, message.Length - (startEnd + urlEnd.Length));
            message = newBody;
            return url;
        }

        private void claimCallback(ServerRequest s)
        {
            // The items-received modal is shown only when the message had an attachment; a plain
            // dismiss just removes the row.
            if (_message.getString("att")!= null && _message.getString("att") != "")
            {
                Game.CONTROLLER.modalLauncher.itemsReceived(s);
            }
            (_tray.modal as ModalSocial).updateDots();
            (_tray as TrayMessages).checkEmpty();
            _tray.removeChicklet(this);
        }

        private void fill()
        {
            int messageId = _message.getInt("messageId");
            string title;
            string body;
            // A messageId of 0 means the title and text come inline with the message. Any other id
            // selects a server_messages row, whose body gets its parameters substituted.
            if (messageId == 0)
            {
                
                title = _message.getString("title");
                body = _message.getString("text");
            }
            else
            {                
                title = TypeSelect.select("server_messages", messageId).getString("title");
                body = TypeSelect.select("server_messages", messageId).getString("message");

                body = replaceBodyParams(body);
            }

            setText("textChickletTitle", title);

            // The link is stripped before the description is set, so the markers never reach the
            // label. With no link, the action button is hidden.
            _url = stripURL(ref body);
            if (_url == string.Empty)
            {
                Transform action = _visual.transform.Find("background/actionButton");
                if (action.gameObject.activeInHierarchy) { action.gameObject.SetActive(false); }
            }

            setText("textChickletDescription", body);

            // Age is server time minus the send time, shown through the ago string.
            int timeSince = ServerTime.get() - _message.getInt("send_time");
            setText("textChickletTime", Stringuistics.get("ModalSocial", "ago", Helpers.TimeToHuman(timeSince.ToString())));

            string type = _message.getString("type");
            UISprite spr = first("iconLeft", _visual).GetComponent<UISprite>();
            // Only the ladder type changes the left icon; other types keep the prefab's sprite.
            if (type.Equals("ladder"))
            {
                spr.spriteName = "ribbon5";
            }

            _rewardTray.fill(_message.getString("att"));

            // Places the reward panel one depth above the parent tray's panel. This runs one frame
            // later through the Socket object.
            System.Action addTray = delegate()
            {
                _rewardTray.visual.GetComponent<UIPanel>().depth = 1 + _tray.visual.GetComponent<UIPanel>().depth;
            };

            GameObject.Find("Socket").GetComponent<Socket>().WaitOneFrame(addTray);
        }

        private string replaceBodyParams(string body)
        {
            // Returns the body unchanged when the row has no params field or the field is null or
            // empty.
            if (!_message.nativeData.ContainsKey("params"))
            {
                return body;
            }

            string paramString = _message.getString("params");
            if (paramString != null && paramString != "")
            {
                Dictionary<string, object> paramDict = MiniJSON.Json.Deserialize(paramString) as Dictionary<string, object>;
                Debug.Log(paramDict);
                int count = 0;
                // Keys are ignored: values fill {0}, {1} and so on in the order the dictionary
                // enumerates. For example, {"a":5,"b":"x"} replaces {0} with 5 and {1} with x.
                foreach (KeyValuePair<string, object> kvp in paramDict)
                {
                    body = body.Replace("{" + count + "}", kvp.Value.ToString());
                    ++count;
                }
            }

            return body;
        }

        // ---------------------------------------------------------------------

        private class TrayMessageRewards : Tray
        {           
            public TrayMessageRewards(GameObject tray, Modal modal) : base(tray, modal) {}

            /// <summary>
            /// Always clears first. A null or empty reward string, or a drop without a list, leaves
            /// the tray empty; otherwise one row is added per drop entry.
            /// </summary>
            public void fill(string rewardMl)
            {
                clear();

                if (rewardMl == string.Empty || rewardMl == null) return;

                Dropper drop = new Dropper(rewardMl);
                if (drop == null || drop.list == null)
                    return;

                for (int rewardIndex = 0; rewardIndex < drop.list.Count; rewardIndex++)
                {
                    ChickletReward r = new ChickletReward(this, drop, rewardIndex);
                    addChicklet(r);
                }
            }
        }

        // ---------------------------------------------------------------------

        private class ChickletReward : Chicklet
        {
            Dropper _drop;
            int _index;
            UITexture _tex;

            public ChickletReward(Tray t, Dropper d, int index) : base("chickletSocialMessageRewards", t)
            {
                _drop = d;
                _index = index;
                fill();
            }

            private void fill()
            {
                _tex = _visual.transform.Find("texture").gameObject.GetComponent<UITexture>();
                setText("textChickletIconValue", "x" + _drop.getAmount(_index), _visual);
                // Skin rewards hide the sprite icon and load a texture from the skin row's bundle
                // name and version. Every other type hides the texture and uses an atlas sprite.
                if (_drop.getType(_index) == "skin")
                {
                    _visual.transform.Find("icon").gameObject.SetActive(false);

                    TypeRow<string, object> skinRow = TypeSelect.select("skins", _drop.getSubtype(_index));

                    string url = skinRow.getString("skin");
                    int version = skinRow.getInt("version");

                    SkinLoader.LoadTextureFromBundle(url, version, _tex);
                }
                else
                {
                    _tex.gameObject.SetActive(false);
                    setAtlasAndSprite(_drop.selectAtlasAndSprite(_index), first("icon", _visual));
                }
                
            }
        }

    }


    // -------------------------------------------------------------------------

    private class TrayAchievements : Tray
    {
        UILabel achieveCounter;

        public TrayAchievements(GameObject tray, ModalSocial modal, GameObject counter) : base(tray, modal)
        {
            achieveCounter = counter.GetComponent<UILabel>();
        }

        /// <summary>
        /// Adds one row per achievements type row, then sets the counter to claimed over total. For
        /// example, 3 claimed of 10 types shows 3/10 in the earned string.
        /// </summary>
        public override void fill()
        {
            clear();

            TypeTable typeTable = TypeSelect.select("achievements");

            foreach (TypeRow<string, object> data in typeTable)
            {
                ChickletAchievement c = new ChickletAchievement(data, this);
                addChicklet(c);
            }

            achieveCounter.text = Stringuistics.get("ModalSocial", "earned", Game.ME["achievements"].where("claimed", 1).count + "/" + typeTable.getCount());
        }
    }

    private class ChickletAchievement : Chicklet
    {
        TypeRow<string, object> typeRow;

        public ChickletAchievement(TypeRow<string, object> row, Tray tray) : base("chickletSocialAchievements", tray)
        {
            typeRow = row;
            fill();
        }

        private void fill()
        {
            // The player's achievement rows for this type. An achievement counts as complete only
            // when the first such row has claimed equal to 1.
            ParadigmRowSet rowSet = Game.ME["achievements"].where("type", typeRow.getInt("id"));

            UISprite icon         = first("icon", _visual).GetComponent<UISprite>();
            UILabel iconText      = first("iconText", _visual).GetComponent<UILabel>();
            UILabel titleText     = first("textChickletTitle", _visual).GetComponent<UILabel>();
            UILabel descriptText  = first("textChickletDescription", _visual).GetComponent<UILabel>();
            GameObject progressBar = first("sharedProgressBar", _visual);

            if (rowSet.count != 0 && rowSet.first().getInt("claimed") == 1)
            {
                // The object name gets a 0_ prefix when complete and 1_ when incomplete, followed
                // by the type id.
                _visual.name          = "0_" + typeRow.getInt("id");
                icon.spriteName       = "okay";
                icon.color            = new Color(50, 255, 0);
                iconText.text         = Stringuistics.get("ModalSocial", "complete");
                titleText.text        = typeRow.getString("name");
                descriptText.text     = typeRow.getString("description");

                progressBar.SetActive(false);
            }
            else
            {
                _visual.name          = "1_" + typeRow.getInt("id");
                icon.spriteName       = "cancel";
                icon.color            = new Color(255, 0, 0);
                iconText.text         = Stringuistics.get("ModalSocial", "incomplete");
                titleText.text        = typeRow.getString("name");
                descriptText.text     = typeRow.getString("description");

                // Incomplete achievements show a progress bar only when show_bar is above 0.
                if (typeRow.getInt("show_bar") > 0)
                {
                    checkAchievementStatus(progressBar);
                }
                else
                {
                    progressBar.SetActive(false);
                }
               
            }

            // A reward of [] removes the reward widget. Otherwise the first drop's subtype is read
            // as a titles id.
            if (typeRow.getString("reward") == "[]")
            {
                NGUITools.Destroy(first("reward", _visual));
            }
            else
            {
                Dropper drop = new Dropper(typeRow.getString("reward"));
                int titleId = drop.getSubtype(0);

                // The title name is wrapped in brackets and placed into the title's format at {0}.
                string tempTitle = "[" + TypeSelect.select("titles", titleId).getString("name") + "]";
                // the title format is reused here because it handles text directionality
                string titleName = TypeSelect.select("titles", titleId).getString("format").Replace("{0}", tempTitle);

                first("textChickletReward", _visual).GetComponent<UILabel>().text = titleName;
            }
        }

        private void checkAchievementStatus(GameObject progressBar)
        {
            UILabel progressBarText         = first("progressBarText", _visual).GetComponent<UILabel>();
            UIProgressBar progressBarAmount = first("progressBarBackground", _visual).GetComponent<UIProgressBar>();

            // The current value comes from evaluating the row's target_value expression. With a
            // value of 3 and a threshold of 10, the text reads 3/10 and the bar is at 0.3.
            int value                  = EvaluateCondition.evaluate(typeRow.getString("target_value"));
            int threshold              = typeRow.getInt("threshold");

            progressBarText.text       = value + "/" + threshold;
            progressBarAmount.value    = ((float)value / threshold);

            
        }
    }
}
