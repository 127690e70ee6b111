/*
 * Hooks the friend list's invite button to open a Facebook app request dialog with a fixed message
 * and title, leaving the recipients for the user to pick, and logs the raw result.
 */
using Facebook.Unity;
using UnityEngine;
using UnityEngine.UI;

public class InviteFacebookFriend : MonoBehaviour
{
    private static FacebookDelegate<IAppRequestResult> HandleAppRequestResult = result
        =>
        {
            Debug.Log(result.RawResult);
        };

    private void Start()
    {
        transform.Find("FriendList/InviteButton").GetComponent<Button>().onClick.AddListener(InviteFacebookFriends);
    }

    private void InviteFacebookFriends()
    {
        FB.AppRequest("Come fight me in this real time video boxing game!", null, null, null, null, null, "Select friends to invite", HandleAppRequestResult);
    }
}
