/// <summary>
/// One leaderboard line as the rows show it.
/// </summary>
public class LeaderBoardItem
{
    public string Rank;
    public string Name;
    public string Wins;
    public string Losses;
    public bool IsMe;
}
