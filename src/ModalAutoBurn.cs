/*
 * Lets the player choose one ship and one crew member as auto-burn targets, or clear either, and
 * shows the current choices. fill treats the first ship row and first crew row flagged ab = 1 as
 * the targets. It sets their images and texts, or shows a generic sprite and a prompt when no
 * target is set. Change buttons open an inventory picker. A selection or a clear sends SetABTarget
 * with the id, or 0 to clear, and the reply closes any open picker and refills.
 */
using System;
using UnityEngine;

public class ModalAutoBurn : Modal
{
    private bool _firstFill = true;
    private UILabel _title;
    private UILabel _blurb;
    private UILabel _shipTitle;
    private UILabel _shipDetails;
    private UILabel _crewTitle;
    private UILabel _crewDetails;
    private UISprite _shipImage;
    private UISprite _crewImage;

    private ParadigmRow _shipAB;
    private ParadigmRow _crewAB;
    /// <summary>
    /// The last inventory picker opened, kept so postUpdate can close it after a choice.
    /// </summary>
    private ModalInventory _m;


    public ModalAutoBurn()
	{
        createVisual();
        fill();
    }

    private void fill()
    {
        if (_firstFill)
        {
            _title = first("textModalTitle").GetComponent<UILabel>();
            _blurb = first("textModalDescription").GetComponent<UILabel>();
            _shipTitle = first("textModalShip").GetComponent<UILabel>();
            _shipDetails = first("textModalShipDetails").GetComponent<UILabel>();
            _crewTitle = first("textModalCrew").GetComponent<UILabel>();
            _crewDetails = first("textModalCrewDetails").GetComponent<UILabel>();
            _shipImage = first("shipFlat").GetComponent<UISprite>();
            _crewImage = first("crewFlat").GetComponent<UISprite>();

            setButton(tapShipChange, null, "shipChange");
            setButton(tapShipClear, null, "shipClear");
            setButton(tapCrewChange, null, "crewChange");
            setButton(tapCrewClear, null, "crewClear");
        }

        // Reread on every fill so the display follows the server's updated ab flags.
        _shipAB = Game.ME["ships"].where("ab", 1).first();
        _crewAB = Game.ME["crew"].where("ab", 1).first();

        
        // The atlases come from the scene's Socket object, which is looked up on every fill.
        Socket s = GameObject.Find("Socket").GetComponent<Socket>();
        if (_shipAB == null)
        {
            _shipImage.atlas = s.AtlasFlats;
            _shipImage.spriteName = "shipCommon";
            _shipDetails.text = Stringuistics.get("ModalAutoBurn", "auto_select_burn_target_ship");
        }
        else
        {
            _shipImage.atlas = s.AtlasFlats;
            _shipImage.spriteName = _shipAB.type().getString("flat", false);
            // The ship's own fleet is used unless it is carried by a host ship that has a fleet,
            // in which case the host's fleet wins. For example, an unfleeted ship on a host in
            // fleet 3 shows fleet 3.
            ParadigmRow fleet = null;
            if (_shipAB.getInt("fleet") != 0)
            {
                fleet = _shipAB.rowSet.paradigmObject["fleets"][_shipAB.getInt("fleet")];
            }
            if (_shipAB.getInt("host_ship") != 0)
            {
                var host = _shipAB.rowSet[_shipAB.getInt("host_ship")];
                if (host.getInt("fleet") != 0)
                {
                    fleet = host.rowSet.paradigmObject["fleets"][host.getInt("fleet")];
                }
            }
            // The text names a fleet only when one was found.
            if (fleet == null)
            {
                _shipDetails.text = Stringuistics.get("ModalAutoBurn", "auto_burn_to_level", Convert.ToString(_shipAB.getInt("level")), TypeSelect.select("rarities", _shipAB.type().getInt("rarity")).getString("name"), _shipAB.getString("name"));
            }
            else
            {
                _shipDetails.text = Stringuistics.get("ModalAutoBurn", "auto_burn_to_level_with_fleet", Convert.ToString(_shipAB.getInt("level")), TypeSelect.select("rarities", _shipAB.type().getInt("rarity")).getString("name"), _shipAB.getString("name"), fleet.getString("name"));
            }
        }
        if (_crewAB == null)
        {
            _crewImage.atlas = s.AtlasFlats;
            _crewImage.spriteName = "crewCommon";
            _crewDetails.text = Stringuistics.get("ModalAutoBurn", "auto_select_burn_target_crew_member");
        }
        else
        {
            // A set crew target uses the crew atlas and its captain image, while the empty case
            // uses the flats atlas like ships do.
            _crewImage.atlas = s.AtlasCrew;
            _crewImage.spriteName = TypeSelect.select("captain_images", _crewAB.getInt("image")).getString("image", false);
            _crewDetails.text = Stringuistics.get("ModalAutoBurn", "auto_burn_to_level_crew_member", _crewAB.getString("name"), TypeSelect.select("rarities", _crewAB.getInt("rarity")).getString("name"), Convert.ToString(_crewAB.getInt("level")));
        }


        _firstFill = false;
    }

    #region Ship Stuff

    void tapShipChange()
    {
        // Lists only ships not at max, six columns and 18 per page, and calls shipSelected as soon
        // as one is picked.
        var config = new ModalInventory.InventoryConfig()
            .setItemFilter(ModalInventory.InventoryConfig.ItemFilter.allNonMaxedShips)
            .setInteractionMode(ModalInventory.InventoryConfig.InteractionMode.InstantSelection)
                .setSelectionCallback(shipSelected)
                .setNumColumnsPerPage(6)
                .setNumItemsPerPage(18);
        _m = Game.CONTROLLER.modalLauncher.myItems(config);

    }

    void shipSelected(ParadigmRow ship)
    {
        Game.CONTROLLER.server.SetABTarget("ships", ship.getInt("id"), postUpdate);
    }

    /// <summary>
    /// Shared by the select and clear replies for ships and crew. The picker is closed first, then
    /// fill reloads both targets.
    /// </summary>
    void postUpdate(ServerRequest s)
    {
        closeInventory();
        fill();
    }

    void tapShipClear()
    {
        // Id 0 clears the ship target; the crew clear works the same way.
        Game.CONTROLLER.server.SetABTarget("ships", 0, postUpdate);
    }

    #endregion

    #region Crew Stuff

    void tapCrewChange()
    {
        var config = new ModalInventory.InventoryConfig()
            .setItemFilter(ModalInventory.InventoryConfig.ItemFilter.allNonMaxedCrew)
            .setInteractionMode(ModalInventory.InventoryConfig.InteractionMode.InstantSelection)
                .setSelectionCallback(crewSelected)
                .setNumColumnsPerPage(6)
                .setNumItemsPerPage(18);
        _m = Game.CONTROLLER.modalLauncher.myItems(config);        
    }

    void crewSelected(ParadigmRow crew)
    {
        Game.CONTROLLER.server.SetABTarget("crew", crew.getInt("id"), postUpdate);
    }

    void tapCrewClear()
    {
        Game.CONTROLLER.server.SetABTarget("crew", 0, postUpdate);
    }

    #endregion

    void closeInventory()
    {
        // Closes only a picker that exists and is still open, so clears, which open none, pass
        // through.
        if (_m != null && !_m.closed)
        {
            _m.close();
        }
    }


}
