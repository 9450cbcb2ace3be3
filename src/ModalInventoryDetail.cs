/*
 * Shows a detail popup for one inventory row, picking one of six prefab sections by the row's row
 * set name and filling it. The constructor builds the visual and then runs fill, which on its
 * first run caches the six section objects so showSection can turn on just one and getSection can
 * hand its root to the matching fill method. Each fill method reads fields from the row, looks up
 * related type rows, runs level functions to get stats, and writes text, sprites and rarity into
 * the shown section. Ship stats are then raised by prestige and by percentage bonuses from
 * weaponry rows attached to that ship.
 */
using System.Collections.Generic;
using UnityEngine;

public class ModalInventoryDetail : Modal
{
    /// <summary>
    /// The inventory row being shown; its rowSet name chooses the section, and every shown value
    /// comes from it or from rows it points to.
    /// </summary>
    private ParadigmRow _item;
    /// <summary>
    /// Section roots cached in the order crew, ship, inter, csAbility, csWeapon, csPlating; empty
    /// until the first fill.
    /// </summary>
    private List<GameObject> _sections;
    private bool _firstFill = true;

    public ModalInventoryDetail(ParadigmRow item)
    {
        _item = item;
        _sections = new List<GameObject>();
        // createVisual must run first, because fill looks up section objects inside the built
        // visual.
        createVisual();
        fill();
    }

    private void fill()
    {
        // Sections are cached only once; running storeSections again would append the same six
        // objects a second time.
        if (_firstFill)
        {
            storeSections();
        }

        // Any row set name not listed here fills nothing, and on the first run no section is then
        // switched on or off.
        switch (_item.rowSet.name)
        {
            case "ships":
                fillShip();
                break;
            case "interceptors":
                fillInterceptor();
                break;
            case "crew":
                fillCrew();
                break;
            case "capital_ship_active":
            case "capital_ship_passives":
            case "capital_ship_defense":
                fillCapitalShipAbility();
                break;
            case "capital_ship_weapons":
                fillCapitalShipWeapon();
                break;
            case "capital_ship_plating":
                fillCapitalShipPlating();
                break;

        }

        _firstFill = false;
    }

    private void fillCrew()
    {
        string sectionName = "crew";

        showSection(sectionName);
        GameObject sectionRoot = getSection(sectionName);

        // The row's image field is an id into captain_images, not a sprite name; the sprite name
        // is read from that looked-up row.
        var captain_image_row = TypeSelect.select("captain_images", _item.getInt("image"));
        var captain_image = captain_image_row.getString("image", false);
        // Shown as current/max, e.g. 3 current crew with a max of 5 gives "3/5".
        var captain_crew_size = Game.ME.captainCrewSize(_item) + "/" + _item.getString("crew_size_max");
        var captain_fleet_size = Game.ME.captainFleetSize(_item) + "/" + _item.getString("fleet_size_max");
        // The max level comes from the captain_badges row picked by rarity, so the name reads like
        // "Name(4/10)".
        var captain_name = _item.getString("name") + "(" + _item.getInt("level") + "/" + TypeSelect.select("captain_badges", _item.getInt("rarity")).getString("max_level", true) + ")";

        var active_ability_type = TypeSelect.select("abilities", _item.getInt("active_ability"));
        var passive_ability_type = TypeSelect.select("abilities", _item.getInt("passive_ability"));

        // The active ability is shown at its own upgrade level, while the passive one uses the
        // captain's level.
        fillAbilitySection(first("Active", sectionRoot), active_ability_type, _item.getInt("active_ability_upgrade"));
        fillAbilitySection(first("Passive", sectionRoot), passive_ability_type, _item.getInt("level"));

        setText("textValue", captain_fleet_size, first("textFleetSize"));
        setText("textValue", captain_crew_size, first("textCrewSize"));
        setText("textItemName", captain_name, sectionRoot);

        first("imageItem").GetComponent<UISprite>().spriteName = captain_image;
        setRarity("crew", _item.getInt("rarity"));
    }

