/*
 * Drives the game-over screen: a countdown offers to continue by rewarded ad, by spending a heart
 * or after buying one, and when it runs out the result is saved to the server and a result view is
 * shown. Show resets the count, fills the preview texts and starts the StartRetry coroutine. Every
 * continue path stops that coroutine first, and paths that do not continue restart it from the
 * remaining count. The result view can double part of the reward with an ad, which saves the extra
 * coins and then plays a coin-collecting animation.
 */
using System.Collections;
using System.Collections.Generic;
using Lib.TweenAnimation;
using UnityEngine;

public class GameOverPopup : UEPopup
{
    [SerializeField] private GameObject            retryObj;

    [SerializeField] private GameObject            extraLifeAdObj;
    [SerializeField] private GameObject            extraLifeUseObj;
    [SerializeField] private GameObject            extraLifeBuyObj;

    [SerializeField] private TMPro.TextMeshProUGUI countText;
    [SerializeField] private GameObject resultObj;

    [SerializeField] private GameObject resultBonusObj;
    [SerializeField] private TMPro.TextMeshProUGUI gainCoinText;
    [SerializeField] private TMPro.TextMeshProUGUI userBonusCoinText;
    [SerializeField] private TMPro.TextMeshProUGUI adBounsCoinText;

    [SerializeField] private RectTransform bonusCoinParent;
    [SerializeField] private RectTransform bonusCoinTarget;

    /// <summary>
    /// Bounds for the random anchored position of each bonus coin; Random.Range with ints excludes
    /// the max, so x falls in -400..399 and y in -600..-126.
    /// </summary>
    private readonly int bonusCoinSpawnMaxY = -125;
    private readonly int bonusCoinSpawnMinY = -600;

    private readonly int bonusCoinSpawnMaxX = 400;
    private readonly int bonusCoinSpawnMinX = -400;


    private List<RectTransform> bonusCoins;

    /// <summary>
    /// Seconds left to decide on continuing. StartRetry and OnClickRetryCountDown both decrement
    /// it, and StartRetry does not reset it, so a restarted countdown resumes where it stopped.
    /// </summary>
    private int retryCount = 9;
    /// <summary>
    /// Extra coins earned by the bonus ad, set just before SendResultBonus sends them and read
    /// again by the coin animation.
    /// </summary>
    private double adBonusCoin;

    /// <summary>
    /// Set from the state of the last SaveGameResult call for the game result.
    /// </summary>
    private bool resultSent;

    private Vector3 velocity;

    public static GameOverPopup ShowPopup()
    {
        var popup = GetInstantiateComponent<GameOverPopup>("Prefabs/Popups/GameOverPopup");
        popup.Show();

        return popup;
    }

    public void Show()
    {
        base.Show(DEFAULT_TWEEN_DURATION);

        // InitData must run before the coroutine starts, because StartRetry counts down from the
        // retryCount it resets to 9.
        InitData();

        StartCoroutine(StartRetry());
    }

    public void Hide()
    {
        base.Hide(DEFAULT_TWEEN_DURATION);
    }

    public void OnClickHome()
    {
        SoundManager.Instance.PlayButtonClick();
        LobbyUI.NeedUpdateUserInfo = true;
        DataManager.Instance.AccGameOverCount++;
        GameManager.Instance.MoveToScene(Scene.LOBBY);

        var chapterMeta = MetaDataManager.Instance.GetChapterMeta((int)GameManager.Instance.SelectedChapterId);
        // Random.Range(0, 100) gives 0..99, so an ad_fail of 30 shows the interstitial on about 30
        // of 100 home returns; a missing chapter meta never shows one.
        if (DataManager.Instance.CanPlayInterstitial() && chapterMeta != null && Random.Range(0, 100) < chapterMeta.ad_fail )
        {
            AdmobManager.Instance.CheckAndShowInterstitial();
        }

        Hide();
    }

