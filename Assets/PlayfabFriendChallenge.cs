using System;

/// <summary>
/// A fight between two friends takes place in a room named from both PlayFab ids, so either one
/// who picks the other lands in the same room.
/// </summary>
public static class PlayfabFriendChallenge
{
    public static void ChallengeFriend(string friendId, Action<string> callBack)
    {
        var myId = PlayfabManager.Instance.PlayfabId;
        callBack(string.CompareOrdinal(myId, friendId) < 0 ? myId + "_" + friendId : friendId + "_" + myId);
    }

    public static void OnPlayersMatched()
    {
        WaitingForFriendScreen.FightData = null;
    }
}
