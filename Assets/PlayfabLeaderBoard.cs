/*
 * Fetches the "FightWins" leaderboard from PlayFab, either around the current player or among
 * their friends, and turns each entry into a LeaderBoardItem row. Both requests share one set of
 * profile constraints, which is assigned only in Awake, so a PlayfabLeaderBoard must have awoken
 * in a scene before either static call. Results go through BuildLeaderBoardItemList to the
 * caller's callback. Errors are only printed, and the callback does not run.
 */
using System.Collections.Generic;
using PlayFab;
using PlayFab.ClientModels;
using UnityEngine;

public class PlayfabLeaderBoard : MonoBehaviour
{
    
    /// <summary>
    /// Cap on entries per request, shared by the global and friend queries.
    /// </summary>
    private static int _maxResults = 30;

    /// <summary>
    /// Asks for display names and statistics in each entry's profile; the statistics are what let
    /// the losses count be read.
    /// </summary>
    private static PlayerProfileViewConstraints _profile;

    private void Awake()
    {
        _profile = new PlayerProfileViewConstraints
        {
            ShowDisplayName = true,
            ShowStatistics = true
        };
    }

    public static void GetGlobalLeaderBoard(System.Action<List<LeaderBoardItem>> callBack)
    {
        var request = new GetLeaderboardAroundPlayerRequest()
        {
            StatisticName = "FightWins",
            ProfileConstraints = _profile,
            MaxResultsCount = _maxResults,
        };

        PlayFabClientAPI.GetLeaderboardAroundPlayer(request,result => BuildLeaderBoardItemList(callBack, result.Leaderboard), OnError);
    }

    public static void GetFriendLeaderBoard(System.Action<List<LeaderBoardItem>> callBack)
    {
        var request = new GetFriendLeaderboardRequest()
        {
            StatisticName = "FightWins",
            ProfileConstraints = _profile,
            MaxResultsCount = _maxResults,
        };

        PlayFabClientAPI.GetFriendLeaderboard(request,result => BuildLeaderBoardItemList(callBack, result.Leaderboard), OnError);
    }

    private static void BuildLeaderBoardItemList(System.Action<List<LeaderBoardItem>> callBack, List<PlayerLeaderboardEntry> result)
    {
        var itemList = new List<LeaderBoardItem>();
                
        foreach (var entry in result)
        {
            var item = new LeaderBoardItem()
            {
                Rank = "# " + (entry.Position + 1),
                Name = entry.DisplayName,
                Wins = entry.StatValue.ToString(),
            };

            // Losses come from the profile statistics rather than the ranked value; if no
            // "FightLosses" statistic is present, Losses stays unset.
            foreach (var statistic in entry.Profile.Statistics)
            {
                if (statistic.Name.Equals("FightLosses"))
                {
                    item.Losses = statistic.Value.ToString();
                }
            }

            // Flags the row for the logged-in player by comparing against the id stored on
            // PlayfabManager at login.
            item.IsMe = PlayfabManager.Instance.PlayfabId.Equals(entry.PlayFabId);
            
            itemList.Add(item);
        }
        
        // Runs once with the whole list, which is empty when the leaderboard has no entries.
        callBack.Invoke(itemList);
    }

    private static void OnError(PlayFabError error)
    {
        print(error.ErrorMessage);
    }
}
