/*
 * Settings modal that lets the player choose, per rarity tab (Common 1 up to Immortal 5), which
 * item categories are selected: either all items, or any mix of single categories. Each choice is
 * kept in ServerBackedPlayerPrefs under a key made of the rarity number followed by a suffix. A
 * tab tap changes _curRarity and calls updateBottom, which reads that rarity's stored values into
 * the bool fields and the toggle visuals. A toggle tap flips a bool, writes it and redraws it. All
 * items and the single categories exclude each other, since choosing one side clears the other.
 * The static getPPValue and setPPValue read and write the same keys for other code, and closing
 * the modal saves.
 */
using UnityEngine;

// -----------------------------------------------------------------------------
// Class for UI-control (the visuals).
// -----------------------------------------------------------------------------
public class ModalInventoryUpgradeSettings : Modal
{
    // ------------------------------------------------------------------------
    // Options which are stored per rarity.
    // ------------------------------------------------------------------------
    public enum Option
    {
        /// <summary>
        /// optionKey maps every option except tutorial to a stored key suffix, so getPPValue and
        /// setPPValue return -2 for tutorial.
        /// </summary>
        all_items = 0,
        xp_cards = 1,
        ships = 2,
        interceptors = 3,
        decod_schem = 4,
        schem = 5,
        crew_badges = 6,
        crew_member = 7,
        tutorial = 8
    }

    // ------------------------------------------------------------------------
    // Key-suffixes for the stored settings (prefixed by the rarity).
    // ------------------------------------------------------------------------
    private const string KEY_ALL_ITEMS = "_rarity_all_items";
    private const string KEY_XP_CARDS = "_rarity_xp_cards";
    private const string KEY_SHIPS = "_rarity_ships";
    private const string KEY_INTERCEPTORS = "_rarity_interceptors";
    private const string KEY_DECOD_SCHEM = "_rarity_decodSchem";
    private const string KEY_SCHEM = "_rarity_schem";
    private const string KEY_CREW_BADGES = "_rarity_crew_badges";
    private const string KEY_CREW_MEMBER = "_rarity_crew_member";
    /// <summary>
    /// Not an item option. initialSetDone sets it to 1 once the player taps any toggle on a rarity.
    /// After that, updateBottom no longer applies its all-items default there.
    /// </summary>
    private const string KEY_INITIAL_SET = "_as_initial_set";

    // ------------------------------------------------------------------------
    // Constructor
    // ------------------------------------------------------------------------
    public ModalInventoryUpgradeSettings()
    {
        // fill looks up named objects with first, so it runs after createVisual.
        createVisual();
        fill();
    }

    // ------------------------------------------------------------------------
    // TabCommader refernce
    // ------------------------------------------------------------------------
    private TabCommander _tabs;

    // ------------------------------------------------------------------------
    // Bool for the different item-categories.
    // ------------------------------------------------------------------------
    private bool _xpCards;
    private bool _ships;
    private bool _interceptors;
    private bool _decodedSchem;
    private bool _schem;
    private bool _crewBadges;
    private bool _crewMember;

    // ------------------------------------------------------------------------
    // Declare which rarity/tab is chosen currently (just a prefill).
    // ------------------------------------------------------------------------
    private int _curRarity = 1;

    // ------------------------------------------------------------------------
    // Declare that ALL items should be shown for the current tab (prefill).
    // ------------------------------------------------------------------------
    private bool _allItems = true;

    // ------------------------------------------------------------------------
    // Bool for the first fill
    // ------------------------------------------------------------------------
    private bool _firstFill = true;

