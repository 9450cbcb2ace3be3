/*
 * Shows the active sales one at a time in a modal, lets the player step through them with arrow
 * buttons, and buys the one shown. The constructor builds the visual and asks SaleThing for every
 * active sale. If the list is empty it opens a general notice and closes itself; otherwise fill
 * runs. The first fill wires the buttons and trays, picks the sale with the least time left, and
 * starts a once-per-second tick that refreshes the countdown until close clears _scheduled.
 * fillSale redraws the banner, price, reward chicklets and alliance gifts for one sale. clickBuy
 * either hands off to an in-app purchase or asks for confirmation before a server purchase.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using MiniJSON;

public class ModalSpecialSale:Modal
{
    Dictionary<string,object> _defaultType;
    private int _chickNum;
    
    /// <summary>
    /// Filled by the SaleThing callback; fill and the arrow handlers rely on it being set and
    /// non-empty.
    /// </summary>
    List<SaleContainer> _activeSales;
    /// <summary>
    /// Starts as the constructor argument, but the first fill replaces it with the soonest-ending
    /// sale; after that only the arrow handlers change it.
    /// </summary>
    SaleContainer _currentSale;
    /// <summary>
    /// True until the first fill finishes, so the one-time setup runs once and later fills from the
    /// arrows only redraw.
    /// </summary>
    bool _firstFill = true;
    Tray _saleItemTray;
    
    /// <summary>
    /// Toggled by tapAnon and passed to BuySaleNew for global sales.
    /// </summary>
    bool _anon;
    GameObject _anonCheck;
    
    /// <summary>
    /// Cleared by close so the self-rescheduling tick stops on its next run.
    /// </summary>
    bool _scheduled = true;
    /// <summary>
    /// Forwarded to both server purchase calls in displayPopUp.
    /// </summary>
    private bool _fromPropter;
    private TrayAllianceGifts _trayAllianceGifts;
    
    public ModalSpecialSale(SaleContainer container,bool fromPrompter = false)
    {
        _currentSale = container;
        _fromPropter = fromPrompter;
        createVisual();
        // The sale list arrives in a callback, so fill can only run after it; until then the
        // visual stays in its loading state.
        SaleThing.getAllActive((List<SaleContainer> sales)=>
        {
            _activeSales = sales;
            if(_activeSales.Count <= 0)
            {
                List<ModalGeneralButton> buttons = new List<ModalGeneralButton>(){
                    new ModalGeneralButton(
                        Stringuistics.get("ModalLauncher","okay_button")
                        ,null,"grey")
                    };
                new ModalGeneral(
                    Stringuistics.get("ModalLauncher","no_sales")
                    ,Stringuistics.get("ModalLauncher","sales_info")
                    ,buttons).open();
                // The modal closes right after opening the notice, so the player sees only the
                // notice.
                close();
            }
            else
            {
                fill();
            }
        });
    }
    
    
    
    public override void close ()
    {
        // The null check covers closing before the first fill has created the gift tray, as
        // happens on the empty-sales path.
        _scheduled = false;
        if(_trayAllianceGifts != null)
            _trayAllianceGifts.dispose();
        _trayAllianceGifts = null;
        base.close ();
    }
    
    
    
    void fill()
    {
        if(_firstFill)
        {
            //make this thing visible
            _visual.transform.Find("sharedBackgroundLarge/background").gameObject.GetComponent<UISprite>().alpha = 1;
            
            first("loadingOverlay").SetActive(false);
            
            _anonCheck = first("check",first("anonymous"));
            setButton(tapAnon,null,"anonymous");
            
            //setup the tray
            _saleItemTray = new Tray(first("sharedTrayH"),this);
            
            _trayAllianceGifts = new TrayAllianceGifts(first("agTray"),this,first("allianceGifts"));
            
            // With zero or one sale there is nothing to step to, so both arrows are deactivated
            // instead of wired.
            if(_activeSales.Count <= 1)
            {
                deactivate(first("sharedRightSideArrowButton"));
                deactivate(first("sharedLeftSideArrowButton"));
            }
            else{
                setButton(tapRight,first("sharedRightSideArrowButton"),"rightButton");
                setButton(tapLeft,first("sharedLeftSideArrowButton"),"leftButton");
            }
                
            setButton(clickBuy,first("sharedOrangeButton"),"button");
            
            //go through the sales and find the one ending soonest
            _currentSale = _activeSales[0];
            // Strict less-than keeps the earlier listed sale on ties; for example, times 300, 120,
            // 120 pick the second sale.
            foreach(SaleContainer sale in _activeSales)
                if(sale.saleTimeLeft < _currentSale.saleTimeLeft)
                    _currentSale = sale;
        }
        
        fillSale(_currentSale);
    
        // The tick reschedules itself, so starting it only on the first fill keeps a single loop
        // running however often the arrows refill.
        if(_firstFill)
            scheduleNextTick();
        
        _firstFill = false;
    }
    void fillSale(SaleContainer sale)
    {
        _saleItemTray.clear();
        
        string IMG = sale.urlBanner;
        // A banner value starting with URL: is downloaded from the text after the prefix;
        // meanwhile the generic banner sprite set below is shown.
        if(IMG.Substring(0,4) == "URL:")
        {
            // Captures the sale at request time so that a late image for a sale the player has
            // already left is dropped.
            SaleContainer c = _currentSale;
            RemoteImageLoader.LoadImage(
                IMG.Substring(4),
                (Material m)=>{
                    // The modal may have closed before the download finished.
                    if(_visual == null)
                        return;
                    if(c != _currentSale)
                        return;
                
                    GameObject banner = first("bannerIcon");

                    banner.GetComponentInChildren<UISprite>().enabled = false;
                    UITexture tex = banner.GetComponentInChildren<UITexture>();

                    UIWidget[] widgets =  tex.GetComponentsInChildren<UIWidget>();
                    foreach(UIWidget widget in widgets)
                    {
                       widget.pivot = UIWidget.Pivot.Top;
                    }   

                    tex.enabled = true;
                    tex.material = m;

                    Game.SINGLETON.WaitOneFrame(()=>{
                        NGUITools.BringForward(banner);
                    });

                    tex.MakePixelPerfect();
                    banner.transform.localPosition = new Vector3(0,200,0);

                }
            );
            setImage("bannerIcon","salesBannerGeneric");
        }
        else
        {
            // Otherwise the value is a sprite name; the texture is hidden because an earlier
            // remote banner may have enabled it.
            GameObject banner = first("bannerIcon");
            banner.GetComponentInChildren<UISprite>().enabled = true;
            banner.GetComponentInChildren<UITexture>().enabled = false;
            setImage("bannerIcon",IMG);
        }
        
        // A nonzero iap marks a real-money sale: the price shows in local currency and the
        // currency icon is hidden. Zero means the price is sale.cost, shown as xN with the icon
        // visible.
        int iap = Convert.ToInt32(sale.iap);
        
        if(iap != 0)
        {
            first("sharedPlaceHolderImageBox").GetComponent<UISprite>().spriteName = string.Empty;
            setText("textModalIconValue",PublishingIAPLocalCurrency.get(iap));
            first("icon",first("middleIconWidget")).GetComponent<UISprite>().alpha = 0;
        }
        else
        {
            first("sharedPlaceHolderImageBox").GetComponent<UISprite>().spriteName = "MED_BLUE";
            setText("textModalIconValue","x"+Convert.ToInt32(sale.cost));
            first("icon",first("middleIconWidget")).GetComponent<UISprite>().alpha = 1;
        }

        setText("textModalTime",Helpers.TimeToHuman(_currentSale.saleTimeLeft,2,false,true));
        setText("textModalAvailability",sale.promo);
        
        // This Dropper parses payoutML and is shared by every chicklet, each of which reads its
        // own reward index from it.
        Dropper d = new Dropper(sale.payoutML);
        
        for(int i=0;i<new Dropper(sale.payoutML).totalRewards;i++)
            _saleItemTray.addChicklet(new SpecialSaleChicklet(_saleItemTray,d,i));
        
        // An expired sale cannot be bought.
        if(_currentSale.saleTimeLeft <= 0)
            deactivate(first("sharedOrangeButton"));
        else
            activate(first("sharedOrangeButton"));
        
        // Runs on every redraw so the gift tray follows the sale the arrows select.
        _trayAllianceGifts.fill(_currentSale);
    }
    
    
    
    
    void tapAnon()
    {
        // The check mark's alpha mirrors the flag.
        _anon = !_anon;
        _anonCheck.GetComponent<UIWidget>().alpha = _anon?1:0;
    }
    void tapRight()
    {
        // Steps forward with wraparound: with 3 sales, index 2 goes to index 0.
        int index = _activeSales.IndexOf(_currentSale)+1;
        if(index >= _activeSales.Count)
            index = 0;
        
        _currentSale = _activeSales[index];
        fill();
    }
    void tapLeft()
    {
        // Steps back; from index 0 the -1 wraps to the last sale, for example index 2 of 3.
        int index = _activeSales.IndexOf(_currentSale)-1;
        if(index == -1)
            index = _activeSales.Count-1;
        
        _currentSale = _activeSales[index];
        fill();
    }
    /// <summary>
    /// Runs once a second through DelayedCallback, updating the countdown and deactivating the buy
    /// button at zero. It returns without rescheduling once close has cleared _scheduled.
    /// </summary>
    void scheduleNextTick()
    {
        if(!_scheduled)
            return;
        
        setText("textModalTime",Helpers.TimeToHuman(_currentSale.saleTimeLeft,2,false,true));
        if(_currentSale.saleTimeLeft <= 0)
            deactivate(first("sharedOrangeButton"));
        Game.SINGLETON.DelayedCallback(scheduleNextTick,1);
    }
    
    
    void displayPopUp()
    {
        List<ModalGeneralButton> buttons = new List<ModalGeneralButton>();
        // Runs only when the player confirms. Global sales go through BuySaleNew with the
        // anonymity flag and cost; other sales go through SaleAssigned. On success the received
        // items go to the launcher, and on either outcome the modal closes.
        System.Action clickConfirmCallback = () => {
            if (_currentSale.isGlobal)
            {
                Game.CONTROLLER.server.BuySaleNew(_currentSale.id, _anon, _currentSale.cost, _fromPropter,
                    new System.Action<ServerRequest>(
                        delegate(ServerRequest r) {
                            Game.CONTROLLER.modalLauncher.itemsReceived(r, true);
                            close();
                        }),
                    new System.Action<int>(
                        delegate(int r) {
                            close();
                        })
                    );
            }
            else
            {
                Game.CONTROLLER.server.SaleAssigned(_currentSale.id, _fromPropter,
                    new System.Action<ServerRequest>(
                        delegate(ServerRequest r) {
                            Game.CONTROLLER.modalLauncher.itemsReceived(r, true);
                            close();
                        }),
                    new System.Action<int>(
                        delegate(int r) {
                            close();
                        })
                    );
            }
        };

        // Cancel has no callback, so it only dismisses the confirmation.
        ModalGeneralButton btnCancel = new ModalGeneralButton(Stringuistics.get("ModalSpecialSale","cancel"), null, "grey");
        buttons.Add(btnCancel);

        ModalGeneralButton btnConfirm = new ModalGeneralButton(Stringuistics.get("ModalSpecialSale","confirm"), clickConfirmCallback, "orange");
        buttons.Add(btnConfirm);

        // The cost is shown in the confirmation dialog.
        CurrencyAmount cost = new CurrencyAmount(1, Convert.ToInt32(_currentSale.cost));

        string header = Stringuistics.get("ModalSpecialSale","sure_to_purchase");
        
        ModalGeneral m = Game.CONTROLLER.modalLauncher.general(header, buttons, cost);
    }
    
    void clickBuy()
    {
        // Real-money sales close this modal and hand off to PublishingIAP with empty callbacks;
        // other sales need a confirmation first.
        int iap = _currentSale.iap;
        if(iap != 0)
        {
            close();
            
            PublishingIAP.Purchase(iap,()=>{},()=>{});
        }
        else
        {
            displayPopUp();
        }
    }
    
    /// <summary>
    /// One reward slot of a sale, read from the shared Dropper by its index.
    /// </summary>
    class SpecialSaleChicklet:Chicklet
    {
        SaleContainer _sale;
        Dropper _drop;
        UITexture _tex;
        int _index;
        public SpecialSaleChicklet(Tray t, Dropper d,int index):base("chickletSpecialSale",t)
        {
            _drop = d;
            _index = index;
            fill();
        }
        void fill()
        {
            _tex = _visual.transform.Find("texture").gameObject.GetComponent<UITexture>();
            setText("textChickletMultiplier","x"+_drop.getAmount(_index),_visual);
            
            // Skin rewards hide the sprite icon and load a texture from a bundle, using the skin
            // row's name and version. Other rewards hide the texture and use the atlas and sprite
            // that the Dropper selects.
            if(_drop.getType(_index) == "skin")
            {
                _visual.transform.Find("icon").gameObject.SetActive(false);
                TypeRow<string,object> row = TypeSelect.select("skins",_drop.getSubtype(_index));
                SkinLoader.LoadTextureFromBundle(row.getString("skin"),row.getInt("version"),_tex);
            }
            else
            {
                _tex.gameObject.SetActive(false);                
                setAtlasAndSprite(_drop.selectAtlasAndSprite(_index),first("icon",_visual));
            }
            
        }
    }
    
    //Tray for alliance gifts. This doesn't work like a normal tray, it has its own gameobject container
    class TrayAllianceGifts:Tray
    {
        private GameObject _container;
        public TrayAllianceGifts(GameObject tray, ModalSpecialSale modal, GameObject container) : base(tray, modal)
        {
            _container = container;
        }
        /// <summary>
        /// Runs the base fill, then either shows the container and rebuilds the chicklets, or hides
        /// the container when the sale has no alliance gifts.
        /// </summary>
        public void fill(SaleContainer currentSale)
        {
            base.fill();
            
            if(currentSale.hasAllianceGifts)
            {
                _container.SetActive(true);
                clear();
                
                // alliancePayoutML is read as a JSON array of objects, each with amount, type and
                // subtype keys.
                List<object> allianceGifts = Json.Deserialize(currentSale.alliancePayoutML) as List<object>;
                foreach(object gift in allianceGifts)
                    addChicklet(new ChickletAllianceGifts(gift as Dictionary<string,object>,this));
            }
            else
            {
                _container.SetActive(false);
            }
        }
    }

    class ChickletAllianceGifts:Chicklet
    {

        /// <summary>
        /// Picks the icon by type: currency rows supply icon, drop rows supply image, and any other
        /// type keeps the literal sprite name icon.
        /// </summary>
        public ChickletAllianceGifts(Dictionary<string, object> prize, Tray tray):base("chickletSpecialSaleAlliance",tray)
        {
            int amt = Convert.ToInt32(prize["amount"]);
            setText("textChickletIconValue","x"+amt);
            
            string icon = "icon";
            string type = ""+prize["type"];
            int subtype = Convert.ToInt32(prize["subtype"]);
            if(type == "currency")
                icon = TypeSelect.select("currencies",subtype).getString("icon");
            else if(type == "drop")
                icon = TypeSelect.select("drop_sets",subtype).getString("image");
            
            setImage("icon",icon);
            
        }
    }

    
    
}
