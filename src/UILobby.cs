/*
 * Lays out the multiplayer lobby for one of four challenge states. Open and SetMode store the
 * state and call Refresh. Refresh sets the background height, whether the opponent list is visible
 * and which parts of the challenge popup show. Refresh reads only the stored state, so calling it
 * again reapplies the same layout.
 */
using UnityEngine;


/*
 * Mutliplayer only
 * Lobby panel
 */
public class UILobby : MonoBehaviour
{
    State state;
    
    public UILobbyChallengePopup challengePopup;
    public Transform background;
    public GameObject opponentList;


    public void Open(State newMode) 
    {
        // The mode is applied before activation so the panel appears with the new layout already
        // set.
        SetMode(newMode);
        gameObject.SetActive(true);
    }

    public void SetMode(State newMode) 
    {
        state = newMode;
        Refresh();
    }

    public void Close() 
    {
        gameObject.SetActive(false);
    }
    
    public void Refresh() {
        switch(state) 
        {
            case State.noChallenge:
                ShrinkBackground();
                opponentList.SetActive(true);
                challengePopup.HideConnectingPopup();
                challengePopup.gameObject.SetActive(false);
                break;
            
            case State.receiveChallenge:
                // For an incoming challenge, both player panels are clear and the popup's buttons
                // are shown.
                EnlargeBackground();
                opponentList.SetActive(true);

                // use other players ready button
                challengePopup.ShowButtons();
                challengePopup.HideBothWaiting();
                challengePopup.HideConnectingPopup();
                challengePopup.gameObject.SetActive(true);

                break;

            case State.sentChallenge:
                EnlargeBackground();
                opponentList.SetActive(true);

                // change ready button to cancel button
                challengePopup.SetWaitingRight();
                challengePopup.HideButtons();
                challengePopup.HideConnectingPopup();
                challengePopup.gameObject.SetActive(true);

                break;

            case State.startingGame:
                EnlargeBackground();
                // The list is hidden, and only the connecting indicator remains in the challenge
                // popup.
                opponentList.SetActive(false);
                challengePopup.HideButtons();
                challengePopup.HideBothWaiting();
                challengePopup.ShowConnectingPopup();
                challengePopup.gameObject.SetActive(true);
                break;
        }
    }
    
    void ShrinkBackground() 
    {
        // Only the height changes: 770 when no challenge is shown, against 1415 in
        // EnlargeBackground to make room for the popup.
        background.localScale = new Vector3(2731f, 770f, 1f);
    }
    
    void EnlargeBackground() 
    {
        background.localScale = new Vector3(2731f, 1415f, 1f);
    }

    public enum State 
    {
        noChallenge = 0, 
        receiveChallenge = 1, 
        sentChallenge = 2, 
        startingGame = 3
    }
}
