/*
 * Runs a two-player networked drag race on top of RaceController. CreateVehicles spawns both cars
 * with Photon views, works out each lane's handicap and starts the burnout timeout. Staging events
 * are mirrored to the peer as text messages, and once both lanes are staged a shared start time on
 * the Photon clock is set and sent. The Waiting checks then count the yellow lights down against
 * that time. The race is settled once the local player finishes or is disqualified and the
 * opponent's results arrive, in either order, and ShowPostRaceUiIfComplete then decides the winner
 * and opens the end-of-race UI.
 */
using UnityEngine;
using System.Collections.Generic;

public class MultiplayerRaceController : RaceController {
    /// <summary>
    /// Seconds between both lanes being staged and the shared start time.
    /// </summary>
    double delayBeforeRaceStart = 1.0;
    /// <summary>
    /// Seconds a player may stay unlaunched before disqualification; the finish limit below is
    /// replaced for each race in CreateVehicles.
    /// </summary>
    const float playerLaunchDisqualifyTime = 6.0f;
    float playerFinishDisqualifyTime = 17.0f;
    PlayerRaceResults opponentResults;

    /// <summary>
    /// Both flags must be true before results are compared: the local one is set by finishing or by
    /// disqualification, the remote one when the opponent's results arrive.
    /// </summary>
    bool localPlayerFinished;
    bool remotePlayerFinished;
    public bool LocalPlayerWonLastRound { get; private set; }
    /// <summary>
    /// Set in the constructor, so Instance returns the most recently built controller.
    /// </summary>
    static MultiplayerRaceController instance;
    /// <summary>
    /// Shared start time in PhotonNetwork.time seconds; each lane actually starts at this time plus
    /// its own handicap.
    /// </summary>
    double raceStartTime;
    double playerBurnoutStartTimeout;

    public MultiplayerRaceController(int localPlayerLane, int opponentLane, LightTreeController lightTree) : base(localPlayerLane, opponentLane, lightTree) {
        localPlayerFinished = false;
        remotePlayerFinished = false;
        opponentResults = null;
        instance = this;
    }

    public static MultiplayerRaceController Instance { get { return instance; } }

    public override void CreateVehicles(PlayerInfo localPlayerInfo, PlayerInfo challengerInfo) {
        GameObject localVehicle = Manager.Instance.spawnPlayerVehicle(localPlayerLane);
        VehicleInputLocal localInput = localVehicle.AddComponent<VehicleInputLocalSender>();
        PhotonView localView = localVehicle.AddComponent<PhotonView>();
        // The view ID comes from the lane number, so lanes 0 and 1 get IDs 10 and 11. The local
        // Photon player owns the view, and the view observes the local input sender.
        localView.viewID = 10 + localPlayerLane;
        localView.ownerId = PhotonNetwork.player.ID;
        localView.synchronization = ViewSynchronization.ReliableDeltaCompressed;
        localView.ObservedComponents = new List<Component>() { localInput };
        Manager.SetLayerRecursively(localVehicle, LayerMask.NameToLayer(playerLayer));

        GameObject opponentVehicle = Manager.Instance.SpawnRemoteOpponentVehicle(opponentLane, challengerInfo.selectedCarID, challengerInfo.selectedClassIndex);
        VehicleInputRemoteReceiver opponentInput = opponentVehicle.AddComponent<VehicleInputRemoteReceiver>();
        PhotonView opponentView = opponentVehicle.AddComponent<PhotonView>();
        opponentView.viewID = 10 + opponentLane;
        // The remote car's view is owned by the opponent's network ID and feeds into
        // VehicleInputRemoteReceiver.
        opponentView.ownerId = ((MultiplayerOpponentInfo)challengerInfo).networkId;
        opponentView.synchronization = ViewSynchronization.ReliableDeltaCompressed;
        opponentView.ObservedComponents = new List<Component>() { opponentInput };
        Manager.SetLayerRecursively(opponentVehicle, LayerMask.NameToLayer(opponentLayer));

        vehicles[localPlayerLane] = localVehicle;
        vehicles[opponentLane] = opponentVehicle;

        SetupCentrelineSensors();

        // Only the player with the quicker dial-in time gets a delay: with a local dial-in of 7.0
        // and a challenger's of 7.5, the local lane waits 0.5 s and the opponent lane waits 0.
        handicap[localPlayerLane] = Mathf.Max(challengerInfo.dialInTime - localPlayerInfo.dialInTime, 0);
        handicap[opponentLane] = Mathf.Max(localPlayerInfo.dialInTime - challengerInfo.dialInTime, 0);

        // The player has 9 seconds to start a burnout before it starts automatically. The finish
        // limit is the dial-in time plus 9, so a 7.0 dial-in allows 16 s.
        playerBurnoutStartTimeout = Time.time + 9f;
        playerFinishDisqualifyTime = localPlayerInfo.dialInTime + 9f;
        LocalPlayerWonLastRound = false;
    }

