using UnityEngine;

/*
 * IAP Item panel to display on store AND prompt panel.
 */
public class UIIAPitem : MonoBehaviour {

	public UILabel priceLabel;
	public UIButton button;

	public void setPrice(string price) {
		priceLabel.text = price;
	}

}
