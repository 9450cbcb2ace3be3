/// <summary>
/// Keeps at most one side-panel modal open and hides the world chat while it is open. setFocus and
/// setCrewFocus each close the current panel first, so they can be called in any order. The panel
/// kind comes from the set name of the slot's craft row, and the read-only flag goes to the
/// capital, ship and interceptor panels.
/// </summary>
public class UISidePanelManager
{
    private Modal _sidePanelModal;
    private bool _readOnly;

    public UISidePanelManager(bool readOnly=false)
    {
        _readOnly = readOnly;
    }

    public void dispose()
    {
        clearFocus(true);
    }

    public void setFocus(FleetHubBaySlot slot)
    {
        clearFocus(true);

        Game.CONTROLLER.worldChatDisplay.hidden(true);

        // A slot with no craft row, or with a set name not listed here, opens no panel, but the
        // chat stays hidden until clearFocus.
        if (slot.craftRow != null && slot.craftRow.rowSet.name == "capital_ships")
        {
            _sidePanelModal = Game.CONTROLLER.modalLauncher.sidePanelCapital(slot, _readOnly);
        }
        else if (slot.craftRow != null && slot.craftRow.rowSet.name == "ships")
        {
            _sidePanelModal = Game.CONTROLLER.modalLauncher.sidePanelShip(slot, _readOnly);
        }
        else if (slot.craftRow != null && slot.craftRow.rowSet.name == "interceptors")
        {
            _sidePanelModal = Game.CONTROLLER.modalLauncher.sidePanelInter(slot, _readOnly);
        }
    }

    public void setCrewFocus()
    {
        clearFocus(true);
        _sidePanelModal = new ModalSidePanelFleet();
        _sidePanelModal.open();
    }

    public void clearFocus(bool animate = true)
    {
        if (_sidePanelModal != null)
        {
            _sidePanelModal.close();
            _sidePanelModal = null;
        }
        // Chat is shown again even when no panel was open.
        Game.CONTROLLER.worldChatDisplay.hidden(false);
    }
}
