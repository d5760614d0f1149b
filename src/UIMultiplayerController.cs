using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System;



[RequireComponent(typeof(PhotonView))]
public class UIMultiplayerController : Photon.MonoBehaviour, IOpponentButtonReceiver
{
    public enum MultiplayerState
    {
        Inactive = 0,
        Connecting = 1,
        Lobby = 2,
        WaitingForChallengeAccept = 3,
        ViewIncomingChallenge = 4,
        StartingNewGame = 5,
        PlayingGame = 6,
        PostRace = 7,
        AcceptingRematch = 8,
        ShuttingDown = 9,
    }

    public static UIMultiplayerController Instance { get; private set; }

    // Visual stuff:
    public UIController uiController;
    public UIMultiplayerRematchPanel rematchPanel;
    public UILobby lobbyMenu;
    public UILabel opponentsLabelMessage;
    public GameObject lobbyTemplate;
    public UIOpponentList opponentListParent;

    public float connectionTimeoutSeconds = 5f;
    public float joinRoomTimeoutSeconds = 5f;
    public float acceptChallengeTimeoutSeconds = 10f;
    public int maxDisplayedOpponents = 5;


    // Multiplayer State:
    private bool connectedToNetwork = false;
    private bool connectionTimedOut = false;

    private bool joinedRoom = false;
    private bool joinRoomTimedOut = false;

    private bool joinGameTimedOut = false;
    private bool joinedGame = false;
    private bool joinGameFailed = false;

    private bool leftRoom = false;

    private bool joinedLobby = false;

    private PlayerInfo localPlayerInfo = null;
    private MultiplayerOpponentInfo challengerInfo;

    private List<MultiplayerOpponentInfo> opponentList = null;

    public MultiplayerState state = MultiplayerState.Inactive;

    private string challengeRoomName;
    private float acceptChallengeTimeRemaining;

    public int localPlayerLane; // What lane the local player is in (left or right)
    private int remotePlayerLane; // What lane the remote player is in (left or right)
    public int CurrentRoundIndex { get; private set; } // iterates each time one of us presses "rematch" and the race resets (won't increment per climbs done in a race)

    private bool localRequestRematch;
    private bool remoteRequestRematch;
    private bool localUnableToFinish;

    /// <summary>
    /// Save state for restarting multiplayer on app pause
    /// </summary>
    private bool wasInMultiplayerBeforePause = false;




    void Awake()
    {
        Instance = this;
        wasInMultiplayerBeforePause = false;
    }



    public void multiplayer_backBTN()
    {
        Debug.Log("multiplayer_backBTN()");

        // Cancel multiplayer and return to main menu:
        ExitMultiplayer();
    }


    public void InitMultiplayer()
    {
        // Defaults:
        connectedToNetwork = false;
        connectionTimedOut = false;

        joinedRoom = false;
        joinRoomTimedOut = false;

        ChangeState(MultiplayerState.Connecting);

        // Visuals:
        uiController.HideAllMenus();

        UIController.hide(lobbyTemplate);
        rematchPanel.Hide();

        lobbyMenu.Open(UILobby.State.noChallenge);

        Manager.Instance.cams.activateMultiplayerMenuCamera();

        // Connection process:
        StartCoroutine("ConnectToPhotonNetwork");
    }

    public void ShutDownMultiplayer()
    {
        // Close all coroutines:
        StopCoroutine("ConnectToPhotonNetwork");
        StopCoroutine("ConnectionTimeout");
        StopCoroutine("JoinRoomTimeout");
        StopCoroutine("RefreshOpponentListRepeating");
        StopCoroutine("AcceptChallengeTimeout");
        StopCoroutine("ConnectNewGame");
        StopCoroutine("JoinGameTimeout");
        StopCoroutine("BeginRematch");
        StopCoroutine("AcceptRematchTimeout");

        ChangeState(MultiplayerState.ShuttingDown);

        // Disconnect from PUN:
        try
        {
            PhotonNetwork.Disconnect();
        }
        catch (Exception e) { Debug.LogWarning(e); }

        // Reset other stuff:
        ClearOpponentList();

        lobbyMenu.Close();
        rematchPanel.Hide();

        ChangeState(MultiplayerState.Inactive);
    }


