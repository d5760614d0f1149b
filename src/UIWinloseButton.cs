/*
 * Shows one lane's race result as a styled button. ShowResult hides it, then picks a setter for
 * the result; each setter sets the cap and fill sprites and colours, shows the button, turns the
 * pulse on or off and sets the label. A draw looks the same as a win.
 */
using UnityEngine;

public class UIWinloseButton : MonoBehaviour
{
	public UILabel label;
	public UISprite sprite_leftcap;
	public UISprite sprite_fill;
	public UISprite sprite_rightcap;
	public TweenScale pulseAnimation;
	
	public void setLevelUp() {
		sprite_leftcap.spriteName = "red button cap left";
		sprite_rightcap.spriteName = "red button cap right";
		sprite_fill.spriteName = "red button fill";
		
		sprite_leftcap.color = Color.white;
		sprite_rightcap.color = Color.white;
		sprite_fill.color = Color.white;
		
		Show();
				
		if (pulseAnimation != null) {
			pulseAnimation.enabled = true;
		}

		label.text = "[ffffff]LEVEL UP";
	}
	
	public void setWinner() {
		sprite_leftcap.spriteName = "red button cap left";
		sprite_rightcap.spriteName = "red button cap right";
		sprite_fill.spriteName = "red button fill";
		
		sprite_leftcap.color = Color.white;
		sprite_rightcap.color = Color.white;
		sprite_fill.color = Color.white;
		
		Show();
				
		if (pulseAnimation != null) {
			pulseAnimation.enabled = true;
		}
		
		label.text = "[ffffff]WINNER";
	}
	
	public void setLoser() {
		// Sprite names are left as they were and hidden by a clear colour; the other setters
		// restore white.
		sprite_leftcap.color = Color.clear;
		sprite_rightcap.color = Color.clear;
		sprite_fill.color = Color.clear;
		
		Show();
		
		if (pulseAnimation != null) {
			pulseAnimation.enabled = false;
		}
		
		// A single space leaves the label empty while it still has text.
		label.text = " ";
	}
	
	public void setDisqualified() {
		sprite_leftcap.spriteName = "black button cap left";
		sprite_rightcap.spriteName = "black button cap right";
		sprite_fill.spriteName = "black button fill";
		
		sprite_leftcap.color = Color.white;
		sprite_rightcap.color = Color.white;
		sprite_fill.color = Color.white;
		
		Show();
		
		if (pulseAnimation != null) {
			pulseAnimation.enabled = false;
		}
		
		label.text = "[ff0000]DISQUALIFIED";
	}
	
	public void ShowResult(PlayerRaceResults.Result result) {
		// Hiding first means a result value with no case leaves the button hidden.
		Hide();
		
		switch (result) {
			case PlayerRaceResults.Result.Disqualified:
				setDisqualified();
				break;
			case PlayerRaceResults.Result.Won:
			// Draw falls through to the winner style.
			case PlayerRaceResults.Result.Draw:
				setWinner();
				break;
			case PlayerRaceResults.Result.Lost:
				setLoser();
				break;
			// Same red pulsing style as a win, with a LEVEL UP label.
			case PlayerRaceResults.Result.WonAndLeveledUp:
				setLevelUp();
				break;
		}
	}

	public void Hide() {
		NGUITools.SetActive(gameObject, false);
	}
	
	public void Show() {
		NGUITools.SetActive(gameObject, true);
	}
}
