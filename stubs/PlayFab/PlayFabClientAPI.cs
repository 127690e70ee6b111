// Stand-in for the PlayFab client SDK: answers from a small local store of accounts.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using Facebook.Unity;
using Newtonsoft.Json;
using PlayFab.ClientModels;

namespace PlayFab
{
    public static class PlayFabSettings
    {
        public static string TitleId;
    }

    public class PlayFabError
    {
        public string ErrorMessage;
    }

    /// <summary>
    /// The accounts live in the file PLAYFAB_STORE (locked, read and written by each call, so processes
    /// share them), else in memory. The last login is this process's player. Callbacks run at once.
    /// </summary>
    public static class PlayFabClientAPI
    {
        private class Account
        {
            public string Id;
            public string DisplayName;
            public Dictionary<string, string> Logins = new Dictionary<string, string>();
            public Dictionary<string, UserDataRecord> Data = new Dictionary<string, UserDataRecord>();
            public Dictionary<string, int> Statistics = new Dictionary<string, int>();

            public string FacebookId()
            {
                return Logins.GetValueOrDefault("Facebook");
            }
        }

        private class Store
        {
            public List<Account> Accounts = new List<Account>();
        }

        private class Failure(string message) : Exception(message)
        {
        }

        private static readonly Store Memory = new Store();
        private static string _player;

        /// <summary>The token names its Facebook user (see AccessToken): the account's Facebook id.</summary>
        public static void LoginWithFacebook(LoginWithFacebookRequest request, Action<LoginResult> resultCallback, Action<PlayFabError> errorCallback)
        {
            Login("Facebook", AccessToken.UserIdOf(request.AccessToken), request.CreateAccount, resultCallback, errorCallback);
        }

        public static void LoginWithAndroidDeviceID(LoginWithAndroidDeviceIDRequest request, Action<LoginResult> resultCallback, Action<PlayFabError> errorCallback)
        {
            Login("Android", request.AndroidDeviceId, request.CreateAccount, resultCallback, errorCallback);
        }

        public static void LoginWithIOSDeviceID(LoginWithIOSDeviceIDRequest request, Action<LoginResult> resultCallback, Action<PlayFabError> errorCallback)
        {
            Login("IOS", request.DeviceId, request.CreateAccount, resultCallback, errorCallback);
        }

        public static void LoginWithCustomID(LoginWithCustomIDRequest request, Action<LoginResult> resultCallback, Action<PlayFabError> errorCallback)
        {
            Login("Custom", request.CustomId, request.CreateAccount, resultCallback, errorCallback);
        }

        public static void UpdateUserTitleDisplayName(UpdateUserTitleDisplayNameRequest request, Action<UpdateUserTitleDisplayNameResult> resultCallback, Action<PlayFabError> errorCallback)
        {
            Call((store, me) =>
            {
                // Any string, null included, is stored as given; PlayFab requires display names of
                // 3 to 25 characters that no other player of the title already uses.
                me.DisplayName = request.DisplayName;
                return new UpdateUserTitleDisplayNameResult();
            }, resultCallback, errorCallback);
        }

        /// <summary>A null value removes its key.</summary>
        public static void UpdateUserData(UpdateUserDataRequest request, Action<UpdateUserDataResult> resultCallback, Action<PlayFabError> errorCallback)
        {
            Call((store, me) =>
            {
                foreach (KeyValuePair<string, string> pair in request.Data ?? new Dictionary<string, string>())
                {
                    me.Data.Remove(pair.Key);
                    if (pair.Value != null)
                    {
                        me.Data[pair.Key] = new UserDataRecord { Value = pair.Value, Permission = request.Permission ?? UserDataPermission.Private };
                    }
                }
                return new UpdateUserDataResult();
            }, resultCallback, errorCallback);
        }

        public static void GetUserData(GetUserDataRequest request, Action<GetUserDataResult> resultCallback, Action<PlayFabError> errorCallback)
        {
            Call((store, me) => new GetUserDataResult
            {
                Data = Find(store, request.PlayFabId, me).Data
                    .Where(d => ((request.PlayFabId ?? me.Id) == me.Id || d.Value.Permission == UserDataPermission.Public) && (request.Keys == null || request.Keys.Contains(d.Key)))
                    .ToDictionary(d => d.Key, d => new UserDataRecord { Value = d.Value.Value, Permission = d.Value.Permission })
            }, resultCallback, errorCallback);
        }

