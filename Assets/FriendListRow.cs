using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One Facebook friend with a PlayFab account; a tap asks to fight them.
/// </summary>
public class FriendListRow : MonoBehaviour
{
    public string PlayfabId;
    public Sprite ProfilePic;
    public FacebookFriend FacebookFriend;

    /// <summary>
    /// Called right after Instantiate, before Start.
    /// </summary>
    public void Setup(FacebookFriend friend, string playfabId)
    {
        FacebookFriend = friend;
        PlayfabId = playfabId;
        transform.Find("Name").GetComponent<Text>().text = friend.DisplayName;

        FacebookLogin.GetProfilePic(friend.Id, sprite =>
        {
            ProfilePic = sprite;
            transform.Find("Avatar").GetComponent<Image>().sprite = sprite;
        });

        GetComponent<Button>().onClick.AddListener(() =>
        {
            var dialog = FindObjectOfType<FightFriendDialog>();
            dialog.ShowDialog(this);
            dialog.transform.Find("ConfirmFightPanel").gameObject.SetActive(true);
        });
    }
}
