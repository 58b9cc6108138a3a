/*
 * Drives the lobby upgrade screen. Once DataManager reports its data loaded, it builds the item
 * list and sets up the offline-reward and bonus-coin upgrade panels. Each upgrade is bought with
 * coins or, when the current level is marked "Y" for ads, by watching a rewarded video. Both paths
 * call the same server upgrade and, on success, play an effect and redraw the panels from
 * DataManager. Every upgrade handler returns at once while the lobby's event lock is set.
 */
using System.Collections;
using System.Collections.Generic;
using Dorteria;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class LobbyUpgradeUI : GameObjectSingleton<LobbyUpgradeUI>
{
    [SerializeField] private Transform itemUpgradeTransform;
    [SerializeField] private Transform bonusUpgradeTransform;

    [SerializeField] private ScrollRect itemListScrollRect;
    [SerializeField] private UEListContainer itemListContainer;
    [SerializeField] private GameObject itemListPrefab;

    [SerializeField] private TextMeshProUGUI offlineRewardValueText;
    [SerializeField] private TextMeshProUGUI bonusCoinValueText;
    [SerializeField] private Text offlineRewardPriceText;
    [SerializeField] private Text bonusCoinPriceText;

    [SerializeField]
    private GameObject offlineRewardUpBtnObj;
    [SerializeField]
    private GameObject offlineRewardUpAdBtnObj;
    [SerializeField]
    private GameObject offlineRewardUpMaxObj;

    [SerializeField]
    private GameObject bonusCoinUpBtnObj;
    [SerializeField]
    private GameObject bonusCoinUpAdBtnObj;
    [SerializeField]
    private GameObject bonusCoinUpMaxObj;

    [SerializeField] private ParticleSystem offlineUpgradeFx;
    [SerializeField] private ParticleSystem bonusCoinUpgradeFx;

    /// <summary>
    /// Stores the chosen item in DataManager, then refreshes every row of the list.
    /// </summary>
    public void SetSelectedItem(ItemID id)
    {
        DataManager.Instance.SetUserCurItem(id);

        UpdateList();
    }

    public void UpdateItemList()
    {
        UpdateList();
    }

    #region Button Event

    public void OnClickUpgradeOfflineReward()
    {
        if (LobbyUI.Instance.IsEventLocked)
        {
            return;
        }

        SoundManager.Instance.PlayButtonClick();

        // This check runs on the client against the next level's price. With a price of 500 and
        // 499 coins, the method stops here with a message and sends no request. The coin button is
        // only shown when OfflineNextData exists (see UpdateUserUpgrade).
        if (DataManager.Instance.UserData.OfflineNextData.need_coin > DataManager.Instance.UserCoin)
        {
            MessagePopup.ShowPopup("You need more COIN.", "OK");
            return;
        }

        LoadingPop.ShowPopup();

        NetworkManager.Instance.UpgradeOfflineReward((state, result) =>
        {
            LoadingPop.HidePopup();

            if (state == NetworkState.SUCCESS)
            {
                offlineUpgradeFx.Play();

                // Redraws both panels from DataManager after the upgrade.
                LobbyUpgradeUI.Instance.UpdateUserUpgrade();
            }
            else
            {
                MessagePopup.ShowPopup("Something went wrong. please try again.", "OK");
            }
        });
    }

    public void OnClickUpgradeOfflineRewardAd()
    {
        if (LobbyUI.Instance.IsEventLocked)
        {
            return;
        }

        SoundManager.Instance.PlayButtonClick();

        // A video must be available before anything happens, and a video that ends without success
        // sends no upgrade request.
        if (AdmobManager.Instance.CheckRewardBasedVideo())
        {
            AdmobManager.Instance.PlayReward((success) =>
            {
                if (success)
                {
                    LoadingPop.ShowPopup();

                    // This is the same server upgrade as the coin path but with no coin check,
                    // since this button replaces the coin button when the level is ad-based.
                    NetworkManager.Instance.UpgradeOfflineReward((state, result) =>
                    {
                        LoadingPop.HidePopup();

                        if (state == NetworkState.SUCCESS)
                        {
                            offlineUpgradeFx.Play();

                            LobbyUpgradeUI.Instance.UpdateUserUpgrade();
                        }
                        else
                        {
                            MessagePopup.ShowPopup("Something went wrong. please try again.", "OK");
                        }
                    });
                }
            });
        }
        else
        {
            MessagePopup.ShowPopup("Sorry,\nThere are no videos available.", "OK");
        }
    }

    public void OnClickUpgradeBonusCoin()
    {
        if (LobbyUI.Instance.IsEventLocked)
        {
            return;
        }

        SoundManager.Instance.PlayButtonClick();

        // Same coin check as the offline reward, against the bonus upgrade's next price.
        if (DataManager.Instance.UserData.BonusNextData.need_coin > DataManager.Instance.UserCoin)
        {
            MessagePopup.ShowPopup("You need more COIN.", "OK");
            return;
        }

        LoadingPop.ShowPopup();

        NetworkManager.Instance.UpgradeBonusCoin((state, result) =>
        {
            LoadingPop.HidePopup();

            if (state == NetworkState.SUCCESS)
            {
                bonusCoinUpgradeFx.Play();

                LobbyUpgradeUI.Instance.UpdateUserUpgrade();
            }
            else
            {
                MessagePopup.ShowPopup("Something went wrong. please try again.", "OK");
            }
        });
    }

    public void OnClickUpgradeBonusCoinAd()
    {
        if (LobbyUI.Instance.IsEventLocked)
        {
            return;
        }

        SoundManager.Instance.PlayButtonClick();

        if (AdmobManager.Instance.CheckRewardBasedVideo())
        {
            AdmobManager.Instance.PlayReward((success) =>
            {
                if (success)
                {
                    LoadingPop.ShowPopup();

                    // Mirrors the offline ad path for the bonus coin upgrade.
                    NetworkManager.Instance.UpgradeBonusCoin((state, result) =>
                    {
                        LoadingPop.HidePopup();

                        if (state == NetworkState.SUCCESS)
                        {
                            bonusCoinUpgradeFx.Play();

                            LobbyUpgradeUI.Instance.UpdateUserUpgrade();
                        }
                        else
                        {
                            MessagePopup.ShowPopup("Something went wrong. please try again.", "OK");
                        }
                    });
                }
            });
        }
        else
        {
            MessagePopup.ShowPopup("Sorry,\nThere are no videos available.", "OK");
        }

    }

    #endregion

    #region private Method

    protected override void Awake()
    {
        base.Awake();
    }

    /// <summary>
    /// Unity runs an IEnumerator Start as a coroutine, so building the list and panels waits until
    /// user data is loaded instead of reading it too early.
    /// </summary>
    protected IEnumerator Start()
    {
        yield return new WaitUntil(() => { return DataManager.Instance.IsDataLoaded; });

        InitList();

        UpdateUserUpgrade();
    }

    private void UpdateUserUpgrade()
    {
        offlineRewardValueText.text =  DataManager.Instance.UserData.OfflineData.offline_bonus_rate + "%";

        // Missing next-level data means the upgrade is at its maximum: both buttons are hidden and
        // only the max marker shows. Otherwise exactly one of the two buttons is shown.
        if(DataManager.Instance.UserData.OfflineNextData != null)
        {
            // The ad button replaces the coin button when offline_ads is "Y". The price text is
            // only updated in the coin case.
            if ( DataManager.Instance.UserData.OfflineData.offline_ads.Equals("Y") == true)
            {
                offlineRewardUpAdBtnObj.SetActive(true);
                offlineRewardUpBtnObj.SetActive(false);
            }
            else
            {
                offlineRewardPriceText.text = Dorteria.Utils.FormatNumber(DataManager.Instance.UserData.OfflineNextData.need_coin);

                offlineRewardUpBtnObj.SetActive(true);
                offlineRewardUpAdBtnObj.SetActive(false);
            }

            offlineRewardUpMaxObj.SetActive(false);
        }
        else
        {
            offlineRewardUpBtnObj.SetActive(false);
            offlineRewardUpAdBtnObj.SetActive(false);

            offlineRewardUpMaxObj.SetActive(true);
        }


        // The bonus coin panel follows the same three-way rule, using BonusNextData and bonus_ads.
        bonusCoinValueText.text = DataManager.Instance.UserData.BonusData.bonus_rate + "%";

        if ( DataManager.Instance.UserData.BonusNextData != null)
        {
            if (DataManager.Instance.UserData.BonusData.bonus_ads.Equals("Y") == true)
            {
                bonusCoinUpAdBtnObj.SetActive(true);
                bonusCoinUpBtnObj.SetActive(false);
            }
            else
            {
                bonusCoinPriceText.text = Dorteria.Utils.FormatNumber(DataManager.Instance.UserData.BonusNextData.need_coin);

                bonusCoinUpBtnObj.SetActive(true);
                bonusCoinUpAdBtnObj.SetActive(false);
            }

            bonusCoinUpMaxObj.SetActive(false);
        }
        else
        {
            bonusCoinUpBtnObj.SetActive(false);
            bonusCoinUpAdBtnObj.SetActive(false);

            bonusCoinUpMaxObj.SetActive(true);
        }
    }

    private void UpdateList()
    {
        itemListContainer.RefreshAll();
    }

    private void InitList()
    {
        // The container is cleared before binding so each call starts from an empty list.
        itemListContainer.ClearList();

        // Binds a row's ItemUpgradeItem to the item at the same index in DataManager.Items, so the
        // row count passed below must match that list's size.
        UEListContainer.OnUpdateItem onUpdateItem = delegate (int index, UEListComponent item)
        {
            ItemUpgradeItem component = item.GetComponent<ItemUpgradeItem>();
            component.Data = DataManager.Instance.Items[index];
        };

        itemListContainer.InitListData(itemListPrefab, DataManager.Instance.Items.Count, 1, 100, itemListScrollRect, onUpdateItem);
    }

    #endregion
}
