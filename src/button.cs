/// <summary>
/// Four button states: normal, disabled, buyable and purchased.
/// </summary>
public enum button
{
    normal,
    disabled,
    buyable,
    purchased,
}