    // ------------------------------------------------------------------------
    // Key-suffix for an option (null if the option isn't stored).
    // ------------------------------------------------------------------------
    private static string optionKey(Option option)
    {
        // Example: Option.ships gives "_rarity_ships", which callers prefix with the rarity, so
        // Epic (3) reads and writes "3_rarity_ships".
        switch (option)
        {
            case Option.all_items:
                return KEY_ALL_ITEMS;
            case Option.xp_cards:
                return KEY_XP_CARDS;
            case Option.ships:
                return KEY_SHIPS;
            case Option.interceptors:
                return KEY_INTERCEPTORS;
            case Option.decod_schem:
                return KEY_DECOD_SCHEM;
            case Option.schem:
                return KEY_SCHEM;
            case Option.crew_badges:
                return KEY_CREW_BADGES;
            case Option.crew_member:
                return KEY_CREW_MEMBER;
            // Reached for tutorial, and for any integer cast to Option that lies outside the
            // declared values.
            default:
                return null;
        }
    }

    // ------------------------------------------------------------------------
    // Read a stored setting (-2 for an unknown option).
    // ------------------------------------------------------------------------
    public static int getPPValue(int rarity, Option option, int setValue = 0)
    {
        string key = optionKey(option);

        // -2 can't be confused with the 0 or 1 that the toggles write, so callers can tell an
        // unknown option apart.
        if (key == null)
        {
            return -2;
        }

        // A key that was never written reads as 0, which the toggles treat as off. Unlike
        // updateBottom, this applies no all-items default for Common or Rare.
        return ServerBackedPlayerPrefs.GetInt(rarity + key, 0);
    }

    // ------------------------------------------------------------------------
    // Write a stored setting (-1 when written, -2 for an unknown option).
    // ------------------------------------------------------------------------
    public static int setPPValue(int rarity, Option option, int setValue = 0)
    {
        string key = optionKey(option);

        if (key == null)
        {
            return -2;
        }

        // Stores setValue as given, without limiting it to 0 or 1. updateBottom treats only
        // exactly 1 as on.
        ServerBackedPlayerPrefs.SetInt(rarity + key, setValue);
        // -1 signals a completed write, distinct from the -2 of an unknown option.
        return -1;
    }

    // ------------------------------------------------------------------------
    // Refill the GUI-stuff.
    // ------------------------------------------------------------------------
    private void fill()
    {
        // -------------------------------------
        // Inizialize tabs
        // -------------------------------------
        if (_firstFill == true)
        {
            // All setup happens only on the first fill. The tabs are added in rarity order, and
            // each delegate sets its rarity from 1 (Common) to 5 (Immortal).
            _tabs = new TabCommander();
            _tabs.addTab(first("tabCommon"), delegate
            {
                tapCommon();
            });
            _tabs.addTab(first("tabRare"), delegate
            {
                tapRare();
            });
            _tabs.addTab(first("tabEpic"), delegate
            {
                tapEpic();
            });
            _tabs.addTab(first("tabLegendary"), delegate
            {
                tapLegendary();
            });
            _tabs.addTab(first("tabImmortal"), delegate
            {
                tapImmortal();
            });

            // -------------------------------------
            // Declare the buttons
            // -------------------------------------
            setButton
            (
                delegate { tapAllItems(); },
                first("sharedToggleButton", first("textAllItems")),
                "button"
            );
            // Each category toggle is found the same way as the all-items one: the
            // sharedToggleButton under its label object. The label names here match the ones
            // setToggleVisual builds paths from, so a renamed label must change in both places.
            setButton
            (
                delegate { tapXPCards(); },
                first("sharedToggleButton", first("textXPCards")),
                "button"
            );
            setButton
            (
                delegate { tapShips(); },
                first("sharedToggleButton", first("textShips")),
                "button"
            );
            setButton
            (
                delegate { tapInterceptors(); },
                first("sharedToggleButton", first("textInterceptors")),
                "button"
            );
            setButton
            (
                delegate { tapSchematics(); },
                first("sharedToggleButton", first("textSchematics")),
                "button"
            );
            setButton
            (
                delegate { tapDecodSchematics(); },
                first("sharedToggleButton", first("textDecodedSchematics")),
                "button"
            );
            setButton
            (
                delegate { tapCrewBadges(); },
                first("sharedToggleButton", first("textCrewBadges")),
                "button"
            );
            setButton
            (
                delegate { tapCrewMember(); },
                first("sharedToggleButton", first("textCrewMember")),
                "button"
            );

            // Declare the ui
            updateBottom();
        }

        // Later calls would do nothing, since all the setup sits inside the first-fill branch.
        _firstFill = false;
    }

