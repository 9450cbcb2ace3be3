/*
 * Builds one inventory tile from a row-and-count pair, showing either an empty slot or a filled
 * slot with a rarity background, an icon or skin texture, and a count or level caption. The
 * constructor caches the child objects, hides both check marks, routes clicks on the full section
 * to the select callback, and builds a table that maps each row set name to its fill method. It
 * then calls fill. fill clears the shared visuals, runs the method chosen by the row set name,
 * dims the tile by rarity and sets the frame sprite. update swaps in a new pair and refills the
 * same objects.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class ChickletItem : Chicklet
{
    private ParadigmRowCountPair _rowPair;
    private Dictionary<String, Action> _functionList;
    
    private GameObject _checkMark;
    private GameObject _checkMarkGreen;
    private GameObject _full;
    private GameObject _empty;

    private GameObject _icon;
    private UISprite _frameRarity;

    private UIWidget _alphaWidget;
    private UIWidget _textureWidget;

    private Action<ChickletItem> _selectCallback;
    private UIButton _button;

    private int _rarityThreshold;

    private bool _fromInventory;

    public ChickletItem(ParadigmRowCountPair pair, int rarityThreshold, Action<ChickletItem> selectCallback, bool fromInventory=false) : base("chickletInventory", null)
    {
        _rowPair = pair;
        _selectCallback = selectCallback;
        _rarityThreshold = rarityThreshold;
        _fromInventory = fromInventory;

        //fetch visual objects
        _checkMark = first("checkMark");
        _checkMarkGreen = first("checkMarkGreen");
        _full = first("full");
        _empty = first("empty");

        _alphaWidget = _visual.GetComponent<UIWidget>();
        _icon = _visual.transform.Find("full/icon").gameObject;
        _frameRarity = _full.transform.Find("background").GetComponent<UISprite>();
        _textureWidget = _visual.transform.Find("full/texture").gameObject.GetComponent<UIWidget>();

        // Both marks start hidden, and setSelected is what reveals one of them.
        _checkMarkGreen.GetComponent<UISprite>().alpha = 0;
        _checkMark.GetComponent<UISprite>().alpha = 0;

        // The handler sits on the full section's object and ignores the clicked object, passing
        // only this tile on through onSelect.
        UIEventListener.Get(_full).onClick += (g) =>
        {
            onSelect();
        };

//Create function dictionary for dynamically assigning a proper SetUp method for different item types.
        _functionList = new Dictionary<String, Action>();
        // Keys must match row set names exactly, because fill indexes this dictionary directly and
        // a name with no entry throws KeyNotFoundException.
        _functionList.Add("ships", fillShipChicklet);
        _functionList.Add("interceptors", fillInterceptorChicklet);
        _functionList.Add("crew", fillCrewChicklet);
        _functionList.Add("captain_badges", fillBadgeChicklet);
        _functionList.Add("xp_cards", fillXpCardChicklet);
        _functionList.Add("capital_ship_active", fillCapitalShipChickletActive);
        _functionList.Add("capital_ship_defense", fillCapitalShipChickletDefense);
        _functionList.Add("capital_ship_passives", fillCapitalShipChickletPassive);
        _functionList.Add("capital_ship_plating", fillCapitalShipChickletPlating);
        _functionList.Add("capital_ship_weapons", fillCapitalShipChickletWeapon);
        _functionList.Add("capital_ships", fillCapitalShipChicklet);
        _functionList.Add("currencies", fillSchematicChicklet);
        _functionList.Add("skins", fillSkinChicklet);

        // fill runs last because it needs every cached object and the dispatch table already in
        // place.
        fill();
    }

    // Accessor for rowpair

    public ParadigmRow row
    {
        // On an empty tile _rowPair is null and this throws, so check empty first.
        get { return _rowPair.row;  }
    }

// Item has no row
    public bool empty
    {
        get { return _rowPair == null; }
    }

    public void fill()
    {
        if (_rowPair != null)
        {
            setRarity("background", _rowPair.row.getInt("rarity"), _visual.transform.Find("full").gameObject);

            // Every fill resets these shared visuals because update can refill a tile that showed
            // another kind of item. The chosen method then turns on only what it needs, such as
            // the prestige badge or the skin texture.
            _empty.GetComponent<UIPanel>().alpha = 0;
            _textureWidget.alpha = 0;
            _icon.GetComponent<UISprite>().alpha = 1;
            first("prestige").GetComponent<UIPanel>().alpha = 0;

            // Dispatch happens after the reset so the per-type method gets the last word on the
            // icon, caption and texture.
            _functionList[_rowPair.row.rowSet.name]();
        }
        else
        {
            fillEmpty();
        }
        // A tile with rarity above the threshold is half transparent. For example, with a
        // threshold of 3, rarity 4 gives 0.5 and rarity 3 gives 1. Empty tiles always stay at 1.
        _alphaWidget.alpha = (_rowPair != null && _rowPair.row.getInt("rarity") > _rarityThreshold) ? 0.5f : 1;
        // On an empty tile this does nothing, so the frame keeps whatever sprite it had before.
        fillFrameRarity();
    }


// Can't grab row set here because the joined modals mean that the rowpair changes to contain multiple row sets

    public void update(ParadigmRowCountPair pair)
    {
        _rowPair = pair;
        // fillEmpty zeroes the full panel and fill never restores it for a non-null pair, so
        // update does it here before refilling.
        _full.GetComponent<UIPanel>().alpha = 1;

        fill();
    }


    public void setSelected(bool selected)
    {
        // Inventory tiles show the plain mark, all others show the green one.
        if (_fromInventory)
        {
            _checkMark.GetComponent<UISprite>().alpha = (selected ? 1.0f : 0f);
        }
        else
        {
            _checkMarkGreen.GetComponent<UISprite>().alpha = (selected ? 1.0f : 0f);
        }

        if (selected)
        {
            // The green mark's scale tween restarts from its beginning on each selection,
            // whichever mark was made visible.
            _checkMarkGreen.GetComponent<TweenScale>().ResetToBeginning();
            _checkMarkGreen.GetComponent<TweenScale>().PlayForward();
        }
    }

    private void fillFrameRarity()
    {
        if (_rowPair != null)
        {
            int rarity = 1;

            //Currency drops use the schematic rarity, not the currency rarity.
            if (_rowPair.row.rowSet.name == "currencies")
            {
                // Takes the first schematic whose currency column equals this row's type, and uses
                // that schematic's rarity.
                rarity = TypeSelect.select("schematics").where("currency", row.getInt("type"), "=").first().getInt("rarity");
            }
            else if (_rowPair.row.rowSet.name == "skins")
            {
                // Skins always get the rarity-1 frame.
                rarity = 1;
            }
            else
            {
                rarity = _rowPair.row.getInt("rarity");
            }

            // The chosen rarity id picks a row in rarities, and that row's frame_new column names
            // the sprite.
            _frameRarity.spriteName = TypeSelect.select("rarities", rarity).getString("frame_new");
        }
    }

    private void fillXpCardChicklet()
    {
        // The caption is the pair's count, so a count of 3 shows "x3".
        string count = "x" + _rowPair.count;

        setText("textCount", count, _visual.transform.Find("full/count").gameObject);
        // Socket is looked up by name on every fill, and its atlas supplies the icon sprite.
        setIcon(GameObject.Find("Socket").GetComponent<Socket>().AtlasFlats, _rowPair.row.getString("flat"));
    }

    private void fillCrewChicklet()
    {
        string level = "Lv." + _rowPair.row.getInt("level");

        setText("textCount", level, _visual.transform.Find("full/count").gameObject);
        // The row's image value indexes captain_images, and that entry's image names the sprite.
        setIcon(GameObject.Find("Socket").GetComponent<Socket>().AtlasCrew, TypeSelect.select("captain_images", _rowPair.row.getInt("image")).getString("image"));
    }

    private void fillShipChicklet()
    {
        string level = "Lv." + _rowPair.row.getInt("level");

        setText("textCount", level, _visual.transform.Find("full/count").gameObject);

        // The prestige badge appears only at prestige level 1 or higher. Otherwise it stays hidden
        // from the reset in fill.
        if (_rowPair.row.getInt("prestige_level") >= 1)
        {
            setText("prestigeCount", _rowPair.row.getInt("prestige_level"), null);
            first("prestige").GetComponent<UIPanel>().alpha = 1;
        }

        setIcon(GameObject.Find("Socket").GetComponent<Socket>().AtlasFlats, _rowPair.row.getString("flat"));
    }

    private void fillInterceptorChicklet()
    {
        // Interceptors take their level from the upgrade column, not from level.
        string level = "Lv." + _rowPair.row.getInt("upgrade");

        setText("textCount", level, _visual.transform.Find("full/count").gameObject);
        setIcon(GameObject.Find("Socket").GetComponent<Socket>().AtlasFlats, _rowPair.row.getString("flat"));
    }

    private void fillBadgeChicklet()
    {
        string count = "x" + _rowPair.count;

        setText("textCount", count, _visual.transform.Find("full/count").gameObject);
        // The icon comes from the captain_badges entry for this row's type, not from the row
        // itself.
        setIcon(GameObject.Find("Socket").GetComponent<Socket>().AtlasFlats, TypeSelect.select("captain_badges", _rowPair.row.getInt("type")).getString("flat"));
    }

    private void fillCapitalShipChickletActive()
    {
        // The ability id indexes the abilities table, whose image names the icon in the ability
        // atlas.
        TypeRow<string, object> ability = TypeSelect.select("abilities")[_rowPair.row.getInt("ability")];
        // The caption joins the localized prefix and the upgrade value directly, with no separator
        // added here.
        string level = Stringuistics.get("ModalInventory", "capital_ship_active") + _rowPair.row.getString("upgrade");

        setText("textCount", level, _visual.transform.Find("full/count").gameObject);

//Setting the icon can use the ability atlas
        setIcon(GameObject.Find("Socket").GetComponent<Socket>().AtlasAbilityIcons, ability.getString("image"));
    }

    private void fillCapitalShipChickletDefense()
    {
        TypeRow<string, object> ability = TypeSelect.select("abilities")[_rowPair.row.getInt("ability")];
        string level = Stringuistics.get("ModalInventory", "capital_ship_defensive") + _rowPair.row.getString("upgrade");

        setText("textCount", level, _visual.transform.Find("full/count").gameObject);

//Setting the icon can use the ability atlas
        setIcon(GameObject.Find("Socket").GetComponent<Socket>().AtlasAbilityIcons, ability.getString("image"));
    }

    private void fillCapitalShipChickletPassive()
    {
        TypeRow<string, object> ability = TypeSelect.select("abilities")[_rowPair.row.getInt("ability")];


        string level = Stringuistics.get("ModalInventory", "capital_ship_passive") + _rowPair.row.getString("upgrade");

        setText("textCount", level, _visual.transform.Find("full/count").gameObject);

//Setting the icon can use the ability atlas
        setIcon(GameObject.Find("Socket").GetComponent<Socket>().AtlasAbilityIcons, ability.getString("image"));
    }

    private void fillCapitalShipChickletPlating()
    {
        string level = Stringuistics.get("ModalInventory", "capital_ship_plating") + _rowPair.row.getString("upgrade");

        setText("textCount", level, _visual.transform.Find("full/count").gameObject);
        // Plating and weapons take their sprite from the row's flat value in Atlas2.
        setIcon(GameObject.Find("Socket").GetComponent<Socket>().Atlas2, _rowPair.row.getString("flat"));
    }

    private void fillCapitalShipChickletWeapon()
    {
        string level = Stringuistics.get("ModalInventory", "capital_ship_weapon") + _rowPair.row.getString("upgrade");

        setText("textCount", level, _visual.transform.Find("full/count").gameObject);
        setIcon(GameObject.Find("Socket").GetComponent<Socket>().Atlas2, _rowPair.row.getString("flat"));
    }

    private void fillCapitalShipChicklet()
    {
        string level = Stringuistics.get("ModalInventory", "capital_ship") + _rowPair.row.getString("level");
        // The row's rarity picks the capital_ship_rarities entry whose flat value becomes the
        // icon.
        TypeRow<string, object> rarity = TypeSelect.select("capital_ship_rarities", _rowPair.row.getInt("rarity"));

        setText("textCount", level, _visual.transform.Find("full/count").gameObject);
        setIcon(GameObject.Find("Socket").GetComponent<Socket>().AtlasAlliance, rarity.getString("flat"));
    }

    private void fillSchematicChicklet()
    {
        string count = "x" + _rowPair.count;

        setText("textCount", count, _visual.transform.Find("full/count").gameObject);
        // The icon name comes from the row's type data and is drawn from the UI atlas.
        setIcon(GameObject.Find("Socket").GetComponent<Socket>().AtlasUI, _rowPair.row.type().getString("icon", true));
    }

    private void fillSkinChicklet()
    {
        // A skin id of 0 shows the cancel icon with an empty caption instead of a texture.
        if (_rowPair.row.getInt("id") == 0)
        {
            _icon.GetComponent<UISprite>().alpha = 1;
            _textureWidget.alpha = 0;
            setText("textCount", String.Empty, _visual.transform.Find("full/count").gameObject);
            setIcon(GameObject.Find("Socket").GetComponent<Socket>().AtlasUI, "cancel");
        }
        else
        {
            string count = "x" + _rowPair.count;

            setText("textCount", count, _visual.transform.Find("full/count").gameObject);

            // The skin name and the version from the row's type data choose what the loader puts
            // into the texture widget.
            string skinName     = _rowPair.row.getString("skin");
            int    skinVersion  = _rowPair.row.type().getInt("version");

            // The sprite icon is hidden so only the loaded texture shows.
            _icon.GetComponent<UISprite>().alpha = 0;
            UITexture texture = _visual.transform.Find("full/texture").GetComponent<UITexture>();

            SkinLoader.LoadTextureFromBundle(skinName, skinVersion, texture);

            // Assigning a color with alpha 1 undoes the zero alpha that fill gave this widget.
            _textureWidget.color = new Color(255, 255, 255, 1.0f);
        }
    }


    private void setIcon(UIAtlas atlas, string imageName)
    {
        // All icons go to the same cached sprite, so each fill method only chooses the atlas and
        // the name.
        setAtlasAndSprite(atlas, imageName, _icon, false);
    }

    private void fillEmpty()
    {
        // This shows the empty panel and hides the full one. update later brings the full panel
        // back.
        _empty.GetComponent<UIPanel>().alpha = 1;
        _full.GetComponent<UIPanel>().alpha = 0;
    }

    private void onSelect()
    {
        // The tile itself is passed so the receiver can read its row or call setSelected.
        _selectCallback(this);
    }
}
