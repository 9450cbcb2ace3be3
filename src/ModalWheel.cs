/*
 * Runs a 16-tile prize wheel. The player can switch between active wheel types, watch their
 * balances and spin. The first fill picks the first wheel the player can afford, or else the first
 * listed. It caches labels, builds tiles from box1 to box16, creates the video-ad state machine
 * and subscribes to currency updates, which close removes again. Each fill loads the selected
 * wheel's drops into the tiles, shows or hides the ad box and recomputes balances. A spin creates
 * WheelSpin, which locks the modal and steps a highlight around the tiles while the server request
 * runs. It then slows onto the tile holding the returned prize, unlocks and shows the winnings.
 */
using System.Collections.Generic;
using Holoville.HOTween;
using UnityEngine;

// ReSharper disable once CheckNamespace
public class ModalWheel : Modal
{
    /// <summary>
    /// Index 0 to 15 maps to box1 to box16. Both startTile and the spin's current position index
    /// into this list.
    /// </summary>
    private List<WheelTile> _wheelTiles = new List<WheelTile>();
    private VideoAdsState _videoAds;

    private UILabel _wheelName, _title, _iconTextCost, _iconTextCurrency, _iconTextCredits, _warn, _selector,_spinCounterText;
    private UISprite _spinCounter;

    private TypeRow<string, object> _wheel;
    private int _currency;
    private bool _useCredits;

    /// <summary>
    /// Set by WheelSpin for the length of a spin. While it is set, close and the spin and arrow
    /// buttons do nothing.
    /// </summary>
    public bool locked;
    /// <summary>
    /// The index of the tile the last spin stopped on, where the next spin begins.
    /// </summary>
    public int startTile;

    private bool _firstFill = true;

    public ModalWheel()
    {
        createVisual();
        fill();
    }

    public override void close()
    {
        // A close during a spin is ignored, so the currency subscription and the modal stay alive
        // until the spin's end updates them.
        if (locked)
            return;

        Game.ME["currencies"].UPDATE -= currencyUpdate;
        
        base.close();
    }

    private void fill()
    {
        if (_firstFill)
        {
            _spinCounter = first("spinCounter").GetComponent<UISprite>();
            _spinCounterText = _spinCounter.gameObject.GetComponentInChildren<UILabel>();

            // For wheel rows A (unaffordable) then B (affordable), _wheel becomes A, then B, and
            // the loop breaks. If no wheel is affordable, the first row is kept.
            foreach (TypeRow<string, object> row in wheelTypes)
            {
                bool canAfford = Game.ME.currency(row.getInt("spin_currency")) >= row.getInt("spin_cost");
                if (_wheel == null || canAfford)
                {
                    _wheel = row;
                    if (canAfford)
                        break;
                }
            }

            _wheelName = first("textModalWheel").GetComponent<UILabel>();
            _title = first("textModalTitle").GetComponent<UILabel>();
            _iconTextCost = first("iconTextCost").GetComponent<UILabel>();
            _iconTextCurrency = first("iconTextCurrency").GetComponent<UILabel>();
            _iconTextCredits = first("iconTextCredits").GetComponent<UILabel>();
            _warn = first("warn").GetComponent<UILabel>();
            _selector = first("textModalSelector").GetComponent<UILabel>();

            setButton(tapSpinButton, null, "spinButton");
            setButton(tapLeft, null, "left");
            setButton(tapRight, null, "right");
            setButton(tapPlayVideo, null, "buttonPlay");

            // Tiles are found by the names box1 to box16 and stored at indices 0 to 15.
            for (int i = 1; i <= 16; i++)
            {
                _wheelTiles.Add(new WheelTile(first("box" + i)));
            }

            _videoAds = new VideoAdsState(first("spinBox"), first("adBox"));

            Game.ME["currencies"].UPDATE += currencyUpdate;
        }

        // Drops are assigned to tiles in table order, starting at tile 0.
        TypeTable t = TypeSelect.select("wheel_drops").where("wheel", _wheel.getInt("id"), "=");
        int i2 = 0;
        foreach (TypeRow<string, object> payout in t)
        {
            _wheelTiles[i2].setPayout(payout);
            i2++;
        }

        _wheelName.text = _wheel.getString("name", true);
        _selector.text = _wheel.getString("name", true);

        // Only wheels whose "special" value is video_ads show the ad box. Every other wheel hides
        // it and moves the spin box back.
        if (_wheel.getString("special", false) == "video_ads")
        {
            _videoAds.show();
        }
        else
        {
            _videoAds.hide();
        }

        updateCurrencies();

        // The click sound marks switching wheels, not the first opening.
        if (!_firstFill)
            SoundPlayer.PlaySound("wheelClick", 1, true);
        
        _firstFill = false;
    }

