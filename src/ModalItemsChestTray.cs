/*
 * Nested tray that builds one ChickletItems for each entry in the Dropper's list, passing each
 * entry's index.
 */
using UnityEngine;

public partial class ModalItemsChest
{
    // ------------------------------------------------------------------------
    // Tray containing Chicklets infos about items
    // ------------------------------------------------------------------------
    private class TrayItems : Tray
    {
        private Dropper _dropper;

        public TrayItems(Dropper dropper, GameObject tray, Modal m) : base(tray, m)
        {
            _dropper = dropper;
        }

        // ------------------------------------------------------------------------
        // Fill the trey.
        // ------------------------------------------------------------------------
        public override void fill()
        {
            base.fill();

            // Clearing first stops a refill from adding chicklets on top of the old ones.
            // afterFill runs once all of them are added.
            clear();

            for (int i = 0; i < _dropper.list.Count; i++)
            {
                addChicklet(new ChickletItems(_dropper, i, this));
            }

            afterFill();

        }
    }
}
