using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The lobby's tab panels (0 chapter, 1 upgrade, 2 shop): one is shown at a time. The tab bar's buttons
/// call OnClickTab.
/// </summary>
public class LobbyTabUI : GameObjectSingleton<LobbyTabUI>
{
    private const int TAB_UPGRADE = 1;
    private const int TAB_SHOP = 2;

    [SerializeField] private List<GameObject> panels;

    public void MoveToShop()
    {
        MoveToTab(TAB_SHOP);
    }

    public void MoveToUpgrade()
    {
        MoveToTab(TAB_UPGRADE);
    }

    public void OnClickTab(int index)
    {
        if (LobbyUI.Instance.IsEventLocked) return;

        SoundManager.Instance.PlayButtonClick();
        MoveToTab(index);
    }

    private void MoveToTab(int index)
    {
        for (int i = 0; i < panels.Count; i++)
        {
            panels[i].SetActive(i == index);
        }
    }
}
