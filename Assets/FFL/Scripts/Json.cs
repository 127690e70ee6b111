/*
 * Plain data shapes for game, player, friend, rating, push and video information. Several are
 * wrappers that hold one list of a [Serializable] element type, which the Unity serializer needs
 * before it will fill nested custom classes.
 */
using System.Collections.Generic;

namespace Assets.FFL.Scripts
{

    public class RoundInfo
    {
        public FightResult FightResult;
        public int Wins;
        public int Losses;
        public string idGSEmeny;
        public string myID;
        public bool isServer;
        /// <summary>
        /// isServer is not set here, so it stays false until it is assigned.
        /// </summary>
        public RoundInfo(FightResult result, int wins, int losses, string idGSEmeny, string myID)
        {
            FightResult = result;
            Wins = wins;
            Losses = losses;
            this.idGSEmeny = idGSEmeny;
            this.myID = myID;
        }
    }
    public class FigthInfo
    {
        /// <summary>
        /// Unlike RoundInfo.isServer, this flag is held as a string.
        /// </summary>
        public string isServer;
        public string unetInfo;
        public string emenyID;
    }

    /// <summary>
    /// Index of the player within globalRatingJSON.
    /// </summary>
    public class GlobalRatingInfo
    {
        public int indexPlayer;
        public List<GlobalRating> globalRatingJSON;
    }

    [System.Serializable]
    public class GlobalRating
    {
        public string number;
        public string displayName;
        public int countWin;
    }

    public class InfoIDsFriendsToFight
    {
        public List<InfoIDFriend> listInfoIDFriend;
    }

    [System.Serializable]
    public class InfoIDFriend
    {
        public string idFriend;
        public string displayName;
        public bool inFight;
        public bool isOnline;
    }

    public class PlayersInfo
    {
        public List<PlayerInfo> playerInfo;
    }

    [System.Serializable]
    public class PlayerInfo
    {
        public string userName;
        public string displayName;
        public int countWin;
        public int countLose;
        public List<FriendInGS> listFriend;
        public List<Stats> stats;
    }

    [System.Serializable]
    public class FriendInGS
    {
        public string userName;
        public string idFriend;
        /// <summary>
        /// isOnline and inFight are strings here, while InfoIDFriend keeps the same facts as bools.
        /// </summary>
        public string isOnline;
        public string displayName;
        public string inFight;
    }

    [System.Serializable]
    public class Stats
    {
        public string idEnemy;
        public string displayNameEnemy;
        /// <summary>
        /// Win and loss counts are strings here, while PlayerInfo keeps its counts as ints.
        /// </summary>
        public string intWin;
        public string intLose;
    }
    namespace Server
    {
        /// <summary>
        /// Declared in a nested namespace, so its full name is Assets.FFL.Scripts.Server.PushInfo.
        /// </summary>
        [System.Serializable]
        public class PushInfo
        {
            public string pushInfo;
            public string idSender;
            public string matchInfo;
        }
    }

    [System.Serializable]
    public class VideoInfo
    {
        public string width;
        public string height;
        public string angel;
        public string randomRoom;
    }
}
