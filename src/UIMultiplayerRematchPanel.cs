/*
 * Shows the post-race multiplayer choice between taking the current prize and racing the next
 * round. Show activates the panel, caches the round index from UIMultiplayerController and calls
 * RefreshUI. RefreshUI reads the opponent's connection, both players' rematch requests and the
 * last-round winner from MultiplayerRaceController, then sets each button's sprite, colour and
 * text. The button callbacks forward to those controllers; taking winnings also pays the prize,
 * saves prefs and shows the winnings message, which Show and Hide otherwise keep hidden.
 */
using UnityEngine;

public class UIMultiplayerRematchPanel : MonoBehaviour
{
	
	public GameObject takeWinButton;
	public GameObject nextRoundButton;
	
	public UISprite nextRoundBtnSprite;
	
	
	public UILabel nextRoundBtnLabel;
	
	
	public GameObject orTextLabel;
	
	public GameObject menu;
	
	public UIMultiplayerWinningsMessage winningsMessage;
	
	/// <summary>
	/// Snapshot taken in Show and used only by RefreshUI; the take-winnings and opponent callbacks
	/// read the controller's live index instead.
	/// </summary>
	private int currentRoundIndex;
		
	public void Awake() {
		// Starts on the plain sprite; the highlighted sprite appears only once RefreshUI sees an
		// unanswered remote request.
		nextRoundBtnSprite.spriteName = "blank button";
	}
	
	public void Hide() {
		winningsMessage.Hide();
		gameObject.SetActive(false);
	}
	
	public void Show() {
		gameObject.SetActive(true);
		
		// The panel is activated first because RefreshUI returns early while inactive, and the
		// index is cached first because RefreshUI reads it.
		currentRoundIndex = UIMultiplayerController.Instance.CurrentRoundIndex;
		RefreshUI();
		
		winningsMessage.Hide();
	}
	
	public void RefreshUI() {
		// Calls made while hidden change nothing, so labels stay as they were until Show runs this
		// again after activating.
		if (!gameObject.activeInHierarchy) {
			return;
		}
		
		menu.SetActive(true);
		NGUITools.SetActive(gameObject, true);
		
		// Each button needs at least one UILabel beneath it (inactive ones count, because of
		// true), or indexing [0] throws.
		UILabel takeWinLabel = takeWinButton.GetComponentsInChildren<UILabel>(true)[0];
		UILabel nextRoundLabel = nextRoundButton.GetComponentsInChildren<UILabel>(true)[0];
		
		// Check whether each button should be available
		bool otherPlayerStillConnected = UIMultiplayerController.Instance.IsOtherPlayerStillConnected();
		// With the opponent connected, index 2 gives true and offers round 3; index 3 gives false,
		// so only the take button remains.
		bool nextRoundAvailable = otherPlayerStillConnected && currentRoundIndex < 3;
		bool localPlayerWonLastRound = MultiplayerRaceController.Instance.LocalPlayerWonLastRound;
		bool remotePlayerRequestedRematch = UIMultiplayerController.Instance.GetRemoteRequestRematch();
		bool localPlayerRequestedRematch = UIMultiplayerController.Instance.GetLocalRequestRematch();
		
		if (nextRoundAvailable) {
			int nextRoundIndex = currentRoundIndex+1;
			
			// The prize shown is for the following round, e.g. current index 1 looks up the prize
			// for index 2.
			int nextRoundPrize = Manager.Instance.getPrizeMultiplayer(nextRoundIndex);
			
			// The both-requested case must come first; otherwise the local-only branch would match
			// it and show WAITING.
			if (localPlayerRequestedRematch && remotePlayerRequestedRematch) {
				// Starting next round...
				nextRoundBtnSprite.spriteName = "blank button";
				nextRoundBtnSprite.color = Color.gray;
				nextRoundLabel.text = "STARTING...";
			} else if (localPlayerRequestedRematch) {
				// Waiting for opponent to say ready...
				nextRoundBtnSprite.spriteName = "blank button";
				nextRoundBtnSprite.color = Color.gray;
				nextRoundLabel.text = "WAITING...";
			} else if (remotePlayerRequestedRematch) {
				// Opponent waiting for you to choose ready...
				nextRoundBtnSprite.spriteName = "button highlighted";	
				nextRoundBtnSprite.color = Color.white;
				
				nextRoundLabel.text = "UP PRIZE\n$" + nextRoundPrize;
			} else {
				// Show normal
				nextRoundBtnSprite.spriteName = "blank button";
				nextRoundBtnSprite.color = Color.white;
				
				nextRoundLabel.text = "UP PRIZE\n$" + nextRoundPrize;
			}
			
			NGUITools.SetActive(nextRoundButton, true);
			NGUITools.SetActive(orTextLabel, true);
		} else {
			NGUITools.SetActive(nextRoundButton, false);
			NGUITools.SetActive(orTextLabel, false);
			nextRoundBtnSprite.spriteName = "blank button";
		}
		
		// A winner is offered the current prize; a loser gets CHICKEN OUT while a next round
		// exists, and LEAVE when none does.
		if (localPlayerWonLastRound) {
			int currentRoundPrize = Manager.Instance.getPrizeMultiplayer(currentRoundIndex);
			
			takeWinLabel.text = "TAKE\n$" + currentRoundPrize;
		} else if (nextRoundAvailable) {
			takeWinLabel.text = "CHICKEN\nOUT";
		} else {
			// Reached only when no next round is available, so the next-round button has already
			// been hidden above.
			nextRoundBtnSprite.color = Color.clear;
			nextRoundBtnLabel.text = "OPPONENT LEFT";
			
			takeWinLabel.text = "LEAVE";
		}
	
	}
	
