/*
 * Drives one class-selection button's NGUI widgets through three display modes: locked, available
 * to buy, and purchased. Each mode method switches child objects on or off through show and hide
 * and recolors the heading and its bar. setPrice and the two setLevel methods then fill in label
 * text and color.
 */
using UnityEngine;

public class UIClassButton : MonoBehaviour {
	
	public UISprite lockSprite;
	
	public UILabel lockedText;
	
	public UILabel tapToRace;
	
	public UISprite creditIcon;
	
	public UILabel credits;
	
	public UILabel toUnlock;
	
	public UILabel heading;
	
	public Color titleColorActive;
	
	public Color titleColorInactive;
	
	public UISprite headingBar;
	
	public Color barColorActive;
	
	public Color barColorInactive;
	
	private button state;
	
	public void  setLocked (){
		state = button.buyable;
		
		show(lockSprite.gameObject);
		show(lockedText.gameObject);
		hide(tapToRace.gameObject);
		hide(credits.gameObject);
		hide(creditIcon.gameObject);
		hide(toUnlock.gameObject);
		
		headingBar.color = barColorInactive;
		heading.color = titleColorInactive;
	}
	
	public void  setAvailable (){
		state = button.buyable;
		
		hide(lockSprite.gameObject);
		hide(lockedText.gameObject);
		hide(tapToRace.gameObject);
		show(credits.gameObject);
		show(creditIcon.gameObject);
		show(toUnlock.gameObject);
		
		headingBar.color = barColorInactive;
		heading.color = titleColorInactive;
	}
	
	/// <summary>
	/// toUnlock's visibility is not changed here, so it stays as the previous mode left it.
	/// </summary>
	public void  setPurchased (){
		state = button.purchased;
		
		hide(lockSprite.gameObject);
		hide(lockedText.gameObject);
		show(tapToRace.gameObject);
		hide(credits.gameObject);
		hide(creditIcon.gameObject);
		
		headingBar.color = barColorActive;
		heading.color = titleColorActive;
	}
	
	/// <summary>
	/// The caller decides canAfford; this method only writes the price as plain digits and picks
	/// its color.
	/// </summary>
	public void  setPrice ( int  price ,   bool  canAfford  ){
		credits.text = price.ToString();
		if ( canAfford){
			credits.color = Color.white;
		} else {
			credits.color = Color.red;
		}
	}
	
	public void  setLevelWhileAvailable ( int  prevTrackLevel ,   int  levelRequired ){
		toUnlock.text = "OR LEVEL " + levelRequired.ToString();
		
		// Red while prevTrackLevel is below the requirement, e.g. 3 against 5; equal levels such
		// as 5 and 5 show white.
		if ( prevTrackLevel < levelRequired){
			toUnlock.color = Color.red;
		} else {
			toUnlock.color = Color.white;
		}
	}
	
	public void  setLevelWhilePurchased ( int  level  ){
		toUnlock.text = "LEVEL " + level.ToString();
		toUnlock.color = Color.white;
	}
	
	public void  hide ( GameObject  go  ){
		NGUITools.SetActive(go, false);
	}
	
	public void  show ( GameObject  go  ){
		NGUITools.SetActive(go, true);
	}
}
