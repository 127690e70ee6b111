/*
 * Runs the opponent-choice screen. It sets webcam loudness once and re-requests menu music shortly
 * after each enable. It then swaps the PreFight panel for either the matchmaking (Connecting)
 * panel or the Friends panel.
 */
using Assets.OBVOVAN.Scripts.Audio;
using Assets.VideoChat;
using UnityEngine;
using UnityEngine.UI;

public class ChooseOpponentsType : MonoBehaviour
{
    public Toggle Random;
    public Toggle Friend;
    public GameObject Friends;
    public GameObject Connecting;
    public GameObject PreFight;
    public GameObject friend;

    public void Start()
    {
        FFLWebCamera.singleton.CorrectLoudness();
    }

    public void OnEnable()
    {
        // Each enable schedules one PlayMenu call 0.1 s later, so showing the panel again requests
        // the music again.
        Invoke("DelayedStart", 0.1f);        
    }
    private void DelayedStart()
    {
        FFLGlobalAudio.inst.PlayMenu();
    }

    public void Choose()
    {
        // With Random on, only the panels switch; unlike ActConnecting, this branch neither resets
        // the loading timer nor starts matchmaking.
        if (Random.isOn)
        {
            Connecting.SetActive(true);
            PreFight.SetActive(false);
        }
        else
        {
            Friends.SetActive(true);
            PreFight.SetActive(false);
        }
    }
    public void ActConnecting()
    {
        // Zeroes the shared LoadingAnimator counter first, so the Connecting panel's caption
        // starts from 0 sec.
        LoadingAnimator.ResetTime();
        PhotonVideoStreamer.Instance.StartRandomMatchMaking();
        Connecting.SetActive(true);
    }

    public void ActFriends()
    {
        Friends.SetActive(true);
    }
}
