/*
 * Requests a rewarded video through the shared AdMob instance and shows it if it is loaded when
 * checked.
 */
using GoogleMobileAds.Api;
using UnityEngine;

namespace Assets.OBVOVAN.Scripts.Core
{
    /// <summary>
    /// Shows the menu's rewarded video ads.
    /// </summary>
    public class Ads : MonoBehaviour
    {
        public static Ads inst;

        public string rewardedAdUnitId = "YOUR_ADMOB_REWARDED_AD_UNIT_ID";

        public void Awake()
        {
            inst = this;
        }

        public void ShowRewardedAd()
        {
            var ad = RewardBasedVideoAd.Instance;
            ad.LoadAd(new AdRequest.Builder().Build(), rewardedAdUnitId);
            // The check runs right after the load request, so an ad shows only if one had finished
            // loading by then.
            if (ad.IsLoaded())
            {
                ad.Show();
            }
        }
    }
}
