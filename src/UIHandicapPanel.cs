/*
 * Shows a head-start banner for a positive handicap, e.g. 1.5 becomes "1.50 HEAD START", and hides
 * the panel for zero or less.
 */
using UnityEngine;

public class UIHandicapPanel : MonoBehaviour {

	public UILabel label;

	
	public void ShowIfHandicapped(float handicap) 
	{
		if(handicap <= 0) {
			Hide();
		} else {
			label.text = handicap.ToString("0.00") + " HEAD START";
			Show();
		}
	}

	public void Hide() {
		NGUITools.SetActive(gameObject, false);
	}

	public void Show() {
		NGUITools.SetActive(gameObject, true);
	}

}
