/// <summary>
/// The kinds of event that GameEventManager passes from raisers to subscribers.
/// </summary>
public enum GameEventType
{
    Disconnect,
    PlayersMatched,
    ReceivePunch,
    ReceiveDamage,
    EndRound,
    StartRound
}
