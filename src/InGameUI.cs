/*
 * Drives the in-game heads-up display: the coin, jewel and heart counters, the stage progress bar
 * and score readout, the start guide overlay and the boss warning. Start waits until InGameManager
 * reports its data loaded. It then calls Init to reset the progress and score display, fades the
 * guide in, and sets IsReadyToPlay 0.3 seconds later. UpdateProgress only records targets, and
 * Update eases the drawn bar and score toward them each frame with SmoothDamp. ReadyToNextPlay and
 * ReadyToContinuePlay bring the guide back between rounds, and GameStart fades it out.
 */
using System.Collections;
using System.Collections.Generic;
using Dorteria;
using Lib.TweenAnimation;
using LitJson;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class InGameUI : GameObjectSingleton<InGameUI>
{
    [SerializeField] Text coinText;
    [SerializeField] Text jewelText;
    [SerializeField] TextMeshProUGUI heartText;

    [SerializeField] GameObject guideObj;
    [SerializeField] GameObject guideAbilityObj;
    [SerializeField] Image guideAbilityIcon;
    [SerializeField] Text guideAbilityDesc;

    [SerializeField] GameObject bossWarningObj;
    [SerializeField] GameObject bossFxObj;

    [SerializeField] Text curStageText;

    [SerializeField] Text nextStageText;
    [SerializeField] TextMeshProUGUI scoreText;
    [SerializeField] Image progressImage;
    [SerializeField] GameObject nextBossImageObj;

    [SerializeField] GameObject progressNormal;
    [SerializeField] GameObject progressBoss;
    [SerializeField] Image progressBossImage;

    /// <summary>
    /// Target set by UpdateProgress, the value currently drawn, and the SmoothDamp velocity carried
    /// between frames; both fill images read curProgress.
    /// </summary>
    private float targetProgress = 0f;
    private float curProgress = 0f;
    private float progressVelocity = 0f;

    /// <summary>
    /// The score counterpart of the progress fields; Update only ever moves curScore upward toward
    /// targetScore.
    /// </summary>
    private float scoreVelocity = 0f;
    private double targetScore = 0d;
    private double curScore = 0d;

    /// <summary>
    /// Becomes true 0.3 seconds after Start finishes its setup, and nothing in this class sets it
    /// back to false.
    /// </summary>
    private bool isReadyToPlay = false;

    public bool IsReadyToPlay { get { return isReadyToPlay; } }

    public void UpdateCoinText(double coin)
    {
        this.coinText.text = Utils.FormatNumber(coin);
    }
    public void UpdateJewelText(double jewel)
    {
        this.jewelText.text = Utils.FormatNumber(jewel);
    }

    public void UpdateHeartText()
    {
        // Shows the saved heart count minus the hearts used this session plus the hearts gained,
        // for example 5 - 2 + 1 = 4.
        this.heartText.text = (DataManager.Instance.UserData.heart - InGameManager.Instance.UseHeart + InGameManager.Instance.GetHeart).ToString();
    }

    /// <summary>
    /// Only stores targets, so the bar and score ease toward them in Update over about 0.1 seconds
    /// instead of jumping.
    /// </summary>
    public void UpdateProgress()
    {
        this.targetProgress = InGameManager.Instance.GetProgress();
        this.targetScore = InGameManager.Instance.Score;
    }

    public void GameStart()
    {
        if (guideObj.activeSelf)
        {
            // The guide fades from alpha 1 to 0 and is deactivated only when the tween completes,
            // so it stays active during the fade.
            guideObj.GetComponent<STweenAlpha>().Begin(1f, 0f, SimpleTweenerEx.EasingType.LinearEasing);
            guideObj.GetComponent<STweenAlpha>().SetOnComplete(() =>
            {
                guideObj.SetActive(false);
            });
        }

        if (InGameManager.Instance.IsBossStage)
        {
            SoundManager.Instance.PlayBGM(SoundBGM.bgm_boss);
        }
    }

    public void ReadyToNextPlay(AbilityData selected)
    {
        // Shows the guide again with the chosen ability's icon and description. Init then resets
        // the bar and score for the next stage.
        guideObj.gameObject.SetActive(true);
        guideObj.GetComponent<STweenAlpha>().Begin(0f, 1f, SimpleTweenerEx.EasingType.LinearEasing);
        guideObj.GetComponent<STweenAlpha>().SetOnComplete(() =>
        {

        });

        guideAbilityObj.SetActive(true);
        guideAbilityIcon.sprite = ImageLoader.LoadAbilitySprite(selected.AbilityID);
        guideAbilityDesc.text = selected.MetaData.desc;

        // Init reads IsBossStage, CurStage and Score from InGameManager, so those must already
        // hold the next stage's values when this is called.
        Init();
    }

    public void ReadyToContinuePlay()
    {
        guideObj.gameObject.SetActive(true);
        guideObj.GetComponent<STweenAlpha>().Begin(0f, 1f, SimpleTweenerEx.EasingType.LinearEasing);
        guideObj.GetComponent<STweenAlpha>().SetOnComplete(() =>
        {

        });

        // Unlike ReadyToNextPlay, this does not call Init, so the progress bar and score keep
        // their current values when play continues.
        guideAbilityObj.SetActive(false);
    }

    public void ShowBossIntro()
    {
        bossWarningObj.SetActive(true);
        bossFxObj.SetActive(true);
    }

    public void HideBossIntro()
    {
        bossWarningObj.SetActive(false);
        bossFxObj.SetActive(false);
    }

    public void OnClickPause()
    {
        PausePopup.ShowPopup();
        // A timeScale of 0 freezes scaled time. Update still runs, but SmoothDamp uses
        // Time.deltaTime by default, so the bar and score stop moving.
        Time.timeScale = 0f;
    }

    protected override void Awake()
    {
        base.Awake();

        // Hidden here so the guide does not appear before Start has waited for data and begun its
        // fade-in.
        guideObj.SetActive(false);
    }

    protected IEnumerator Start ()
    {
        // Both checks are needed because Init and the counters below read from InGameManager.
        yield return new WaitUntil(() => InGameManager.Instance != null && InGameManager.Instance.IsDataLoaded);

        Init();

        InGameManager.Instance.PlayBGM();

        this.coinText.text = Utils.FormatNumber(InGameManager.Instance.AcquiredCoin);
        this.jewelText.text = Utils.FormatNumber(InGameManager.Instance.AcquriedJewel);
        // This shows the raw saved heart count; UpdateHeartText later adds the session's used and
        // gained hearts.
        this.heartText.text = Utils.FormatNumber(DataManager.Instance.UserData.heart);

        guideObj.gameObject.SetActive(true);
        guideObj.GetComponent<STweenAlpha>().Begin(0f, 1f, SimpleTweenerEx.EasingType.LinearEasing);
        guideAbilityObj.SetActive(false);

        yield return new WaitForSeconds(0.3f);

        this.isReadyToPlay = true;
    }

    protected void Update()
    {
        // The comparison is exact, so the fill amounts are rewritten every frame until SmoothDamp
        // lands exactly on the target.
        if (this.curProgress != this.targetProgress)
        {
            this.curProgress = Mathf.SmoothDamp(this.curProgress, this.targetProgress, ref this.progressVelocity, 0.1f);
            this.progressImage.fillAmount = this.curProgress;
            this.progressBossImage.fillAmount = this.curProgress;
        }

        // The score only animates upward. A lower target is not drawn here; only Init syncs both
        // values down.
        if (curScore < targetScore)
        {
            // SmoothDamp works in float, so the doubles are narrowed. Snapping to the exact double
            // target once it is reached ends the animation.
            this.curScore = Mathf.SmoothDamp((float)curScore, (float)targetScore, ref this.scoreVelocity, 0.1f);
            if (this.curScore >= (float)targetScore)
            {
                this.curScore = targetScore;
            }
            this.scoreText.text = Utils.FormatNumber(this.curScore);
        }
    }

    protected void OnEnable()
    {
        if (DataManager.Instance != null)
        {
            // The banner starts only when the user's noAds flag is "N". It is skipped entirely if
            // DataManager does not exist yet when the object is enabled.
            if (DataManager.Instance.UserInfo.noAds.Equals("N"))
            {
                AdmobManager.Instance.PlayBanner();
            }
        }
    }

    protected void OnDisable()
    {
        if (AdmobManager.Instance != null)
        {
            AdmobManager.Instance.DestroyBanner();
        }
    }

    /// <summary>
    /// Resets the bar to zero and syncs the shown score with no animation. It picks the normal or
    /// boss bar by IsBossStage and sets the next-stage label: stage 7 shows 8, or the boss icon
    /// with empty text when the next stage is a boss stage.
    /// </summary>
    private void Init()
    {
        this.targetProgress = 0f;
        this.curProgress = 0f;

        this.targetScore = InGameManager.Instance.Score;
        this.curScore = InGameManager.Instance.Score;

        this.progressImage.fillAmount = 0f;
        this.progressBossImage.fillAmount = 0f;

        this.scoreText.text = Utils.FormatNumber(this.curScore);

        this.progressNormal.gameObject.SetActive(!InGameManager.Instance.IsBossStage);
        this.progressBoss.gameObject.SetActive(InGameManager.Instance.IsBossStage);

        if (InGameManager.Instance.IsBossStage)
        {
            this.progressBossImage.fillAmount = 0f;
        }

        this.curStageText.text = InGameManager.Instance.CurStage.ToString();
        if (InGameManager.Instance.IsNextBossStage)
        {
            this.nextBossImageObj.SetActive(true);
            this.nextStageText.text = string.Empty;
        }
        else
        {
            this.nextBossImageObj.SetActive(false);
            this.nextStageText.text = (InGameManager.Instance.CurStage + 1).ToString();
        }
    }
}
