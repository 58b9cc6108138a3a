/*
 * End-of-stage screen that offers up to three ability candidates, each with an icon and name, and
 * sends the chosen one to InGameManager for the next stage. Showing it may also play an
 * interstitial ad by the stage's clear chance, and the ability row is revealed only once the show
 * tween completes.
 */
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.UI;

public class StageClearPopup : UEPopup
{
    /// <summary>
    /// Set on the first pick so later taps are ignored and no second ability is sent.
    /// </summary>
    private bool clicked;

    private List<AbilityData> candinates;

    [SerializeField]    private GameObject              abilityParent;
    [SerializeField]    private List<Image>             abilityImages;
    [SerializeField]    private List<Text>              abilityNameTexts;

    public static StageClearPopup ShowPopup(List<AbilityData> candinates)
    {
        var popup = GetInstantiateComponent<StageClearPopup>("Prefabs/Popups/StageClearPopup");
        popup.Show(candinates);

        return popup;
    }

    public void Show(List<AbilityData> candinates)
    {
        base.Show(DEFAULT_TWEEN_DURATION);

        this.candinates = candinates;

        InitData();

        // Random.Range(0, 100) yields 0..99, so ad_clear is the percent chance of an interstitial;
        // without stage data none is shown.
        if (DataManager.Instance.CanPlayInterstitial() && InGameManager.Instance.StageData != null 
            && Random.Range(0, 100) < InGameManager.Instance.StageData.ad_clear)
        {
            AdmobManager.Instance.CheckAndShowInterstitial();
        }
    }

    public void Hide()
    {
        base.Hide(DEFAULT_TWEEN_DURATION);
    }

    public void OnClickSelect1()
    {
        if (clicked) return;

        SoundManager.Instance.PlayButtonClick();

        // Each button reads a fixed index, so it needs at least that many candidates.
        InGameManager.Instance.ReadyToNextPlay(candinates[0]);
        clicked = true;
        Hide();
    }

    public void OnClickSelect2()
    {
        if (clicked) return;

        SoundManager.Instance.PlayButtonClick();

        InGameManager.Instance.ReadyToNextPlay(candinates[1]);
        clicked = true;
        Hide();
    }

    public void OnClickSelect3()
    {
        if (clicked) return;

        SoundManager.Instance.PlayButtonClick();

        InGameManager.Instance.ReadyToNextPlay(candinates[2]);
        clicked = true;
        Hide();
    }

    protected override void OnCompleteShow()
    {
        base.OnCompleteShow();

        // The row appears only after the show tween ends.
        abilityParent.SetActive(true);
    }

    private void InitData()
    {
        // Fills one slot per candidate, so the list must not be longer than abilityImages or
        // abilityNameTexts; extra slots keep their old content.
        for (int i = 0; i < candinates.Count; i++)
        {
            abilityImages[i].sprite = ImageLoader.LoadAbilitySprite(candinates[i].AbilityID);
            abilityNameTexts[i].text = candinates[i].MetaData.name;
        }
    }
}
