// Stand-in for the Facebook SDK's access token and result types.
using System.Collections.Generic;
using UnityEngine;

namespace Facebook.Unity
{
    public delegate void InitDelegate();

    public delegate void FacebookDelegate<T>(T result) where T : IResult;

    public enum HttpMethod
    {
        GET,
        POST,
        DELETE
    }

    public interface IResult
    {
        bool Cancelled { get; }
        string Error { get; }
        string RawResult { get; }
        IDictionary<string, object> ResultDictionary { get; }
    }

    public interface ILoginResult : IResult
    {
        AccessToken AccessToken { get; }
    }

    public interface IGraphResult : IResult
    {
        Texture2D Texture { get; }
    }

    public interface IShareResult : IResult
    {
    }

    public interface IAppRequestResult : IResult
    {
    }

    /// <summary>
    /// In this stub one class serves every result kind, so a login result also has a Texture
    /// property; the SDK uses a separate class for each kind.
    /// </summary>
    internal class Result : ILoginResult, IGraphResult, IShareResult, IAppRequestResult
    {
        public bool Cancelled { get; set; }
        public string Error { get; set; }
        public string RawResult { get; set; }
        public IDictionary<string, object> ResultDictionary { get; set; }
        public AccessToken AccessToken { get; set; }
        public Texture2D Texture { get; set; }
    }

    /// <summary>The token string is "token-" and the user id, so the backend stand-in knows whose it is.</summary>
    public class AccessToken
    {
        private const string Prefix = "token-";

        internal AccessToken(string userId)
        {
            UserId = userId;
            TokenString = Prefix + userId;
        }

        public static AccessToken CurrentAccessToken { get; internal set; }

        public string TokenString { get; private set; }

        public string UserId { get; private set; }

        internal static string UserIdOf(string tokenString)
        {
            return tokenString != null && tokenString.StartsWith(Prefix) ? tokenString.Substring(Prefix.Length) : null;
        }
    }
}
