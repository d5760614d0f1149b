/*
 * Styles the remove-ads button as blue and available or black and locked, and shows its price in
 * white or red depending on affordability. Setup applies the price, then the available style, then
 * hides the button once the purchase is owned.
 */
using UnityEngine;

public class UIRemoveAdsButton : MonoBehaviour
{
	
	public UISlicedSprite leftCap;
	public UISlicedSprite rightCap;
	public UISprite fill;
    public UISprite lockSprite;
	
	public UILabel removeAds;
	
	public UISprite creditIcon;
	public UILabel credits;
		
	public void Setup(bool removeAdsPurchased, int removeAdsPrice, bool canAffordRemoveAds) {
		// Price text and colour are set first and the style after; a purchased button is hidden
		// only after both are applied.
		setPrice(removeAdsPrice, canAffordRemoveAds);
		setAvailable();
		
		if (removeAdsPurchased) {
			hide(gameObject);
		}
	}
	
	public void setLocked() {
		leftCap.spriteName = "black button cap left";
		rightCap.spriteName = "black button cap right";
		fill.spriteName = "black button fill";
		
		show(lockSprite.gameObject);
		
		// Locking dims the text, icon and price to 0.6 alpha; setAvailable restores all three to
		// 1.
		removeAds.color = UIController.SetAlpha(removeAds.color, 0.6f);
		
		creditIcon.color = UIController.SetAlpha(creditIcon.color, 0.6f);
		credits.color = UIController.SetAlpha(credits.color, 0.6f);
	}
	
	public void setAvailable() {
		leftCap.spriteName = "blue button cap left";
		rightCap.spriteName = "blue button cap right";
		fill.spriteName = "blue button fill";
		
		hide(lockSprite.gameObject);
		
		removeAds.color = UIController.SetAlpha(removeAds.color, 1.0f);
		
		creditIcon.color = UIController.SetAlpha(creditIcon.color, 1.0f);
		credits.color = UIController.SetAlpha(credits.color, 1.0f);
	}
		
	public void setPrice(int price, bool canAfford) {
		credits.text = price.ToString();
		
		// Red marks a price the player cannot afford.
		if (canAfford) {
			credits.color = Color.white;
		} else {
			credits.color = Color.red;
		}
	}
	
	public void hide(GameObject go) {
		NGUITools.SetActive(go, false);
	}
	
	public void show(GameObject go) {
		NGUITools.SetActive(go, true);
	}
}
