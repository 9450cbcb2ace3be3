/*
 * Lists the transmute recipes of group 1 in a tray, one chicklet each, showing the input item and
 * amount above the output item and amount. A chicklet's convert button sends the recipe id to the
 * server, and a reply with code 1 shows the received items.
 */
using System;
using UnityEngine;

public class ModalRemnantTransmute : Modal {

    private UILabel _title;
    private UILabel _blurb;

    private TrayRemnantTransmute _trayRemnantTransmute;

    private bool _firstFill = true;

    public ModalRemnantTransmute() {
        createVisual();
        fill();
    }

    private void fill() {
        if (_firstFill) {
            _title = first("textModalTitle").GetComponent<UILabel>();
            _blurb = first("textModalDescription").GetComponent<UILabel>();

            _trayRemnantTransmute = new TrayRemnantTransmute(first("trayRemnantTransmute"),this);
        }

        // Runs on every fill, while the tray object itself is created only on the first.
        _trayRemnantTransmute.fill();

        _firstFill = false;
    }

    private class TrayRemnantTransmute : Tray {

        public TrayRemnantTransmute(GameObject tray, Modal m) : base(tray, m) {
        }

        public override void fill() {
            base.fill();

            // Clearing before adding keeps repeated fills from duplicating chicklets.
            clear();

            TypeTable types = TypeSelect.select("transmutes").where("group",1);
            foreach (TypeRow<string,object> type in types) {
                addChicklet(new ChickletRemnantTransmute(type,this));
            }

            afterFill();
        }
    }

    private class ChickletRemnantTransmute : Chicklet {

        TypeRow<string,object> _type;

        public ChickletRemnantTransmute(TypeRow<string,object> type, Tray t) : base("chickletRemnantTransmute",t) {
            _type = type;
            fill();

            // Dropper parses each recipe's in and out strings; only the first entry of each is
            // shown, as an icon and an amount prefixed with x.
            Dropper in0 = new Dropper(type.getString("in"));
            Dropper out0 = new Dropper(type.getString("out"));

            setAtlasAndSprite(in0.atlasAndSprite,first("top1Image"),false);
            setAtlasAndSprite(out0.atlasAndSprite,first("bot1Image"),false);
            setText("top1Amount","x" + in0.getAmount(0));
            setText("bot1Amount","x" + out0.getAmount(0));

            setButton(convert,null,"convert1");
        }

        private void convert() {
            Game.CONTROLLER.server.Transmute(_type.getInt("id"),convertReturned);
        }

        /// <summary>
        /// Replies with any other code leave the display unchanged.
        /// </summary>
        private void convertReturned(ServerRequest s) {
            if (Convert.ToInt32(s.parsed["code"]) == 1) {
                new ItemsReceivedSyncronous(s);
            }
        }

        private void fill() {

        }
    }
}