    private void currencyUpdate(object server, ParadigmEventArgs args)
    {
        updateCurrencies();
    }

    private void tapPlayVideo()
    {
        _videoAds.play();
    }

    private void tapSpinButton()
    {
        if (locked)
            return;

        // _useCredits is set in updateCurrencies when the spin currency is short. The player is
        // then asked to confirm paying the wheel's credit cost, and only "yes" runs doSpin.
        if (_useCredits)
        {
            List<ModalGeneralButton> buttons = new List<ModalGeneralButton>();
            int cost = _wheel.getInt("credit_cost");
            buttons.Add(new ModalGeneralButton(Stringuistics.get("ModalWheel", "no_button"), null, "grey"));
            buttons.Add(new ModalGeneralButton(Stringuistics.get("ModalWheel", "yes_button"), doSpin, "orange"));
            Game.CONTROLLER.modalLauncher.general(Stringuistics.get("ModalWheel", "not_enough_currency", TypeSelect.select("currencies", _wheel.getInt("spin_currency")).getString("name", true)), buttons,
                new CurrencyAmount(1, cost), Stringuistics.get("ModalWheel", "use_credits"));
        }
        else
        {
            doSpin();
        }
    }

    private void tapLeft()
    {
        if (locked)
            return;

        // Takes the first lower-id wheel under the same sort used for the wrap case. When no wheel
        // has a lower id, it takes the first wheel of the whole sorted list.
        List<TypeRow<string, object>> l = wheelTypes.where("id", _wheel.getInt("id"), "<").sort("id", true);
        if (l.Count == 0)
        {
            _wheel = wheelTypes.sort("id", true)[0];
        }
        else
        {
            _wheel = l[0];
        }

        fill();
    }

    private void tapRight()
    {
        if (locked)
            return;
        
        // Mirrors tapLeft with higher ids and the opposite sort flag, wrapping the same way when
        // none is higher.
        List<TypeRow<string, object>> l = wheelTypes.where("id", _wheel.getInt("id"), ">").sort("id", false);
        if (l.Count == 0)
        {
            _wheel = wheelTypes.sort("id", false)[0];
        }
        else
        {
            _wheel = l[0];
        }

        fill();
    }

    private TypeTable wheelTypes
    {
        get
        {
            // Only active wheels are listed. Outside App Store and Google Play builds it also
            // keeps just the wheels whose special is "none", which removes video_ads wheels.
            TypeTable t = TypeSelect.select("wheels").where("active",1,"=");
            if (Config.DISTRIBUTION_PLATFORM != PublishingEngine.DistributionPlatform.AppleAppStore &&
                Config.DISTRIBUTION_PLATFORM != PublishingEngine.DistributionPlatform.GooglePlay)
            {
                t = t.where("special","none","=");
            }
            return t;
        }
    }
    
    private void updateCounter()
    {
        int curr = Game.ME.currency(_wheel.getInt("spin_currency"));
        int cost = _wheel.getInt("spin_cost");

        // Integer division gives whole spins affordable: 7 held at cost 3 shows 2. When zero spins
        // are affordable, the badge is hidden.
        int times = curr / cost;
        if (times == 0)
        {
            _spinCounter.alpha = 0;
        }
        else
        {
            _spinCounter.alpha = 1;
            _spinCounterText.text = times.ToString();
        }
    }

    public List<WheelTile> wheelTiles
    {
        get { return _wheelTiles; }
    }

