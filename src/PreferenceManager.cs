using UnityEngine;

public enum Pref
{
    SFX,
    BGM,
    VIBRATE,
    SHOW_UPGRADE_GUIDE,
    SHOW_RATE_POP,
    GET_EASTEGG_REWARD1,
    GET_EASTEGG_REWARD2,
}

/// <summary>
/// Boolean player settings kept in PlayerPrefs under the Pref name, saved at once.
/// </summary>
public static class PreferenceManager
{
    public static bool GetBoolPreferce(Pref pref, bool defaultValue = false)
    {
        return PlayerPrefs.GetInt(pref.ToString(), defaultValue ? 1 : 0) == 1;
    }

    public static void SetBoolPreferce(Pref pref, bool value)
    {
        PlayerPrefs.SetInt(pref.ToString(), value ? 1 : 0);
        PlayerPrefs.Save();
    }
}
