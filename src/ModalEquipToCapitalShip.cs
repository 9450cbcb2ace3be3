/*
 * Shows a modal listing unequipped capital ship items of one category and sends the chosen one to
 * the server to be added to a given capital ship. The constructor builds the visual and fills an
 * ItemTray whose rows come from the game data table picked by the mode. Each row becomes an
 * ItemChicklet whose pick action calls back into the modal's picked method. Once the server
 * answers, the optional caller callback runs and the modal closes.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class ModalEquipToCapitalShip : Modal
{
    private ParadigmRow _capitalShip;
    private ModalShipCapitalModification.MultiMode _mode;
    private GameObject _noItems;
    private ItemTray _tray;
    private bool _busy;
    /// <summary>
    /// Lets fill look up the label and create the tray only on its first call, so later calls
    /// refill the same tray.
    /// </summary>
    private bool _firstFill = true;
    private Action<ParadigmRow> _callback;

    public ModalEquipToCapitalShip(ParadigmRow capitalShip, ModalShipCapitalModification.MultiMode mode, Action<ParadigmRow> callback)
    {
        _capitalShip = capitalShip;
        _mode = mode;
        _callback = callback;

        createVisual();
        fill();
    }

    private void fill()
    {
        if (_firstFill)
        {
            _noItems = first("textModalNoItems");
            _tray = new ItemTray(first("tray"), this);
        }

        // The "no items" label is made visible only when the refill added no chicklets.
        _tray.fill(_mode);
        _noItems.GetComponentInChildren<UILabel>().alpha = _tray.isEmpty ? 1 : 0;
        _firstFill = false;
    }

    public void picked(ParadigmRow row)
    {
        // _busy is set here and is not cleared again, so once a pick is sent, later picks on this
        // modal are ignored.
        if (_busy) { return; }
        _busy = true;

        if (_callback != null)
        {
            // The table name of the row's row set goes to the server with the row; the caller's
            // callback gets the row before the modal closes.
            Game.CONTROLLER.server.CapitalItemAdd(_capitalShip, row.rowSet.name, row, (s) => {
                _callback(row);
                close();
            });
        }
        else
        {
            Game.CONTROLLER.server.CapitalItemAdd(_capitalShip, row.rowSet.name, row, (s) => {
                close();
            });
        }
    }

    private class ItemTray : Tray
    {
        /// <summary>
        /// Starts true and stays true unless fill adds at least one chicklet.
        /// </summary>
        private bool _empty = true;
        public ItemTray(GameObject tray, Modal modal)
        : base(tray, modal) { }

        public void fill(ModalShipCapitalModification.MultiMode mode)
        {
            this.clear();
            base.fill();

            _empty = true;
            List<ParadigmRow> rows = null;
            // Counts down from the rarity count to zero inclusive, so higher rarities appear
            // first; with a count of 3, rarities 3, 2, 1 and 0 are loaded in that order.
            for(int r = TypeSelect.select("rarities").getCount(); r >= 0; r--)
            {
                if (mode == ModalShipCapitalModification.MultiMode.Weaponry)
                {
                    // Keeps only rows whose host is 0 and whose rarity matches this pass, ordered
                    // by their "upgrade" value.
                    rows = Game.ME["capital_ship_weapons"].where("host", 0, "=").where("rarity", r, "=").sort("upgrade", true);
                }
                else if (mode == ModalShipCapitalModification.MultiMode.Plating)
                {
                    rows = Game.ME["capital_ship_plating"].where("host", 0, "=").where("rarity", r, "=").sort("upgrade", true);
                }
                else if (mode == ModalShipCapitalModification.MultiMode.Passive)
                {
                    rows = Game.ME["capital_ship_passives"].where("host", 0, "=").where("rarity", r, "=").sort("upgrade", true);
                }
                else if (mode == ModalShipCapitalModification.MultiMode.Active)
                {
                    rows = Game.ME["capital_ship_active"].where("host", 0, "=").where("rarity", r, "=").sort("upgrade", true);
                }
                else if (mode == ModalShipCapitalModification.MultiMode.Defense_Active)
                {
                    rows = Game.ME["capital_ship_defense"].where("host", 0, "=").where("rarity", r, "=").sort("upgrade", true);
                }

                foreach (ParadigmRow item in rows)
                {
                    _empty = false;
                    ItemChicklet chk = new ItemChicklet(item, this);
                    this.addChicklet(chk);
                }
            }
            
            // Called only after every chicklet has been added.
            afterFill();
        }

        public bool isEmpty { get { return _empty; } }
    }

    private class ItemChicklet : Chicklet
    {
        private ParadigmRow _row;
        public ItemChicklet(ParadigmRow row, Tray tray)
            : base("chickletSchematicsOpenTall", tray)
        {
            _row = row;
            // The shared filler draws the row into this chicklet and wires addpicked as its pick
            // action.
            ModalAllianceLab.SharedFillChicklet((_tray.modal as Modal), visual, row, addpicked);
        }

        private void addpicked()
        {
            (_tray.modal as ModalEquipToCapitalShip).picked(_row);
        }
    }
}
