// Stand-in for the PlayFab client SDK's request and result models.
using System.Collections.Generic;

namespace PlayFab.ClientModels
{
    public enum UserDataPermission
    {
        Private,
        Public
    }

    public class LoginWithFacebookRequest
    {
        public string AccessToken;
        public bool? CreateAccount;
    }

    public class LoginWithAndroidDeviceIDRequest
    {
        public string AndroidDeviceId;
        public bool? CreateAccount;
    }

    public class LoginWithIOSDeviceIDRequest
    {
        public string DeviceId;
        public bool? CreateAccount;
    }

    public class LoginWithCustomIDRequest
    {
        public string CustomId;
        public bool? CreateAccount;
    }

    /// <summary>
    /// PlayFab's LoginResult also carries a SessionTicket and other login data; only these two
    /// fields exist here.
    /// </summary>
    public class LoginResult
    {
        public string PlayFabId;
        public bool NewlyCreated;
    }

    /// <summary>
    /// The PlayFab SDK's request also has KeysToRemove; here it is missing, so a key is removed
    /// only by a null value in Data (see UpdateUserData).
    /// </summary>
    public class UpdateUserDataRequest
    {
        public Dictionary<string, string> Data;
        public UserDataPermission? Permission;
    }

    public class UpdateUserDataResult
    {
    }

    public class UserDataRecord
    {
        public string Value;
        public UserDataPermission? Permission;
    }

    public class GetUserDataRequest
    {
        public string PlayFabId;
        public List<string> Keys;
    }

    public class GetUserDataResult
    {
        public Dictionary<string, UserDataRecord> Data;
    }

    public class UpdateUserTitleDisplayNameRequest
    {
        public string DisplayName;
    }

    public class UpdateUserTitleDisplayNameResult
    {
    }

    public class PlayerProfileViewConstraints
    {
        public bool ShowDisplayName;
        public bool ShowStatistics;
    }

    public class StatisticModel
    {
        public string Name;
        public int Value;
    }

    public class PlayerProfileModel
    {
        public string DisplayName;
        public List<StatisticModel> Statistics;
    }

    public class PlayerLeaderboardEntry
    {
        public string PlayFabId;
        public string DisplayName;
        public int StatValue;
        public int Position;
        public PlayerProfileModel Profile;
    }

    public class GetLeaderboardAroundPlayerRequest
    {
        public string StatisticName;
        public int? MaxResultsCount;
        public PlayerProfileViewConstraints ProfileConstraints;
    }

    public class GetLeaderboardAroundPlayerResult
    {
        public List<PlayerLeaderboardEntry> Leaderboard;
    }

    public class GetFriendLeaderboardRequest
    {
        public string StatisticName;
        public int? MaxResultsCount;
        public PlayerProfileViewConstraints ProfileConstraints;
    }

    public class GetLeaderboardResult
    {
        public List<PlayerLeaderboardEntry> Leaderboard;
    }

    public class StatisticValue
    {
        public string StatisticName;
        public int Value;
    }

    public class StatisticUpdate
    {
        public string StatisticName;
        public int Value;
    }

    public class GetPlayerStatisticsRequest
    {
        public List<string> StatisticNames;
    }

    public class GetPlayerStatisticsResult
    {
        public List<StatisticValue> Statistics;
    }

    public class UpdatePlayerStatisticsRequest
    {
        public List<StatisticUpdate> Statistics;
    }

    public class UpdatePlayerStatisticsResult
    {
    }

    public class GetPlayerProfileRequest
    {
        public string PlayFabId;
        public PlayerProfileViewConstraints ProfileConstraints;
    }

    public class GetPlayerProfileResult
    {
        public PlayerProfileModel PlayerProfile;
    }

    public class GetPlayFabIDsFromFacebookIDsRequest
    {
        public List<string> FacebookIDs;
    }

    public class FacebookPlayFabIdPair
    {
        public string FacebookId;
        public string PlayFabId;
    }

    public class GetPlayFabIDsFromFacebookIDsResult
    {
        public List<FacebookPlayFabIdPair> Data;
    }
}
