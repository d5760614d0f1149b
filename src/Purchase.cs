/*
 * Describes one store item, the goods it grants, and the store listing matched to it at runtime.
 */
using UnityEngine;

[System.Serializable]
public class Purchase {
	public enum GoodsType { credits, unlockEverything, removeAds }
	public enum iapType { consumable, nonConsumable }

	public string name;
	public iapType type;
	public string productIdentifier;
	public int goodsQuantity;

	public GoodsType goodsType;

    public GoogleSkuInfo cachedProduct;

    /// <summary>
    /// Shows the store's price once a listing has been cached, and the text BUY until then.
    /// </summary>
    public string price {
        get {
            string priceStr = string.Empty;
            if(cachedProduct == null) {
                priceStr = "BUY";
            } else {
                priceStr = cachedProduct.price;
            }

            return priceStr;
        }
    }
}
