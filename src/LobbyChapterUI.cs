/*
 * The lobby chapter panel. Once DataManager has loaded, it binds each LobbyChapterItem in
 * chapterUIList to its chapter data and activates the card for the current chapter. It enables the
 * play or disabled-play button by that chapter's lock state and shows the heart count. When
 * GameManager flags a chapter to open, Start clears the flag and runs UnlockChapter, which locks
 * lobby events for about five seconds while the card plays its unlock. Play moves to the in-game
 * scene for the current chapter.
 */
using System.Collections;
using System.Collections.Generic;
using Dorteria;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class LobbyChapterUI : GameObjectSingleton<LobbyChapterUI>
{
    [SerializeField] GameObject playBtn;
    [SerializeField] GameObject playBtnDisabled;
    [SerializeField] GameObject timeRewardObj;
    [SerializeField] TextMeshProUGUI timeRewardValue;
    [SerializeField] List<LobbyChapterItem> chapterUIList;
    [SerializeField] GameObject chapterSelectUI;
    [SerializeField] TextMeshProUGUI extraHeartCountText;
    [SerializeField] GameObject extraHeartEnabled;
    [SerializeField] GameObject unlockFxObj;

    /// <summary>
    /// Card whose ChpaterID matches the current chapter; OnClickPlay reads it, so chapterUIList
    /// needs a card for that chapter.
    /// </summary>
    private LobbyChapterItem curChatperUI;
    private LobbyChapterItem nextChapterUI;
    private LobbyChapterItem prevChatperUI;

    public void OnClickPlay()
    {
        if (LobbyUI.Instance.IsEventLocked) return;

        // The lock is set before the scene change and is not released in this class.
        LobbyUI.Instance.IsEventLocked = true;
        SoundManager.Instance.PlayButtonClick();
        GameManager.Instance.MoveToInGameScene(curChatperUI.ChapterData.ChapterID, Utils.ColorFromHTMLString("#F27FA5"));
    }

    public void OnClickOfflineReward()
    {
        if (LobbyUI.Instance.IsEventLocked) return;

        SoundManager.Instance.PlayButtonClick();
        OfflineRewardPopup.ShowPopup();
    }

    public void OnClickPlayDisable()
    {
        if (LobbyUI.Instance.IsEventLocked) return;

        SoundManager.Instance.PlayButtonClick();
    }

    /// <summary>
    /// This does not check IsEventLocked, so the heart popup can open during the unlock sequence.
    /// </summary>
    public void OnClickHeart()
    {
        SoundManager.Instance.PlayButtonClick();

        ExtraHeartPopup.ShowPopup();
    }

    public void UpdateTimeReward()
    {
        double coin = DataManager.Instance.UserInfo.offlineRewardCoin;
        // The offline reward badge shows only for a positive coin amount.
        if (coin > 0)
        {
            this.timeRewardObj.SetActive(true);
            this.timeRewardValue.text = Utils.FormatNumber(coin);
        }
        else
        {
            this.timeRewardObj.SetActive(false);
        }
    }

    public void UpdateHeart()
    {
        UpdateExtraHeart();
    }

    protected override void Awake()
    {
        base.Awake();
    }

    protected IEnumerator Start ()
    {
        yield return new WaitUntil(() => DataManager.Instance != null && DataManager.Instance.IsDataLoaded);

        InitChatperData(DataManager.Instance.GetCurrentChapterData());

        this.playBtn.SetActive(!curChatperUI.ChapterData.Locked);
        this.playBtnDisabled.SetActive(curChatperUI.ChapterData.Locked);

        UpdateExtraHeart();

        // The flag is cleared before the coroutine starts, so a later Start does not replay the
        // unlock.
        if (GameManager.Instance.NeedOpenChapterId != ChapterID.NONE)
        {
            GameManager.Instance.NeedOpenChapterId = ChapterID.NONE;
            StartCoroutine(UnlockChapter());
        }
    }

    private void UpdateExtraHeart()
    {
        this.extraHeartCountText.text = DataManager.Instance.UserData.heart.ToString();
        this.extraHeartEnabled.SetActive(DataManager.Instance.UserData.heart > 0 ? true : false);
    }

    private void InitChatperData(ChapterData curChatperData)
    {
        // Every card gets fresh data, but only the current chapter's card is activated here; the
        // others keep their visibility.
        foreach (LobbyChapterItem uiData in this.chapterUIList)
        {
            uiData.SetData(DataManager.Instance.GetChapterData(uiData.ChpaterID));

            if (uiData.ChpaterID == curChatperData.ChapterID)
            {
                this.curChatperUI = uiData;
                this.curChatperUI.gameObject.SetActive(true);
            }
        }
    }

    /// <summary>
    /// Returns null for null data or when no card has that chapter id.
    /// </summary>
    private LobbyChapterItem FindChapterUI(ChapterData data)
    {
        if (data == null)
        {
            return null;
        }

        return this.chapterUIList.Find(chapterUI =>
        {
            return chapterUI.ChpaterID == data.ChapterID;
        });
    }

    /// <summary>
    /// Timing: the card's unlock runs at once, the effect appears at 1 s, and the rate popup may
    /// show at 3 s. At 5 s the effect hides and the lobby lock is released. The play buttons are
    /// not refreshed here.
    /// </summary>
    private IEnumerator UnlockChapter()
    {
        LobbyUI.Instance.IsEventLocked = true;

        ChapterData curChatperData = DataManager.Instance.GetCurrentChapterData();
        foreach (LobbyChapterItem item in this.chapterUIList)
        {
            item.SetData(DataManager.Instance.GetChapterData(item.ChpaterID));

            if (item.ChpaterID == curChatperData.ChapterID)
            {
                curChatperUI = item;
                curChatperUI.gameObject.SetActive(true);
                curChatperUI.Unlock();
            }
        }

        yield return new WaitForSeconds(1f);

        unlockFxObj.SetActive(true);

        yield return new WaitForSeconds(2f);

        // The rate popup shows only while the SHOW_RATE_POP preference is false or unset.
        if (!PreferenceManager.GetBoolPreferce(Pref.SHOW_RATE_POP, false))
        {
            RatePopup.ShowPopup();
        }

        yield return new WaitForSeconds(2f);

        unlockFxObj.SetActive(false);

        LobbyUI.Instance.IsEventLocked = false;
    }
}