    private void fillShip()
    {
        string sectionName = "ship";

        showSection(sectionName);
        GameObject sectionRoot = getSection(sectionName);

        // The escort ability is read through the ship type row, while the passive one comes
        // straight from the item's escort_bonus id.
        var ship_type_type = TypeSelect.select("ships", _item.getInt("type"));
        var ship_escort_ability_type = TypeSelect.select("abilities", ship_type_type.getInt("ability"));
        
        var passive_ability_type = TypeSelect.select("abilities", _item.getInt("escort_bonus"));
        var ship_level = _item.getInt("level");
        var ship_prestige = _item.getInt("prestige_level");
        var ship_image = _item.getString("flat");
        var ship_name = _item.getString("name") + " (" + ship_level + "/" + _item.getString("max_level") + ")";
        // Each stat is the row's named level function evaluated at the ship level; range and
        // plating are truncated to whole numbers by the int casts.
        var ship_damage = Functions.run(_item.getString("damage_func"), ship_level);
        var ship_fire_rate = Functions.run(_item.getString("freq_func"), ship_level);
        var ship_speed = Functions.run(_item.getString("speed_func"), ship_level);
        var ship_range = (int)Functions.run(_item.getString("range_func"), ship_level);
        var ship_plating = (int)Functions.run(_item.getString("plating_func"), ship_level);

        // Bonuses are percentages summed from prestige and weaponry, then applied once after the
        // weaponry loop.
        float damageBonus = 0;
        float speedBonus = 0;
        float platingBonus = 0;
        float passiveAbilityBonus = 0;
        // Prestige adds one value, from a fixed level_functions row evaluated at the prestige
        // level, to every bonus; the prestige label is made visible only here.
        if (ship_prestige > 0)
        {
            var prestigeBonus = Functions.run(TypeSelect.select("level_functions", 108).getString("level_func", true), ship_prestige);
            damageBonus += prestigeBonus;
            speedBonus += prestigeBonus;
            platingBonus += prestigeBonus;
            passiveAbilityBonus += prestigeBonus;
            
            var sb = first("textShipPrestige").GetComponent<UILabel>();
            sb.text = "" + Stringuistics.get("ModalInventoryDetail", "prestige", ship_prestige.ToString());
            sb.alpha = 1;
        }

        // Weaponry rows from the same paradigm object whose host_ship equals this ship's id.
        ParadigmRowSet weaponry = _item.rowSet.paradigmObject["weaponry"].where("host_ship", _item.getInt("id"), "=");
        foreach (ParadigmRow wpn in weaponry)
        {
            int upgrade = wpn.getInt("upgarde");
            string impact_func = wpn.getString("impact_func_p");
            string impacts = wpn.getString("impacts");
            // Each weapon's bonus is its impact function evaluated at its upgrade, passed as a
            // string; impacts values other than Damage, Speed and Plating add nothing.
            float value = Functions.run(impact_func, System.Convert.ToString(upgrade));

            if (impacts.Equals("Damage"))
            {
                damageBonus += value;
            }
            else if (impacts.Equals("Speed"))
            {
                speedBonus += value;
            }
            else if (impacts.Equals("Plating"))
            {
                platingBonus += value;
            }
        }

        // Each stat grows by its bonus percent, e.g. speed 5 with a bonus of 20 gives 5 + 0.2 * 5
        // = 6; fire rate and range get no bonus.
        ship_speed += (speedBonus / 100) * ship_speed;
        ship_damage += (damageBonus / 100) * ship_damage;
        // Plating stays an int through Convert.ToInt32, which rounds half to even, so a bonus of
        // 25 on plating 50 adds 12.5 and gives 62.
        ship_plating += System.Convert.ToInt32((platingBonus / 100) * ship_plating);

        fillAbilitySection(first("Active", sectionRoot), ship_escort_ability_type, _item.getInt("ability_upgrade"));
        // The passive ability is shown at the ship level.
        fillAbilitySection(first("Passive", sectionRoot), passive_ability_type, ship_level);

        setText("textValue", ship_damage, first("textDamage"));
        setText("textValue", ship_fire_rate, first("textFireRate"));
        setText("textValue", ship_plating, first("textPlating"));
        setText("textValue", ship_speed, first("textSpeed"));
        setText("textValue", ship_range, first("textRange"));
        setText("textItemName", ship_name, sectionRoot);

        setRarity("ship", _item.getInt("rarity"));

        first("imageItem").GetComponent<UISprite>().spriteName = ship_image;
    }

