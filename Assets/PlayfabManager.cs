/*
 * Keeps one shared session object with the player's and the current opponent's ids and wraps the
 * PlayFab client calls the game needs. GetPlayerWins and GetPlayerName call back only on success.
 * ReportFightResult updates the win or loss statistic, stores a fight record against the opponent,
 * and then marks the result for the win screen. Every failed PlayFab call here is only logged
 * through OnError.
 */
using System;
using System.Collections.Generic;
using Assets.FFL.Scripts;
using PlayFab;
using PlayFab.ClientModels;
using UnityEngine;

/// <summary>
/// The signed-in player's session: ids, the opponent of the fight and its result.
/// </summary>
public class PlayfabManager
{
    public static PlayfabManager Instance = new PlayfabManager();

    public string PlayfabId;
    public string FacebookId;
    public string PlayerName;
    public string OpponentPlafabId;
    public string OpponentFacebookId;
    public FightResult LastFightResult;
    public RoundInfo LastRound;
    public bool EnemyDidForfeit;
    public bool ShowWinScreen;

    /// <summary>
    /// Hands back the player's FightWins and FightLosses; a statistic not set yet counts 0.
    /// </summary>
    public static void GetPlayerWins(Action<int, int> callBack)
    {
        var request = new GetPlayerStatisticsRequest
        {
            StatisticNames = new List<string> { PlayfabFightResults.Wins, PlayfabFightResults.Losses }
        };
        PlayFabClientAPI.GetPlayerStatistics(request, result =>
        {
            // The callback gets wins first and losses second.
            callBack(PlayfabFightResults.ValueOf(result.Statistics, PlayfabFightResults.Wins), PlayfabFightResults.ValueOf(result.Statistics, PlayfabFightResults.Losses));
        }, OnError);
    }

    public static void GetPlayerName(Action<string> callBack, string playfabId)
    {
        var request = new GetPlayerProfileRequest
        {
            PlayFabId = playfabId,
            ProfileConstraints = new PlayerProfileViewConstraints { ShowDisplayName = true }
        };
        // The profile is requested with only the display name shown, and that name is all that is
        // passed on.
        PlayFabClientAPI.GetPlayerProfile(request, result => callBack(result.PlayerProfile.DisplayName), OnError);
    }

    public void ReportFightResult(FightResult result, int roundsWon, int roundsLost)
    {
        // A result that is neither Win nor Lose changes no statistic, but it still gets a fight
        // record, stored as not won.
        if (result == FightResult.Win)
        {
            PlayfabFightResults.ReportWinGame();
        }
        else if (result == FightResult.Lose)
        {
            PlayfabFightResults.ReportLossGame();
        }
        // The opponent ids are read from this instance, so they must be set before the fight
        // result is reported.
        PlayfabFightRecord.UpdateFightRecordAsync(result == FightResult.Win, roundsWon, roundsLost, OpponentPlafabId, OpponentFacebookId);
        LastFightResult = result;
        ShowWinScreen = true;
    }

    /// <summary>
    /// Logs a failed PlayFab call; the game's PlayFab helpers share it.
    /// </summary>
    public static void OnError(PlayFabError error)
    {
        Debug.Log(error.ErrorMessage);
    }
}
