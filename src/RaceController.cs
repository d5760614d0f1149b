/*
 * Base race controller for two lanes, a local player and an opponent, that drives a light tree
 * from staging events. Pre-stage and stage callbacks set a flag per side and light that side's
 * tree column; BothPreStaged and BothStaged read those flags. Many hooks are empty or return false
 * so that subclasses can override them. A subclass's CreateVehicles fills the two-slot vehicles
 * array that DestroyVehicles and SetupCentrelineSensors read. Reaction times go to the UI
 * scoreboard by lane.
 */
using UnityEngine;

public class RaceController
{
    public const string playerLayer = "player car";
    public const string opponentLayer = "NPC car";

    public PlayerInfo leftLanePlayerInfo;
    public PlayerInfo rightLanePlayerInfo;

    /// <summary>
    /// Indexed by lane; the constructor allocates two slots, so lanes are expected to be 0 or 1.
    /// </summary>
    public GameObject[] vehicles;
    public float[] handicap;

    protected int       localPlayerLane;
    protected int       opponentLane;

    protected LightTreeController       lightTree;
    protected bool      playerPreStaged;
	protected bool      opponentPreStaged;
	protected bool      playerStaged;
	protected bool      opponentStaged;

    /// <summary>
    /// Resets the light tree and clears all four staging flags, so each new controller starts with
    /// nothing staged. lightTree must be non-null or the reset call throws.
    /// </summary>
    public RaceController(int localPlayerLane, int opponentLane, LightTreeController lightTree)
    {
        this.localPlayerLane = localPlayerLane;
        this.opponentLane    = opponentLane;
        this.lightTree       = lightTree;

        this.lightTree.reset();
        this.playerPreStaged   = false;
		this.opponentPreStaged = false;
		this.playerStaged      = false;
		this.opponentStaged    = false;

        this.vehicles = new GameObject[2];
        this.handicap = new float[2];
    }

    public int PlayerLightTreeIndex
    {
        // Maps a lane to its light tree column: lane 0 gives 2 and any other lane gives 1. For
        // example, with the player in lane 1 and the opponent in lane 0, the player uses column 1
        // and the opponent column 2.
        get { return (localPlayerLane == 0 ? 2 : 1); }
    }
    public int OpponentLightTreeIndex
    {
        get { return (opponentLane == 0   ? 2 : 1); }
    }

    /// <summary>
    /// Gives each centreline sensor the VehicleInputBase of the vehicle in its lane, found through
    /// the MultiplayerLaneId casts. The vehicles array must already be filled, or GetComponent on
    /// an empty slot throws. Sensors with any other lane value are left unchanged.
    /// </summary>
    protected void SetupCentrelineSensors()
    {
        CentrelineSensor[] centrelineSensors = Object.FindObjectsOfType <CentrelineSensor>();
        if (centrelineSensors != null)
        {
            foreach (CentrelineSensor css in centrelineSensors)
            {
                if (css != null)
                {
                    if (css.lane == CentrelineSensor.Lane.Right)
                    {
                        css.messageTarget = vehicles[(int)MultiplayerLaneId.Right].GetComponent <VehicleInputBase>();
                    }
                    else if (css.lane == CentrelineSensor.Lane.Left)
                    {
                        css.messageTarget = vehicles[(int)MultiplayerLaneId.Left].GetComponent <VehicleInputBase>();
                    }
                }
            }
        }
    }

    //--------------------------------------------------

    virtual public void CreateVehicles(PlayerInfo localPlayerInfo, PlayerInfo challengerInfo)
    {
    }
    /// <summary>
    /// Destroys each vehicle at once; the array still holds the destroyed references afterwards.
    /// </summary>
    virtual public void DestroyVehicles()
    {
        if (vehicles != null)
        {
            foreach (GameObject vehicle in vehicles)
            {
                Object.DestroyImmediate(vehicle);
            }
        }
    }

    virtual public bool PlayerHasWaitForBurnoutTimedOut()
    {
        return false;
    }

    virtual public void OnPlayerStartBurnout()
    {
    }
	/// <summary>
	/// Prestage lights stage A and Stage lights stage B on the player's column; the opponent
	/// handlers below do the same on the opponent's column.
	/// </summary>
	virtual public void OnPlayerPrestage()
    {
        playerPreStaged = true;
        lightTree.stageA(PlayerLightTreeIndex);
    }
	virtual public void OnPlayerStage()
    {
        playerStaged = true;
        lightTree.stageB(PlayerLightTreeIndex);
    }
	/// <summary>
	/// A false start shows red and turns off the yellow on that side's column.
	/// </summary>
	virtual public void OnPlayerFalseStart()
    {
        lightTree.red(PlayerLightTreeIndex);
        lightTree.yellowOff(PlayerLightTreeIndex);
    }

	virtual public void OnOpponentPrestage()
    {
        opponentPreStaged = true;
        lightTree.stageA(OpponentLightTreeIndex);
    }
	virtual public void OnOpponentStage()
    {
        opponentStaged = true;
        lightTree.stageB(OpponentLightTreeIndex);
    }
	virtual public void OnOpponentFalseStart()
    {
        lightTree.red(OpponentLightTreeIndex);
        lightTree.yellowOff(OpponentLightTreeIndex);
    }

	virtual public void OnPlayerShowFinalYellow()
    {
        lightTree.yellow(PlayerLightTreeIndex);
    }
	virtual public void OnOpponentShowFinalYellow()
    {
        lightTree.yellow(OpponentLightTreeIndex);
    }
    virtual public void OnPlayerCrossedFinishLine()
    {
    }
	virtual public void OnPlayerUnableToFinish()
    {
        // A winner of -1 is set before the manager's reset coroutine starts.
        Manager.Instance.winner = -1;
        Manager.Instance.StartCoroutine(Manager.Instance.reset());
    }
    /// <summary>
    /// True only after both prestage handlers have run; nothing in this class clears the flags
    /// after construction.
    /// </summary>
    public bool BothPreStaged()
    {
        return (playerPreStaged && opponentPreStaged);
    }
    public bool BothStaged()
    {
        return (playerStaged && opponentStaged);
    }

    virtual public bool WaitingForStart()
    {
        return false;
    }

    virtual public bool WaitingForPlayerHandicap()
    {
        return false;
    }

    virtual public bool WaitingForOpponentHandicap()
    {
        return false;
    }

    virtual public void SetPlayerHasntLaunchedTimer(float seconds)
    {
    }

    virtual public void SetPlayerHasntFinishedTimer()
    {
    }

    /// <summary>
    /// Each reaction time is written to the scoreboard slot for that side's lane.
    /// </summary>
    virtual public void SetPlayerReactionTime(float reactionTime)
    {
        UIController.Instance.UpdateScoreboard(localPlayerLane, reactionTime);
    }
    virtual public void SetOpponentReactionTime(float reactionTime)
    {
        UIController.Instance.UpdateScoreboard(opponentLane, reactionTime);
    }
}
