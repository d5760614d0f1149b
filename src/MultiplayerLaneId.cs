/// <summary>
/// Identifies one of two multiplayer lanes, with Left fixed at 0 and Right at 1.
/// </summary>
public enum MultiplayerLaneId
{
    Left = 0,
    Right = 1,
}