    public override void DestroyVehicles() {
        base.DestroyVehicles();
    }

    public override bool PlayerHasWaitForBurnoutTimedOut() {
        // Shows a countdown in the last 3 seconds. A remaining 2.3 s rounds up to 3; between 0 and
        // -1 the ceiling is 0, so the message drops the number. Returns true once the timeout has
        // passed.
        float remainingTime = (float)(playerBurnoutStartTimeout - Time.time);
        if(remainingTime < 3f) {
            int secondsRemaining = Mathf.CeilToInt(remainingTime);
            string remainingNumberStr = " " + secondsRemaining.ToString();
            if(secondsRemaining == 0) { remainingNumberStr = string.Empty; }

            UIMultiplayerHUDMessage.Instance.ShowMessage("Auto burnout in" + remainingNumberStr + "...", 0.5f);
        }

        return remainingTime < 0f;
    }
    public override void OnPlayerStartBurnout() {
        // Pushes the timeout far ahead so the auto-burnout countdown stops for the rest of the
        // race.
        playerBurnoutStartTimeout = Time.time + 9999.0f;
    }

    public override void OnPlayerPrestage() {
        // The peer's OnRemoteMessageReceived maps this string to its own OnOpponentPrestage.
        UIMultiplayerController.Instance.SendRemoteMessage("OnPlayerPrestage");
        base.OnPlayerPrestage();
    }

    public override void OnPlayerStage() {
        UIMultiplayerController.Instance.SendRemoteMessage("OnPlayerStage");
        base.OnPlayerStage();

        // Whichever staging event, local or remote, completes the pair sets and sends the start
        // time on the Photon clock that both clients share.
        if(BothStaged()) {
            SetRaceStartTime(PhotonNetwork.time + delayBeforeRaceStart);
        }
    }

    public override void OnPlayerFalseStart() {
        UIMultiplayerController.Instance.SendRemoteMessage("OnPlayerFalseStart");
        base.OnPlayerFalseStart();
    }

    public override void OnOpponentPrestage() {
        base.OnOpponentPrestage();
    }

    public override void OnOpponentStage() {
        base.OnOpponentStage();

        if(BothStaged()) {
            SetRaceStartTime(PhotonNetwork.time + delayBeforeRaceStart);
        }
    }

    public override void OnOpponentFalseStart() {
        base.OnOpponentFalseStart();
    }

    public override void OnPlayerShowFinalYellow() {
        // Final-yellow calls use light index 2, while the countdown in UpdateTripleYellows uses 0
        // and 1.
        lightTree.yellow(PlayerLightTreeIndex, 2);
    }

    public override void OnOpponentShowFinalYellow() {
        lightTree.yellow(OpponentLightTreeIndex, 2);
    }

    public override void OnPlayerCrossedFinishLine() {
        localPlayerFinished = true;
        int raceIndex = UIMultiplayerController.Instance.CurrentRoundIndex;
        PlayerRaceResults localPlayerResults = Manager.Instance.GetLocalPlayerResults(raceIndex, handicap[localPlayerLane]);
        // The finish is stamped with Time.time. The average dial-in time is updated with elapsed
        // plus reaction time only when the player was not disqualified.
        localPlayerResults.CalculateTimes(Time.time);
        UIMultiplayerController.Instance.OnLocalPlayerCrossedFinishLine(localPlayerResults);
        UIMultiplayerController.Instance.SendRemoteMessage("Opponent crossed finish line!");

        Manager.Instance.ET = localPlayerResults.elapsedTime;
        Manager.Instance.TT = localPlayerResults.totalTime;
        if(localPlayerResults.result != PlayerRaceResults.Result.Disqualified) {
            Manager.Instance.SetAverageDialInTimeForCurrentPlayer(localPlayerResults.elapsedTime + localPlayerResults.reactionTime);
        }

        Manager.Instance.StartCoroutine(Manager.Instance.playerCrossFinishlineMultiplayer(raceIndex, localPlayerResults));

        ShowPostRaceUiIfComplete();
    }

