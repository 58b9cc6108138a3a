/*
 * Plain serializable classes that JsonMapper fills from server replies and from the downloaded
 * spec file. Every account-related reply derives from ResponseBase, so NetworkManager.CheckUpdate
 * can take the optional user snapshot from any of them and push it into DataManager. SpecData
 * bundles all metadata tables and is handed whole to MetaDataManager.SetData.
 */
using System;
using System.Collections.Generic;
using Lib.RapidSheetData.LitJson;
using UnityEngine;
using UnityEngine.Events;

[Serializable]
public class VersionInfo
{
    public int status;
    public int spec_version;
}

[Serializable]
public class TimeInfo
{
    /// <summary>
    /// Seconds since 1970 UTC; SetServerTime compares it with the local Unix time to get the clock
    /// offset.
    /// </summary>
    public long serverTime;
}

[Serializable]
public class SpecData
{
    public List<ChapterMeta>    Chapter;  //스테이지 구성
    public List<StageMeta>  Stage;       // 몬스터 구성
    public List<BossMeta>   Boss;        // 몬스터
    public List<ItemMeta>   Item;       // Item 정보
    public List<ItemUpgradeMeta>    ItemUpgrade;  // Item 강화 정보
    public List<BonusUpgradeMeta>   BonusUpgrade;  // Bonus 강화 정보
    public List<OfflineUpgradeMeta>   OfflineUpgrade;  // Offline 강화 정보
    public List<CashShopMeta>   CashShop; // 캐쉬 아이템
    public List<HeartShopMeta>   HeartShop; // heart 구매
    public List<ShopPackageMeta>   ShopPackage; // 패키지
    public List<CurrencyMeta>   Currency; // 화폐 정보 (icon 등등)      
    public List<AbilityMeta> Ability; // 능력 정보
    public List<RewardMeta> Reward; // 보상 정보
}

[Serializable]
public class ResponseBase
{
    /// <summary>
    /// Null when the reply carries no user, and CheckUpdate then keeps the local user data.
    /// </summary>
    public UserData user;
}

[Serializable]
public class LoginResponse : ResponseBase
{
    /// <summary>
    /// NetworkManager keeps uid and token in loginData and sends them with the later account
    /// requests.
    /// </summary>
    public int uid;
    public string token;
    public bool iNew;
    public long serverTime;
}


[Serializable]
public class ConfigResponse : ResponseBase
{
    public ConfigData config;
}

[Serializable]
public class UserInfoResponse : ResponseBase
{
    public List<ItemData> userItems;
    public double offlineRewardCoin;
    public int extraHeartBonus;
    public string vip;
    public string noAds;
    public string dailySpin;
    public int afterDays;
}

[Serializable]
public class ItemResponse : ResponseBase
{
    public ItemData updatedItem;
}

[Serializable]
public class OfflineRewardResponse : ResponseBase
{
    /// <summary>
    /// Declared int here, though UserInfoResponse uses double; GetOfflineReward widens it to double
    /// for its callback.
    /// </summary>
    public int offlineRewardCoin;
}

[Serializable]
public class PaymentResponse : ResponseBase
{
    public List<PaymentReward> rewards;
    public string vip;
    public string noAds;
}

[Serializable]
public class PaymentReward
{
    public string reward_type;
    public int reward_key;
    public int reward_cnt;
}


[Serializable]
public class CouponReward
{
    public string type;
    public int value;
}

[Serializable]
public class NetworkError
{
    public string code;
    public string message;
}

[Serializable]
public class NetworkCouponResponse
{
    /// <summary>
    /// Filled even when the request fails, since the coupon callback parses the body before it
    /// checks success.
    /// </summary>
    public NetworkError error;
    public CouponReward[] rewards;
}
