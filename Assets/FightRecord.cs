/// <summary>
/// One fight of the player's: the rounds each side won and who the opponent was.
/// </summary>
[System.Serializable]
public class FightRecord
{
    public bool won;
    public int roundsWon;
    public int roundsLost;
    public string pfId;
    public string fbId;
}
