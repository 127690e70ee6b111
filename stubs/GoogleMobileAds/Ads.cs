// Stand-in for the mobile ads SDK: every ad loads at once, and showing one opens and closes it.
using System;

namespace GoogleMobileAds.Api
{
    /// <summary>A full-screen ad: loading raises OnAdLoaded; Show raises OnAdOpening then OnAdClosed and uses the ad up.</summary>
    public abstract class FullScreenAd
    {
        protected bool loaded;

        public event EventHandler<EventArgs> OnAdLoaded;
        public event EventHandler<EventArgs> OnAdOpening;
        public event EventHandler<EventArgs> OnAdClosed;

        protected void Load()
        {
            loaded = true;
            OnAdLoaded?.Invoke(this, EventArgs.Empty);
        }

        public bool IsLoaded()
        {
            return loaded;
        }

        /// <summary>
        /// Here OnAdOpening and OnAdClosed both fire inside this call, unlike the SDK, where the ad
        /// is displayed and OnAdClosed comes only when the user dismisses it.
        /// </summary>
        public void Show()
        {
            if (loaded)
            {
                loaded = false;
                OnAdOpening?.Invoke(this, EventArgs.Empty);
                OnAdClosed?.Invoke(this, EventArgs.Empty);
            }
        }
    }

    public class InterstitialAd : FullScreenAd
    {
        public InterstitialAd(string adUnitId)
        {
        }

        #pragma warning disable CS0067 // an ad here never fails nor leaves the game
        public event EventHandler<AdFailedToLoadEventArgs> OnAdFailedToLoad;
        public event EventHandler<EventArgs> OnAdLeavingApplication;
        #pragma warning restore CS0067

        public void LoadAd(AdRequest request)
        {
            Load();
        }

        public void Destroy()
        {
            loaded = false;
        }
    }

    /// <summary>A loaded banner is shown, as the SDK shows a banner once it loads; Hide and Show toggle it.</summary>
    public class BannerView
    {
        private bool _loaded;

        public BannerView(string adUnitId, AdSize adSize, AdPosition position)
        {
        }

        public bool IsShown { get; private set; }

        public void LoadAd(AdRequest request)
        {
            _loaded = true;
            IsShown = true;
        }

        public void Show()
        {
            IsShown = _loaded;
        }

        public void Hide()
        {
            IsShown = false;
        }

        public void Destroy()
        {
            _loaded = false;
            IsShown = false;
        }
    }

    public class RewardBasedVideoAd : FullScreenAd
    {
        private RewardBasedVideoAd()
        {
        }

        public static RewardBasedVideoAd Instance { get; } = new RewardBasedVideoAd();

        public void LoadAd(AdRequest request, string adUnitId)
        {
            Load();
        }
    }

    public static class MobileAds
    {
        /// <summary>
        /// Does nothing in this stub, while the SDK uses the app id to start itself up.
        /// </summary>
        public static void Initialize(string appId)
        {
        }
    }

    public class AdRequest
    {
        private AdRequest()
        {
        }

        public class Builder
        {
            public AdRequest Build()
            {
                return new AdRequest();
            }
        }
    }

    public class AdSize
    {
        public static readonly AdSize Banner = new AdSize();

        private AdSize()
        {
        }
    }

    public enum AdPosition
    {
        Top,
        Bottom
    }
}
