/*
 * Builds the friend list once at start. It fetches the Facebook friends, asks PlayFab which of
 * their ids have accounts, and adds a row under the scroll view's content for each match.
 */
using System.Collections.Generic;
using PlayFab;
using PlayFab.ClientModels;
using UnityEngine;

/// <summary>
/// Fills the friend list with a row per Facebook friend who has a PlayFab account.
/// </summary>
public class FriendList : MonoBehaviour
{
    private void Start()
    {
        var content = transform.Find("ScrollView/Viewport/Content");
        var rowPrefab = Resources.Load<GameObject>("UIPrefabs/FriendListRow");

        FacebookLogin.GetFriends(friends =>
        {
            var request = new GetPlayFabIDsFromFacebookIDsRequest { FacebookIDs = new List<string>() };
            foreach (var friend in friends)
            {
                request.FacebookIDs.Add(friend.Id);
            }

            PlayFabClientAPI.GetPlayFabIDsFromFacebookIDs(request, result =>
            {
                foreach (var pair in result.Data)
                {
                    // A friend with no PlayFab account gets no row.
                    if (string.IsNullOrEmpty(pair.PlayFabId))
                    {
                        continue;
                    }
                    var row = Instantiate(rowPrefab);
                    // The Facebook id in the reply finds the friend again, so the row gets the
                    // display name and the id for the picture.
                    row.GetComponent<FriendListRow>().Setup(friends.Find(f => f.Id == pair.FacebookId), pair.PlayFabId);
                    row.transform.SetParent(content, false);
                }
            }, PlayfabManager.OnError);
        });
    }
}
