/*
 * Pause menu for a running stage: it resets the time scale to 1 on resume or on going home, writes
 * the sound, music and vibration switches to preferences, and lists an icon for each ability
 * acquired in the run. Init reads the saved switch states, defaulting to on, and builds the icons
 * each time the popup is shown.
 */
using Lib.TweenAnimation;
using UnityEngine;
using UnityEngine.UI;

public class PausePopup : UEPopup
{
    [SerializeField]    private Transform           abilityParent;
    [SerializeField]    private GameObject          abilityPrefab;

    [SerializeField]    private UESwitchButton      settingSwitchSound;
    [SerializeField]    private UESwitchButton      settingSwitchMusic;
    [SerializeField]    private UESwitchButton      settingSwitchVibrate;

    public static PausePopup ShowPopup()
    {
        var popup = GetInstantiateComponent<PausePopup>("Prefabs/Popups/PausePopup");
        popup.Show();

        return popup;
	}

    public void Show()
    {
        base.Show(DEFAULT_TWEEN_DURATION);

        Init();
    }

    public void Hide()
    {
        base.Hide(DEFAULT_TWEEN_DURATION);
    }

    public void OnClickResume()
    {
        SoundManager.Instance.PlayButtonClick();

        // Restores normal game speed for the paused stage.
        Time.timeScale = 1;
        Hide();
    }

    public void OnClickHome()
    {
        SoundManager.Instance.PlayButtonClick();

        GameManager.Instance.MoveToScene(Scene.LOBBY);
        // Time scale is reset here as well so the lobby does not start paused.
        Time.timeScale = 1;
        Hide();
    }

    public void OnSettingSoundSwitched(bool on)
    {
        PreferenceManager.SetBoolPreferce(Pref.SFX, on);
    }

    public void OnSettingMusicSwitched(bool on)
    {
        PreferenceManager.SetBoolPreferce(Pref.BGM, on);

        if (on)
        {
            // Turning music back on picks the boss track on a boss stage and the stage's normal
            // music otherwise.
            if (InGameManager.Instance.IsBossStage)
            {
                SoundManager.Instance.PlayBGM(SoundBGM.bgm_boss);
            }
            else
            {
                InGameManager.Instance.PlayBGM();
            }
        }
        else
        {
            SoundManager.Instance.StopBGM();
        }
    }

    public void OnSettingVibrateSwitched(bool on)
    {
        PreferenceManager.SetBoolPreferce(Pref.VIBRATE, on);
    }

    private void Init()
    {
        settingSwitchSound.SetOnOff(PreferenceManager.GetBoolPreferce(Pref.SFX, true));
        settingSwitchMusic.SetOnOff(PreferenceManager.GetBoolPreferce(Pref.BGM, true));
        settingSwitchVibrate.SetOnOff(PreferenceManager.GetBoolPreferce(Pref.VIBRATE, true));

        foreach (var ability in InGameManager.Instance.AquiredAbilies)
        {
            var abilityObj = Instantiate(abilityPrefab);
            abilityObj.GetComponent<Image>().sprite = ImageLoader.LoadAbilitySprite(ability.AbilityID);
            // Scale is reset to one after parenting so the icon keeps its prefab size in the
            // layout.
            abilityObj.transform.SetParent(abilityParent);
            abilityObj.transform.localScale = Vector3.one;
        }
    }
}
