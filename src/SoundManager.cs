using UnityEngine;

/// <summary>
/// Plays music and effects loaded from Resources/Sounds by enum name. Music loops. The BGM and SFX
/// preferences (on unless switched off) are honoured.
/// </summary>
public class SoundManager : GameObjectSingleton<SoundManager>
{
    private AudioSource bgmSource;
    private AudioSource sfxSource;

    public void PlayBGM(SoundBGM bgm)
    {
        if (!PreferenceManager.GetBoolPreferce(Pref.BGM, true))
        {
            return;
        }

        bgmSource.clip = Resources.Load<AudioClip>("Sounds/" + bgm);
        bgmSource.loop = true;
        bgmSource.Play();
    }

    public void StopBGM()
    {
        bgmSource.Stop();
    }

    public void PlaySFX(SoundFX sfx)
    {
        if (!PreferenceManager.GetBoolPreferce(Pref.SFX, true))
        {
            return;
        }

        sfxSource.PlayOneShot(Resources.Load<AudioClip>("Sounds/" + sfx));
    }

    public void PlayButtonClick()
    {
        PlaySFX(SoundFX.button_click);
    }

    protected override void Awake()
    {
        base.Awake();

        bgmSource = gameObject.AddComponent<AudioSource>();
        sfxSource = gameObject.AddComponent<AudioSource>();
    }
}
