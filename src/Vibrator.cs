using UnityEngine;

public class Vibrator : MonoBehaviour
{
    private static readonly AndroidJavaObject AndroidVibrator = null;

    /// <summary>
    /// Looks up the Android vibrator service once, through the current Unity activity, on an Android
    /// player only.
    /// </summary>
    static Vibrator()
    {
        if (Application.platform == RuntimePlatform.Android)
            AndroidVibrator = new AndroidJavaClass("com.unity3d.player.UnityPlayer")
            .GetStatic<AndroidJavaObject>("currentActivity")
            .Call<AndroidJavaObject>("getSystemService", "vibrator");

        if (Application.isEditor)
        {
            Handheld.Vibrate();
        }
    }

    public static void Vibrate(long milliseconds)
    {
        // Vibration is on unless the player has turned it off.
        if (AndroidVibrator != null && PreferenceManager.GetBoolPreferce(Pref.VIBRATE, true))
        {
            AndroidVibrator.Call("vibrate", milliseconds);
        }
    }
}
