/*
 * Stores the player's fight history as a JSON list under one PlayFab user data key. Adding a
 * record reads the whole list, appends to it, and writes it all back.
 */
using System;
using System.Collections.Generic;
using PlayFab;
using PlayFab.ClientModels;
using UnityEngine;

/// <summary>
/// Keeps the player's fight records as JSON in their PlayFab user data.
/// </summary>
public static class PlayfabFightRecord
{
    private const string Key = "fightRecords";

    /// <summary>
    /// Wraps the list because JsonUtility can't serialize a bare List at the top level.
    /// </summary>
    [Serializable]
    private class FightRecords
    {
        public List<FightRecord> records = new List<FightRecord>();
    }

    public static void GetFightRecordsAsync(Action<List<FightRecord>> callBack)
    {
        GetRecords(records => callBack(records.records));
    }

    public static void UpdateFightRecordAsync(bool won, int roundsWon, int roundsLost, string pfId, string fbId)
    {
        GetRecords(records =>
        {
            // The new record goes at the end, so the list stays in the order the fights were
            // added.
            records.records.Add(new FightRecord { won = won, roundsWon = roundsWon, roundsLost = roundsLost, pfId = pfId, fbId = fbId });
            var request = new UpdateUserDataRequest
            {
                Data = new Dictionary<string, string> { { Key, JsonUtility.ToJson(records) } }
            };
            PlayFabClientAPI.UpdateUserData(request, _ => Debug.Log("Fight record added"), PlayfabManager.OnError);
        });
    }

    private static void GetRecords(Action<FightRecords> callBack)
    {
        var request = new GetUserDataRequest { Keys = new List<string> { Key } };
        PlayFabClientAPI.GetUserData(request, result =>
        {
            UserDataRecord record;
            // A player with no stored key starts from an empty list.
            callBack(result.Data.TryGetValue(Key, out record) ? JsonUtility.FromJson<FightRecords>(record.Value) : new FightRecords());
        }, PlayfabManager.OnError);
    }
}
