/*
 * Loads and shows one full-screen interstitial ad at a time and tells PhotonVideoStreamer when it
 * opens and closes. CreateInterstitialAd replaces any current ad with a new one, attaches its
 * event handlers and starts loading it. ShowInterstitialAd runs a coroutine that checks each frame
 * until the ad reports loaded, shows it, and then waits on the _isMainthread flag. The close and
 * load-failure callbacks set that flag and destroy the ad, which ends the wait.
 */
using System.Collections;
using System.Collections.Generic;
using GoogleMobileAds.Api;
using UnityEngine;

public class GoogleAdmob : MonoBehaviour
{
    /// <summary>
    /// The one ad this component owns; DestroyFullScreenAd sets it back to null.
    /// </summary>
    private InterstitialAd _fullScreenAd;
    /// <summary>
    /// Set true by OnAdClosed or OnAdFailed; the show coroutine clears it before showing and again
    /// after the close is seen.
    /// </summary>
    private bool _isMainthread;

    private void Awake()
    {

    }

    private void Start()
    {
        string appId = "YOUR_ADMOB_APP_ID";
        MobileAds.Initialize(appId);
    }

    public void CreateInterstitialAd()
    {
        DestroyFullScreenAd();

        string adUnitId = "YOUR_ADMOB_INTERSTITIAL_AD_UNIT_ID";

        if (_fullScreenAd != null)
        {
            _fullScreenAd.Destroy();
        }

        // A new InterstitialAd is made for each load, and the handlers are attached before LoadAd
        // so the load result reaches this component.
        _fullScreenAd = new InterstitialAd(adUnitId);
        RegisterFullScreenAdCallbacks();

        // create our request used to load the ad.
        AdRequest request = new AdRequest.Builder().Build();

        // send the request to load the ad.
        _fullScreenAd.LoadAd(request);
    }

    public void ShowInterstitialAd()
    {
        StartCoroutine(ShowFullScreenAd());
    }

    private void RegisterFullScreenAdCallbacks()
    {
        // Register for ad events.
        _fullScreenAd.OnAdLoaded += (sender, args) => OnAdLoaded(sender, args);
        _fullScreenAd.OnAdClosed += (sender, args) => OnAdClosed(sender, args);
        _fullScreenAd.OnAdOpening += (sender, args) => OnAdOpened(sender, args);
        _fullScreenAd.OnAdFailedToLoad += (sender, args) => OnAdFailed(sender, args);
        _fullScreenAd.OnAdLeavingApplication += (sender, args) => OnAdClicked(sender, args);
    }

    /// <summary>
    /// With no ad the coroutine ends at once and the streamer is not notified. Otherwise a show
    /// request made before loading finishes waits one frame at a time.
    /// </summary>
    private IEnumerator ShowFullScreenAd()
    {
        if (_fullScreenAd == null)
        {
            yield break;
        }

        while (FullScreenAdIsNotReady())
        {
            yield return null;
        }

        // A load failure while waiting has already set the flag; it is cleared so that this ad's
        // own close is awaited.
        _isMainthread = false;
        _fullScreenAd.Show();
        // The streamer hears FullscreenAdOpened right after Show, and FullscreenAdClosed only
        // after a close or failure callback sets the flag.
        PhotonVideoStreamer.Instance.FullscreenAdOpened();

        while (!_isMainthread)
        {
            yield return null;
        }

        PhotonVideoStreamer.Instance.FullscreenAdClosed();
        _isMainthread = false;
    }

    private bool FullScreenAdIsNotReady()
    {
        return _fullScreenAd == null || !_fullScreenAd.IsLoaded();
    }

    #region callbacks
    private void OnAdLoaded(object sender, System.EventArgs args)
    {
        print("OnAdLoaded");
    }

    private void OnAdClosed(object sender, System.EventArgs args)
    {
        // Setting the flag releases the show coroutine; the ad is then destroyed, so the next show
        // needs a new CreateInterstitialAd.
        _isMainthread = true;
        print("OnAdClosed");
        DestroyFullScreenAd();
    }

    private void OnAdOpened(object sender, System.EventArgs args)
    {
        print("OnAdOpened");
    }

    private void OnAdFailed(object sender, AdFailedToLoadEventArgs args)
    {
        _isMainthread = true;
        print("OnAdFailed " + args.Message);
        DestroyFullScreenAd();
    }

    private void OnAdClicked(object sender, System.EventArgs args)
    {
        print("OnAdClicked");
        DestroyFullScreenAd();
    }
    #endregion

    private void DestroyFullScreenAd()
    {
        if (_fullScreenAd != null)
        {
            _fullScreenAd.Destroy();
            _fullScreenAd = null;
        }
    }
}