        public static void GetPlayerStatistics(GetPlayerStatisticsRequest request, Action<GetPlayerStatisticsResult> resultCallback, Action<PlayFabError> errorCallback)
        {
            List<string> names = request.StatisticNames;
            Call((store, me) => new GetPlayerStatisticsResult
            {
                Statistics = me.Statistics.Where(s => names == null || names.Count == 0 || names.Contains(s.Key))
                    .Select(s => new StatisticValue { StatisticName = s.Key, Value = s.Value }).ToList()
            }, resultCallback, errorCallback);
        }

        public static void UpdatePlayerStatistics(UpdatePlayerStatisticsRequest request, Action<UpdatePlayerStatisticsResult> resultCallback, Action<PlayFabError> errorCallback)
        {
            Call((store, me) =>
            {
                (request.Statistics ?? new List<StatisticUpdate>()).ForEach(s => me.Statistics[s.StatisticName] = s.Value);
                return new UpdatePlayerStatisticsResult();
            }, resultCallback, errorCallback);
        }

        public static void GetPlayerProfile(GetPlayerProfileRequest request, Action<GetPlayerProfileResult> resultCallback, Action<PlayFabError> errorCallback)
        {
            Call((store, me) => new GetPlayerProfileResult { PlayerProfile = Profile(Find(store, request.PlayFabId, me), request.ProfileConstraints) }, resultCallback, errorCallback);
        }

        public static void GetPlayFabIDsFromFacebookIDs(GetPlayFabIDsFromFacebookIDsRequest request, Action<GetPlayFabIDsFromFacebookIDsResult> resultCallback, Action<PlayFabError> errorCallback)
        {
            List<string> ids = request.FacebookIDs ?? new List<string>();
            Call((store, me) => new GetPlayFabIDsFromFacebookIDsResult
            {
                Data = store.Accounts.Where(a => a.FacebookId() != null && ids.Contains(a.FacebookId()))
                    .Select(a => new FacebookPlayFabIdPair { FacebookId = a.FacebookId(), PlayFabId = a.Id }).ToList()
            }, resultCallback, errorCallback);
        }

        /// <summary>Up to MaxResultsCount entries (10 by default) centred on the player.</summary>
        public static void GetLeaderboardAroundPlayer(GetLeaderboardAroundPlayerRequest request, Action<GetLeaderboardAroundPlayerResult> resultCallback, Action<PlayFabError> errorCallback)
        {
            Call((store, me) =>
            {
                List<PlayerLeaderboardEntry> all = Rank(store.Accounts, me, request.StatisticName, request.ProfileConstraints);
                int count = Math.Min(request.MaxResultsCount ?? 10, all.Count);
                int at = all.FindIndex(e => e.PlayFabId == me.Id);
                return new GetLeaderboardAroundPlayerResult { Leaderboard = all.GetRange(Math.Max(0, Math.Min(at - count / 2, all.Count - count)), count) };
            }, resultCallback, errorCallback);
        }

        /// <summary>The top of the player and the accounts linked to the player's Facebook friends.</summary>
        public static void GetFriendLeaderboard(GetFriendLeaderboardRequest request, Action<GetLeaderboardResult> resultCallback, Action<PlayFabError> errorCallback)
        {
            Call((store, me) =>
            {
                // Friends come only from FB.FriendIds, and only for a player with a Facebook
                // login. PlayFab's version also counts the player's PlayFab friends list, and its
                // request has flags that choose Facebook and Steam friends.
                List<string> friends = me.FacebookId() == null ? new List<string>() : FB.FriendIds();
                IEnumerable<Account> circle = store.Accounts.Where(a => a == me || friends.Contains(a.FacebookId()));
                List<PlayerLeaderboardEntry> all = Rank(circle, me, request.StatisticName, request.ProfileConstraints);
                return new GetLeaderboardResult { Leaderboard = all.Take(request.MaxResultsCount ?? 10).ToList() };
            }, resultCallback, errorCallback);
        }