    public override void OnPlayerUnableToFinish() {
        if(!localPlayerFinished) {
            UIMultiplayerController.Instance.OnLocalPlayerUnableToFinish();
            // The guard makes repeated calls from the disqualify timers harmless: only the first
            // one marks the local player finished and sets the winner to -1.
            Manager.Instance.winner = -1;
            localPlayerFinished = true;
            ShowPostRaceUiIfComplete();
        }
    }

    public void OnOpponentResultsReceived(PlayerRaceResults results) {
        remotePlayerFinished = true;
        opponentResults = results;
        ShowPostRaceUiIfComplete();
    }

    void ShowPostRaceUiIfComplete() {
        if(localPlayerFinished && remotePlayerFinished) {
            int raceIndex = UIMultiplayerController.Instance.CurrentRoundIndex;
            PlayerRaceResults[] perLaneResults = new PlayerRaceResults[2];
            // Lane numbers index a two-slot array, so the lanes must be 0 and 1. The local results
            // are fetched again for this round instead of being passed in.
            perLaneResults[localPlayerLane] = Manager.Instance.GetLocalPlayerResults(raceIndex, handicap[localPlayerLane]);
            perLaneResults[opponentLane] = opponentResults;

            DetermineRaceOutcome(perLaneResults);
            PlayerRaceResults.Result res = perLaneResults[localPlayerLane].result;
            // The outcome is read after DetermineRaceOutcome has rewritten the result fields.
            LocalPlayerWonLastRound = (res == PlayerRaceResults.Result.Won || res == PlayerRaceResults.Result.WonAndLeveledUp);

            UIMultiplayerController.Instance.OnRaceFinished();
            UIController.Instance.showEndRaceUI(raceIndex, true, leftLanePlayerInfo, rightLanePlayerInfo, perLaneResults[0], perLaneResults[1]);
        }
    }

    void DetermineRaceOutcome(PlayerRaceResults[] perLaneResults) {
        // If both players are disqualified, the results are left as they were. A single
        // disqualification gives the win to the other lane without comparing times.
        if(perLaneResults[0].result == PlayerRaceResults.Result.Disqualified && perLaneResults[1].result == PlayerRaceResults.Result.Disqualified) {
            return;
        } else if(perLaneResults[0].result == PlayerRaceResults.Result.Disqualified) {
            perLaneResults[1].result = PlayerRaceResults.Result.Won;
            return;
        } else if(perLaneResults[1].result == PlayerRaceResults.Result.Disqualified) {
            perLaneResults[0].result = PlayerRaceResults.Result.Won;
            return;
        }

        // Total times are compared at millisecond resolution, so 8.4312 and 8.4308 both round to
        // 8.431 and produce a draw.
        float[] totalTimes = { RoundToNearest(perLaneResults[0].totalTime, 1000f), RoundToNearest(perLaneResults[1].totalTime, 1000f) };

        if(totalTimes[0] < totalTimes[1]) {
            perLaneResults[0].result = PlayerRaceResults.Result.Won;
            perLaneResults[1].result = PlayerRaceResults.Result.Lost;
        } else if(totalTimes[0] > totalTimes[1]) {
            perLaneResults[0].result = PlayerRaceResults.Result.Lost;
            perLaneResults[1].result = PlayerRaceResults.Result.Won;
        } else {
            perLaneResults[0].result = PlayerRaceResults.Result.Draw;
            perLaneResults[1].result = PlayerRaceResults.Result.Draw;
        }
    }

    static float RoundToNearest(float val, float divisor) {
        // Scales, rounds and scales back: 8.4312 with divisor 1000 gives 8431.2, which rounds to
        // 8431 and becomes 8.431.
        return Mathf.Round(val * divisor) / divisor;
    }