    private void fillInterceptor()
    {
        string sectionName = "inter";

        showSection(sectionName);
        GameObject sectionRoot = getSection(sectionName);

        var interceptor_type_type = TypeSelect.select("interceptors", _item.getInt("type"));
        var interceptor_upgrade = _item.getInt("upgrade");
        var interceptor_image = _item.getString("flat");
        // Unlike ships, interceptor stats are evaluated at the upgrade value and get no prestige
        // or weaponry bonus; range and plating are truncated.
        var interceptor_damage = Functions.run(_item.getString("damage_func"), interceptor_upgrade);
        var interceptor_fire_rate = Functions.run(_item.getString("freq_func"), interceptor_upgrade);
        var interceptor_speed = Functions.run(_item.getString("speed_func"), interceptor_upgrade);
        var interceptor_range = (int)Functions.run(_item.getString("range_func"), interceptor_upgrade);
        var interceptor_plating = (int)Functions.run(_item.getString("plating_func"), interceptor_upgrade);
        var interceptor_name = _item.getString("name") + " (" + interceptor_upgrade + "/" + _item.getString("max_upgrade") + ")";

        setText("textValue", interceptor_damage, first("textDamage"));
        setText("textValue", interceptor_fire_rate, first("textFireRate"));
        setText("textValue", interceptor_plating, first("textPlating"));
        setText("textValue", interceptor_speed, first("textSpeed"));
        setText("textValue", interceptor_range, first("textRange"));
        setText("textItemName", interceptor_name, sectionRoot);

        setRarity(sectionName, _item.getInt("rarity"));

        first("imageItem").GetComponent<UISprite>().spriteName = interceptor_image;
    }

    private void fillCapitalShipAbility()
    {
        string sectionName = "csAbility";

        showSection(sectionName);
        GameObject sectionRoot = getSection(sectionName);

        // The item's type id is looked up in the row set that carries the item's own row set name,
        // and that type row's ability id then picks the ability row.
        var ability_type = TypeSelect.select("abilities", TypeSelect.select(_item.rowSet.name, _item.getInt("type")).getInt("ability"));
        var ability_upgrade = _item.getInt("upgrade");
        var ability_name = ability_type.getString("name", true) + " (" + ability_upgrade + "/" + ability_type.getString("max_upgrade", false) + ")";
        var ability_desc = Functions.abilityDescription(ability_type.getInt("id"), ability_upgrade);

        first("imageItem").GetComponent<UISprite>().spriteName = ability_type.getString("image", false);
        setRarity(sectionName, _item.getInt("rarity"));
        setText("textItemName", ability_name, sectionRoot);
        setText("textAbilityDetail", ability_desc, sectionRoot);

        // fill routes only the three names checked here to this method, so one of them sets the
        // label text.
        var typeDesc = string.Empty;
        if (_item.rowSet.name == "capital_ship_defense")
        {
            typeDesc = Stringuistics.get("ModalInventoryDetail", "cs_defensive_ability");
        }
        else if (_item.rowSet.name == "capital_ship_active")
        {
            typeDesc = Stringuistics.get("ModalInventoryDetail", "cs_active_ability");
        }
        else if (_item.rowSet.name == "capital_ship_passives")
        {
            typeDesc = Stringuistics.get("ModalInventoryDetail", "cs_passive_ability");
        }
        setText("textAbilityType", typeDesc, sectionRoot);
    }

