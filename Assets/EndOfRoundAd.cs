/*
 * Reacts to each EndRound event by showing a round panel with a three-second countdown. A banner
 * ad is shown partway through, and the panel then hands over to BannerAdScreen. The panel
 * references set in Start live in static fields, and the subscription made in Awake is dropped in
 * OnDestroy.
 */
using FaceTrackerExample;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class EndOfRoundAd : MonoBehaviour
{
    private static EndOfRoundAd _instance;

    private GoogleAdmob _admob;

    private AdmobBannerAd _bannerAd;
    private static Transform _dialog;
    private static Text _counter;
    private static Text _roundText;

    private void Awake()
    {
        _instance = this;

        _admob = GetComponent<GoogleAdmob>();

        GameEventManager.Instance.Subscribe(GameEventType.EndRound, OnEndRound);

        _bannerAd = GetComponent<AdmobBannerAd>();
    }

    private void Start()
    {
        _dialog = _instance.transform.Find("EndRoundPanel");

        _counter = _dialog.Find("CountDownText").GetComponent<Text>();

        _roundText = _dialog.Find("RoundText").GetComponent<Text>();
    }

    private void ShowDialog(int round)
    {
        _roundText.text = "Round " + round;

        StartCoroutine(CountDown());

        _dialog.gameObject.SetActive(true);
    }

    private void OnEndRound(object sender, GameEventArgs args)
    {
        // Delays the panel by half a second; Invoke finds the method by its name string.
        Invoke("ShowDialog", 0.5f);
    }

    private void ShowDialog()
    {
        // The panel announces the next round: Rounds 2 gives "Round 3", while Rounds 3 gives 4,
        // which returns early and shows nothing.
        var round = GlobalParams.Rounds + 1;

        if (round == 4)
        {
            // Is the last round
            return;
        }

        ShowDialog(round);
    }

    private IEnumerator CountDown()
    {
        _counter.text = "3";

        yield return new WaitForSeconds(1);

        _counter.text = "2";

        yield return new WaitForSeconds(1);

        // The ad appears with one second of the countdown left, before BannerAdScreen replaces the
        // panel.
        _bannerAd.ShowAd ();

        _counter.text = "1";

        yield return new WaitForSeconds(1);

        GetComponent<BannerAdScreen>().ShowBannerAdScreen();

        _dialog.gameObject.SetActive(false);
    }

    void OnDestroy()
    {
        GameEventManager.Instance.Unsubscribe(GameEventType.EndRound, OnEndRound);
    }
}