    private void doSpin()
    {
        // The affordability check runs again at spin time, so confirming the credits prompt
        // without enough credits starts nothing.
        if (canAfford)
        {
            // When paying with credits, currency id 1 is sent instead of the wheel's spin
            // currency.
            new WheelSpin(this, _useCredits ? 1 : _wheel.getInt("spin_currency"), _wheel.getInt("id"));
        }
    }

    private bool canAfford
    {
        get
        {
            if (_useCredits)
            {
                return Game.ME.currency(1) >= _wheel.getInt("credit_cost");
            }
            return Game.ME.currency(_wheel.getInt("spin_currency")) >= _wheel.getInt("spin_cost");
        }
    }

    public void updateCurrencies()
    {
        _currency = _wheel.getInt("spin_currency");
        int c = Game.ME.currency(_currency);
        // Credits are used only when the spin currency balance is below spin_cost, which decides
        // how tapSpinButton behaves.
        _useCredits = c < _wheel.getInt("spin_cost");

        string icon = TypeSelect.select("currencies", _currency).getString("icon", false);

        _iconTextCurrency.text = "x" + Game.ME.currency(_currency);
        setImage("iconCurrency", icon, null, false);

        // Currency id 1 is the credit balance, the same id that canAfford checks against
        // credit_cost.
        string icon2 = TypeSelect.select("currencies", 1).getString("icon", false);
        _iconTextCredits.text = "x" + Game.ME.currency(1);
        setImage("iconCredits", icon2, null, false);

        _iconTextCost.text = "x" + _wheel.getInt("spin_cost");
        setImage("icon", icon, first("darkBox"), false);

        updateCounter();
    }


    /// <summary>
    /// Drives one wheel box. "image" shows the payout's prize sprite and amount, and "alt" is an
    /// overlay that bulge fades in and out.
    /// </summary>
    public class WheelTile
    {
        private GameObject _g;
        private UISprite _image, _alt;
        private UILabel _text;
        private int _payoutId;
        
        private bool _first = true;

        public WheelTile(GameObject g)
        {
            _g = g;
            _image = g.transform.Find("image").GetComponent<UISprite>();
            _alt = g.transform.Find("alt").GetComponent<UISprite>();
            _text = g.transform.Find("text").GetComponent<UILabel>();

            _alt.alpha = 0;
        }

        /// <summary>
        /// Remembers the payout id that prizeToTile matches against the server's prize. It shows
        /// the first entry of the parsed prize string.
        /// </summary>
        public void setPayout(TypeRow<string,object> payout)
        {
            _payoutId = payout.getInt("id");

            Dropper d = new Dropper(payout.getString("prize", false));
            _text.text = "x" + d.getAmount(0);

            _image.atlas = d.atlasAndSprite[0] as UIAtlas;
            _image.spriteName = d.atlasAndSprite[1] as string;

            // A refill after the first load pulses the tile silently to show its payout changed.
            if (!_first)
                bulge(true, false);

            _first = false;
        }

        /// <summary>
        /// Scales the tile to 1.3 and fades "alt" in over 0.4 seconds. With revert, it scales back
        /// and fades out after a 0.4-second delay, a 0.8-second pulse. Without revert, the tile
        /// stays enlarged and lit, which marks the final tile of a spin.
        /// </summary>
        public void bulge(bool revert = true, bool sound = true)
        {
            float t = 0.4f;
            
            TweenParms p = new TweenParms();
            p.Prop("localScale", new Vector3(1.3f,1.3f,1.3f));
            HOTween.To(_g.transform,t,p);
            
            p = new TweenParms();
            p.Prop("alpha", 1f);
            HOTween.To(_alt,t,p);
			
			if (sound)
            	SoundPlayer.PlaySound("wheelClick",1,true);
            
            if (revert)
            {
                p = new TweenParms();
                p.Prop("localScale", Vector3.one);
                p.Delay(t);
                HOTween.To(_g.transform, t, p);
                
                p = new TweenParms();
                p.Prop("alpha", 0f);
                p.Delay(t);
                HOTween.To(_alt, t, p);
            } 
        }
        public int payoutId
        {
            get { return _payoutId; }
        }
    }
    
