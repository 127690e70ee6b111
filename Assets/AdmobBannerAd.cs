/*
 * Creates and loads one AdMob banner at the bottom of the screen on the first show, then only
 * shows or hides it. The banner is destroyed with the component.
 */
using GoogleMobileAds.Api;
using UnityEngine;

/// <summary>
/// The banner shown between rounds.
/// </summary>
public class AdmobBannerAd : MonoBehaviour
{
    public string adUnitId = "YOUR_ADMOB_BANNER_AD_UNIT_ID";

    private BannerView _banner;

    public void ShowAd()
    {
        // Hiding keeps the banner, so later shows reuse it without a new request.
        if (_banner == null)
        {
            _banner = new BannerView(adUnitId, AdSize.Banner, AdPosition.Bottom);
            _banner.LoadAd(new AdRequest.Builder().Build());
        }
        _banner.Show();
    }

    public void HideAd()
    {
        if (_banner != null)
        {
            _banner.Hide();
        }
    }

    private void OnDestroy()
    {
        if (_banner != null)
        {
            _banner.Destroy();
        }
    }
}