	/// <summary>
	/// Forces a grey plain button with the count on a second line, e.g. 5 shows "STARTING IN" over
	/// "5".
	/// </summary>
	public void ShowAutoStartTimeout(int secondsRemaining) {
		nextRoundBtnSprite.spriteName = "blank button";
		nextRoundBtnSprite.color = Color.gray;
		nextRoundBtnLabel.text = "STARTING IN\n" + secondsRemaining;
	}
	
	
		// callback when local user pushes the next race button
	public void OnNextRoundButtonPressed() {
		// Only records the request; the button's look changes when RefreshUI next runs.
		UIMultiplayerController.Instance.LocalRequestRematch();
	}
		
		// callback when local user pushes the take winnings button
	public void OnTakeWinButtonPressed() {
		Manager m = Manager.Instance;
		
		bool localPlayerWonLastRound = MultiplayerRaceController.Instance.LocalPlayerWonLastRound;
		// Same test RefreshUI uses for the take label, so TAKE pays out and the other labels
		// return to the lobby.
		if (localPlayerWonLastRound) {
			int currentRoundPrize = m.getPrizeMultiplayer(UIMultiplayerController.Instance.CurrentRoundIndex);
			// The coroutine runs on Manager, so the 0.2 second delayed credit still completes
			// after this panel is deactivated.
			m.StartCoroutine(m.DelayedAddCredits(currentRoundPrize, 0.2f));
			// The menu stays hidden until RefreshUI reactivates it.
			menu.SetActive(false);
			
			winningsMessage.ShowTookWinnings(currentRoundPrize);
			
			// No longer a chicken - announce win/prize to registered class.
			UIMultiplayerController.Instance.LocalTookWinnings();
			Manager.Instance.savePrefs("player took multiplayer winnings");
			GameServices.Instance.Submit();
		} else {	
			// go back to MP lobby
			UIMultiplayerController.Instance.ForceReturnToLobby();	
		}
	}
	
	
	// callback when opponent pushes the take winnings button
	public void OnOpponentTookWinnings() {
		Debug.Log("OnOpponentTookWinnings()");
		
		menu.SetActive(false);
		// Show that the opponent took the win.
		if (UIMultiplayerController.Instance.CurrentRoundIndex < 3) {
			winningsMessage.ShowOpponentQuit();
		} else {
			winningsMessage.ShowOpponentWonFinal();	
		}
	}
	
	// callback when the local user presses the winnings message
	public void OnWinningsMessagePressed() {
		// Tapping the message always ends the flow by returning to the lobby.
		UIMultiplayerController.Instance.ForceReturnToLobby();
	}
}
