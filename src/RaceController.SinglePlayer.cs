/*
 * Single-player race setup. It spawns the local vehicle with local input and a CPU vehicle, and
 * puts each one on its own layer. It then stores both in the lane-indexed vehicles array and wires
 * the centreline sensors to them. The finish line is handled by a coroutine on the manager.
 */
using UnityEngine;

public class SinglePlayerRaceController : RaceController
{
    public SinglePlayerRaceController(int localPlayerLane, int opponentLane, LightTreeController lightTree)
    : base(localPlayerLane, opponentLane, lightTree)
    {
    }

    override public void CreateVehicles(PlayerInfo localPlayerInfo, PlayerInfo challengerInfo)
    {
        GameObject localVehicle = Manager.Instance.spawnPlayerVehicle(localPlayerLane);
        localVehicle.AddComponent <VehicleInputLocal>();
        Manager.SetLayerRecursively(localVehicle, LayerMask.NameToLayer(playerLayer));

        GameObject opponentVehicle = Manager.Instance.spawnCPUvehicle(opponentLane);
        Manager.SetLayerRecursively(opponentVehicle, LayerMask.NameToLayer(opponentLayer));

        // The vehicles must be stored before SetupCentrelineSensors runs, because it reads them
        // back by lane index.
        vehicles[localPlayerLane] = localVehicle;
        vehicles[opponentLane]    = opponentVehicle;

        SetupCentrelineSensors();
    }

    override public void OnPlayerCrossedFinishLine()
    {
        Manager.Instance.StartCoroutine(Manager.Instance.playerCrossFinishline());
    }
}
