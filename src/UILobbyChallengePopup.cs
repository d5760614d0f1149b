/*
 * Drives the lobby's challenge popup: a heading, a left panel for the local player and a right
 * panel for the opponent as filled by Populate, a connecting indicator and a button row. The
 * waiting methods choose which side is blacked out.
 */
using UnityEngine;

public class UILobbyChallengePopup : MonoBehaviour
{
    public UILabel headingLabel;
    public UIPlayerInfoPanel leftPanel;
    public UIPlayerInfoPanel rightPanel;
    
    public GameObject connectingPopup;
    public GameObject buttons;


    public void SetHeadingText(string text) 
    {
        headingLabel.text = text;
    }

    public void ShowConnectingPopup() 
    {
        connectingPopup.SetActive(true);
    }

    public void HideConnectingPopup() 
    {
        connectingPopup.SetActive(false);
    }

    public void ShowButtons() 
    {
        buttons.SetActive(true);
    }

    public void HideButtons() 
    {
        buttons.SetActive(false);
    }

    public void SetWaitingRight() 
    {
        leftPanel.HideWaitingBlackout();
        // Blacks out the opponent's side while the local player's panel stays clear.
        rightPanel.ShowWaitingBlackout();
    }

    public void SetWaitingLeft() 
    {
        leftPanel.ShowWaitingBlackout();
        rightPanel.HideWaitingBlackout();
    }

    public void HideBothWaiting() 
    {
        leftPanel.HideWaitingBlackout();
        rightPanel.HideWaitingBlackout();
    }
    
    public void SetCountdown(float timeoutSeconds) {
        // Unity cannot start a coroutine on an inactive GameObject, so an inactive panel gets no
        // countdown; a second call starts another countdown alongside the first.
        if (leftPanel.gameObject.activeInHierarchy)
            leftPanel.StartCoroutine("WaitingCountdown", timeoutSeconds);
        
        if (rightPanel.gameObject.activeInHierarchy)
            rightPanel.StartCoroutine("WaitingCountdown", timeoutSeconds);
    }

    public void Populate(PlayerInfo localPlayer, PlayerInfo opponent) 
    {
        leftPanel.GeneratePreRaceLabels(localPlayer);
        rightPanel.GeneratePreRaceLabels(opponent);
    }

}
