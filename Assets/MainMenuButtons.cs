/*
 * Wires up the main menu. It starts the menu music, then attaches click handlers that show or hide
 * child panels found by path, raise a Disconnect game event, or open the trophy case. Leaving the
 * trophy case also shows a rewarded ad. The PreFight panel appears one second after Start.
 */
using UnityEngine;
using UnityEngine.UI;
using Assets.OBVOVAN.Scripts.Audio;
using Assets.OBVOVAN.Scripts.Core;

public class MainMenuButtons : MonoBehaviour
{
    private void Start()
    {
        FFLGlobalAudio.inst.PlayMenu();
        // Each path must match the hierarchy; if a child is missing, Find returns null and the
        // GetComponent call on it throws.
        transform.Find("PreFight/LeaderBoardButton").GetComponent<Button>().onClick.AddListener(() =>
        {
            transform.Find("Leaderboard").gameObject.SetActive(true);
        });
        transform.Find("Leaderboard/Back").GetComponent<Button>().onClick.AddListener(() =>
        {
            transform.Find("Leaderboard").gameObject.SetActive(false);
        });
        transform.Find("PreFight/Blue/Button").GetComponent<Button>().onClick.AddListener(() =>
        {
            transform.Find("FriendList").gameObject.SetActive(true);
        });
        transform.Find("PreFight/ProfileButton").GetComponent<Button>().onClick.AddListener(() =>
        {
            transform.Find("Profile").gameObject.SetActive(true);
        });
        transform.Find("Profile/Back").GetComponent<Button>().onClick.AddListener(() =>
        {
            transform.Find("Profile").gameObject.SetActive(false);
        });
        transform.Find("Profile/TutorialButton").GetComponent<Button>().onClick.AddListener(() =>
        {
            transform.Find("Tutorial").gameObject.SetActive(true);
        });
        transform.Find("Profile/TrophyCase/Button").GetComponent<Button>().onClick.AddListener(() =>
        {
            GetComponent<TrophyCase>().ShowTrophyCase(true);
        });
        transform.Find("Connecting/Back").GetComponent<Button>().onClick.AddListener(() =>
        {
            GameEventManager.Instance.RaiseEvent(GameEventType.Disconnect, this, null);
            transform.Find("Connecting").gameObject.SetActive(false);
        });
        transform.Find("TrophyCase/Back").GetComponent<Button>().onClick.AddListener(() =>
        {
            transform.Find("TrophyCase").gameObject.SetActive(false);
            // Every close of the trophy case requests a rewarded ad.
            Ads.inst.ShowRewardedAd();
        });

        // Invoke finds ShowMenu by its name string, so renaming the method stops the delayed call
        // without any compile error.
        Invoke("ShowMenu", 1f);
    }

    private void ShowMenu()
    {
        transform.Find("PreFight").gameObject.SetActive(true);
    }
}
