/*
 * Fills one lane's stat labels and car and helmet sprites, either before a race or with its
 * results, and in the multiplayer lobby also acts as an opponent button. A click reaches Receiver
 * only in active mode, off cooldown, in the lobby and more than 10 frames after the last drag;
 * drags reset that count and go to the parent UIOpponentList. DisableForOneMin runs CooldownTimer,
 * which greys the button out and makes RequestChangeState ignore calls until it ends.
 */
using UnityEngine;
using System.Collections;

public class UIPlayerInfoPanel : MonoBehaviour
{	
	private enum Mode { active, greyedOut }
	private Mode mode;

	public IOpponentButtonReceiver Receiver { get; set; }
	public MultiplayerOpponentInfo Info { get; set; }
	public bool cooldown { get; set; } // cooldown is applied when opponents are selected.
	
	public UILabel[] labels;
	public TweenScale[] anims;
	
	public UISprite carSprite;
	public UISprite helmetSprite;
	
	public GameObject waitingBlackout; // waiting for opponent to accept race.
	public UILabel waitingCountdownLabel;
	
	public GameObject greyoutTexture;
	
	/// <summary>
	/// Counted up each LateUpdate and reset by OnDrag, so it keeps a click that ends a drag from
	/// selecting an opponent.
	/// </summary>
	private int framesSinceDrag;
	
	private void Awake()
	{
		if (greyoutTexture != null) {
			greyoutTexture.SetActive (false);
		}
	}
	
	void LateUpdate()
	{
		framesSinceDrag++;
	}
	
	public void ShowWaitingBlackout() {
		if (waitingBlackout != null) {
			waitingBlackout.SetActive (true);
		}
	}
	
	public void HideWaitingBlackout() {
		if (waitingBlackout != null) {
			// Stops a countdown started by name on this component before hiding the blackout.
			StopCoroutine ("WaitingCountdown");
			waitingBlackout.SetActive (false);
		}
	}
	
	public IEnumerator WaitingCountdown(float timeout) {
		// With timeout 5 the label shows 4, 3, 2, 1 a second apart and is then cleared; 1 or less
		// clears it at once.
		while (timeout > 1.0f) {
			timeout--;
			if (waitingCountdownLabel != null) {
				waitingCountdownLabel.text = Mathf.RoundToInt(timeout).ToString();
			}
			
			yield return new WaitForSeconds(1);
		}
		
		if (waitingCountdownLabel != null) {
			waitingCountdownLabel.text = string.Empty;
		}
		
		yield break;
	}
	
	public void GeneratePreRaceLabels(PlayerInfo playerInfo) {
		// Clamped to 0..100 and padded to two digits, e.g. 7.4 shows "07%" and 100 shows "100%".
		float winsPercent = Mathf.Clamp(playerInfo.winsPercentage, 0.0f, 100.0f);
		
		string[] labelText = new string[] {
			playerInfo.name, // name
			playerInfo.bestET.ToString("0.000"), // ET
			playerInfo.bestSpeed.ToString("0.000"), // MPH
			playerInfo.numWins.ToString(), // Wins
			"[ffffff]" + winsPercent.ToString("00") + "%", // Wins %
		};
		
		// labelText has five entries, so labels must not be longer than five or indexing throws.
		for (int i = 0; i < labels.Length; ++i) {
			// Update
			if (labels[i] != null) {
				labels[i].text = labelText[i];
				
				// Disable Anims
				if (i < anims.Length && anims[i] != null) {
					// Animations are switched off for pre-race stats; only SetupResultsAnims turns
					// them back on.
					anims[i].enabled = false;
				}
			}
		}
		
		// Update Sprites
		SetSprites(playerInfo);
	}
	
