// Stand-in for Google Mobile Ads (GoogleMobileAds.Api): loads succeed at once unless
// MobileAds.AdsAvailable is false; shown ads log "[ad] ..." and raise their events in order. A full-screen
// ad pauses the player while it shows and resumes it after it closes (OnApplicationPause), as on a device.
using System;

namespace GoogleMobileAds.Api
{
    public static class MobileAds
    {
        /// <summary>
        /// Host switch: false makes every ad load fail.
        /// </summary>
        public static bool AdsAvailable { get; set; } = true;

        public static void Initialize(string appId)
        {
        }

        internal static void ResetStandIn()
        {
            AdsAvailable = true;
            RewardBasedVideoAd.instance = new RewardBasedVideoAd();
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
        private AdSize()
        {
        }

        public static readonly AdSize Banner = new AdSize();
    }

    public enum AdPosition
    {
        Top,
        Bottom,
    }

    public class Reward : EventArgs
    {
        public string Type { get; set; }
        public double Amount { get; set; }
    }

    public class AdFailedToLoadEventArgs : EventArgs
    {
        public string Message { get; set; }
    }

    /// <summary>
    /// Shared by the ad kinds: a load raises OnAdLoaded, or OnAdFailedToLoad when ads are unavailable.
    /// </summary>
    public abstract class AdBase
    {
        protected bool loaded;

        public event EventHandler<EventArgs> OnAdLoaded;
        public event EventHandler<AdFailedToLoadEventArgs> OnAdFailedToLoad;
        public event EventHandler<EventArgs> OnAdOpening;
        public event EventHandler<EventArgs> OnAdClosed;
        public event EventHandler<EventArgs> OnAdLeavingApplication;

        protected void Load()
        {
            if (MobileAds.AdsAvailable)
            {
                loaded = true;
                OnAdLoaded?.Invoke(this, EventArgs.Empty);
            }
            else
            {
                loaded = false;
                OnAdFailedToLoad?.Invoke(this, new AdFailedToLoadEventArgs { Message = "No fill" });
            }
        }

        /// <summary>
        /// Shows a loaded full-screen ad: logs it, uses the load up and raises opening. False when none
        /// is loaded.
        /// </summary>
        protected bool Open(string log)
        {
            if (!loaded)
            {
                return false;
            }
            loaded = false;
            Console.Out.WriteLine(log);
            UnityEngine.Engine.ApplicationPause(true);
            OnAdOpening?.Invoke(this, EventArgs.Empty);
            return true;
        }

        protected void RaiseClosed()
        {
            OnAdClosed?.Invoke(this, EventArgs.Empty);
            UnityEngine.Engine.ApplicationPause(false);
        }
    }

    /// <summary>
    /// Show logs "[ad] rewarded video shown" and raises opening, started, rewarded and closed; then it is
    /// not loaded until the next LoadAd.
    /// </summary>
    public class RewardBasedVideoAd : AdBase
    {
        internal static RewardBasedVideoAd instance = new RewardBasedVideoAd();

        public static RewardBasedVideoAd Instance { get { return instance; } }

        public event EventHandler<EventArgs> OnAdStarted;
        public event EventHandler<Reward> OnAdRewarded;

        internal RewardBasedVideoAd()
        {
        }

        public void LoadAd(AdRequest request, string adUnitId)
        {
            Load();
        }

        public bool IsLoaded()
        {
            return loaded;
        }

        public void Show()
        {
            if (!Open("[ad] rewarded video shown"))
            {
                return;
            }
            OnAdStarted?.Invoke(this, EventArgs.Empty);
            OnAdRewarded?.Invoke(this, new Reward { Type = "reward", Amount = 1 });
            RaiseClosed();
        }
    }

    /// <summary>
    /// Show logs "[ad] interstitial shown" and raises opening then closed; then it is not loaded.
    /// </summary>
    public class InterstitialAd : AdBase
    {
        public InterstitialAd(string adUnitId)
        {
        }

        public void LoadAd(AdRequest request)
        {
            Load();
        }

        public bool IsLoaded()
        {
            return loaded;
        }

        public void Show()
        {
            if (!Open("[ad] interstitial shown"))
            {
                return;
            }
            RaiseClosed();
        }

        public void Destroy()
        {
            loaded = false;
        }
    }

    /// <summary>
    /// A loaded banner logs "[ad] banner shown"; Destroy of a shown banner logs "[ad] banner removed".
    /// </summary>
    public class BannerView : AdBase
    {
        public BannerView(string adUnitId, AdSize adSize, AdPosition position)
        {
        }

        public void LoadAd(AdRequest request)
        {
            if (MobileAds.AdsAvailable)
            {
                Console.Out.WriteLine("[ad] banner shown");
            }
            Load();
        }

        public void Destroy()
        {
            if (loaded)
            {
                loaded = false;
                Console.Out.WriteLine("[ad] banner removed");
            }
        }
    }
}
