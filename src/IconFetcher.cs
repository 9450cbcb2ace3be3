/*
 * Maps an inventory item to the atlas and sprite name used to draw its icon. The table name picks
 * the atlas on the scene's Socket component. It also picks where the sprite name comes from:
 * either the row's own flat field or a linked row in another table. Both overloads share a Socket
 * reference that is looked up once by GameObject name and then reused. Both return null for tables
 * they do not handle.
 */
using UnityEngine;

// Helper class to fetch icon atlas and sprite names for specific table row or rowset.
public class IconFetcher
{
    private static Socket _socket;

    // Class to hold atlas and sprite name returned from methods below.
    public class AtlasAndImage
    {
        public UIAtlas atlas;
        public string spriteName;

        public AtlasAndImage(UIAtlas atlas, string spriteName) 
        {
            this.atlas = atlas; 
            this.spriteName = spriteName; 
        }
    }

    // Fetch the settings (atlas and sprite name) of the item's image given the row. 
    public static AtlasAndImage getAtlasAndImage(ParadigmRow row)
    {
        string tableName = row.rowSet.name;

        // The Socket is found once and kept in the static field for later calls from either
        // overload.
        if (_socket == null)
        {
            _socket = GameObject.Find("Socket").GetComponent<Socket>();
        }

        if (tableName == "ships" || tableName == "xp_cards" || tableName == "interceptors")
        {
            return new AtlasAndImage(_socket.AtlasFlats, row.getString("flat"));
        }
        else if (tableName == "crew")
        {
            // Crew rows hold an image id, and the sprite name is read from the matching
            // captain_images row.
            var captainImage = TypeSelect.select("captain_images", row.getInt("image"));
            return new AtlasAndImage(_socket.AtlasCrew, captainImage.getString("image", false));
        }
        else if (tableName == "captain_badges")
        {
            var captainBadge = TypeSelect.select("captain_badges", row.getInt("type"));
            return new AtlasAndImage(_socket.AtlasFlats, captainBadge.getString("flat", false));
        }
        else if (tableName == "capital_ship_active" || tableName == "capital_ship_defense" || tableName == "capital_ship_passives")
        {
            // The abilities entry is looked up by the row's ability value, and its image field
            // names the icon in the ability atlas.
            var ability = TypeSelect.select("abilities")[row.getInt("ability")];
            return new AtlasAndImage(_socket.AtlasAbilityIcons, ability.getString("image", false));
        }
        else if (tableName == "capital_ship_plating" || tableName == "capital_ship_weapons")
        {
            return new AtlasAndImage(_socket.Atlas2, row.getString("flat"));
        }
        else if (tableName == "capital_ships")
        {
            // Capital ships take their icon from their rarity's row in capital_ship_rarities,
            // drawn from the alliance atlas.
            var capitalShipRarity = TypeSelect.select("capital_ship_rarities", row.getInt("rarity"));
            return new AtlasAndImage(_socket.AtlasAlliance, capitalShipRarity.getString("flat", false));
        }
        return null;
    }
    /// <summary>
    /// Looks the row up by table name and id first. This overload covers only ships, xp_cards,
    /// interceptors, crew and captain_badges, so capital ship tables return null here.
    /// </summary>
    public static AtlasAndImage getAtlasAndImage(string tableName, int tableId)
    {
        if (_socket == null)
        {
            _socket = GameObject.Find("Socket").GetComponent<Socket>();
        }

        var row = TypeSelect.select(tableName, tableId);
        if (tableName == "ships" || tableName == "xp_cards" || tableName == "interceptors")
        {
            return new AtlasAndImage(_socket.AtlasFlats, row.getString("flat", false));
        }
        else if (tableName == "crew")
        {
            var captainImage = TypeSelect.select("captain_images", row.getInt("image"));
            return new AtlasAndImage(_socket.AtlasCrew, captainImage.getString("image", false));
        }
        else if (tableName == "captain_badges")
        {
            var captainBadge = TypeSelect.select("captain_badges", row.getInt("type"));
            return new AtlasAndImage(_socket.AtlasFlats, captainBadge.getString("flat", false));
        }
        return null;    
    }
}
