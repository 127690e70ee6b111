/*
 * Logs the player into PlayFab with a Facebook token or anonymously with the Android device id. It
 * records the resulting PlayFab id on PlayfabManager and manages the title display name. Start
 * sets the title id and the static instance, so it must run before any login. An anonymous login
 * keeps its callback in a static field for OnSuccess, so a second call before the first finishes
 * replaces it. A newly created anonymous account opens the name dialog instead of calling back.
 * The display name is pushed once per device, tracked by a PlayerPrefs flag.
 */
using System.Collections;
using System.Collections.Generic;
using Facebook.Unity;
using PlayFab;
using PlayFab.ClientModels;
using UnityEngine;
using UnityEngine.SceneManagement;

public class PlayfabLogin : MonoBehaviour
{
    private static PlayfabLogin instance;

    /// <summary>
    /// Set by LoginAnonymously and invoked by OnSuccess, but only for accounts that already
    /// existed.
    /// </summary>
    private static System.Action _callBack;
    
    private void Start()
    {
        PlayFabSettings.TitleId = "YOUR_TITLE_ID";
        // Static methods cannot start coroutines, so LoadTestData uses this instance.
        instance = this;
    }

    /// <summary>
    /// CreateAccount is left unset, so this overload is for players who already have an account and
    /// only stores the PlayFab id.
    /// </summary>
    public static void LoginWithFacebook(AccessToken accessToken, System.Action<bool> callBack)
    {
        var request = new LoginWithFacebookRequest()
        {
            AccessToken = accessToken.TokenString,
        };

        PlayFabClientAPI.LoginWithFacebook(request, 
            result =>
            {
                PlayfabManager.Instance.PlayfabId = result.PlayFabId;
                print("Logged in with Facebook ");
                callBack(true);
            }, 
            error =>
            {
                print("playfab login error: " + error.ErrorMessage);
                callBack(false);
            });
    }

    /// <summary>
    /// Creates the account if needed, stores the Facebook id and name locally, and then writes them
    /// to PlayFab user data and the display name.
    /// </summary>
    public static void LoginWithFacebook(AccessToken accessToken, string facebookId, string name, System.Action<bool> callBack)
    {
        var request = new LoginWithFacebookRequest()
        {
            AccessToken = accessToken.TokenString,
            CreateAccount = true
        };

        PlayFabClientAPI.LoginWithFacebook(request, 
            result =>
            {
                PlayfabManager.Instance.PlayfabId = result.PlayFabId;
                PlayfabManager.Instance.FacebookId = facebookId;
                PlayfabManager.Instance.PlayerName = name;
                
                UpdatePlayerInfo(facebookId, name);
                
                print("Logged in with Facebook ");
                
                callBack(true);
            }, 
            error =>
            {
                print("playfab login error: " + error.ErrorMessage);
                callBack(false);
            });
    }

    private static void UpdatePlayerInfo(string facebookId, string name)
    {
        // Public permission lets other players read facebookId and playerName from this account's
        // user data.
        var userDataRequest = new UpdateUserDataRequest()
        {
            Data = new Dictionary<string, string>(){
                {"facebookId", facebookId},
                {"playerName" , name}},
            Permission = UserDataPermission.Public,
        };
        
        PlayFabClientAPI.UpdateUserData(userDataRequest, result =>
        {
            print("Facebook user data updated " + name + " " + facebookId);
        }, OnError);

        // Passing startGame false means this is skipped once the device flag is set, and the empty
        // callback would not be invoked anyway.
        SetPlayerDisplayName(name, false, () => {});


    }

    /// <summary>
    /// Once a name has been set on this device, later calls without startGame return at once. The
    /// name dialog of a new account passes startGame, so its name is always set and it calls back.
    /// </summary>
    public static void SetPlayerDisplayName(string name, bool startGame, System.Action callBack)
    {
        // A missing key reads as 0, so a fresh install always sends the request. The flag is per
        // device, not per account.
        if (!startGame && PlayerPrefs.GetInt("IsPlayerNameSet") == 1)
        {
            return;
        }

        var request = new UpdateUserTitleDisplayNameRequest
        {
            DisplayName = name
        };

        PlayFabClientAPI.UpdateUserTitleDisplayName(request, _ =>
        {
            // The flag is set only after the server accepts the name, so a failed attempt is
            // retried on the next call.
            PlayerPrefs.SetInt("IsPlayerNameSet", 1);
            PlayfabManager.Instance.PlayerName = name;
            
            if (startGame)
            {
                callBack();
            }
        },
        OnError);
    }
    
    public static void LoginAnonymously(System.Action callBack)
    {
        _callBack = callBack;
        // CreateAccount lets the first launch on a device register a new account keyed to
        // deviceUniqueIdentifier.
        var request = new LoginWithAndroidDeviceIDRequest()
        {
            AndroidDeviceId = SystemInfo.deviceUniqueIdentifier,
            CreateAccount = true,
        };
        LoginAndroid(request);
    }
    
    private static void LoginIOS(LoginWithIOSDeviceIDRequest request)
    {
        PlayFabClientAPI.LoginWithIOSDeviceID(request, OnSuccess, OnError);
    }
    
    private static void LoginAndroid(LoginWithAndroidDeviceIDRequest request)
    {
        PlayFabClientAPI.LoginWithAndroidDeviceID(request, OnSuccess, OnError);
    }
    
    private static void LoginEditor(LoginWithCustomIDRequest request)
    {
        PlayFabClientAPI.LoginWithCustomID(request, OnSuccess, OnError);
    }
    
    private static void OnSuccess(LoginResult result)
    {
        if (result.NewlyCreated)
        {
            // The name dialog takes over here; _callBack is not called for a new account.
            AnonymousRegistration.ShowNameDialog(true);
			PlayfabManager.Instance.PlayfabId = result.PlayFabId;
        }

        else { 
			PlayfabManager.Instance.PlayfabId = result.PlayFabId;
			// The name is fetched asynchronously while _callBack runs immediately, so PlayerName
			// may still be unset when the callback executes.
			PlayfabManager.GetPlayerName(name => PlayfabManager.Instance.PlayerName = name, result.PlayFabId);
			_callBack();
		}
        
        print("Playfab login success");
    }
    
    private static void OnError(PlayFabError error)
    {
        // Anonymous login errors are only printed; _callBack is never invoked on failure.
        print("playfab login error: " + error.ErrorMessage);
    }

    private static void StartGame()
    {
        print("--start game--");
		// Switches to the "Menu" scene.
		SceneManager.LoadScene("Menu");
    }
    
    private static void LoadTestData()
    {
        PlayfabFightResults.ReportWinGame();
        // Reports a win, then adds a fight record through the coroutine below.
        instance.StartCoroutine(AddTestFightRecord());
    }

    private static IEnumerator AddTestFightRecord()
    {
        // Waits three seconds after the win report before writing a fight record with fixed
        // values.
        yield return new WaitForSeconds(3);
        
        print("----xxxx-----");
        PlayfabFightRecord.UpdateFightRecordAsync(false, 1,2, "Xdhjs34", "12345678");
    }
}
