/*
 * Switches the race HUD between single-player and multiplayer layouts and runs the pause popup.
 * Both layout methods unpause first, which resets Time.timeScale to 1. Pausing stops time only
 * while the multiplayer controller is inactive; otherwise the popup only asks whether to leave. An
 * application pause opens the popup only in single-player mode.
 */
using UnityEngine;

public class UIHudController : MonoBehaviour
{
    public UIButton homeButton;
    public GameObject resetButton;
    public UIButton cameraButton;
    public GameObject garageButton;
    public GameObject blueprintButton;
    public GameObject careerStats;


    public GameObject pausedPopup;
    public UILabel pausePopupHeadingLabel;


    public bool showBluePrinting;

    
    public void Init() {
        pausedPopup.SetActive(false);
    }
    
    public void Hide() 
    {
        NGUITools.SetActive(gameObject, false);
    }

    public void ShowSinglePlayer() 
    {
        UnPauseGame();
        NGUITools.SetActive(gameObject, true);
        // NGUI buttons take touches through their collider, so toggling it enables the button
        // without hiding it; multiplayer turns it off until ShowAfterRacing.
        homeButton.collider.enabled = true;
        
        NGUITools.SetActive(this.resetButton, true);
        NGUITools.SetActive(this.garageButton, true);
        NGUITools.SetActive(this.blueprintButton, true);
        NGUITools.SetActive(careerStats, true);
        
        // Set true here and false by ShowMultiplayer, recording which layout was last shown.
        showBluePrinting = true;
    }

    public void ShowMultiplayer() 
    {
        UnPauseGame();
        NGUITools.SetActive(gameObject, true);
        homeButton.collider.enabled = false;
        
        NGUITools.SetActive(resetButton, false);
        NGUITools.SetActive(garageButton, false);
        NGUITools.SetActive(blueprintButton, false);
        NGUITools.SetActive(careerStats, true);
        
        showBluePrinting = false;
    }


    public void ShowAfterStaged() {
    }


    public void ShowAfterRacing() {
        homeButton.collider.enabled = true;
    }


    public void ShowPostRaceSinglePlayer() {
        homeButton.collider.enabled = true;

        // The reset and blueprint buttons keep whatever state the race began with.
        NGUITools.SetActive(garageButton, true);
        NGUITools.SetActive(careerStats, true);
    }

    
    public void ShowPostRaceMultiplayer() {
        homeButton.collider.enabled = true;
        
        NGUITools.SetActive(resetButton, false);
        NGUITools.SetActive(garageButton, false);
        NGUITools.SetActive(blueprintButton, false);
        NGUITools.SetActive(careerStats, true);
    }


    void OnApplicationPause(bool paused) {
        // In multiplayer an app pause neither opens the popup nor changes the time scale.
        if (paused && Manager.Instance.mode == GameMode.singleplayer) {
            PauseGame();
        }
    }

    void PauseGame() {
        if (UIMultiplayerController.Instance.state == UIMultiplayerController.MultiplayerState.Inactive) {
            pausePopupHeadingLabel.text = "PAUSED";
            // stop game
            Time.timeScale = 0;
        } else {
            // Time keeps running here, so a multiplayer match is not frozen while the popup asks
            // to leave.
            pausePopupHeadingLabel.text = "LEAVE?";
        }

        pausedPopup.SetActive(true);
    }
    
    void UnPauseGame() {
        pausedPopup.SetActive(false);
        Time.timeScale = 1;
    }

    public void OnPauseBtn() {
        PauseGame();
    }
    
    public void OnResumeBtn() {
        UnPauseGame();
    }
    
    public void OnExitBtn() {
        // Restores the time scale before leaving so the next screen does not start frozen.
        UnPauseGame();
        UIController.Instance.ExitRace();
    }
}