    public void ClearOpponentList()
    {
        if (opponentList != null)
        {
            foreach (MultiplayerOpponentInfo opp in opponentList)
            {
                if (opp != null)
                {
                    // Remove UI panel if there is one:
                    opp.DestroyLobbyUiPanel();
                }
            }
            opponentList.Clear();
        }
    }



    #region Forcing Return
    // = Force actions: ========================================

    public void ExitMultiplayer()
    {
        Debug.Log("ExitMultiplayer()");

        // Force shutdown all multiplayer stuff:
        ShutDownMultiplayer();
        // Return to main menu:
        Manager.Instance.SetupMenuScene();
        uiController.openMainMenu();
    }


    public void ForceReturnToLobby()
    {
        Debug.Log("ForceReturnToLobby()");

        StopAllCoroutines();
        StartCoroutine("ReturnToLobby");
    }


    private IEnumerator ReturnToLobby()
    {
        yield return StartCoroutine(UIController.Instance.FadeOutToLoading());

        ShutDownMultiplayer();
        yield return new WaitForSeconds(0.5f);

        // Return to main menu then back to lobby:
        Manager.Instance.SetupMenuScene();
        InitMultiplayer();
        yield return StartCoroutine(UIController.Instance.FadeIn());
    }


    public void ForceResetLobby()
    {
        Debug.Log("ForceResetLobby()");
        StopAllCoroutines();
        StartCoroutine("ResetLobby");
    }


    IEnumerator ResetLobby()
    {
        UIController.Instance.blockInput.SetActive(true);

        ShutDownMultiplayer();
        yield return new WaitForSeconds(0.5f);

        InitMultiplayer();
        UIController.Instance.blockInput.SetActive(false);
    }
    #endregion






    #region App Pausing
    private void OnApplicationPause(bool pause)
    {
        if (pause == true)
        {
            if (state != MultiplayerState.Inactive)
            {
                ShutDownMultiplayer();
                wasInMultiplayerBeforePause = true;
            }
            else
            {
                wasInMultiplayerBeforePause = false;
            }
        }
        else
        {
            if (wasInMultiplayerBeforePause)
            {
                StartCoroutine("ReturnToLobby");
                wasInMultiplayerBeforePause = false;
            }
        }
    }
    #endregion






    #region State Machine:
    private void ChangeState(MultiplayerState newState)
    {
        if (state == newState)
            return; // do nothing

        // === Perform exit actions: ===
        switch (state)
        {
            case MultiplayerState.Lobby:
                {
                    StopCoroutine("RefreshOpponentListRepeating");
                    OnLocalBusy(true);
                }
                break;

            case MultiplayerState.WaitingForChallengeAccept:
                {
                    opponentListParent.UnHighlightAll();                    
                }
                break;

            case MultiplayerState.ViewIncomingChallenge:
                {
                    StopCoroutine("AcceptChallengeTimeout");
                }
                break;

            case MultiplayerState.StartingNewGame:
                break;

            case MultiplayerState.PostRace:
                break;

        }


        // Change state:
        state = newState;



        // === Perform entry actions: ===
        switch (newState)
        {
            case MultiplayerState.Connecting:
                {
                    opponentListParent.UnHighlightAll();

                    opponentsLabelMessage.text = "CONNECTING...";

                    StopCoroutine("AcceptChallengeTimeout");
                }
                break;

            case MultiplayerState.Lobby:
                {
                    OnLocalBusy(false);
                    rematchPanel.Hide();
                    lobbyMenu.SetMode(UILobby.State.noChallenge);
                    opponentListParent.UnHighlightAll();
                    StartCoroutine("RefreshOpponentListRepeating");
                }
                break;

            case MultiplayerState.WaitingForChallengeAccept:
                {
                    // Clear "players" label text:
                    opponentsLabelMessage.text = string.Empty;
                    lobbyMenu.SetMode(UILobby.State.sentChallenge);
                }
                break;

            case MultiplayerState.ViewIncomingChallenge:
                {
                    // Clear "players" label text:
                    opponentsLabelMessage.text = string.Empty;
                    lobbyMenu.SetMode(UILobby.State.receiveChallenge);
                }
                break;

            case MultiplayerState.StartingNewGame:
                {
                    // Clear "players" label text:
                    opponentsLabelMessage.text = string.Empty;
                    StopCoroutine("AcceptChallengeTimeout");
                    lobbyMenu.SetMode(UILobby.State.startingGame);
                }
                break;

        }

    }


