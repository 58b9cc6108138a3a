/*
 * Shows the stage-clear result. On opening it fills in the coins earned, the bonus rate and the ad
 * bonus. It also advances the player's chapter when the furthest chapter was cleared, and saves
 * coins and hearts to the server, asking again on failure. Watching a rewarded video saves an
 * extra half of the earned coins and plays an animation in which coins appear across the panel and
 * vanish while the shown total counts up. The Home button returns to the lobby and may show an
 * interstitial ad.
 */
using System.Collections;
using System.Collections.Generic;
using Dorteria;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class GameClearPopup : UEPopup
{
    [SerializeField]
    private GameObject resultBonusObj;

    [SerializeField]
    private TextMeshProUGUI gainCoinText;
    
    [SerializeField]
    private TextMeshProUGUI userBonusCoinText;
    [SerializeField]
    private TextMeshProUGUI adBounsCoinText;

    [SerializeField]
    private RectTransform bonusCoinParent;
    [SerializeField]
    private RectTransform bonusCoinTarget;

    /// <summary>
    /// This is the spawn area for the bonus coin animation, in anchored coordinates. Random.Range
    /// with int values excludes the maximum, so x falls in -400..399 and y in -600..-126.
    /// </summary>
    private readonly int bonusCoinSpawnMaxY = -125;
    private readonly int bonusCoinSpawnMinY = -600;
    private readonly int bonusCoinSpawnMaxX = 400;
    private readonly int bonusCoinSpawnMinX = -400;
    private List<RectTransform> bonusCoins;
    private double adBonusCoin;
    private bool resultSent;

    private Vector3 velocity = Vector3.zero;

    public static GameClearPopup ShowPopup()
    {
        GameClearPopup popup = GetInstantiateComponent<GameClearPopup>("Prefabs/Popups/GameClearPopup");
        popup.Show();
        return popup;
    }

    public void Show()
    {
        Show(DEFAULT_TWEEN_DURATION);

        InitData();
        
        SendResult();
    }

    public void Hide()
    {
        Hide(DEFAULT_TWEEN_DURATION);
    }

    public void OnClickHome()
    {
        SoundManager.Instance.PlayButtonClick();

        LobbyUI.NeedUpdateUserInfo = true;
        GameManager.Instance.MoveToScene(Scene.LOBBY, Color.white);

        // SendResult may already have moved SelectedChapterId to the next chapter, so after
        // clearing the furthest chapter the ad chance comes from the next chapter's data.
        var chapterMeta = MetaDataManager.Instance.GetChapterMeta((int)GameManager.Instance.SelectedChapterId);

        if (DataManager.Instance.CanPlayInterstitial() &&
            chapterMeta != null &&
            UnityEngine.Random.Range(0, 100) < chapterMeta.ad_clear)
        {
            AdmobManager.Instance.CheckAndShowInterstitial();
        }

        Hide();
    }

    public void OnClickBouns()
    {
        SoundManager.Instance.PlayButtonClick();

        if (AdmobManager.Instance.CheckRewardBasedVideo())
        {
            AdmobManager.Instance.PlayReward((success) =>
            {
                if (success)
                {
                    // For example, 7 earned coins gives ceil(3.5) = 4 extra coins, the same figure
                    // InitData shows.
                    adBonusCoin = Mathf.Ceil((float)InGameManager.Instance.UserBonusCoin / 2f);

                    SendResultBonus();
                }
            });
        }
        else
        {
            MessagePopup.ShowPopup("Sorry,\nThere are no videos available.", "OK");
        }
        
    }

    private void InitData()
    {
        gainCoinText.text = Utils.FormatNumber(InGameManager.Instance.UserBonusCoin);

        userBonusCoinText.text = DataManager.Instance.UserData.BonusData.bonus_rate + "%";

        // adBonus
        adBounsCoinText.text = Utils.FormatNumber(Mathf.Ceil((float)InGameManager.Instance.UserBonusCoin / 2f));

        Canvas.ForceUpdateCanvases();
    }

    void SendResult()
    {
        var bonus = InGameManager.Instance.UserBonusCoin;

        // Only clearing the player's furthest chapter unlocks the next one. Replaying an earlier
        // chapter saves coins and hearts without moving progress, and if no next chapter meta
        // exists the player stays where they are.
        if (GameManager.Instance.SelectedChapterId == DataManager.Instance.UserChapter)
        {
            var nextChapter = MetaDataManager.Instance.GetChapterMeta((int)DataManager.Instance.UserChapter + 1);
            if (nextChapter != null)
            {
                // Progress changes locally before the save request is sent and does not wait for
                // its result.
                DataManager.Instance.UserData.chapter = (ChapterID)nextChapter.id;
                DataManager.Instance.UserData.stage = 1;
                
                GameManager.Instance.NeedOpenChapterId = DataManager.Instance.UserData.chapter;
                
                GameManager.Instance.SelectedChapterId = DataManager.Instance.UserData.chapter;
            }
        }

        Save();

        // A failed save is sent again when the player taps OK, so the bonus and hearts are not lost.
        void Save()
        {
            NetworkManager.Instance.SaveGameResult(bonus, InGameManager.Instance.GetHeart, InGameManager.Instance.UseHeart, (state, result) =>
            {
                resultSent = state == NetworkState.SUCCESS;

                if (!resultSent)
                {
                    MessagePopup.ShowPopup("Something went wrong. please try again.", "OK", Save);
                }
            });
        }
    }

    void SendResultBonus()
    {
        LoadingPop.ShowPopup();

        //추가 보너스 코인
        var bonus = adBonusCoin;

        // Only the ad bonus is sent here; the heart values are zero because SendResult already
        // reported them.
        NetworkManager.Instance.SaveGameResult(bonus, 0, 0, (state, result) =>
        {
            LoadingPop.HidePopup();
            
            if (state == NetworkState.SUCCESS)
            {
                //광고 버튼 감추기
                resultBonusObj.SetActive(false);
                //증가되는 효과 보여 주기
                StartCoroutine(ShowBounsCoinGet());
            }
            else
            {
                // OK on the error popup calls this method again, which shows the loading popup and
                // resends the same bonus.
                MessagePopup.ShowPopup("Something went wrong. please try again.", "OK", SendResultBonus);
            }
        });
    }

    IEnumerator ShowBounsCoinGet()
    {
        bonusCoins = new List<RectTransform>();
        for (int i = 0; i < bonusCoinParent.childCount; i++)
        {
            bonusCoins.Add(bonusCoinParent.GetChild(i).GetComponent<RectTransform>());
        }

        foreach (var coinObj in bonusCoins)
        {
            coinObj.anchoredPosition = new Vector2(UnityEngine.Random.Range(bonusCoinSpawnMinX, bonusCoinSpawnMaxX), UnityEngine.Random.Range(bonusCoinSpawnMinY, bonusCoinSpawnMaxY));
            coinObj.gameObject.SetActive(true);

            // Coins become visible one per frame.
            yield return new WaitForEndOfFrame();
        }

        yield return new WaitForSeconds(0.5f);

        var baseCoin = InGameManager.Instance.UserBonusCoin;
        var bonusAddedCoin = InGameManager.Instance.UserBonusCoin + adBonusCoin;
        int count = 0;
        
        foreach (var coinObj in bonusCoins)
        {
            yield return new WaitForSeconds(UnityEngine.Random.Range(0.025f, 0.050f));
            coinObj.gameObject.SetActive(false);
            // The shown total moves linearly toward the bonus total as each coin vanishes. With 4
            // coins, 10 earned and 5 extra, it shows 11.25, 12.5, 13.75 and 15 before formatting.
            gainCoinText.text = Utils.FormatNumber(Mathf.Lerp((float)baseCoin, (float)bonusAddedCoin, (float) ++count / bonusCoins.Count));
        }

        // This sets the exact final total. It is also the only update when the parent has no coin
        // children, since the loop then never runs and never divides by zero.
        gainCoinText.text = Utils.FormatNumber(bonusAddedCoin);
    }
}
