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

    private LobbyChapterItem curChatperUI;
    private LobbyChapterItem nextChapterUI;
    private LobbyChapterItem prevChatperUI;

    public void OnClickPlay()
    {
        if (GameObjectSingleton<LobbyUI>.Instance.IsEventLocked) return;

        GameObjectSingleton<LobbyUI>.Instance.IsEventLocked = true;
        GameObjectSingleton<SoundManager>.Instance.PlayButtonClick();
        GameObjectSingleton<GameManager>.Instance.MoveToInGameScene(curChatperUI.ChapterData.ChapterID, Utils.ColorFromHTMLString("#F27FA5"));
    }

    public void OnClickOfflineReward()
    {
        if (GameObjectSingleton<LobbyUI>.Instance.IsEventLocked) return;

        GameObjectSingleton<SoundManager>.Instance.PlayButtonClick();
        OfflineRewardPopup.ShowPopup();
    }

    public void OnClickPlayDisable()
    {
        if (GameObjectSingleton<LobbyUI>.Instance.IsEventLocked) return;

        GameObjectSingleton<SoundManager>.Instance.PlayButtonClick();
    }

    public void OnClickHeart()
    {
        GameObjectSingleton<SoundManager>.Instance.PlayButtonClick();

        ExtraHeartPopup.ShowPopup();
    }

    public void UpdateTimeReward()
    {
        double coin = GameObjectSingleton<DataManager>.Instance.UserInfo.offlineRewardCoin;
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

        InitChatperData(GameObjectSingleton<DataManager>.Instance.GetCurrentChapterData());

        this.playBtn.SetActive(!curChatperUI.ChapterData.Locked);
        this.playBtnDisabled.SetActive(curChatperUI.ChapterData.Locked);

        UpdateExtraHeart();

        if (GameObjectSingleton<GameManager>.Instance.NeedOpenChapterId != ChapterID.NONE)
        {
            GameObjectSingleton<GameManager>.Instance.NeedOpenChapterId = ChapterID.NONE;
            StartCoroutine(UnlockChapter());
        }
    }

    private void UpdateExtraHeart()
    {
        this.extraHeartCountText.text = GameObjectSingleton<DataManager>.Instance.UserData.heart.ToString();
        this.extraHeartEnabled.SetActive(GameObjectSingleton<DataManager>.Instance.UserData.heart > 0 ? true : false);
    }

    private void InitChatperData(ChapterData curChatperData)
    {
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

    private IEnumerator UnlockChapter()
    {
        GameObjectSingleton<LobbyUI>.Instance.IsEventLocked = true;

        ChapterData curChatperData = GameObjectSingleton<DataManager>.Instance.GetCurrentChapterData();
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

        if (!PreferenceManager.GetBoolPreferce(Pref.SHOW_RATE_POP, false))
        {
            RatePopup.ShowPopup();
        }

        yield return new WaitForSeconds(2f);

        unlockFxObj.SetActive(false);

        GameObjectSingleton<LobbyUI>.Instance.IsEventLocked = false;
    }
}
