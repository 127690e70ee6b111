/*
 * Fills one fight-record row: the player's name and rounds won on the left, and rounds lost and
 * the opponent on the right. The opponent's name and both pictures arrive later through callbacks
 * that write into this row.
 */
using Facebook.Unity;
using UnityEngine;
using UnityEngine.UI;

public class FightRecordRow : MonoBehaviour
{
    public void Setup(FightRecord record)
    {
        transform.Find("AvatarLeft/Text").GetComponent<Text>().text = PlayfabManager.Instance.PlayerName;

        transform.Find("AvatarLeft/Points").GetComponent<Text>().text = record.roundsWon.ToString();

        transform.Find("AvatarRight/Points").GetComponent<Text>().text = record.roundsLost.ToString();

        PlayfabManager.GetPlayerName(SetOpponentName, record.pfId);

        // An opponent without a Facebook id keeps the prefab's default picture.
        if (!string.IsNullOrEmpty(record.fbId))
        {
            FacebookLogin.GetProfilePic(record.fbId, GetOpponentProfilePic);
        }

        // The player's own picture is fetched only while a Facebook session is active.
        if (FB.IsLoggedIn)
        {
            FacebookLogin.GetMyProfilePic(GetMyProfilePic);
        }
    }

    private void GetMyProfilePic(Sprite sprite)
    {
        transform.Find("AvatarLeft/Mask/AvatarLeft").GetComponent<Image>().sprite = sprite;
    }

    private void GetOpponentProfilePic(Sprite sprite)
    {
        transform.Find("AvatarRight/Mask/AvatarRight").GetComponent<Image>().sprite = sprite;
    }

    private void SetOpponentName(string name)
    {
        transform.Find("AvatarRight/Text").GetComponent<Text>().text = name;
    }
}