    private void fillCapitalShipWeapon()
    {
        string sectionName = "csWeapon";

        showSection(sectionName);
        GameObject sectionRoot = getSection(sectionName);

        var upgrade = _item.getInt("upgrade");
        var name = _item.getString("name");
        // An ability id of 0 means no ability, leaving the detail text empty.
        var abilityDesc = _item.getInt("ability") == 0 ? string.Empty : Functions.abilityDescription(_item.getInt("ability"), upgrade);
        var image = _item.getString("flat");
        // Damage is shown as the stored string, while fire rate and range are evaluated at the
        // upgrade level.
        var damage = _item.getString("damage");
        float fireRate = Functions.run(_item.getString("freq_func"), upgrade);
        float range = Functions.run(_item.getString("range_func"), upgrade);

        setText("textValue", damage, first("textDamage", sectionRoot));
        setText("textValue", range, first("textRange", sectionRoot));
        setText("textValue", fireRate, first("textFireRate", sectionRoot));
        // The title is a localized level line built from the current upgrade and the max upgrade.
        setText("textItemName", Stringuistics.get("ModalInventoryDetail", "weapon_level", upgrade.ToString(), _item.getString("max_upgrade")), sectionRoot);
        setText("textItemType", name, sectionRoot);
        setText("textDetail", abilityDesc, sectionRoot);

        first("imageItem", sectionRoot).GetComponent<UISprite>().spriteName = _item.getString("flat");
        setRarity(sectionName, _item.getInt("rarity"));
    }

    private void fillCapitalShipPlating()
    {
        string sectionName = "csPlating";
        showSection(sectionName);
        GameObject sectionRoot = getSection(sectionName);

        var upgrade = _item.getInt("upgrade");
        var name = _item.getString("name");
        var abilityText = _item.getInt("ability") == 0 ? string.Empty : Functions.abilityDescription(_item.getInt("ability"), upgrade);

        setText("textDetail", abilityText, sectionRoot);
        setText("textItemName", Stringuistics.get("ModalInventoryDetail", "plating_level", upgrade.ToString(), _item.getString("max_upgrade")), sectionRoot);
        // Plating is shown as the stored string with no level function; this setText call takes
        // the section root itself, not a child label.
        setText("textValue", _item.getString("plating"), sectionRoot);
        setText("textItemType", name, sectionRoot);

        first("imageItem", sectionRoot).GetComponent<UISprite>().spriteName = _item.getString("flat");
        setRarity(sectionName, _item.getInt("rarity"));
    }

    private void storeSections()
    {
        // showSection and getSection compare against each GameObject's own name, so these entries
        // must match the names the fill methods pass.
        string[] sectionNames = { "crew", "ship", "inter", "csAbility", "csWeapon", "csPlating" };
        for (int i = 0; i < sectionNames.Length; i++)
        {
            _sections.Add(first(sectionNames[i]));
        }
    }

    private void showSection(string name)
    {
        for (int i = 0; i < _sections.Count; i++)
        {
            // Only objects whose name equals name are activated; every other section is switched
            // off.
            _sections[i].SetActive(_sections[i].name == name);
        }
    }

    private GameObject getSection(string name)
    {
        for (int i = 0; i < _sections.Count; i++)
        {
            if (_sections[i].name == name)
            {
                return _sections[i];
            }
        }
        // Returns null when no cached section has that name, e.g. before storeSections has run.
        return null;
    }
    
    private void fillAbilitySection(GameObject sectionRoot, TypeRow<string, object> ability, int currentLevel)
    {
        // A null ability hides this subsection rather than filling it; otherwise the title reads
        // like "Name (2/5):".
        if (ability != null)
        {
            var ability_image = ability.getString("image", false);
            var ability_name = ability.getString("name", true);
            var ability_desc = Functions.abilityDescription(ability.getInt("id"), currentLevel);
            var ability_title = ability_name + " (" + currentLevel + "/" + ability.getString("max_upgrade", false) + "):";

            setText("textTitle", ability_title, sectionRoot);
            setText("textDetail", ability_desc, sectionRoot);

            first("icon", sectionRoot).GetComponent<UISprite>().spriteName = ability_image;
        }
        else
        {
            sectionRoot.SetActive(false);
        }
    }
}
