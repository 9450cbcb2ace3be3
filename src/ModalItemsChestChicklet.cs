/*
 * Nested chicklet that shows one Dropper entry, picked by its index, as a name, an icon and an
 * amount string.
 */
using UnityEngine;

public partial class ModalItemsChest
{
    // ------------------------------------------------------------------------
    // An chicklet containing infos about items
    // ------------------------------------------------------------------------
    private class ChickletItems : Chicklet
    {
        // ------------------------------------------------------------------------
        // _dropper
        // ------------------------------------------------------------------------
        Dropper _dropper;

        // ------------------------------------------------------------------------
        // _index
        // ------------------------------------------------------------------------
        int _index;

        // ------------------------------------------------------------------------
        // Constructor
        // ------------------------------------------------------------------------
        public ChickletItems(Dropper dropper, int index,Tray t) : base("chickletItemsChest", t)
        {
            _dropper = dropper;
            _index = index;
            fill();
        }

        // ------------------------------------------------------------------------
        // Fill
        // ------------------------------------------------------------------------
        private void fill()
        {
            string stringForKey = string.Empty;

            // For type currency the name comes from the currencies table, and for type drop from
            // drop_sets, each looked up by the entry's subtype. Any other type leaves the name
            // empty.
            if (_dropper.getType(_index) == "currency")
            {
                stringForKey = TypeSelect.select("currencies", _dropper.getSubtype(_index)).getString("name");
            } else if (_dropper.getType(_index) == "drop")
            {
                stringForKey = TypeSelect.select("drop_sets", _dropper.getSubtype(_index)).getString("name");
            }

            setText("currencyName", stringForKey);

            // The icon and amount are read from the Dropper for the same index whatever the type.
            setAtlasAndSprite(_dropper.selectAtlasAndSprite(_index), first("icon"), false);
            setText("textChickletNumber", _dropper.getAmountString(_index));

        }
    }
}
