/*
 * Keeps at most one loading overlay on screen through a static reference: ShowPopup creates and
 * shows it only when none exists, and HidePopup hides it and clears the reference so the next
 * ShowPopup creates a new one.
 */
using UnityEngine;

public class LoadingPop : UEPopup {
    #region statics

    private static LoadingPop instance = null;

    #endregion

    #region Override Functions

    /// <summary>
    /// Repeated calls while one is shown do nothing, so one HidePopup call removes it however many
    /// times ShowPopup ran.
    /// </summary>
    public static void ShowPopup()
    {
        if (instance == null)
        {
            instance = GetInstantiateComponent<LoadingPop>("Prefabs/Popups/LoadingPop");
            instance.Show();
        }

    }

    public static void HidePopup()
    {
        if (instance != null)
        {
            instance.Hide();
            instance = null;
        }
    }

    public void Show()
    {
        base.Show(0.2f, false);
    }

    public void Hide()
    {
        base.Hide(0.2f, false);
    }

    #endregion
}
