using GoogleMobileAds.Api;
using System;
using System.Collections;
using UnityEngine;

/// <summary>
/// Scene singleton that loads and shows rewarded, interstitial and banner ads, and reports whether
/// a rewarded view earned its reward.
/// </summary>
public class AdmobManager : GameObjectSingleton<AdmobManager>
{
  readonly string adAppId_Android = "YOUR_ANDROID_ADMOB_APP_ID";
  readonly string adAppId_IOS = "YOUR_IOS_ADMOB_APP_ID";

  readonly string adRewarVideodId_ANDROID = "YOUR_ANDROID_REWARDED_AD_UNIT_ID";
  readonly string adInterstitialId_ANDROID = "YOUR_ANDROID_INTERSTITIAL_AD_UNIT_ID";
  readonly string adBannerdId_ANDROID = "YOUR_ANDROID_BANNER_AD_UNIT_ID";

  readonly string adRewarVideodId_IOS = "YOUR_IOS_REWARDED_AD_UNIT_ID";
  readonly string adInterstitialId_IOS = "YOUR_IOS_INTERSTITIAL_AD_UNIT_ID";
  readonly string adBannerdId_IOS = "YOUR_IOS_BANNER_AD_UNIT_ID";

  RewardBasedVideoAd rewardBasedVideo = null;
  InterstitialAd interstitial = null;
  BannerView bannerView = null;

  Action<bool> OnRewardShowComplete = null;


  bool isRewarded = false;

  /// <summary>
  /// When no rewarded ad is ready, this starts a load and returns false so a later check can
  /// succeed. In the editor it always returns true.
  /// </summary>
  public bool CheckRewardBasedVideo()
  {
    if (!IsRwdAdLoaded())
    {
      RequestRewardBasedVideo();
      return false;
    }

    return true;
  }

  /// <summary>
  /// Returns false when nothing was shown this time; it requests a fresh interstitial instead.
  /// </summary>
  public bool CheckAndShowInterstitial()
  {
    if (!IsInterstitialAdLoaded())
    {
      RequestInterstitial();
      return false;
    }

    ShowInterstitialAd();
    return true;
  }

  /// <summary>
  /// The callback is stored before showing because the close handler reads it later, and a new call
  /// replaces any pending one. If no ad is loaded, nothing is shown and the callback is not
  /// invoked; a load starts instead.
  /// </summary>
  public void PlayReward(Action<bool> onCallback = null)
  {
    OnRewardShowComplete = onCallback;
    ShowRewardAd();
  }

  public void PlayBanner()
  {
    ShowBanner();
  }

  /// <summary>
  /// The field is cleared even when it is already null, so the next PlayBanner always builds a new
  /// view.
  /// </summary>
  public void DestroyBanner()
  {
    if (bannerView != null)
      bannerView.Destroy();

    bannerView = null;
  }

  /// <summary>
  /// Only Android and iPhone players get the configured IDs. Every other platform gets a fixed
  /// string.
  /// </summary>
  private string AdAppId
  {
    get
    {
      if (Application.platform == RuntimePlatform.Android)
        return adAppId_Android;
      else if (Application.platform == RuntimePlatform.IPhonePlayer)
        return adAppId_IOS;
      else
        return "pc";
    }
  }
  private string AdRewarVideodId
  {
    get
    {
      if (Application.platform == RuntimePlatform.Android)
        return adRewarVideodId_ANDROID;
      else if (Application.platform == RuntimePlatform.IPhonePlayer)
        return adRewarVideodId_IOS;
      else
        return "unexpected_platform";
    }
  }
  private string AdInterstitialId
  {
    get
    {
      if (Application.platform == RuntimePlatform.Android)
        return adInterstitialId_ANDROID;
      else if (Application.platform == RuntimePlatform.IPhonePlayer)
        return adInterstitialId_IOS;
      else
        return "unexpected_platform";
    }
  }
  private string AdBannerdId
  {
    get
    {
      if (Application.platform == RuntimePlatform.Android)
        return adBannerdId_ANDROID;
      else if (Application.platform == RuntimePlatform.IPhonePlayer)
        return adBannerdId_IOS;
      else
        return "unexpected_platform";
    }
  }