    // ------------------------------------------------------------------------
    // Tap Common
    // ------------------------------------------------------------------------
    private void tapCommon()
    {
        // Switching rarity only changes which keys are read and written. updateBottom then reloads
        // every toggle from storage, so no state from the previous tab carries over.
        _curRarity = 1;

        // Declare the added ui
        updateBottom();
    }

    // ------------------------------------------------------------------------
    // Tap Rare
    // ------------------------------------------------------------------------
    private void tapRare()
    {
        // Rare, like Common, still gets the all-items default in updateBottom when nothing has
        // been chosen.
        _curRarity = 2;

        // Declare the added ui
        updateBottom();
    }

    // ------------------------------------------------------------------------
    // Tap Epic
    // ------------------------------------------------------------------------
    private void tapEpic()
    {
        // From Epic (3) up there is no default, so an untouched rarity shows every toggle off.
        _curRarity = 3;

        // Declare the added ui
        updateBottom();
    }

    // ------------------------------------------------------------------------
    // Tap Legendary
    // ------------------------------------------------------------------------
    private void tapLegendary()
    {
        _curRarity = 4;

        // Declare the added ui
        updateBottom();
    }

    // ------------------------------------------------------------------------
    // Tap Immortal
    // ------------------------------------------------------------------------
    private void tapImmortal()
    {
        _curRarity = 5;

        // Declare the added ui
        updateBottom();
    }

    // ------------------------------------------------------------------------
    // Tap All Items (toggles all items and resets the single categories)
    // ------------------------------------------------------------------------
    private void tapAllItems()
    {
        // The rarity is marked first. So even if this tap turns all items off while every category
        // is off, updateBottom will then show everything off instead of re-applying the
        // Common/Rare default.
        initialSetDone();

        // This toggles the local bool, which updateBottom may have set from the default rather
        // than from storage. Example: on a fresh Common tab the bool is true, so the first tap
        // turns all items off and writes 0.
        _allItems = !_allItems;
        _xpCards = false;
        _ships = false;
        _interceptors = false;
        _decodedSchem = false;
        _schem = false;
        _crewBadges = false;
        _crewMember = false;

        // The category keys are cleared in storage directly, not through setActives, because their
        // visuals are reset separately below.
        ServerBackedPlayerPrefs.SetInt(_curRarity + KEY_XP_CARDS, 0);
        ServerBackedPlayerPrefs.SetInt(_curRarity + KEY_SHIPS, 0);
        ServerBackedPlayerPrefs.SetInt(_curRarity + KEY_INTERCEPTORS, 0);
        ServerBackedPlayerPrefs.SetInt(_curRarity + KEY_DECOD_SCHEM, 0);
        ServerBackedPlayerPrefs.SetInt(_curRarity + KEY_SCHEM, 0);
        ServerBackedPlayerPrefs.SetInt(_curRarity + KEY_CREW_BADGES, 0);
        ServerBackedPlayerPrefs.SetInt(_curRarity + KEY_CREW_MEMBER, 0);

        // Stores all items as 1 or 0 for the current rarity and shows the matching state.
        setActives(_allItems, "textAllItems", KEY_ALL_ITEMS);

        setToggleVisual(false, "textXPCards");
        setToggleVisual(false, "textShips");
        setToggleVisual(false, "textInterceptors");
        setToggleVisual(false, "textSchematics");
        setToggleVisual(false, "textDecodedSchematics");
        setToggleVisual(false, "textCrewBadges");
        setToggleVisual(false, "textCrewMember");
    }