    private void OnLocalBusy(bool busyState)
    {
        photonView.RPC("OnRemoteButtonActive", PhotonTargets.Others, PhotonNetwork.player.ID, !busyState);

        ExitGames.Client.Photon.Hashtable cp = new ExitGames.Client.Photon.Hashtable();
        cp.Add("BUSY", busyState.ToString().ToUpper());

        PhotonNetwork.SetPlayerCustomProperties(cp);
    }
    #endregion



    public IEnumerator ConnectToPhotonNetwork()
    {
        connectedToNetwork = false;

        localPlayerInfo = Manager.Instance.GetLocalPlayerProperties();        

        ClearOpponentList();

        PhotonNetwork.autoJoinLobby = false;
        PhotonNetwork.playerName = localPlayerInfo.name;

        UpdateLocalPlayerProperties();

        PhotonNetwork.ConnectUsingSettings("1.2.2");
        StartCoroutine("ConnectionTimeout");
        while (!connectedToNetwork)
        {
            if (connectionTimedOut)
            {
                yield break; // will stop waiting for connection            
            }
            yield return null;
        }

        // ...after connecting to network, join lobby room:
        StartCoroutine("JoinRoomTimeout");

        joinedRoom = false;
        PhotonNetwork.JoinOrCreateRoom("Lobby001", new RoomOptions(), TypedLobby.Default);
        while (!joinedRoom)
        {
            if (joinRoomTimedOut)
            {
                yield break; // will stop waiting for room
            }
            yield return null;
        }
        StopCoroutine("JoinRoomTimeout");
        ChangeState(MultiplayerState.Lobby);
    }


    public void UpdateLocalPlayerProperties()
    {
        // Create all properties and serialize them:        
        localPlayerInfo = Manager.Instance.GetLocalPlayerProperties();
        PhotonNetwork.SetPlayerCustomProperties(localPlayerInfo.GetHashTable());
    }


    public IEnumerator ConnectionTimeout()
    {
        connectionTimedOut = false;
        yield return new WaitForSeconds(connectionTimeoutSeconds);
        if (!connectedToNetwork)
        {
            Debug.Log("Multiplayer connection timed out!");
            connectionTimedOut = true;
            ForceResetLobby();
        }
    }

    public IEnumerator JoinRoomTimeout()
    {
        joinRoomTimedOut = false;
        yield return new WaitForSeconds(joinRoomTimeoutSeconds);
        if (!joinedRoom)
        {
            Debug.Log("Multiplayer join room timed out!");
            joinRoomTimedOut = true;
            ForceResetLobby();
        }
    }



    #region Lobby Things
    /// <summary>
    /// Repeat the opponent list refresh relatively often as there seem to be issues with callbacks not firing
    /// </summary>
    /// <returns></returns>
    public IEnumerator RefreshOpponentListRepeating()
    {
        UpdateOpponentList();

        yield return new WaitForSeconds(3f);
        if (PhotonNetwork.inRoom && state == MultiplayerState.Lobby)
        {
            StartCoroutine("RefreshOpponentListRepeating");
        }
    }


    public void OnConnectedToMaster()
    {
        connectedToNetwork = true;
    }

    public void OnJoinedLobby()
    {
        joinedLobby = true;
    }

    public void OnJoinedRoom()
    {
        joinedRoom = true;
        
        // also set this flag, which is used when waiting to join a game room:
        joinedGame = true;
    }


    public void OnPhotonJoinRoomFailed(object[] codeAndMsg)
    {
        // Most likely the room didn't exist yet, flag so we can attempt to join it again:
        joinGameFailed = true;
    }

    public void OnLeftRoom()
    {
        leftRoom = true;
    }


    public void OnPhotonPlayerConnected(PhotonPlayer newPlayer)
    {
        UpdateOpponentList(); // add new player to list
    }