	public void GenerateResultsLabels(PlayerInfo playerInfo, PlayerRaceResults results) {
		float totalTime = results.totalTime;
			
		// Totals outside 0 to below 101 show as 0.000, e.g. -1 or 150.
		if (totalTime < 0.0f || totalTime >= 101.0f) {
			totalTime = 0.0f;
		}
		
		string[] labelText = new string[] { 
			playerInfo.name, // Name
			results.reactionTime.ToString("0.000"), // RT
			results.elapsedTime.ToString("0.000"), // ET
			results.speed.ToString("000.00"), // SPD
			totalTime.ToString("0.000"), // TOTAL TIME
			
		};
		
		if (results.result == PlayerRaceResults.Result.Disqualified) {
			// A disqualified lane shows red dashes for RT, ET and speed; the name and total time
			// remain.
			for (int i = 1; i <= 3; ++i) {
				labelText[i] = "[ff0000]" + "---";
			}
		}
		
		for (int i = 0; i < labels.Length; ++i) {
			// Update
			if (labels[i] != null) {
				labels[i].text = labelText[i];
				
				// Disable Anims
				if (i < anims.Length && anims[i] != null) {
					anims[i].enabled = false;
				}
			}
		}
		
		// Update Sprites
		SetSprites(playerInfo);
	}
	
	public void SetupResultsAnims(PlayerRaceResults results) {
		// Slot 0, the name, never animates; slots 1 to 4 pulse only for a new personal best. anims
		// must not exceed five entries.
		bool[] active = new bool[] {
			false,
			results.newBestRT,
			results.newBestET,
			results.newBestSPD,
			results.newBestTT
		};
		
		for (int i = 0; i < anims.Length; ++i) {
			// Disable Anims
			if (i < anims.Length && anims[i] != null) {
				anims[i].enabled = active[i];
			}
		}
	}
	
	private void SetSprites(PlayerInfo playerInfo) {
		if (carSprite != null) {
			string className = Manager.Instance.classes[playerInfo.selectedClassIndex].name;
			// E.g. class name "X" and car 3 give "thumb X 03".
			carSprite.spriteName = "thumb " + className + " 0" + playerInfo.selectedCarID;
		}
		
		if (helmetSprite != null) {
			UIController.Instance.SetHelmetSpriteFromIndex(playerInfo.helmetID, helmetSprite);
		}
	}
	
	private void OnClick() {
		bool inLobby = UIMultiplayerController.Instance.state == UIMultiplayerController.MultiplayerState.Lobby;
		// Every gate must pass; a failed click is dropped with no feedback.
		if (enabled && Receiver != null && Info != null && framesSinceDrag > 10 && !cooldown && inLobby &&
			mode == Mode.active) {
			Receiver.OnOpponentButtonPressed(Info);
		}
	}
	
	private void OnDrag(Vector2 delta) {
		if (enabled && Receiver != null && Info != null) {
	        framesSinceDrag = 0;
			// The parent must carry a UIOpponentList, or GetComponent returns null and this call
			// throws.
			transform.parent.GetComponent<UIOpponentList>().OnDrag(delta);
		}
	}
	
	public void DisableForOneMin() {
		if (Info != null) {
			Debug.Log(Info.networkName + "'s button disabled for 60sec");	
		}
		
		if (gameObject != null) {
			StartCoroutine("CooldownTimer", 60.0f);
		}
	}
	
	public void RequestChangeState(bool active) {
		// An active cooldown overrides outside requests, so the grey-out lasts until CooldownTimer
		// ends.
		if (!cooldown) {
			ChangeState (active);
		} else {
			Debug.Log ("RequestSetButtonState ignored because it is already on cooldown");
		}
	}
	
	private void ChangeState(bool active) {
		if (active) {
			mode = Mode.active;
			
			if (greyoutTexture != null) {
				greyoutTexture.SetActive(false);
			}
		}
		else {
			mode = Mode.greyedOut;
			
			if (greyoutTexture != null) {
				greyoutTexture.SetActive(true);
			}
		}
	}
	
	private IEnumerator CooldownTimer(float timeout) {
		// The flag is set before greying out so RequestChangeState calls made during the wait are
		// ignored; ChangeState is called directly here to pass that gate.
		cooldown = true;
		ChangeState(false);
		while (timeout > 1.0f) {
			timeout--;
			yield return new WaitForSeconds(1);
		}
		
		ChangeState(true);
		cooldown = false;
		yield break;
	}
}
