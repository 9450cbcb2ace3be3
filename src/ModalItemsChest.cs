/*
 * Modal that shows the items described by a math label. It hands the label to a Dropper, shows one
 * chicklet per Dropper entry in a tray, and closes when the orange button is tapped. The
 * constructor stores the label before createVisual and fill, because fill builds the Dropper from
 * it on the first pass.
 */
using UnityEngine;

// -----------------------------------------------------------------------------
// Partial class for UI-contorl (the visuals).
// -----------------------------------------------------------------------------
public partial class ModalItemsChest : Modal
{
    // ------------------------------------------------------------------------
    // Trey with chicklets for item
    // ------------------------------------------------------------------------
    private TrayItems _trayItems;

    // ------------------------------------------------------------------------
    // _dropper (by math-label)
    // ------------------------------------------------------------------------
    private Dropper _dropper;

    // ------------------------------------------------------------------------
    // _ml (math-label)
    // ------------------------------------------------------------------------
    private string _ml;

    // ------------------------------------------------------------------------
    // Constructor
    // ------------------------------------------------------------------------
    public ModalItemsChest(string ml)
    {
        _ml = ml;
        createVisual();
        fill();
    }

    // ------------------------------------------------------------------------
    // Bool for the first fill
    // ------------------------------------------------------------------------
    private bool _firstFill = true;
    private void fill()
    {
        if (_firstFill == true)
        {
            // The Dropper, the button and the tray are made only once. Later fill calls just
            // refill the tray from the same Dropper.
            _dropper = new Dropper(_ml);
            setButton(delegate { tapSharedOrangeButton(); }, null, "sharedOrangeButton");
            _trayItems = new TrayItems(_dropper,first("trayItems"), this);
        }

        _trayItems.fill();
        _firstFill = false;
    }

    // ------------------------------------------------------------------------
    // Tap continue
    // ------------------------------------------------------------------------
    private void tapSharedOrangeButton()
    {
        // Continue only closes the modal and changes no other state.
        close();
    }
}