    public void OnPhotonPlayerDisconnected(PhotonPlayer otherPlayer)
    {
        UpdateOpponentList();

        if(state == MultiplayerState.PlayingGame)
        {
            // This is a disconnection midgame!
            if (!MultiplayerRaceController.Instance.BothStaged())
            {
                // The remote player is no longer connected to the room, disable local input and force return to lobby:
                ForceReturnToLobby();
                UIMultiplayerHUDMessage.Instance.ShowMessage("Opponent disconnected!", 3f);
            }
            else
            {
                // Assume opponent is in post-race results but disconnected first:
                OnRemotePlayerDisqualified();
            }
        }
        else if(state == MultiplayerState.PostRace)
        {
        }


        // Either way, update the rematch panel to indicate opponent left:
        rematchPanel.RefreshUI();
    }



    /// <summary>
    /// Verify master list of opponents is accurate to photon room's player bundle
    /// </summary>
    public void UpdateOpponentList()
    {
        if(!PhotonNetwork.inRoom)
        {
            return;
        }

        PhotonPlayer[] photonPlayers = PhotonNetwork.otherPlayers;

        if (opponentList == null)
        {
            opponentList = new List<MultiplayerOpponentInfo>();
        }

        bool listDirty = false;

        // Remove opponents that are no longer in the room:
        List<MultiplayerOpponentInfo> opponentsToRemove = new List<MultiplayerOpponentInfo>();

        foreach (MultiplayerOpponentInfo opp in opponentList)
        {
            bool oppStillExists = false;

            foreach(PhotonPlayer photonOpp in photonPlayers)
            {
                if(photonOpp.name == opp.networkName && photonOpp.ID == opp.networkId)
                {
                    oppStillExists = true;
                    break;
                }
            }

            // If opponent no longer exists, remove it:
            if(!oppStillExists)
            {
                // Remove any UI, mark outside of the loop for removal and set dirty flag:
                opp.DestroyLobbyUiPanel();
                opponentsToRemove.Add(opp);                
                listDirty = true;
            }
        }

        opponentList.RemoveAll(o => opponentsToRemove.Contains(o));



        // Add opponents in bundle that aren't already set up:
        foreach (PhotonPlayer photonOpponent in photonPlayers)
        {           
            MultiplayerOpponentInfo lookup = opponentList.Find(o => o.networkName == photonOpponent.name && o.networkId == photonOpponent.ID);

            if (lookup == null)
            {
                // Didn't find a matching opponent, create and add:
                MultiplayerOpponentInfo newOpponent = new MultiplayerOpponentInfo(photonOpponent, photonOpponent.customProperties) { networkId = photonOpponent.ID, networkName = photonOpponent.name };
                opponentList.Add(newOpponent);
                listDirty = true;
            }
            else
            {
                // Do nothing, opponent is already in list (even if their status has changed).
            }
        }



        if (listDirty == true)
        {
            // list changed, re-arrange lobby UIs on screen:
            float nextPlayerX = 0;
            for(int i=0;i< opponentList.Count;i++)
            {
                MultiplayerOpponentInfo opp = opponentList[i];

                if (i >= maxDisplayedOpponents)
                {
                    // Exceeded max number of displayed opponentsUi, destroy any lobby UI:
                    opp.DestroyLobbyUiPanel();
                    continue;
                }


                if (opp.lobbyUiPanel == null)
                {
                    // Instantiate lobby UI panel:
                    opp.GenerateLobbyUiPanel(opponentListParent.transform, lobbyTemplate, this, Manager.Instance, uiController);
                }

                // Update UI based on player's custom properties:
                ExitGames.Client.Photon.Hashtable cp = opp.photonPlayer.customProperties;

                Debug.Log(opp.photonPlayer.name + "'s button generated. Busy-prop = " + cp["BUSY"]);

                if (cp.ContainsKey("BUSY"))
                {
                    string busyStatus = cp["BUSY"].ToString().ToUpper();
                    if(busyStatus == "TRUE")
                    {
                        opp.lobbyUiPanel.RequestChangeState(false);
                    }
                }

                // Arrange position:
                Vector3 newPos = opp.lobbyUiPanel.transform.localPosition;
                newPos.x = nextPlayerX;
                opp.lobbyUiPanel.transform.localPosition = newPos;
                nextPlayerX += 350f;
            }
        }

        if(state == MultiplayerState.Lobby)
        {
            if (opponentList.Count == 0)
            {
                opponentsLabelMessage.text = "WAITING FOR PLAYERS...";
            }
            else
            {
                opponentsLabelMessage.text = "TAP TO CHALLENGE";
            }
        }
        else
        {
            opponentsLabelMessage.text = string.Empty;
        }
    }
    #endregion


