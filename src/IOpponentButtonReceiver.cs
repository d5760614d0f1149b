/// <summary>
/// Callback contract: implementers are told which opponent, passed as sender, pressed a button.
/// </summary>
public interface IOpponentButtonReceiver
{
    void OnOpponentButtonPressed(MultiplayerOpponentInfo sender);
}
