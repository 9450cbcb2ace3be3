/*
 * Screen that shows the player's skins in a side-panel inventory and passes two user actions out
 * as events: the home button raises GO_HOME, and picking a skin raises SKIN_SELECTED with that
 * row. start builds the inventory, refreshInventory reloads it, and dispose closes it, so start
 * must run before either of them.
 */
using System;

public class UIScreenSkinner : ScreenSuper
{
    public event Action GO_HOME;
    public event Action<ParadigmRow> SKIN_SELECTED;

    private ModalInventory _inventory;

    public UIScreenSkinner() : base()
    {
    }

    public UnityEngine.GameObject visual
    {
        get { return _visual; }
    }

    public override void start()
    {
        base.start();
        setButton(goHome, UnityEngine.GameObject.Find("homeButton"), "button");
        makeInventoryScreen();
        // Hides the shared close button inside the inventory panel, which leaves this screen's
        // dispose to close it.
        _inventory.visual.transform.Find("sharedBackgroundLarge/sharedCloseButton").gameObject.SetActive(false);
    }

    private void goHome()
    {
        if (GO_HOME != null)
        {
            GO_HOME();
        }
    }

    public void refreshInventory()
    {
        _inventory.refresh();
    }

    private void makeInventoryScreen()
    {
        // With 3 columns, 15 items per page make 5 rows on a big screen and 9 make 3 rows
        // otherwise.
        ModalInventory.InventoryConfig config = new ModalInventory.InventoryConfig()
        .setItemFilter(ModalInventory.InventoryConfig.ItemFilter.skinsOnly)
        .setEmptyMessage(ModalInventory.InventoryConfig.EmptyMessage.NoSkins)
        .setInteractionMode(ModalInventory.InventoryConfig.InteractionMode.SkinSelection)
        .setSelectionCallback(skinSelected)
        .setWindowMode(Modal.WindowMode.SidePanel)
        .setNumColumnsPerPage(3)
        .setNumItemsPerPage(Config.isBigScreen ? 15 : 9);

        _inventory = Game.CONTROLLER.modalLauncher.myItems(config);
    }

    private void skinSelected(ParadigmRow skin)
    {
        if (SKIN_SELECTED != null)
        {
            SKIN_SELECTED(skin);
        }
    }

    public override void dispose()
    {
        // The inventory is closed before the base class tears down the screen.
        _inventory.close();
        base.dispose();
    }
}