  protected void Start()
  {

    // Handlers are attached before the first load, so an early loaded or failed event still
    // reaches them.
    MobileAds.Initialize(AdAppId);
    // Get singleton reward based video ad reference.
    this.rewardBasedVideo = RewardBasedVideoAd.Instance;

    // Called when an ad request has successfully loaded.
    rewardBasedVideo.OnAdLoaded += this.HandleRewardBasedVideoLoaded;
    // Called when an ad request failed to load.
    rewardBasedVideo.OnAdFailedToLoad += this.HandleRewardBasedVideoFailedToLoad;
    // Called when an ad is shown.
    rewardBasedVideo.OnAdOpening += this.HandleRewardBasedVideoOpened;
    // Called when the ad starts to play.
    rewardBasedVideo.OnAdStarted += this.HandleRewardBasedVideoStarted;
    // Called when the user should be rewarded for watching a video.
    rewardBasedVideo.OnAdRewarded += this.HandleRewardBasedVideoRewarded;
    // Called when the ad is closed.
    rewardBasedVideo.OnAdClosed += this.HandleRewardBasedVideoClosed;
    // Called when the ad click caused the user to leave the application.
    rewardBasedVideo.OnAdLeavingApplication += this.HandleRewardBasedVideoLeftApplication;

    RequestRewardBasedVideo();

    RequestInterstitial();
  }

  /// <summary>
  /// Runs on resume only. RequestRewardBasedVideo skips the load if an ad is still ready.
  /// </summary>
  protected void OnApplicationPause(bool pauseStatus)
  {
    if (!pauseStatus)
    {
      //디바이스에 따라 보상형 광고가 일정 시간 경과 시 갱신되는 경우가 있음(ios)
      if (rewardBasedVideo != null)
      {
        RequestRewardBasedVideo();
      }
    }
  }




  //보상형 광고 로드
  private void RequestRewardBasedVideo()
  {
    // The editor never loads. IsRwdAdLoaded and ShowRewardAd report success there instead.
    if (Application.isEditor)
      return;

    // Skipping when an ad is already loaded keeps a ready ad from being replaced by a new request.
    if (IsRwdAdLoaded())
      return;

    AdRequest request = new AdRequest.Builder().Build();
    rewardBasedVideo.LoadAd(request, AdRewarVideodId);
  }

  //보상형 광고 로드 여부
  private bool IsRwdAdLoaded()
  {
    // The editor counts as always loaded, so reward flows run without real ads.
    if (Application.isEditor)
      return true;
    else if (rewardBasedVideo == null)
      return false;

    return rewardBasedVideo.IsLoaded();
  }

  private void ShowRewardAd()
  {
    if (Application.isEditor)
    {
      // In the editor the callback fires at once with true, so the reward is granted without
      // playing anything.
      OnRewardShowComplete?.Invoke(true);
      return;
    }

    if (IsRwdAdLoaded())
    {
      // Reset before Show so a reward from an earlier view cannot carry into this one. Only the
      // rewarded event sets it back to true.
      isRewarded = false;

      rewardBasedVideo.Show();
    }
    else
    {
      RequestRewardBasedVideo();
    }
  }

  // Handle the Rewarded Video finished event.
  private void HandleRewardBasedVideoClosed(object sender, EventArgs args)
  {
    // The result is read after a short wait rather than inside the close event, giving the
    // rewarded event time to set isRewarded.
    StartCoroutine(RewardDelay());
  }

  private IEnumerator RewardDelay()
  {
    // WaitForSeconds follows scaled time, so with Time.timeScale at zero the callback waits until
    // time resumes.
    yield return new WaitForSeconds(0.2f);
    // Passes false when the ad closed without a rewarded event, for example when it was skipped
    // early.
    OnRewardShowComplete?.Invoke(isRewarded);
  }

  public void HandleRewardBasedVideoLoaded(object sender, EventArgs args) { }

  public void HandleRewardBasedVideoFailedToLoad(object sender,
                                                 AdFailedToLoadEventArgs args) { }

  public void HandleRewardBasedVideoOpened(object sender, EventArgs args) { }

  public void HandleRewardBasedVideoStarted(object sender, EventArgs args) { }

  /// <summary>
  /// The flag set here is read by RewardDelay after the ad closes.
  /// </summary>
  private void HandleRewardBasedVideoRewarded(object sender, Reward args)
  {
    isRewarded = true;
  }

