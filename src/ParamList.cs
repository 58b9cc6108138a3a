/*
 * Request bodies for NetworkManager, turned into JSON by JsonUtility.ToJson. Each public field
 * name becomes a JSON key, so renaming a field changes what the server receives. ConfigData is the
 * exception: it is read from the config reply rather than sent.
 */
using Lib.RapidSheetData.LitJson;
using System;
using UnityEngine;
using UnityEngine.Networking;

[Serializable]
public class LoginParam
{
    public string uid;
    public string device;
    public string device_id;
}

[Serializable]
public class UserInfoParam
{
    public int uid;    
}

[Serializable]
public class UpdateUserParam
{
    public string name;
    public int playing_character_id;
    public int profile_character_id;
}

[Serializable]
public class ReadMailParam
{
    public int uid;
    public int[] post_id;
}

[Serializable]
public class BuyItemParam
{
    public int uid;
    public int item_id;
}

[Serializable]
public class UpgradeItemParam
{
    public int uid;
    public int item_id;
    /// <summary>
    /// NetworkManager sends dps_lv or pow_lv here.
    /// </summary>
    public string type;
}

[Serializable]
public class UpgradeUserParam
{
    public int uid;
    /// <summary>
    /// NetworkManager sends offline_lv or bonus_lv here, the same names as the UserData level
    /// fields.
    /// </summary>
    public string type;
}

public class SaveGameResultParam
{
    public int uid;
    public int chapter; 
    public int stage;
    /// <summary>
    /// Text, not a bool.
    /// </summary>
    public string cleared; // true or false
    public double bonus_coin;
    public int bonus_heart;
    public int use_heart;
}

[Serializable]
public class OfflineRewardParam
{
    public int uid;
    /// <summary>
    /// Passed through unchanged from the caller of GetOfflineReward.
    /// </summary>
    public string type;
}

[Serializable]
public class BuyHeartParam
{
    public int uid;
    public int shop_id;
}

[Serializable]
public class PaymentParam
{
    public int uid;
    public string device; // android or ios
    public string buy_type; // cash or package 
    public string product_id;
    public string order_id;
    public string receipt;
}

[Serializable]
public class AdRewardParam
{
    public int uid;
    public string type;
}

[Serializable]
public class RewardParam
{
    public int uid;
    public int reward_id;
}

[Serializable]
public class ConfigData
{
    public float shooter_flip_threshold;// 슈터 터치 조작 옵션
    public int max_shoot_per_sec;//1초당 발사 가능한 bullet 갯수
    public string continue_play;
    public int interstitial_start_day;
}
