/*
 * Shows a modal with one tile per row of the "vip_extends" table, each tied to a currency row and
 * a rarity row. The constructor builds the visual and then fills it. The first fill caches the
 * title label and creates the tray, and every fill after that asks the tray to refill. A tap on a
 * tile does one of two things. If the player holds none of that currency, it runs a purchase
 * prompt and taps again once that succeeds. Otherwise it sends one VipExtend request, guarded by
 * the modal-wide busy flag, and closes the modal from either server callback.
 */
using System.Collections.Generic;
using UnityEngine;

public class ModalVipExtend : Modal {
	
	private UILabel _textModalTitle;
    
    private TrayExtends _trayExtends;
    
    private bool _firstFill = true;

    /// <summary>
    /// Shared by every tile through its tray's modal. It is set just before a VipExtend request, so
    /// further taps on any tile send nothing while that request is pending.
    /// </summary>
    public bool busy;

    public ModalVipExtend() {
        createVisual();
        fill();
    }

    private void fill() {
        // Looks up child objects and builds the tray only once, so later fills just repopulate the
        // tray.
        if (_firstFill) {
            _textModalTitle = first("textModalTitle").GetComponent<UILabel>();
            
            _trayExtends = new TrayExtends(first("trayExtends"),this);
        }
        
        _trayExtends.fill();
		
        _firstFill = false;
	}
    
    private class TrayExtends : Tray {
        public TrayExtends(GameObject tray, Modal m) : base(tray, m) {}
        
        public override void fill() {
            base.fill();

            clear();

            foreach (TypeRow<string, object> row in TypeSelect.select("vip_extends")) {
                addChicklet(new ChickletExtends(row, this));
            }

            afterFill();
        }
    }
    
    private class ChickletExtends : Chicklet {
        private TypeRow<string, object> _vipExtend;
        private TypeRow<string, object> _currency;
        private TypeRow<string, object> _rarity;
        private UIButton _button;
        private UILabel _buttonLabel;
        private UISprite _buttonSprite;
        
        public ChickletExtends(TypeRow<string, object> vipExtend, Tray t) : base("chickletVIPExtend", t) {
            _vipExtend = vipExtend;
            // The currency and rarity columns of the extend row are ids that are looked up in
            // their own tables.
            _currency = TypeSelect.select("currencies", _vipExtend.getInt("currency"));
            _rarity = TypeSelect.select("rarities", _vipExtend.getInt("rarity"));

			
            _button = first("use").GetComponent<UIButton>();
            _buttonLabel = first("use").GetComponentInChildren<UILabel>();
            _buttonSprite = first("use").GetComponentInChildren<UISprite>();
			
            setButton(tapApply,null,"use");
			
            fill();
        }
        
        private void fill() {
			
            setText("title", _currency.getString("name", true));
			
			setImage("background",_rarity.getString("frame"),null,false);
			
			setText("have","You Have: "+Game.ME.currency(_currency.getInt("id")));
			
			setImage("icon", _currency.getString("icon"), null, false);
			
			// A zero balance styles the button as grey "Buy" with white text, and any other
			// balance styles it as orange "Use" with black text.
			if (Game.ME.currency(_currency.getInt("id")) == 0)
			{
				setButton("Buy", Color.white, "greyLongButtonUp");
			}
			else
			{
				setButton("Use", Color.black, "orangeLongButtonUp");
			}

        }
		
		/// <summary>
		/// Changes only the label and sprite, never the tap handler. tapApply checks the balance
		/// again on its own.
		/// </summary>
		private void setButton(string text, Color color, string spriteName) {
			_buttonLabel.text = text;
			_buttonLabel.color = color;
			_buttonSprite.spriteName = spriteName;
		}
				
        private void tapApply() {

            // Reads the balance at tap time, so the branch taken does not depend on the button
            // text set during fill.
            if (Game.ME.currency(_currency.getInt("id")) == 0)
			{
				// Asks to resolve one unit of the currency. On success it logs analytics and calls
				// tapApply again, which takes the server branch once the balance is above zero.
				// Cancelling does nothing.
				new ResolveCurrency(_currency.getInt("id"), 1, () =>
                {
                    AnalyticsWrapper.CustomEvent("purchaseVIPExtend", new Dictionary<string, object>
					{
						{ "currency", _currency.getString("name", true) },
						{ "cost", _currency.getInt("top_up") }
					});
                    tapApply();
                }, () =>
                {
                }, ResolveCurrency.PromptMode.Prompt);
			}
			else
			{
				if (!(_tray.modal as ModalVipExtend).busy)
				{
					(_tray.modal as ModalVipExtend).busy = true;
					// Both the response callback and the alternate callback end in afterExtend, so
					// the modal closes either way.
					Game.CONTROLLER.server.VipExtend(_currency.getInt("id"), 1, (a)=>afterExtend(a), ()=>afterExtendAlt());
				}
			}
	
        }
        
        /// <summary>
        /// Lets the no-argument callback reuse afterExtend, whose request parameter defaults to
        /// null.
        /// </summary>
        private void afterExtendAlt() {
            afterExtend();
        }
        
        private void afterExtend(ServerRequest s = null) {
			
            _tray.modal.close();
        }
    }
}
