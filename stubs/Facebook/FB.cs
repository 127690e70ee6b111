// Stand-in for the Facebook SDK: signs in as FB_USER, with FB_FRIENDS as the friends.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Newtonsoft.Json;
using UnityEngine;

namespace Facebook.Unity
{
    public static class FB
    {
        private static string _name;

        public static bool IsLoggedIn => AccessToken.CurrentAccessToken != null;

        /// <summary>
        /// In this stub, the callback runs at once inside Init. The Facebook SDK instead calls it
        /// later, when its own initialisation finishes.
        /// </summary>
        public static void Init(InitDelegate onInitComplete = null)
        {
            onInitComplete?.Invoke();
        }

        /// <summary>Signs in as FB_USER (`id:name`, default `1:Player`); `none` cancels the sign-in.</summary>
        public static void LogInWithReadPermissions(IEnumerable<string> permissions = null, FacebookDelegate<ILoginResult> callback = null)
        {
            KeyValuePair<string, string> user = User();
            if (user.Key == null)
            {
                AccessToken.CurrentAccessToken = null;
                callback?.Invoke(Answer(new Dictionary<string, object> { { "cancelled", true } }, cancelled: true));
                return;
            }
            AccessToken.CurrentAccessToken = new AccessToken(user.Key);
            _name = user.Value;
            Result result = Answer(new Dictionary<string, object> { { "user_id", user.Key }, { "access_token", AccessToken.CurrentAccessToken.TokenString } });
            result.AccessToken = AccessToken.CurrentAccessToken;
            callback?.Invoke(result);
        }

        /// <summary>Answers "/me", "/me/friends" and "/{id}/picture" (a blank texture of the width and height asked).</summary>
        public static void API(string query, HttpMethod method, FacebookDelegate<IGraphResult> callback = null)
        {
            query = query ?? "";
            string path = query.Split('?')[0].Trim('/');
            Result result;
            // No network request is made: a picture is always a blank texture of the requested
            // size (50 when the size is missing or out of range), and any other Graph path except
            // these two gives an error result.
            if (Regex.IsMatch(path, "^[^/]+/picture$"))
            {
                result = Answer(new Dictionary<string, object>());
                result.Texture = new Texture2D(Size(query, "width"), Size(query, "height"));
            }
            else if (path != "me" && path != "me/friends")
            {
                result = Answer(null, "Unsupported query: " + query);
            }
            else if (!IsLoggedIn)
            {
                result = Answer(null, "Not logged in");
            }
            else if (path == "me")
            {
                result = Answer(new Dictionary<string, object> { { "id", AccessToken.CurrentAccessToken.UserId }, { "name", _name } });
            }
            else
            {
                List<object> data = Pairs(Environment.GetEnvironmentVariable("FB_FRIENDS"))
                    .Select(f => (object)new Dictionary<string, object> { { "id", f.Key }, { "name", f.Value } }).ToList();
                result = Answer(new Dictionary<string, object> { { "data", data } });
            }
            callback?.Invoke(result);
        }

        /// <summary>
        /// No share dialog appears, unlike the SDK, and the result is never cancelled or failed;
        /// the callback just gets the arguments back.
        /// </summary>
        public static void ShareLink(Uri contentURL = null, string contentTitle = "", string contentDescription = "", Uri photoURL = null, FacebookDelegate<IShareResult> callback = null)
        {
            callback?.Invoke(Answer(new Dictionary<string, object>
            {
                { "contentURL", contentURL?.ToString() },
                { "contentTitle", contentTitle },
                { "contentDescription", contentDescription },
                { "photoURL", photoURL?.ToString() }
            }));
        }

        /// <summary>
        /// No request dialog appears, unlike the SDK: the request id is a fresh GUID and the
        /// recipients are echoed back as given.
        /// </summary>
        public static void AppRequest(string message, IEnumerable<string> to = null, IEnumerable<object> filters = null, IEnumerable<string> excludeIds = null, int? maxRecipients = null, string data = "", string title = "", FacebookDelegate<IAppRequestResult> callback = null)
        {
            callback?.Invoke(Answer(new Dictionary<string, object>
            {
                { "request", Guid.NewGuid().ToString("N") },
                { "message", message },
                { "title", title },
                { "data", data },
                { "to", to?.ToList() ?? new List<string>() }
            }));
        }

        internal static List<string> FriendIds()
        {
            return Pairs(Environment.GetEnvironmentVariable("FB_FRIENDS")).Select(f => f.Key).ToList();
        }

        private static KeyValuePair<string, string> User()
        {
            string value = Environment.GetEnvironmentVariable("FB_USER");
            if (string.Equals(value, "none", StringComparison.OrdinalIgnoreCase))
            {
                return default(KeyValuePair<string, string>);
            }
            List<KeyValuePair<string, string>> user = Pairs(value);
            return user.Count > 0 ? user[0] : new KeyValuePair<string, string>("1", "Player");
        }

        private static List<KeyValuePair<string, string>> Pairs(string value)
        {
            return (value ?? "").Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)
                .Select(p => p.Split(':', 2))
                .Select(p => new KeyValuePair<string, string>(p[0], p.Length > 1 ? p[1] : p[0])).ToList();
        }

        private static int Size(string query, string name)
        {
            Match size = Regex.Match(query, "[?&]" + name + "=([1-9][0-9]{0,3})(&|$)");
            return size.Success ? int.Parse(size.Groups[1].Value) : 50;
        }

        private static Result Answer(Dictionary<string, object> content, string error = null, bool cancelled = false)
        {
            content = content ?? new Dictionary<string, object> { { "error", error } };
            return new Result { Cancelled = cancelled, Error = error, ResultDictionary = content, RawResult = JsonConvert.SerializeObject(content) };
        }
    }
}