    /// <summary>
    /// Controls the ad box with five states. NoVideo hides it. Checking shows the loading text and
    /// asks VideoAds for availability, then moves to Available or NotAvailable. Available shows the
    /// play button, and Playing plays the ad and returns to Checking afterwards.
    /// </summary>
    private class VideoAdsState : StateMachine
    {
        private GameObject _spinBox, _adBox,_boxAvail,_boxNotAvail,_boxLoad,_buttonPlay;

        public VideoAdsState(GameObject spinBox, GameObject adBox)
        {
            _spinBox = spinBox;
            _adBox = adBox;

            _boxAvail = _adBox.transform.Find("textAdBoxAvailable").gameObject;
            _boxNotAvail = _adBox.transform.Find("textAdBoxNotAvailable").gameObject;
            _boxLoad = _adBox.transform.Find("textAdBoxLoading").gameObject;
            _buttonPlay = _adBox.transform.Find("buttonPlay").gameObject;

            toState<NoVideo>();
        }

        public void hide()
        {
            toState<NoVideo>();
        }

        public void show()
        {
            toState<Checking>();
        }

        public void play()
        {
            // Play requests are ignored unless an ad was reported available.
            if (_state is Available)
                toState<Playing>();
        }

        public GameObject adBox
        {
            get { return _adBox; }
        }

        public GameObject spinBox
        {
            get { return _spinBox; }
        }

        public GameObject boxAvail
        {
            get { return _boxAvail; }
        }

        public GameObject boxNotAvail
        {
            get { return _boxNotAvail; }
        }

        public GameObject boxLoad
        {
            get { return _boxLoad; }
        }

        public GameObject buttonPlay
        {
            get { return _buttonPlay; }
        }

        private class NoVideo : State
        {
            public override void enter()
            {
                (_machine as VideoAdsState).adBox.SetActive(false);
                (_machine as VideoAdsState).spinBox.transform.localPosition = new Vector3(-35f, -46f, 0f);
            }
        }

        private class Checking : State
        {
            public override void enter()
            {
                (_machine as VideoAdsState).adBox.SetActive(true);
                (_machine as VideoAdsState).boxAvail.SetActive(false);
                (_machine as VideoAdsState).boxNotAvail.SetActive(false);
                (_machine as VideoAdsState).boxLoad.SetActive(true);
                (_machine as VideoAdsState).buttonPlay.SetActive(false);
                (_machine as VideoAdsState).spinBox.transform.localPosition = new Vector3(-422f, -46f, 0f);
                // The answer arrives through isAvail, which picks the next state.
                VideoAds.videoAvailable(isAvail);
            }

            /// <summary>
            /// Set when the machine leaves this state, so an availability answer that arrives later
            /// does not switch the machine away from whatever state it is now in.
            /// </summary>
            private bool _exited;

            public override void exit()
            {
                _exited = true;
            }

            private void isAvail(bool b)
            {
                if (!_exited)
                {
                    if (b)
                    {
                        _machine.toState<Available>();
                    }
                    else
                    {
                        _machine.toState<NotAvailable>();
                    }
                }
            }
        }

        private class Available : State
        {
            public override void enter()
            {
                (_machine as VideoAdsState).boxAvail.SetActive(true);
                (_machine as VideoAdsState).boxNotAvail.SetActive(false);
                (_machine as VideoAdsState).boxLoad.SetActive(false);
                (_machine as VideoAdsState).buttonPlay.SetActive(true);
            }
        }

        private class NotAvailable : State
        {
            public override void enter()
            {
                (_machine as VideoAdsState).boxAvail.SetActive(false);
                (_machine as VideoAdsState).boxNotAvail.SetActive(true);
                (_machine as VideoAdsState).boxLoad.SetActive(false);
                (_machine as VideoAdsState).buttonPlay.SetActive(false);
            }
        }

        private class Playing : State
        {
            public override void enter()
            {
                (_machine as VideoAdsState).boxAvail.SetActive(false);
                (_machine as VideoAdsState).boxNotAvail.SetActive(false);
                (_machine as VideoAdsState).boxLoad.SetActive(false);
                (_machine as VideoAdsState).buttonPlay.SetActive(false);
                VideoAds.videoPlay(afterPlay);
            }