    // ------------------------------------------------------------------------
    // Tap XP Cards
    // ------------------------------------------------------------------------
    private void tapXPCards()
    {
        // Every category handler follows the same order: mark the rarity as player-set, force all
        // items off (stored and shown), then flip this category and store it. The other categories
        // keep their values, so several can be on together.
        initialSetDone();
        uncheckAllItems();
        _xpCards = !_xpCards;
        setActives(_xpCards, "textXPCards", KEY_XP_CARDS);
    }

    // ------------------------------------------------------------------------
    // Tap Ships
    // ------------------------------------------------------------------------
    private void tapShips()
    {
        initialSetDone();
        uncheckAllItems();
        _ships = !_ships;
        setActives(_ships, "textShips", KEY_SHIPS);
    }

    // ------------------------------------------------------------------------
    // Tap Interceptors
    // ------------------------------------------------------------------------
    private void tapInterceptors()
    {
        initialSetDone();
        uncheckAllItems();
        _interceptors = !_interceptors;
        setActives(_interceptors, "textInterceptors", KEY_INTERCEPTORS);
    }

    // ------------------------------------------------------------------------
    // Tap Decoded Schematics
    // ------------------------------------------------------------------------
    private void tapDecodSchematics()
    {
        initialSetDone();
        uncheckAllItems();
        _decodedSchem = !_decodedSchem;
        setActives(_decodedSchem, "textDecodedSchematics", KEY_DECOD_SCHEM);
    }

    // ------------------------------------------------------------------------
    // Tap Schematics
    // ------------------------------------------------------------------------
    private void tapSchematics()
    {
        initialSetDone();
        uncheckAllItems();
        _schem = !_schem;
        setActives(_schem, "textSchematics", KEY_SCHEM);
    }

    // ------------------------------------------------------------------------
    // Tap Crew Badges
    // ------------------------------------------------------------------------
    private void tapCrewBadges()
    {
        initialSetDone();
        uncheckAllItems();
        _crewBadges = !_crewBadges;
        setActives(_crewBadges, "textCrewBadges", KEY_CREW_BADGES);
    }

    // ------------------------------------------------------------------------
    // Tap Crew Member
    // ------------------------------------------------------------------------
    private void tapCrewMember()
    {
        initialSetDone();
        uncheckAllItems();
        _crewMember = !_crewMember;
        // Only this category's key is written, e.g. 5_rarity_crew_member on Immortal.
        setActives(_crewMember, "textCrewMember", KEY_CREW_MEMBER);
    }

    // ------------------------------------------------------------------------
    // Switch off "all items" for the current rarity.
    // ------------------------------------------------------------------------
    private void uncheckAllItems()
    {
        // Writes 0 every time, even when all items was already off.
        _allItems = false;
        ServerBackedPlayerPrefs.SetInt(_curRarity + KEY_ALL_ITEMS, 0);
        setToggleVisual(false, "textAllItems");
    }