    #region Player Interaction
    public void OnOpponentButtonPressed(MultiplayerOpponentInfo sender)
    {
        if(state != MultiplayerState.Lobby)
        {
            return;
        }

        lobbyMenu.challengePopup.SetHeadingText(string.Empty);
        ChangeState(MultiplayerState.WaitingForChallengeAccept);

        lobbyMenu.challengePopup.SetCountdown(acceptChallengeTimeoutSeconds);

        lobbyMenu.challengePopup.Populate(localPlayerInfo, sender);

        // Find opponent in list and highlight their button:
        int opponentIndex = opponentList.IndexOf(opponentList.Find(o => o.photonPlayer.ID == sender.photonPlayer.ID));
        Vector3 oppPos = opponentList[opponentIndex].lobbyUiPanel.transform.localPosition;
        opponentListParent.HighlightOpponent(oppPos);
        


        // Sending challenge, generate a room name:
        challengeRoomName = System.Guid.NewGuid().ToString();

        // Notify opponent:
        photonView.RPC("OnRemoteChallengeReceived", sender.photonPlayer, PhotonNetwork.player.ID, challengeRoomName);
    }

    /// <summary>
    /// Fired when the local player hits the "accept" button when a challenge is incoming
    /// </summary>
    public void IncomingChallengeAcceptButton()
    {
        StopCoroutine("AcceptChallengeTimeout");
        photonView.RPC("OnRemoteChallengeAccepted", challengerInfo.photonPlayer, PhotonNetwork.player.ID);
        StartCoroutine("ConnectNewGame", true);
    }


    /// <summary>
    /// Fired when the local player hits the "reject" button when a challenge is incoming
    /// </summary>
    public void IncomingChallengeRejectButton()
    {
        StopCoroutine("AcceptChallengeTimeout");
        photonView.RPC("OnRemoteChallengeRejected", challengerInfo.photonPlayer, PhotonNetwork.player.ID);
        ChangeState(MultiplayerState.Lobby);
    }


    /// <summary>
    /// RPC called when remote player is challenging local player
    /// </summary>
    /// <param name="challengerID"></param>
    /// <param name="roomName"></param>
    [RPC]
    public void OnRemoteChallengeReceived(int challengerID, string roomName)
    {

        // Find challenger:
        MultiplayerOpponentInfo challenger = opponentList.Find(o => o.networkId == challengerID);
        if (challenger == null)
        {
            Debug.Log("Remote challenge received but challenger " + challengerID + " not found!");
            return;
        }


        // Handle case where local player is busy:
        if (state != MultiplayerState.Lobby)
        {
            Debug.Log("Auto Rejecting... Remote challenge received but this player not in lobby state!");
            photonView.RPC("OnRemoteChallengeRejected", challenger.photonPlayer, PhotonNetwork.player.ID);
            return;
        }


        // Successful challenge!
        challengerInfo = challenger;

        // Wait to join the room until one of the players confirms; save this for when we join:
        challengeRoomName = roomName;

        ChangeState(MultiplayerState.ViewIncomingChallenge);


        lobbyMenu.challengePopup.Populate(localPlayerInfo, challengerInfo);

        StartCoroutine("AcceptChallengeTimeout");
    }
   



    /// <summary>
    /// RPC fired when an opponent is newly busy or no longer busy in multiplayer
    /// </summary>
    /// <param name="playerId"></param>
    /// <param name="active"></param>
    [RPC]
    public void OnRemoteButtonActive(int playerId, bool active)
    {
        if (opponentList == null || opponentList.Count == 0)
        {
            // Ignore message, we probably just reconnected because the original was disrupted...
            Debug.Log("RPC OnRemoteButtonActive() ignored becuase opponentList is empty or null!");
            return;
        }

        // Find opponent:
        MultiplayerOpponentInfo opp = opponentList.Find(o => o.networkId == playerId);

        if (opp != null && opp.lobbyUiPanel != null)
        {
            opp.lobbyUiPanel.RequestChangeState(active);
        }
    }



