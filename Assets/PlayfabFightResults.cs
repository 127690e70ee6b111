/*
 * Adds one to a named PlayFab player statistic by reading its current value and then writing back
 * that value plus one. ReportWinGame and ReportLossGame only choose which statistic. ValueOf is
 * public so that PlayfabManager.GetPlayerWins can read the same two statistics the same way.
 */
using System.Collections.Generic;
using PlayFab;
using PlayFab.ClientModels;
using UnityEngine;

/// <summary>
/// Counts the player's won and lost fights in the PlayFab statistics that the leaderboards read.
/// </summary>
public static class PlayfabFightResults
{
    public const string Wins = "FightWins";
    public const string Losses = "FightLosses";

    public static void ReportWinGame()
    {
        AddOne(Wins);
    }

    public static void ReportLossGame()
    {
        AddOne(Losses);
    }

    private static void AddOne(string statisticName)
    {
        var request = new GetPlayerStatisticsRequest { StatisticNames = new List<string> { statisticName } };
        PlayFabClientAPI.GetPlayerStatistics(request, result =>
        {
            // A player with no entry yet gets 0 here, so the first reported win writes FightWins =
            // 1.
            int value = ValueOf(result.Statistics, statisticName);
            var update = new UpdatePlayerStatisticsRequest
            {
                Statistics = new List<StatisticUpdate> { new StatisticUpdate { StatisticName = statisticName, Value = value + 1 } }
            };
            // The update is sent only after the read succeeds; if either call fails,
            // PlayfabManager.OnError logs it and the statistic keeps its old value.
            PlayFabClientAPI.UpdatePlayerStatistics(update, _ => Debug.Log(statisticName + " " + (value + 1)), PlayfabManager.OnError);
        }, PlayfabManager.OnError);
    }

    /// <summary>
    /// A statistic the player has no value for yet counts 0.
    /// </summary>
    public static int ValueOf(List<StatisticValue> statistics, string statisticName)
    {
        // The first statistic with a matching name wins; for example, a list holding only
        // FightLosses = 3, asked for FightWins, falls through and returns 0.
        foreach (var statistic in statistics)
        {
            if (statistic.StatisticName == statisticName)
            {
                return statistic.Value;
            }
        }
        return 0;
    }
}