    // ------------------------------------------------------------------------
    // Show the stored settings of the current rarity in the bottom area.
    // ------------------------------------------------------------------------
    private void updateBottom()
    {
        // Reads every stored flag of the current rarity. Keys that were never written read as 0.
        int allItems = ServerBackedPlayerPrefs.GetInt(_curRarity + KEY_ALL_ITEMS, 0);
        int xpCards = ServerBackedPlayerPrefs.GetInt(_curRarity + KEY_XP_CARDS, 0);
        int ships = ServerBackedPlayerPrefs.GetInt(_curRarity + KEY_SHIPS, 0);
        int interceptors = ServerBackedPlayerPrefs.GetInt(_curRarity + KEY_INTERCEPTORS, 0);
        int decodedSchem = ServerBackedPlayerPrefs.GetInt(_curRarity + KEY_DECOD_SCHEM, 0);
        int schem = ServerBackedPlayerPrefs.GetInt(_curRarity + KEY_SCHEM, 0);
        int crewBadges = ServerBackedPlayerPrefs.GetInt(_curRarity + KEY_CREW_BADGES, 0);
        int crewMember = ServerBackedPlayerPrefs.GetInt(_curRarity + KEY_CREW_MEMBER, 0);
        int initialSet = ServerBackedPlayerPrefs.GetInt(_curRarity + KEY_INITIAL_SET, 0);

        // Nothing chosen yet: the lower rarities default to all items
        if (initialSet == 0 && allItems == 0 && xpCards == 0 && ships == 0 && interceptors == 0
            && decodedSchem == 0 && schem == 0 && crewBadges == 0 && crewMember == 0 && _curRarity < 3)
        {
            // Example: a new player opens Common (1) with no keys stored, so all nine reads are 0
            // and all items is shown on. On Epic (3) the same state shows everything off. The
            // default only goes into _allItems and the visual and is not written, so getPPValue
            // still returns 0 for it.
            allItems = 1;
        }

        // Only exactly 1 counts as on. From here the bool fields hold the current rarity's state,
        // and the tap handlers toggle from them.
        _allItems = allItems == 1;
        setToggleVisual(_allItems, "textAllItems");

        _xpCards = xpCards == 1;
        setToggleVisual(_xpCards, "textXPCards");

        _ships = ships == 1;
        setToggleVisual(_ships, "textShips");

        _interceptors = interceptors == 1;
        setToggleVisual(_interceptors, "textInterceptors");

        _decodedSchem = decodedSchem == 1;
        setToggleVisual(_decodedSchem, "textDecodedSchematics");

        _schem = schem == 1;
        setToggleVisual(_schem, "textSchematics");

        _crewBadges = crewBadges == 1;
        setToggleVisual(_crewBadges, "textCrewBadges");

        _crewMember = crewMember == 1;
        setToggleVisual(_crewMember, "textCrewMember");
    }

    // ------------------------------------------------------------------------
    // Show a toggle as on or off.
    // ------------------------------------------------------------------------
    private void setToggleVisual(bool active, string pathPattern)
    {
        // Example: pathPattern textShips gives background/bottom/textShips/sharedToggleButton/. On
        // shows leftGreyImage and hides rightGreyImage, and off does the reverse.
        string path = "background/bottom/" + pathPattern + "/sharedToggleButton/";

        if (active)
        {
            activate(path + "leftGreyImage");
            deactivate(path + "rightGreyImage");
        }
        else
        {
            deactivate(path + "leftGreyImage");
            activate(path + "rightGreyImage");
        }
    }

    // ------------------------------------------------------------------------
    // Show a toggle and store its state for the current rarity.
    // ------------------------------------------------------------------------
    private void setActives(bool active, string pathPattern, string playerPrefPattern)
    {
        // Example: true on Legendary (4) with KEY_SCHEM shows the toggle as on and stores 1 at
        // 4_rarity_schem.
        setToggleVisual(active, pathPattern);
        ServerBackedPlayerPrefs.SetInt(_curRarity + playerPrefPattern, active ? 1 : 0);
    }

    // ------------------------------------------------------------------------
    // Remember that the current rarity was set by the player.
    // ------------------------------------------------------------------------
    private void initialSetDone()
    {
        // Writes only when the flag isn't already 1, so repeated taps don't rewrite it. Nothing in
        // this class ever sets it back to 0.
        int initialSet = ServerBackedPlayerPrefs.GetInt(_curRarity + KEY_INITIAL_SET, 0);

        if (initialSet != 1)
        {
            ServerBackedPlayerPrefs.SetInt(_curRarity + KEY_INITIAL_SET, 1);
        }
    }

    // ------------------------------------------------------------------------
    // Save the settings.
    // ------------------------------------------------------------------------
    public static void saveSettings()
    {
        // Static, so it can be called without an instance, for example after setPPValue.
        ServerBackedPlayerPrefs.Save();
    }

    // ------------------------------------------------------------------------
    // Close and save the settings.
    // ------------------------------------------------------------------------
    public override void close()
    {
        // Saving after base.close covers every SetInt made while the modal was open.
        base.close();
        ServerBackedPlayerPrefs.Save();
    }
}
