using System;
using System.Collections.Generic;
using Facebook.Unity;
using UnityEngine;

/// <summary>
/// Signs the player in with Facebook and hands out profile pictures and the friend list.
/// </summary>
public class FacebookLogin : MonoBehaviour
{
    public static FacebookLogin Instance;

    public void Awake()
    {
        Instance = this;
    }

    /// <summary>
    /// Disclaimer's Start must have run first, so it sits before this component on the canvas.
    /// </summary>
    public void Start()
    {
        FB.Init(Disclaimer.ShowDisclaimer);
    }

    /// <summary>
    /// A cancelled or failed sign-in shows the dialog that offers to go on without Facebook.
    /// </summary>
    public void Login()
    {
        FB.LogInWithReadPermissions(new List<string> { "public_profile", "user_friends" }, result =>
        {
            if (result.Cancelled || !string.IsNullOrEmpty(result.Error) || !FB.IsLoggedIn)
            {
                AnonymousRegistration.BegUserToUseFacebook(true);
                return;
            }
            FB.API("/me?fields=name", HttpMethod.GET, me =>
            {
                var token = AccessToken.CurrentAccessToken;
                PlayfabLogin.LoginWithFacebook(token, token.UserId, (string)me.ResultDictionary["name"], success =>
                {
                    if (success)
                    {
                        transform.Find("Disclaimer").gameObject.SetActive(false);
                        transform.Find("MainMenu").gameObject.SetActive(true);
                        AnonymousRegistration.ShowNameDialog(false);
                    }
                    else
                    {
                        AnonymousRegistration.BegUserToUseFacebook(true);
                    }
                });
            });
        });
    }

    public static void GetProfilePic(string facebookId, Action<Sprite> callBack)
    {
        FB.API("/" + facebookId + "/picture?type=square&height=128&width=128", HttpMethod.GET, result =>
        {
            if (result.Texture != null)
            {
                callBack(Sprite.Create(result.Texture, new Rect(0, 0, result.Texture.width, result.Texture.height), new Vector2(0.5f, 0.5f)));
            }
        });
    }

    /// <summary>
    /// Does nothing for a player who is not signed in with Facebook.
    /// </summary>
    public static void GetMyProfilePic(Action<Sprite> callBack)
    {
        if (FB.IsLoggedIn)
        {
            GetProfilePic(AccessToken.CurrentAccessToken.UserId, callBack);
        }
    }

    public static void GetFriends(Action<List<FacebookFriend>> callBack)
    {
        if (!FB.IsLoggedIn)
        {
            return;
        }
        FB.API("/me/friends", HttpMethod.GET, result =>
        {
            var friends = new List<FacebookFriend>();
            foreach (Dictionary<string, object> friend in (List<object>)result.ResultDictionary["data"])
            {
                friends.Add(new FacebookFriend { Id = (string)friend["id"], DisplayName = (string)friend["name"] });
            }
            callBack(friends);
        });
    }
}
