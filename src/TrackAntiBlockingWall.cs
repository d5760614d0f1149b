/*
 * Sets two walls to layers 17 and 18 in an order that mirrors with the local lane, then turns both
 * walls on or off.
 */
using UnityEngine;

public class TrackAntiBlockingWall : MonoBehaviour
{
    const int NPC_ONLY_WALL = 17;
    const int PLAYER_ONLY_WALL = 18;

    public Transform[] walls;

    public void Init(int laneId, bool active)
    {
        // Lane 0 puts the NPC-only layer on wall 0, and lane 1 swaps the two. Any other lane id
        // leaves the layers as they are but still sets the active state. walls needs at least two
        // entries.
        switch (laneId)
        {
            case 0: // right
                walls[0].gameObject.layer = NPC_ONLY_WALL;
                walls[1].gameObject.layer = PLAYER_ONLY_WALL;
                break;
            case 1: // left
                walls[0].gameObject.layer = PLAYER_ONLY_WALL;
                walls[1].gameObject.layer = NPC_ONLY_WALL;
                break;
        }

        foreach (Transform wall in walls)
        {
            wall.gameObject.SetActive(active);
        }
    }
}