    public void OnClickRetryAd()
    {
        SoundManager.Instance.PlayButtonClick();

        if (AdmobManager.Instance.CheckRewardBasedVideo())
        {
            // The countdown is paused while the ad plays, so it cannot run out and send the result
            // mid-video.
            StopAllCoroutines();
            AdmobManager.Instance.PlayReward((success) =>
            {
                if (success)
                {
                    InGameManager.Instance.ReadyToContinuePlay();
                    Hide();
                }
                else
                {
                    // A failed or skipped ad resumes the countdown with the seconds that were
                    // left.
                    StartCoroutine(StartRetry());
                }
            });
        }
        else
        {
            // With no video the countdown keeps running.
            MessagePopup.ShowPopup("Sorry,\nThere are no videos available.", "OK", null, null, null);
        }
    }

    public void OnClickRetryHeart()
    {
        SoundManager.Instance.PlayButtonClick();

        StopAllCoroutines();
        // Counting a used heart lowers the available total that StartRetry computes as heart -
        // UseHeart + GetHeart.
        InGameManager.Instance.UseHeart++;
        InGameUI.Instance.UpdateHeartText();
        InGameManager.Instance.ReadyToContinuePlay();
        Hide();
    }

    public void OnClickBuyHeart()
    {
        SoundManager.Instance.PlayButtonClick();

        // The countdown stays stopped for the whole purchase flow; each outcome below, success or
        // not, restarts StartRetry, which recomputes whether the use or buy button is shown.
        StopAllCoroutines();

        var shopData = MetaDataManager.Instance.CashShops.Find(shop => shop.id == 80003);
        if (shopData != null)
        {
            PurchaseManager.Instance.BuyItem(shopData.product_id, (result, orderId) =>
            {
                if (result)
                {
                    // The store purchase is confirmed with the server through its order id before
                    // the heart display is refreshed.
                    NetworkManager.Instance.PaymentCash(shopData.product_id, orderId, (state, payment) =>
                    {
                        if (state == NetworkState.SUCCESS)
                        {
                            InGameUI.Instance.UpdateHeartText();
                            StartCoroutine(StartRetry());
                        }
                        else
                        {
                            StartCoroutine(StartRetry());
                        }
                    });
                }
                else
                {
                    StartCoroutine(StartRetry());
                }
            });
        }
        else
        {
            StartCoroutine(StartRetry());
        }
    }

    public void OnClickBouns()
    {
        SoundManager.Instance.PlayButtonClick();

        if (AdmobManager.Instance.CheckRewardBasedVideo())
        {
            // The countdown is not stopped here, since this handler belongs to the result view
            // shown after it ended.
            AdmobManager.Instance.PlayReward((success) =>
            {
                if (success)
                {
                    // Half the earned bonus coins, rounded up: 15 coins gives 7.5, so 8.
                    adBonusCoin = Mathf.Ceil((float)InGameManager.Instance.UserBonusCoin / 2f);
                    SendResultBonus();
                }
            });
        }
        else
        {
            MessagePopup.ShowPopup("Sorry,\nThere are no videos available.", "OK", null, null, null);
        }
    }

    public void OnClickRetryCountDown()
    {
        // A tap skips one second; the value never goes below 0.
        if (retryCount > 0)
        {
            retryCount--;
        }
        countText.text = retryCount.ToString();

        if (retryCount == 0)
        {
            // Reaching 0 by tapping stops the coroutine so it does not also send the result.
            StopAllCoroutines();
            retryObj.SetActive(false);
            resultObj.SetActive(true);

            SendResult();
        }
    }

    private void InitData()
    {
        retryCount = 9;

        gainCoinText.text = Dorteria.Utils.FormatNumber(InGameManager.Instance.UserBonusCoin);
        userBonusCoinText.text = DataManager.Instance.UserData.BonusData.bonus_rate + "%";
        // Shows the same half-rounded-up amount that OnClickBouns later grants.
        adBounsCoinText.text = Dorteria.Utils.FormatNumber(Mathf.Ceil((float)InGameManager.Instance.UserBonusCoin / 2f));
    }

