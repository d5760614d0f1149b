using UnityEngine;

public class UIMultiplayerWinningsMessage : MonoBehaviour
{
	public UILabel message1;
	public UILabel message2;
	public UILabel message3;
	
	public GameObject chickenSprite;
	public GameObject creditsSprite;
	
	
	// Message when local player took their winnings.
	public void ShowTookWinnings(int creditsWon) {
		NGUITools.SetActive(gameObject, true);
		
		message1.text = "CONGRATULATIONS!";
		message2.text = "YOU WON";
		message3.text = creditsWon.ToString();
		
		NGUITools.SetActive(creditsSprite, true);
		NGUITools.SetActive(chickenSprite, false);
	}
	
	
	
	// Message to show when opponent chickens the local player out.
	public void ShowOpponentQuit() {
		Debug.Log("Opponent chickened out");
		NGUITools.SetActive(gameObject, true);
		
		message1.text = "OPPONENT CHICKENED OUT!";
		message2.text = string.Empty;
		message3.text = string.Empty;
		
		NGUITools.SetActive(creditsSprite, false);
		NGUITools.SetActive(chickenSprite, true);
	}
	
	// Message to show when opponent won the final round.
	public void ShowOpponentWonFinal() {
		NGUITools.SetActive(gameObject, true);
		
		message1.text = "OPPONENT WON THE FINAL!";
		message2.text = "YOU LOST";
		message3.text = string.Empty;
		
		NGUITools.SetActive(creditsSprite, false);
		NGUITools.SetActive(chickenSprite, false);
	}
	
	public void Hide() {
		NGUITools.SetActive(gameObject, false);
	}
}
