/*
 * One row of the item upgrade list. It shows an item's thumbnail, its speed (Dps) and power values
 * and levels, and the buy, upgrade, ad-upgrade, max or locked controls that fit the item's state.
 * Assigning Data calls SetData, which redraws the whole row. Each handler first returns if LobbyUI
 * has events locked and checks coins locally where a price applies. It then calls NetworkManager
 * behind a loading popup; on success it plays the upgrade effect, stores the returned item in
 * DataManager and has LobbyUpgradeUI refresh its list. The ad variants send the same upgrade
 * request only after a rewarded video reports success.
 */
using Dorteria;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class ItemUpgradeItem : UEListComponent
{
    [SerializeField] Color disColor;
    [SerializeField] Image thumbImage;
    [SerializeField] TextMeshProUGUI speedValue;
    [SerializeField] TextMeshProUGUI powerValue;
    [SerializeField] TextMeshProUGUI speedLv;
    [SerializeField] TextMeshProUGUI powerLv;
    [SerializeField] Text speedPrice;
    [SerializeField] Text powerPrice;
    [SerializeField] Text getPrice;
    [SerializeField] GameObject speedOn;
    [SerializeField] GameObject speedOff;
    [SerializeField] GameObject powerOn;
    [SerializeField] GameObject powerOff;
    [SerializeField] GameObject speedUpBtn;
    [SerializeField] GameObject powerUpBtn;
    [SerializeField] GameObject speedUpAdBtn;
    [SerializeField] GameObject powerUpAdBtn;
    [SerializeField] GameObject speedUpMax;
    [SerializeField] GameObject powerUpMax;
    [SerializeField] GameObject getBtn;
    [SerializeField] GameObject lockedBtn;
    [SerializeField] GameObject selected;
    [SerializeField] ParticleSystem upgradeFx;

    private ItemData itemData;
    /// <summary>
    /// The setter redraws at once, so DataManager must already hold the current item and the item
    /// with the previous id, which SetData reads.
    /// </summary>
    public ItemData Data
    {
        get
        {
            return this.itemData;
        }
        set
        {
            this.itemData = value;
            SetData();
        }
    }

    public void OnClickSpeedUp()
    {
        if (LobbyUI.Instance.IsEventLocked) return;

        SoundManager.Instance.PlayButtonClick();
        // The coin check runs on the client against the next level's price. SetData hides this
        // button when DpsNextMetaData is null, at max level.
        if (Data.DpsNextMetaData.dps_need_coin > DataManager.Instance.UserCoin)
        {
            MessagePopup.ShowPopup("You need more COIN.", "OK", null);
            return;
        }

        // The loading popup is hidden first in the callback, on success and failure alike.
        LoadingPop.ShowPopup();
        NetworkManager.Instance.UpgradeItemDps(this.itemData.item_id, (NetworkState state, ItemData result) =>
        {
            LoadingPop.HidePopup();
            if (state == NetworkState.SUCCESS)
            {
                upgradeFx.Play();
                // The item returned by the server becomes the stored state before the list is
                // refreshed; no level is incremented locally.
                DataManager.Instance.UpdateItemInfo(result);
                LobbyUpgradeUI.Instance.UpdateItemList();
            }
            else
            {
                MessagePopup.ShowPopup("Something went wrong. please try again.", "OK", null);
            }
        });
    }

    public void OnClickPowerUp()
    {
        if (LobbyUI.Instance.IsEventLocked) return;

        SoundManager.Instance.PlayButtonClick();
        // Same flow as OnClickSpeedUp, using the power level's price and request.
        if (Data.PowNextMetaData.pow_need_coin > DataManager.Instance.UserCoin)
        {
            MessagePopup.ShowPopup("You need more COIN.", "OK", null);
            return;
        }

        LoadingPop.ShowPopup();
        NetworkManager.Instance.UpgradeItemPow(this.itemData.item_id, (NetworkState state, ItemData result) =>
        {
            LoadingPop.HidePopup();
            if (state == NetworkState.SUCCESS)
            {
                upgradeFx.Play();
                DataManager.Instance.UpdateItemInfo(result);
                LobbyUpgradeUI.Instance.UpdateItemList();
            }
            else
            {
                MessagePopup.ShowPopup("Something went wrong. please try again.", "OK", null);
            }
        });
    }

    public void OnClickGet()
    {
        if (LobbyUI.Instance.IsEventLocked) return;

        SoundManager.Instance.PlayButtonClick();
        // Buying compares the item's base buy_price with the user's coins; on success the bought
        // item also becomes the selected one.
        if (Data.MetaData.buy_price > DataManager.Instance.UserCoin)
        {
            MessagePopup.ShowPopup("You need more COIN.", "OK", null);
            return;
        }

        LoadingPop.ShowPopup();
        NetworkManager.Instance.BuyItem(this.itemData.item_id, (NetworkState state, ItemData result) =>
        {
            LoadingPop.HidePopup();
            if (state == NetworkState.SUCCESS)
            {
                upgradeFx.Play();
                DataManager.Instance.UpdateItemInfo(result);
                LobbyUpgradeUI.Instance.UpdateItemList();
                // The id comes from this row's Data, the item just bought.
                LobbyUpgradeUI.Instance.SetSelectedItem((ItemID)Data.item_id);
            }
            else
            {
                MessagePopup.ShowPopup("Something went wrong. please try again.", "OK", null);
            }
        });
    }

    public void OnClickSelect()
    {
        if (LobbyUI.Instance.IsEventLocked) return;

        SoundManager.Instance.PlayButtonClick();
        // Only owned items can be selected; clicking an unowned one just plays the click sound.
        if (Data.IsOpened)
        {
            LobbyUpgradeUI.Instance.SetSelectedItem((ItemID)Data.item_id);
        }
    }

    public void OnClickDpsUpAd()
    {
        if (LobbyUI.Instance.IsEventLocked) return;

        SoundManager.Instance.PlayButtonClick();
        // The ad path skips the coin check. The upgrade is requested only when the reward callback
        // reports success, and a failed video shows no message.
        if (AdmobManager.Instance.CheckRewardBasedVideo())
        {
            AdmobManager.Instance.PlayReward((bool success) =>
            {
                if (success)
                {
                    LoadingPop.ShowPopup();
                    NetworkManager.Instance.UpgradeItemDps(this.itemData.item_id, (NetworkState state, ItemData result) =>
                    {
                        LoadingPop.HidePopup();
                        if (state == NetworkState.SUCCESS)
                        {
                            upgradeFx.Play();
                            DataManager.Instance.UpdateItemInfo(result);
                            LobbyUpgradeUI.Instance.UpdateItemList();
                        }
                        else
                        {
                            MessagePopup.ShowPopup("Something went wrong. please try again.", "OK", null);
                        }
                    });
                }
            });
        }
        else
        {
            MessagePopup.ShowPopup("Sorry,\nThere are no videos available.", "OK", null);
        }
    }

    public void OnClickPowUpAd()
    {
        // Same flow as OnClickDpsUpAd for power, but no click sound is played.
        if (LobbyUI.Instance.IsEventLocked) return;

        if (AdmobManager.Instance.CheckRewardBasedVideo())
        {
            AdmobManager.Instance.PlayReward((bool success) =>
            {
                if (success)
                {
                    LoadingPop.ShowPopup();
                    NetworkManager.Instance.UpgradeItemPow(this.itemData.item_id, (NetworkState state, ItemData result) =>
                    {
                        LoadingPop.HidePopup();
                        if (state == NetworkState.SUCCESS)
                        {
                            upgradeFx.Play();
                            DataManager.Instance.UpdateItemInfo(result);
                            LobbyUpgradeUI.Instance.UpdateItemList();
                        }
                        else
                        {
                            MessagePopup.ShowPopup("Something went wrong. please try again.", "OK", null);
                        }
                    });
                }
            });
        }
        else
        {
            MessagePopup.ShowPopup("Sorry,\nThere are no videos available.", "OK", null);
        }
    }

    private void SetData()
    {
        this.thumbImage.sprite = ImageLoader.LoadItemSprite((ItemID)this.itemData.item_id);
        // Resizes the thumbnail to its sprite's native size, so rows can differ in thumbnail size.
        this.thumbImage.SetNativeSize();

        this.speedValue.text = Utils.FormatNumber(Data.Dps);
        // Levels are blank for unowned items, but their speed and power values still show; power
        // gets a "%" suffix.
        this.speedLv.text = Data.IsOpened ? "lv." + Data.dps_lv : string.Empty;

        this.powerValue.text = Data.Power + "%";
        this.powerLv.text = Data.IsOpened ? "lv." + Data.pow_lv : string.Empty;

        this.getPrice.text = Utils.FormatNumber(Data.MetaData.buy_price);

        // Each stat has three outcomes. With no next level it shows the max badge. If the current
        // level's ads flag is "Y" (case-insensitive) it shows the ad button; otherwise it shows
        // the coin button priced from the next level's data.
        if (Data.IsOpened)
        {
            if (Data.DpsNextMetaData != null)
            {
                speedUpMax.SetActive(false);
                if (Data.DpsMetaData.dps_ads.Equals("Y", System.StringComparison.OrdinalIgnoreCase))
                {
                    speedUpBtn.SetActive(false);
                    speedUpAdBtn.SetActive(true);
                }
                else
                {
                    speedPrice.text = Utils.FormatNumber(Data.DpsNextMetaData.dps_need_coin);
                    speedUpBtn.SetActive(true);
                    speedUpAdBtn.SetActive(false);
                }
            }
            else
            {
                speedUpMax.SetActive(true);
                speedUpBtn.SetActive(false);
                speedUpAdBtn.SetActive(false);
            }

            if (Data.PowNextMetaData != null)
            {
                powerUpMax.SetActive(false);
                if (Data.PowMetaData.pow_ads.Equals("Y", System.StringComparison.OrdinalIgnoreCase))
                {
                    powerUpBtn.SetActive(false);
                    powerUpAdBtn.SetActive(true);
                }
                else
                {
                    powerPrice.text = Utils.FormatNumber(Data.PowNextMetaData.pow_need_coin);
                    powerUpBtn.SetActive(true);
                    powerUpAdBtn.SetActive(false);
                }
            }
            else
            {
                powerUpAdBtn.SetActive(false);
                powerUpBtn.SetActive(false);
                powerUpMax.SetActive(true);
            }
        }
        else
        {
            // Unowned items show no upgrade controls; only the get or locked button below applies.
            speedUpBtn.SetActive(false);
            speedUpMax.SetActive(false);
            speedUpAdBtn.SetActive(false);

            powerUpBtn.SetActive(false);
            powerUpMax.SetActive(false);
            powerUpAdBtn.SetActive(false);
        }

        // The selection marker shows only on the row for the user's current item.
        selected.SetActive(DataManager.Instance.UserCurItem == (ItemID)Data.item_id);

        // An unowned item is locked when the item with the previous id exists and is also unowned.
        // For example, item 3 is locked while item 2 is unowned and buyable once item 2 is owned.
        // If GetItemData returns null for the previous id, the item is never locked.
        ItemData prevItemData = DataManager.Instance.GetItemData((ItemID)(Data.item_id - 1));
        var isLocked = !Data.IsOpened && prevItemData != null && !prevItemData.IsOpened;
        lockedBtn.SetActive(isLocked);
        // The get button shows only for unowned, unlocked items; owned items show neither it nor
        // the lock.
        getBtn.SetActive(!isLocked && !Data.IsOpened);
    }
}