        private static void Login(string kind, string key, bool? create, Action<LoginResult> resultCallback, Action<PlayFabError> errorCallback)
        {
            Call((store, me) =>
            {
                // A missing TitleId goes to errorCallback here, whereas the PlayFab SDK throws
                // from the call itself.
                if (string.IsNullOrEmpty(PlayFabSettings.TitleId) || string.IsNullOrEmpty(key))
                {
                    throw new Failure(string.IsNullOrEmpty(key) ? "Invalid or missing " + kind + " login" : "Must have PlayFabSettings.TitleId set to call this method");
                }
                Account account = store.Accounts.FirstOrDefault(a => a.Logins.GetValueOrDefault(kind) == key);
                bool created = account == null;
                if (created)
                {
                    account = create == true ? new Account { Id = Guid.NewGuid().ToString("N").Substring(0, 16).ToUpperInvariant() } : throw new Failure("User not found");
                    account.Logins[kind] = key;
                    store.Accounts.Add(account);
                }
                _player = account.Id;
                return new LoginResult { PlayFabId = account.Id, NewlyCreated = created };
            }, resultCallback, errorCallback, false);
        }

        private static Account Find(Store store, string playFabId, Account me)
        {
            return playFabId == null ? me : store.Accounts.FirstOrDefault(a => a.Id == playFabId) ?? throw new Failure("Account not found: " + playFabId);
        }

        private static PlayerProfileModel Profile(Account account, PlayerProfileViewConstraints constraints)
        {
            return new PlayerProfileModel
            {
                DisplayName = constraints == null || constraints.ShowDisplayName ? account.DisplayName : null,
                Statistics = account.Statistics.Where(s => constraints != null && constraints.ShowStatistics)
                    .Select(s => new StatisticModel { Name = s.Key, Value = s.Value }).ToList()
            };
        }

        /// <summary>The accounts holding the statistic, and the player, best first (ties in store order).</summary>
        private static List<PlayerLeaderboardEntry> Rank(IEnumerable<Account> accounts, Account player, string statistic, PlayerProfileViewConstraints constraints)
        {
            return accounts
                .Where(a => a == player || a.Statistics.ContainsKey(statistic ?? ""))
                .OrderByDescending(a => a.Statistics.GetValueOrDefault(statistic ?? ""))
                .Select((a, i) => new PlayerLeaderboardEntry
                {
                    PlayFabId = a.Id,
                    DisplayName = a.DisplayName,
                    StatValue = a.Statistics.GetValueOrDefault(statistic ?? ""),
                    Position = i,
                    Profile = Profile(a, constraints)
                }).ToList();
        }

        private static void Call<T>(Func<Store, Account, T> body, Action<T> resultCallback, Action<PlayFabError> errorCallback, bool needsPlayer = true)
        {
            T result = default(T);
            try
            {
                WithStore(store =>
                {
                    Account me = store.Accounts.FirstOrDefault(a => a.Id == _player);
                    // With no player logged in, the error goes to errorCallback; the PlayFab SDK
                    // instead throws a PlayFabException from the call itself.
                    result = body(store, me ?? (needsPlayer ? throw new Failure("Must be logged in to call this method") : null));
                });
            }
            catch (Failure failure)
            {
                errorCallback?.Invoke(new PlayFabError { ErrorMessage = failure.Message });
                return;
            }
            // resultCallback runs before the API method returns, so code right after the call
            // already sees its result; the PlayFab SDK calls back later, once the web request
            // completes.
            resultCallback?.Invoke(result);
        }

        private static void WithStore(Action<Store> body)
        {
            string path = Environment.GetEnvironmentVariable("PLAYFAB_STORE");
            if (string.IsNullOrEmpty(path))
            {
                body(Memory);
                return;
            }
            for (int attempt = 0; ; attempt++)
            {
                try
                {
                    using (var file = new FileStream(path, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.None))
                    {
                        string text = new StreamReader(file, Encoding.UTF8, false, 4096, true).ReadToEnd();
                        Store store = JsonConvert.DeserializeObject<Store>(text) ?? new Store();
                        body(store);
                        string saved = JsonConvert.SerializeObject(store, Formatting.Indented);
                        if (saved != text)
                        {
                            byte[] bytes = Encoding.UTF8.GetBytes(saved);
                            file.SetLength(0);
                            file.Write(bytes, 0, bytes.Length);
                        }
                    }
                    return;
                }
                catch (IOException) when (attempt < 400)
                {
                    Thread.Sleep(10);
                }
            }
        }
    }
}