    /// <summary>
    /// RPC fired when challenging opponent rejects this player
    /// </summary>
    /// <param name="playerId"></param>
    [RPC]
    public void OnRemoteChallengeRejected(int playerId)
    {
        if (state == MultiplayerState.WaitingForChallengeAccept)
        {
            Debug.Log("Challenger rejected challenge");
            ChangeState(MultiplayerState.Lobby);


            // Find opponent and disable their button:
            MultiplayerOpponentInfo opp = opponentList.Find(o => o.networkId == playerId);
            if (opp != null)
            {
                opp.lobbyUiPanel.DisableForOneMin();
            }
        }
    }


    /// <summary>
    /// RPC fired when challenging opponent accepts this player
    /// </summary>
    /// <param name="senderID"></param>
    [RPC]
    public void OnRemoteChallengeAccepted(int senderID)
    {
        if (state == MultiplayerState.WaitingForChallengeAccept)
        {
            Debug.Log("Challenger accepted challenge!");


            // Join room and start playing:
            StartCoroutine("ConnectNewGame", false);

        }
    }


    #endregion


    #region Challenge Response Countdown
    public IEnumerator AcceptChallengeTimeout()
    {
        // Fire on loop, counting down while it's incoming:
        acceptChallengeTimeRemaining = acceptChallengeTimeoutSeconds;

        while (acceptChallengeTimeRemaining > 0f)
        {
            acceptChallengeTimeRemaining -= 1;
            yield return new WaitForSeconds(1f);
        }

        // Hit zero, auto-reject:
        if (state == MultiplayerState.ViewIncomingChallenge)
        {
            IncomingChallengeRejectButton();
        }
    }
    #endregion


    #region In-Game Sync Calls
    public void SendRemoteMessage(string message)
    {
        if (photonView != null)
        {
            photonView.RPC("OnRemoteMessageReceived", challengerInfo.photonPlayer, message);
        }
    }


    // This RPC: All-purpose in-game messaging for things like "get ready"...
    [RPC]
    public void OnRemoteMessageReceived(string message)
    {
        MultiplayerRaceController.Instance.OnRemoteMessageReceived(message);
    }


    public void SendRaceStartTime(double startTime)
    {
        if (PhotonNetwork.isMasterClient && photonView != null)
        {            
            photonView.RPC("OnRaceStartTimeReceived", challengerInfo.photonPlayer, startTime);
        }
    }


    // This RPC: Set the start time for the race (using the master client's clock):
    [RPC]
    public void OnRaceStartTimeReceived(double startTime)
    {
        MultiplayerRaceController.Instance.SetRaceStartTime(startTime);
    }


    public void SendPlayerReactionTime(float reactionTime)
    {
        if (photonView != null)
        {
            photonView.RPC("OnPlayerReactionTimeReceived", challengerInfo.photonPlayer, reactionTime);
        }
    }


    // RPC: Called when remote player reaction time is set:
    [RPC]
    public void OnPlayerReactionTimeReceived(float reactionTime)
    {
        MultiplayerRaceController.Instance.SetOpponentReactionTime(reactionTime);
    }


    public void OnLocalPlayerCrossedFinishLine(PlayerRaceResults result)
    {
        if (photonView != null)
        {
            photonView.RPC("OnResultsReceived",
                challengerInfo.photonPlayer,
                result.result.ToString(),
                result.totalTime,
                result.elapsedTime,
                result.reactionTime,
                result.speed,
                result.timeAtBegin,
                result.timeAtFinish);
        }
    }


    public void OnLocalPlayerUnableToFinish()
    {
        if(photonView != null && !localUnableToFinish)
        {
            photonView.RPC("OnRemotePlayerUnableToFinish", challengerInfo.photonPlayer);
            localUnableToFinish = true;
        }
    }


    // This RPC: Called when the remote player is unable to finish the race:
    [RPC]
    public void OnRemotePlayerUnableToFinish()
    {
        OnRemotePlayerDisqualified();
    }

    public void OnRemotePlayerDisqualified()
    {
        OnResultsReceived(PlayerRaceResults.Result.Disqualified.ToString(), 999.9f, 999.9f, 999.9f, 0f, 0f, 0f);
    }


    public void OnRaceFinished()
    {
        // Increment master's local WIN counter, if player won...
        if (MultiplayerRaceController.Instance.LocalPlayerWonLastRound == true)
        {
            Manager.Instance.multiplayerWins++;
            Debug.Log("Local-player won! mulitplayer wins = " + Manager.Instance.multiplayerWins);
        }
        ChangeState(MultiplayerState.PostRace);
    }


