/*
 * Shows one dropped item in a battle summary. The icon comes from the item's table name and id,
 * and the frame always uses the common rarity sprite. The tile starts invisible and appears only
 * when startAnimation plays the container's alpha and position tweens.
 */
using UnityEngine;

public class ChickletSummaryItem : Chicklet
{
    /// <summary>
    /// This static atlas is shared by every instance and set by the first construction that finds
    /// it null.
    /// </summary>
    private static UIAtlas _currencyAtlas;

    private UISprite _icon;
    private UILabel _amountText;
    private GameObject _frameRarity;
    private GameObject _highlight;

    private GameObject _container;
    private string _tableName;
    private int _itemId;
    private int _amount;

    public ChickletSummaryItem(Tray t, string itemTable, int itemId, int amount) : base("chickletBattleSummaryDrop", t)
    {
        _tableName = itemTable;
        _itemId = itemId;
        _amount = amount;

        _container = _visual.transform.Find("container").gameObject;

        _icon        = _container.transform.Find("item/icon").GetComponent<UISprite>();
        _amountText  = _container.transform.Find("item/textItemCount").GetComponent<UILabel>();
        _frameRarity = _container.transform.Find("frameRarity/backgroundRarity").gameObject;
        _highlight   = _container.transform.Find("frameRarity/highlight").gameObject;

        //Just in case.
        if (_currencyAtlas == null)
        {
            _currencyAtlas = GameObject.Find("Socket").GetComponent<Socket>().AtlasUI;
        }

        fill();
    }

    /// <summary>
    /// This constructor unpacks a drop record into the table, id and amount arguments.
    /// </summary>
    public ChickletSummaryItem(Tray t, ItemDropInfo idi) : this(t, idi.tableName, idi.tableId, idi.amount) { }

    private void fill()
    {
        // The container starts at alpha 0 and the highlight and count label start hidden, so
        // nothing shows until startAnimation.
        _container.GetComponent<UIWidget>().alpha = 0;
        _highlight.SetActive(false);
        _amountText.gameObject.SetActive(false);

        IconFetcher.AtlasAndImage icon = IconFetcher.getAtlasAndImage(_tableName, _itemId);

        _icon.atlas = icon.atlas;
        _icon.spriteName = icon.spriteName;

        _frameRarity.GetComponent<UISprite>().spriteName = "itemCommon";
    }

    public void startAnimation()
    {
        TweenAlpha   alphaTween    = _container.GetComponent<TweenAlpha>();
        TweenPosition positionTween = _container.GetComponent<TweenPosition>();

        // Both tweens are enabled first so that PlayForward drives them from their start.
        alphaTween.enabled    = true;
        positionTween.enabled = true;

        alphaTween.PlayForward();
        positionTween.PlayForward();
    }
}
