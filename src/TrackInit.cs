/*
 * On Awake, copies this track's scene references into the manager and UI controller: spawn points,
 * garage spawn points, the shadow indicator and the scoreboard labels. It then starts the intro
 * camera at camStartPos and turns the anti-blocking walls on only when multiplayer is active. The
 * manager and UI objects are looked up by name, so they must exist before this runs.
 */
using UnityEngine;

public class TrackInit : MonoBehaviour
{
    Manager GameBrain;
    UIController ui;
    public Transform[] spawnPoint;
    public UILabel[] scoreboard_reaction;
    public Transform garageSpawnpoint, garageVehicleSpawnpoint;
    public Transform shadowHeightIndicator;
    public Transform camStartPos;
    public TrackAntiBlockingWall antiBlockingWall;

    public void Awake()
    {
        GameBrain = GameObject.Find("_manager").GetComponent <Manager>();
        ui        = GameObject.Find("_interface").GetComponent <UIController>();

        // setting spawn points
        for (int i = 0; i < spawnPoint.Length; ++i)
        {
            // Empty entries are skipped, which keeps the manager's existing point; the manager's
            // array must be at least as long as this one.
            if (spawnPoint[i])
                GameBrain.spawnPoint[i] = spawnPoint[i];
        }

        // setting garage spawn point
        GameBrain.garageSpawnpoint = garageSpawnpoint;
        GameBrain.garageVehicleSpawnpoint = garageVehicleSpawnpoint;
        GameBrain.shadowHeightIndicator = shadowHeightIndicator;

        // scoreboard reaction text
        scoreboard_reaction[0].text = string.Empty;
        scoreboard_reaction[1].text = string.Empty;
        ui.scoreboard_reaction[0] = scoreboard_reaction[0];
        ui.scoreboard_reaction[1] = scoreboard_reaction[1];

        GameBrain.cams.multiplayerIntroCam.Init(camStartPos);

        // Multiplayer Cross Race Collider check
        bool isMultiplayer = !(UIMultiplayerController.Instance.state == UIMultiplayerController.MultiplayerState.Inactive);
        int laneId = UIMultiplayerController.Instance.localPlayerLane;
        antiBlockingWall.Init(laneId, isMultiplayer);
    }
}