    private IEnumerator StartRetry()
    {
        extraLifeAdObj.SetActive(true);

        // Hearts left in this run: with 3 owned, 1 used and 0 gained, 2 remain and the use button
        // is shown instead of the buy button.
        var heart = DataManager.Instance.UserData.heart - InGameManager.Instance.UseHeart + InGameManager.Instance.GetHeart;
        extraLifeBuyObj.SetActive(heart == 0);
        extraLifeUseObj.SetActive(heart > 0);

        // Each value is shown for one second before it drops, so from 9 the screen shows 9 down to
        // 1 over nine seconds.
        while (retryCount > 0)
        {
            countText.text = retryCount.ToString();
            yield return new WaitForSeconds(1);
            retryCount--;
        }

        retryObj.SetActive(false);
        resultObj.SetActive(true);

        SendResult();
    }

    /// <summary>
    /// 게임 결과 서버 프로토콜 보냄
    /// </summary>
    private void SendResult()
    {
        var getCoin = InGameManager.Instance.UserBonusCoin;

        if (GameManager.Instance.SelectedChapterId == DataManager.Instance.UserChapter)
        {
            // Stage progress is stored only when the played chapter is the user's current chapter,
            // so replaying an earlier chapter keeps it.
            DataManager.Instance.UserData.stage = InGameManager.Instance.CurStage;
        }

        Save();

        // A failed save is sent again when the player taps OK, so the coins and hearts are not lost.
        void Save()
        {
            NetworkManager.Instance.SaveGameResult(getCoin, InGameManager.Instance.GetHeart, InGameManager.Instance.UseHeart, (state, result) =>
            {
                resultSent = state == NetworkState.SUCCESS;

                if (!resultSent)
                {
                    // OK calls Save again with the same captured coin amount, repeating until a
                    // save succeeds.
                    MessagePopup.ShowPopup("Something went wrong. please try again.", "OK", Save);
                }
            });
        }
    }

    /// <summary>
    /// 광고 보고, 두배받기 클릭시 결과 서버 보냄
    /// </summary>
    private void SendResultBonus()
    {
        LoadingPop.ShowPopup();
        // Only the ad coins are sent, with zero hearts gained and used, since SendResult already
        // saved those.
        NetworkManager.Instance.SaveGameResult(adBonusCoin, 0, 0, (state, result) =>
        {
            LoadingPop.HidePopup();
            if (state == NetworkState.SUCCESS)
            {
                resultBonusObj.SetActive(false);
                StartCoroutine(ShowBounsCoinGet());
            }
            else
            {
                // OK retries the same bonus save.
                MessagePopup.ShowPopup("Something went wrong. please try again.", "OK", SendResultBonus);
            }
        });
    }

    private IEnumerator ShowBounsCoinGet()
    {
        bonusCoins = new List<RectTransform>();

        // Every child of bonusCoinParent is treated as one coin.
        for (int i = 0; i < bonusCoinParent.childCount; i++)
        {
            bonusCoins.Add(bonusCoinParent.GetChild(i).GetComponent<RectTransform>());
        }

        foreach (var coinObj in bonusCoins)
        {
            coinObj.anchoredPosition = new Vector2(Random.Range(bonusCoinSpawnMinX, bonusCoinSpawnMaxX), Random.Range(bonusCoinSpawnMinY, bonusCoinSpawnMaxY));
            coinObj.gameObject.SetActive(true);
            // Coins appear one per frame.
            yield return new WaitForEndOfFrame();
        }

        yield return new WaitForSeconds(0.5f);

        var baseCoin = InGameManager.Instance.UserBonusCoin;
        var bonusAddedCoin = InGameManager.Instance.UserBonusCoin + adBonusCoin;

        var count = 0;
        foreach (var coinObj in bonusCoins)
        {
            // Each coin disappears after a random 25 to 50 ms, and the text steps toward the total
            // by one share per coin: base 10, bonus 5 and five coins show 11, 12, 13, 14, 15.
            yield return new WaitForSeconds(Random.Range(0.025f, 0.05f));
            coinObj.gameObject.SetActive(false);
            gainCoinText.text = Dorteria.Utils.FormatNumber(Mathf.Lerp((float)baseCoin, (float)bonusAddedCoin, (float)++count / bonusCoins.Count));
        }

        // Sets the exact total, which is the only update when the parent has no children.
        gainCoinText.text = Dorteria.Utils.FormatNumber(bonusAddedCoin);
    }
}