    public void OnRemoteMessageReceived(string message) {
        // Turns the peer's own-player event names into opponent events here; any other string,
        // such as the finish-line notice, is ignored.
        switch(message) {
            case "OnPlayerPrestage":  OnOpponentPrestage(); break;
            case "OnPlayerStage":     OnOpponentStage(); break;
            case "OnPlayerFalseStart": OnOpponentFalseStart(); break;
        }
    }

    public void SetRaceStartTime(double startTime) {
        raceStartTime = startTime;
        // The time is stored locally and also sent to the peer, so both clients count down to the
        // same moment.
        UIMultiplayerController.Instance.SendRaceStartTime(startTime);
    }

    public override bool WaitingForStart() {
        float timeRemaining = (float)(raceStartTime - PhotonNetwork.time);

        // Adding each lane's handicap makes its yellows count down to that lane's own start, while
        // the return value only tracks the shared start time.
        UpdateTripleYellows(PlayerLightTreeIndex, timeRemaining + handicap[localPlayerLane]);
        UpdateTripleYellows(OpponentLightTreeIndex, timeRemaining + handicap[opponentLane]);

        return timeRemaining > 0.0f;
    }

    public override bool WaitingForPlayerHandicap() {
        // Counts down to the local lane's delayed start: with raceStartTime 100.0, handicap 0.5
        // and Photon time 100.3, 0.2 s remain.
        float timeRemaining = (float)(raceStartTime + handicap[localPlayerLane] - PhotonNetwork.time);
        UpdateTripleYellows(PlayerLightTreeIndex, timeRemaining);
        return timeRemaining > 0.0f;
    }

    public override bool WaitingForOpponentHandicap() {
        float timeRemaining = (float)(raceStartTime + handicap[opponentLane] - PhotonNetwork.time);
        UpdateTripleYellows(OpponentLightTreeIndex, timeRemaining);
        return timeRemaining > 0.0f;
    }

    void UpdateTripleYellows(int lightTreeIndex, float timeRemaining) {
        // Nothing changes once time is up or while more than 0.4 s remain. Light index 0 lights
        // between 0.4 and 0.2 s, and index 1 lights below 0.2 s.
        if(timeRemaining <= 0.0f) { return; }

        if(timeRemaining < 0.2f) {
            lightTree.yellow(lightTreeIndex, 1);
        } else if(timeRemaining < 0.4f) {
            lightTree.yellow(lightTreeIndex, 0);
        }
    }

    public override void SetPlayerHasntLaunchedTimer(float seconds) {
        // The caller counts seconds. With the 6 s limit, the countdown appears after 3 s have
        // passed and disqualification follows past 6 s.
        float timeRemain = playerLaunchDisqualifyTime - seconds;
        if(timeRemain < 3f) {
            UIMultiplayerHUDMessage.Instance.ShowMessage("Disqualified in " + Mathf.CeilToInt(timeRemain).ToString() + "...", 0.5f);
            if(timeRemain < 0f) {
                UIMultiplayerHUDMessage.Instance.ShowMessage("Disqualified!", 2.5f);
                OnPlayerUnableToFinish();
            }
        }
    }

    public override void SetPlayerHasntFinishedTimer() {
        if(!localPlayerFinished) {
            // Elapsed time runs from the local lane's own start, which is the shared start plus
            // the handicap, on the Photon clock.
            float elapsedTime = (float)(PhotonNetwork.time - (raceStartTime + handicap[localPlayerLane]));
            float timeRemain = this.playerFinishDisqualifyTime - elapsedTime;
            if(timeRemain < 3f) {
                UIMultiplayerHUDMessage.Instance.ShowMessage("Disqualified in " + Mathf.CeilToInt(timeRemain).ToString() + "...", 0.5f);
                if(timeRemain < 0f) {
                    UIMultiplayerHUDMessage.Instance.ShowMessage("Disqualified!", 2.5f);
                    OnPlayerUnableToFinish();
                }
            }
        }
    }

    public override void SetPlayerReactionTime(float reactionTime) {
        // The reaction time is sent to the peer before the base class records it.
        UIMultiplayerController.Instance.SendPlayerReactionTime(reactionTime);
        base.SetPlayerReactionTime(reactionTime);
    }
}
