using System.Collections;
using UnityEngine;

/// <summary>
/// The lobby screen. IsEventLocked keeps the lobby's buttons still during an event. When the lobby
/// opens after a game (NeedUpdateUserInfo), the user's info is fetched again; then the hearts and the
/// offline reward on the chapter card are brought up to date.
/// </summary>
public class LobbyUI : GameObjectSingleton<LobbyUI>
{
    public static bool NeedUpdateUserInfo;

    public bool IsEventLocked { get; set; }

    protected IEnumerator Start()
    {
        yield return new WaitUntil(() => DataManager.Instance != null && DataManager.Instance.IsDataLoaded && LobbyChapterUI.Instance != null);

        if (!NeedUpdateUserInfo)
        {
            LobbyChapterUI.Instance.UpdateTimeReward();
            yield break;
        }

        NeedUpdateUserInfo = false;

        NetworkManager.Instance.GetUserInfo((state, result) =>
        {
            if (state == NetworkState.SUCCESS)
            {
                DataManager.Instance.SetUserInfoData(result);
            }

            LobbyChapterUI.Instance.UpdateHeart();
            LobbyChapterUI.Instance.UpdateTimeReward();
        });
    }
}
