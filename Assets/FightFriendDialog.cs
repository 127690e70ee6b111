/*
 * Confirms a challenge against a chosen friend. The left avatar is filled once with the player's
 * own name and picture. ShowDialog fills the right side and remembers the friend's id, and Confirm
 * sends the challenge with that id.
 */
using UnityEngine;
using UnityEngine.UI;

public class FightFriendDialog : MonoBehaviour
{
    private Transform _left;
    private Transform _right;

    private string _friendPlayfabId;

    private void Start()
    {
        _left = transform.Find("ConfirmFightPanel/Panel/Versus/AvatarLeft");
        _right = transform.Find("ConfirmFightPanel/Panel/Versus/AvatarRight");

        transform.Find("ConfirmFightPanel/Panel/Cancel").GetComponent<Button>().onClick.AddListener(() =>
        {
            HideDialog();
        });

        transform.Find("ConfirmFightPanel/Panel/Confirm").GetComponent<Button>().onClick.AddListener(() =>
        {
            // The waiting screen opens right away without waiting for this reply; FightData is set
            // only when the challenge callback arrives.
            PlayfabFriendChallenge.ChallengeFriend(_friendPlayfabId, (fightData) =>
            {
                WaitingForFriendScreen.FightData = fightData;
            });

            transform.Find("WaitingForFriend").gameObject.SetActive(true);

            HideDialog();
        });

        _left.Find("Name").GetComponent<Text>().text = PlayfabManager.Instance.PlayerName;

        FacebookLogin.GetMyProfilePic((sprite) =>
        {
            _left.Find("Mask/AvatarLeft").GetComponent<Image>().sprite = sprite;
        });
    }

    public void ShowDialog(FriendListRow friend)
    {
        // Confirm reads this id, so ShowDialog must run before Confirm is pressed; otherwise the
        // challenge is sent with a null id.
        _friendPlayfabId = friend.PlayfabId;

        _right.Find("Mask/AvatarRight").GetComponent<Image>().sprite = friend.ProfilePic;
        _right.Find("Name").GetComponent<Text>().text = friend.FacebookFriend.DisplayName;
    }

    private void HideDialog()
    {
        transform.Find("ConfirmFightPanel").gameObject.SetActive(false);
    }
}
