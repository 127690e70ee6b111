/*
 * Shows a full-screen countdown over a banner ad, then hides the ad, tells the video streamer the
 * ad closed, and resets the counter for next time.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class BannerAdScreen : MonoBehaviour
{
    private AdmobBannerAd _bannerAd;
    private Text _counterText;

    void Start()
    {
        _counterText = transform.Find("BannerAdScreen/CounterText").GetComponent<Text>();
        _bannerAd = GetComponent<AdmobBannerAd>();
    }

    public void ShowBannerAdScreen()
    {
        transform.Find("BannerAdScreen").gameObject.SetActive(true);
        StartCoroutine(StartCountDown());
    }

    private IEnumerator StartCountDown()
    {
        // The starting label stays for one second, then the counter runs from 6 down to 1 at one
        // second each, so the screen stays up for about seven seconds.
        yield return new WaitForSeconds(1);

        for (int i = 6; i > 0; i--)
        {
            _counterText.text = i.ToString();

            yield return new WaitForSeconds(1);
        }

        _bannerAd.HideAd();

        PhotonVideoStreamer.Instance.FullscreenAdClosed();

        transform.Find("BannerAdScreen").gameObject.SetActive(false);

        _counterText.text = 6.ToString();
    }
}