  public void HandleRewardBasedVideoLeftApplication(object sender, EventArgs args) { }






  //전면형 광고 로드
  void RequestInterstitial()
  {
    // Every request destroys the previous interstitial and builds a new one with fresh handlers,
    // so each shown ad is a new object.
    if (interstitial != null)
    {
      interstitial.Destroy();
      interstitial = null;
    }

    // Initialize an InterstitialAd.
    if (Application.platform == RuntimePlatform.Android)
      interstitial = new InterstitialAd(adInterstitialId_ANDROID);
    else if (Application.platform == RuntimePlatform.IPhonePlayer)
      interstitial = new InterstitialAd(adInterstitialId_IOS);
    else
      interstitial = new InterstitialAd("unexpected_platform");

    // Called when an ad request has successfully loaded.
    interstitial.OnAdLoaded += HandleOnAdLoaded_Interstitial;
    // Called when an ad request failed to load.
    interstitial.OnAdFailedToLoad += HandleOnAdFailedToLoad_Interstitial;
    // Called when an ad is shown.
    interstitial.OnAdOpening += HandleOnAdOpened_Interstitial;
    // Called when the ad is closed.
    interstitial.OnAdClosed += HandleOnAdClosed_Interstitial;
    // Called when the ad click caused the user to leave the application.
    interstitial.OnAdLeavingApplication += HandleOnAdLeavingApplication_Interstitial;

    // Create an empty ad request.
    AdRequest request = new AdRequest.Builder().Build();
    // Load the interstitial with the request.
    interstitial.LoadAd(request);
  }

  private bool IsInterstitialAdLoaded()
  {
    if (Application.isEditor)
      return true;

    // Outside the editor this relies on Start having already created an interstitial.
    return interstitial.IsLoaded();
  }

  private void ShowInterstitialAd()
  {
    if (Application.isEditor)
      return;

    if (interstitial.IsLoaded())
    {
      interstitial.Show();
    }
    else
    {
      RequestInterstitial();
    }
  }

  void HandleOnAdClosed_Interstitial(object sender, EventArgs args)
  {
    // Requesting on close keeps an interstitial loading for the next CheckAndShowInterstitial.
    RequestInterstitial();
  }

  public void HandleOnAdLoaded_Interstitial(object sender, EventArgs args) { }

  public void HandleOnAdFailedToLoad_Interstitial(object sender, AdFailedToLoadEventArgs args) { }

  public void HandleOnAdOpened_Interstitial(object sender, EventArgs args) { }

  public void HandleOnAdLeavingApplication_Interstitial(object sender, EventArgs args) { }





  //배너형 광고 로드
  void ShowBanner()
  {
    if (Application.isEditor)
      return;

    // The view is created once and reused, and later calls only load a fresh ad into it.
    // DestroyBanner resets the field so a new view is built.
    if (bannerView == null)
    {
      // Create the banner view.
      bannerView = new BannerView(AdBannerdId, AdSize.Banner, AdPosition.Bottom);

      // Called when an ad request has successfully loaded.
      bannerView.OnAdLoaded += HandleOnAdLoaded_Banner;
      // Called when an ad request failed to load.
      bannerView.OnAdFailedToLoad += HandleOnAdFailedToLoad_Banner;
      // Called when an ad is shown.
      bannerView.OnAdOpening += HandleOnAdOpened_Banner;
      // Called when the ad is closed.
      bannerView.OnAdClosed += HandleOnAdClosed_Banner;
      // Called when the ad click caused the user to leave the application.
      bannerView.OnAdLeavingApplication += HandleOnAdLeavingApplication_Banner;
    }

    // Load the banner with an empty request.
    bannerView.LoadAd(new AdRequest.Builder().Build());

  }


  public void HandleOnAdOpened_Banner(object sender, EventArgs args) { }

  public void HandleOnAdClosed_Banner(object sender, EventArgs args) { }

  public void HandleOnAdLeavingApplication_Banner(object sender, EventArgs args) { }

  public void HandleOnAdFailedToLoad_Banner(object sender, AdFailedToLoadEventArgs args) { }

  void HandleOnAdLoaded_Banner(object sender, EventArgs args) { }

}