    /// <summary>
    /// RPC: Remote results are sent through this RPC from the above function:
    /// </summary>
    /// <param name="result"></param>
    [RPC]
    public void OnResultsReceived(string result, float totalTime, float elapsedTime, float reactionTime, float speed, float timeAtBegin, float timeAtFinish)
    {
        PlayerRaceResults newResult = new PlayerRaceResults {
            result = (PlayerRaceResults.Result)Enum.Parse(typeof(PlayerRaceResults.Result), result, true),
            totalTime = totalTime,
            elapsedTime = elapsedTime,
            reactionTime = reactionTime,
            speed = speed,
            timeAtBegin = timeAtBegin,
            timeAtFinish = timeAtFinish
        };

        MultiplayerRaceController.Instance.OnOpponentResultsReceived(newResult);
    }


    #endregion



    #region Connecting fresh multiplayer game
    IEnumerator ConnectNewGame(bool create)
    {
        Debug.Log("Starting new game! Room name = " + challengeRoomName);

		ChangeState(MultiplayerState.StartingNewGame);
		
        PhotonNetwork.LeaveRoom();
        leftRoom = false;
		connectedToNetwork = false;
        // Wait to leave room, then re-connect:
		while(leftRoom == false || connectedToNetwork == false)
        {
            yield return null;
        }


        // Clear the opponent list, so they get a fresh set to use after logging back into lobby:
        ClearOpponentList();



        // Actions:
        if (create == true)
        {
            PhotonNetwork.CreateRoom(challengeRoomName, new RoomOptions() { isOpen = true, isVisible = false, maxPlayers = 2 }, TypedLobby.Default);
        }
        else
        {
            // Join game will be flagged as failed until the room is successfully created, which is later than
            // other player might join, so this will force it to keep trying until other player creates room:
            joinedGame = false;
            joinGameFailed = true;
            StartCoroutine("JoinGameTimeout");
            while (joinedGame == false)
            {
                if(joinGameFailed)
                {
                    if (PhotonNetwork.JoinRoom(challengeRoomName))
                    {
                        joinGameFailed = false;
                    }
                    else
                    {
                        joinGameFailed = true;
                    }
                }

                if(joinGameTimedOut)
                {
                    ForceReturnToLobby();
                    yield break;
                }

                yield return new WaitForSeconds(0.25f);
            }
            StopCoroutine("JoinGameTimeout");

            Debug.Log("Successfully joined game!");
        }

        


        // Re-populate opponent list; it might not be ready yet so repeat until it's populated:
        float waited = 0f;
        float refreshTime = 0.25f;
        while (opponentList.Count == 0)
        {
            UpdateOpponentList();
            waited += refreshTime;

            if(waited > connectionTimeoutSeconds)
            {
                Debug.LogWarning("Opponent connect time out exceeded!");
                ForceReturnToLobby();
                yield break;
            }
        
            yield return new WaitForSeconds(refreshTime);
        }



        // Store challenger so we know who we're playing against:
        challengerInfo = opponentList[0];
        CurrentRoundIndex = 0;

        StartGame();
    }



    public IEnumerator JoinGameTimeout()
    {
        joinGameTimedOut = false;
        yield return new WaitForSeconds(joinRoomTimeoutSeconds);
        if (!joinedGame)
        {
            Debug.LogWarning("Multiplayer join game timed out!");
            joinGameTimedOut = true;
            // Boot out of the room:
            ForceReturnToLobby();
        }
    }
    #endregion


    #region Rematch Stuff
    /// <summary>
    /// RPC: Other player wants to rematch
    /// </summary>
    [RPC]
    public void OnRemoteRequestRematch()
    {
        if(state == MultiplayerState.PostRace)
        {
            StartCoroutine("AcceptRematchTimeout");
            remoteRequestRematch = true;
            rematchPanel.RefreshUI();
            CheckForRematch();
        }
    }


    /// <summary>
    /// RPC: Sent when both players are ready to rematch
    /// </summary>
    [RPC]
    public void OnAcceptRematch()
    {
        // Both players ready, restart game:
        if (state == MultiplayerState.PostRace)
        {
            StartCoroutine("BeginRematch");
            photonView.RPC("OnAcceptRematch", challengerInfo.photonPlayer);
        }
    }