            private void afterPlay()
            {
                // After an ad, availability is checked again before another ad can be played.
                _machine.toState<Checking>();
            }
        }
    }
    
    /// <summary>
    /// Animates and resolves one spin. _stopPhase 0 means the prize is still unknown, and 1 means
    /// the target tile is set. In phase 2 it is slowing after passing the target once, and phase 3
    /// is the final stop. The server reply only sets the target, and next() does the stepping on
    /// delayed callbacks.
    /// </summary>
    private class WheelSpin
    {
        private ModalWheel _modal;
        private int _current;
        private int _stopOn = -1,_stopPhase;
        private int _prize;
        private int _currency, _wheel;
        private ServerRequest _s;
        
        private float _delay = 0.05f;

        public WheelSpin(ModalWheel modal, int currency, int wheel)
        {
            _currency = currency;
            _wheel = wheel;
            _modal = modal;

            // Locking blocks close, other spins and wheel changes until end().
            _modal.locked = true;
            
            _current = _modal.startTile;
            
            // The animation starts before the request goes out, so the wheel turns while the
            // server responds.
            next();
            
            makeCall();
        }

        /// <summary>
        /// The 2-to-3 check sits before the 1-to-2 check so one call cannot jump both phases. From
        /// the step that reaches the target in phase 1, each of 16 steps adds 0.02 seconds. That
        /// gives 0.05+16×0.02 = 0.37 seconds before the last step, and the full extra lap lands
        /// back on the target.
        /// </summary>
        private void next()
        {
            if (_current == _stopOn && _stopPhase == 2)
            {
                _stopPhase = 3;
            }
            if (_current == _stopOn && _stopPhase == 1)
            {
                _stopPhase = 2;
            }
            
            // In phase 3 the tile is not reverted, so it stays highlighted as the winning tile.
            _modal.wheelTiles[_current].bulge(_stopPhase != 3);

            _current++;

            if (_stopPhase == 2)
            {
                _delay += 0.02f;
            }

            // Wraps after tile 15 back to tile 0.
            if (_current == 16)
            {
                _current = 0;
            }
            
            if (_stopPhase == 3)
            {
                Game.SINGLETON.DelayedCallback(end, _delay);
            }
            else
            {
                Game.SINGLETON.DelayedCallback(next, _delay);
            }
            
        }

        private void end()
        {
            SoundPlayer.PlaySound("wheelStop", 1, false);
            // Balances are refreshed and the modal is unlocked before the result modal opens.
            _modal.updateCurrencies();
            _modal.locked = false;
            Dropper d = new Dropper(TypeSelect.select("wheel_drops", _prize).getString("prize", false));
            // A currency prize worth more than 1 shows the currency-won modal. Any other prize
            // shows the items-received modal built from the server response.
            if (d.getType(0) == "currency" && d.getAmount(0) > 1)
            {
                Game.CONTROLLER.modalLauncher.currencyWon(d.getSubtype(0), d.getAmount(0));
            }
            else
            {
                Game.CONTROLLER.modalLauncher.itemsReceived(_s, true);
            }
        }

        private void stopOn(int i)
        {
            // Storing the stop tile lets the next spin start from where this one landed.
            _modal.startTile = i;
            _stopOn = i;
            _stopPhase = 1;
        }

        private void makeCall()
        {
            Game.CONTROLLER.server.WheelSpin(_wheel, _currency, spinCallback);
        }

        private void spinCallback(ServerRequest s)
        {
            _s = s;
            if (System.Convert.ToInt32(s.parsed["code"]) != 1)
            {
                // A response code other than 1 still finishes the animation, stopping on tile
                // index 1 with _prize left at its default of 0.
                stopOn(1);
            }
            else
            {
                _prize = System.Convert.ToInt32(s.parsed["prize"]);
                stopOn(prizeToTile(_prize));
            }
        }

        /// <summary>
        /// Returns the index of the tile whose payout id equals the prize, or 0 when none matches.
        /// </summary>
        private int prizeToTile(int prize)
        {
            for (int i = 0; i < 16; i++)
            {
                if (_modal.wheelTiles[i].payoutId == prize)
                    return i;
            }
            return 0;
        }
        
    }
}
