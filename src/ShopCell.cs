/*
 * Fills one shop row from a Soomla virtual good: the icon picked by position, localized name and
 * description, and a price label.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Globalization;
using Soomla.Store;

public class ShopCell : MonoBehaviour
{
    public Image iconImage;
    public Text nameLabel;
    public Text descriptionLabel;
    public Text priceLabel;
    public Button buyButton;

    public Sprite[] iconSprites;

    /*NOTE: VirtualGoods are the main virtual items of any game. They represent in-game currency, single-use
    consumables, or even upgrades.*/
    public void Init(int index, VirtualGood good)
    {
        // The good must be bought through the market, or this cast throws.
        MarketItem mi = ((PurchaseWithMarket)good.PurchaseType).MarketItem;

        this.iconImage.sprite = this.iconSprites[index];
        this.nameLabel.text = Localization.Instance.Localize (good.Name);
        this.descriptionLabel.text = Localization.Instance.Localize (good.Description);
        // The store's own price string wins; if null or empty, Price is formatted as US dollars,
        // e.g. 0.99 shows as $0.99.
        if (mi.MarketPriceAndCurrency != null && mi.MarketPriceAndCurrency.Length > 0) {
            this.priceLabel.text = mi.MarketPriceAndCurrency;
        } else {
            this.priceLabel.text = string.Format(CultureInfo.CreateSpecificCulture("en-US"), "{0:C}", mi.Price);
        }
    }
}