    public IEnumerator AcceptRematchTimeout()
    {
        float timeout = 10f;
        while (timeout > 0)
        {
            if(timeout < 6f)
            {
                rematchPanel.ShowAutoStartTimeout(Mathf.RoundToInt(timeout));
            }
            timeout--;
            yield return new WaitForSeconds(1f);
        }
        // Expired! User didn't accept rematch in time:
        if (state == MultiplayerState.PostRace)
        {
            LocalRequestRematch();
        }
    }


    public IEnumerator BeginRematch()
    {
        // the rematch is agreed: no auto-request from a timeout started by the remote request
        StopCoroutine("AcceptRematchTimeout");
        ChangeState(MultiplayerState.AcceptingRematch);


        // Re-randomize roles on restart:
        UpdateLocalPlayerProperties();

        CurrentRoundIndex += 1;

        yield return new WaitForSeconds(1.2f); // slight delay before reset, so players see winner and the pop-up animaton can play out before the camera rezooms on track:

        Manager.Instance.cams.Reset();
        StartGame();
    }


    public void LocalRequestRematch()
    {
        StopCoroutine("AcceptRematchTimeout");

        if (state == MultiplayerState.PostRace)
        {
            localRequestRematch = true;
            rematchPanel.RefreshUI();
      
            // Notify other player:
            if (PhotonNetwork.connected && photonView != null)
            {
                photonView.RPC("OnRemoteRequestRematch", challengerInfo.photonPlayer);
            }

            CheckForRematch();
        }
    } 


    public void LocalTookWinnings()
    {
        Debug.Log("LocalTookWinnings()");
        if (state == MultiplayerState.PostRace)
        {
            if (PhotonNetwork.connected && photonView != null)
            {
                photonView.RPC("OnRemoteTookWinnings", challengerInfo.photonPlayer);
            }
        }
    }

    [RPC]
    public void OnRemoteTookWinnings()
    {
        Debug.Log("OnRemoteTookWinnings()");
        if (state == MultiplayerState.PostRace)
        {
            // Let the rematch UI respond properly:
            rematchPanel.RefreshUI();
            rematchPanel.OnOpponentTookWinnings();
        }
    }


    private void CheckForRematch()
    {
        // If both players have pressed this button, tell the other client to restart game:
        if (localRequestRematch == true && remoteRequestRematch == true)
        {
            if (PhotonNetwork.connected && photonView != null)
            {
                photonView.RPC("OnAcceptRematch", challengerInfo.photonPlayer);
            }
        }
    }


    public bool GetRequestRematch(int lane)
    {
        if (lane == localPlayerLane)
            return localRequestRematch;
        else if (lane == remotePlayerLane)
            return remoteRequestRematch;

        return false;
    }

    public bool GetLocalRequestRematch()
    {
        return localRequestRematch;
    }

    public bool GetRemoteRequestRematch()
    {
        return remoteRequestRematch;
    }
    #endregion


    public bool IsOtherPlayerStillConnected()
    {
        return PhotonNetwork.otherPlayers.Length > 0;
    }

    private void StartGame()
    {
        ChangeState(MultiplayerState.PlayingGame);


        if (PhotonNetwork.otherPlayers.Length == 0 || PhotonNetwork.otherPlayers[0] == null)
        {
            Debug.Log("Aborting race becuase there is no opponent!");
            StartCoroutine("ReturnToLobby");
        }
        else
        {

            // Store the challenger:
            PhotonPlayer challenger = PhotonNetwork.otherPlayers[0];
            challengerInfo = new MultiplayerOpponentInfo(challenger, challenger.customProperties) { networkId = challenger.ID, networkName = challenger.name };

            // Have to re-set these for rematches:
            int localId = PhotonNetwork.player.ID;
            int remoteId = challengerInfo.networkId;
            // Assign lanes by player id order:
            localPlayerLane = (localId < remoteId ? 0 : 1);
            remotePlayerLane = (localId < remoteId ? 1 : 0);

            localRequestRematch = false;
            remoteRequestRematch = false;

            localUnableToFinish = false;
            
            // Start multiplayer race:
            StartCoroutine(uiController.BeginMultiplayerRace(localPlayerInfo, challengerInfo, localPlayerLane, remotePlayerLane));
        }
    }
}
