/*
 * Shows the info screen shown before and after each race for both lanes. ShowPreRace fills both
 * lanes with stats, shows handicaps when asked and routes the continue buttons to UIController's
 * tapToContinue. ShowRaceResults fills in results, win/lose buttons and best-time pulses; in
 * multiplayer it shows the rematch panel and disables the continue buttons so the rematch choices
 * decide what comes next. Titles at indices 1 to 4 change between the two modes; index 0 is left
 * as set.
 */
using UnityEngine;

public class UIRaceInfoPanel : MonoBehaviour
{
	public UIPlayerInfoPanel leftLaneInfoPanel;
	public UIPlayerInfoPanel rightLaneInfoPanel;
	
	public UIWinloseButton leftLaneWinLoseButton;
	public UIWinloseButton rightLaneWinLoseButton;
	
	public UIHandicapPanel leftLaneHandicap;
	public UIHandicapPanel rightLaneHandicap;
	
	public UILabel[] raceInfoTitles;
		
	public GameObject tapToContinueLabel;
	public UIMultiplayerRematchPanel multiplayerRematchPanel;
	
	public UIButtonMessage[] continueButtons;
	
	public GameObject tweetButton;
	public GameObject facebookButton;
	
	public GameObject creditsDisplay;
	
	public GameObject mulitplayerTapToContinueBtn;
	
	public void ShowPreRace(PlayerInfo leftLanePlayer, PlayerInfo rightLanePlayer, bool useHandicaps) {
		// Any controller state other than Inactive counts as multiplayer.
		bool isMultiplayer = UIMultiplayerController.Instance.state != UIMultiplayerController.MultiplayerState.Inactive;
		mulitplayerTapToContinueBtn.SetActive(isMultiplayer);
		
		leftLaneInfoPanel.GeneratePreRaceLabels(leftLanePlayer);
		rightLaneInfoPanel.GeneratePreRaceLabels(rightLanePlayer);
		
		// Update Titles
		raceInfoTitles[1].text = "ET";
		raceInfoTitles[2].text = "MPH";
		raceInfoTitles[3].text = "WINS";
		raceInfoTitles[4].text = "WINS%";

		Show();
		
		// Hide Win/Lose Buttons
		leftLaneWinLoseButton.Hide();
		rightLaneWinLoseButton.Hide();
		
		// Hide Rematch Panel.
		multiplayerRematchPanel.Hide();
		
		NGUITools.SetActive(tapToContinueLabel, true);

		if (useHandicaps) {
			// Each lane shows only its positive dial-in gap, e.g. left 10.5 and right 10.0 give
			// left 0.5 and right 0.
			leftLaneHandicap.ShowIfHandicapped(Mathf.Max(leftLanePlayer.dialInTime - rightLanePlayer.dialInTime, 0));
			rightLaneHandicap.ShowIfHandicapped(Mathf.Max(rightLanePlayer.dialInTime - leftLanePlayer.dialInTime, 0));
		} else {
			leftLaneHandicap.Hide();
			rightLaneHandicap.Hide();
		}

		SetContinueButtonsEnabled(true);
		// Each continue button then sends "tapToContinue" to the UIController object.
		SetContinueButtonMessage(UIController.Instance.gameObject, "tapToContinue");
		facebookButton.SetActive(false);
		tweetButton.SetActive(false);
	}
	
	/// <summary>
	/// rematchAvailable only decides, in multiplayer, whether the tap-to-continue label is hidden.
	/// </summary>
	public void ShowRaceResults(bool rematchAvailable, 
		bool isMultiplayer,
		PlayerInfo leftLanePlayer, PlayerInfo rightLanePlayer,
		PlayerRaceResults leftLaneResults, PlayerRaceResults rightLaneResults) {
		
		leftLaneInfoPanel.GenerateResultsLabels(leftLanePlayer, leftLaneResults);
		rightLaneInfoPanel.GenerateResultsLabels(rightLanePlayer, rightLaneResults);
		
		// Update Titles
		raceInfoTitles[1].text = "RT";
		raceInfoTitles[2].text = "ET";
		raceInfoTitles[3].text = "MPH";
		raceInfoTitles[4].text = "TOTAL";

		
		Show();
		
		// Update Win/Lose buttons
		leftLaneWinLoseButton.ShowResult(leftLaneResults.result);
		rightLaneWinLoseButton.ShowResult(rightLaneResults.result);
		
		leftLaneInfoPanel.SetupResultsAnims(leftLaneResults);
		rightLaneInfoPanel.SetupResultsAnims(rightLaneResults);
		
		leftLaneHandicap.Hide();
		rightLaneHandicap.Hide();
		
		// Handle multiplayer results
		if (isMultiplayer) {
			// This panel was activated by Show above, so the rematch panel is active in the
			// hierarchy and its RefreshUI does not return early.
			multiplayerRematchPanel.Show();
			
			NGUITools.SetActive(tapToContinueLabel, !rematchAvailable);
			
			// With continue disabled, only the rematch panel's buttons can leave the screen.
			SetContinueButtonsEnabled(false);
			
			NGUITools.SetActive(creditsDisplay, false);
		} else {
			NGUITools.SetActive(tapToContinueLabel, true);
			NGUITools.SetActive(creditsDisplay, true);
				
			SetContinueButtonsEnabled(true);
		}
		
		facebookButton.SetActive(false);
		tweetButton.SetActive(false);
	}

	public void Hide() {
		NGUITools.SetActive(gameObject, false);
	}

	public void Show() {
		NGUITools.SetActive(gameObject, true);
	}
	
	private void SetContinueButtonMessage(GameObject target, string message) {
		// Each entry must be non-null, or the loop throws on it.
		foreach (UIButtonMessage continueButton in continueButtons) {
			continueButton.target = target;
			continueButton.functionName = message;
		}
	}
	
	public void SetContinueButtonsEnabled(bool buttonEnabled) {
		foreach (UIButtonMessage continueButton in continueButtons) {
			continueButton.enabled = buttonEnabled;
		}
	}
}
